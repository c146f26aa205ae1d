/*
 * Represents one entry in a list of account views: a saved view, a colored list tile, or a title
 * row that cannot be picked. Which constructor or factory builds it decides Enabled, the default
 * Background and Foreground brushes, and which view definition InitAccountViewDefn loads. Bindable
 * properties raise change notifications, and RowCountText is derived from RowCount. Title rows
 * compare by Title and all other entries by ViewId.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel
{
    [System.Diagnostics.DebuggerDisplay("MyAccountsView - {ViewName}")]
    public class MyAccountsView : TortenexObservableObject
    {
        /// <summary>
        /// Title rows are never enabled, so they cannot be chosen like real views.
        /// </summary>
        public bool Enabled { get => !IsTitle; }

        private bool _isTitle = false;
        public bool IsTitle
        {
            get => _isTitle;
            set
            {
                _isTitle = value;
                RaisePropertyChanged(nameof(IsTitle));
            }
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public bool IsChildAccountView { get; set; }

        private bool isList;
        private bool isCycle;
        private bool isHierarchy;

        /// <summary>
        /// Stays null until InitAccountViewDefn loads it or a caller assigns it.
        /// </summary>
        public AccountViewDefn ViewDefn
        {
            get => viewDefn;
            set => viewDefn = value;
        }

        private AccountViewDefn viewDefn = null;

        #region Selected Item

        private bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // An unchanged value returns early, so no redundant IsSelected notification is
                // raised.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        #endregion

        public string ViewId
        {
            get { return viewId; }
            set { viewId = value; }
        }

        // This is the current view being displayed
        public string ViewNameApplied { get; set; }

        public string ViewName
        {
            get { return viewName; }
            set {   viewName = value;
                RaisePropertyChanged(nameof(ViewName));
            }
        }

        public bool IsCycle
        {
            get { return isCycle; }
            set { isCycle = value; }
        }

        public bool IsHierarchy
        {
            get { return isHierarchy; }
            set { isHierarchy = value; }
        }

        /// <summary>
        /// Read-only. Only the constructors set it: true for list tiles, false for regular and
        /// title views.
        /// </summary>
        public bool IsList
        {
            get { return isList; }
        }

        // This is the icon being displayed
        public string IconApplied { get; set; }

        /// <summary>
        /// Icon of the Color View
        /// </summary>
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value, nameof(Icon)); }
        }

        Brush _background;
        public Brush Background
        {
            get
            {
                // Computed on first read and then cached. A list tile whose icon is in
                // AccountList.ColorNames gets the brush for the color AccountList.getColorName
                // returns; every other entry gets ColorUtils.ColorCalendarDefault. A later Icon
                // change leaves a computed brush as it is unless Background is first set back to
                // null.
                if (_background == null)
                {
                    _background = isList ? (AccountList.ColorNames.Contains(icon) ? ColorUtils.ConvertColorStringToBrush(AccountList.getColorName(icon)) : ColorUtils.ColorCalendarDefault) : ColorUtils.ColorCalendarDefault;
                }
                return _background;
            }
            set => SetProperty(ref _background, value, nameof(Background));
        }

        Brush _foreground;
        public Brush Foreground
        {
            get
            {
                if (_foreground == null)
                {
                    // Also cached after first read: white for list tiles, black otherwise.
                    _foreground = isList ? new SolidColorBrush(Colors.White) : new SolidColorBrush(Colors.Black);
                }
                return _foreground;
            }
            set => SetProperty(ref _foreground, value, nameof(Foreground));
        }

        private string viewId = "";
        private string viewName = "";
        private string icon = "";
        /// <summary>
        /// -1 means no count is known yet. Any value of 0 or more is shown by RowCountText.
        /// </summary>
        public int _rowCount = -1;
        public int RowCount
        {
            get => _rowCount;
            set
            {
                SetProperty(ref _rowCount, value, nameof(RowCount));
                // RowCountText is derived from _rowCount, so bindings to it need their own
                // notification when the count changes.
                RaisePropertyChanged(nameof(RowCountText));
            }
        }

        public string RowCountText
        {
            get
            {
                // For example, 12 yields " (12)", with a leading space so it can follow the name;
                // -1 yields an empty string.
                return (_rowCount > -1) ? $" ({_rowCount.ToString()})" : string.Empty;
            }
        }

        /// <summary>
        /// New view
        /// </summary>
        /// <param name="viewId">Identifier for the view</param>
        /// <param name="viewName">Name of the view</param>
        /// <param name="isCyclePlan">Is this a cycle plan view or not</param>
        public MyAccountsView(string viewId, string viewName, bool isCyclePlan = false)
        {
            // Regular view: isList is false, so the non-list brush defaults apply. isCyclePlan
            // only sets IsCycle.
            this.viewId = viewId;
            this.viewName = viewName;
            this.isList = false;
            this.isCycle = isCyclePlan;
        }

        /// <summary>
        /// New list tile/view
        /// </summary>
        /// <param name="viewId">Identifier for the view</param>
        /// <param name="viewName">Name of the view</param>
        /// <param name="icon">Icon of the List Tile</param>
        public MyAccountsView(string viewId, string viewName, string icon)
        {
            // List tile: isList is true, and icon later picks the tile's background color.
            this.viewId = viewId;
            this.viewName = viewName;
            this.icon = icon;
            this.isList = true;
        }

        public static MyAccountsView CreateTitleView(string title)
        {
            // Title rows have no id or name, so ToString returns null for them and Equals tells
            // them apart by Title.
            var myAccounts = new MyAccountsView(null, null);
            myAccounts.IsTitle = true;
            myAccounts.Title = title;
            return myAccounts;
        }

        public void InitAccountViewDefn()
        {
            // Uses the current viewId, list flag and IsChildAccountView, so set IsChildAccountView
            // before calling. Later changes take effect only when this runs again.
            viewDefn = AccountViewDefn.GetAcctViewDefn(viewId, isList, IsChildAccountView);
        }

        public override string ToString()
        {
            return viewName;
        }

        public override bool Equals(object obj)
        {
            MyAccountsView d = obj as MyAccountsView;
            if (d == null)
            {
                return false;
            }
            else
            {
                // A title row never equals a regular view. Two title rows are equal only when both
                // Titles are non-null and equal. Other views match by ViewId, and two null ids
                // count as equal.
                if (d.IsTitle != this.IsTitle)
                    return false;

                if (d.IsTitle && this.IsTitle)
                    return d.Title?.Equals(this.Title) ?? false;

                return d.ViewId == this.ViewId;
            }
        }

        public override int GetHashCode()
        {
            // Only ViewId feeds the hash, so title rows made by CreateTitleView, whose ViewId is
            // null, all hash to 0 and are separated by Equals alone.
            return ViewId?.GetHashCode() ?? 0;
        }
    }
}
