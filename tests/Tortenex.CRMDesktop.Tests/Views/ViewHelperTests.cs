/*
 * Checks small view helpers against fixed values. The dialog size calculator maps presets to width
 * and height pairs. The date-time converter formats by entry mode and falls back when it gets no
 * date or no parameter. Two converters map the app's selection mode onto each control's mode. The
 * glyph lookup returns a glyph string or null. Color's CSS rgba text keeps a dot decimal separator
 * under a comma culture. Dims turns a Size into a tuple so both dimensions are compared in one
 * assertion.
 */
using System.Globalization;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls;
using Tortenex.CrmDesktop.Views.Converters;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Utils;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Views
{
    public class ViewHelperTests
    {
        [Fact]
        public void DialogSizeCalculatorWidensAndHeightensIndependently()
        {
            // Against the default 400x230, LargeMedium adds 50 to the width and 30 to the height,
            // while Small is 320x190.
            var calculator = new DialogSizeCalculator();

            Assert.Equal((320d, 190d), Dims(calculator.GetSize(DialogSize.Small)));
            // Large presets widen and heighten, Wide ones only widen, Tall ones only heighten.
            Assert.Equal((450d, 260d), Dims(calculator.GetSize(DialogSize.LargeMedium)));
            // WideLarge keeps the default height 230 and adds 100 to the width; TallLarge keeps
            // width 400 and adds 70 to the height.
            Assert.Equal((500d, 230d), Dims(calculator.GetSize(DialogSize.WideLarge)));
            Assert.Equal((400d, 300d), Dims(calculator.GetSize(DialogSize.TallLarge)));
            // Any other preset gets the default 400x230.
            Assert.Equal((400d, 230d), Dims(calculator.GetSize(DialogSize.Standard)));
        }

        [Fact]
        public void DateTimeToStringConverterFormatsByEntryMode()
        {
            var converter = new DateTimeToStringConverter();
            // The expected strings come from LocalizationUtils rather than literals, so the test
            // holds under any current culture.
            var date = new DateTime(2024, 3, 5, 14, 30, 0);

            // DateOnly uses the "d" (short date) format and DateAndTime uses "g" (short date plus
            // short time); TimeOnly goes through TimeToString.
            Assert.Equal(LocalizationUtils.DateToString(date, "d"),
                converter.Convert(date, typeof(string), new DateTimeToStringConverterParameteres(DateTimeEntryMode.DateOnly, false), null));
            Assert.Equal(LocalizationUtils.TimeToString(date),
                converter.Convert(date, typeof(string), new DateTimeToStringConverterParameteres(DateTimeEntryMode.TimeOnly, false), null));
            Assert.Equal(LocalizationUtils.DateToString(date, "g"),
                converter.Convert(date, typeof(string), new DateTimeToStringConverterParameteres(DateTimeEntryMode.DateAndTime, false), null));
        }

        [Fact]
        public void DateTimeToStringConverterWithoutDateOrParameterShowsTheValueItself()
        {
            var converter = new DateTimeToStringConverter();

            // A value that is not a DateTime comes back unchanged even when a parameter is given.
            Assert.Equal("not a date", converter.Convert("not a date", typeof(string), new DateTimeToStringConverterParameteres(DateTimeEntryMode.DateOnly, false), null));
            Assert.Equal(string.Empty, converter.Convert(null, typeof(string), null, null));
            // With no parameter, a DateTime falls back to its own ToString under the current
            // culture.
            Assert.Equal(new DateTime(2024, 3, 5).ToString(), converter.Convert(new DateTime(2024, 3, 5), typeof(string), null, null));
        }

        [Fact]
        public void SelectionModeConvertersMapTheAppModeToEachControlsMode()
        {
            var dataGrid = new DataGridSelectionModeConverter();
            var itemsView = new ItemsViewSelectionModeConverter();

            // Multi becomes Extended for the DataGrid but Multiple for the ItemsView.
            Assert.Equal(CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Single, dataGrid.Convert(ItemsSelectionMode.Single, null, null, null));
            Assert.Equal(CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended, dataGrid.Convert(ItemsSelectionMode.Multi, null, null, null));
            Assert.Equal(Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Single, itemsView.Convert(ItemsSelectionMode.Single, null, null, null));
            Assert.Equal(Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode.Multiple, itemsView.Convert(ItemsSelectionMode.Multi, null, null, null));
            // Anything else falls back to the DataGrid's Extended mode, from both converters.
            Assert.Equal(CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Extended, itemsView.Convert("Multi", null, null, null));
            Assert.Equal(ItemsSelectionMode.Multi, dataGrid.ConvertBack(CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode.Single, null, null, null));
        }

        [Fact]
        public void FontIconGlyphLookupGivesTheSegoeGlyphOrNullForAnIconWithoutOne()
        {
            // Unknown has no glyph, and the lookup returns null for it rather than throwing.
            Assert.Equal("\uE74D", FontIconGlyphLookup.LookupGlyph(FontIconType.Delete));
            Assert.Equal("\uE89F", FontIconGlyphLookup.LookupGlyph(FontIconType.ClosePane));
            Assert.Null(FontIconGlyphLookup.LookupGlyph(FontIconType.Unknown));
        }

        [Fact]
        public void RgbaCssStringWritesTheAlphaWithADotWhateverTheCurrentCulture()
        {
            var current = CultureInfo.CurrentCulture;
            // A clone of the invariant culture with a comma decimal separator makes any
            // culture-sensitive formatting visible as "0,502".
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            try
            {
                CultureInfo.CurrentCulture = comma;
                var color = new global::Windows.UI.Color { A = 128, R = 10, G = 20, B = 30 };
                // The alpha 128/255 is 0.50196…, written with three decimals as 0.502; R, G and B
                // stay as integers.
                Assert.Equal("rgba(10, 20, 30, 0.502)", color.ToRgbaCssString());
            }
            finally
            {
                // Restores the culture so later tests on this thread do not format with the comma.
                CultureInfo.CurrentCulture = current;
            }
        }

        private static (double, double) Dims(global::Windows.Foundation.Size size) => (size.Width, size.Height);
    }
}
