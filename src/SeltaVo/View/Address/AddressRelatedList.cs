/*
 * Shows address records in a related list, refreshing each address's inactive flag with a query
 * before binding, splitting the rows into active and inactive groups and sorting the combined list
 * by the current sort column. BindItemsSource and RowsCount both go through GetAddresses and
 * GetInactiveAddresses, so each of them queries the data service. When the hide-inactive setting
 * is on, a show/hide button is added to the top action bar and keeps its state in its Tag string.
 * IsToAddInactiveAddresses reads that Tag to decide whether inactive rows are appended, and a
 * click flips the Tag and rebinds. The same setting makes the element-creation overrides add
 * converter bindings so inactive rows can be styled.
 */
#nullable disable
using Microsoft.UI.Xaml.Data;
using Microsoft.Xaml.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Services;
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls;


namespace SeltaVo.View.Address
{
    class AddressRelatedList : TortenexRelatedList
    {   
        /// <summary>
        /// Partitions computed by the last BindItemsSource; DoSorting builds the rows from them,
        /// and SetButtonTitle puts the inactive count in the button label.
        /// </summary>
        private List<SObject> _inActiveAddresses = new List<SObject>();
        private List<SObject> _activeAddresses = new List<SObject>();
        /// <summary>
        /// Tag values for the show/hide button: "show" means inactive rows are included and "hide"
        /// means they are left out.
        /// </summary>
        private string _currentlyShow = "show";
        private string _currentlyHide = "hide";
        /// <summary>
        /// Set only by GetTopActionBarButtons; while it is null, IsToAddInactiveAddresses treats
        /// inactive rows as hidden when the hide setting is on.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.Button _showHideBtn;
        public static bool IsConfigToHideInactiveAddresses()
        {
            return false;
        }

        /// <summary>
        /// A null address counts as active, and so does any item that is not an MAddress, because
        /// the "as" cast in GetInactiveAddresses yields null for it.
        /// </summary>
        public static bool IsInactiveAddress(MAddress address)
        {
            if (address == null) return false;
            return address.inactive__v;
        }

        internal override void BindItemsSource()
        {
            var addresses = GetAddresses();
            SourceColl.Clear();
            _inActiveAddresses = GetInactiveAddresses(addresses);
            // Active means every address not in the inactive list; Except has set semantics, so a
            // duplicate entry appears only once here.
            _activeAddresses = addresses.Except(_inActiveAddresses).ToList();

            List<SObject> sortedAddresses = DoSorting();
            foreach (SObject obj in sortedAddresses)
            {
                SourceColl.Add(obj);
            }
            View.ItemsSource = SourceColl;

            if (_dynamicRowCountText != null) {
                _dynamicRowCountText(string.Empty);
            }
        }

        /// <summary>
        /// Recomputes the split instead of reading the cached lists, so each read runs the
        /// inactive-flag query. Example: 5 addresses with 2 inactive and inactive rows hidden gives
        /// 3; with them shown it gives 5.
        /// </summary>
        public override int RowsCount
        {
            get
            {
                var addresses = GetAddresses();
                var inactiveAddresses = GetInactiveAddresses(addresses);
                var activeAddresses = addresses.Except(inactiveAddresses).ToList();
                List<SObject> addressesToShow = new List<SObject>();
                addressesToShow.AddRange(activeAddresses);
                
                if (IsToAddInactiveAddresses())
                {
                    addressesToShow.AddRange(inactiveAddresses);
                }
                return addressesToShow.Count;
            }
        }

        /// <summary>
        /// Active addresses come first and inactive ones are appended only when included, so with
        /// no sort column the inactive rows sit at the end.
        /// </summary>
        private List<SObject> DoSorting()
        {
            List<SObject> addresses = new List<SObject>();
            addresses.AddRange(_activeAddresses);
            if (IsToAddInactiveAddresses())
            {
                addresses.AddRange(_inActiveAddresses);
            }

            RelatedlistSortCmdParam sortColumn = CurrentSortColumn;
            if (sortColumn != null)
                addresses.Sort(new RelatedListComparer(SObjectBuilder.GetModelType(sortColumn.SObjectName), sortColumn.SortFieldName, sortColumn.Ascending, sortColumn.RefFieldName));
            return addresses;
        }

