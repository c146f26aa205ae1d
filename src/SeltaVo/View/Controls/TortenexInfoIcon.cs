using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// A small icon beside a field or its label that tells more on hover: an SVG image (IconUri,
    /// e.g. the DCR pending glyph) or a font glyph (Glyph, e.g. the help glyph), with InfoText and,
    /// on a line of its own, Info2Text as its tool tip. The icon is rebuilt whenever one of these is
    /// set, so the object initialiser order does not matter.
    /// </summary>
    public class TortenexInfoIcon : UserControl
    {
        private const double IconSize = 16;

        private string _iconUri;
        private string _glyph;
        private string _infoText;
        private string _info2Text;
        private string _automationId;

        public TortenexInfoIcon()
        {
            VerticalAlignment = VerticalAlignment.Center;
            IsTabStop = false;
        }

        /// <summary>An ms-appx URI of an SVG icon; used in place of Glyph when set.</summary>
        public string IconUri
        {
            get => _iconUri;
            set { _iconUri = value; Rebuild(); }
        }

        /// <summary>A Segoe glyph shown when no IconUri is set.</summary>
        public string Glyph
        {
            get => _glyph;
            set { _glyph = value; Rebuild(); }
        }

        public string InfoText
        {
            get => _infoText;
            set { _infoText = value; Rebuild(); }
        }

        /// <summary>A second text (e.g. the dependent-field text under the help text).</summary>
        public string Info2Text
        {
            get => _info2Text;
            set { _info2Text = value; Rebuild(); }
        }

        /// <summary>The automation id of the icon (and the name tests find it by).</summary>
        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                AutomationProperties.SetAutomationId(this, value ?? string.Empty);
            }
        }

        /// <summary>The tool tip text: InfoText and Info2Text, each on its own line; null when both are empty.</summary>
        internal static string ComposeInfo(string infoText, string info2Text)
        {
            bool hasInfo = !string.IsNullOrWhiteSpace(infoText);
            bool hasInfo2 = !string.IsNullOrWhiteSpace(info2Text);
            if (hasInfo && hasInfo2)
            {
                return infoText + Environment.NewLine + info2Text;
            }

            return hasInfo ? infoText : hasInfo2 ? info2Text : null;
        }

        private void Rebuild()
        {
            FrameworkElement icon = null;
            if (!string.IsNullOrEmpty(_iconUri) && Uri.TryCreate(_iconUri, UriKind.Absolute, out Uri uri))
            {
                icon = new Image
                {
                    Source = new SvgImageSource(uri),
                    Width = IconSize,
                    Height = IconSize
                };
            }
            else if (!string.IsNullOrEmpty(_glyph))
            {
                icon = new FontIcon
                {
                    Glyph = _glyph,
                    FontSize = IconSize,
                    Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundBrush)
                };
            }

            Content = icon;

            string info = ComposeInfo(_infoText, _info2Text);
            ToolTipService.SetToolTip(this, info);
            AutomationProperties.SetName(this, info ?? string.Empty);
        }
    }
}
