/*
 * Covers how ValueFormatter and LocalizationHelper convert between stored field values and text.
 * The cases are phone formatting by the culture's region, mapping between picklist values and
 * labels, number parsing in a given culture with rounding, boolean text, duration strings and
 * storage times that ignore the current culture. Each test either passes the culture explicitly or
 * sets the current culture and restores it in a finally block.
 */
using System.Globalization;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Localization;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Common
{
    public class ValueFormatterTests
    {
        /// <summary>
        /// A String field with the Phone subtype sends display formatting through phone-number
        /// handling.
        /// </summary>
        private static Field PhoneField() => new Field { Type = FieldType.String, SubType = "Phone" };

        [Fact]
        public void PhoneFieldIsShownInTheNationalFormatOfTheCultureRegion()
        {
            // en-US supplies the region US, so the ten digits are grouped as (650) 253-0000.
            var shown = ValueFormatter.ValueToDisplayString("6502530000", PhoneField(), new CultureInfo("en-US"), false);
            Assert.Equal("(650) 253-0000", shown);
        }

        [Fact]
        public void InvalidPhoneNumberIsShownAsEntered()
        {
            // Two digits are not a valid phone number, so the input comes back unchanged.
            Assert.Equal("12", ValueFormatter.ValueToDisplayString("12", PhoneField(), new CultureInfo("en-US"), false));
        }

        [Fact]
        public void PhoneNumberIsShownAsEnteredWhenTheCultureHasNoRegion()
        {
            // Neither the invariant culture nor the neutral "en" has a region to format for.
            Assert.Equal("6502530000", ValueFormatter.ValueToDisplayString("6502530000", PhoneField(), CultureInfo.InvariantCulture, false));
            Assert.Equal("6502530000", ValueFormatter.ValueToDisplayString("6502530000", PhoneField(), new CultureInfo("en"), false));
        }

        [Fact]
        public void StorageTimesKeepTheirColonsWhateverTheCurrentCulture()
        {
            var current = CultureInfo.CurrentCulture;
            // A clone of the invariant culture with a dot as time separator shows that storage
            // strings ignore the current separator.
            var dotted = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            dotted.DateTimeFormat.TimeSeparator = ".";
            try
            {
                CultureInfo.CurrentCulture = dotted;
                var time = new System.DateTime(2024, 5, 6, 14, 30, 15, 250);
                Assert.Equal("14:30:15", LocalizationHelper.ConvertTimeToDbTimeString(time));
                // The storage date-time is ISO 8601 with milliseconds and a trailing Z, while the
                // time string drops the milliseconds.
                Assert.Equal("2024-05-06T14:30:15.250Z", LocalizationHelper.DatetimeToString(time, null, false));
            }
            finally
            {
                CultureInfo.CurrentCulture = current;
            }
        }

        [Fact]
        public void PicklistValuesAndLabelsMapOnlyThroughActiveEntries()
        {
            var field = new Field
            {
                Type = FieldType.Picklist,
                PicklistValues = new[]
                {
                    new PicklistEntry { Name = "a__v", Label = "Alpha" },
                    new PicklistEntry { Name = "b__v", Label = "Beta" },
                    new PicklistEntry { Name = "old__v", Label = "Old", Active = false },
                },
            };

            Assert.Equal("Alpha", ValueFormatter.ValueToPicklistLabel("a__v", field));
            Assert.Equal("b__v", ValueFormatter.PicklistLabelToValue("Beta", field));
            // Unknown or inactive values come back unchanged.
            Assert.Equal("old__v", ValueFormatter.ValueToPicklistLabel("old__v", field));
            // In a multi-select, the unknown x__v is skipped, and the remaining labels are joined
            // with ", " from the semicolon-separated values.
            Assert.Equal("Alpha, Beta", ValueFormatter.MultiPicklistSelectedStringToLabel("a__v;x__v;b__v", field));
        }

        [Fact]
        public void NumbersParseInTheGivenCultureAndRoundToScale()
        {
            // de-DE reads "." as grouping and "," as the decimal mark, which gives 1234.567;
            // rounding to scale 2 gives 1234.57.
            Assert.Equal(1234.57m, ValueFormatter.ValueToDecimal("1.234,567", new CultureInfo("de-DE"), 2));
            // Unparsable text gives null, not zero.
            Assert.Null(ValueFormatter.ValueToDecimal("abc", CultureInfo.InvariantCulture, 2));
            Assert.Equal(42, ValueFormatter.ValueToInt("42", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void BooleanTextDistinguishesUnsetFromBlank()
        {
            // null counts as false and the empty string as unset (null); "TRUE" is true while
            // "yes" is false.
            Assert.False(ValueFormatter.ValueToBoolean(null));
            Assert.Null(ValueFormatter.ValueToBoolean(""));
            Assert.True(ValueFormatter.ValueToBoolean("TRUE"));
            Assert.False(ValueFormatter.ValueToBoolean("yes"));
        }

        [Fact]
        public void DurationsWriteEverySmallerUnitOnceALargerOneIsWritten()
        {
            // 90061 s = 86400 (1d) + 3600 (1h) + 60 (1m) + 1 (1s); 65 s starts at minutes, and
            // zero still prints "0s".
            Assert.Equal("1d 1h 1m 1s", ValueFormatter.SecondsToDurationString(90061));
            Assert.Equal("1m 5s", ValueFormatter.SecondsToDurationString(65));
            Assert.Equal("0s", ValueFormatter.SecondsToDurationString(0));
        }
    }
}
