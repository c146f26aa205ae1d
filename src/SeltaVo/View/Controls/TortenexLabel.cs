using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// The label of a page field that has more to tell than its text (TortenexPageField uses a plain
    /// TextBlock otherwise): the label text, then the DCR icons (the lock icon of a field changed
    /// through a data change request, or required for one, and the pending icon while one is open),
    /// then a help icon with the help and dependent-field texts, and under them the view-online and
    /// yellow warning texts. In edit mode (IsEditMode, set by the edit-mode section render, which puts
    /// the label above its control) the text wraps; in view mode it is trimmed to one line.
    /// The content is rebuilt whenever a property is set.
    /// </summary>
    public class TortenexLabel : UserControl
    {
        private const string HelpGlyph = "\uE9CE";

        private string _labelText;
        private string _helpText;
        private string _dependentText;
        private string _viewOnlineWarningText;
        private string _viewYellowWarningText;
        private DCRInfo _dcrInfo;
        private bool _isEditMode;

        public TortenexLabel()
        {
            VerticalAlignment = VerticalAlignment.Top;
            IsTabStop = false;
            Rebuild();
        }

        public string LabelText
        {
            get => _labelText;
            set { _labelText = value; Rebuild(); }
        }

        public string HelpText
        {
            get => _helpText;
            set { _helpText = value; Rebuild(); }
        }

        public string DependentText
        {
            get => _dependentText;
            set { _dependentText = value; Rebuild(); }
        }

        /// <summary>Shown under the label: the field can only be viewed online.</summary>
        public string ViewOnlineWarningText
        {
            get => _viewOnlineWarningText;
            set { _viewOnlineWarningText = value; Rebuild(); }
        }

        /// <summary>Shown under the label in the caution colour.</summary>
        public string ViewYellowWarningText
        {
            get => _viewYellowWarningText;
            set { _viewYellowWarningText = value; Rebuild(); }
        }

        public DCRInfo DCRInfo
        {
            get => _dcrInfo;
            set { _dcrInfo = value; Rebuild(); }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set { _isEditMode = value; Rebuild(); }
        }

        private void Rebuild()
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            header.Children.Add(new TextBlock
            {
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.BodyMediumBold),
                Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.ForegroundBrush),
                Text = _labelText ?? string.Empty,
                TextWrapping = _isEditMode ? TextWrapping.Wrap : TextWrapping.NoWrap,
                TextTrimming = _isEditMode ? TextTrimming.None : TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center
            });

            if (_dcrInfo != null)
            {
                if (_dcrInfo.IsDCR)
                {
                    header.Children.Add(new TortenexInfoIcon { IconUri = _dcrInfo.DCRIconUri, InfoText = _dcrInfo.DCRInfoText, AutomationId = "DCR" });
                }
                else if (_dcrInfo.IsRequired)
                {
                    header.Children.Add(new TortenexInfoIcon { IconUri = _dcrInfo.RequiredIconUri, InfoText = _dcrInfo.RequiredInfoText, AutomationId = "DCRRequired" });
                }

                if (_dcrInfo.IsPending)
                {
                    header.Children.Add(new TortenexInfoIcon { IconUri = _dcrInfo.PendingIconUri, InfoText = _dcrInfo.PendingInfoText, AutomationId = "DCRPending" });
                }
            }

            if (TortenexInfoIcon.ComposeInfo(_helpText, _dependentText) != null)
            {
                header.Children.Add(new TortenexInfoIcon { Glyph = HelpGlyph, InfoText = _helpText, Info2Text = _dependentText, AutomationId = "Help" });
            }

            var panel = new StackPanel();
            panel.Children.Add(header);
            AddWarning(panel, _viewOnlineWarningText, ColorThemeResourceKey.ForegroundBrush);
            AddWarning(panel, _viewYellowWarningText, ColorThemeResourceKey.AccentCautionTextBrush);
            Content = panel;
        }

        private static void AddWarning(Panel panel, string text, ColorThemeResourceKey brushKey)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            panel.Children.Add(new TextBlock
            {
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.BodySmall),
                Foreground = ResourceLookup.GetThemeBrush(brushKey),
                Text = text,
                TextWrapping = TextWrapping.Wrap
            });
        }
    }
}
