/*
 * Wraps either a single suggestion block or a group of blocks as one list entry, so a list can
 * show both kinds through the same type. IsGrouped tells the two apart: it is true only when no
 * single block is set and the group holds at least one block.
 */
using System.Text.Json.Serialization;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Suggestions;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.ObjectModel;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMSuggestionItem : TortenexObservableObject
    {
        private VMSuggestionBlock _suggestionBlock;

        public VMSuggestionItem() { }

        /// <summary>
        /// The group defaults to null, so an item built from a block alone counts as ungrouped.
        /// </summary>
        public VMSuggestionItem(VMSuggestionBlock suggestionBlock, ObservableCollection<VMSuggestionBlock> groupedSuggestionItems = null)
        {
            SuggestionBlock = suggestionBlock;
            if (GroupedSuggestionItems != null)
            {
                GroupedSuggestionItems.Clear();
            }
            GroupedSuggestionItems = groupedSuggestionItems;
        }

        /// <summary>
        /// Computed from the two properties and raises no change notice of its own, so a binding
        /// sees a new value only when it reads the property again after SuggestionBlock or
        /// GroupedSuggestionItems changes.
        /// </summary>
        public Boolean IsGrouped
        {
            get
            {
                return
                  ( SuggestionBlock == null && 
                    GroupedSuggestionItems != null && 
                    GroupedSuggestionItems.Count > 0);
            }
        }

        public VMSuggestionBlock SuggestionBlock
        {
            get { return _suggestionBlock; }
            set
            {
                _suggestionBlock = value;
                RaisePropertyChanged("SuggestionBlock");
            }
        }

       



        private ObservableCollection<VMSuggestionBlock> _groupedSuggestionItems;

        public ObservableCollection<VMSuggestionBlock> GroupedSuggestionItems
        {
            get { return _groupedSuggestionItems; }
            set
            {
                _groupedSuggestionItems = value;
                RaisePropertyChanged("GroupedSuggestionItems");
            }
        }

    }
}
