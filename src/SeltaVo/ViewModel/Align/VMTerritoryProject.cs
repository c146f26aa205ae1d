/*
 * View model for the future territory alignments list. It fetches projects with their
 * sub-territories through AlignRequestsHelper, once on construction and again on
 * GetProjectDataCommand. It fills the column header labels from the returned field metadata and
 * keeps the projects in one observable collection, first sorted by review date. Column header
 * buttons re-sort that collection in place and show the direction as an arrow in the header text,
 * with CurrentSortButton marking the active column and its tag holding the direction. Opening a
 * project navigates to the territory tree page. A spinner state, an error message and a
 * replaceable cancellation token source track each request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.Service;
using SeltaVo.View.Align;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Settings;
using SeltaVo.Sync.Align;
using SeltaVo.View.Controls;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using SeltaVo.Model.Align;

namespace SeltaVo.ViewModel.Align
{
    public class VMTerritoryProject : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the view model is created, so the locator must be
        /// set up before construction.
        /// </summary>
        private readonly SeltaVo.Service.INavigationService _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();
        private string _projectTxt;
        /// <summary>
        /// Default header text, kept until setColumnHeaders receives a description__aln field.
        /// </summary>
        private string _descriptionTxt = "Description";
        private string _statusTxt;
        private string _reviewByDateTxt;
        private string _effectiveDateTxt;
        private string _numberOfTerrsTxt;
        /// <summary>
        /// The only backing list. It is cleared and refilled in place rather than replaced, because
        /// TerritoryProjects has no setter and bindings keep this same instance.
        /// </summary>
        private ObservableCollection<MTerritoryProject> _territoryProjects = new ObservableCollection<MTerritoryProject>();
        private BusyIndicatorAction _busyIndicatorAction = BusyIndicatorAction.None;
        private bool _hideHeader = false;

        private RelayCommand<Button> _columnButtonClickedCommand;
        private RelayCommand _getProjectDataCommand;

        private string _errorMessage;
        /// <summary>
        /// Its token is passed to every data request. It is replaced after a cancelled request,
        /// because a cancelled CancellationTokenSource cannot be reset.
        /// </summary>
        private System.Threading.CancellationTokenSource _actionCancellationTokenSource = new System.Threading.CancellationTokenSource();
        public VMTerritoryProject()
        {
            // Initialize is async void, so the constructor returns before any data arrives.
            this.Initialize();
        }

        public string Title
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_FUTURE_ALIGNMENTS, MessageCatalogConstants.MSG_CAT_ALIGN, "Future Territory Alignments");
            }
        }

        public ObservableCollection<MTerritoryProject> TerritoryProjects { 
            get 
            {
                return _territoryProjects;
            }
        }

        public string ProjectTxt
        {
            get { return _projectTxt; }
            set 
            {
                _projectTxt = value;
                // Only the first label seen goes into the shared ProjectLabel cache. Later values
                // update this property but not the cache, and the key check avoids the exception
                // Dictionary.Add throws on a duplicate key.
                if (!ReturnDataState.CachedLabels.ContainsKey("ProjectLabel"))
                {
                    ReturnDataState.CachedLabels.Add("ProjectLabel", _projectTxt);
                }
                RaisePropertyChanged("ProjectTxt"); 
            }
        }

        public string DescriptionTxt
        {
            get { return _descriptionTxt; }
            set 
            {
                _descriptionTxt = value;
                RaisePropertyChanged("DescriptionTxt");
            }
        }

        public string StatusTxt
        {
            get { return _statusTxt; }
            set
            {
                _statusTxt = value;
                RaisePropertyChanged("StatusTxt");
            }
        }

        public string ReviewByDateTxt
        {
            get { return _reviewByDateTxt; }
            set
            {
                _reviewByDateTxt = value;
                RaisePropertyChanged("ReviewByDateTxt");
            }
        }

        public string EffectiveDateTxt
        {
            get { return _effectiveDateTxt; }
            set
            {
                _effectiveDateTxt = value;
                // Same first-value-wins caching as ProjectTxt, under the EffectiveLabel key.
                if (!ReturnDataState.CachedLabels.ContainsKey("EffectiveLabel"))
                {
                    ReturnDataState.CachedLabels.Add("EffectiveLabel", _effectiveDateTxt);
                }
                RaisePropertyChanged("EffectiveDateTxt");
            }
        }

        public string NumberOfTerrsTxt
        {
            get { return _numberOfTerrsTxt; }
            set
            {
                _numberOfTerrsTxt = value;
                RaisePropertyChanged("NumberOfTerrsTxt");
            }
        }

        public BusyIndicatorAction BusyIndicatorAction
        {
            get
            {
                return _busyIndicatorAction;
            }
            set
            {
                if (_busyIndicatorAction != value)
                {
                    _busyIndicatorAction = value;
                    RaisePropertyChanged("BusyIndicatorAction");
                }
            }
        }

        public bool HideHeader
        {
            get
            {
                return _hideHeader;
            }
            set
            {
                if (_hideHeader != value)
                {
                    _hideHeader = value;
                    RaisePropertyChanged("HideHeader");
                }
            }
        }

        /// <summary>
        /// True only while the header is shown and no projects are loaded. Because the value is
        /// computed, GetData raises its change notification explicitly after filling the list.
        /// </summary>
        public bool ShowNoRecords
        {
            get
            {
                return !this.HideHeader && (this.TerritoryProjects.Count == 0);
            }
        }

        /// <summary>
        /// Passes the AlignRequestsHelper cancel timing through so the view can bind to it.
        /// </summary>
        public int CancelTimeout
        {
            get
            {
                return AlignRequestsHelper.CANCELTIMEOUT;
            }
        }

        public int WaitTimeShowCancel
        {
            get
            {
                return AlignRequestsHelper.WAITTIMESHOWCANCEL;
            }
        }
        /// <summary>
        /// A new command object is built on every read, unlike the two cached commands below.
        /// </summary>
        public RelayCommand<MTerritoryProject> CommandOpenProject
        {
            get
            {
                return new RelayCommand<MTerritoryProject>(this.openProject);
            }
        }

        /// <summary>
        /// Passes the project id and a List copy of the collection in its current, possibly
        /// re-sorted, order.
        /// </summary>
        private void openProject(MTerritoryProject currentProj)
        { 
            var navParams = new Dictionary<string, object >();
            navParams.Add("currentProjectId", currentProj.id);
            navParams.Add("projectList", TerritoryProjects.ToList());
            _navigationService.Navigate("VTerritoryTreePage", navParams);
        }

        /// <summary>
        /// Has to be set from outside this class to the initially active sort button. Column
        /// sorting does nothing while it is null.
        /// </summary>
        internal Microsoft.UI.Xaml.Controls.Button CurrentSortButton { get; set; }

        public RelayCommand<Microsoft.UI.Xaml.Controls.Button> ColumnButtonClickedCommand
        {
            get
            {
                return _columnButtonClickedCommand ?? (_columnButtonClickedCommand = new RelayCommand<Button>(this.OnColumnButtonClickedCommand));
            }
        }

        /// <summary>
        /// Clicking the active column flips its stored direction. Clicking another column clears
        /// the arrow from the old header, makes the sender current and sorts by the sender's tag in
        /// whatever direction that tag already holds. Each tag's ColHeader must start with a Run,
        /// because that Run's text is overwritten with the arrow.
        /// </summary>
        void OnColumnButtonClickedCommand(Microsoft.UI.Xaml.Controls.Button sender)
        {         
            if (CurrentSortButton == null || TerritoryProjects == null)
                return;

            TerritoryFeedbackConnectedListSortCmdParam currentBtnTag = null;
            if (CurrentSortButton.Equals(sender) && sender.Tag != null && sender.Tag is TerritoryFeedbackConnectedListSortCmdParam)
            {
                currentBtnTag = sender.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                currentBtnTag.Ascending = !(currentBtnTag.Ascending); 
            }
            else
            {
                if (CurrentSortButton.Tag != null && CurrentSortButton.Tag is TerritoryFeedbackConnectedListSortCmdParam)
                {
                    currentBtnTag = CurrentSortButton.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                    ((Run)currentBtnTag.ColHeader.Inlines[0]).Text = "";

                    // The sender becomes the active column only when the previous button carried a
                    // sort tag.
                    CurrentSortButton = sender;
                    if (sender.Tag != null && sender.Tag is TerritoryFeedbackConnectedListSortCmdParam)
                    {
                        currentBtnTag = sender.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                    }
                }
            }

            // Sets the arrow before sorting, so the header shows the new direction even if sorting
            // then fails.
            if (currentBtnTag.Ascending)
            {
                ((Run)currentBtnTag.ColHeader.Inlines[0]).Text = "▲ ";
            }
            else
            {
                ((Run)currentBtnTag.ColHeader.Inlines[0]).Text = "▼ ";
            }

            TerritoryFeedbackGenericFilters<MTerritoryProject> myFilters = new TerritoryFeedbackGenericFilters<MTerritoryProject>();
            List<MTerritoryProject> tmpSortedList = null;
            
            try
            {
                if (currentBtnTag.Ascending)
                {
                    // GetSortExpression builds the key selector from the tag's FieldName. For
                    // example, a FieldName of review_date__aln sorts the same way as the initial
                    // load.
                    tmpSortedList = TerritoryProjects.AsQueryable().OrderBy(myFilters.GetSortExpression(currentBtnTag.FieldName)).ToList();
                }
                else
                {
                    tmpSortedList = TerritoryProjects.AsQueryable().OrderByDescending(myFilters.GetSortExpression(currentBtnTag.FieldName)).ToList();
                }

                // An empty result leaves the collection as it is. Otherwise the collection is
                // cleared and refilled item by item, which raises one change per item.
                if (tmpSortedList != null && tmpSortedList.Count > 0)
                {
                    TerritoryProjects.Clear();
                    foreach (MTerritoryProject proj in tmpSortedList)
                    {
                        TerritoryProjects.Add(proj);
                    }
                }
            }
            catch (Exception ex)
            {
                // Sorting finishes in ToList before Clear runs, so an exception here leaves the
                // list in its previous order.
                Logger.Critical("OnColumnButtonClickedCommand method in VMTerritoryDetail", ex.Message);
            }
        }


        /// <summary>
        /// The setter raises a change notification so that bindings to the source pick up its
        /// replacement after a cancellation.
        /// </summary>
        public System.Threading.CancellationTokenSource ActionCancellationTokenSource
        {
            get
            {
                return _actionCancellationTokenSource;
            }
            set
            {
                _actionCancellationTokenSource = value;
                RaisePropertyChanged("ActionCancellationTokenSource");
            }
        }

        public RelayCommand GetProjectDataCommand
        {
            get
            {
                return _getProjectDataCommand ?? (_getProjectDataCommand = new RelayCommand(this.OnGetProjectDataCommand));
            }
        }

        /// <summary>
        /// Async void so the parameterless RelayCommand can await the fetch.
        /// </summary>
        private async void OnGetProjectDataCommand()
        {
            await GetData();
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }
        /// <summary>
        /// Clears the error and starts the spinner, then awaits the request. On success, the header
        /// labels change only when the metadata has fields, and the list is replaced only when the
        /// state is a TerritoryProjectsState. On failure, a cancellation only renews the token
        /// source while any other failure sets the error text, and both paths end in the Fail
        /// spinner state.
        /// </summary>
        async private Task GetData()
        {
            //Show spinner; 
            this.ErrorMessage = string.Empty;
            BusyIndicatorAction = BusyIndicatorAction.Start;

            ReturnDataState dataState = await AlignRequestsHelper.GetTerritoryProjectsWithSubTerritories(ActionCancellationTokenSource.Token);
            if (dataState.Success)
            {
                // This is the only place HideHeader is cleared, so a response with no field
                // metadata leaves the header hidden after Initialize.
                if (dataState.meta.fields.Count > 0)
                {
                    setColumnHeaders(dataState.meta.fields);
                    this.HideHeader = false;
                }

                if (dataState is TerritoryProjectsState)
                {
                    List<MTerritoryProject> projList = (dataState as TerritoryProjectsState).projects;
                    // An empty or null project list leaves the list empty.
                    TerritoryProjects.Clear();
                    if (projList != null && projList.Count > 0)
                    {
                        try
                        {
                            TerritoryProjects.Clear();

                            //Initialize custom filters
                            TerritoryFeedbackGenericFilters<MTerritoryProject> myFilters = new TerritoryFeedbackGenericFilters<MTerritoryProject>();
                            // Projects are shown in ascending order of review_date__aln, so the
                            // one with the earliest review date comes first.
                            List<MTerritoryProject> sortedList = projList.AsQueryable().OrderBy(myFilters.GetSortExpression("review_date__aln")).ToList();
                            
                            if (sortedList != null)
                            {
                                
                                foreach (MTerritoryProject proj in sortedList)
                                {
                                    TerritoryProjects.Add(proj);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Sorting fails in ToList before anything is added, so the list stays
                            // empty and the spinner still moves to Success.
                            Logger.Critical("Initialize method in VMTerritoryProjectList", ex.Message);
                        }
                    }

                    //Hide spinner;
                    BusyIndicatorAction = BusyIndicatorAction.Success;

                    // Raised by hand because ShowNoRecords depends on HideHeader and the
                    // collection count.
                    RaisePropertyChanged("ShowNoRecords");
                }
            }
            else
            {
                if (dataState.IsCancelled)
                {
                    // A fresh source keeps the next request from starting with a token that is
                    // already cancelled.
                    this.ActionCancellationTokenSource = new System.Threading.CancellationTokenSource();
                }
                else
                {
                    this.ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;
                }

                //Hide spinner;
                BusyIndicatorAction = BusyIndicatorAction.Fail;
            }
        }

        /// <summary>
        /// Hides the header until metadata arrives. Because this method is async void, callers
        /// cannot await the fetch.
        /// </summary>
        internal async void Initialize()
        {
            this.HideHeader = true;
            
            await GetData();
        }

        /// <summary>
        /// Maps known field names to their header properties and ignores any other name. If a name
        /// repeats, the last label wins for the property, while the label cache keeps the first.
        /// </summary>
        private void setColumnHeaders(IEnumerable<AlignField> fields)
        {
            foreach (AlignField field in fields)
            {
                var fieldName = field.name;
                switch (fieldName)
                {
                    case "name__v":
                        this.ProjectTxt = field.label;
                        break;
                    case "description__aln":
                        this.DescriptionTxt = field.label;
                        break;
                    case "state__v":
                        this.StatusTxt = field.label;
                        break;
                    case "review_date__aln":
                        this.ReviewByDateTxt = field.label;
                        break;
                    case "planned_publish_date__aln":
                        this.EffectiveDateTxt = field.label;
                        break;
                    case "territory_count":
                        this.NumberOfTerrsTxt = field.label;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
