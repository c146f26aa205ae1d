/*
 * A button whose look is driven by dependency properties: text, secondary content, one of three
 * icon sources (a design-system icon, a font glyph or a logo image) and a chevron that can rotate.
 * Each property's change callback writes straight into named elements from the control's XAML, and
 * the icon callbacks then rerun one shared visibility rule so that only one icon source shows. The
 * style enum swaps the whole Style for one taken from application resources. The flyout's open
 * state is mirrored both ways through BindableFlyoutIsOpen: setting it from outside shows or hides
 * the flyout, and the flyout's Opening and Closed events write it back under a guard flag. Flyout
 * event wiring is attached in DSButton_Loaded and removed in DSButton_Unloaded.
 */
using System;

using Windows.UI.Text;

using CommunityToolkit.WinUI.Extensions;

using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Features;

namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem;

public sealed partial class DSButton : Button
{
    /// <summary>
    /// Token returned by RegisterPropertyChangedCallback for FlyoutProperty. DSButton_Unloaded
    /// needs it to remove exactly the callback that DSButton_Loaded added.
    /// </summary>
    private long _flyoutCallbackId;
    /// <summary>
    /// The flyout that currently carries the Closed and Opening handlers. When Flyout is replaced,
    /// the handlers are detached from this one before being attached to the new one.
    /// </summary>
    private FlyoutBase? _previousFlyout;
    /// <summary>
    /// True only while InternallyUpdateFlyoutOpen writes BindableFlyoutIsOpen. It makes the change
    /// callback ignore writes that came from the flyout's own events, which would otherwise call
    /// ShowAt or Hide again on a flyout already opening or closing.
    /// </summary>
    private bool _flyoutOpenInternalPropertyChange;

    public Style TextBlockStyle
    {
        // The registered default is read from resources once, when the static fields initialize.
        // This getter falls back to the same resource whenever the stored value is not a Style,
        // for example after it is cleared to null.
        get => GetValue(TextBlockStyleProperty) as Style ?? Application.Current.Resources[nameof(DSButtonDefaultTextBlockStyle)] as Style;
        set => SetValue(TextBlockStyleProperty, value);
    }

    public Style DSIconStyle
    {
        get => GetValue(DSIconStyleProperty) as Style ?? Application.Current.Resources[nameof(DSButtonDefaultDSIconStyle)] as Style;
        set => SetValue(DSIconStyleProperty, value);
    }

    public DSButtonStyle DSButtonStyle
    {
        // The metadata default is already DSButtonStyle.Default, so the null fallback only matters
        // if GetValue yields null.
        get => (DSButtonStyle)(GetValue(DSButtonStyleProperty) ?? DSButtonStyle.Default);
        set => SetValue(DSButtonStyleProperty, value);
    }

    public DSButtonType DSButtonType
    {
        get => (DSButtonType)(GetValue(DSButtonTypeProperty) ?? DSButtonType.Text);
        set => SetValue(DSButtonTypeProperty, value);
    }

    public DSIconType DSIconType
    {
        get => (DSIconType)(GetValue(DSIconTypeProperty) ?? DSIconType.None);
        set => SetValue(DSIconTypeProperty, value);
    }

    public ImageSource? LogoIconImageSource
    {
        get => GetValue(LogoIconImageSourceProperty) as ImageSource;
        set => SetValue(LogoIconImageSourceProperty, value);
    }

    public Style LogoIconStyle
    {
        get => GetValue(LogoIconStyleProperty) as Style ?? Application.Current.Resources[nameof(DSButtonDefaultLogoIconStyle)] as Style;
        set => SetValue(LogoIconStyleProperty, value);
    }

    public string? FontIconGlyph
    {
        get => GetValue(FontIconGlyphProperty) as string;
        set => SetValue(FontIconGlyphProperty, value);
    }

    public FontIconType FontIconType
    {
        get => (FontIconType)GetValue(FontIconTypeProperty);
        set => SetValue(FontIconTypeProperty, value);
    }

    public FontFamily? FontIconFamily
    {
        get => GetValue(FontIconFamilyProperty) as FontFamily;
        set => SetValue(FontIconFamilyProperty, value);
    }

