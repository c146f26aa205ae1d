/*
 * Wraps one deferred section's content and tracks whether it is loading, loaded or failed, so that
 * a view can switch between a placeholder and the content. Changing LoadState raises change
 * notifications for every property derived from it.
 */
namespace SeltaVo.ViewModel.EM
{
    internal class EMDeferredSectionModel : TortenexObservableObject
    {
        private EMDeferredLoadState _loadState = EMDeferredLoadState.Loading;
        private readonly IEMDeferredSectionContent _contentContainer;

        /// <summary>
        /// Current visual state of the deferred section.
        /// </summary>
        public EMDeferredLoadState LoadState
        {
            get => _loadState;
            private set
            {
                // Skipping an unchanged value avoids raising four redundant change notifications.
                if (_loadState == value)
                    return;

                _loadState = value;
                OnPropertyChanged(nameof(LoadState));
                OnPropertyChanged(nameof(IsPlaceholderVisible));
                OnPropertyChanged(nameof(IsContentVisible));
                OnPropertyChanged(nameof(ItemMinHeight));
            }
        }

        /// <summary>
        /// In Failed, both IsPlaceholderVisible and IsContentVisible are false, so neither the
        /// placeholder nor the content is shown.
        /// </summary>
        public enum EMDeferredLoadState { Loading, Loaded, Failed }

        /// <summary>
        /// One deferred section content
        /// </summary>
        public IEMDeferredSectionContent ContentContainer => _contentContainer;

        public bool IsPlaceholderVisible => LoadState == EMDeferredLoadState.Loading;
        public bool IsContentVisible => LoadState == EMDeferredLoadState.Loaded;

        /// <summary>
        /// Reserves a height of 130 only while the placeholder shows; Loaded and Failed give 0.
        /// </summary>
        public double ItemMinHeight => IsPlaceholderVisible ? 130 : 0;

        public string HeaderTitle => _contentContainer.HeaderTitle;
        public int Count => _contentContainer.RowCount;

        public EMDeferredSectionModel(IEMDeferredSectionContent contentContainer)
        {
            _contentContainer = contentContainer;
        }

        public void SetLoadingVisualState()
        {
            // A section that has already loaded is not sent back to the placeholder; a Failed
            // section moves back to Loading.
            if (LoadState != EMDeferredLoadState.Loaded)
                LoadState = EMDeferredLoadState.Loading;
        }

        public void SetLoadedVisualState()
        {
            LoadState = EMDeferredLoadState.Loaded;
        }
    }
}
