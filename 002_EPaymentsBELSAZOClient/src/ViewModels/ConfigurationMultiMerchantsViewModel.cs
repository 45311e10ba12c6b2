/*
 * Builds the multi-merchant configuration page, which pairs each DPMS merchant with an external
 * merchant id chosen from a drop-down. The constructor copies known external ids from
 * tsysMerchants onto the matching dpmsMerchants entries and wraps those entries in
 * MultiMerchantViewModel objects. It then creates one row of WPF controls per entry. Each row's
 * ComboBox lists every external id and carries its MultiMerchantData as DataContext, so the
 * selection handler can write the chosen id back to that data object and to its view model and
 * mark both dirty. Rows and view models follow the order of dpmsMerchants.
 */
using EPayments.WebAPI.Contracts;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EPaymentsBELSAZOClient.ViewModels
{
    public class ConfigurationMultiMerchantsViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// Holds ready-made controls rather than data: one horizontal StackPanel per entry of
        /// dpmsMerchants, filled by CreateMultiMerchantDialogItems.
        /// </summary>
        public ObservableCollection<FrameworkElement> MultiMerchantList { get; set; }

        private ObservableCollection<MultiMerchantViewModel> multiMerchantViewModels;

        public ObservableCollection<MultiMerchantViewModel> MultiMerchantViewModels
        {
            get { return this.multiMerchantViewModels; }
            set
            {
                this.multiMerchantViewModels = value;
                this.RaisePropertyChanged("MultiMerchantViewModels");
            }
        }

        /// <summary>
        /// External merchant ids in the same order as tsysMerchants, so an index here is the index
        /// of the same merchant in tsysMerchants; every row's ComboBox shares this one list as its
        /// items. It stays empty when tsysMerchants is null.
        /// </summary>
        public List<string> ExternalMerchantIds { get; set; }

        public string Name
        {
            get { return "Multi Merchant"; }
        }

        public override bool RequiresSecurity
        {
            get
            {
                return true;  // don't want to get or save this to file
            }
        }

        public ConfigurationMultiMerchantsViewModel(ConfigurationViewModel owner, List<MultiMerchantData> dpmsMerchants, List<MerchantResult> tsysMerchants)
            : base(owner)
        {
            this.ExternalMerchantIds = new List<string>();
            MultiMerchantList = new ObservableCollection<FrameworkElement>();

            if (tsysMerchants != null)
            {
                foreach (var merchant in tsysMerchants)
                {
                    // Ids are compared as strings, with the result's DpmsMerchantId converted by
                    // ToString first. Find returns the first match only, so if two entries share
                    // an id, only the first gets the external id.
                    var multiMerchantData = dpmsMerchants.Find(multiMerchant => multiMerchant.DpmsMerchantId == merchant.DpmsMerchantId.ToString());
                    if (multiMerchantData != null)
                        multiMerchantData.ExternalMerchantId = merchant.ExternalMerchantId;

                    // Added whether or not a DPMS entry matched, so the drop-down offers every
                    // external id, including ones not assigned to any entry yet.
                    this.ExternalMerchantIds.Add(merchant.ExternalMerchantId);
                }
            }

            // Runs after the matching loop, so TsysMerchantId starts as the external id just
            // copied in, or as the ExternalMerchantId the entry already had when nothing matched.
            var dpmsMerchantViewModels = dpmsMerchants.Select(merchant => new MultiMerchantViewModel(merchant)
            {
                MerchantName = merchant.MerchantName,
                DpmsMerchantId = merchant.DpmsMerchantId,
                DpmsTenantId = merchant.DpmsTenantId,
                TsysMerchantId = merchant.ExternalMerchantId
            }).ToList();

            this.MultiMerchantViewModels = new ObservableCollection<MultiMerchantViewModel>(dpmsMerchantViewModels);

            // Now generate the multimerchant dialog items
            CreateMultiMerchantDialogItems(dpmsMerchants, tsysMerchants);
        }

        public void CreateMultiMerchantDialogItems(List<MultiMerchantData> dpmsMerchants,
            List<MerchantResult> tsysMerchants)
        {
            var dpmsMerchantListLength = dpmsMerchants.Count();

            for (var counter = 0; counter < dpmsMerchantListLength; counter++)
            {
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                // Thickness is a struct, so the margin is copied, edited and assigned back;
                // assigning sp.Margin.Left directly would not compile.
                var margin = sp.Margin;
                margin.Left = 10;
                margin.Bottom = 10;
                sp.Margin = margin;

                TextBlock baseMerchantTextBlock = new TextBlock();
                baseMerchantTextBlock.Text = dpmsMerchants[counter].MerchantName;
                baseMerchantTextBlock.Width = 210;
                baseMerchantTextBlock.HorizontalAlignment = HorizontalAlignment.Left;

                TextBlock dpmsMerchantIdTextBlock = new TextBlock();
                dpmsMerchantIdTextBlock.Text = dpmsMerchants[counter].DpmsMerchantId;
                dpmsMerchantIdTextBlock.Width = 150;
                dpmsMerchantIdTextBlock.HorizontalAlignment = HorizontalAlignment.Left;

                ComboBox tsysMerchantIdComboBox = new ComboBox();

                tsysMerchantIdComboBox.ItemsSource = this.ExternalMerchantIds;
                tsysMerchantIdComboBox.HorizontalAlignment = HorizontalAlignment.Left;
                // The selection handler reads this back to learn which MultiMerchantData entry the
                // row belongs to.
                tsysMerchantIdComboBox.DataContext = dpmsMerchants[counter];
                tsysMerchantIdComboBox.Width = 130;

                // Select index only if there is external merchant Id already present in DpmsMerchant
                if (tsysMerchants != null && !string.IsNullOrEmpty(dpmsMerchants[counter].ExternalMerchantId))
                {
                    // Select index of merchant details, if matching external merchant Id got from FetchMerchant
                    tsysMerchantIdComboBox.SelectedIndex = tsysMerchants.FindIndex(merchantData => merchantData.ExternalMerchantId == dpmsMerchants[counter].ExternalMerchantId);
                }

                // Attached only after the initial SelectedIndex is set, so preselecting a stored
                // id does not run the handler or mark anything dirty. That index comes from
                // tsysMerchants but selects in ExternalMerchantIds; the two line up because the
                // constructor filled the list in the same order. FindIndex gives -1 when no id
                // matches, which leaves the box with no selection.
                tsysMerchantIdComboBox.SelectionChanged += TsysMerchantIdComboBox_SelectionChanged;

                sp.Children.Add(baseMerchantTextBlock);
                sp.Children.Add(dpmsMerchantIdTextBlock);
                sp.Children.Add(tsysMerchantIdComboBox);
                this.MultiMerchantList.Add(sp);
            }
        }

        /// <summary>
        /// Both branches apply the same update: the first covers an entry with no external id yet,
        /// and the second covers a changed selection. Picking the id the entry already has changes
        /// nothing and marks nothing dirty. SelectedValue is the id string itself because the items
        /// are plain strings.
        /// </summary>
        private void TsysMerchantIdComboBox_SelectionChanged(object sender, System.EventArgs e)
        {
            ComboBox comboBox = (ComboBox) sender;
            var dpmsMerchant = (MultiMerchantData)comboBox.DataContext;
            var selectedExternalMerchantId = comboBox.SelectedValue.ToString();
            // Set External merchant id from fetchmerchant api result to dpmsmerchant object
            if (dpmsMerchant.ExternalMerchantId == null)
            {
                dpmsMerchant.ExternalMerchantId = selectedExternalMerchantId;

                // Looked up by DPMS id, since the view model list was built from the same entries
                // as the rows.
                var multiMerchantViewModel = this.MultiMerchantViewModels.FirstOrDefault(merchant => merchant.DpmsMerchantId == dpmsMerchant.DpmsMerchantId);

                multiMerchantViewModel.TsysMerchantId = selectedExternalMerchantId;

                multiMerchantViewModel.SetDirty();
                this.SetDirty();
            }
            // Check if merchant selected in dropdown is same as TsysMerchantId in DpmsMerchant and set DpmsMerchant.TsysmerchantId to selected merchant when not having same merchant id in resource.
            // This is to handle scenario when reseller changed from one merchant to another. We need to retain the new TsysmerchantId.
            else if (dpmsMerchant.ExternalMerchantId.CompareTo(selectedExternalMerchantId) != 0)
            {
                dpmsMerchant.ExternalMerchantId = selectedExternalMerchantId;

                var multiMerchantViewModel = this.MultiMerchantViewModels.FirstOrDefault(merchant => merchant.DpmsMerchantId == dpmsMerchant.DpmsMerchantId);

                multiMerchantViewModel.TsysMerchantId = selectedExternalMerchantId;

                multiMerchantViewModel.SetDirty();
                this.SetDirty();
            }
        }
    }
}
