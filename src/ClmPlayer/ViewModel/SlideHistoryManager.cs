/*
 * Keeps undo and redo history for slide lists, storing every entry as a deep copy. Callers record
 * the state before a change. Undo saves the current state for redo and returns the newest
 * snapshot, and Redo does the reverse. Recording a new snapshot clears the redo history, and the
 * undo history keeps at most 50 entries by dropping the oldest.
 */
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;

namespace ClmPlayer.ViewModel
{
    internal class SlideHistoryManager
    {
        private const int MaxDepth = 50;

        /// <summary>
        /// The newest entry is at the front, so a linked list lets the oldest be dropped from the
        /// back cheaply.
        /// </summary>
        private readonly LinkedList<List<LogicalPresentationSlide>> _undoStack =
            new LinkedList<List<LogicalPresentationSlide>>();

        private readonly Stack<List<LogicalPresentationSlide>> _redoStack =
            new Stack<List<LogicalPresentationSlide>>();

        public bool CanUndo => _undoStack.Count > 0;
        public bool CanRedo => _redoStack.Count > 0;

        public void RecordSnapshot(List<LogicalPresentationSlide> slidesBefore)
        {
            _undoStack.AddFirst(DeepCopy(slidesBefore));
            if (_undoStack.Count > MaxDepth)
                _undoStack.RemoveLast();
            _redoStack.Clear();
        }

        public List<LogicalPresentationSlide> Undo(List<LogicalPresentationSlide> currentSlides)
        {
            if (!CanUndo)
                return null;
            // The current list is copied before it is stored, so later edits by the caller do not
            // change the redo entry.
            _redoStack.Push(DeepCopy(currentSlides));
            var snapshot = _undoStack.First.Value;
            _undoStack.RemoveFirst();
            // The stored copy itself is handed back, without copying it again.
            return snapshot;
        }

        public List<LogicalPresentationSlide> Redo(List<LogicalPresentationSlide> currentSlides)
        {
            if (!CanRedo)
                return null;
            // The depth cap is not applied here, so the undo list can go above 50 until the next
            // RecordSnapshot.
            _undoStack.AddFirst(DeepCopy(currentSlides));
            return _redoStack.Pop();
        }

        public void Clear()
        {
            _undoStack.Clear();
            _redoStack.Clear();
        }

        /// <summary>
        /// Clones each slide's backing object and rebuilds the wrapper, keeping KeyMessage. Slides
        /// whose clone is neither a presentation slide nor a binder node are dropped, so the copy
        /// can be shorter than the input.
        /// </summary>
        private static List<LogicalPresentationSlide> DeepCopy(List<LogicalPresentationSlide> slides)
        {
            return slides
                .Select(slide =>
                {
                    var clonedObject = slide.BackingObject.Clone();
                    if (clonedObject is MCLMPresentationSlide clonedSlide)
                    {
                        return new LogicalPresentationSlide(clonedSlide)
                            { KeyMessage = slide.KeyMessage };
                    }
                    else if (clonedObject is MBinderNode clonedBinderNode)
                    {
                        return new LogicalPresentationSlide(clonedBinderNode, slide.KeyMessage.DocumentBackingObject);
                    }

                    return null;
                })
                .Where(s => s != null)
                .ToList();
        }
    }
}
