/*
 * Tests relative date phrases against a fixed day with Monday as the first day of the week. The On
 * helper sets these two global settings, parses the phrase, then puts the previous values back.
 * Ranges run from midnight of the first day to 23:59:59 of the last.
 */
using SeltaVo.ViewModel.GenericFilters;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Relative date phrases of the generic filters ("NEXT WEEK", "2 WEEKS AGO") turned into date
    /// ranges for a locale whose week starts on Monday.
    /// </summary>
    public class RelativeDateFilterTests
    {
        /// <summary>
        /// Saves StartOfWeek and CompareDay, sets them for this one parse, and restores both in
        /// finally so other tests see the old values even when parsing throws.
        /// </summary>
        private static RelativeDate On(DateTime day, string phrase)
        {
            var startOfWeek = RelativeDateUtils.StartOfWeek;
            var compareDay = RelativeDateUtils.CompareDay;
            try
            {
                RelativeDateUtils.StartOfWeek = DayOfWeek.Monday;
                RelativeDateUtils.CompareDay = day;
                return ParseRelativeDateUtils.GetRelativeDate(phrase);
            }
            finally
            {
                RelativeDateUtils.StartOfWeek = startOfWeek;
                RelativeDateUtils.CompareDay = compareDay;
            }
        }

        /// <summary>
        /// 9 March 2026 is a Monday, so the next week runs from Monday the 16th to Sunday the 22nd.
        /// </summary>
        [Fact]
        public void NextWeek_asked_on_the_first_day_of_a_week_is_the_following_week()
        {
            var range = On(new DateTime(2026, 3, 9), "NEXT WEEK");

            Assert.Equal(new DateTime(2026, 3, 16), range.Start);
            Assert.Equal(new DateTime(2026, 3, 22, 23, 59, 59), range.End);
        }

        /// <summary>
        /// 15 March 2026 is the Sunday ending the week of the 9th. Two weeks before that week
        /// starts on Monday 23 February and ends on Sunday 1 March.
        /// </summary>
        [Fact]
        public void TwoWeeksAgo_asked_on_the_last_day_of_a_week_is_the_week_before_last()
        {
            var range = On(new DateTime(2026, 3, 15), "2 WEEKS AGO");

            Assert.Equal(new DateTime(2026, 2, 23), range.Start);
            Assert.Equal(new DateTime(2026, 3, 1, 23, 59, 59), range.End);
        }
    }
}
