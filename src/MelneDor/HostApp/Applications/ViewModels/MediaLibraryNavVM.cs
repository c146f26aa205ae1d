/*
 * Describes one navigation tab of the media library as a reactive view model whose properties feed
 * a native tab control. The tab shows either an SVG on/off pair or a bitmap from a URI, and
 * SvgImage picks the on or off image from the selection state. SvgImage is computed, not stored,
 * so the IsSelected setter raises its change notification by hand to make the tab redraw. A new
 * instance starts visible, enabled, interactable and with its content visible.
 */
using System;

using Microsoft.UI.Xaml.Media.Imaging;

using MelneDor.Common.Applications.Infrastructure;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using SeltaVo.ViewModel;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ValroNor;

namespace MelneDor.HostApp.Applications.ViewModels
{
    [System.Diagnostics.DebuggerDisplay("MediaLibraryNavVM - Title: {Title}")]
    public class MediaLibraryNavVM : ReactiveObject, INavVM
    {
        [Reactive]
        public SvgImageSource SvgImageOn { get; set; }

        [Reactive]
        public SvgImageSource SvgImageOff { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                this.RaiseAndSetIfChangedTS(ref _isSelected, value);
                // This is raised after the field is set, so listeners that read SvgImage already
                // see the new selection. Without it the tab would keep showing the old icon.
                this.RaisePropertyChangedTS(nameof(SvgImage)); // update helper prop to refresh native tab
            }
        }

        [Reactive]
        public bool IsBitmapIcon { get; set; }

        [Reactive]
        public Uri BitmapUri { get; set; }

        public SvgImageSource SvgImage
        {
            get => _isSelected ? SvgImageOn : SvgImageOff;
        }

        // === BEGIN - INavVM related properties ====================
        [Reactive]
        public string Title { get; set; }

        [Reactive]
        public string ToolTip { get; set; }

        [Reactive]
        public MediaLibraryNavType NavType { get; set; }

        [Reactive]
        public bool IsVisible { get; set; }

        [Reactive]
        public bool IsEnabled { get; set; }

        [Reactive]
        public bool IsInteractable { get; set; }


        [Reactive]
        public bool IsContentVisible { get; set; }


        [Reactive]
        public bool ShowInfoBadge { get; set; }

        [Reactive]
        public object InfoBadgeValue { get; set; }

        [Reactive]
        public long RefreshSelectCount { get; set; }
        // === END - INavVM related properties ======================

        public NavigationTab PageType { get; set; }

        bool _isSelected;

        /// <summary>
        /// The other flags, such as ShowInfoBadge and IsBitmapIcon, keep their default of false
        /// until they are set.
        /// </summary>
        public MediaLibraryNavVM()
        {
            IsVisible          = true;
            IsEnabled          = true;
            IsInteractable     = true;
            IsContentVisible   = true;
        }
    }
}