    public FontWeight FontIconWeight
    {
        // FontIconWeightProperty is registered with a null default, so until a FontWeight is
        // stored this getter reports Normal rather than the raw value.
        get => GetValue(FontIconWeightProperty) is FontWeight weight ? weight : Microsoft.UI.Text.FontWeights.Normal;
        set => SetValue(FontIconWeightProperty, value);
    }

    public double FontIconSize
    {
        // Same pattern as FontIconWeight: the metadata default is null, and the getter reports 0
        // until a double is stored.
        get => GetValue(FontIconSizeProperty) is double size ? size : 0D;
        set => SetValue(FontIconSizeProperty, value);
    }

    public DSButtonChevronType DSButtonChevronType
    {
        get => (DSButtonChevronType)(GetValue(DSButtonChevronTypeProperty) ?? DSButtonChevronType.Down);
        set => SetValue(DSButtonChevronTypeProperty, value);
    }

    public bool ShowChevron
    {
        get => (bool)(GetValue(ShowChevronProperty) ?? false);
        set => SetValue(ShowChevronProperty, value);
    }

    public string Text
    {
        get => GetValue(TextProperty) as string ?? string.Empty;
        set => SetValue(TextProperty, value);
    }

    public object? SecondaryContent
    {
        // An unset value reads as an empty string here, while the presenter itself receives
        // whatever was set, including null.
        get => GetValue(SecondaryContentProperty) ?? string.Empty;
        set => SetValue(SecondaryContentProperty, value);
    }

    public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register(nameof(TextBlockStyle), typeof(Style), typeof(DSButton), new PropertyMetadata(Application.Current.Resources[nameof(DSButtonDefaultTextBlockStyle)] as Style));
    public static readonly DependencyProperty DSIconStyleProperty = DependencyProperty.Register(nameof(DSIconStyle), typeof(Style), typeof(DSButton), new PropertyMetadata(Application.Current.Resources[nameof(DSButtonDefaultDSIconStyle)] as Style));

    /// <summary>
    /// Change callbacks run only when a value differs from the current one, so the defaults
    /// (Default style, Text layout, no icon) never run their callback. The control's first
    /// appearance comes from XAML until some other value is set.
    /// </summary>
    public static readonly DependencyProperty DSButtonStyleProperty = DependencyProperty.Register(nameof(DSButtonStyle), typeof(DSButtonStyle), typeof(DSButton), new PropertyMetadata(DSButtonStyle.Default, DSButtonStyleChanged));
    public static readonly DependencyProperty DSButtonTypeProperty = DependencyProperty.Register(nameof(DSButtonType), typeof(DSButtonType), typeof(DSButton), new PropertyMetadata(DSButtonType.Text, LayoutChanged));
    public static readonly DependencyProperty DSIconTypeProperty = DependencyProperty.Register(nameof(DSIconType), typeof(DSIconType), typeof(DSButton), new PropertyMetadata(DSIconType.None, DSIconChanged));

