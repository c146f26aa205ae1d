/*
 * Builds and manages the coaching report list page: it queries coaching_report__v records with
 * their manager and employee user names, turns them into CoachReportData rows, and exposes
 * sorting, add, edit and delete commands. PrepareReportDataForDisplay must run before the list has
 * rows; it replaces ReportData, which the grid binds to. The row action flyout built by
 * BuildVMActionFlyout routes Edit through EditCommand to ViewOrEditReport, and Delete through
 * DeleteCommand, a confirmation dialog and processDelete to DeleteReport. Edit rights come from
 * the static IsAllowToEdit, which checks object metadata and the record's IsLocked value on every
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Controls;
using SeltaVo.Metadata;
using SeltaVo.Localization;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Sync;
using Microsoft.UI.Xaml.Controls.Primitives;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// List page view model; the status picklist map is filled once in the constructor and read by
    /// GetStatusMappingPicklist for every row built later.
    /// </summary>
    public class VMCoachReport : VMBase {
        private ObservableCollection<CoachReportData> _reportData;
        private int _rowCount;
        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _editCommand;
        private RelayCommand<Microsoft.UI.Xaml.Controls.Button> _deleteCommand;

        /// <summary>
        /// Maps a status picklist value name to its display label, holding only the active values
        /// present when the view model was created.
        /// </summary>
        private Dictionary<string, string> _coachRptStatusPicklist = new();

        /// <summary>
        /// Invoked by processDelete after a delete; it does nothing unless the page assigns a
        /// reload handler.
        /// </summary>
        public Action ReloadData = () => { };

        /// <summary>
        /// Column headers come from the field labels in metadata, and a field missing from metadata
        /// gives an empty header rather than a null.
        /// </summary>
        public VMCoachReport() {
            this.ColumnReportName = GetColumnHeaderLabel("name__v");
            this.ColumnManager = GetColumnHeaderLabel("manager__v");
            this.ColumnEmployee = GetColumnHeaderLabel("employee__v");
            this.ColumnStatus = GetColumnHeaderLabel("coaching_report_status__v");
            this.ColumnReviewDate = GetColumnHeaderLabel("review_date__v");

            ReportData = new ObservableCollection<CoachReportData>();
            PageTitle = MetadataProvider.GetDescribeObjectResult("coaching_report__v")?.LabelPlural ?? "Coaching Reports";

            var statusFld = this.MetadataProvider.GetObjectField("coaching_report_status__v", "coaching_report__v", true);
            if (statusFld is object && statusFld.ActivePicklistValues is object) {
                // If a name appears twice, the indexer assignment keeps the last label instead of
                // throwing as Add would.
                foreach (PicklistEntry PK in statusFld.ActivePicklistValues) {
                    _coachRptStatusPicklist[PK.Name] = PK.Label;
                }
            }
        }

        public ObservableCollection<CoachReportData> ReportData {
            get { return _reportData; }
            // RowCount has no backing field, so it is announced only when the whole collection is
            // replaced here; adding or removing items in place does not raise it.
            set {
                _reportData = value;
                OnPropertyChanged("ReportData");
                OnPropertyChanged("RowCount");
            }
        }

        public string ColumnReportName { get; set; }
        public string ColumnManager { get; set; }
        public string ColumnEmployee { get; set; }
        public string ColumnStatus { get; set; }
        public string ColumnReviewDate { get; set; }

        public int RowCount {
            get => ReportData.Count;
        }

        public string PageTitle { get; set; }

        public String NewLabel { get { return CommonMessageManager.GetNewMessage(); } }

        /// <summary>
        /// Adding needs both the mobile_id__v field to be creatable and the object to be creatable;
        /// a missing field gives false before CanCreate is checked.
        /// </summary>
        public bool IsAbleToAdd {
            get {
                var nameField = this.MetadataProvider.GetObjectField("mobile_id__v", "coaching_report__v");
                if (nameField is null || !nameField.Creatable)
                    return false;

                return MetadataProvider.CanCreate("coaching_report__v");
            }
        }

        public CoachReportData CurrentSelectedItem { get; set; }
        /// <summary>
        /// Rebuilds all rows for the given user and swaps in a new collection, so bindings to
        /// ReportData and RowCount refresh together.
        /// </summary>
        internal void PrepareReportDataForDisplay(String userId) {
            var rptData = GetReportData(userId);
            var reports = new List<CoachReportData>();
            foreach (var item in rptData) {
                // Records that are not MCoachingReport are skipped, so the row count can be lower
                // than the query result count.
                if (item is MCoachingReport report) {
                    var newItem = new CoachReportData();
                    newItem.Model = report;
                    
                    // The references are filled only when GetReportData added the matching parent
                    // query; without it Manager and Employee stay null.
                    if (report.References is object && report.References.Count > 0 && report.References.ContainsKey("manager__vr")) {
                        if (report.References["manager__vr"] is object) {
                            newItem.Manager = report.References["manager__vr"].name__v;
                        }
                    }
                    if (report.References is object && report.References.Count > 0 && report.References.ContainsKey("employee__vr")) {
                        if (report.References["employee__vr"] is object) {
                            newItem.Employee = report.References["employee__vr"].name__v;
                        }
                    }
                    // An unknown status value is shown as the raw value; a null status becomes an
                    // empty string.
                    newItem.Status = GetStatusMappingPicklist(report.coaching_report_status__v);
                    newItem.Id = report.id;
                    newItem.NonSyncNewData = report.IsDeleteable();
                    // The manager flag is an exact string comparison of the manager id with the
                    // user id passed in.
                    newItem.IsManager = report.manager__v == userId;
                    newItem.ManagerId = report.manager__v;
                    newItem.EmployeeId = report.employee__v;
                    newItem.ReportName = report.name__v;
                    newItem.ReviewDate = report.review_date__v;
                    reports.Add(newItem);
                }
            }

            ReportData = new ObservableCollection<CoachReportData>(reports);
        }

        /// <summary>
        /// An empty id returns an empty list without querying; otherwise the id is not used in the
        /// query and all non-deleted reports are returned.
        /// </summary>
        private IList<SObject> GetReportData(string Id) {
            var reports = new List<SObject>();
            if (string.IsNullOrEmpty(Id)) {
                return reports;
            }

            var selectedFields = new HashSet<string>() { "name__v", "employee__v", "manager__v", "review_date__v", "coaching_report_status__v" };

            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "coaching_report__v";
            dataService.SelectFields = selectedFields;
            // The where clause is a fixed string, so no value from the caller is interpolated into
            // it.
            dataService.WhereClause = string.Format($"IsDeleted = 'false'");

            // Each parent lookup to user__sys is added only when the field exists in metadata,
            // which keeps the query valid when the field is absent; the relationship names match
            // the keys read in PrepareReportDataForDisplay.
            if (MetadataProvider.DoesFieldExist("coaching_report__v", "employee__v")) {
                var ds1 = DataServiceFactory.GetInstance();
                ds1.ObjectName = "user__sys";
                ds1.SelectFields = new HashSet<string> { "id", "name__v" };
                dataService.AddParent("employee__vr", ds1);
            }

            if (MetadataProvider.DoesFieldExist("coaching_report__v", "manager__v")) {
                var ds2 = DataServiceFactory.GetInstance();
                ds2.ObjectName = "user__sys";
                ds2.SelectFields = new HashSet<string> { "id", "name__v" };
                dataService.AddParent("manager__vr", ds2);
            }

            // Execute the query
            dataService.Execute();

            return dataService.GetSObjects();
        }

        /// <summary>
        /// Sorts in place by clearing the collection and adding the ordered rows back, so the same
        /// collection instance stays bound.
        /// </summary>
        public void DoSort(string fieldName, bool isAscending) {
            if (fieldName.IsNothing() || !ReportData.Any()) {
                return;
            }

            Func<CoachReportData, object> orderFunction;
            switch (fieldName) {
                case "Employee":
                    orderFunction = x => x.Employee;
                    break;
                case "Manager":
                    orderFunction = x => x.Manager;
                    break;
                case "Status":
                    orderFunction = x => x.Status;
                    break;
                case "ReviewDate":
                    // Null dates become DateTime.MinValue, so reports without a review date come
                    // first ascending and last descending.
                    orderFunction = x => x.ReviewDate ?? DateTime.MinValue;
                    break;
                default:
                    // Any other name, including "ReportName", sorts by one constant key; because
                    // LINQ ordering is stable, the current order is kept.
                    orderFunction = x => string.Empty;
                    break;
            }

            List<CoachReportData> sortedData = isAscending
              ? ReportData.OrderBy(orderFunction).ToList()
              : ReportData.OrderByDescending(orderFunction).ToList();

            ReportData.Clear();
            ReportData.AddRange(sortedData);
        }

        /// <summary>
        /// A new command object is created on every read of this property, unlike EditCommand and
        /// DeleteCommand, which are cached.
        /// </summary>
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> CommandAddCoachReport
        {
            get
            {
                return new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(sender =>
                {                    
                    AddReportEntry(sender);
                });
            }
        }

        /// <summary>
        /// Looks up the stored record by id and does nothing if it is not found, so the row stays
        /// in the list in that case.
        /// </summary>
        public void DeleteReport(CoachReportData entry) {
            if (entry == null)
                return;

            var Id = entry.Id;
            SObject obj = DataServiceUtils.GetObjectFromId("coaching_report__v", Id);
            if (obj != null) {
                var mergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
                // Auto-sync merging is turned off before the delete and the send it triggers, then
                // set back to whatever the current navigation state calls for.
                mergeManager.SetMergeStatus(false);
                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "coaching_report__v";
                dataService.Delete(obj);

                RealTimeSyncUtils.TriggerAutoSend();

                mergeManager.SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

                // The row is removed from the bound collection only after the stored record is
                // deleted.
                var itemToRemove = _reportData.FirstOrDefault(x => x.Id == Id);
                if (itemToRemove != null) {
                    _reportData.Remove(itemToRemove);
                }
            }
        }

        /// <summary>
        /// Passing true opens the record read-only; false opens it for editing. The created view
        /// model is cast to VMCoachReport to reach its navigation service.
        /// </summary>
        public void ViewOrEditReport(CoachReportData entry, bool view) {
            if (entry == null)
                return;

            var viewConfig = view == true ? eObjectState.VIEW : eObjectState.EDIT;
            Dictionary<string, object> navigationParams = new Dictionary<string, object>();
            var vm = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(entry.Id, "coaching_report__v", null, viewConfig, navigationParams);
            (vm as VMCoachReport).NavigationService.Navigate("coaching_report__v", vm);
        }

        /// <summary>
        /// The flyout is created closed and placed below the tapped element; the RecordTypeSelector
        /// receives it with the object name and handles record type choice from there.
        /// </summary>
        private void AddReportEntry(Microsoft.UI.Xaml.FrameworkElement ui) {
            var flyout = new TortenexFlyout
            {
                IsOpen = false,
                Placement = PlacementMode.Bottom,
                PlacementTarget = ui
            };

            Dictionary<string, object> navParams = new Dictionary<string, object>();
            navParams.Add("SObjName", "coaching_report__v");

            flyout.Content = new RecordTypeSelector(flyout, navParams, ObjectTypeFilter.ALL);
        }

        private string GetColumnHeaderLabel(string fieldName)
        {
            var field = MetadataProvider.GetObjectField(fieldName, "coaching_report__v");
            if (field is object)
            {
                return field.Label;
            }

            return string.Empty;
        }

        /// <summary>
        /// Edit appears only when the record may be edited; Delete also needs NonSyncNewData, which
        /// came from the model's IsDeleteable when the row was built. Each IsAllowToEdit read here
        /// runs a fresh metadata and record lookup.
        /// </summary>
        internal VMActionItems BuildVMActionFlyout(CoachReportData data)
        {
            // Create individual menu actions
            List<ActionItem> actionItems = new List<ActionItem>();
            if (data.IsAllowToEdit)
            {
                // The Self binding passes the menu button itself as the command parameter, which
                // OnEditAction reads; the ActionTag carries the row data.
                actionItems.Add(new ActionItem()
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit"),
                    CommandPath = "EditCommand",
                    CommandParameterBinding = new Microsoft.UI.Xaml.Data.Binding()
                    {
                        RelativeSource = new
                        Microsoft.UI.Xaml.Data.RelativeSource()
                        {
                            Mode = Microsoft.UI.Xaml.Data.RelativeSourceMode.Self
                        }
                    },
                    ActionTag = data,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.Tertiary
                });
            }

            if (data.IsAllowToEdit && data.NonSyncNewData)
            {
                actionItems.Add(new ActionItem()
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault(
                          MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                    CommandPath = "DeleteCommand",
                    CommandParameter = "PlacementTargetButton",
                    ActionTag = data,
                    IsRedColor = true,
                    DSButtonStyle = DSButtonStyle.Flyout,
                    DSButtonType = DSButtonType.Tertiary
                });
            }

            return new VMActionItems(this, actionItems)
            {
                ActionObject = this
            };
        }

        /// <summary>
        /// Created on first use and then cached in the backing field.
        /// </summary>
        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> EditCommand => _editCommand ?? (_editCommand = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnEditAction));

        /// <summary>
        /// Resolves the row from the button's ActionItem DataContext and its ActionTag; a null
        /// button, DataContext or tag does nothing.
        /// </summary>
        private void OnEditAction(Microsoft.UI.Xaml.Controls.Button sender)
        {
            if (sender is object)
            {
                var menuButton = sender;
                var ai = (menuButton?.DataContext) as ActionItem;
                if (ai is object)
                {
                    var vm = ai.ActionTag as CoachReportData;
                    if (vm is object)
                    {
                        ViewOrEditReport(vm, false);
                    }
                }
            }
        }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> DeleteCommand => _deleteCommand ?? (_deleteCommand = new RelayCommand<Microsoft.UI.Xaml.Controls.Button>(OnDeleteAction));

        /// <summary>
        /// Shows a confirm dialog anchored to the button; processDelete is passed as the handler
        /// for the confirm choice, and nothing is deleted here directly.
        /// </summary>
        private async void OnDeleteAction(Microsoft.UI.Xaml.Controls.Button sender)
        {
            await new TortenexWarning(MessageManager.getMessageCatalog(
                MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), processDelete).Show(sender);
        }

        /// <summary>
        /// Expects the clicked button's DataContext to be the CoachReportData row; any other
        /// context does nothing, and ReloadData runs only after a delete attempt.
        /// </summary>
        private void processDelete(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Delete the record
            var menuButton = sender as Microsoft.UI.Xaml.Controls.Button;
            var vm = (menuButton?.DataContext) as CoachReportData;
            if (vm is object)
            {
                DeleteReport(vm);
                ReloadData();
            }
        }

        /// <summary>
        /// Example: with the map holding "a" mapped to "A", the value "a" returns "A", "b" returns
        /// "b", and null returns an empty string.
        /// </summary>
        private string GetStatusMappingPicklist(string statusValue) {
            string Status = statusValue == null ? string.Empty : statusValue;
            if (!_coachRptStatusPicklist.ContainsKey(Status)) {
                return Status;
            }
            return _coachRptStatusPicklist[Status];
        }

        /// <summary>
        /// Editable only when the id is non-empty, the object is editable in metadata and the
        /// stored record is not locked; a missing record or a non-bool IsLocked value still counts
        /// as editable.
        /// </summary>
        public static bool IsAllowToEdit(string Id) {
            if (string.IsNullOrEmpty(Id)) {
                return false;
            }

            var vmCoachReport = GetMetadataProvider();
            var rptObj = vmCoachReport.GetDescribeObjectResult("coaching_report__v");
            if (rptObj is null || !rptObj.Editable) {
                return false;
            }

            var isLockedField = "IsLocked";
            SObject rpt = DataServiceUtils.GetObjectFromId("coaching_report__v", Id, new string[] { isLockedField });
            if (rpt is object && rpt.CustomFields.ContainsKey(isLockedField) && rpt.CustomFields[isLockedField] is bool) {
                if((bool)rpt.CustomFields[isLockedField] == true) {
                    return false;
                }
            }
           
            return true;
        }

        /// <summary>
        /// True when the object is described and at least one of the four listed fields is returned
        /// by the metadata lookup.
        /// </summary>
        public static bool HasAccessRight
        {
            get
            {
                var vmCoachReport = GetMetadataProvider();
                var rptObj = vmCoachReport.GetDescribeObjectResult("coaching_report__v");
                if (rptObj is null) {
                    return false;
                }

                // If manager__v OR employee__v OR coaching_report_status__v OR review_date__v IS VISIBLE,
                // show the CoachingReport link.
                if (vmCoachReport.GetObjectField("manager__v", "coaching_report__v", true) is object ||
                    vmCoachReport.GetObjectField("employee__v", "coaching_report__v", true) is object ||
                    vmCoachReport.GetObjectField("coaching_report_status__v", "coaching_report__v", true) is object ||
                    vmCoachReport.GetObjectField("review_date__v", "coaching_report__v", true) is object)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Rows whose model is not a coaching report can never be deleted; otherwise the base rule
        /// and the edit rule must both pass.
        /// </summary>
        public override bool IsDeleteable()
        {
            var repo = this.Model;
            if (repo is not MCoachingReport coachingReport)
                return false;

            return base.IsDeleteable() && IsAllowToEdit(coachingReport.id);
        }

        /// <summary>
        /// Mirrors IsDeleteable, combining the base editable rule with the object and lock checks
        /// in IsAllowToEdit.
        /// </summary>
        public override bool IsEditable()
        {
            var repo = this.Model;
            if (repo is not MCoachingReport coachingReport)
                return false;

            return base.IsEditable() && IsAllowToEdit(coachingReport.id);
        }
    }

    /// <summary>
    /// One display row of the report grid, filled only by PrepareReportDataForDisplay; Model keeps
    /// the source record for later use.
    /// </summary>
    public class CoachReportData
    {
        public MCoachingReport Model { get; set; }
        public string Id { get; set; }
        public string Manager { get; set; }
        public string Employee { get; set; }
        public string ManagerId { get; set; }
        public string EmployeeId { get; set; }
        public string Status { get; set; }
        public DateTime? ReviewDate { get; set; }
        public bool NonSyncNewData { get; set; }
        public bool IsManager { get; set; }

        public string ReportName { get; set; }

        /// <summary>
        /// Computed on every read with metadata and record lookups, not cached; it changes as soon
        /// as the record's lock state does.
        /// </summary>
        public bool IsAllowToEdit => VMCoachReport.IsAllowToEdit(Id);
    }
}
