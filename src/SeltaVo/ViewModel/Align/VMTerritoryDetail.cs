/*
 * Loads one territory's account assignments and geographies through AlignRequestsHelper and shows
 * them as two sortable lists. It also lets the user challenge rows and save or submit those
 * challenges. The constructor sets the project, the sibling list and the territory, then starts
 * GetData. GetData loads assignments first and skips geographies when that load fails. Both
 * loaders share _hasGetDataError, BusyIndicatorAction, ErrorMessage and one cancellation token
 * source. After construction, a territory switch or a back request goes through CancelNavigate,
 * which either shows a discard warning for dirty rows or proceeds; ContinueNavCommand and
 * CancelNavCommand settle that warning. Save and Submit send only dirty rows: on success they
 * clear the challenge state of every row and go back, otherwise they fill the error-name lists
 * behind the error popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model.Align;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.Align;
using SeltaVo.View.Align;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.Align
{
    public class VMTerritoryDetail : TortenexObservableObject
    {
        /// <summary>
        /// Set only at the end of the constructor, so the CurrentTerritory assignment made while
        /// constructing does not go through CancelNavigate and start a second load.
        /// </summary>
        private bool _isInilitiazed;
        /// <summary>
        /// The default empty collection only serves the parameterless constructor; the other
        /// constructor replaces it with the caller's list.
        /// </summary>
        private ObservableCollection<MAlignedTerritory> _siblingTerritories = new ObservableCollection<MAlignedTerritory>();
        /// <summary>
        /// Shared by GetData and both loaders: any failed or cancelled load sets it true, so
        /// GetData stops before loading geographies and GetGeographyData skips rebuilding its list.
        /// </summary>
        private bool _hasGetDataError;
        private VMTerritoryFilterPopup _territoryFilterPopupVM;
        /// <summary>
        /// Recorded by CancelNavigate so that ContinueNav and CancelNavCommand know whether the
        /// pending warning came from a back request or from a territory switch.
        /// </summary>
        private bool _isGoingBack;
        private MAlignedTerritory _currentTerritory;
        /// <summary>
        /// Holds the territory that was current before the latest change; CancelNavCommand puts it
        /// back when the user declines to discard unsaved challenges.
        /// </summary>
        private MAlignedTerritory _previousTerritory;
        private MTerritoryProject _currentProject;
        private bool _hideHeader;
        /// <summary>
        /// Whole loaded responses are kept here because GetReasons later reads the challenge
        /// reasons from their metadata.
        /// </summary>
        private TerritoryAssignmentsState _territoryAssignmentsData;
        private TerritoryGeographiesState _territoryGeographiesData;
        private RelayCommand _getDataCommand;
        private string _errorMessage;
        private string _geographyTxt;
        private string _typeTxt;
        private string _errorPopupTitle;
        private bool _displaySaveErrorPopup;
        private bool _isNetworkFailure;
        private RelayCommand _dismissSaveErrorPopupCommand;
        private bool _displayChallengeSavingPopup;
        private VMChallengeControl _vmChallengeControl;
        private bool _isWarningVisible;
        private RelayCommand<IChallengableObject> _openChallengePopupCommand;
        private RelayCommand<Button> _assignmentColumnButtonClickedCommand;
        private RelayCommand _submitCommand;
        private RelayCommand _saveCommand;
        private RelayCommand<Button> _geographyolumnButtonClickedCommand;
        private ObservableCollection<MTerritoryAssignment> _assignments = new ObservableCollection<MTerritoryAssignment>();
        private ObservableCollection<MTerritoryGeography> _geographies = new ObservableCollection<MTerritoryGeography>();
        /// <summary>
        /// Each loader sets Start before its request and Success or Fail after it, so during
        /// GetData the indicator can pass through two Start/outcome cycles.
        /// </summary>
        private BusyIndicatorAction _busyIndicatorAction = BusyIndicatorAction.None;
        /// <summary>
        /// One token source is shared by both loads and both save calls. A loader replaces it after
        /// a cancelled request, so later requests get a token that is not already cancelled.
        /// </summary>
        private CancellationTokenSource _actionCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starts on the accounts tab; RowsCountText counts Assignments while this is true and
        /// Geographies while it is false.
        /// </summary>
        private bool _isAssignmentsChecked = true;
        private string _challengeSavingTitle = string.Empty;
        private string _challengeSavingMessage = string.Empty;
        /// <summary>
        /// Filled by DisplayErrorPopup with the display names of sent rows that the save result
        /// reported as failed.
        /// </summary>
        private ObservableCollection<string> _errorAccountNames = new ObservableCollection<string>();
        private ObservableCollection<string> _errorGeographyNames = new ObservableCollection<string>();

        public VMTerritoryDetail() {
        }

        /// <summary>
        /// Order matters here. The loaders return early while CurrentProject or CurrentTerritory is
        /// null, so both are set before GetData. GetData is started without being awaited, so the
        /// constructor returns while the loads are still running. _isInilitiazed is set last so
        /// that setting CurrentTerritory here does not also trigger CancelNavigate.
        /// </summary>
        public VMTerritoryDetail(MAlignedTerritory territory, MTerritoryProject project, ObservableCollection<MAlignedTerritory> siblingTerritorries) {
            CurrentProject = project;
            _siblingTerritories = siblingTerritorries;
            CurrentTerritory = territory;
            GetData();
            _isInilitiazed = true;
        }

        /// <summary>
        /// Created on first access with this view model as its owner;
        /// GetCurrentTerritoryAssignments fills its field picklist from the loaded metadata.
        /// </summary>
        public VMTerritoryFilterPopup TerritoryFilterPopupVM {
            get {
                if (_territoryFilterPopupVM == null)
                    _territoryFilterPopupVM = new VMTerritoryFilterPopup(this);
                return _territoryFilterPopupVM;
            }
        }

        public MAlignedTerritory CurrentTerritory {
            get { return _currentTerritory; }
            set {
                // A change is either null to non-null or a current value that is not Equals to the
                // new one. Assigning null while already null, or an equal territory, does nothing
                // and raises no notification.
                if ((_currentTerritory == null && value != null)
                    || (_currentTerritory != null && !_currentTerritory.Equals(value)) ) {
                    // Saved before the overwrite so CancelNavCommand can roll back a switch the
                    // user cancels.
                    _previousTerritory = _currentTerritory;
                    _currentTerritory = value;
                    RaisePropertyChanged("CurrentTerritory");
                    // After construction a switch goes through CancelNavigate(false), which either
                    // shows the warning for dirty rows or goes straight to ContinueNav and reloads
                    // for the new territory.
                    if(_isInilitiazed)
                        CancelNavigate(false);
                }
            }
        }

        public MTerritoryProject CurrentProject {
            get { return _currentProject; }
            set {
                if (_currentProject != value) {
                    _currentProject = value;
                    RaisePropertyChanged("CurrentProject");
                }
            }
        }

        public bool HideHeader {
            get { return _hideHeader; }
            set {
                if (_hideHeader != value) {
                    _hideHeader = value;
                    RaisePropertyChanged("HideHeader");
                }
            }
        }

        /// <summary>
        /// The exact collection instance passed to the constructor, so changes the caller makes to
        /// it appear here.
        /// </summary>
        public ObservableCollection<MAlignedTerritory> SiblingTerritories {
            get { return _siblingTerritories; }
        }

        /// <summary>
        /// Exposes AlignRequestsHelper constants so the view can bind its cancel behaviour to them.
        /// </summary>
        public int CancelTimeout {
            get { return AlignRequestsHelper.CANCELTIMEOUT; }
        }

        public int WaitTimeShowCancel {
            get { return AlignRequestsHelper.WAITTIMESHOWCANCEL; }
        }

        /// <summary>
        /// Counts the list of the active tab; a null list counts as 0. Example: on the accounts tab
        /// with 3 assignments the NUMBER_OF_ROWS entry is filled with "3", which gives "3 rows"
        /// under the default text. Exactly 1 selects ONE_ROW, and 0 still uses the plural form,
        /// giving "0 rows".
        /// </summary>
        public String RowsCountText {
            get
            {
                int totalCount = 0;

                if (IsAssignmentsChecked && Assignments != null)
                    totalCount = Assignments.Count;
                else if (!IsAssignmentsChecked && Geographies != null)
                    totalCount = Geographies.Count;

                if (totalCount == 1)
                    return MessageManager.getMessageCatalogWithDefault("ONE_ROW",
                                                                       MessageCatalogConstants.MSG_CAT_TABLET, "1 row");
                return MessageManager.getMessageCatalogWithDefault("NUMBER_OF_ROWS",
                                                                   MessageCatalogConstants.MSG_CAT_TABLET, "{0} rows",
                                                                   totalCount.ToString());
            }
        }

        /// <summary>
        /// Rows edited but not yet saved; CancelNavigate adds this to GeographyDirtyCount to decide
        /// whether to warn before leaving.
        /// </summary>
        public int AssignmentDirtyCount {
            get {
                if (Assignments != null)
                    return Assignments.Count(x => x.IsDirty);

                return 0;
            }
        }

        /// <summary>
        /// Tracks the Challenged flag, which is separate from IsDirty; ChallengesSavedSuccessfully
        /// clears both on every row.
        /// </summary>
        public int AssignmentChallengedCount {
            get {
                if (Assignments != null)
                    return Assignments.Count(x => x.Challenged);

                return 0;
            }
        }

        /// <summary>
        /// Only a count of exactly one selects the singular entry; zero and larger counts use the
        /// plural entry filled with the number.
        /// </summary>
        public String AssignmentChallengedCountText {
            get {
                if (AssignmentChallengedCount == 1)
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_ACCOUNT_NUM_CHALLENGES_1, MessageCatalogConstants.MSG_CAT_ALIGN, "1 Account Challenge");
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_ACCOUNT_NUM_CHALLENGES_N, MessageCatalogConstants.MSG_CAT_ALIGN, "{0} Account Challenges", AssignmentChallengedCount.ToString());
            }
        }

        public int GeographyDirtyCount {
            get {
                if (Geographies != null)
                    return Geographies.Count(x => x.IsDirty);

                return 0;
            }
        }

        public int GeographyChallengedCount {
            get {
                if (Geographies != null)
                    return Geographies.Count(x => x.Challenged);

                return 0;
            }
        }

        /// <summary>
        /// Same singular and plural rule as AssignmentChallengedCountText, applied to geography
        /// rows.
        /// </summary>
        public String GeographyChallengedCountText {
            get {
                if(GeographyChallengedCount == 1)
                    return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_GEOGRAPHY_NUM_CHALLENGES_1, MessageCatalogConstants.MSG_CAT_ALIGN, "1 Geography Challenge");
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_GEOGRAPHY_NUM_CHALLENGES_N, MessageCatalogConstants.MSG_CAT_ALIGN, "{0} Geography Challenges", GeographyChallengedCount.ToString());
            }
        }

        /// <summary>
        /// Negation of the current territory's IsFeedbackComplete, so CurrentTerritory must be set
        /// before this is read. OnOpenChallengePopupCommand relies on it to block new challenges
        /// once feedback is complete.
        /// </summary>
        public bool IsTerritoryFeedbackPending {
            get { return !CurrentTerritory.IsFeedbackComplete; }
        }

        /// <summary>
        /// The setter always raises a notification, even when the same state object is assigned
        /// again.
        /// </summary>
        public TerritoryAssignmentsState TerritoryAssignmentsData {
            get { return _territoryAssignmentsData; }
            set {
                _territoryAssignmentsData = value;
                RaisePropertyChanged("TerritoryAssignmentsData");
            }
        }

        public TerritoryGeographiesState TerritoryGeographiesData {
            get { return _territoryGeographiesData; }
            set {
                _territoryGeographiesData = value;
                RaisePropertyChanged("TerritoryGeographiesData");
            }
        }

        /// <summary>
        /// The loaders and the sort handlers clear and refill the existing instance instead of
        /// using this setter, so the view keeps binding to the same collection object.
        /// </summary>
        public ObservableCollection<MTerritoryAssignment> Assignments {
            get { return _assignments; }
            set {
                _assignments = value;
                RaisePropertyChanged("Assignments");
            }
        }

        public ObservableCollection<MTerritoryGeography> Geographies {
            get { return _geographies; }
            set {
                _geographies = value;
                RaisePropertyChanged("Geographies");
            }
        }

        public BusyIndicatorAction BusyIndicatorAction {
            get { return _busyIndicatorAction; }
            set {
                if (_busyIndicatorAction != value) {
                    _busyIndicatorAction = value;
                    RaisePropertyChanged("BusyIndicatorAction");
                }
            }
        }

        /// <summary>
        /// Readers fetch .Token at each call rather than caching it, so they pick up a source that
        /// a loader replaced after a cancellation.
        /// </summary>
        public CancellationTokenSource ActionCancellationTokenSource {
            get { return _actionCancellationTokenSource; }
            set
            {
                _actionCancellationTokenSource = value;
                RaisePropertyChanged("ActionCancellationTokenSource");
            }
        }

        public RelayCommand GetDataCommand {
            get {
                if (_getDataCommand == null)
                    _getDataCommand = new RelayCommand(OnGetDataCommand);
                return _getDataCommand;
            }
        }

        /// <summary>
        /// async void adapter that lets RelayCommand start GetData; GetData logs its own
        /// exceptions.
        /// </summary>
        private async void OnGetDataCommand() {
            await GetData();
        }

        public string ErrorMessage {
            get { return _errorMessage; }
            set {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Recomputed on each read from the window width minus 120 and never raises a change
        /// notification, so bound values update only when re-read.
        /// </summary>
        public double MaxTitleWidth {
            get { return App.Window.Bounds.Width - 120; }
        }

        /// <summary>
        /// Also raises RowsCountText, because that count switches between lists depending on this
        /// flag.
        /// </summary>
        public bool IsAssignmentsChecked {
            get { return _isAssignmentsChecked; }
            set {
                _isAssignmentsChecked = value;
                RaisePropertyChanged("IsAssignmentsChecked");
                RaisePropertyChanged("RowsCountText");
            }
        }

        public string AssignmentsTabTitle {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_ACCOUNTS, MessageCatalogConstants.MSG_CAT_ALIGN, "Accounts"); }
        }

        public string GeographiesTabTitle {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_GEOGRAPHIES, MessageCatalogConstants.MSG_CAT_ALIGN, "Geographies"); }
        }

        public string ChallengeTxt {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE, MessageCatalogConstants.MSG_CAT_ALIGN, "Challenge"); }
        }

        public string SendEmailButtonLabel {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE_EMAIL, MessageCatalogConstants.MSG_CAT_ALIGN, "Email"); }
        }

        public string SaveButtonLabel {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save"); }
        }

        public string SubmitButtonLabel {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SUBMIT, MessageCatalogConstants.MSG_CAT_COMMON, "Submit"); }
        }

        public string WarningMessage {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_CHALLENGE_ERASURE_WARNING, MessageCatalogConstants.MSG_CAT_ALIGN, "Navigating away from this page will erase all unsaved challenges. Are you sure you want to continue?"); }
        }

        public string YesContent {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK"); }
        }

        public string CancelContent {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "CANCEL"); }
        }

        public string GeographyTxt {
            get { return _geographyTxt; }
            set {
                _geographyTxt = value;
                RaisePropertyChanged("GeographyTxt");
            }
        }

        public string TypeTxt {
            get { return _typeTxt; }
            set {
                _typeTxt = value;
                RaisePropertyChanged("TypeTxt");
            }
        }

        public string ErrorPopupTitle {
            get { return _errorPopupTitle; }
            set { SetProperty(ref _errorPopupTitle, value, "ErrorPopupTitle"); }
        }
        /// <summary>
        /// SetProperty raises a notification only when the value actually changes, unlike the
        /// fields set through RaisePropertyChanged directly.
        /// </summary>
        public Boolean DisplaySaveErrorPopup {
            get { return _displaySaveErrorPopup; }
            set { SetProperty(ref _displaySaveErrorPopup, value, "DisplaySaveErrorPopup"); }
        }
        public Boolean IsNetworkFailure {
            get { return _isNetworkFailure; }
            set { SetProperty(ref _isNetworkFailure, value, "IsNetworkFailure"); }
        }

        /// <summary>
        /// Also clears IsNetworkFailure, so a later popup for item-level errors does not keep
        /// showing the network-failure variant.
        /// </summary>
        public RelayCommand DismissSaveErrorPopupCommand
        {
            get {
                if (_dismissSaveErrorPopupCommand == null)
                    _dismissSaveErrorPopupCommand = new RelayCommand(() =>
                                                                         {
                                                                             DisplaySaveErrorPopup = false;
                                                                             IsNetworkFailure = false;
                                                                         });
                return _dismissSaveErrorPopupCommand;
            }

        }

        /// <summary>
        /// Raised around each save or submit request to show ChallengeSavingTitle and
        /// ChallengeSavingMessage while the request runs.
        /// </summary>
        public bool DisplayChallengeSavingPopup {
            get { return _displayChallengeSavingPopup; }
            set {
                _displayChallengeSavingPopup = value;
                RaisePropertyChanged("DisplayChallengeSavingPopup");
            }
        }
        public string ChallengeSavingTitle {
            get { return _challengeSavingTitle; }
            set { SetProperty(ref _challengeSavingTitle, value, "ChallengeSavingTitle"); }
        }
        public string ChallengeSavingMessage {
            get { return _challengeSavingMessage; }
            set { SetProperty(ref _challengeSavingMessage, value, "ChallengeSavingMessage"); }
        }
        /// <summary>
        /// Replaced by a new instance each time OnOpenChallengePopupCommand opens the popup for a
        /// row.
        /// </summary>
        public VMChallengeControl VMChallenge {
            get { return _vmChallengeControl; }
            set
            {
                _vmChallengeControl = value;
                RaisePropertyChanged("VMChallenge");
            }
        }

        /// <summary>
        /// Shown by CancelNavigate when dirty rows exist; both the continue and the cancel commands
        /// hide it again.
        /// </summary>
        public bool IsWarningVisible {
            get {
                return _isWarningVisible;
            }
            set {
                _isWarningVisible = value;
                RaisePropertyChanged("IsWarningVisible");
            }
        }


        public RelayCommand<IChallengableObject> OpenChallengePopupCommand {
            get {
                if (_openChallengePopupCommand == null)
                    _openChallengePopupCommand = new RelayCommand<IChallengableObject>(OnOpenChallengePopupCommand);
                return _openChallengePopupCommand;
            }
        }

        /// <summary>
        /// Returns early only when feedback is complete and the row is not already challenged, so
        /// existing challenges stay viewable after completion. Each opening builds a fresh popup
        /// view model that gets this view model as its owner and the row to edit.
        /// </summary>
        private void OnOpenChallengePopupCommand(IChallengableObject challengeObj) {
            if (!IsTerritoryFeedbackPending && !challengeObj.Challenged) return;

            VMChallenge = new VMChallengeControl(this, challengeObj);
            VMChallenge.DisplayChallengePopup = true;
            VMChallenge.DisplayPopupOther = false;
        }

        /// <summary>
        /// Confirms the discard warning: hides it and carries on with the pending navigation,
        /// leaving dirty rows unsaved. Each read of the property returns a new command object.
        /// </summary>
        public RelayCommand ContinueNavCommand {
            get {
                return new RelayCommand(() =>
                {
                    IsWarningVisible = false;
                    ContinueNav();
                });
            }
        }
        
        /// <summary>
        /// For a back request this navigates back. For a territory switch it reloads for the new
        /// CurrentTerritory, and the reload discards unsaved edits because GetData clears both
        /// lists first.
        /// </summary>
        private void ContinueNav()
        {
            if(_isGoingBack)
                ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
            else
                GetData(); 
        }

        /// <summary>
        /// Declines the warning. For a switch, the previous territory goes straight into the field
        /// instead of through the setter, so the rollback neither re-enters CancelNavigate nor
        /// overwrites _previousTerritory; the raise updates the binding. A declined back request
        /// needs nothing undone.
        /// </summary>
        public RelayCommand CancelNavCommand {
            get
            {
                return new RelayCommand(() =>
                {
                    IsWarningVisible = false;
                    // When there was no earlier territory there is nothing to restore, and
                    // CurrentTerritory keeps the value the switch set.
                    if (!_isGoingBack && _previousTerritory != null)
                    {
                        _currentTerritory = _previousTerritory;
                        RaisePropertyChanged("CurrentTerritory");
                    }
                });
            }
        }

        /// <summary>
        /// Supplied by the view. Each sort button's Tag carries a
        /// TerritoryFeedbackConnectedListSortCmdParam holding its header text block, field name and
        /// direction.
        /// </summary>
        internal Button CurrentAssignmentSortButton { get; set; }
        internal Button CurrentGeographySortButton { get; set; }

        public RelayCommand<Button> AssignmentColumnButtonClickedCommand
        {
            get {
                if (_assignmentColumnButtonClickedCommand == null)
                    _assignmentColumnButtonClickedCommand = new RelayCommand<Button>(OnAssignmentColumnButtonClickedCommand);

                return _assignmentColumnButtonClickedCommand;
            }
        }

        /// <summary>
        /// Clicking the active column flips its direction. Clicking another column clears the old
        /// header's arrow and makes the clicked button active with the direction already stored in
        /// its Tag. Example: an ascending column clicked again becomes descending and shows "▼ ".
        /// </summary>
        private void OnAssignmentColumnButtonClickedCommand(Button sender) {
            if (CurrentAssignmentSortButton == null || Assignments == null)
                return;

            // Ignores clicks while the view reports that the assignments list is scrolling.
            if (IsAssignmentsListViewScrolling)
                return;

            TerritoryFeedbackConnectedListSortCmdParam sortParam = null;

            if (CurrentAssignmentSortButton.Equals(sender) && sender.Tag != null && (sender.Tag is TerritoryFeedbackConnectedListSortCmdParam))
            {
                sortParam = sender.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                sortParam.Ascending = !sortParam.Ascending;
            }
            else if (CurrentAssignmentSortButton.Tag != null && (CurrentAssignmentSortButton.Tag is TerritoryFeedbackConnectedListSortCmdParam))
            {
                // The arrow is written into the header's first inline Run, so each header must
                // start with a Run.
                sortParam = CurrentAssignmentSortButton.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                ((Run)sortParam.ColHeader.Inlines[0]).Text = string.Empty;

                CurrentAssignmentSortButton = sender;

                if (sender.Tag != null && (sender.Tag is TerritoryFeedbackConnectedListSortCmdParam))
                    sortParam = sender.Tag as TerritoryFeedbackConnectedListSortCmdParam;
            }

            // The arrow always reflects the direction stored in the parameter of the button that
            // is now active.
            if (sortParam.Ascending)
                ((Run)sortParam.ColHeader.Inlines[0]).Text = "▲ ";
            else
                ((Run)sortParam.ColHeader.Inlines[0]).Text = "▼ ";

            TerritoryFeedbackGenericFilters<MTerritoryAssignment> genericFilter = new TerritoryFeedbackGenericFilters<MTerritoryAssignment>();
            List<MTerritoryAssignment> sortedItems = null;
            try
            {
                // Sorts into a separate list, then clears and refills the bound collection, so the
                // view keeps the same collection instance. When the sorted list is empty the
                // collection is left untouched.
                if (sortParam.Ascending)
                    sortedItems = Assignments.AsQueryable().OrderBy(genericFilter.GetAssignmentsSortExpression(sortParam.FieldName)).ToList();
                else
                    sortedItems = Assignments.AsQueryable().OrderByDescending(genericFilter.GetAssignmentsSortExpression(sortParam.FieldName)).ToList();

                if (sortedItems != null && sortedItems.Count > 0)
                {
                    Assignments.Clear();
                    foreach (MTerritoryAssignment item in sortedItems)
                    {
                        Assignments.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("OnAssignmentColumnButtonClickedCommand method in VMTerritoryDetail", ex);
            }
        }

        public RelayCommand SubmitCommand
        {
            get
            {
                if (_submitCommand == null)
                    _submitCommand = new RelayCommand(SubmitAsync);

                return _submitCommand;
            }
        }

        /// <summary>
        /// Sends the dirty rows with the final flag set to true, which distinguishes submit from
        /// save. Unlike SaveAsync it does not check AnyChallengeUpdated first, so it sends even
        /// when both lists are empty.
        /// </summary>
        private async void SubmitAsync()
        {
            //assignments
            List<MTerritoryAssignment> assignmentChallenges = Assignments.Where(x => x.IsDirty).ToList();
            //geographies
            List<MTerritoryGeography> geographyChallenges = Geographies.Where(x => x.IsDirty).ToList();

            // Texts are set before the popup is raised, so the popup never shows the texts left
            // from an earlier save.
            ChallengeSavingTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_SUBMITTING_CHALLENGES, MessageCatalogConstants.MSG_CAT_ALIGN, "Submitting Challenges");
            ChallengeSavingMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_SUBMITTING_CHALLENGES_BODY, MessageCatalogConstants.MSG_CAT_ALIGN, "Submitting changes back to Tortenex Align...");

            DisplayChallengeSavingPopup = true;

            // The result is cast with "as" to ChallengeSaveErrors. Any other result type becomes
            // null, which DisplayErrorPopup treats as a network failure.
            var res = await AlignRequestsHelper.SaveTerritoryChallengesAsync(CurrentProject.id, CurrentTerritory.id, CurrentTerritory.field_force_model__aln, assignmentChallenges, geographyChallenges, ActionCancellationTokenSource.Token, true);

            // Hidden as soon as the request returns, before either the success path or the error
            // path runs.
            DisplayChallengeSavingPopup = false;

            if (res.Success)
            {
                ChallengesSavedSuccessfully();
            }
            else
            {
                DisplayErrorPopup(assignmentChallenges, geographyChallenges, res as ChallengeSaveErrors, true);
            }
        }

        /// <summary>
        /// True when at least one row in either list is dirty; SaveAsync uses it to skip sending an
        /// empty request.
        /// </summary>
        private bool AnyChallengeUpdated()
        {
            if (Assignments.Any(x => x.IsDirty) ||
                Geographies.Any(x => x.IsDirty))
                return true;

            return false;
        }
        public RelayCommand SaveCommand {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new RelayCommand(SaveAsync);

                return _saveCommand;
            }
        }

        /// <summary>
        /// Same flow as SubmitAsync with the final flag set to false, but it returns without any
        /// request when nothing is dirty.
        /// </summary>
        private async void SaveAsync()
        {
            if (!AnyChallengeUpdated())
                return;

            //assignments
            List<MTerritoryAssignment> assignmentChallenges = Assignments.Where(x => x.IsDirty).ToList();
            //geographies
            List<MTerritoryGeography> geographyChallenges = Geographies.Where(x => x.IsDirty).ToList();
            ChallengeSavingTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_SAVING_CHALLENGES, MessageCatalogConstants.MSG_CAT_ALIGN, "Saving Challenges");
            ChallengeSavingMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_SAVING_CHALLENGES_BODY, MessageCatalogConstants.MSG_CAT_ALIGN, "Saving changes back to Tortenex Align...");

            DisplayChallengeSavingPopup = true;

            var res = await AlignRequestsHelper.SaveTerritoryChallengesAsync(CurrentProject.id, CurrentTerritory.id, CurrentTerritory.field_force_model__aln, assignmentChallenges, geographyChallenges, ActionCancellationTokenSource.Token, false);

            DisplayChallengeSavingPopup = false;

            if (res.Success)
            {
                ChallengesSavedSuccessfully();                
            }
            else
            {
                DisplayErrorPopup(assignmentChallenges, geographyChallenges, res as ChallengeSaveErrors, false);
            }
        }
        
        /// <summary>
        /// Resets every row, not only those that were sent, so both challenged counts drop to zero.
        /// It then refreshes the commands and counts and navigates back directly, without
        /// CancelNavigate, because no dirty rows are left to warn about.
        /// </summary>
        private void ChallengesSavedSuccessfully()
        {
            foreach (var assignment in Assignments)
            {
                assignment.Challenged = false;
                assignment.ChallengeReasons.Clear();
                assignment.IsDirty = false;
            }

            foreach (var geography in Geographies)
            {
                geography.Challenged = false;
                geography.ChallengeReasons.Clear();
                geography.IsDirty = false;
            }

            SaveCommand.NotifyCanExecuteChanged();
            SubmitCommand.NotifyCanExecuteChanged();
            RaisePropertyChanged("AssignmentChallengedCount");
            RaisePropertyChanged("AssignmentChallengedCountText");
            RaisePropertyChanged("GeographyChallengedCount");
            RaisePropertyChanged("GeographyChallengedCountText");

            // The page is left after every successful save or submit, so the user does not stay on
            // a view with cleared challenges.
            ServiceLocator.Current.GetInstance<INavigationService>().GoBack();
        }

        /// <summary>
        /// Maps each reported error ID back to a row by IsMatchingID, searching only the rows that
        /// were sent. Example: error IDs for two rows where only one matches a sent assignment add
        /// one name. The popup opens only when at least one name resolves, so errors whose IDs
        /// match no sent row show nothing.
        /// </summary>
        private void DisplayErrorPopup(List<MTerritoryAssignment> assignmentChallenges, List<MTerritoryGeography> geographyChallenges, ChallengeSaveErrors challengeSaveErrors, bool isSaveAndSubmit)
        {
            ErrorPopupTitle = isSaveAndSubmit ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_SUBMIT_ERROR, MessageCatalogConstants.MSG_CAT_ALIGN, "Submit Error") : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ALIGN_SAVE_ERROR, MessageCatalogConstants.MSG_CAT_ALIGN, "Save Error");

            if (challengeSaveErrors != null)
            {
                // Cleared first so names from an earlier failed save do not carry over into this
                // popup.
                ErrorAccountNames.Clear();
                foreach (string assignmentErrorID in challengeSaveErrors.AssignmentErrorIDs)
                {
                    MTerritoryAssignment assignmentData = assignmentChallenges.Find(x => x.IsMatchingID(assignmentErrorID));

                    if (assignmentData != null)
                        ErrorAccountNames.Add(assignmentData.EntityName);
                }

                ErrorGeographyNames.Clear();
                foreach (string geographyErrorID in challengeSaveErrors.GeographyErrorIDs)
                {
                    MTerritoryGeography geographyData = geographyChallenges.Find(x => x.IsMatchingID(geographyErrorID));

                    if (geographyData != null)
                        ErrorGeographyNames.Add(geographyData.EntityName);
                }

                if(ErrorAccountNames.Count > 0 || ErrorGeographyNames.Count > 0)
                    DisplaySaveErrorPopup = true;

                return;
            }

            //Network Error
            IsNetworkFailure = true;
            // Reached only when the result was not a ChallengeSaveErrors, so the popup shows the
            // network-failure variant with no item names.
            DisplaySaveErrorPopup = true;
        }

        public ObservableCollection<string> ErrorAccountNames { get { return _errorAccountNames; } }
        public ObservableCollection<string> ErrorGeographyNames { get { return _errorGeographyNames; } }

        public RelayCommand<Button> GeographyColumnButtonClickedCommand
        {
            get
            {
                if (_geographyolumnButtonClickedCommand == null)
                    _geographyolumnButtonClickedCommand = new RelayCommand<Button>(OnGeographyColumnButtonClickedCommand);

                return _geographyolumnButtonClickedCommand;
            }
        }
       
        /// <summary>
        /// Same toggle and arrow logic as the assignment sort. It uses GetSortExpression instead of
        /// GetAssignmentsSortExpression and has no scrolling check.
        /// </summary>
        private void OnGeographyColumnButtonClickedCommand(Button sender)
        {
            if(CurrentGeographySortButton == null || Geographies == null)
                return;

            TerritoryFeedbackConnectedListSortCmdParam sortParam = null;

            if (CurrentGeographySortButton.Equals(sender) && sender.Tag != null && (sender.Tag is TerritoryFeedbackConnectedListSortCmdParam))
            {
                sortParam = sender.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                sortParam.Ascending = !sortParam.Ascending;
            }
            else if (CurrentGeographySortButton.Tag != null && (CurrentGeographySortButton.Tag is TerritoryFeedbackConnectedListSortCmdParam))
            {
                sortParam = CurrentGeographySortButton.Tag as TerritoryFeedbackConnectedListSortCmdParam;
                ((Run)sortParam.ColHeader.Inlines[0]).Text = string.Empty;

                CurrentGeographySortButton = sender;

                if (sender.Tag != null && (sender.Tag is TerritoryFeedbackConnectedListSortCmdParam))
                    sortParam = sender.Tag as TerritoryFeedbackConnectedListSortCmdParam;
            }

            if (sortParam.Ascending)
                ((Run)sortParam.ColHeader.Inlines[0]).Text = "▲ ";
            else
                ((Run)sortParam.ColHeader.Inlines[0]).Text = "▼ ";

            TerritoryFeedbackGenericFilters<MTerritoryGeography> genericFilter = new TerritoryFeedbackGenericFilters<MTerritoryGeography>();
            List<MTerritoryGeography> sortedItems = null;
            try
            {
                if (sortParam.Ascending)
                    sortedItems = Geographies.AsQueryable().OrderBy(genericFilter.GetSortExpression(sortParam.FieldName)).ToList();
                else
                    sortedItems = Geographies.AsQueryable().OrderByDescending(genericFilter.GetSortExpression(sortParam.FieldName)).ToList();

                // An empty result leaves the bound collection as it was instead of clearing it.
                if (sortedItems != null && sortedItems.Count > 0)
                {
                    Geographies.Clear();
                    foreach (MTerritoryGeography item in sortedItems)
                    {
                        Geographies.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("OnGeographyColumnButtonClickedCommand method in VMTerritoryDetail", ex);
            }
        }

        public string ChallengeGlyph {
            get { return "\uE129"; }
        }

        public bool IsAssignmentsListViewScrolling { get; internal set; }

        /// <summary>
        /// Hides the header, resets the error flag and clears both lists, then loads assignments
        /// followed by geographies. The header is shown again only when the geography metadata
        /// includes fields. The notifications at the end refresh every derived count and both
        /// commands after both loads.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                HideHeader = true;
                _hasGetDataError = false;
                // Clearing here means that after any failed load the old territory's rows are no
                // longer shown.
                Assignments.Clear();
                Geographies.Clear();

                //get accounts
                await GetCurrentTerritoryAssignments(ActionCancellationTokenSource.Token);

                // When the assignments load fails, the geographies load is skipped and the count
                // notifications below are not raised.
                if (_hasGetDataError == true)
                    return;

                //get geographies
                await GetGeographyData(ActionCancellationTokenSource.Token);

                RaisePropertyChanged("RowsCountText");
                RaisePropertyChanged("GeographyChallengedCount");
                RaisePropertyChanged("GeographyChallengedCountText");
                RaisePropertyChanged("AssignmentChallengedCount");
                RaisePropertyChanged("AssignmentChallengedCountText");
                RaisePropertyChanged("IsTerritoryFeedbackPending");
                SubmitCommand.NotifyCanExecuteChanged();
                SaveCommand.NotifyCanExecuteChanged();
            }
            catch (Exception e)
            {
                Logger.WriteException("GetData method in VMTerritoryDetail", e);
            }
        }

        /// <summary>
        /// When the project or territory is null this returns without touching the busy state or
        /// the error flag, and GetData goes on to the geographies load.
        /// </summary>
        private async Task GetCurrentTerritoryAssignments(CancellationToken token) {
            if (CurrentProject == null || CurrentTerritory == null)
                return;

            string sortField = null;
            ErrorMessage = string.Empty;
            BusyIndicatorAction = BusyIndicatorAction.Start;
            try
            {
                // The field force model of the current territory is passed along with the two ids.
                ReturnDataState assignmentDataState = await AlignRequestsHelper.GetTerritoryAssignments(CurrentProject.id, CurrentTerritory.id, CurrentTerritory.field_force_model__aln, token);
                if (assignmentDataState != null && assignmentDataState.Success)
                {
                    if (assignmentDataState.meta != null)
                    {
                        if (assignmentDataState.meta.fields != null && assignmentDataState.meta.fields.Count >= 1)
                        {
                            // The default sort column is the first metadata field not named
                            // "process". Example: fields "process" and "name" give "name". The
                            // same field list also fills the filter popup's picklist.
                            sortField = assignmentDataState.meta.fields.Where(x => x.name != "process").ToList()[0].name;
                            TerritoryFilterPopupVM.PopulateFieldPickList(assignmentDataState.meta.fields);
                        }
                    }

                    // The state is kept only when it is the assignments subtype; otherwise the
                    // previously loaded TerritoryAssignmentsData stays in place.
                    if (assignmentDataState is TerritoryAssignmentsState)
                        TerritoryAssignmentsData = assignmentDataState as TerritoryAssignmentsState;

                    _hasGetDataError = false;
                    BusyIndicatorAction = BusyIndicatorAction.Success;
                }
                else
                {
                    // A cancelled request gets a fresh token source instead of an error message,
                    // so a cancel does not show the load-failure text.
                    if (assignmentDataState.IsCancelled == true)
                        ActionCancellationTokenSource = new CancellationTokenSource();
                    else
                        ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;

                    _hasGetDataError = true;
                    BusyIndicatorAction = BusyIndicatorAction.Fail;
                }

                // sortField is set only on a successful response that has fields, so a failed load
                // never reaches this rebuild.
                if (TerritoryAssignmentsData != null && TerritoryAssignmentsData.AlignedObjects != null && !string.IsNullOrEmpty(sortField))
                {
                    try
                    {
                        Assignments.Clear();
                        TerritoryFeedbackGenericFilters<MTerritoryAssignment> genericFilter = new TerritoryFeedbackGenericFilters<MTerritoryAssignment>();
                        // AlignedObjects are cast to MTerritoryAssignment and ordered ascending by
                        // the default column before refilling the list.
                        List<MTerritoryAssignment> items = TerritoryAssignmentsData.AlignedObjects.Cast<MTerritoryAssignment>().AsQueryable().OrderBy(genericFilter.GetAssignmentsSortExpression(sortField)).ToList();
                        if (items != null)
                        {
                            foreach (MTerritoryAssignment item in items)
                            {
                                Assignments.Add(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteException("GetCurrentTerritoryAssignments method in VMTerritoryDetail: Sort", ex);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetCurrentTerritoryAssignments", e);
                ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;
                _hasGetDataError = true;
                BusyIndicatorAction = BusyIndicatorAction.Fail;
            }
        }


        /// <summary>
        /// Mirrors GetCurrentTerritoryAssignments for geographies. It does not pass the field force
        /// model, and it reads column labels from the metadata instead of a sort field.
        /// </summary>
        private async Task GetGeographyData(CancellationToken token)
        {
            if (CurrentProject == null || CurrentTerritory == null)
                return;

            ErrorMessage = string.Empty;
            BusyIndicatorAction = BusyIndicatorAction.Start;

            try
            {
                ReturnDataState geographiesDataState = await AlignRequestsHelper.GetTerritoryGeo(CurrentProject.id, CurrentTerritory.id, token);
                if (geographiesDataState != null && geographiesDataState.Success)
                {
                    if (geographiesDataState.meta != null)
                    {
                        if (geographiesDataState.meta.fields != null && geographiesDataState.meta.fields.Count > 0)
                        {
                            foreach (var field in geographiesDataState.meta.fields)
                            {
                                // Header texts come from the labels of the two known fields; other
                                // fields are ignored. The header stays hidden unless at least one
                                // field is present.
                                if (field.name == "geography__aln")
                                    GeographyTxt = field.label;
                                else if (field.name == "geography_type__aln")
                                    TypeTxt = field.label;
                            }
                            HideHeader = false;
                        }
                    }

                    if (geographiesDataState is TerritoryGeographiesState)
                        TerritoryGeographiesData = geographiesDataState as TerritoryGeographiesState;

                    _hasGetDataError = false;
                    BusyIndicatorAction = BusyIndicatorAction.Success;
                }
                else
                {
                    // The flag is set before the cancellation check, so both the cancel branch and
                    // the error branch skip the list rebuild below.
                    _hasGetDataError = true;

                    if (geographiesDataState.IsCancelled == true)
                        ActionCancellationTokenSource = new CancellationTokenSource();
                    else
                        ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;

                    BusyIndicatorAction = BusyIndicatorAction.Fail;
                }

                // The list is rebuilt from TerritoryGeographiesData only after a successful load.
                if (!_hasGetDataError && TerritoryGeographiesData != null && TerritoryGeographiesData.geographies != null)
                {
                    try
                    {
                        Geographies.Clear();
                        TerritoryFeedbackGenericFilters<MTerritoryGeography> genericFilter = new TerritoryFeedbackGenericFilters<MTerritoryGeography>();
                        // Geographies are always ordered ascending by geography__aln after a load,
                        // whatever column was sorted before.
                        List<MTerritoryGeography> items = TerritoryGeographiesData.geographies.AsQueryable().OrderBy(genericFilter.GetSortExpression("geography__aln")).ToList();
                        foreach (MTerritoryGeography item in items)
                        {
                            Geographies.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteException("GetGeographyData method in VMTerritoryDetail", ex);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("GetGeographyData method in VMTerritoryDetail", e);
                ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;
                _hasGetDataError = true;
                BusyIndicatorAction = BusyIndicatorAction.Fail;
            }
        }

        /// <summary>
        /// Raises the same four count properties and both command refreshes as
        /// ChallengesSavedSuccessfully, so bound counts follow changes to rows made outside this
        /// class.
        /// </summary>
        public void UpdateChallengedCount() {
            SubmitCommand.NotifyCanExecuteChanged();
            SaveCommand.NotifyCanExecuteChanged();
            RaisePropertyChanged("AssignmentChallengedCount");
            RaisePropertyChanged("AssignmentChallengedCountText");
            RaisePropertyChanged("GeographyChallengedCount");
            RaisePropertyChanged("GeographyChallengedCountText");
        }

        /// <summary>
        /// Writes one line per challenged row: eight spaces, the name, a second field, then the
        /// reasons joined by slashes. For an assignment the second field is the address from
        /// AlignedData, or empty when the key is missing. For a geography it is the geography type.
        /// A reason named other__aln contributes its OtherComments instead of its Label. Example: "
        /// Clinic A; 1 Main St; Reason A/Reason B".
        /// </summary>
        private void appendItem(IChallengableObject item, StringBuilder messageBody) {
            if (item is MTerritoryAssignment)
            {
                var alignedData = (item as MTerritoryAssignment).AlignedData;
                var address = alignedData.ContainsKey("address__aln_name__v") ? alignedData["address__aln_name__v"] : string.Empty;
                messageBody.Append(indent).Append(indent)
                            .Append(item.EntityName).Append("; ")
                            .Append(address).Append("; ")
                            .Append(StringUtils.ToSlashSeperated((item.ChallengeReasons.Select(x => x.Name != "other__aln" ? x.Label : x.OtherComments))));
            }
            else if (item is MTerritoryGeography)
            {
                messageBody.Append(indent).Append(indent)
                            .Append(item.EntityName).Append("; ")
                            .Append((item as MTerritoryGeography).geography_type__aln).Append("; ")
                            .Append(StringUtils.ToSlashSeperated((item.ChallengeReasons.Select(x => x.Name != "other__aln" ? x.Label : x.OtherComments))));
            }
            // The line break is appended for any item, so an item of another type adds an empty
            // line.
            messageBody.Append("\r\n");
        }

        /// <summary>
        /// Four spaces; appendItem appends it twice, giving eight spaces of indentation per line.
        /// </summary>
        private static string indent = new String(' ', 4);

        /// <summary>
        /// Shared entry point for territory switches (false) and back requests (true). It warns
        /// when any row is dirty, otherwise it proceeds at once through ContinueNav.
        /// </summary>
        internal void CancelNavigate(bool isGoingback)
        {
            _isGoingBack = isGoingback;

            if(AssignmentDirtyCount > 0 || GeographyDirtyCount > 0)
            {
                IsWarningVisible = true;
                return;
            }

            ContinueNav();
        }

        /// <summary>
        /// Reads the reasons from the loaded metadata of the chosen tab and casts both kinds to
        /// AssignmentAlignedMetaData, so the matching data must already be loaded.
        /// </summary>
        internal List<PicklistEntry> GetReasons(bool isAssignment)
        {
            if (isAssignment)
            {
                return Sort((TerritoryAssignmentsData.meta as AssignmentAlignedMetaData).challengeReasons);
            }
            
            return Sort((TerritoryGeographiesData.meta as AssignmentAlignedMetaData).challengeReasons);
        }

        /// <summary>
        /// Orders every reason except other__aln with ChallengeSorter, then appends other__aln at
        /// the end. Example: other__aln, B, A gives B and A in ChallengeSorter order followed by
        /// other__aln.
        /// </summary>
        private List<PicklistEntry> Sort(List<PicklistEntry> challengeReasons)
        {
            var items = challengeReasons.Where(x => x.name != "other__aln").ToList();
            items.Sort(new ChallengeSorter());
            var other = challengeReasons.Find(x => x.name == "other__aln");
            items.Add(other);

            return items;
        }
    }
}
