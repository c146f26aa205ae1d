/*
 * Builds one section of a KOL profile for an account. Each section has an object type, a title, an
 * icon, its records and the visibility of the empty-state message. The main constructor sets the
 * parent, object name, colour and account, then runs init. init queries the records and then
 * derives the row-count text and the visibilities from them. For publications, clinical trials and
 * event attendees, the query also matches linked record IDs fetched through RepoKOL, in addition
 * to the direct account match.
 */
using CommunityToolkit.WinUI.Helpers;
using Metadata.SeltaVo.Metadata;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Util;
using SeltaVo.View;

namespace SeltaVo.ViewModel.Account.KOLProfile
{
	public class VMKOLProfileSection : VMBase
	{
		// This is just a workaround. The object names don't properly use vod.
		Dictionary<string, string> _titleObjects = new Dictionary<string, string>
		{
			{ "clinical_trial__v", "stakeholder_clinical_trial__v" },
			{ "publication__v", "stakeholder_publication__v" }
		};

		VMKOLProfile _parentVM;

		string _objName;
		string _title;
		SolidColorBrush _moduleColorBrush;
		string _accountId;
		List<SObject> _sObjs;
		string _rowCount;
		string _noRecordsMsg;
		Visibility _noRecordsMsgVisibility;
		Visibility _relatedInfoSummaryChartVisibility;
		Visibility _goToListVisibility;
		bool _isSelected;

		#region Properties

		public string ObjName
		{
			get => _objName;
			set
			{
				_objName = value;
				RaisePropertyChanged("ObjName");
			}
		}
		// This is here in case for when we will need to use other object fields from vmrelationship instead of the ObjName.
		public string RelatedListName { get; set; }
		public string Title
		{
			get
			{
				if (string.IsNullOrEmpty(_title))
				{
					// Reads the plural label of the mapped name when ObjName is in _titleObjects,
					// and of ObjName itself otherwise; for example, publication__v is looked up as
					// stakeholder_publication__v. If no describe result is found, the title stays
					// null and the lookup is tried again on the next read.
					var describeObjectResult = this.MetadataProvider.GetDescribeObjectResult(_titleObjects.ContainsKey(this.ObjName) ? _titleObjects[this.ObjName] : this.ObjName);
					if (describeObjectResult != null)
						this._title = describeObjectResult.LabelPlural;
				}
				return _title;
			}
			set
			{
				_title = value;
				RaisePropertyChanged("Title");
			}
		}
		public string TitleWithRowCount
		{
			get
			{
				// Worked out from the current SObjs count on each read; for example,
				// "Publications" with 3 rows gives "Publications (3)".
				return this.Title + " (" + this.NumRows + ")";
			}
		}
		public string RowCountText
		{
			get
			{
				return " (" + this.NumRows + ")";
			}
		}
		public SolidColorBrush ModuleColorBrush
		{
			get => _moduleColorBrush;
			set
			{
				_moduleColorBrush = value;
				RaisePropertyChanged("ModuleColorBrush");
			}
		}
		public string AccountId
		{
			get => _accountId;
			set => _accountId = value;
		}
		public List<SObject> SObjs
		{
			get
			{
				// Creating an empty list on first read means NumRows and the count checks never
				// meet null.
				if (_sObjs == null)
				{
					_sObjs = new List<SObject>();
				}
				return _sObjs;
			}
			set
			{
				_sObjs = value;
				RaisePropertyChanged("SObjs");
			}
		}
		public string RowCount
		{
			get => _rowCount;
			set
			{
				_rowCount = value;
				RaisePropertyChanged("RowCount");
			}
		}
		public int NumRows
		{
			get => SObjs.Count;
		}
		public string NoRecordsMsg
		{
			get => _noRecordsMsg;
			set
			{
				_noRecordsMsg = value;
				RaisePropertyChanged("NoRecordsMsg");
			}
		}
		public Visibility NoRecordsMsgVisibility
		{
			get => _noRecordsMsgVisibility;
			set
			{
				_noRecordsMsgVisibility = value;
				RaisePropertyChanged("NoRecordsMsgVisibility");
			}
		}
		public Visibility RelatedInfoSummaryChartVisibility
		{
			get => _relatedInfoSummaryChartVisibility;
			set
			{
				_relatedInfoSummaryChartVisibility = value;
				RaisePropertyChanged("RelatedInfoSummaryChartVisibility");
			}
		}
		public Visibility GoToListVisibility
		{
			get => _goToListVisibility;
			set
			{
				_goToListVisibility = value;
				RaisePropertyChanged("GoToListVisibility");
			}
		}
		/// <summary>
		/// Seven eighths of the window width minus one page margin on each side; for example, a
		/// window 1600 wide gives 1400 less twice PageMargin.
		/// </summary>
		public double KOLProfileSectionWidth => (App.Window.Bounds.Width * 7.0 / 8.0) - (2 * TortenexPage.PageMargin);