        private List<SObject> GetAddresses()
        {
            // The filtered list itself is returned, and its MAddress items are updated in place
            // rather than copied.
            List<SObject> addresses = FilteredSource;
            if(addresses == null || addresses.Count == 0)
            {
                return new List<SObject>();
            }
            // Builds an "id in" clause from the ids of every filtered record and fetches only the
            // inactive__v field for those records.
            string where = String.Format("id in {0}", StringUtils.ToCommaSeperated(addresses.Select(x => x.id)));
            List<MAddress> addressesData = DataServiceUtils.GetObjectsByQuery("address__v", new List<string>() { "inactive__v" }, where).Cast<MAddress>().ToList();
            
            foreach (var addr in addresses)
            {
                // Items that are not MAddress, and addresses missing from the query result, keep
                // the inactive flag they already had.
                if(addr is MAddress)
                {
                    var result = addressesData.FirstOrDefault(x => x.id == addr.id);
                    if(result != null)
                    {
                        (addr as MAddress).inactive__v = result.inactive__v;
                    }
                }
            }
            return addresses;
        }

        private List<SObject> GetInactiveAddresses(IEnumerable<SObject> input)
        {
            if (input == null) return new List<SObject>();

            return input.Where(x => { return IsInactiveAddress(x as MAddress); }).ToList();
        }

        private bool IsToAddInactiveAddresses()
        {
            // With the hide setting off, inactive rows are always included and the button is not
            // consulted.
            if (!IsConfigToHideInactiveAddresses())
            {
                return true;
            }

            // Before the button exists, or before its Loaded handler has set a Tag, inactive rows
            // are left out.
            if (_showHideBtn == null || _showHideBtn.Tag == null)
            {
                return false;
            }

            return (_showHideBtn.Tag as string) == _currentlyShow;
        }

        /// <summary>
        /// With the hide setting on, the text cell's Foreground is bound through a converter with
        /// no path, so the converter receives the row item itself; otherwise the base element is
        /// returned unchanged.
        /// </summary>
        protected override System.Xml.Linq.XElement CreateTextBlockElement(DescribeFieldConfig field, int gridCount)
        {
            System.Xml.Linq.XElement tbElement = base.CreateTextBlockElement(field, gridCount);
            if (!IsConfigToHideInactiveAddresses())
            {
                return tbElement;
            }

            if (tbElement != null)
            {
                tbElement.SetAttributeValue("Foreground", "{Binding Converter={StaticResource InactiveAddressTextBlockForegroundConverter}}");
            }

            return tbElement;
        }

        protected override System.Xml.Linq.XElement CreateReferenceElement(DescribeFieldConfig field, int gridCount, string cmdParameter)
        {
            System.Xml.Linq.XElement refElement = base.CreateReferenceElement(field, gridCount, cmdParameter);
            if (!IsConfigToHideInactiveAddresses())
            {
                return refElement;
            }

            // Only HyperlinkButton and TextBlock elements are changed; the element name is
            // compared case-insensitively with the control type name to decide between a Style and
            // a Foreground binding.
            if (refElement != null && refElement.Name.LocalName.ToLower() == typeof(Microsoft.UI.Xaml.Controls.HyperlinkButton).Name.ToLower())
            {
                refElement.SetAttributeValue("Style", "{Binding Converter={StaticResource InactiveAddressHyperlinkStyleConverter}}");
            }
            
            if (refElement != null && refElement.Name.LocalName.ToLower() == typeof(Microsoft.UI.Xaml.Controls.TextBlock).Name.ToLower())
            {
                refElement.SetAttributeValue("Foreground", "{Binding Converter={StaticResource InactiveAddressTextBlockForegroundConverter}}");
            }

            return refElement;
        }

