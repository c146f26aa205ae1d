/*
 * Backs the home page widget that lists territory adds and drops for accounts, with localized
 * labels and column switches for the view. The constructor calls LoadData, which reads the
 * cutoff-day setting and account metadata. It then has getData read the AccountDelta_vod table
 * newest first, keeping rows inside the cutoff window and deleting rows with no date or an older
 * one. UpdateCounts then tallies adds and drops. Each data-merge event repeats this reload on the
 * UI thread until Cleanup removes the handler.
 */
using AutoMapper;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Service;
using SeltaVo.Localization;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.View.Utility;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Database;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Utils;
using SQLite;

namespace SeltaVo.ViewModel.HomePage
{
    public class HPDataAccountDelta : TortenexObservableObject, IHomePageVM
    {
        /// <summary>
        /// Resolved once per instance through the service locator and used for field labels, field
        /// checks and object types.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private int _countAdd;
        private int _countDrop;
        private bool _enableParentAccount = false;
        private bool _enableAccountIdentifier = false;

        /// <summary>
        /// The public field bypasses change notification. LoadData sets it and then raises the
        /// list properties.
        /// </summary>
        public ObservableCollection<object> _listData = new ObservableCollection<object>();
        /// <summary>
        /// The setter compares by reference, so assigning the same collection raises nothing; a new
        /// one also refreshes CountText and HasData, which are derived from it.
        /// </summary>
        public ObservableCollection<object> ListData
        {
            get
            {
                return _listData;
            }
            set
            {
                if (!ReferenceEquals(_listData, value))
                {
                    _listData = value;
                    RaisePropertyChanged(nameof(ListData));
                    RaisePropertyChanged(nameof(CountText));
                    RaisePropertyChanged(nameof(HasData));
                }
            }
        }

        public MAccountDelta CurrentRow { get; set; }