		public Uri IconUri
		{
			get
			{
				// Any object name not listed returns null, so the icon has no source.
				switch (ObjName)
				{
					case "publication__v":
						return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-publications-white.svg");
					case "event_attendee__v":
						return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-medical-events.svg");
					case "clinical_trial__v":
						return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-clinical-trials-white.svg");
					case "focus_area__v":
						return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-focus-areas-white.svg");
					case "position__v":
						return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-positions-white.svg");
					case "company_collaboration__v":
						return new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-collaborations-white.svg");
					default:
						return null;
				}
			}
		}

		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				// Only setting this to true pushes the section to the parent. Deselecting leaves
				// the parent's SelectedKOLSection as it was, and sections built with the
				// parameterless constructor have no parent to update.
				SetProperty(ref _isSelected, value);
				if (value && _parentVM != null)
				{
					_parentVM.SelectedKOLSection = this;
				}
			}
		}
		#endregion


		public VMKOLProfileSection()
		{
		}

		public VMKOLProfileSection(VMKOLProfile parentVM, string objName, SolidColorBrush moduleColor, string acctId)
		{
			this._parentVM   = parentVM;
			this.ObjName     = objName;
			ModuleColorBrush = moduleColor;
			AccountId        = acctId;
			// init reads ObjName and AccountId, so both must be assigned before this call.
			init();
		}

		void init()
		{
			NoRecordsMsg = MessageManager.getMessageCatalogWithDefault("NO_RECORDS", MessageCatalogConstants.MSG_CAT_COMMON, "No records to display");

			// Must run before RowCount and setVisibilities, because both read SObjs.
			this.getSObjects();

			// Only exactly one record uses the singular message. Zero and many both use the "{0}
			// rows" message, so 0 gives "0 rows".
			if (SObjs.Count == 1)
			{
				RowCount = MessageManager.getMessageCatalogWithDefault("ONE_ROW", MessageCatalogConstants.MSG_CAT_TABLET, "1 row");
			}
			else
			{
				RowCount = MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS", MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows", SObjs.Count.ToString());
			}


			setVisibilities();
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted literal; for example, O'Neil
		/// becomes O''Neil. A null value stays null.
		/// </summary>
		static string EscapeQuotes(string value) => value?.Replace("'", "''");

		void getSObjects()
		{
			var whereClause = new StringBuilder();
			
			// Focus areas, collaborations and positions link straight to the account through
			// account__v, as the final else branch does.
			if ("focus_area__v".Equals(ObjName) ||
				"company_collaboration__v".Equals(ObjName) ||
				"position__v".Equals(ObjName))
			{
				whereClause.Append("account__v='" + EscapeQuotes(this.AccountId) + "'");
			}
			// For these objects, we need to use many to many relationship in api12.0+, but also going forward.
			else if ("publication__v".Equals(ObjName))
			{
				// Each of these three branches fetches the linked IDs for its own object and
				// passes them to SetSpecialWhereClause. That method adds the IDs as an alternative
				// match alongside the account.
				var relatedKOLItemIds = RepoKOL.GetSObjectIdsByAssociatedId("publication__v", AccountId);
				SetSpecialWhereClause("publication__v", ref whereClause, relatedKOLItemIds);
			}
			else if ("clinical_trial__v".Equals(ObjName))
			{
				var relatedKOLItemIds = RepoKOL.GetSObjectIdsByAssociatedId("clinical_trial__v", AccountId);
				SetSpecialWhereClause("clinical_trial__v", ref whereClause, relatedKOLItemIds);
			}
			else if ("event_attendee__v".Equals(ObjName))
			{
				var relatedKOLItemIds = RepoKOL.GetSObjectIdsByAssociatedId("event_attendee__v", AccountId);
				SetSpecialWhereClause("event_attendee__v", ref whereClause, relatedKOLItemIds);
			}
			// For all other objects, they are related by the straight up field 'account__v'
			else
			{
				whereClause.Append("account__v='" + EscapeQuotes(this.AccountId) + "'");
			}

			// The query runs synchronously during construction, so building a section calls the
			// data service.
			this.SObjs = DataServiceUtils.GetObjectsByQuery(ObjName, whereClause.ToString()).ToList();
		}

		/// <summary>
		/// Any other object name returns early and leaves the builder empty. With IDs p1 and p2 and
		/// account A, publications and clinical trials get account__v='A' or id in ('p1','p2').
		/// Event attendees match the IDs against medical_event__v instead of id.
		/// </summary>
		void SetSpecialWhereClause(string objectName, ref StringBuilder whereClause, List<string> Ids)
		{
			if (!"publication__v".Equals(objectName) &&
				!"clinical_trial__v".Equals(objectName) &&
				!"event_attendee__v".Equals(objectName))
			{
				return;
			}

			if (Ids != null && Ids.Count > 0)
			{
				if ("publication__v".Equals(objectName) || "clinical_trial__v".Equals(objectName))
				{
					whereClause.Append("account__v='" + EscapeQuotes(this.AccountId) + "' or id in (");
				}
				else if ("event_attendee__v".Equals(objectName))
				{
					whereClause.Append("account__v='" + EscapeQuotes(this.AccountId) + "' or medical_event__v in (");
				}

				foreach (var id in Ids)
				{
					whereClause.Append("'" + EscapeQuotes(id) + "',");
				}

				// Removes the comma the loop leaves after the last ID, then closes the list. This
				// relies on at least one ID having been appended.
				whereClause.Remove(whereClause.Length - 1, 1).Append(")");
			}
			else
			{
				// With null or no IDs, the clause is just the account match.
				if ("publication__v".Equals(objectName) || "clinical_trial__v".Equals(objectName))
				{
					whereClause.Append("account__v='" + EscapeQuotes(this.AccountId) + "'");
				}
				else if ("event_attendee__v".Equals(objectName))
				{
					whereClause.Append("account__v='" + EscapeQuotes(this.AccountId) + "'");
				}
			}
		}

		void setVisibilities()
		{
			// An empty result shows only the no-records message. Any rows show the summary chart
			// and the go-to-list link and hide the message.
			if (SObjs.Count > 0)
			{
				NoRecordsMsgVisibility = Visibility.Collapsed;
				RelatedInfoSummaryChartVisibility = Visibility.Visible;
				GoToListVisibility = Visibility.Visible;
			}
			else
			{
				NoRecordsMsgVisibility = Visibility.Visible;
				RelatedInfoSummaryChartVisibility = Visibility.Collapsed;
				GoToListVisibility = Visibility.Collapsed;
			}
		}
	}
}
