/*
 * Holds the per-field visual state an ExtField view binds to, raising property-changed notices so
 * bindings refresh. HasFocus drives the colors and column span: focused fields use the accent
 * background and white text and span one column, others span two. A second group tracks a
 * multi-select picklist: the entries shown, the selected entries and their count, and whether the
 * view-all or view-selected button is active. Each button's brushes are derived from that flag.
 * Shared brushes are static and come from ColorUtils and the application resources.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class ExtFieldSetting : TortenexObservableObject
    {
/// <summary>
/// Starts as the white background; static fields are set before instance initializers run, so this
/// reads the assigned brush.
/// </summary>
private Brush _defaultBackgroundBrush = normalBrushBackground;
        private static Brush normalBrushForeground =  ColorUtils.ColorBlack;
        private static Brush normalBrushBackground = ColorUtils.ColorWhite;
        /// <summary>
        /// Static brushes are read once, when the class is first used, so these resource keys must
        /// already be in the application's resources by then; an entry that isn't a Brush gives
        /// null.
        /// </summary>
        private static Brush normelBrushForeSelector = Application.Current.Resources["DarkLineGrey"] as Brush;
        private static Brush normalSecBrushForground = Application.Current.Resources["LightTextGrey"] as Brush;
        private static Brush focusedBrushForeground = ColorUtils.ColorWhite;
        private static Brush focusedSecBrushForeground = Application.Current.Resources["LightGrey"] as Brush;
        private static Brush focusedBrushBackground = Application.Current.Resources["AccentFillColorDefaultBrush"] as Brush;


        private  bool _hasFocus;
        public bool HasFocus {
            get { return _hasFocus; }
            set {
                // Only a real change notifies, and it notifies every property derived from focus
                // so all bound colors and the span update together.
                if (_hasFocus != value)
                {
                    _hasFocus = value;
                    RaisePropertyChanged("HasFocus");
                    RaisePropertyChanged("Background");
                    RaisePropertyChanged("Foreground");
                    RaisePropertyChanged("ColumnSpan");
                    RaisePropertyChanged("ForeSelector");
                    RaisePropertyChanged("SecondaryForeground");
                }
            }
        }
        public int ColumnSpan {
            get { return HasFocus ? 1 : 2; }
        }
        public Brush Foreground
        {
            get { return HasFocus ? focusedBrushForeground : normalBrushForeground; }
        }
        public Brush SecondaryForeground
        {
            get { return HasFocus ? focusedBrushForeground : normalSecBrushForground; }
        }

        public Brush ForeSelector
        {
            get { return HasFocus ? focusedBrushForeground: normelBrushForeSelector; }
        }

        public Brush Background
        {
            // Unfocused fields fall back to whatever DefaultBackgroundBrush currently holds, white
            // unless replaced.
            get { return HasFocus ? focusedBrushBackground : DefaultBackgroundBrush; }
        }
        public Brush DefaultBackgroundBrush{
           
            get { return _defaultBackgroundBrush; }
            set
            {
                // Compares by reference, so assigning the same brush object raises nothing.
                if (_defaultBackgroundBrush !=value)
                {
                    _defaultBackgroundBrush = value;
                    RaisePropertyChanged("DefaultBackgroundBrush");
                }

            }
        }

    #region MultiPicklist

        private ObservableCollection<TortenexPicklistEntry> _multiPicklistItemsSource = new ObservableCollection<TortenexPicklistEntry>();
        public ObservableCollection<TortenexPicklistEntry> MultiPicklistItemsSource {
            get
            {
                return _multiPicklistItemsSource;
            }
            // Replacing the collection always notifies, even with the same instance; changes
            // inside it are reported by the ObservableCollection itself.
            set
            {
                _multiPicklistItemsSource = value;
                RaisePropertyChanged("MultiPicklistItemsSource");
            }
        }
        private ObservableCollection<TortenexPicklistEntry> _multiPicklistSelectedItems = new ObservableCollection<TortenexPicklistEntry>();
        public ObservableCollection<TortenexPicklistEntry> MultiPicklistSelectedItems
        {
            get
            {
                return _multiPicklistSelectedItems;
            }
            set
            {
                _multiPicklistSelectedItems = value;
                // The count is taken once at assignment, so items later added to or removed from
                // this collection leave SelectedCount unchanged; a null value throws on reading
                // Count.
                SelectedCount = _multiPicklistSelectedItems.Count;
                RaisePropertyChanged("MultiPicklistSelectedItems");
                RaisePropertyChanged("LabelViewSelected");
            }
        }
        private bool _isViewAllMode = true;
        public bool IsViewAllMode
        {
            get
            {
                return _isViewAllMode;
            }
            set
            {
                // Flipping the mode notifies all four button brushes, which are computed from this
                // flag.
                if (_isViewAllMode != value)
                {
                    _isViewAllMode = value;
                    RaisePropertyChanged("IsViewAllMode");
                    RaisePropertyChanged("MultiPicklistButtonForegroundViewAll");
                    RaisePropertyChanged("MultiPicklistButtonBackgroundViewAll");
                    RaisePropertyChanged("MultiPicklistButtonForegroundViewSelected");
                    RaisePropertyChanged("MultiPicklistButtonBackgroundViewSelected");
                }
            }
        }
        private int _selectedCount = 0;
        public int SelectedCount
        {
            get
            {
                return _selectedCount;
            }
            set
            {
                // A change also refreshes LabelViewSelected, since its text embeds the count.
                if (_selectedCount != value)
                {
                    _selectedCount = value;
                    RaisePropertyChanged("SelectedCount");
                    RaisePropertyChanged("LabelViewSelected");
                }
            }
        }
        /// <summary>
        /// Switches the active button and the shown entries in one call; the list is assigned as
        /// given, with no filtering here.
        /// </summary>
        public void SetViewAllMode(bool isViewAll, ObservableCollection<TortenexPicklistEntry> listToView)
        {
            IsViewAllMode = isViewAll;
            MultiPicklistItemsSource = listToView;
        }


        public string LabelViewSelected
        {
            get
            {
                // Formats the catalog text with the current count; with the default text and 3
                // selected it reads View Selected (3).
                return string.Format(MessageManager.getMessageCatalogWithDefault("View_Selected", MessageCatalogConstants.MSG_CAT_COMMON, "View Selected ({0})"), SelectedCount);
            }
        }
        public string LabelViewAll
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("View_All", MessageCatalogConstants.MSG_CAT_COMMON, "View All");
            }
        }

        public string LabelEnter
        {
            get
            {
                // Unlike the two labels above, this text is fixed and not looked up in the message
                // catalog.
                return "Enter";
            }
        }


        private bool _allowSplitErrorIcon = false;
        /// <summary>
        /// Bindings must use this spelling, which differs from the backing field's name; the notice
        /// raised matches it.
        /// </summary>
        public bool AllowSpiltErrorIcon
        {
            get
            {
                return _allowSplitErrorIcon;
            }
            set
            {
                if (_allowSplitErrorIcon != value)
                {
                    _allowSplitErrorIcon = value;
                    RaisePropertyChanged("AllowSpiltErrorIcon");
                }
            }
        }

        public Brush MultiPicklistButtonForegroundViewAll
        {
            get
            {
                // The two buttons mirror each other: whichever matches IsViewAllMode gets white
                // text on AppColorV, the other black text on AppColorC.
                return (IsViewAllMode ? ColorUtils.ColorWhite : ColorUtils.ColorBlack);
            }
        }
        public Brush MultiPicklistButtonBackgroundViewAll
        {
            get
            {
                return (IsViewAllMode ? ColorUtils.AppColorV: ColorUtils.AppColorC);
            }
        }
        public Brush MultiPicklistButtonForegroundViewSelected
        {
            get
            {
                return (!IsViewAllMode ? ColorUtils.ColorWhite : ColorUtils.ColorBlack);
            }
        }
        public Brush MultiPicklistButtonBackgroundViewSelected
        {
            get
            {
                return (!IsViewAllMode ? ColorUtils.AppColorV : ColorUtils.AppColorC);
            }
        }

        
        #endregion

    }
}
