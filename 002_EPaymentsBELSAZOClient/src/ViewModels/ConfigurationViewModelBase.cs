/*
 * Base for every configuration tab view model: it keeps the owning ConfigurationViewModel and a
 * per-tab IsDirty flag. SetDirty raises both flags. The owner's setter ignores the change while
 * the owner is initializing, but the tab's own flag is always set.
 */
namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationViewModelBase : ViewModelBase
    {
        public ConfigurationViewModelBase() : base()
        {            
        }
        public ConfigurationViewModelBase(ConfigurationViewModel owner)
            : base()
        {
            Owner = owner;
        }

        protected ConfigurationViewModel Owner { get; set; }
        public override void RaisePropertyChanged(string propertyName)
        {
            base.RaisePropertyChanged(propertyName);
        }
        public void SetDirty()
        {
            if (Owner != null)
            {
                Owner.IsDirty = true;
            }

            IsDirty = true;
        }

        public bool IsDirty { get; set; }
        public virtual bool RequiresSecurity { get { return false; } }
    }
}
