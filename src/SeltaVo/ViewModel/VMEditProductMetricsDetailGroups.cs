/*
 * Prepares the modal for choosing which detail groups product metrics cover. It holds the
 * available groups, the selected group ids and the account lists, and fills its localized title
 * and info text each time it is activated. The info bar shows a confirmation about removing a
 * group's data when the user may delete product metric records, and a permission error otherwise.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
	public class VMEditProductMetricsDetailGroups : ModalVM
	{
		private readonly IMetadataProvider _metadataProvider;
		private readonly ITortenexMessageManager _tortenexMessageManager;
		
		/// <summary>
		/// Collections and labels start empty so bindings have values before the first activation.
		/// </summary>
		public VMEditProductMetricsDetailGroups(IMetadataProvider MetadataProvider, ITortenexMessageManager MessageManager)
		{
			_metadataProvider = MetadataProvider;
			_tortenexMessageManager = MessageManager;
			AccountLists = new ObservableCollectionExtended<MyAccountsView>();
			DetailGroupsSelectorTitleLabel = string.Empty;
			InfoBarLabel = string.Empty;
			AvailableGroups = new ObservableCollection<Group>();
			SelectedDetailGroupIds = new HashSet<string>();
		}

		[Reactive]
		public ObservableCollectionExtended<MyAccountsView> AccountLists { get; }

		[Reactive]
		public string DetailGroupsSelectorTitleLabel { get; private set; }
		[Reactive]
		public bool CanDeleteProductMetric { get; private set; }
		[Reactive]
		public string InfoBarLabel { get; private set; }

		[Reactive]
		public ObservableCollection<Group> AvailableGroups { get; set; }

		[Reactive]
		public HashSet<string> SelectedDetailGroupIds { get; set; }

		protected override bool Activated(System.Reactive.Disposables.CompositeDisposable disposable)
		{
			var activated = base.Activated(disposable);
			
			DetailGroupsSelectorTitleLabel = _tortenexMessageManager.GetMessageCatalogWithDefault("DETAIL_GROUPS_SELECTOR", MessageCatalogConstants.MSG_CAT_RATINGS, "Detail Groups Selector");
			// The permission is read on every activation, so a change shows the next time the
			// modal opens.
			CanDeleteProductMetric = _metadataProvider.CanDelete("product_metrics__v");
			InfoBarLabel = CanDeleteProductMetric ?
				_tortenexMessageManager.GetMessageCatalogWithDefault("CONFIRM_DISABLE_DETAIL_GROUP", MessageCatalogConstants.MSG_CAT_COMMON, "Disabling a product group will remove all data for the group. Are you sure you want to continue?") :
				_tortenexMessageManager.GetMessageCatalogWithDefault("ERROR_DISABLE_GROUP", MessageCatalogConstants.MSG_CAT_COMMON, "You do not have permission to disable detail groups.");
			
			return activated;
		}
	}
}