        protected override System.Xml.Linq.XElement CreateHyperlinkElement(DescribeFieldConfig field, int gridCount)
        {
            System.Xml.Linq.XElement hyperlinkElement = base.CreateHyperlinkElement(field, gridCount);
            if (!IsConfigToHideInactiveAddresses())
            {
                return hyperlinkElement;
            }

            if (hyperlinkElement != null && hyperlinkElement.Name.LocalName.ToLower() == typeof(Microsoft.UI.Xaml.Controls.HyperlinkButton).Name.ToLower())
            {
                hyperlinkElement.SetAttributeValue("Style", "{Binding Converter={StaticResource InactiveAddressHyperlinkStyleConverter}}");
            }
            
            return hyperlinkElement;
        }

        /// <summary>
        /// The label names the action of the next click: in the show state it offers "Hide
        /// Inactive", and Tag records the state. The count comes from _inActiveAddresses as left by
        /// the most recent BindItemsSource.
        /// </summary>
        private void SetButtonTitle(Microsoft.UI.Xaml.Controls.Button btn, bool show)
        {
            if (show)
            {
                var format = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_HIDE_INACTIVE_ADDRESSES, MessageCatalogConstants.MSG_CAT_COMMON, "Hide Inactive ({0})");
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(btn, String.Format(format, _inActiveAddresses.Count));
                btn.Tag = _currentlyShow;
            }
            else
            {
                var format = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SHOW_INACTIVE_ADDRESSES, MessageCatalogConstants.MSG_CAT_COMMON, "Show Inactive ({0})");
                Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(btn, String.Format(format, _inActiveAddresses.Count));
                btn.Tag = _currentlyHide;
            }
        }

        internal override List<Microsoft.UI.Xaml.Controls.Button> GetTopActionBarButtons()
        {
            if (!IsConfigToHideInactiveAddresses())
            {
                return new List<Microsoft.UI.Xaml.Controls.Button>();
            }

            // Each call makes a new button and overwrites the field, so the show/hide state
            // follows the most recently created button.
            _showHideBtn = new Microsoft.UI.Xaml.Controls.Button();
            _showHideBtn.Style = Microsoft.UI.Xaml.Application.Current.Resources["InactiveAddressButtonStyle"] as Microsoft.UI.Xaml.Style;
            _showHideBtn.Margin = new Microsoft.UI.Xaml.Thickness(0, 15, 0, 0);
            _showHideBtn.Click += btn_Click;
            _showHideBtn.Loaded += btn_Loaded;

            // The background follows the ModuleName property of the button's data context, mapped
            // to a color one-way by ModuleNameToColor.
            Binding b = new Binding();
            b.Path = new Microsoft.UI.Xaml.PropertyPath("ModuleName");
            b.Converter = new SeltaVo.View.Converter.ModuleNameToColor();
            b.Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay;
            _showHideBtn.SetBinding(Microsoft.UI.Xaml.Controls.Button.BackgroundProperty, b);

            return new List<Microsoft.UI.Xaml.Controls.Button>() { _showHideBtn };
        }

        private void btn_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Microsoft.UI.Xaml.Controls.Button btn = sender as Microsoft.UI.Xaml.Controls.Button;
            // The button starts in the hide state, so inactive rows stay out until the first
            // click.
            SetButtonTitle(btn, false);
        }

        private void btn_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Microsoft.UI.Xaml.Controls.Button btn = sender as Microsoft.UI.Xaml.Controls.Button;

            // Toggle trace: Tag "hide" gives show = false, SetButtonTitle(btn, true) sets Tag to
            // "show", and the rebind then appends the inactive rows. The title is set before the
            // rebind, so its count is from the previous bind.
            bool show = ((btn.Tag as string) == _currentlyShow);
            SetButtonTitle(btn, !show);
            BindItemsSource();
        }
    }
}
