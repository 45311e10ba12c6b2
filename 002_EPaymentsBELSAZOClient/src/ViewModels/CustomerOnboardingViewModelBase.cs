/*
 * Shared base for onboarding step view models. It holds the owning onboarding view model and a
 * dirty flag; SetDirty marks both this step and, when one is set, the owner. RequiresSecurity is
 * false unless a step overrides it.
 */
using EPaymentsBELSAZOClient.ViewModels;

namespace EPaymentsBELSAZOClient.ViewModels
{
	public class CustomerOnboardingViewModelBase : ViewModelBase
	{
		public CustomerOnboardingViewModelBase()
		{

		}
		public CustomerOnboardingViewModelBase(CustomerOnboardingViewModel owner)
		{
			Owner = owner;
		}

		protected CustomerOnboardingViewModel Owner
		{
			get;
			set;
		}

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

        public virtual bool RequiresSecurity
        {
            get
            {
                return false;
            }
        }
    }
}
