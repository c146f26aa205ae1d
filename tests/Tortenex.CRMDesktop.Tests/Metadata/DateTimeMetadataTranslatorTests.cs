/*
 * Sets the current culture to ko-KR, whose AM/PM designators are not the English ones. It then
 * checks that 18:30 is still written as the picklist entry "6_30_pm__v" and parses back to the
 * same time of day.
 */
using System.Globalization;
using Metadata.SeltaVo.Metadata.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Metadata
{
    public class DateTimeMetadataTranslatorTests
    {
        [Fact]
        public void ATimePicklistEntryIsWrittenWithInvariantDesignatorsAndReadsBack()
        {
            // The culture is changed for the running thread only and put back in finally, so later
            // tests on this thread keep their own culture.
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ko-KR");
            try
            {
                var entry = DateTimeMetadataTranslator.ConvertTimeToPicklistEntry(new DateTime(2026, 3, 2, 18, 30, 0));

                Assert.Equal("6_30_pm__v", entry);
                Assert.True(DateTimeMetadataTranslator.TryConvertPicklistEntryToTime(entry, out var time));
                Assert.Equal(new TimeSpan(18, 30, 0), time.TimeOfDay);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
