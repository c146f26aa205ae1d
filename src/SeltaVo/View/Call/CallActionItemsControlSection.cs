/*
 * Builds a call report's action items section as multipart elements: a header with the section
 * title, one wrapper per available action item, and a bottom panel whose no-records text follows
 * the item count. Each item's template depends on edit mode and on whether it is the last item.
 * After building, the section listens to the view model's AvailableActionItems and mirrors resets,
 * additions and removals into its own wrapper list. For each change it raises the matching
 * multipart event so the host can update its elements. CleanUp drops that subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.WinUI.Extensions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.Xaml.Interactivity;

using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.Common;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Settings;

namespace SeltaVo.View.Call
{
  public class CallActionItemsControlSection : CallControlSection
  {
    /// <summary>
    /// Holds only item wrappers, not the header or bottom panel, so its indexes line up with those
    /// of AvailableActionItems.
    /// </summary>
    private VMCallActionItems _actionItemsVM;
    private FrameworkElement _headerElement;
    private Grid _bottomElement;

    /// <summary>
    /// Templates are loaded from application resources on first use and shared by every instance
    /// through these static fields.
    /// </summary>
    private static DataTemplate _editModeActionItemTemplate;
    private static DataTemplate _viewModeActionItemTemplate;
    private static DataTemplate _viewModeLastActionItemTemplate;
    
    /// <summary>
    /// View mode has a separate template for the last item; edit mode uses one template for every
    /// item.
    /// </summary>
    private DataTemplate GetActionItemTemplate(bool isEditMode, bool lastItem)
    {
     if (!isEditMode && !lastItem)
     {
      return _viewModeActionItemTemplate ??= Application.Current.Resources["ViewModeCallActionItemMultipartDataTemplate"] as DataTemplate;
     }

     if (!isEditMode)
     {
      return _viewModeLastActionItemTemplate ??= Application.Current.Resources["ViewModeLastCallActionItemMultipartDataTemplate"] as DataTemplate;
     }

     return _editModeActionItemTemplate ??= Application.Current.Resources["EditModeCallActionItemMultipartDataTemplate"] as DataTemplate;
    }

    private readonly List<Object> _items = [];

    public CallActionItemsControlSection(TortenexPage parentPage, Metadata.DescribeSectionConfig section) : base(parentPage, section)
    {
     this.IsMultipartPartSection = true;
    }
    
    protected override bool HasTortenexControl
    {
     get
     {
      if (this.ParentPage.DataContext is not VMCallReport vmCallReport)
      {
       return false;
      }

      // The section has content only when the call report has action items enabled.
      return vmCallReport.CallActionItemsEnabled;
     }
    }

    public override List<Object> BuildMultiPartElements(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.HeadlineHStrong)
    {
     // Null means there is nothing to show; a report without an action items view model yields an
     // empty list instead.
     if (this.ParentPage.DataContext is not VMCallReport vmCallReport || !vmCallReport.CallActionItemsEnabled)
     {
      return null;
     }

      List<Object> list = new List<Object>();
      _actionItemsVM = vmCallReport.VMCallActionItems;
      _items.Clear();
      
      if (_actionItemsVM != null)
      {
       var header = new Grid()
        {
         Padding = new Thickness(16, 7, 16, 7),
         Style = this.IsEditMode ? Application.Current.Resources["GridCardSurfaceStyle"] as Style : null,
         CornerRadius = new CornerRadius(8, 8, 0, 0)
        };

       var title = new TextBlock()
       {
        Text = DescribeSection.Title,
        Style = ResourceLookup.GetTypographyStyle(headerTypographyKey)
       };

       header.Children.Add(title);
       _headerElement = header;
       list.Add(header);
       for (var i = 0; i < _actionItemsVM.AvailableActionItems.Count; i++)
       {
        // Example: with three items in view mode, indexes 0 and 1 get the regular template and
        // index 2 gets the last-item template.
        var wrapper = new MultipartItemWrapper(_actionItemsVM.AvailableActionItems[i], GetActionItemTemplate(IsEditMode, i == _actionItemsVM.AvailableActionItems.Count - 1));
        
        _items.Add(wrapper);
        list.Add(wrapper);
       }
       
       // In edit mode the bottom panel has no top border and rounded lower corners, closing the
       // card that the header opens with its rounded top corners.
       _bottomElement = new Grid()
        {
         Padding = this.IsEditMode ? new Thickness(16, 16, 16, 0) : new Thickness(16, 0, 16, 0)
        };

       if (IsEditMode)
       {
        _bottomElement.Style = Application.Current.Resources["GridCardSurfaceStyle"] as Style;
        _bottomElement.BorderThickness = new Thickness(1, 0, 1, 1);
        _bottomElement.CornerRadius = new CornerRadius(0, 0, 8, 8);
        _bottomElement.Margin = new Thickness(0, 0, 0, 16);
       }

       var emptyMessageElement = new TextBlock()
        {
         Text = CommonMessageManager.NoRecordsMessage,
         Style = Application.Current.Resources["SecondaryFillBodyTextBlockStyle"] as Style,
         Margin = new Thickness(0, 0, 0, 16),
        };

       // The no-records text's visibility follows AvailableActionItems.Count through the
       // CountToCollapsed converter.
       var binding = new Binding()
        {
         Source = _actionItemsVM,
         Path = new PropertyPath($"{nameof(VMCallActionItems.AvailableActionItems)}.Count"),
         Converter = Application.Current.Resources["CountToCollapsed"] as IValueConverter,
         Mode = BindingMode.OneWay
        };
       
       emptyMessageElement.SetBinding(Microsoft.UI.Xaml.UIElement.VisibilityProperty, binding);
       
       _bottomElement.Children.Add(emptyMessageElement);
       list.Add(_bottomElement);
       // Removing before adding keeps a single subscription when the elements are built again.
       _actionItemsVM.AvailableActionItems.CollectionChanged -= AvailableActionItems_CollectionChanged;
       _actionItemsVM.AvailableActionItems.CollectionChanged += AvailableActionItems_CollectionChanged;
      }
      return list;
     }

    private void AvailableActionItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
     // A reset rebuilds every wrapper and reports the old and new lists, anchored at the header.
     if (e.Action == NotifyCollectionChangedAction.Reset)
     {
      var oldItems = _items.ToList();
      _items.Clear();
      _items.AddRange(_actionItemsVM.AvailableActionItems.Select((x, index) => new MultipartItemWrapper(x, GetActionItemTemplate(IsEditMode, index == _actionItemsVM.AvailableActionItems.Count - 1))));
      RaiseMultipartElementsRefreshed(oldItems, _items, _headerElement);
     }
     else if (e?.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
     {
      // New wrappers are taken from the view model at the same index, which works because _items
      // lines up with AvailableActionItems. Templates use the items' final positions.
      var insertIndex = e.NewStartingIndex;
      var newItems = e.NewItems.Cast<object>().ToList();
      if (newItems.Count > 0)
      {
       var wrappers = _actionItemsVM.AvailableActionItems.Skip(insertIndex).Take(newItems.Count).Select((x, index) => new MultipartItemWrapper(x, GetActionItemTemplate(IsEditMode, insertIndex + index == _actionItemsVM.AvailableActionItems.Count - 1))).ToList<object>();
       _items.InsertRange(insertIndex, wrappers);
       
       object previousItem;
       // Wrappers inserted at the start go after the header; otherwise they go after the wrapper
       // just before them.
       if (insertIndex == 0)
       {
        previousItem = _headerElement;
       }
       else
       {
        previousItem = _items.ElementAtOrDefault(insertIndex - 1);
       }

       RaiseMultipartElementAdded(wrappers, previousItem);
      }
     }
     else if (e?.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
     {
      var removedItems = new List<object>();
      foreach (var item in e.OldItems)
      {
       // Wrappers are matched to removed items by their Data reference. Items with no wrapper are
       // skipped, so the event can report fewer elements than were removed.
       var itemToRemove = _items.FirstOrDefault(x => x is MultipartItemWrapper wrapper && wrapper.Data == item);
       if (itemToRemove != null)
       {
        _items.Remove(itemToRemove);
        removedItems.Add(itemToRemove);
       }
      }
      
      RaiseMultipartElementRemoved(removedItems);
     }
    }

    public override void CleanUp()
    {
     // Unsubscribes so the view model's collection no longer calls into this section.
     base.CleanUp();
     if (_actionItemsVM != null)
     {
      _actionItemsVM.AvailableActionItems.CollectionChanged -= AvailableActionItems_CollectionChanged;
     }
    }
  }
}
