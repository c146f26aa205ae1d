/*
 * Lists commercial_insight__v records with a text filter and a New button. Initialize builds the
 * read-only page config for the default object type, loads records with its page fields into
 * SourceColl and keeps the full list in _allCommercialInsights. Changes to SearchText refill
 * SourceColl from that full list, raising CommercialInsightCount after each refill. CmdNew places
 * a record type selector for commercial_insight__v in a flyout anchored to the clicked button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View;
using SeltaVo.View.CommercialInsights;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.CommercialInsights
{
	public class VMCommercialInsightListPage : VMTopLevelPLBasedList
	{
		private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
		private List<MCommercialInsight> _allCommercialInsights = new List<MCommercialInsight>();
		private string _searchText = string.Empty;

		/// <summary>
		/// Follows the visible, filtered list, not the full one.
		/// </summary>
		public int CommercialInsightCount => SourceColl.Count;

		public string LabelNew => CommonMessageManager.NewMessage;

		public string LabelSearch => CommonMessageManager.SearchMessage;

		public string PageTitle => _metadataProvider.GetDescribeObjectResult("commercial_insight__v")?.LabelPlural ?? string.Empty;

		public string SearchText
		{
			get => _searchText;
			set
			{
				// SetProperty returns true only when the value changed, so setting the same text
				// does not filter again.
				if (SetProperty(ref _searchText, value))
					OnSearchTextChanged();
			}
		}

		public bool NewCommercialInsightEnabled => _metadataProvider.CanCreate("commercial_insight__v", true);

		public RelayCommand<Button> CmdNew { get; }

		public VMCommercialInsightListPage()
		{
			CmdNew = new RelayCommand<Button>(OnCmdNew);
		}

		/// <summary>
		/// Does nothing when the command is run without a button to anchor the flyout.
		/// </summary>
		private void OnCmdNew(Button? button)
		{
			if (button == null)
				return;

			Dictionary<string, object> objParams = new Dictionary<string, object>
			{
				{ "SObjName", "commercial_insight__v" }
			};

			TortenexFlyout flyout = new TortenexFlyout
			{
				IsOpen = false,
				PlacementTarget = button
			};
			flyout.Content = new RecordTypeSelector(
				flyout,
				objParams,
				Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.UserAccess
			);
		}

		internal override void Initialize()
		{
			var defaultObjType = _metadataProvider.GetDefaultObjectTypeId("commercial_insight__v", true);
			DescribePageConfigBase descConfig =
				DescribePageBuilder.CreatePageConfig("commercial_insight__v", defaultObjType, eObjectState.READONLY);

			// Without a page config the list stays empty and no count change is raised.
			if (descConfig == null)
				return;

			DescribeCommercialInsightsRelatedList describeCommercialInsights =
				new DescribeCommercialInsightsRelatedList(descConfig);

			describeCommercialInsights.InitializeRelatedlistFromMetadata(null);

			List<MCommercialInsight> commercialInsights = RepoCommercialInsights.GetCommercialInsights(
				describeCommercialInsights.PageFields
					.Select(i => i.DefnField)
			);

			// A null or empty result leaves _allCommercialInsights as it was, initially empty.
			if (commercialInsights != null && commercialInsights.Count > 0)
			{
				foreach (MCommercialInsight commercialInsight in commercialInsights)
					SourceColl.Add(commercialInsight);

				_allCommercialInsights = commercialInsights;
			}

			OnPropertyChanged(nameof(CommercialInsightCount));
		}

		/// <summary>
		/// After trimming, a one-character search is ignored and the previous filter stays; empty
		/// or whitespace shows everything again. For example "a" is ignored, while "ab" filters.
		/// </summary>
		private void OnSearchTextChanged()
		{
			string? searchString = _searchText?.Trim();

			if (!string.IsNullOrEmpty(searchString) && searchString.Length < 2)
				return;

			FilterCommercialInsights(searchString);
		}

		/// <summary>
		/// A record is kept when the search text appears, ignoring case, in its account, product or
		/// detail group name, or in its summary or insight; a reference that is missing or has an
		/// empty name is skipped.
		/// </summary>
		private void FilterCommercialInsights(string? searchString)
		{
			SourceColl.Clear();

			if (string.IsNullOrEmpty(searchString))
			{
				foreach (MCommercialInsight ci in _allCommercialInsights)
					SourceColl.Add(ci);

				OnPropertyChanged(nameof(CommercialInsightCount));
				return;
			}

			foreach (MCommercialInsight ci in _allCommercialInsights)
			{
				string accountName = string.Empty;
				if (ci.References != null &&
				    ci.References.TryGetValue("account__vr", out SObject? account))
				{
					accountName = account.name__v;
				}

				string productName = string.Empty;
				if (ci.References != null &&
				    ci.References.TryGetValue("product__vr", out SObject? product))
				{
					productName = product.name__v;
				}

				string detailGroupName = string.Empty;
				if (ci.References != null &&
				    ci.References.TryGetValue("detail_group__vr", out SObject? detailGroup))
				{
					detailGroupName = detailGroup.name__v;
				}

				bool hasMatch =
					(!string.IsNullOrEmpty(accountName) &&
					 accountName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
					||
					(!string.IsNullOrEmpty(productName) &&
					 productName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
					||
					(!string.IsNullOrEmpty(detailGroupName) &&
					 detailGroupName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
					||
					(!string.IsNullOrEmpty(ci.summary__v) &&
					 ci.summary__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
					||
					(!string.IsNullOrEmpty(ci.insight__v) &&
					 ci.insight__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0);

				if (hasMatch)
					SourceColl.Add(ci);
			}

			OnPropertyChanged(nameof(CommercialInsightCount));
		}
	}
}
