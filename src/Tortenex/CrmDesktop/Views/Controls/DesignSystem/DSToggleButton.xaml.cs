/*
 * Drives the inner icon grid, DS icon, font icon and text block of a toggle button from dependency
 * properties. Each property has a change callback that copies the new value into the matching
 * inner element. The icon and glyph callbacks, and two of the layout branches, then call
 * DetermineButtonVisibilities to decide which icon element shows. The style callback swaps the
 * whole control Style for an application resource unless the style is Custom. Because the DS icon
 * wins over the font glyph, setting both shows only the DS icon.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using Tortenex.CrmDesktop.Common.Features;


namespace Tortenex.CrmDesktop.Views.Controls.DesignSystem;
public sealed partial class DSToggleButton
{
    #region Constructor

    public DSToggleButton()
    {
        InitializeComponent();
    }


    #endregion

    #region Dependency properties

    /// <summary>
    /// Shared margins applied to IconGrid by LayoutChanged: none when the icon comes first, 8 on
    /// the right for the TextAndIcon layout.
    /// </summary>
    private static readonly Thickness _zeroMargin = new(0);
    private static readonly Thickness _rightMargin = new(0, 0, 8, 0);

    /// <inheritdoc cref="DSToggleButtonType"/>
    public static readonly DependencyProperty DSToggleButtonTypeProperty =
        DependencyProperty.Register(nameof(DSToggleButtonType), typeof(DSToggleButtonType), typeof(DSToggleButton),
            new PropertyMetadata(DSToggleButtonType.Icon, LayoutChanged));

    /// <summary>
    /// Type of button <see cref="DSToggleButtonType"/>.
    /// </summary>
    public DSToggleButtonType DSToggleButtonType
    {
        // The cast to a nullable enum lets the getter fall back to Icon if GetValue returns null
        // instead of throwing.
        get => (DSToggleButtonType?)GetValue(DSToggleButtonTypeProperty) ?? DSToggleButtonType.Icon;
        set => SetValue(DSToggleButtonTypeProperty, value);
    }

    /// <inheritdoc cref="DSToggleButtonStyle"/>
    public static readonly DependencyProperty DSToggleButtonStyleProperty =
        DependencyProperty.Register(nameof(DSToggleButtonStyle), typeof(DSToggleButtonStyle), typeof(DSToggleButton),
            new PropertyMetadata(DSToggleButtonStyle.Default, DSToggleButtonStyleChanged));

    /// <summary>
    /// Style of button <see cref="DSToggleButtonStyle"/>.
    /// </summary>
    public DSToggleButtonStyle DSToggleButtonStyle
    {
        get => (DSToggleButtonStyle?)GetValue(DSToggleButtonStyleProperty) ?? DSToggleButtonStyle.Default;
        set => SetValue(DSToggleButtonStyleProperty, value);
    }

    /// <inheritdoc cref="DSIconType"/>
    public static readonly DependencyProperty DSIconTypeProperty =
        DependencyProperty.Register(nameof(DSIconType), typeof(DSIconType), typeof(DSToggleButton),
            new PropertyMetadata(DSIconType.None, IconChanged));

    public DSIconType DSIconType
    {
        get => (DSIconType?)GetValue(DSIconTypeProperty) ?? DSIconType.None;
        set => SetValue(DSIconTypeProperty, value);
    }

    /// <inheritdoc cref="FontIconGlyph"/>
    public static readonly DependencyProperty FontIconGlyphProperty =
        DependencyProperty.Register(nameof(FontIconGlyph), typeof(string), typeof(DSToggleButton),
            new PropertyMetadata(null, FontGlyphChanged));

    /// <summary>
    /// The font icon displayed.
    /// </summary>
    public string? FontIconGlyph
    {
        get => GetValue(FontIconGlyphProperty) as string;
        set => SetValue(FontIconGlyphProperty, value);
    }

    /// <inheritdoc cref="FontIconSize"/>
    public static readonly DependencyProperty FontIconSizeProperty =
        DependencyProperty.Register(nameof(FontIconSize), typeof(double), typeof(DSToggleButton),
            new PropertyMetadata(null, FontSizeChanged));

    /// <summary>
    /// Font size of the font icon.
    /// </summary>
    public double FontIconSize
    {
        // Any stored value that is not a double reads back as 0 rather than failing the cast.
        get => GetValue(FontIconSizeProperty) is double fontIconSize ? fontIconSize : 0;
        set => SetValue(FontIconSizeProperty, value);
    }

    /// <inheritdoc cref="Text"/>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register(nameof(Text), typeof(string), typeof(DSToggleButton),
            new PropertyMetadata(string.Empty, TextChanged));

    /// <summary>
    /// Text of the button.
    /// </summary>
    public string Text
    {
        get => (string?)GetValue(TextProperty) ?? string.Empty;
        set => SetValue(TextProperty, value);
    }



    #endregion

    #region Event handlers

    private static void LayoutChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        // Only acts when the new value is a DSToggleButtonType; other values leave the current
        // layout untouched.
        if (depObj is DSToggleButton dsToggleButton &&
            args.NewValue is DSToggleButtonType layout)
        {
            // Each branch shows the text and icon its layout needs again, as the previous layout
            // may have hidden them; the text-only layout keeps the icon grid's margin.
            if (layout is DSToggleButtonType.Icon)
            {
                dsToggleButton.IconGrid.Visibility = Visibility.Visible;
                dsToggleButton.MainDSIcon.Visibility = Visibility.Collapsed;
                dsToggleButton.MainTextBlock.Visibility = Visibility.Visible;
            }
            else if (layout is DSToggleButtonType.IconAndText)
            {
                dsToggleButton.IconGrid.Visibility = Visibility.Visible;
                dsToggleButton.IconGrid.Margin = _zeroMargin;
                dsToggleButton.MainTextBlock.Visibility = Visibility.Collapsed;
                // Re-run so the icon elements match the current icon type and glyph after the
                // layout change, instead of keeping whatever visibility the previous layout set.
                DetermineButtonVisibilities(dsToggleButton);
            }
            else if (layout is DSToggleButtonType.TextAndIcon)
            {
                dsToggleButton.IconGrid.Visibility = Visibility.Visible;
                dsToggleButton.IconGrid.Margin = _rightMargin;
                dsToggleButton.MainTextBlock.Visibility = Visibility.Visible;
                DetermineButtonVisibilities(dsToggleButton);
            }
        }
    }

    private static void DSToggleButtonStyleChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is not DSToggleButton dsToggleButton)
            return;

        // Accepts either a boxed DSToggleButtonStyle or an int that maps to a defined member, for
        // example 1 passes only if some member has value 1; anything else is ignored.
        if (args.NewValue is not Common.Features.DSToggleButtonStyle &&
            (args.NewValue is not int newValue ||
             !Enum.IsDefined(typeof(DSToggleButtonStyle), newValue)))
            return;

        var newDSToggleButtonStyle = (DSToggleButtonStyle) args.NewValue;

        // Custom leaves the current Style in place, so a style set from outside is not
        // overwritten.
        if (newDSToggleButtonStyle is DSToggleButtonStyle.Custom)
            return;

        // Any style other than Accent, Default included, maps to DefaultToggleButtonStyle; the
        // lookup yields null if the resource is not a Style.
        dsToggleButton.Style = newDSToggleButtonStyle switch
        {
            DSToggleButtonStyle.Accent => Application.Current.Resources["ForegroundAccentToggleButtonStyle"] as Style,
            _ => Application.Current.Resources["DefaultToggleButtonStyle"] as Style,
        };
    }

    private static void TextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        // A non-string new value is written as null text because of the as cast.
        if (depObj is DSToggleButton dsToggleButton)
            dsToggleButton.MainTextBlock.Text = args.NewValue as string;
    }

    private static void IconChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        if (depObj is DSToggleButton dsToggleButton &&
            args.NewValue is DSIconType iconType)
        {
            // Copying the type into MainDSIcon first matters, because DetermineButtonVisibilities
            // reads MainDSIcon.DSIconType to decide whether the DS icon is visible.
            dsToggleButton.MainDSIcon.DSIconType = iconType;
            DetermineButtonVisibilities(dsToggleButton);
        }
    }

    private static void FontGlyphChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        // A null glyph returns early, so the previous glyph and its visibility stay as they were.
        if (depObj is not DSToggleButton dsToggleButton || args.NewValue is not string newGlyph)
            return;

        dsToggleButton.MainFontIcon.Glyph = newGlyph;
        DetermineButtonVisibilities(dsToggleButton);
    }

    private static void DetermineButtonVisibilities(DSToggleButton dsToggleButton)
    {
        // The DS icon shows whenever its type is not None, e.g. Search visible and None collapsed.
        dsToggleButton.MainDSIcon.Visibility = dsToggleButton.MainDSIcon.DSIconType is not DSIconType.None 
            ? Visibility.Visible : Visibility.Collapsed;

        // The font icon shows only when the glyph passes IsSomething(true) and no DS icon type is
        // set. For example, a glyph together with a DS icon type shows only the DS icon, while a
        // glyph alone shows the font icon.
        dsToggleButton.MainFontIcon.Visibility = dsToggleButton.MainFontIcon.Glyph.IsSomething(true) 
                                                 && dsToggleButton.DSIconType is DSIconType.None 
            ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void FontSizeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
        // A new value that is not a double leaves the current font size unchanged.
        if (depObj is not DSToggleButton dsToggleButton || args.NewValue is not double fontSize)
            return;

        dsToggleButton.MainFontIcon.FontSize = fontSize;
    }

    #endregion
}
