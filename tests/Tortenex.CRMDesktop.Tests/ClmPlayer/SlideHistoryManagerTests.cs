/*
 * Exercises SlideHistoryManager, the undo/redo store for slide lists. Each test records snapshots,
 * then undoes and redoes against the list now shown and checks the slide names that come back.
 * Undo is given the current list and returns the one recorded before it. Redo returns the list
 * that the last Undo was given. A new recording clears redo, and the undo stack keeps at most
 * fifty entries.
 */
using System.Collections.Generic;
using System.Linq;
using ClmPlayer.ViewModel;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.ClmPlayer
{
    /// <summary>
    /// The CLM player's undo/redo history of edited slide lists.
    /// </summary>
    public class SlideHistoryManagerTests
    {
        /// <summary>
        /// xUnit builds the class anew for each fact, so the dispatcher helper is set up before
        /// every test.
        /// </summary>
        public SlideHistoryManagerTests() => DispatcherHelper.Initialize(true);

        /// <summary>
        /// Slides differ only by Name, each wrapping a fresh MCLMPresentationSlide, so the tests
        /// compare histories by names alone.
        /// </summary>
        private static List<LogicalPresentationSlide> Slides(params string[] names) =>
            names.Select(n => new LogicalPresentationSlide(new MCLMPresentationSlide()) { Name = n }).ToList();

        private static string[] Names(List<LogicalPresentationSlide> slides) => slides.Select(s => s.Name).ToArray();

        [Fact]
        public void UndoThenRedo_RestoresSnapshots_WhichLaterEditsDoNotChange()
        {
            var history = new SlideHistoryManager();
            var before = Slides("a", "b");
            history.RecordSnapshot(before);
            // Renaming after recording must not reach the stored snapshot: the undo below still
            // yields "a".
            before[0].Name = "edited";

            // The list passed in, ["b"], becomes the redo entry.
            var undone = history.Undo(Slides("b"));

            Assert.Equal(new[] { "a", "b" }, Names(undone));
            Assert.True(history.CanRedo);
            Assert.Equal(new[] { "b" }, Names(history.Redo(undone)));
            // Redo put the list it was given back on the undo stack, so undoing again returns
            // ["a", "b"].
            Assert.Equal(new[] { "a", "b" }, Names(history.Undo(Slides("b"))));
        }

        [Fact]
        public void EmptyHistory_ReturnsNull_AndANewRecordingClearsRedo()
        {
            var history = new SlideHistoryManager();
            // With nothing recorded, both directions return null rather than an empty list.
            Assert.Null(history.Undo(Slides("x")));
            Assert.Null(history.Redo(Slides("x")));

            history.RecordSnapshot(Slides("a"));
            history.Undo(Slides("b"));
            // Recording after an undo discards the pending redo entry.
            history.RecordSnapshot(Slides("c"));

            Assert.False(history.CanRedo);
        }

        [Fact]
        public void UndoDepth_IsCappedAtFifty_DroppingTheOldest()
        {
            var history = new SlideHistoryManager();
            // Fifty-one recordings, "0" through "50", exceed the cap by one.
            for (int i = 0; i < 51; i++)
                history.RecordSnapshot(Slides(i.ToString()));

            string last = null;
            int count = 0;
            // Undo until nothing is left; the last list returned is the oldest kept. With "0"
            // dropped, fifty undos end at "1".
            while (history.CanUndo)
            {
                last = history.Undo(Slides("cur"))[0].Name;
                count++;
            }

            Assert.Equal(50, count);
            Assert.Equal("1", last);
        }
    }
}
