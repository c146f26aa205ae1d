using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Hidden slide state for presentations, kept in memory per presentation and backed by
    /// content_preference__v records.
    /// </summary>
    public interface IClmHiddenSlideService
    {
        bool IsHideSlidesEnabled { get; }

        /// <summary>
        /// Returns the in-memory set of hidden slide MobileIds for a presentation. No DB.
        /// </summary>
        System.Collections.Generic.HashSet<string> GetHiddenSlideIds(LogicalPresentation pres);

        /// <summary>
        /// Lazily loads the hidden state for a presentation from the DB.
        /// </summary>
        void LoadHiddenState(LogicalPresentation pres);

        /// <summary>
        /// Marks a slide as hidden. Inserts a content_preference__v HiddenSlide record.
        /// </summary>
        void HideSlide(LogicalPresentation pres, LogicalPresentationSlide slide);

        /// <summary>
        /// Removes the hidden mark from a slide. Deletes the content_preference__v HiddenSlide record.
        /// </summary>
        void UnhideSlide(LogicalPresentation pres, LogicalPresentationSlide slide);

        /// <summary>
        /// Bulk-hides multiple slides in a single DB transaction.
        /// </summary>
        void HideSlides(LogicalPresentation pres, System.Collections.Generic.IEnumerable<LogicalPresentationSlide> slides);

        /// <summary>
        /// Bulk-unhides multiple slides in a single DB transaction.
        /// </summary>
        void UnhideSlides(LogicalPresentation pres, System.Collections.Generic.IEnumerable<LogicalPresentationSlide> slides);

        /// <summary>
        /// Stages a slide for hiding in memory only (no DB yet). On Save, the caller flushes staged items to DB.
        /// </summary>
        void StageHideSlides(LogicalPresentation pres, System.Collections.Generic.IEnumerable<LogicalPresentationSlide> slides);

        /// <summary>
        /// Reverses a staged hide: removes the slide from staged inserts, or re-adds it to the hidden set.
        /// </summary>
        void StageUnhideSlides(LogicalPresentation pres, System.Collections.Generic.IEnumerable<LogicalPresentationSlide> slides);

        /// <summary>
        /// Writes staged hidden-slide inserts and deletes to the DB in a single transaction. Clears staging state.
        /// </summary>
        void FlushStagedHiddenSlides(LogicalPresentation pres);

        /// <summary>
        /// Deletes the HiddenSlide DB record for a slide if it exists.
        /// </summary>
        void DeleteHiddenSlideRecordIfExists(LogicalPresentation pres, LogicalPresentationSlide slide);
    }
}
