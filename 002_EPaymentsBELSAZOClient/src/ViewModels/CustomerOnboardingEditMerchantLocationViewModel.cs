/*
 * Wraps one Location as a selectable list item for merchant editing. Description reads straight
 * from the wrapped location, and IsSelected raises a change notice only when its value actually
 * changes. The one-argument constructor starts the item unselected.
 */
using EPayments.WebAPI.Contracts;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class CustomerOnboardingEditMerchantLocationViewModel : CustomerOnboardingViewModelBase
    {
        public Location Location { get; set; }
        
        public CustomerOnboardingEditMerchantLocationViewModel(Location location)
            : this(location, false)
        {
        }
        public CustomerOnboardingEditMerchantLocationViewModel(Location location, bool isSelected)
        {
            this.Location = location;
            this.IsSelected = isSelected;
        }
        
        public string Description
        {
            get
            {
                // Reads through to Location, so Location must be set before this is read.
                return Location.Description;
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the current value again raises no notice, so anything bound to
                // IsSelected is updated only on real changes.
                if (isSelected != value)
                {
                    isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }
    }
}
