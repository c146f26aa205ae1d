/*
 * Builds a searchable, sortable list of survey_target__v records for coaching reports. The
 * constructor first turns a comma-separated settings value into the visible columns, keeping only
 * names found in the object's describe result. It then loads records filtered by object type,
 * skips the current user's in-progress entries, fills both SourceColl and OriginalSourceColl,
 * sorts and binds. ExecuteSearch rebuilds SourceColl from OriginalSourceColl, and selecting a row
 * runs the coaching report view command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using SeltaVo.Model;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.CoachingReports;
using SeltaVo.Settings;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.CoachReporting
{
    internal class AdvCoachingReportsRelatedList : TortenexRelatedList
    { 
        /// <summary>
        /// Holds the control built in the constructor; it is null when no configured column matched
        /// a describe field.
        /// </summary>
        public FrameworkElement RLPanel { get; private set; }
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Unfiltered records as loaded. ExecuteSearch always filters from this set, so each search
        /// starts from all records rather than from the previous result.
        /// </summary>
        internal ObservableCollection<SObject> OriginalSourceColl { get; set; } = new ObservableCollection<SObject>();

        private string[] _messageFields;

        public AdvCoachingReportsRelatedList()
        {
            GetDescribeFields();
            RLPanel = buildFullRelatedList();
        }

        private void GetDescribeFields()
        {
            // Column names are split on commas with no trimming and are matched exactly below, so
            // a name with surrounding spaces in the setting matches no field.
            _messageFields = SeltaVo.Settings.TortenexSettings.GetTextWithDefault("enhanced_coaching_cols__v", string.Empty, "tortenex_settings__v").Split(',');

            var describeResult = _metadataProvider.GetDescribeObjectResult("survey_target__v");
            if (describeResult is null)
            {
                return;
            }

            DescribeControl = new SeltaVo.View.Metadata.DescribeRelatedListConfig();
            DescribeControl.ObjectName = "survey_target__v";

            // Columns keep the order given in the setting. Names without a describe field are
            // dropped silently.
            foreach (var field in _messageFields)
            {
                var defnField=describeResult.Fields.FirstOrDefault(x => x.Name == field);
                if (defnField is not null)
                {
                    var config = new SeltaVo.View.Metadata.DescribeFieldConfig(defnField, DescribeControl, viewMode: true);
                    DescribeControl.PageFields.Add(config);
                }
            }
        }

        /// <summary>
        /// A record is kept when any column contains searchText as a case-insensitive substring.
        /// With an empty searchText, IndexOf returns 0, so every record with at least one non-null
        /// column value matches. The result is re-sorted by the current sort column.
        /// </summary>
        internal void ExecuteSearch(string searchText)
        {
            var list = new List<SObject>();
            foreach (SeltaVo.View.Metadata.DescribeFieldConfig field in DescribeControl.PageFields)
            {
                string fieldName = field.GetFieldName();
                foreach (var item in OriginalSourceColl)
                {
                    // Lookup columns are matched on the referenced record's name__v, and
                    // 'continue' skips the plain value test. For example, searching "smi" keeps a
                    // row whose lookup name is "Smith".
                    if (field.BindProperty.StartsWith("References"))
                    {
                        string outboundName = field.DefnField.RelationshipOutboundName;
                        // The Contains checks stop a record that matches several columns from
                        // being added more than once.
                        if (item.References != null && item.References.TryGetValue(outboundName, out var reference) && reference?.name__v?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 && !list.Contains(item))
                        {
                            list.Add(item);
                        }
                        continue;
                    }

                    object value = item.GetValue(fieldName);
                    if (value != null)
                    {
                        if (field.DefnField.Type == FieldType.Date || field.DefnField.Type == FieldType.DateTime)
                        {
                            // Dates are converted to the user's display format before matching, so
                            // text typed as shown on screen can match. The value must be a
                            // DateTime.
                            if (SeltaVo.Localization.LocalizationUtils.convertDateFormatDbToUser(SeltaVo.Localization.LocalizationUtils.DateToString((value as DateTime?).Value)).IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 && !list.Contains(item))
                            {
                                list.Add(item);
                            }
                        }
                        else if (field.DefnField.Type == FieldType.Picklist)
                        {
                            // The stored API name is mapped to its label, and the search runs
                            // against the label. A stored value that is not among the active
                            // picklist values never matches.
                            PicklistEntry picklistEntry = field.DefnField.ActivePicklistValues.FirstOrDefault((PicklistEntry x) => x.Name == value as string);
                            if (picklistEntry != null && picklistEntry.Label.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 && !list.Contains(item))
                            {
                                list.Add(item);
                            }
                        }
                        else if (value?.ToString()?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 && !list.Contains(item))
                        {
                            list.Add(item);
                        }
                    }
                }
            }
            // SourceColl is refilled rather than replaced, so the list view bound to it in
            // BindItemsSource keeps the same source.
            SourceColl.Clear();
            foreach (var item2 in list)
            {
                SourceColl.Add(item2);
            }
            Sort(CurrentSortColumn);
        }

        internal override FrameworkElement buildFullRelatedList(bool isFullListView = true)
        {
            // Returns null when no column is configured, which leaves RLPanel null.
            if (DescribeControl.PageFields.Count == 0)
            {
                return null;
            }
            _isFullListView = isFullListView;
            _rlControl = new Grid();
            _rl = new TortenexListView
            {
                IsSwipeEnabled = false,
                Margin = new Thickness(0.0, 0.0, 0.0, 0.0),
                Style = Microsoft.UI.Xaml.Application.Current.Resources["SunriseRelatedListView"] as Style,
                ItemContainerStyle = Microsoft.UI.Xaml.Application.Current.Resources["RelatedListListViewItemStyle"] as Style,
                HorizontalContentAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch,
                Footer = new Grid
                {
                    Height = 45.0
                }
            };
            _rl.Loaded += rl_fullLoaded;
            _rl.SelectionMode = ListViewSelectionMode.Single;
            _rl.SelectionChanged += RelatedList_SelectionChanged;
            SetupHeader();

            _rlControl.Children.Add(_rl);
            // Data is loaded before BindItemsSource, which sorts SourceColl and then assigns it as
            // ItemsSource.
            GetListviewData();
            buildRelatedListForView();
            BindItemsSource();
            // With no records, the no-records control is added and the list is hidden. Otherwise
            // only the loaded handler is attached.
            if (SourceColl.Count == 0)
            {
                _noRecordsCtrl = buildNoRecordsText();
                _noRecordsCtrl.VerticalAlignment = VerticalAlignment.Center;
                _rlControl.Children.Add(_noRecordsCtrl);
            }
            else
            {
                _rlControl.Loaded += _rlControl_Loaded;
            }
            return _rlControl;
        }

        internal override FrameworkElement buildNoRecordsText()
        {
            // Hides the list view as a side effect; the caller adds the returned border to the
            // grid.
            _rl.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            return new Microsoft.UI.Xaml.Controls.Border
            {
                BorderBrush = Microsoft.UI.Xaml.Application.Current.Resources["LineGrey"]  as SolidColorBrush,
                Background = new SolidColorBrush(Microsoft.UI.Colors.White),
                Child = new NoSearchResultControl
                {}
            };
        }

        internal override void BindItemsSource()
        {
            Sort(CurrentSortColumn);
            _rl.ItemsSource = SourceColl;
        }
        /// <summary>
        /// start_date__v is preferred when it is a column. Otherwise the first column is used, with
        /// its outbound name, so a lookup column sorts by its referenced record.
        /// </summary>
        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            if (DescribeControl.PageFields.Count > 0)
            {
                if (DescribeControl.PageFields.Find((SeltaVo.View.Metadata.DescribeFieldConfig x) => x.DefnField.Name == "start_date__v") != null)
                {
                    return new RelatedlistSortCmdParam("start_date__v", "survey_target__v", "Survey Target", null);
                }
                return new RelatedlistSortCmdParam(DescribeControl.PageFields[0].DefnField.Name, "survey_target__v", "Survey Target", DescribeControl.PageFields[0].DefnField.RelationshipOutboundName);
            }
            return null;
        }

        internal override void Sort(RelatedlistSortCmdParam param)
        {
            try
            {
                // A null parameter leaves the collection untouched.
                if (param != null)
                {
                    List<SObject> list = SourceColl.ToList();
                    _sourceColl.Clear();
                    list.Sort(new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName), param.SortFieldName, param.Ascending, param.RefFieldName));
                    foreach (SObject item in list)
                    {
                        _sourceColl.Add(item);
                    }
                    // Once records exist again, for example after a search, the no-records control
                    // is taken out of the grid.
                    if (_sourceColl.Count > 0 && _noRecordsCtrl != null)
                    {
                        _rlControl.Children.Remove(_noRecordsCtrl);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and not rethrown, so a failed sort does not stop the page.
                SeltaVo.Service.Logger.WriteException("Sort", exception);
            }
        }

        private void GetListviewData()
        {
            // If no object type is found for coaching_report__v on survey_target__v, no records
            // are loaded and the list shows the no-records control.
            var objectType = _metadataProvider.GetObjectTypeByApiName("coaching_report__v", "survey_target__v");
            if (objectType is null)
            {
                return;
            }

            var dataService = SeltaVo.Repository.DataServiceFactory.GetInstance();
            dataService.ObjectName = "survey_target__v";
            var fieldSet = new HashSet<string>();
            foreach (var item in _metadataProvider.GetObjectFields("survey_target__v"))
            {
                fieldSet.Add(item.Name);
            }
            dataService.SelectFields = fieldSet;
            foreach (var field in DescribeControl.PageFields)
            {
                var defnField = field.DefnField;
                dataService.SelectFields.Add(defnField.Name);
                // Each lookup column adds a parent query keyed "survey_target__v.<outbound name>".
                // It fetches the few fields the list reads from the referenced record, including
                // name__v used by search.
                if (!string.IsNullOrEmpty(defnField.RelationshipOutboundName) && !string.IsNullOrEmpty(defnField.ReferenceTo))
                {
                    string linkName = dataService.ObjectName + "." + defnField.RelationshipOutboundName;
                    SeltaVo.Repository.IDataService innerDataService = SeltaVo.Repository.DataServiceFactory.GetInstance(linkName);
                    innerDataService.Key = linkName;
                    innerDataService.ObjectName = field.GetFieldCorrectReferenceTo();
                    innerDataService.SelectFields = new HashSet<string>
                        {
                            "id",
                            "name__v",
                            "CaseNumber",
                            "Alias"
                        };
                    dataService.AddParent(defnField.RelationshipOutboundName, innerDataService);
                }
            }

            // Single quotes in the id are doubled so the value stays inside the quoted literal.
            dataService.WhereClause = "object_type__v='" + Convert.ToString(objectType.Id)?.Replace("'", "''") + "'";
            dataService.Execute();
            var results = dataService.GetSObjects();
            string userId = _metadataProvider.GetUserInfo()?.userId ?? string.Empty;
            if (results != null && results.Count > 0)
            {
                // Records are added in start date order, and BindItemsSource then re-sorts them by
                // the current sort column.
                foreach(var res in results.OrderBy(x=>(x as MSurveyTarget).start_date__v))
                {
                    MSurveyTarget current = res as MSurveyTarget;
                    // Skips reports assigned to the signed-in user that are still in_progress__v.
                    // Records with no employee are always kept.
                    if (!string.IsNullOrEmpty(current.employee__v) && current.employee__v.Equals(userId) && current.report_status__v == "in_progress__v")
                    {
                        continue;
                    }
                    SourceColl.Add(res);
                    OriginalSourceColl.Add(res);
                }
            }
        }

        public override void RelatedList_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            if (!IsViewableFromRL())
            {
                return;
            }

            // Acts only when the list allows viewing and exactly one item was newly selected.
            if (e.AddedItems.Count == 1 && e.AddedItems[0] is SObject selectedItem)
            {
                VMAdvCoachingReportsPage.CommandView.Execute(selectedItem);
            }
        }
    }
}
