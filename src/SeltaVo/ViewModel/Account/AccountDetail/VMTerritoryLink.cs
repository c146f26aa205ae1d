/*
 * Supplies the data for a territory and user table on an account. Each column's visibility, header
 * text and width come from metadata checks on the territory object, user__sys and user_role__sys,
 * and these checks run again on every property read. The constructor turns the same checks into an
 * ordered list of field descriptors that holds only the visible columns. Clicking an email cell
 * goes through a relay command that opens the system mail handler.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.WinUI.Helpers;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Util;
using Windows.System;

namespace SeltaVo.ViewModel.Account.AccountDetail
{
	/// <summary>
	/// A plain row of strings, one for each table column.
	/// </summary>
	public class TerritoryUserInfo
	{
		public string TerritoryName { get; set; }
		public string UserName { get; set; }
		public string TerritoryDescription { get; set; }
		public string Role { get; set; }
		public string Email { get; set; }
		public string Phone { get; set; }
		public string Cell { get; set; }
	}

	public class VMTerritoryLink : TortenexObservableObject
	{
		/// <summary>
		/// Resolved from the service locator when the instance is built, so an IMetadataProvider
		/// must be registered before construction.
		/// </summary>
		private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

		public List<TerritoryUserInfo> TerritoryUserInfos { get; } = new();

		public VMTerritoryLink()
		{
			InitFLSTerritoryUserInfoFields();
		}

		// -- labels

		public bool ShowTerritoryName => _metadataProvider.DoesFieldExist(RepoTerritory.QueryService.GetTerritoryObjectName(), "name__v");

		public bool ShowUserName => _metadataProvider.DoesFieldExist("user__sys", "name__v");

		public bool ShowDescription => _metadataProvider.DoesFieldExist(RepoTerritory.QueryService.GetTerritoryObjectName(), "description__v");

		/// <summary>
		/// The Role column needs three things: user_role__sys must have a describe result, that
		/// object must have name__v, and the user object must have the userroleid__v link field; if
		/// any one is missing the column is hidden.
		/// </summary>
		public bool ShowRole => _metadataProvider.GetDescribeObjectResult("user_role__sys") != null && _metadataProvider.DoesFieldExist("user_role__sys", "name__v") && _metadataProvider.DoesFieldExist("user__sys", "userroleid__v");

		public bool ShowEmail => _metadataProvider.DoesFieldExist("user__sys", "email__sys");

		public bool ShowOfficePhone => _metadataProvider.DoesFieldExist("user__sys", "office_phone__sys");

		public bool ShowMobile => _metadataProvider.DoesFieldExist("user__sys", "mobile_phone__sys");

		public string TerritoryHeader => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MYACCOUNTS_TERRITORY, MessageCatalogConstants.MSG_CAT_MYACCOUNTS, "Territory");

		/// <summary>
		/// Uses the label of the user object itself rather than a field label, and falls back to
		/// "User" when user__sys has no describe result.
		/// </summary>
		public string UserColHeader => _metadataProvider.GetDescribeObjectResult("user__sys")?.Label ?? "User";

		public string DescriptionColHeader => _metadataProvider.GetObjectFieldLabel("description__v", RepoTerritory.QueryService.GetTerritoryObjectName(), "Description");

		public string RoleColHeader => _metadataProvider.GetDescribeObjectResult("user_role__sys")?.Label ?? "Role";

		public string EmailColHeader => _metadataProvider.GetObjectFieldLabel("email__sys", "user__sys", "Email");

		public string OfficePhoneColHeader => _metadataProvider.GetObjectFieldLabel("office_phone__sys", "user__sys", "Office Phone");

		public string MobileColHeader => _metadataProvider.GetObjectFieldLabel("mobile_phone__sys", "user__sys", "Mobile");


		private RelayCommand<string> _emailClickedCommand;

		/// <summary>
		/// Created on the first read and reused after that.
		/// </summary>
		public RelayCommand<string> EmailClickedCommand => _emailClickedCommand ?? (_emailClickedCommand = new RelayCommand<string>(OnEmailClicked));

		private async void OnEmailClicked(string email)
		{
			if (!string.IsNullOrEmpty(email))
			{
				try
				{
					await Launcher.LaunchUriAsync(
						email.Trim().ToUpper().StartsWith("MAILTO:")
							? new Uri(email)
							: new Uri("mailto:" + email));
				}
				catch
				{
				}
			}
		}

		// -- col widths

		private const int COL_WIDTH_SMALL = 120;
		private const int COL_WIDTH_MEDIUM = 160;
		private const int COL_WIDTH_LARGE = 200;
		private const int COL_WIDTH_ZERO = 0;

		/// <summary>
		/// Visible columns get fixed widths: 120 for territory and user, 200 for description, role
		/// and email, and 160 for the two phones. A hidden column gets width 0, so it collapses and
		/// leaves no gap.
		/// </summary>
		public GridLength TerritoryColWidth => ShowTerritoryName ? new GridLength(COL_WIDTH_SMALL) : new GridLength(COL_WIDTH_ZERO);

		public GridLength UserNameColWidth => ShowUserName ? new GridLength(COL_WIDTH_SMALL) : new GridLength(COL_WIDTH_ZERO);

		public GridLength DescriptionColWidth => ShowDescription ? new GridLength(COL_WIDTH_LARGE) : new GridLength(COL_WIDTH_ZERO);

		public GridLength RoleColWidth => ShowRole ? new GridLength(COL_WIDTH_LARGE) : new GridLength(COL_WIDTH_ZERO);

		public GridLength EmailColWidth => ShowEmail ? new GridLength(COL_WIDTH_LARGE) : new GridLength(COL_WIDTH_ZERO);

		public GridLength OfficePhoneColWidth => ShowOfficePhone ? new GridLength(COL_WIDTH_MEDIUM) : new GridLength(COL_WIDTH_ZERO);

		public GridLength MobileColWidth => ShowMobile ? new GridLength(COL_WIDTH_MEDIUM) : new GridLength(COL_WIDTH_ZERO);

		/// <summary>
		/// Left null, not empty, when no column passes its check.
		/// </summary>
		public List<FLSAccessField> FLSTerritoryUserInfoFields { get; set; }

		private void InitFLSTerritoryUserInfoFields()
		{
			// Takes a snapshot of each Show result once, at construction. Later metadata changes
			// still affect the column widths, which are re-read, but not this list. The Sequence
			// values follow the left-to-right column order.
			var allFLSTerritoryUserInfoFields = new List<FLSAccessField>
			{
				new FLSAccessField { FieldName = "name__v", SObjectName = RepoTerritory.QueryService.GetTerritoryObjectName(), HasFLSAccess = ShowTerritoryName, Sequence = 0 },
				new FLSAccessField { FieldName = "name__v", SObjectName = "user__sys", HasFLSAccess = ShowUserName, Sequence = 1 },
				new FLSAccessField { FieldName = "description__v", SObjectName = RepoTerritory.QueryService.GetTerritoryObjectName(), HasFLSAccess = ShowDescription, Sequence = 2 },
				new FLSAccessField { FieldName = "name__v", SObjectName = "user_role__sys", HasFLSAccess = ShowRole, Sequence = 3 },
				new FLSAccessField { FieldName = "email__sys", SObjectName = "user__sys", HasFLSAccess = ShowEmail, Sequence = 4 },
				new FLSAccessField { FieldName = "office_phone__sys", SObjectName = "user__sys", HasFLSAccess = ShowOfficePhone, Sequence = 5},
				new FLSAccessField { FieldName = "mobile_phone__sys", SObjectName = "user__sys", HasFLSAccess = ShowMobile, Sequence = 6}
			}.Where(x => x.HasFLSAccess)
				.ToList();

			// Sorting by Sequence means consumers get columns left to right, whatever order the
			// initializer lists them in.
			var sortedList = allFLSTerritoryUserInfoFields.OrderBy(x => x.Sequence)
				.ToList();

			if (sortedList?.Count > 0)
			{
				FLSTerritoryUserInfoFields = new List<FLSAccessField>();
				foreach (var x in sortedList)
				{
					FLSTerritoryUserInfoFields.Add(x);
				}
			}
		}
	}
}
