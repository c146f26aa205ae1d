/*
 * Drives KeyMessageTracker in present mode against a real CallReportService in preview mode, whose
 * CallKeyMessages list collects the records it writes. A slide counts as viewed only once it has
 * been shown for the minimum duration. Paused time does not count toward that minimum, and
 * presentations listed in DisabledPresentations are not tracked. The waits are real 3.2 second
 * delays, so the minimum must lie between a near-zero showing time and 3.2 seconds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ClmPlayer.Utils;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using Tortenex.CRMDesktop.Tests.MelneDorCommon;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ClmPlayer
{
    [Collection(LocatorCollection.Name)]
    public class KeyMessageTrackerTests
    {
        /// <summary>
        /// Derives the name and media file from the id. For example, "K1" gives "Slide K1" and
        /// "K1.zip".
        /// </summary>
        private static LogicalKeyMessage Slide(string id) =>
            new LogicalKeyMessage(new MKeyMessage()) { KeyMessageId = id, Name = "Slide " + id, MediaFileName = id + ".zip" };

        [Fact]
        public async Task ASlideShownForTheMinimumIsViewedAndAddedToThePreviewAndAShorterOneIsNot()
        {
            Locator.Use();
            DispatcherHelper.Initialize(true);
            var callReport = new CallReportService(new LogWrapper(), null) { IsPreviewMode = true };
            var callTracker = new CallKeyMessageTracker();
            var tracker = new KeyMessageTracker(new LogWrapper(), callReport, callTracker, new MinSlideViewingDuration())
            {
                PresentMode = ClmPresentState.Present
            };
            var viewed = new List<string>();
            tracker.KeyMsgViewedEvent += (_, id) => viewed.Add(id);
            var presentation = new LogicalPresentation(new MCLMPresentation { id = "P1", name__v = "Cardio" });

            await tracker.StartViewingNewSlide(Slide("K1"), presentation);
            // The reaction set while K1 is showing ends up on K1's record as "positive__v".
            tracker.CurrentReaction = CallKeyMessageReaction.Positive;
            await Task.Delay(3200);
            // K1 ends as K2 starts; K2 ends with the session well before the minimum.
            await tracker.StartViewingNewSlide(Slide("K2"), presentation);
            await tracker.OnClmPlayerSessionEnd();

            Assert.Equal(new[] { "K1" }, viewed);
            Assert.True(tracker.IsKeyMsgViewed("K1"));
            Assert.False(tracker.IsKeyMsgViewed("K2"));
            Assert.True(callTracker.IsKeyMsgViewed("K1"));
            // Only K1 produces a record. Its display order is 1 as the first slide of the session.
            // The 3.2 second wait is recorded as a whole number of seconds from 3, and the upper
            // bound leaves slack for a slow machine.
            var (callKeyMessage, _) = Assert.Single(callReport.CallKeyMessages);
            Assert.Equal("K1", callKeyMessage.key_message__v);
            Assert.Equal("P1", callKeyMessage.clm_presentation__v);
            Assert.Equal("positive__v", callKeyMessage.reaction__v);
            Assert.Equal(1, callKeyMessage.display_order__v);
            Assert.InRange(callKeyMessage.duration__v, 3, 10);
        }

        [Fact]
        public async Task PausedTimeDoesNotCountAndADisabledPresentationIsNotTracked()
        {
            Locator.Use();
            DispatcherHelper.Initialize(true);
            var callReport = new CallReportService(new LogWrapper(), null) { IsPreviewMode = true };
            // Each tracker gets its own key message tracker but shares callReport. The final
            // emptiness check therefore covers both trackers.
            KeyMessageTracker NewTracker() =>
                new KeyMessageTracker(new LogWrapper(), callReport, new CallKeyMessageTracker(), new MinSlideViewingDuration())
                {
                    PresentMode = ClmPresentState.Present
                };
            var paused = NewTracker();
            var disabled = NewTracker();
            var presentation = new LogicalPresentation(new MCLMPresentation { id = "P2" });
            var slide = Slide("K3");
            disabled.DisabledPresentations.Add("P2");

            await paused.StartViewingNewSlide(slide, presentation);
            // The pause comes before the wait and the resume after it. The whole 3.2 seconds fall
            // in the pause, and K3 is shown for almost no time.
            paused.PauseViewingSlide(slide, presentation);
            await disabled.StartViewingNewSlide(slide, presentation);
            await Task.Delay(3200);
            await paused.ResumeViewingSlide(slide, presentation);
            await paused.OnClmPlayerSessionEnd();
            await disabled.OnClmPlayerSessionEnd();

            Assert.False(paused.IsKeyMsgViewed("K3"));
            Assert.False(disabled.IsKeyMsgViewed("K3"));
            Assert.Empty(callReport.CallKeyMessages);
        }
    }
}
