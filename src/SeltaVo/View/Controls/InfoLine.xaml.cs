/*
 * Displays a single message line whose icon glyph and icon and text colors follow a severity
 * level. Two dependency properties drive it: Severity, whose change callback maps the level to a
 * glyph from FontIconGlyphLookup and a theme brush from ResourceLookup, and InfoText, whose
 * callback copies the string into the text block. Both callbacks run only when a value changes, so
 * a control left at its defaults (None severity, empty text) keeps whatever the XAML markup sets.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls
{
    public sealed partial class InfoLine : UserControl
    {
        /// <summary>
        /// The default is None, and the callback does not fire for a default, so the None visuals
        /// are applied only when the level switches back to None from another one.
        /// </summary>
        public static readonly DependencyProperty SeverityProperty =
            DependencyProperty.Register(nameof(Severity),
                                        typeof(UserMessageSeverity),
                                        typeof(InfoLine),
                                        new PropertyMetadata(UserMessageSeverity.None,
                                                             SeverityChanged));

        private static void SeverityChanged(DependencyObject d,
                                            DependencyPropertyChangedEventArgs e)
        {
            if (!(d is InfoLine infoLine))
            {
                return;
            }

            // Ignores values that are neither the enum nor an int naming one of its defined
            // members, so an unknown number leaves the current icon and colors unchanged instead
            // of reaching the cast below.
            if (!(e.NewValue is UserMessageSeverity) &&
                !(e.NewValue is int intValue && Enum.IsDefined(typeof(UserMessageSeverity), intValue)))
            {
                return;
            }

            // The icon and the text always get the same brush, so both change color together.
            switch ((UserMessageSeverity)e.NewValue)
            {
                case UserMessageSeverity.Error:
                    infoLine.InfoFontIcon.Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.ErrorWarning);
                    infoLine.InfoFontIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertErrorBrushKey);
                    infoLine.InfoTextBlock.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertErrorBrushKey);
                    break;

                case UserMessageSeverity.Warning:
                    infoLine.InfoFontIcon.Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.Info);
                    infoLine.InfoFontIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertWarningBrushKey);
                    infoLine.InfoTextBlock.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertWarningBrushKey);
                    break;

                case UserMessageSeverity.Caution:
                    infoLine.InfoFontIcon.Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.Caution);
                    infoLine.InfoFontIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertCautionBrushKey);
                    infoLine.InfoTextBlock.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertCautionBrushKey);
                    break;

                // None and any enum member not listed above share the information glyph and the
                // None brush.
                case UserMessageSeverity.None:
                default:
                    infoLine.InfoFontIcon.Glyph = FontIconGlyphLookup.LookupGlyph(FontIconType.Information);
                    infoLine.InfoFontIcon.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertNoneBrushKey);
                    infoLine.InfoTextBlock.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.UWPAlertNoneBrushKey);
                    break;
            }
        }

        public UserMessageSeverity Severity
        {
            get => (UserMessageSeverity)this.GetValue(SeverityProperty);

            set => this.SetValue(SeverityProperty, value);
        }

        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register(nameof(InfoText),
                                        typeof(string),
                                        typeof(InfoLine),
                                        new PropertyMetadata(string.Empty,
                                                             InfoTextChanged));

        public string InfoText
        {
            // A stored null reads back as an empty string, so callers never receive null.
            get => (this.GetValue(InfoTextProperty) as string) ?? string.Empty;

            set => this.SetValue(InfoTextProperty, value);
        }

        private static void InfoTextChanged(DependencyObject depObj,
                                            DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not InfoLine infoLine)
            {
                return;
            }

            // A null or non-string value clears the text block rather than leaving the previous
            // text.
            infoLine.InfoTextBlock.Text = (args.NewValue as string) ?? string.Empty;
        }

        public InfoLine()
        {
            this.InitializeComponent();
        }
    }
}