        /// <summary>
        /// Each label is looked up in the message catalog on every read, with the English text as
        /// the fallback when the key is missing.
        /// </summary>
        public string LabelTitle => MessageManager.getMessageCatalogWithDefault("HOME_TERR_DELTA_TITLE", MessageCatalogConstants.MSG_CAT_TABLET, "Territory Adds & Drops");
        public string LabelNone => MessageManager.getMessageCatalogWithDefault("HOME_TERR_DELTA_NOTIFY_TOOLTIP_NO", MessageCatalogConstants.MSG_CAT_TABLET, "No changes");
        public string LabelAdded => MessageManager.getMessageCatalogWithDefault("Added", MessageCatalogConstants.MSG_CAT_COMMON, "Added");
        public string LabelDropped => MessageManager.getMessageCatalogWithDefault("Dropped", MessageCatalogConstants.MSG_CAT_COMMON, "Dropped");
        public string LabelColAccount => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_ACCOUNT_LABEL, MessageCatalogConstants.MSG_CAT_COMMON, "Account");
        /// <summary>
        /// Unlike the other column labels, this one is a fixed string and is not looked up.
        /// </summary>
        public string LabelColParentAccount => "Parent Account";
        public string LabelColAccountIdentifier => _metadataProvider.GetObjectFieldLabel("account_identifier__v", "account__v", "Account Identifier");
        public string LabelColType => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_TYPE, MessageCatalogConstants.MSG_CAT_COMMON, "Type");
        public string LabelColDateChanged => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_TERR_DELTA_DATE_CHANGED_COL_LABEL, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_TERR_DELTA_DATE_CHANGED_COL_LABEL);
        public string LabelTitleAccountDialog => MessageManager.getMessageCatalogWithDefault("HOME_TERR_DELTA_ACCOUNT_DIALOG_TITLE", MessageCatalogConstants.MSG_CAT_TABLET, "Record Information");
        public string LabelDialogId => _metadataProvider.GetObjectFieldLabel("id", "account__v", "id");
        public string LabelDialogName => _metadataProvider.GetObjectFieldLabel("name__v", "account__v", "Name");

        /// <summary>
        /// Both are computed from ListData on each read, so a binding sees new values only when
        /// their change is raised.
        /// </summary>
        public bool HasData => ListData.Count > 0;
        public string CountText => ViewUtils.CountText(ListData.Count);
        /// <summary>
        /// UpdateCounts writes _countAdd and _countDrop directly, bypassing these setters, so
        /// OnDataMergeOccurred raises CountAdd and CountDrop itself after a reload.
        /// </summary>
        public int CountAdd
        {
            get { return _countAdd; }
            set
            {
                if (_countAdd != value)
                {
                    _countAdd = value;
                    RaisePropertyChanged(nameof(CountAdd));
                }
            }
        }
        public int CountDrop
        {
            get { return _countDrop; }
            set
            {
                if (_countDrop != value)
                {
                    _countDrop = value;
                    RaisePropertyChanged(nameof(CountDrop));
                }
            }
        }
        public bool EnableParentAccount
        {
            get { return _enableParentAccount; }
            set
            {
                if (_enableParentAccount != value)
                {
                    _enableParentAccount = value;
                    RaisePropertyChanged(nameof(EnableParentAccount));
                }
            }
        }
        public bool EnableAccountIdentifier
        {
            get { return _enableAccountIdentifier; }
            set
            {
                if (_enableAccountIdentifier != value)
                {
                    _enableAccountIdentifier = value;
                    RaisePropertyChanged(nameof(EnableAccountIdentifier));
                }
            }
        }


        /// <summary>
        /// Rebuilt on every LoadData from all account object types, keyed by object type Id.
        /// </summary>
        public Dictionary<string, ObjectType> mapAccountRecordTypes;

        /// <summary>
        /// Refreshed on every LoadData from the metadata provider's active business professional
        /// object type.
        /// </summary>
        private string recTypeBusinessProfessional = string.Empty;

        /// <summary>
        /// Starts at the catalog default and is replaced from settings in LoadData; getData
        /// subtracts it from today to get the cutoff date.
        /// </summary>
        public int MaxCutoffDays = MessageCatalogConstants.DEFAULT_HOME_TERR_DELTA_NUM_DAYS;

        /// <summary>
        /// LoadData runs before subscribing, so the list and counts exist before any merge can
        /// trigger a reload.
        /// </summary>
        public HPDataAccountDelta()
        {
            LoadData();
            // If merge occurs, need to refresh table
            var auto = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (auto is not null)
            {
                // Removing before adding keeps at most one subscription of this instance's
                // handler.
                auto.OnDataMergeOccurred -= this.OnDataMergeOccurred;
                auto.OnDataMergeOccurred += this.OnDataMergeOccurred;
            }
        }

        /// <summary>
        /// After this, merges no longer reload this instance.
        /// </summary>
        public override void Cleanup()
        {
            var auto = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            if (auto is not null)
            {
                auto.OnDataMergeOccurred -= this.OnDataMergeOccurred;
            }
        }

        /// <summary>
        /// Any merge causes a full reload, whatever names arrive in obj, and the work is posted to
        /// the UI thread so bound properties change there.
        /// </summary>
        public void OnDataMergeOccurred(HashSet<string> obj)
        {
            ThreadingUtil.RunOnUIHigh(() =>
            {
                LoadData();
                RaisePropertyChanged(nameof(CountAdd));
                RaisePropertyChanged(nameof(CountDrop));
            });
        }

        private void LoadData()
        {
            // The setting name is derived from the message name; if the setting is absent, the
            // catalog entry and then the built-in default are used.
            MaxCutoffDays = TortenexSettings.GetIntegerWithDefault(TortenexSettings.ConvertMessageNameToSettings(MessageCatalogConstants.MSG_HOME_TERR_DELTA_NUM_DAYS), MessageCatalogConstants.MSG_HOME_TERR_DELTA_NUM_DAYS, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_TERR_DELTA_NUM_DAYS);

            mapAccountRecordTypes = _metadataProvider.GetObjectTypes("account__v", ObjectTypeFilter.All).ToDictionarySafe(i => i.Id, i => i);

            EnableParentAccount = TortenexSettings.GetBooleanWithDefault("enable_account_parent_display__v", false);
            // The identifier column is shown only when account__v actually has the
            // account_identifier__v field.
            EnableAccountIdentifier = _metadataProvider.DoesFieldExist("account__v", "account_identifier__v");
            recTypeBusinessProfessional = _metadataProvider.GetActiveBusinessProfessionalObjectTypeId();

            // The counts must be computed before the list properties are raised. The backing
            // field already holds the new instance, so the list properties are raised here.
            _listData = getData();
            UpdateCounts();
            RaisePropertyChanged(nameof(ListData));
            RaisePropertyChanged(nameof(CountText));
            RaisePropertyChanged(nameof(HasData));
        }
        /// <summary>
        /// Every row is treated as an MAccountDelta: isadd__v true counts as an add, anything else
        /// as a drop. For example, three rows with two adds give 2 adds and 1 drop.
        /// </summary>
        private void UpdateCounts()
        {
            _countAdd = 0;
            _countDrop = 0;
            foreach (object obj in _listData)
            {
                if (((MAccountDelta)obj).isadd__v)
                {
                    _countAdd++;
                }
                else
                {
                    _countDrop++;
                }
            }
        }

        private ObservableCollection<object> getData()
        {
            // With MaxCutoffDays 7 on the 15th, the cutoff is the 8th; rows dated on the 8th at
            // any time are kept, because only their date part is compared.
            var cutoffDate = DateTime.Today.Date.AddDays(-MaxCutoffDays);
            ParseUtils.processAccountDeltaNew();
            var datas = new ObservableCollection<object>();

            var connection = DbFunc.NewPooledConn;
            var cmd = connection.CreateCommand();

            // Newest first, and rows are added in that order, so the list keeps it.
            cmd.CommandText = @"
Select id, Name, isadd__v, account__v, modifieddate__v, object_type__v, account_identifier__v, parent_account__v 
FROM AccountDelta_vod 
ORDER BY modifieddate__v DESC";

            SQLiteDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                var indexId = reader.GetOrdinal("id");
                var indexName = reader.GetOrdinal("Name");
                var isAdd = reader.GetOrdinal("isadd__v");
                var indexAccountId = reader.GetOrdinal("account__v");
                var indexModified = reader.GetOrdinal("modifieddate__v");
                var indexObjType = reader.GetOrdinal("object_type__v");
                var indexAcctId = reader.GetOrdinal("account_identifier__v");
                var indexParent = reader.GetOrdinal("parent_account__v");
                // These flags let the deletes below run only when a skipped row of that kind was
                // seen.
                bool nullmodifierExisted = false;
                bool modifiedBeforeCutoffDaysExisted = false;
                while (reader.Read())
                {
                    var dt = reader.VGetDateTime(indexModified);
                    if (!dt.HasValue)
                    {
                        nullmodifierExisted = true;
                        continue;
                    }
                    var time = dt.Value;
                    if (time.Date < cutoffDate)
                    {
                        modifiedBeforeCutoffDaysExisted = true;
                        continue;//too old, ignore
                    }
                    var row = new MAccountDelta()
                    {
                        id = reader.VGetString(indexId),
                        name__v = reader.VGetString(indexName),
                        isadd__v = reader.ValStringAsBool(isAdd) ?? false,
                        account__v = reader.VGetString(indexAccountId),
                        modifieddate__v = reader.VGetDateTime(indexModified),
                        object_type__v = reader.VGetString(indexObjType),
                        account_identifier__v = reader.VGetString(indexAcctId),
                        parent_account__v = reader.VGetString(indexParent),
                    };

                    datas.Add(row);

                }

                // Delete
                if (nullmodifierExisted)
                {
                    // Rows skipped for having no date are removed so later loads do not read them
                    // again.
                    cmd.CommandText = "DELETE FROM AccountDelta_vod WHERE modifieddate__v IS NULL";
                    cmd.ExecuteNonQuery();
                }
                if (modifiedBeforeCutoffDaysExisted)
                {
                    // Uses the same cutoff date as the skip above, formatted with the project's
                    // database date conversion.
                    cmd.CommandText = $"DELETE FROM AccountDelta_vod WHERE modifieddate__v < '{LocalizationUtils.convertSourceDatetimeToDBString(cutoffDate)}'";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The reader is closed whether or not reading failed; after an exception, the rows
                // added before it are still returned.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return datas;
        }

        IHomePageWidget _hpWidget;
        public IHomePageWidget HomePageWidget { get => _hpWidget; set => _hpWidget = value; }

        /// <summary>
        /// The section takes 0.7 of the width when there are rows and 0.3 when the list is empty.
        /// </summary>
        public double SectionWidth => IsAnyData ? 0.7 : 0.3;
        public bool IsAnyData => HasData;

        /// <summary>
        /// Asks the concrete NavigationService for the current page name.
        /// </summary>
        public string BackName => (ServiceLocator.Current.GetInstance<INavigationService>() as Service.NavigationService).GetCurrentPageName();
    }
}
