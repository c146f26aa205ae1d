/*
 * Names are public constants, so their text is copied into each assembly that uses them; a changed
 * value reaches those callers only after they are rebuilt.
 */
namespace SeltaVo.Constants
{
    /// <summary>
    /// Field, object and relationship names that suggestions are read with.
    /// </summary>
    public static class SuggestionAttributes
    {
        public const string NO_HOMEPAGE = "no_homepage__v";
        public const string POSTED_DATE = "posted_date__v";
        public const string EXPIRATION_DATE = "expiration_date__v";
        public const string OBJECT_TYPE = "object_type__v";
        public const string DETAIL_GROUP = "detail_group__v";
        public const string DETAIL_GROUP_RELATIONSHIP = "detail_group__vr";
        public const string SUGGESTION_TAG = "suggestion_tag__v";
        /// <summary>
        /// Plural, unlike SUGGESTION_TAG, so this relationship does not share a stem with that
        /// field.
        /// </summary>
        public const string SUGGESTION_TAGS_RELATIONSHIP = "suggestion_tags__vr";
    }
}
