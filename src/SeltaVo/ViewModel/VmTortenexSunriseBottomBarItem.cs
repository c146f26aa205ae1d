using System;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Metadata;
using SeltaVo.Navigation;
using Tortenex.CrmDesktop.ValroNor;

namespace SeltaVo.ViewModel;

/// <summary>
/// Tooltip in the debugger; DestinationPage.FullName shows an error there when DestinationPage is
/// null.
/// </summary>
[System.Diagnostics.DebuggerDisplay("VmTortenexSunriseBottomBarItem - Title: {Title}, Page: {DestinationPage.FullName}")]
public class VmTortenexSunriseBottomBarItem : TortenexObservableObject, INavVM
{
    /// <summary>
    /// The action to be performed when this command is invoked
    /// </summary>
    public Action Action;

    /// <summary>
    /// Extra information that may need to be passed from the legacy page to the page being navigated to
    /// </summary>
    public object NavigationParameter { get; set; }

    /// <summary>
    /// Backing field for the IsSelected property
    /// </summary>
    private bool _isSelected;

    /// <summary>
    /// Indicates if this tab option is selected
    /// </summary>
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                // SvgImage is derived from selection, so bindings to it are notified here as well.
                RaisePropertyChanged(nameof(IsSelected));
                RaisePropertyChanged(nameof(SvgImage));
            }
        }
    }

    /// <summary>
    /// react to UI element visibility
    /// </summary>
    private bool _isVisible = true;
    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }

    /// <summary>
    /// Always true; assignments are ignored.
    /// </summary>
    public bool IsInteractable
    {
        get => true;
        set { }
    }

    /// <summary>
    /// Specifies whether this item can be selected or not
    /// </summary>
    public bool IsSelectable = true;

    /// <summary>
    /// Flag to determine if the infobadge needs to be shown
    /// </summary>
    bool _showInfoBadge;
    public bool ShowInfoBadge
    {
        get => _showInfoBadge;
        set => SetProperty(ref _showInfoBadge, value);
    }

    /// <summary>
    /// Value to display on the info badge
    /// </summary>
    object _infoBadgeValue;
    public object InfoBadgeValue
    {
        // Returning UnsetValue instead of null lets a binding treat a missing badge value as
        // unset.
        get => _infoBadgeValue ?? DependencyProperty.UnsetValue;
        set
        {
            // Zero or negative counts are stored as null, so they read back as UnsetValue and show
            // no number; for example, 0 clears the badge value while 3 is kept.
            if (value is int i)
            {
                if (i <= 0)
                    value = null;
            }
            SetProperty(ref _infoBadgeValue, value);
        }
    }

    bool _upgradeAvailableItemFlag;
    public bool UpgradeAvailableItemFlag
    {
        get => _upgradeAvailableItemFlag;
        set => SetProperty(ref _upgradeAvailableItemFlag, value);
    }

    /// <summary>
    /// To determine if the navigation icon is a BMP file or a playground symbol
    /// </summary>
    public bool IsBitmapIcon => false;

    // Not required since IsBitmapIcon is false
    public Uri BitmapUri => null;

    /// <summary>
    /// The page where this item navigates when clicked on the bottom nav bar
    /// </summary>
    public Type DestinationPage;

    /// <summary>
    /// Title for the item
    /// </summary>    
    string _title;
    public string Title
    {
        get => _title;
        set
        {
            // Unlike the SetProperty setters, this raises a change notification even when the
            // value is unchanged.
            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// The Symbol to display in the UI for this item
    /// </summary>    
    string _icon;
    public string Icon
    {
        get => _icon;
        set
        {
            _icon = value;
            RaisePropertyChanged(nameof(Icon));
        }
    }

    /// <summary>
    /// The Bitmap image to display in the UI for this item
    /// </summary>    
    BitmapImage _image;
    public BitmapImage Image
    {
        get => _image;
        set
        {
            _image = value;
            RaisePropertyChanged(nameof(Image));
        }
    }

    /// <summary>
    /// The svg image to display in the UI for this item based on state
    /// </summary>
    public SvgImageSource SvgImage
    {
        get
        {
            // Selected items show the "on" image and unselected ones the "off" image; either may
            // be null.
            if (_isSelected) return _svgImageOn;
            else
                return _svgImageOff;
        }
    }

    /// <summary>
    /// Backing field for the ShowNumber property
    /// </summary>
    private bool _showNumber;

    /// <summary>
    /// Flag to determine if the NumberText should be shown. This is a temporary fix for getting the number of user in the current user displayname.
    /// </summary>
    public bool ShowNumber
    {
        get
        {
            return _showNumber;
        }
        set
        {
            SetProperty(ref _showNumber, value);
        }
    }

    /// <summary>
    /// Backing field for the NumberText property
    /// </summary>
    private string _numberText;

    /// <summary>
    /// Text to display in place of the icon. This is a temporary fix for getting the number of user in the current user displayname.
    /// </summary>
    public string NumberText
    {
        get
        {
            return _numberText;
        }
        set
        {
            SetProperty(ref _numberText, value);
        }
    }

    /// <summary>
    /// The svg image to display in the UI for this tab option
    /// </summary>    
    SvgImageSource _svgImageOn;
    public SvgImageSource SVGImageOn
    {
        get => _svgImageOn;
        set
        {
            if (SetProperty(ref _svgImageOn, value))
            {
                // Notifies SvgImage only when the stored image actually changed.
                RaisePropertyChanged(nameof(SvgImage));
            }
        }
    }

    /// <summary>
    /// The svg image to display in the UI for this tab option when it is not selected
    /// </summary>
    SvgImageSource _svgImageOff;

    /// <summary>
    /// Flag used to determine if this tab item can be clicked
    /// </summary>
    private bool _isEnabled = true;
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    /// <summary>
    /// The ToolTip text to show when this tab option is hovered over with the mouse
    /// </summary>
    string _toolTip;
    public string ToolTip
    {
        get => _toolTip;
        set => SetProperty(ref _toolTip, value);
    }

    /// <summary>
    /// The type of navigation page that this instance is for
    /// </summary>
    public NavigationTab PageType { get; set; }

    /// <summary>
    /// Parameterless constructor; every field keeps its default, so DestinationPage is null and
    /// GoToPage only runs Action.
    /// </summary>
    public VmTortenexSunriseBottomBarItem()
    {
    }

    /// <summary>
    /// Constructors write the backing fields directly, so no change notifications are raised during
    /// construction.
    /// </summary>
    public VmTortenexSunriseBottomBarItem(string title, string icon, Type destinationPage)
    {
        _title = title;
        _icon = icon;
        DestinationPage = destinationPage;
    }

    public VmTortenexSunriseBottomBarItem(string title, BitmapImage image, Type destinationPage)
    {
        _title = title;
        _image = image;
        DestinationPage = destinationPage;
    }

    /// <summary>
    /// The only constructor that sets the unselected SVG; no public setter exists for it.
    /// </summary>
    public VmTortenexSunriseBottomBarItem(string title, SvgImageSource svgImageOn, SvgImageSource svgImageOff, Type destinationPage)
    {
        _title = title;
        _svgImageOn = svgImageOn;
        _svgImageOff = svgImageOff;
        DestinationPage = destinationPage;
    }

    /// <summary>
    /// Triggers navigation to the Page defined in DestinationPage by leveraging the HomePageNavigationHelpers.
    /// </summary>
    public virtual void GoToPage()
    {
        // Perform the action (if any)
        Action?.Invoke();

        // Do we have a Home Page navigation check for this Page Type?
        if (DestinationPage != null)
            ServiceLocator.Current.GetInstance<IHomePageNavigationHelpers>()
                          .BottomBarHomePageNavigationCheck(DestinationPage, NavigationParameter);
    }
}
