/*
 * Shows a project's territory hierarchy as one flat, indented list and loads each level on demand.
 * Choosing a project cancels any pending request, clears the page and fetches the top-level
 * territories. Expanding a territory inserts its children right after it. Collapsing removes all
 * of its descendants. A TreeNode tree of ids records the parent/child shape, and a dictionary
 * keyed by id caches every territory model received. Both are used to find siblings, collapse a
 * branch and re-expand from the cache. Each async load keeps the token source it started with and
 * drops its result if that source has since been replaced.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Model.Align;
using SeltaVo.Service;
using SeltaVo.Sync.Align;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.Align {
    public class VMTerritoryTreePage : TortenexObservableObject {

        #region Constructor

        public VMTerritoryTreePage() {
        }

        /// <summary>
        /// Each project is copied into SiblingProjects, so edits here do not touch the caller's
        /// list. Setting CurrentProject last starts the first load through its setter, but only if
        /// a project with a matching id exists. Otherwise CurrentProject stays null and nothing
        /// loads.
        /// </summary>
        public VMTerritoryTreePage(string projectId, IList<MTerritoryProject> projectsList) {
            _cachedTerrDict = new Dictionary<string, MAlignedTerritory>();
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            _desiredTerritoryWidthDict = new Dictionary<string, double>();
            _alignedTerrs = new ObservableCollection<MAlignedTerritory>();
            _siblingProjects = new ObservableCollection<MTerritoryProject>();
            _busyIndicatorAction = BusyIndicatorAction.None;
            _actionCancellationTokenSource = new CancellationTokenSource();

            if (projectsList != null) {
                foreach (MTerritoryProject p in projectsList) {
                    var newProj = new MTerritoryProject();
                    p.Copy(ref newProj);
                    this.SiblingProjects.Add(newProj);
                }
            }
            this.CurrentProject = this.SiblingProjects.FirstOrDefault(x => x.id == projectId);
        }
        #endregion

        /// <summary>
        /// One third of the window width left after a 120-unit margin. For example, a window 1320
        /// wide gives (1320 - 120) / 3 = 400.
        /// </summary>
        internal double DefaultTerritoryHeaderWidth {
            get {
                return (App.Window.Bounds.Width - 120) / 3.0;
            }
        }

        private MTerritoryProject _currentProject;
        readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        private Dictionary<string, double> _desiredTerritoryWidthDict = new Dictionary<string, double>();
        public int CancelTimeout {
            get {
                return AlignRequestsHelper.CANCELTIMEOUT;
            }
        }

        public int WaitTimeShowCancel {
            get {
                return AlignRequestsHelper.WAITTIMESHOWCANCEL;
            }
        }

        internal Dictionary<string, double> DesiredTerritoryWidthDict {
            get {
                return _desiredTerritoryWidthDict;
            }
        }

        private ObservableCollection<MAlignedTerritory> _alignedTerrs = new ObservableCollection<MAlignedTerritory>();

        public ObservableCollection<MAlignedTerritory> AlignedTerrs {
            get {
                return _alignedTerrs;
            }
        }
        private ObservableCollection<MTerritoryProject> _siblingProjects = new ObservableCollection<MTerritoryProject>();

        public ObservableCollection<MTerritoryProject> SiblingProjects {
            get {
                return _siblingProjects;
            }
        }

        /// <summary>
        /// A change cancels the old token and installs a new source before loading. A request still
        /// in flight then fails the `cts != ActionCancellationTokenSource` check when it returns,
        /// and its result is dropped. The load is started without being awaited.
        /// </summary>
        public MTerritoryProject CurrentProject {
            get {
                return _currentProject;
            }
            set {
                if (_currentProject != value) {
                    _currentProject = value;
                    ActionCancellationTokenSource.Cancel();
                    ActionCancellationTokenSource = new CancellationTokenSource();
                    RaisePropertyChanged(nameof(CurrentProject));
                    GetCurrentProjectTerritoryData();
                }

            }
        }

        private string _territoryTxt;

        public string TerritoryTxt {
            get {
                return _territoryTxt;
            }
            // The label is cached under "TerritoryLabel" only the first time. Later values update
            // the property but not the cached entry.
            set {
                _territoryTxt = value;
                if (!ReturnDataState.CachedLabels.ContainsKey("TerritoryLabel")) {
                    ReturnDataState.CachedLabels.Add("TerritoryLabel", _territoryTxt);
                }
                RaisePropertyChanged(nameof(TerritoryTxt));

            }
        }

        private string _descriptionTxt = null;

        public string DescriptionTxt {
            get {
                return _descriptionTxt;
            }
            set {
                _descriptionTxt = value;
                RaisePropertyChanged(nameof(DescriptionTxt));
            }
        }

        private string _hierarchyTypeTxt = null;

        public string HierarchyTypeTxt {
            get {
                return _hierarchyTypeTxt;
            }
            set {
                _hierarchyTypeTxt = value;
                RaisePropertyChanged(nameof(HierarchyTypeTxt));
            }
        }

        private string _lifecycleTxt = null;

        public string LifecycleTxt {
            get {
                return _lifecycleTxt;
            }
            set {
                _lifecycleTxt = value;
                RaisePropertyChanged(nameof(LifecycleTxt));
            }
        }

        public double MaxTitleWidth {
            get {
                return App.Window.Bounds.Width - 120;
            }
        }

        private double _territoryHeaderWidth;

        public double TerritoryHeaderWidth {
            get {
                return _territoryHeaderWidth;
            }
            set {
                _territoryHeaderWidth = value;
                RaisePropertyChanged(nameof(TerritoryHeaderWidth));
            }
        }

        internal TreeNode TerritoryTree { get; set; }

        private BusyIndicatorAction _busyIndicatorAction = BusyIndicatorAction.None;

        public BusyIndicatorAction BusyIndicatorAction {
            get {
                return _busyIndicatorAction;
            }
            set {
                if (_busyIndicatorAction != value) {
                    _busyIndicatorAction = value;
                    RaisePropertyChanged(nameof(BusyIndicatorAction));
                }
            }
        }
        private CancellationTokenSource _actionCancellationTokenSource = new CancellationTokenSource();


        public CancellationTokenSource ActionCancellationTokenSource {
            get {
                return _actionCancellationTokenSource;
            }
            set {
                _actionCancellationTokenSource = value;
                RaisePropertyChanged(nameof(ActionCancellationTokenSource));
            }
        }

        private RelayCommand _getTerritoryDataCommand;

        public RelayCommand GetTerritoryDataCommand {
            get {
                if (_getTerritoryDataCommand == null) {
                    _getTerritoryDataCommand = new RelayCommand(OnGetTerritoryDataCommand);
                }
                return _getTerritoryDataCommand;
            }
        }
        private async void OnGetTerritoryDataCommand() {
            await GetCurrentProjectTerritoryData();
        }

        private string _errorMessage = null;

        public string ErrorMessage {
            get {
                return _errorMessage;
            }
            set {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// A new command instance is built on every read of this property.
        /// </summary>
        public RelayCommand<MAlignedTerritory> CommandOpenTerritory {
            get {
                return new RelayCommand<MAlignedTerritory>(openTerritory);
            }
        }

        /// <summary>
        /// Passes the project, the chosen territory and the territories that share its parent to
        /// the detail page. For a top-level territory, ParentId is the project id, which is also
        /// the id of the tree root.
        /// </summary>
        private void openTerritory(MAlignedTerritory territory) {
            var parameters = new Dictionary<string, object>();
            parameters.Add("CurrentProject", this.CurrentProject);
            parameters.Add("CurrentTerritory", territory);
            parameters.Add("SiblingTerritories", this.GetSiblingTerritoriesByParentId(territory.ParentId));
            _navigationService.Navigate("VTerritoryDetailPage", parameters);
        }

        /// <summary>
        /// Returns the cached models for the direct children of parentId's node. The result is
        /// empty when the id is null or empty, when there is no tree, or when the node is not
        /// found. Child ids missing from the cache are skipped.
        /// </summary>
        private ObservableCollection<MAlignedTerritory> GetSiblingTerritoriesByParentId(string parentId) {
            var result = new ObservableCollection<MAlignedTerritory>();
            if (!string.IsNullOrEmpty(parentId) && _cachedTerrDict != null && TerritoryTree != null) {
                TreeNode node = TerritoryTree.FindNode(parentId);
                if (node != null) {
                    var childrenIds = node.GetAllDirectChildrenIds();
                    if (childrenIds != null && childrenIds.Count > 0) {
                        foreach (string childId in childrenIds) {
                            if (_cachedTerrDict.ContainsKey(childId)) {
                                result.Add(_cachedTerrDict[childId]);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Holds every territory model loaded for the current project, keyed by id. The first model
        /// stored for an id is kept. Collapsed children stay here, so re-expanding needs no new
        /// request.
        /// </summary>
        Dictionary<string, MAlignedTerritory> _cachedTerrDict = new Dictionary<string, MAlignedTerritory>();

        private bool _hideHeader;
        public bool HideHeader{
            get {
                return _hideHeader;
            }
            set {
                if (_hideHeader != value) {
                    _hideHeader = value;
                    RaisePropertyChanged(nameof(HideHeader));
                }
            }
        }

        /// <summary>
        /// Resets the visible list, the cache and the tree, and puts the header width back to its
        /// default. Both a full reload and a failed expand call this.
        /// </summary>
        internal void Clean() {
            AlignedTerrs.Clear();
            _cachedTerrDict.Clear();
            this.TerritoryHeaderWidth = DefaultTerritoryHeaderWidth;
            this.TerritoryTree = null;
        }

        /// <summary>
        /// Full reload of the current project. The header stays hidden unless the response carries
        /// field metadata. The token source is captured before the await, so if the project changes
        /// meanwhile this call returns without touching any state.
        /// </summary>
        private async Task GetCurrentProjectTerritoryData() {
            this.Clean();
            if (this.CurrentProject != null) {
                HideHeader = true;
                ErrorMessage = string.Empty;
                this.BusyIndicatorAction = BusyIndicatorAction.Start;
                var cts = ActionCancellationTokenSource;
                ReturnDataState retData = await AlignRequestsHelper.GetTerritoryTree(this.CurrentProject.id, cts.Token);
                if (cts != ActionCancellationTokenSource) {
                    return;
                }
                if (retData != null && retData.Success) {
                    if (retData.meta != null && retData.meta.fields != null && retData.meta.fields.Count > 0) {
                        setColumnHeaders(retData.meta.fields);
                        HideHeader = false;
                    }

                    // Because the cache was cleared by Clean, HasSubTerrData is reset on every
                    // territory, including nested ones. This makes each later expand fetch
                    // children again instead of using the emptied cache.
                    if (retData is AlignedTerritoriesState) {
                        var territories = (retData as AlignedTerritoriesState).territories;
                        // Cached child state is reset before the territories are added.
                        if (territories != null) {
                            foreach (var terr in territories) {
                                ClearPreviousState(terr);
                            }
                        }
                        // The tree root is the project id, so top-level territories become its
                        // direct children. If the list is empty the tree stays null, and later
                        // expand and collapse calls do nothing.
                        if (territories != null && territories.Count > 0) {
                            this.TerritoryTree = new TreeNode(this.CurrentProject.id);
                        }
                        int siblingIdx = 0;
                        if (territories != null && territories.Count > 0) {
                            // SiblingIndex records the response order (0, 1, 2, …). The cached
                            // re-expand path sorts by it to restore that order.
                            foreach (MAlignedTerritory mAlignedTerr in territories) {
                                mAlignedTerr.ParentId = CurrentProject.id;
                                mAlignedTerr.SiblingIndex = siblingIdx;
                                siblingIdx++;
                                this.AlignedTerrs.Add(mAlignedTerr);
                                this.TerritoryTree.Add(new TreeNode(mAlignedTerr.id));
                                if (!_cachedTerrDict.ContainsKey(mAlignedTerr.id)) {
                                    _cachedTerrDict.Add(mAlignedTerr.id, mAlignedTerr);
                                }
                            }
                            // Top-level rows are level 0. Rows without a toggle button get a left
                            // margin of 30 instead of 0, presumably so their text lines up with
                            // rows whose text follows the toggle.
                            if (AlignedTerrs != null && AlignedTerrs.Count > 0) {
                                foreach (var mAlignedTerr in AlignedTerrs) {
                                    mAlignedTerr.TerritoryLevel = 0;
                                    if(!mAlignedTerr.ShowToggleBtn) {
                                        mAlignedTerr.TerritoryTextMargin = new Microsoft.UI.Xaml.Thickness(30, 5, 0, 0);
                                    } else {
                                        mAlignedTerr.TerritoryTextMargin = new Microsoft.UI.Xaml.Thickness(0, 5, 0, 0);
                                    }
                                }
                            }
                        }
                    }
                    this.BusyIndicatorAction = BusyIndicatorAction.Success;
                    // Runs only after the success status is set. Each expand it starts then sets
                    // its own busy state.
                    ExpandAllTerritories();

                } else {
                    // After a cancellation a new token source is installed so that later requests
                    // are not cancelled at once. Only non-cancelled failures show the error
                    // message.
                    if (retData != null && retData.IsCancelled) {
                        ActionCancellationTokenSource = new CancellationTokenSource();
                    } else {
                        ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;
                    }

                    this.BusyIndicatorAction = BusyIndicatorAction.Fail;
                }
            }

        }

        /// <summary>
        /// Gathers every territory that has a non-null Territories collection, nested ones
        /// included, parent before child. It then starts an expand for each. ExpandTerritory is
        /// async void, so these requests run at the same time and are not awaited.
        /// </summary>
        private void ExpandAllTerritories() {
            List<MAlignedTerritory> listToExpand = new List<MAlignedTerritory>();
            foreach(MAlignedTerritory terr in AlignedTerrs) {
                AddChildren(terr, listToExpand);
            }
            foreach(MAlignedTerritory terr in listToExpand) {
                ExpandTerritory(terr);
            }
        }

        /// <summary>
        /// Pre-order walk. A territory whose Territories is null is neither added nor descended
        /// into.
        /// </summary>
        private void AddChildren (MAlignedTerritory territory, List<MAlignedTerritory> list) {
            if(territory.Territories != null) {
                list.Add(territory);
                foreach(MAlignedTerritory childTerr in territory.Territories){
                    AddChildren(childTerr, list);
                }
            }
        }

        private void ClearPreviousState(MAlignedTerritory territory) {
            territory.HasSubTerrData = false;
            if (territory.Territories != null) {
                foreach (MAlignedTerritory childTerr in territory.Territories) {
                    ClearPreviousState(childTerr);
                }
            }
        }

        /// <summary>
        /// Hides every descendant, not just the direct children, and drops their desired widths.
        /// The descendant nodes stay in the tree and in the cache, which lets ExpandTerritory
        /// re-insert them later without a request.
        /// </summary>
        internal void CollapseTerritory(MAlignedTerritory alignedTerr) {
            if (alignedTerr != null && TerritoryTree != null && alignedTerr.Territories != null) {
                var node = TerritoryTree.FindNode(alignedTerr.id);
                if (node != null) {
                    List<string> childrenIds = node.GetAllChildenIds();
                    if (childrenIds != null && childrenIds.Count > 0) {
                        foreach (MAlignedTerritory terr in AlignedTerrs.Where(x => childrenIds.Contains(x.id)).ToList()) {
                            if (DesiredTerritoryWidthDict.ContainsKey(terr.id)) {
                                DesiredTerritoryWidthDict.Remove(terr.id);
                            }
                            AlignedTerrs.Remove(terr);
                            terr.IsExpanded = false;
                        }
                        // The header width shrinks to the widest remaining row, but never below
                        // the default. If the dictionary is empty, FirstOrDefault yields a pair
                        // whose Value is 0, so the default is used. For example, remaining widths
                        // {350, 520} with a default of 400 give 520.
                        double max = DesiredTerritoryWidthDict.OrderByDescending(x => x.Value).FirstOrDefault().Value;
                        TerritoryHeaderWidth = Math.Max(max, DefaultTerritoryHeaderWidth);
                    }
                    alignedTerr.IsExpanded = false;
                }
            }
        }
        /// <summary>
        /// On first expand the children are requested from the server. After that they are
        /// re-inserted from the cache. Only direct children are shown, and deeper levels stay
        /// collapsed until they are expanded themselves.
        /// </summary>
        internal async void ExpandTerritory(MAlignedTerritory alignedTerr) {
            if (this.CurrentProject != null && alignedTerr != null && alignedTerr.Territories != null) {
                if (!alignedTerr.HasSubTerrData) {
                    ErrorMessage = string.Empty;
                    this.BusyIndicatorAction = BusyIndicatorAction.Start;
                    var cts = ActionCancellationTokenSource;
                    // The same stale-result check as in the full reload applies. A project switch
                    // during this await discards the response.
                    ReturnDataState retData = await AlignRequestsHelper.GetTerritoryTree(this.CurrentProject.id, cts.Token, alignedTerr.id);
                    if (cts != ActionCancellationTokenSource) {
                        return;
                    }
                    if (retData != null && retData.Success && retData is AlignedTerritoriesState &&
                        (retData as AlignedTerritoriesState).territories != null) {
                        // idx ends one past the parent's position, which is the insertion point
                        // just below it. For example, expanding B in [A, B, C] gives idx 2. If the
                        // parent is not in the list, idx equals Count and the children are
                        // appended at the end.
                        int idx = 0;
                        for (int i = 0; i < AlignedTerrs.Count; i++) {
                            idx++;
                            if (AlignedTerrs[i].id == alignedTerr.id) {
                                break;
                            }
                        }
                        // If either early return is taken, HasSubTerrData is still false and
                        // IsExpanded is not set, so the next expand requests the children again.
                        if (TerritoryTree == null) {
                            return;
                        }
                        var node = TerritoryTree.FindNode(alignedTerr.id);
                        if (node == null) {
                            return;
                        }
                        alignedTerr.HasSubTerrData = true;
                        int idxSibling = 0;
                        // Each child is indented relative to its parent: 80 more if it has no
                        // toggle button, 50 more if it has one. For a parent at left 0, that is 80
                        // or 50. Inserting at an idx that rises each time keeps the children in
                        // response order directly below the parent.
                        foreach (MAlignedTerritory terr in (retData as AlignedTerritoriesState).territories) {
                            terr.TerritoryLevel = alignedTerr.TerritoryLevel + 1;
                            if(!terr.ShowToggleBtn) {
                                terr.TerritoryTextMargin = new Microsoft.UI.Xaml.Thickness(alignedTerr.TerritoryTextMargin.Left + 80, 5, 0, 0);
                            } else {
                                terr.TerritoryTextMargin = new Microsoft.UI.Xaml.Thickness(alignedTerr.TerritoryTextMargin.Left + 50, 5, 0, 0);
                            }
                            terr.ParentId = alignedTerr.id;
                            terr.SiblingIndex = idxSibling;
                            idxSibling++;
                            this.AlignedTerrs.Insert(idx, terr);
                            idx++;
                            node.Add(new TreeNode(terr.id));
                            // If an id is already cached, the visible list gets the new object but
                            // the cache keeps the old one.
                            if (!_cachedTerrDict.ContainsKey(terr.id)) {
                                _cachedTerrDict.Add(terr.id, terr);
                            }
                        }
                        this.BusyIndicatorAction = BusyIndicatorAction.Success;
                    } else {
                        if (retData != null && retData.IsCancelled) {
                            ActionCancellationTokenSource = new CancellationTokenSource();
                        } else {
                            ErrorMessage = TerritoryErrors.UnableToLoadPageMsg;
                        }
                        // A failed or cancelled expand clears the whole page, not just this
                        // branch.
                        Clean();
                        this.BusyIndicatorAction = BusyIndicatorAction.Fail;
                    }
                } else {
                    // Direct children are found through the ParentId recorded on first load and
                    // put back in their original order using SiblingIndex. Re-adding an id that is
                    // already a child node keeps the existing entry.
                    var children = _cachedTerrDict.Values.Where(x => x.ParentId == alignedTerr.id).OrderBy(x => x.SiblingIndex);
                    int idx = 0;
                    for (int i = 0; i < AlignedTerrs.Count; i++) {
                        idx++;
                        if (AlignedTerrs[i].id == alignedTerr.id) {
                            break;
                        }
                    }
                    if (TerritoryTree == null) {
                        return;
                    }
                    var node = TerritoryTree.FindNode(alignedTerr.id);
                    if (node == null) {
                        return;
                    }
                    foreach (var terr in children) {
                        this.AlignedTerrs.Insert(idx, terr);
                        idx++;
                        node.Add(new TreeNode(terr.id));
                    }
                }
                alignedTerr.IsExpanded = true;
            }
        }

        /// <summary>
        /// Sets the four header labels from the matching field names. Any other field is ignored,
        /// and a repeated name overwrites the earlier label.
        /// </summary>
        private void setColumnHeaders(IEnumerable<AlignField> fields) {
            foreach (var field in fields) {
                if (field.name == "name__v") {
                    TerritoryTxt = field.label;
                } else if (field.name == "description__aln") {
                    DescriptionTxt = field.label;
                } else if (field.name == "hierarchy_level__aln") {
                    HierarchyTypeTxt = field.label;
                } else if (field.name == "state_translate__v") {
                    LifecycleTxt = field.label;
                }
            }

        }
    }

    /// <summary>
    /// A node holds an id, its parent and its direct children keyed by id, so one node cannot hold
    /// two children with the same id. Enumerating a node yields only its direct children.
    /// </summary>
    public class TreeNode : IEnumerable<TreeNode> {
        public readonly string ID;
        public TreeNode Parent { get; private set; }

        private readonly Dictionary<string, TreeNode> _children = new Dictionary<string, TreeNode>();

        public TreeNode() {
        }
        public TreeNode(string id) {
            this.ID = id;
        }

        /// <summary>
        /// Throws KeyNotFoundException when no direct child has this id.
        /// </summary>
        public TreeNode GetDirectChild(string id) {
            return this._children[id];
        }


        /// <summary>
        /// Depth-first search that returns the first node with a matching id, checking this node
        /// first. It returns null if no node matches.
        /// </summary>
        public TreeNode FindNode(string id) {
            if (this.ID == id) {
                return this;
            }
            foreach (var child in this._children) {
                var result = child.Value.FindNode(id);
                if (result != null) {
                    return result;
                }
            }
            return null;
        }

        public List<string> GetAllDirectChildrenIds() {
            var result = new List<string>();
            if (this._children != null) {
                foreach (var child in this._children) {
                    result.Add(child.Key);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the ids of all descendants, each child's id followed by that child's own
        /// descendants. The Contains check skips ids that are already in the result.
        /// </summary>
        public List<string> GetAllChildenIds() {
            var result = new List<string>();
            if (this._children != null) {
                foreach (var child in this._children) {
                    result.Add(child.Key);
                    if (child.Value.ChildCount > 0) {
                        var direct = child.Value.GetAllChildenIds();
                        if (direct != null && direct.Count > 0) {
                            foreach (var direcUnique in direct) {
                                if (!result.Contains(direcUnique)) {
                                    result.Add(direcUnique);
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the item from its previous parent before attaching it here. If this node already
        /// has a child with that id, the existing child is kept. The item still has its Parent set
        /// to this node, but it is not stored among the children.
        /// </summary>
        public void Add(TreeNode item) {
            if (item.Parent != null) {
                item.Parent._children.Remove(item.ID);
            }

            item.Parent = this;
            if (!this._children.ContainsKey(item.ID)) {
                this._children.Add(item.ID, item);
            }
        }

        public IEnumerator<TreeNode> GetEnumerator() {
            return this._children.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public int ChildCount {
            get { return this._children.Count; }
        }
    }
}