    public static readonly DependencyProperty LogoIconImageSourceProperty = DependencyProperty.Register(nameof(LogoIconImageSource), typeof(ImageSource), typeof(DSButton), new PropertyMetadata(default, LogoIconChanged));
    public static readonly DependencyProperty LogoIconStyleProperty = DependencyProperty.Register(nameof(LogoIconStyle), typeof(Style), typeof(DSButton), new PropertyMetadata(Application.Current.Resources[nameof(DSButtonDefaultLogoIconStyle)] as Style));
    /// <summary>
    /// The glyph is written both directly and by FontTypeChanged, which assigns FontIconGlyph
    /// through the public setter and so also passes through FontGlyphChanged.
    /// </summary>
    public static readonly DependencyProperty FontIconGlyphProperty = DependencyProperty.Register(nameof(FontIconGlyph), typeof(string), typeof(DSButton), new PropertyMetadata(null, FontGlyphChanged));
    public static readonly DependencyProperty FontIconTypeProperty = DependencyProperty.Register(nameof(FontIconType), typeof(FontIconType), typeof(DSButton), new PropertyMetadata(FontIconType.None, FontTypeChanged));
    public static readonly DependencyProperty FontIconFamilyProperty = DependencyProperty.Register(nameof(FontIconFamily), typeof(FontFamily), typeof(DSButton), new PropertyMetadata(null, FontFamilyChanged));
    public static readonly DependencyProperty FontIconWeightProperty = DependencyProperty.Register(nameof(FontIconWeight), typeof(FontWeight), typeof(DSButton), new PropertyMetadata(null, FontWeightChanged));
    public static readonly DependencyProperty FontIconSizeProperty = DependencyProperty.Register(nameof(FontIconSize), typeof(double), typeof(DSButton), new PropertyMetadata(null, FontSizeChanged));
    public static readonly DependencyProperty DSButtonChevronTypeProperty = DependencyProperty.Register(nameof(DSButtonChevronType), typeof(DSButtonChevronType), typeof(DSButton), new PropertyMetadata(DSButtonChevronType.Down, ChevronTypeChanged));
    public static readonly DependencyProperty ShowChevronProperty = DependencyProperty.Register(nameof(ShowChevron), typeof(bool), typeof(DSButton), new PropertyMetadata(false, ShowChevronChanged));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(DSButton), new PropertyMetadata(string.Empty, TextChanged));
    public static readonly DependencyProperty SecondaryContentProperty = DependencyProperty.Register(nameof(SecondaryContent), typeof(object), typeof(DSButton), new PropertyMetadata(default, SecondaryContentChanged));

    public bool BindableFlyoutIsOpen
    {
        get => (bool)(GetValue(BindableFlyoutIsOpenProperty) ?? false);
        set => SetValue(BindableFlyoutIsOpenProperty, value);
    }

    /// <summary>
    /// Meant for two-way binding: outside writes open or close the flyout, and the flyout's own
    /// Opening and Closed events write the value back.
    /// </summary>
    public static readonly DependencyProperty BindableFlyoutIsOpenProperty = DependencyProperty.Register(nameof(BindableFlyoutIsOpen), typeof(bool), typeof(DSButton), new PropertyMetadata(false, OnBindableFlyoutIsOpenChangedCallback));

    /// <summary>
    /// A true value calls ShowAt anchored to this button, and any other value calls Hide. With no
    /// Flyout set nothing happens, but the property still keeps the new value.
    /// </summary>
    private static void OnBindableFlyoutIsOpenChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DSButton button || button._flyoutOpenInternalPropertyChange)
            return;

        var openValue = e.NewValue;
        if (openValue is bool openValueBool && openValueBool)
        {
            button.Flyout?.ShowAt(button);
            return;
        }

        button.Flyout?.Hide();
    }

    /// <summary>
    /// Called by the framework whenever Button.Flyout changes. Passing the remembered flyout and
    /// the current one moves both handlers over, and the remembered flyout is then updated for the
    /// next change.
    /// </summary>
    private void OnFlyoutChangedCallback(DependencyObject sender, DependencyProperty dp)
    {
        HandleFlyoutChange(_previousFlyout, Flyout);
        _previousFlyout = Flyout;
    }

    /// <summary>
    /// When oldFlyout and newFlyout are the same object, as in DSButton_Loaded, each handler is
    /// removed and then added again. This leaves exactly one subscription each even if Loaded runs
    /// several times.
    /// </summary>
    private void HandleFlyoutChange(FlyoutBase? oldFlyout, FlyoutBase? newFlyout)
    {
        //Detach from the old flyout, if it exists, and attach to the new one.
        if (oldFlyout != null)
        {
            oldFlyout.Closed -= ButtonFlyout_OnClosed;
            oldFlyout.Opening -= ButtonFlyout_OnOpening;
        }

        if (newFlyout != null)
        {
            newFlyout.Closed += ButtonFlyout_OnClosed;
            newFlyout.Opening += ButtonFlyout_OnOpening;
        }
    }

    /// <summary>
    /// Arranges IconGrid, ContentGrid and ChevronIcon in a grid with columns 0 to 2 and rows 0 to
    /// 2. Column 1, row 1 is presumably where the text sits, since the icon and chevron are placed
    /// around it.
    /// </summary>
    private static void LayoutChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        // Values of the enum type pass, and a boxed int passes only if Enum.IsDefined finds a
        // member with that value. Anything else returns early and leaves the current arrangement
        // untouched.
        if (args.NewValue is not Common.Features.DSButtonType && !(args.NewValue is int && Enum.IsDefined(typeof(DSButtonType), args.NewValue)))
            return;

        var layoutType = (DSButtonType)args.NewValue;
        if (layoutType == DSButtonType.Text)
        {
            // The Text branch only toggles visibility and places the chevron. IconGrid keeps
            // whatever row, column and margin the previous layout gave it.
            button.ContentGrid.Visibility = Visibility.Visible;
            button.IconGrid.Visibility = Visibility.Collapsed;

            button.ChevronIcon.Margin = _leftMarginChevron;
            Grid.SetColumn(button.ChevronIcon, 2);
        }

        else if (layoutType == DSButtonType.Icon)
        {
            button.IconGrid.Visibility = Visibility.Visible;
            button.ContentGrid.Visibility = Visibility.Collapsed;

            // Only the margin and row are reset in the Icon branch. IconGrid's column stays where
            // the last layout put it.
            button.IconGrid.Margin = _zeroMargin;

            button.ChevronIcon.Margin = _leftMarginChevron;
            Grid.SetColumn(button.ChevronIcon, 2);
            Grid.SetRow(button.IconGrid, 1);
        }

        else if (layoutType is DSButtonType.IconText or DSButtonType.TextIcon)
        {
            button.IconGrid.Visibility = Visibility.Visible;
            button.ContentGrid.Visibility = Visibility.Visible;

            // IconText puts the icon in column 0 with 8 units on its right and the chevron in
            // column 2 with 4 units on its left. TextIcon mirrors this: icon in column 2 with an 8
            // left margin, chevron in column 0 with a 4 right margin.
            Grid.SetColumn(button.IconGrid, layoutType == DSButtonType.IconText ? 0 : 2);
            Grid.SetColumn(button.ChevronIcon, layoutType == DSButtonType.IconText ? 2 : 0);
            Grid.SetRow(button.IconGrid, 1);

            button.IconGrid.Margin = layoutType == DSButtonType.IconText ? _rightMargin : _leftMargin;
            button.ChevronIcon.Margin = layoutType == DSButtonType.IconText ? _leftMarginChevron : _rightMarginChevron;

        }

        else if (layoutType is DSButtonType.AboveTextGlyph or DSButtonType.BelowTextGlyph)
        {
            button.IconGrid.Visibility = Visibility.Visible;
            button.ContentGrid.Visibility = Visibility.Visible;

            button.ChevronIcon.Margin = _leftMarginChevron;
            Grid.SetColumn(button.ChevronIcon, 2);

            Grid.SetColumn(button.IconGrid, 1);
            // BelowTextGlyph puts IconGrid in row 0 with 8 units of bottom margin, and
            // AboveTextGlyph puts it in row 2 with 8 units of top margin. Both keep it centred in
            // column 1.
            Grid.SetRow(button.IconGrid, layoutType == DSButtonType.BelowTextGlyph ? 0 : 2);

            button.IconGrid.Margin = layoutType == DSButtonType.BelowTextGlyph ? _belowMargin : _aboveMargin;
        }
    }

    private static void TextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        // A null new value passes straight through as null text. Nothing here converts it to an
        // empty string.
        button.MainTextBlock.Text = args.NewValue as string;
    }

    private static void SecondaryContentChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        button.SecondaryContentPresenter.Content = args.NewValue;
    }

    private static void DSIconChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not Common.Features.DSIconType && !(args.NewValue is int && Enum.IsDefined(typeof(DSIconType), args.NewValue)))
            return;

        // The new type is pushed into MainDSIcon first, because DetermineButtonVisibilities then
        // reads DSIconType to decide whether the font and logo icons must hide.
        var value = (DSIconType)args.NewValue;
        button.MainDSIcon.DSIconType = value;
        DetermineButtonVisibilities(button);
    }

    private static void FontFamilyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        // Null or any non-FontFamily value is ignored, so clearing FontIconFamily leaves the last
        // family on MainFontIcon.
        if (args.NewValue is not FontFamily value)
            return;

        button.MainFontIcon.FontFamily = value;
    }

    private static void FontWeightChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not FontWeight value)
            return;

        button.MainFontIcon.FontWeight = value;
    }

    private static void FontSizeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not double value)
            return;

        button.MainFontIcon.FontSize = value;
    }

    private static void FontGlyphChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        // A null glyph returns early, so MainFontIcon keeps its old glyph. An empty string passes
        // through and, through the visibility rule, hides the font icon.
        if (args.NewValue is not string value)
            return;

        button.MainFontIcon.Glyph = value;
        DetermineButtonVisibilities(button);
    }

    private static void FontTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not Common.Features.FontIconType && !(args.NewValue is int && Enum.IsDefined(typeof(FontIconType), args.NewValue)))
            return;

        var typeValue = (FontIconType)args.NewValue;
        // Switching to None from another type first writes an empty glyph. If LookupGlyph then
        // yields null for None, FontGlyphChanged ignores it and the empty string remains, which
        // clears the old glyph. Both writes go through the FontIconGlyph setter and so through
        // FontGlyphChanged.
        if (typeValue == FontIconType.None && (FontIconType)args.OldValue != FontIconType.None)
            button.FontIconGlyph = string.Empty;

        button.FontIconGlyph = FontIconGlyphLookup.LookupGlyph(typeValue);
    }

    private static void LogoIconChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        // Setting LogoIconImageSource to null returns here, so LogoIcon keeps its previous Source
        // and visibility.
        if (args.NewValue is not ImageSource value)
            return;

        button.LogoIcon.Source = value;

        DetermineButtonVisibilities(button);
    }

    /// <summary>
    /// Priority among icon sources: any DSIconType other than None hides both the font icon and the
    /// logo. Otherwise a glyph that IsSomething accepts shows the font icon and hides the logo. The
    /// logo shows only when it has a Source, DSIconType is None and the glyph counts as nothing.
    /// MainDSIcon's own visibility is not set here.
    /// </summary>
    private static void DetermineButtonVisibilities(DSButton dsButton)
    {
        dsButton.LogoIcon.Visibility = dsButton.LogoIcon.Source != null && dsButton.DSIconType == DSIconType.None && StringExtensions.IsNothing(dsButton.MainFontIcon.Glyph, true) ? Visibility.Visible : Visibility.Collapsed;
        dsButton.MainFontIcon.Visibility = StringExtensions.IsSomething(dsButton.MainFontIcon.Glyph, true) && dsButton.DSIconType == DSIconType.None ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void DSButtonStyleChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not Common.Features.DSButtonStyle && !(args.NewValue is int && Enum.IsDefined(typeof(DSButtonStyle), args.NewValue)))
            return;

        var layoutType = (DSButtonStyle)args.NewValue;
        // Link leaves Style as it is, so the button keeps whatever style it had before Link was
        // chosen.
        if (layoutType == DSButtonStyle.Link)
            return;

        // Each member maps to a style resource named after the style's key. Any unlisted value
        // falls back to DefaultDSButtonStyle. If a resource is missing or is not a Style, the
        // as-cast makes Style null.
        button.Style = layoutType switch
        {
            DSButtonStyle.Default => Application.Current.Resources[nameof(DefaultDSButtonStyle)] as Style,
            DSButtonStyle.Accent => Application.Current.Resources[nameof(AccentDSButtonStyle)] as Style,
            DSButtonStyle.Borderless => Application.Current.Resources[nameof(BorderlessDSButtonStyle)] as Style,
            DSButtonStyle.Flyout => Application.Current.Resources[nameof(FlyoutDSButtonStyle)] as Style,
            DSButtonStyle.PageField => Application.Current.Resources[nameof(PageFieldDSButtonStyle)] as Style,
            DSButtonStyle.Tertiary => Application.Current.Resources[nameof(TertiaryDSButtonStyle)] as Style,
            DSButtonStyle.TertiaryHighEmphasis => Application.Current.Resources[nameof(TertiaryHighEmphasisDSButtonStyle)] as Style,
            DSButtonStyle.TertiaryDestructive => Application.Current.Resources[nameof(TertiaryDestructiveDSButtonStyle)] as Style,
            DSButtonStyle.Tonal => Application.Current.Resources[nameof(TonalDSButtonStyle)] as Style,
            DSButtonStyle.Destructive => Application.Current.Resources[nameof(DestructiveDSButtonStyle)] as Style,
            DSButtonStyle.Caution => Application.Current.Resources[nameof(CautionDSButtonStyle)] as Style,
            DSButtonStyle.Attention => Application.Current.Resources[nameof(AttentionDSButtonStyle)] as Style,
            _ => Application.Current.Resources[nameof(DefaultDSButtonStyle)] as Style
        };
    }

    private static void ShowChevronChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not bool value)
            return;

        // Only ChevronIcon's visibility changes here. Its column and margin are left to
        // LayoutChanged.
        button.ChevronIcon.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void ChevronTypeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSButton button)
            return;

        if (args.NewValue is not Common.Features.DSButtonChevronType && !(args.NewValue is int && Enum.IsDefined(typeof(DSButtonChevronType), args.NewValue)))
            return;

        var typeValue = (DSButtonChevronType)args.NewValue;
        // The XAML chevron points down at angle 0 and rotates about its centre. Clockwise quarter
        // turns give Left at 90, Up at 180 and Right at 270. Unknown values fall back to Down.
        button.ChevronRotateTransform.Angle = typeValue switch
        {
            DSButtonChevronType.Down => 0,
            DSButtonChevronType.Right => 270,
            DSButtonChevronType.Up => 180,
            DSButtonChevronType.Left => 90,
            _ => 0
        };
    }

    public DSButton()
    {
        InitializeComponent();
    }

    private void DSButton_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // A flyout assigned before loading is never reported to the property callback, which is
        // not yet registered. Seeding _previousFlyout and calling HandleFlyoutChange with the
        // current flyout covers that case.
        _previousFlyout = Flyout;
        _flyoutCallbackId = RegisterPropertyChangedCallback(FlyoutProperty, OnFlyoutChangedCallback);
        HandleFlyoutChange(Flyout, Flyout);
    }

    private void DSButton_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
    {
        // Flyout changes made while unloaded are not tracked. The next Loaded reads Flyout afresh
        // and registers a new callback token.
        UnregisterPropertyChangedCallback(FlyoutProperty, _flyoutCallbackId);

        if (_previousFlyout != null)
        {
            _previousFlyout.Closed -= ButtonFlyout_OnClosed;
            _previousFlyout.Opening -= ButtonFlyout_OnOpening;
        }
        _previousFlyout = null;
    }

    private void ButtonFlyout_OnClosed(object sender, object e)
    {
        InternallyUpdateFlyoutOpen(false);
        // BindableFlyoutIsOpen is set to false before leaving Pressed, so the pointer and focus
        // overrides stop forcing the Pressed state from then on.
        VisualStateManager.GoToState(this, "Normal", true);
    }

    private void ButtonFlyout_OnOpening(object sender, object e)
    {
        // Pressed is entered before BindableFlyoutIsOpen turns true. From then on, the overrides
        // below keep the button looking pressed until the flyout closes.
        VisualStateManager.GoToState(this, "Pressed", true);
        InternallyUpdateFlyoutOpen(true);
    }

    private void InternallyUpdateFlyoutOpen(bool newValue)
    {
        _flyoutOpenInternalPropertyChange = true;
        // This assignment runs OnBindableFlyoutIsOpenChangedCallback synchronously, which returns
        // early because the flag is set. The flag is reset afterwards.
        BindableFlyoutIsOpen = newValue;
        _flyoutOpenInternalPropertyChange = false;
    }

    protected override void OnPointerEntered(PointerRoutedEventArgs e)
    {
        // The base handler may move the button to another visual state. Re-entering Pressed
        // afterwards keeps the pressed look for as long as the flyout is open. The three overrides
        // below follow the same pattern.
        base.OnPointerEntered(e);
        if (BindableFlyoutIsOpen)
            VisualStateManager.GoToState(this, "Pressed", true);
    }

    protected override void OnPointerExited(PointerRoutedEventArgs e)
    {
        base.OnPointerExited(e);
        if (BindableFlyoutIsOpen)
            VisualStateManager.GoToState(this, "Pressed", true);
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        if (BindableFlyoutIsOpen)
            VisualStateManager.GoToState(this, "Pressed", true);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        if (BindableFlyoutIsOpen)
            VisualStateManager.GoToState(this, "Pressed", true);
    }
    
    /// <summary>
    /// Thickness values run left, top, right, bottom. Icons sit 8 units from the text, and the
    /// chevron sits 4 units from its neighbour.
    /// </summary>
    private static readonly Thickness _zeroMargin = new(0);
    private static readonly Thickness _leftMargin = new(8, 0, 0, 0);
    private static readonly Thickness _rightMargin = new(0, 0, 8, 0);
    private static readonly Thickness _belowMargin = new(0, 0, 0, 8);
    private static readonly Thickness _aboveMargin = new(0, 8, 0, 0);

    private static readonly Thickness _leftMarginChevron = new(4, 0, 0, 0);
    private static readonly Thickness _rightMarginChevron = new(0, 0, 4, 0);
}
