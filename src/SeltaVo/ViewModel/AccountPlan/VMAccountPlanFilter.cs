/*
 * Holds the state of a two-panel account plan filter: the left panel lists status filter items and
 * the right panel lists active filter items, each with its own collection of selected items. The
 * constructor copies the supplied sequences into private lists and fills the four observable
 * collections from them. Prepare2Panels then sets the panel titles from metadata field labels,
 * while the button captions come from the message catalog.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.AccountPlan
{
    public class VMAccountPlanFilter : TortenexObservableObject
    {
        /// <summary>
        /// Snapshots of the constructor arguments; a null argument becomes an empty list, so the
        /// loops below never see null.
        /// </summary>
        private List<AccountPlanFilterItem> _statusAllFilters;
        private List<AccountPlanFilterItem> _activeAllFilters;
        private List<AccountPlanFilterItem> _statusSelectedFilters;
        private List<AccountPlanFilterItem> _activeSelectedFilters;
        private string _leftPanelTitleAndCount;
        private string _rightPanelTitleAndCount;

        /// <summary>
        /// Resolved through the service locator whenever an instance is created, by either
        /// constructor, and used only for the panel titles.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Leaves the lists, panel collections and titles unset.
        /// </summary>
        public VMAccountPlanFilter()
        {
        }

        public VMAccountPlanFilter(
            IEnumerable<AccountPlanFilterItem> statusAllFilters, 
            IEnumerable<AccountPlanFilterItem> activeAllFilters, 
            IEnumerable<AccountPlanFilterItem> selectedStatusFilters,
            IEnumerable<AccountPlanFilterItem> selectedActiveFilters)
        {
            // ToList copies the sequence now, so later changes to the caller's source do not reach
            // these lists.
            _statusAllFilters = statusAllFilters != null ? statusAllFilters.ToList() : new List<AccountPlanFilterItem>();
            _activeAllFilters = activeAllFilters != null ? activeAllFilters.ToList() : new List<AccountPlanFilterItem>();

            _statusSelectedFilters = selectedStatusFilters != null ? selectedStatusFilters.ToList() : new List<AccountPlanFilterItem>();
            _activeSelectedFilters = selectedActiveFilters != null ? selectedActiveFilters.ToList() : new List<AccountPlanFilterItem>();

            // The selected collections are separate from the full ones, and an item can appear in
            // both when both source sequences contain it.
            this.LeftPanelFilters = new ObservableCollection<AccountPlanFilterItem>();
            this.RightPanelFilters = new ObservableCollection<AccountPlanFilterItem>();

            this.LeftPanelSelectedFilters = new ObservableCollection<AccountPlanFilterItem>();
            this.RightPanelSelectedFilters = new ObservableCollection<AccountPlanFilterItem>();

            // status
            foreach (var filter in _statusAllFilters)
            {
                LeftPanelFilters.Add(filter);
            }

            // active
            foreach (var filter in _activeAllFilters)
            {
                RightPanelFilters.Add(filter);
            }

            // status
            foreach (var filter in _statusSelectedFilters)
            {
                LeftPanelSelectedFilters.Add(filter);
            }

            // active
            foreach (var filter in _activeSelectedFilters)
            {
                RightPanelSelectedFilters.Add(filter);
            }
        }

        public string CancelLabel
        {
            get
            {
                // The third argument is the default text passed to the catalog lookup, which runs
                // on every read.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public string AddFilterLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ADD_FILTERS, MessageCatalogConstants.MSG_CAT_TABLET, "Add Filter");
            }
        }

        public string ApplyLabel
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_APPLY, MessageCatalogConstants.MSG_CAT_COMMON, "Apply");
            }
        }

        public string LeftPanelTitleAndCount
        {
            get
            {
                return _leftPanelTitleAndCount;
            }

            // The private setter raises change notification, so bound panel headers update when
            // Prepare2Panels assigns a title.
            private set
            {
                _leftPanelTitleAndCount = value;
                RaisePropertyChanged(nameof(LeftPanelTitleAndCount));
            }
        }

        public string RightPanelTitleAndCount
        {
            get
            {
                return _rightPanelTitleAndCount;
            }

            private set
            {
                _rightPanelTitleAndCount = value;
                RaisePropertyChanged(nameof(RightPanelTitleAndCount));
            }
        }

        public ObservableCollection<AccountPlanFilterItem> LeftPanelFilters { get; private set; }

        public ObservableCollection<AccountPlanFilterItem> RightPanelFilters { get; private set; }

        public ObservableCollection<AccountPlanFilterItem> LeftPanelSelectedFilters { get; private set; }

        public ObservableCollection<AccountPlanFilterItem> RightPanelSelectedFilters { get; private set; }

        /// <summary>
        /// Titles stay null until this is called. Each title receives only a field label: the left
        /// one from account_plan_status__v and the right one from active__v, both on
        /// account_plan__v. No count is added here.
        /// </summary>
        public void Prepare2Panels()
        {
            String leftLabel = _metadataProvider.GetObjectFieldLabel("account_plan_status__v", "account_plan__v");
            String rightLabel = _metadataProvider.GetObjectFieldLabel("active__v", "account_plan__v");
            this.LeftPanelTitleAndCount = leftLabel;
            this.RightPanelTitleAndCount = rightLabel;
        }
    }
}
