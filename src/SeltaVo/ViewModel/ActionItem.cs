/*
 * Holds the settings for one UI action: its label or key, how its command is found, an icon,
 * button and toggle styling, and optional binding paths that drive visibility, split display, a
 * number badge and an extra image. An item may carry nested child items given at construction,
 * which also turns on the drill-in indicator. Some properties go through SetProperty from the
 * observable base class and others are plain auto-properties. Flags such as HasImage, ShowNumber
 * and ShowExtraImage are worked out on each read from their source values.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel;

public class ActionItem : TortenexObservableObject
{
    #region Constructor

    /// <summary>
    /// Starts at 16, so an item that never sets FontIconSize keeps that size.
    /// </summary>
    private double _fontIconSize = 16;

    public ActionItem(System.Collections.Generic.List<ActionItem> children = null)
    {
        // A null or empty list adds no children and leaves ShowDrillInIcon false.
        if (null != children && children.Count > 0)
        {
            Children.AddRange(children);
            // ShowDrillInIcon is set only here, so children added to Children later leave it
            // unchanged.
            ShowDrillInIcon = true;
        }
    }

    #endregion Constructor

    #region PublicEvents

    /// <summary>
    /// Get-only, so the list instance never changes, though its contents can be modified.
    /// </summary>
    public List<ActionItem> Children { get; } = new();

    #endregion PublicEvents

    #region PublicProperties

    public string Key { get; set; }

    public virtual string AutoName
    {
        get
        {
            // Key wins when it is non-empty. Otherwise every "Command" substring is removed from
            // CommandPath, so "SaveCommand" gives "Save". With neither set, the result is an empty
            // string.
            return string.IsNullOrEmpty(Key) ? (!string.IsNullOrEmpty(CommandPath) ? CommandPath.Replace("Command", string.Empty): string.Empty) : Key;
        }
    }

    public ICommand OverrideCommand { get; set; }

    public string CommandPath { get; set; }

    public object CommandParameter { get; set; }

    public Binding CommandParameterBinding { get; set; }

    public FlyoutPlacementMode? FlyoutPlacementModeOverride { get; set; }
        
    public object ActionTag { get; set; }

    /// <summary>
    /// A type test, so it is true only for instances of CallChannelActionItem or classes derived
    /// from it.
    /// </summary>
    public bool IsCallChannel => this is CallChannelActionItem;

    public bool ShowDrillInIcon { get; set; }

    /// <summary>
    /// Stored as a plain delegate field, so assigning it replaces any earlier handler, while +=
    /// combines handlers.
    /// </summary>
    public RoutedEventHandler ActionItemClick;

    private Uri _actionIconSource = null;
    private string _displayName;
    private bool _isSplitItem;
    private string _splitVisibilityBinding;
    private IValueConverter _splitVisibilityConverter;
    private string _extraNumberBindingPath;
    private string _showExtraImgBindingPath;
    private bool _showLaserPointer;

    public Uri ActionIconSource
    {
        get => _actionIconSource;
        set => SetProperty(ref _actionIconSource, value);
    }

    /// <summary>
    /// Read straight from the backing field, so it is true once ActionIconSource has been given a
    /// non-null Uri.
    /// </summary>
    public bool HasImage => _actionIconSource != null;

    public bool IsRedColor { get; set; } = false;
    public bool IsCautionColor { get; set; } = false;

    public string DisplayName
    {
        get => _displayName; 
            set => SetProperty(ref _displayName , value);
    }

    public bool IsSplitItem
    {
        get => _isSplitItem;
        set => SetProperty(ref _isSplitItem, value);
    }

    public string SplitVisibilityBinding
    {
        get => _splitVisibilityBinding;
        set => SetProperty(ref _splitVisibilityBinding, value);
    }

    public IValueConverter SplitVisibilityConverter
    {
        get => _splitVisibilityConverter;
        set => SetProperty(ref _splitVisibilityConverter, value);
    }

    public string ExtraNumberBindingPath
    {
        get => _extraNumberBindingPath;
        set => SetProperty(ref _extraNumberBindingPath, value);
    }

    /// <summary>
    /// True whenever a badge binding path is set; the number itself comes from that path.
    /// </summary>
    public bool ShowNumber => !string.IsNullOrEmpty(ExtraNumberBindingPath);

    public string ShowExtraImgBindingPath
    {
        get => _showExtraImgBindingPath;
        set => SetProperty(ref _showExtraImgBindingPath, value);
    }

    /// <summary>
    /// Same pattern as ShowNumber: any non-empty path turns on the extra image.
    /// </summary>
    public bool ShowExtraImage => !string.IsNullOrEmpty(ShowExtraImgBindingPath);

    public bool ShowLaserPointer
    {
        get => _showLaserPointer;
        set => SetProperty(ref _showLaserPointer, value);
    }

        #region Visibility

        /// <summary>
        /// Plain auto-properties like these never call SetProperty when they change, unlike the
        /// properties backed by fields above.
        /// </summary>
        public string VisibilityPath { get; set; }

        public IValueConverter VisibilityConverter { get; set; }

        #endregion Visibility

    #endregion PublicProperties

    #region Icon and button appearance

    public DSIconType DSIconType { get; set; }

    public string FontIconGlyph { get; set; }

    public double FontIconSize
    {
        get => _fontIconSize;
        set => SetProperty(ref _fontIconSize, value);
    }

    public DSButtonStyle DSButtonStyle { get; set; }

    public DSButtonType DSButtonType { get; set; }

    /// <summary>
    /// True only for the Borderless style; every other DSButtonStyle value gives false.
    /// </summary>
    public bool BorderlessButtonStyle => DSButtonStyle == DSButtonStyle.Borderless;

    public bool IsToggleButton { get; set; }

    public DSToggleButtonType DSToggleButtonType { get; set; }

    public DSToggleButtonStyle DSToggleButtonStyle { get; set; }

    public Binding ToggleButtonIsCheckedBinding { get; set; }

        public Thickness? ButtonPaddingOverride { get; set; }

        #endregion Icon and button appearance
    }
