/*
 * Describes one media library filter: its field definition, its selectable values, popup and
 * expanded state, a selection count, an assignable update delegate, and Reset and Dispose.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public interface IMediaLibraryFilterItem
    {
        string FilterKey { get; }
        RelayCommand<UIElement> SelectCommand { get;}
        string FilterName { get; }
        int SelectionCount { get; }
        String FilterFieldApiName { get; }
        bool IsFilterPopupOpen { get; }
            Field FieldDefn { get; set; }
        public bool IsShowingNoResults { get; set; }
        public bool IsExpanded { get; set; }

        /// <summary>
        /// The owner can attach its own handler here; the delegate type is declared on the
        /// MediaLibraryFilterItem class.
        /// </summary>
        MediaLibraryFilterItem.OnFilterValuesUpdatedDelegate OnFilterValuesUpdated { get; set; }

        public ObservableCollection<MediaLibraryFilterValue> FilterValues { get; set; }

        void Reset();

        /// <summary>
        /// Dispose is declared directly instead of inheriting IDisposable, so a using statement
        /// over this interface type will not compile.
        /// </summary>
        void Dispose();
    }
}
