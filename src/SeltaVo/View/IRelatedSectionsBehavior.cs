/*
 * Splits related-section handling into a behavior and a host. The host is passed into OnLoaded,
 * BuildRelatedSections and HandleSelectionChanged on each call. IHasRelatedSectionsBehavior lets a
 * page expose its behavior, and CachedRelatedLists shares the element type of the lists
 * BuildRelatedSections takes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    public interface IHasRelatedSectionsBehavior
    {
        IRelatedSectionsBehavior RelatedSectionsBehavior { get; }
    }

    public interface IRelatedSectionsBehavior
    {
        void OnLoaded(IRelatedSectionsHost host);
        /// <summary>
        /// Has the (object, SizeChangedEventArgs) shape, so it can be attached directly to a
        /// SizeChanged event.
        /// </summary>
        void OnMainContentBorderSizeChanged(object sender, SizeChangedEventArgs e);
        bool BuildRelatedSections(IRelatedSectionsHost host, IList<TortenexRelatedList> relatedLists, VMBase viewModel, ObservableCollection<ZoomInfo> zoomInfoCollection);
        bool HandleSelectionChanged(IRelatedSectionsHost host, ZoomInfo zoomInfo);
        void OnNavigatedFrom(NavigationMode mode);
        bool HasCache { get; }
        IReadOnlyList<TortenexRelatedList> CachedRelatedLists { get; }
    }

    public interface IRelatedSectionsHost
    {
        FrameworkElement MainContentContainer { get; }
        Microsoft.UI.Xaml.Controls.ListView RelatedSectionsList { get; }
        Microsoft.UI.Xaml.Controls.ListView GroupGridView { get; }
        /// <summary>
        /// Two ListViews, a container and the owning TortenexPage make up the host's whole surface.
        /// </summary>
        TortenexPage HostPage { get; }
    }
}
