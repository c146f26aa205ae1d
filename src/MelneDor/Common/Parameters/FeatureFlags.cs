/*
 * Exposes feature switches: every flag except IsVersion2RestApis is a fixed true, while
 * IsVersion2RestApis starts true and can be changed at runtime.
 */
namespace MelneDor.Common.Parameters
{
    public class FeatureFlags : IFeatureFlags
    {
        private const bool IS_FAVORITES_ENABLED = true;
        public bool IsFavoritesEnabled => IS_FAVORITES_ENABLED;

        private const bool IS_LAST_OPENED_ENABLED = true;
        public bool IsLastOpenedEnabled => IS_LAST_OPENED_ENABLED;

        private const bool IS_TILEVIEW_ENABLED = true;
        public bool IsMediaLibraryTileViewEnabled => IS_TILEVIEW_ENABLED;

        private const bool IS_STATUS_COLUMN_ENABLED = true;
        public bool IsMediaLibraryStatusColumnEnabled => IS_STATUS_COLUMN_ENABLED;

        private const bool IS_CLM_FILTER_FIELDS_ENABLED = true;
        public bool IsClmFilterFieldsEnabled => IS_CLM_FILTER_FIELDS_ENABLED;

        /// <summary>
        /// The only mutable flag. It is stored per instance, so a change is seen only by code that
        /// holds this same object.
        /// </summary>
        private bool _isVersion2RestApis = true;
        public bool IsVersion2RestApis
        {
            get => _isVersion2RestApis;

            set => _isVersion2RestApis = value;
        }
        
        public bool IsPowerPointEnabled => true;
    }
}
