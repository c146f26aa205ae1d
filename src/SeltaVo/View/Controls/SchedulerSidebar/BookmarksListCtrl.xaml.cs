/*
 * A popup control lists the scheduler sidebar bookmarks held in the view model's DataBookmarks
 * store and lets the user select, update, delete, save as new, or clear a bookmark. When loaded,
 * it copies the store's bookmarks into its own Bookmarks collection, reselects the current one,
 * and scrolls to it. Selecting, deleting and clearing write back to the store and the view model,
 * then close the calling popup. Updating and saving open a BookmarkEditCtrl in a ModalPopup, and
 * the list is rebuilt from the store when that popup closes.
 */
using AutoMapper;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;
using Windows.Foundation;
using Windows.Globalization.DateTimeFormatting;

namespace SeltaVo.View.Controls.SchedulerSidebar;

public sealed partial class BookmarksListCtrl : UserControl
{
  #region Member Variables
  /// <summary>
  /// _vm owns the bookmark store and applies the chosen bookmark; _popupCaller is the popup hosting
  /// this control, closed once an action finishes.
  /// </summary>
  private VMSchedulerAccountsBase _vm;
  private Popup _popupCaller;
  #endregion

  #region Properties
  public static readonly DependencyProperty BookmarksProperty = DependencyProperty.Register(
    nameof(Bookmarks),
    typeof(ObservableCollection<VMSchedulerSidebarBookmark>),
    typeof(BookmarksListCtrl),
    new PropertyMetadata(default(ObservableCollection<VMSchedulerSidebarBookmark>))
  );

  public ObservableCollection<VMSchedulerSidebarBookmark> Bookmarks
  {
    get => (ObservableCollection<VMSchedulerSidebarBookmark>)GetValue(BookmarksProperty);
    set => SetValue(BookmarksProperty, value);
  }

  /// <summary>
  /// Resolved from the service locator on every read, so each permission check below makes a fresh
  /// lookup.
  /// </summary>
  private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider
  {
    get => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
  }
 
  /// <summary>
  /// Filled in the constructor from the bookmark object's plural label.
  /// </summary>
  public string BookmarksTitleLabel;
  public bool IsSaveAsNewBookmarkVisible { get; }
  public string SaveAsNewBookmarkLabel => MessageManager.getMessageCatalogWithDefault("BOOKMARK_NEW_OFFLINE", MessageCatalogConstants.MSG_CAT_SCHEDULER, "Save as New Bookmark");
  public string NoBookmarksSavedLabel => MessageManager.getMessageCatalogWithDefault("no_bookmarks_saved__v", MessageCatalogConstants.MSG_CAT_CORE3, "No Bookmarks Saved");
  public string UpdatelLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UPDATE, MessageCatalogConstants.MSG_CAT_COMMON, "Update");
  public string DeleteLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete");
  public string ClearLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLEAR, MessageCatalogConstants.MSG_CAT_COMMON, "Clear");
  /// <summary>
  /// Unlike the expression-bodied labels above, which are looked up on every read, this field is
  /// read from the catalog once, when the control is constructed.
  /// </summary>
  public string ContinueLabel = MessageManager.getMessageCatalogWithDefault("continue__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Continue");
 
  public string DeleteHeader;
  #endregion

  #region Bookmark Metadata
  /// <summary>
  /// Fetched again on every read; CanShowBookmarks treats a null result as no bookmark support.
  /// </summary>
  public static global::Metadata.SeltaVo.Metadata.VaultObject.DescribeObjectResult BookmarkMetadata
  {
    get => _metadataProvider.GetDescribeObjectResult("bookmark__v", null);
  }

  /// <summary>
  /// Both update permission on the object and an editable name field are needed; a missing name
  /// field definition counts as not editable.
  /// </summary>
  public static bool CanEditBookmark
  {
    get
    {
      var canUpdate = _metadataProvider.CanUpdate("bookmark__v", true);
      var isNameEditable = _metadataProvider.GetFieldDefn("bookmark__v", "name__v", true)?.Editable ?? false;
      return canUpdate && isNameEditable;
    }
  }

  /// <summary>
  /// Bookmarks are shown only when the metadata exists and has the owner, name and filter criteria
  /// fields.
  /// </summary>
  public static bool CanShowBookmarks
  {
    get
    {
      if (BookmarkMetadata == null)
        return false;

      var hasOwner = BookmarkMetadata.Fields.Any(x => x.Name == "ownerid__v");
      var hasName = BookmarkMetadata.Fields.Any(x => x.Name == "name__v");
      var hasFilterCriteria = BookmarkMetadata.Fields.Any(x => x.Name == "filter_criteria__v");
      return hasOwner && hasName && hasFilterCriteria;
    }
  }
  #endregion

  #region Constructors
  public BookmarksListCtrl(VMSchedulerAccountsBase vm, Popup popupCaller)
  {
    _vm = vm;
    _popupCaller = popupCaller;
    BookmarksTitleLabel = BookmarkMetadata.LabelPlural;

    var msg = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE_OBJECT__V, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Delete Bookmark?");
    // The object_name token in the delete header is replaced with the bookmark object's singular
    // label.
    DeleteHeader = MessageManager.ReplaceVaultTokensInMessage(msg, new Dictionary<string, string>()
    {
      { "object_name", BookmarkMetadata.Label }
    });

    Bookmarks = new ObservableCollection<VMSchedulerSidebarBookmark>();

    // Saving a new bookmark needs create permission plus the same edit rights that CanEditBookmark
    // checks.
    IsSaveAsNewBookmarkVisible = _metadataProvider.CanCreate("bookmark__v", true) && BookmarksListCtrl.CanEditBookmark;

    InitializeComponent();
  }
  #endregion

  #region Event Handlers
  private void UserControl_Loaded(object sender, RoutedEventArgs e)
  {
    rootBorder.Translation = new System.Numerics.Vector3(0, 0, 16);
    // The store is reloaded from the database before copying, and both lists then hold the same
    // bookmark instances, so flags set on an item here also show in the store.
    _vm.DataBookmarks.GetBookmarksFromDB();

    foreach (var b in _vm.DataBookmarks.Bookmarks)
    {
      Bookmarks.Add(b);
    }

    var selectedBookmark = _vm.DataBookmarks.SelectedBookmark;

    // An empty id means the current selection has never been saved, so it is matched by
    // configuration through ConfigEquals; otherwise the ids are compared.
    var bookmarkToSelect = string.IsNullOrWhiteSpace(selectedBookmark.Bookmark.id) ?
          Bookmarks.FirstOrDefault(x => x.ConfigEquals(selectedBookmark, true)) :
          Bookmarks.FirstOrDefault(x => x.Bookmark.id == selectedBookmark.Bookmark.id);
    if (bookmarkToSelect != null)
    {
      bookmarkToSelect.IsSelected = true;
      // Carries over the unsaved-change flag so the list item shows the selection as modified.
      bookmarkToSelect.IsBookmarkModified = selectedBookmark.IsBookmarkModified;

      // The index is taken from the store list, which matches the local list because it was copied
      // in the same order.
      int idx = _vm.DataBookmarks.Bookmarks.FindIndex(x => x.Bookmark.id == bookmarkToSelect.Bookmark.id);
      BookmarkBringIntoView(idx);
    }

    // The per-item more-options button depends only on update and delete permission, while the
    // Update menu entry also requires CanEditBookmark.
    var canEditBookmark = _metadataProvider.CanUpdate("bookmark__v", true);
    var canDeleteBookmark = _metadataProvider.CanDelete("bookmark__v");
    foreach (var b in Bookmarks)
    {
      b.UpdateMoreOptionsButtonVisibility(canEditBookmark, canDeleteBookmark);
    }

    UpdateClearButtonState();
  }

  private void UserControl_Unloaded(object sender, RoutedEventArgs e)
  {
  }

  private void BookmarkBringIntoView(int idx)
  {
    // Forces layout so the item containers exist before the lookup; if no container is found for
    // the index, nothing scrolls.
    BookmarksItemsControl.UpdateLayout();

    // start bringing into view
    if (BookmarksItemsControl.ContainerFromIndex(idx) is FrameworkElement selectedElement)
    {
      selectedElement.StartBringIntoView();

    }
  }

  private void BookmarkRadioButton_Click(object sender, RoutedEventArgs e)
  {
    // The popup closes at once, and the selection is applied afterwards.
    _popupCaller.IsOpen = false;

    var rb = (RadioButton)sender;

    if (rb.DataContext is not VMSchedulerSidebarBookmark bm)
      return;

    // Queued at low priority so the radio button's checked state has settled first; an unchecked
    // button selects nothing.
    this.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
    {
      if (rb.IsChecked.GetValueOrDefault() && bm != null)
      {
        bm.IsSelected = true;
        _vm.DataBookmarks.SelectBookmark(bm);
      }
    });
  }

  private void MoreOptionsButton_Click(object sender, RoutedEventArgs e)
  {
    var btn = (Microsoft.UI.Xaml.Controls.Button)sender;

    if (btn.DataContext is not VMSchedulerSidebarBookmark bm)
      return;

    // A new flyout is built on every click: Update appears only for the selected bookmark when it
    // can be edited, Delete when deletion is allowed, and a separator goes between them only when
    // both appear.
    var flyout = new Microsoft.UI.Xaml.Controls.MenuFlyout();
    flyout.XamlRoot = this.XamlRoot;

    if (bm.IsSelected && BookmarksListCtrl.CanEditBookmark)
    {
      var mfi = new MenuFlyoutItem()
      {
        Text = UpdatelLabel,
        Height = 48
      };

      mfi.Click += (s, args) =>
      {
        UpdateBookmark(bm);
      };

      flyout.Items.Add(mfi);
    }

    if (_metadataProvider.CanDelete("bookmark__v"))
    {
      if (flyout.Items.Count > 0)
      {
        flyout.Items.Add(new MenuFlyoutSeparator());
      }

      var mfi = new MenuFlyoutItem()
      {
        Text = DeleteLabel,
        Height = 48
      };

      mfi.Click += (s, args) =>
      {
        // The returned task is not awaited, so the menu click returns while the confirmation
        // dialog is still open.
        DeleteBookmarkAsync(bm);
      };

      flyout.Items.Add(mfi);
    }

    // When neither entry qualifies, no flyout is shown.
    if (flyout.Items.Count > 0)
    {
      var pressedBrush = Microsoft.UI.Xaml.Application.Current.Resources["SubtleFillColorSecondaryBrush"] as SolidColorBrush;

      flyout.Opened += (s, args) =>
      {
        btn.Background = pressedBrush;
      };
      flyout.Closed += (s, args) =>
      {
        btn.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
      };

      // The flyout opens at the button's bottom-left corner, measured against the window's root
      // content, and is aligned to the bottom edge on the right.
      var fe = this.XamlRoot.Content as FrameworkElement;
      var transform = btn.TransformToVisual(fe);
      var point = transform.TransformPoint(new Point(0, 0));

      flyout.ShowAt(fe, new FlyoutShowOptions
      {
        Position = new Point(point.X, point.Y + btn.ActualHeight),
        Placement = FlyoutPlacementMode.BottomEdgeAlignedRight
      });
    }
  }

  private async System.Threading.Tasks.Task DeleteBookmarkAsync(VMSchedulerSidebarBookmark bm)
  {
    // The bookmark name fills the {0} placeholder of the default message.
    var deleteConfirmationMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE_CALL_RECORD_CONFIRMATION__V, MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON,
                    "Are you sure you want to delete the bookmark: \n{0}", bm.Bookmark.name__v);

    var dialogService = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.IDialogService>();

    var result = await dialogService
      .ShowDialogAsync(new(DeleteHeader, deleteConfirmationMessage, _vm.CancelLabel, ContinueLabel));

    // Only the primary (Continue) result deletes; any other result leaves the list and the store
    // unchanged.
    if (result == ContentDialogResult.Primary)
    {
      var wasSelected = bm.IsSelected;

      Bookmarks.Remove(bm);

      // The deleted flag is set and saved while the bookmark is still in the store list, and only
      // then is it removed from that list.
      bm.Bookmark.IsDeleted = true;
      _vm.DataBookmarks.SaveBookmarksToDB(true);

      _vm.DataBookmarks.Bookmarks.Remove(bm);
      // Deleting the active bookmark clears the selection and reapplies the empty one to the
      // scheduler.
      if (wasSelected)
      {
        _vm.DataBookmarks.SelectedBookmark.Clear();
        _vm.ApplySelectedBookmark(true);
      }

      UpdateClearButtonState();

      _popupCaller.IsOpen = false;
    }
  }

  /// <summary>
  /// Shared by UpdateBookmark and SaveAsButton_Click; Modal_Closed unsubscribes from it and resets
  /// it to null.
  /// </summary>
  private ModalPopup _modalPopup;
  private void UpdateBookmark(VMSchedulerSidebarBookmark bm)
  {
    _modalPopup = new ModalPopup(App.XamlRoot);

    // Passing the existing bookmark edits it, whereas SaveAsButton_Click passes null to create a
    // new one.
    var newBookmark = new BookmarkEditCtrl(_vm, _modalPopup, bm);

    _modalPopup.Closed += Modal_Closed;

    _modalPopup.Show(newBookmark);
  }

  private void SaveAsButton_Click(object sender, RoutedEventArgs e)
  {
    _modalPopup = new ModalPopup(App.XamlRoot);

    var newBookmark = new BookmarkEditCtrl(_vm, _modalPopup, null);

    _modalPopup.Closed += Modal_Closed;

    _modalPopup.Show(newBookmark);
  }

  private void Modal_Closed(object sender, ContentDialogResult result)
  {
    if (_modalPopup != null)
    {
      _modalPopup.Closed -= Modal_Closed;
      _modalPopup = null;
    }

    // Rebuilt from the store because the edit control may have added or changed bookmarks.
    Bookmarks.Clear();
    foreach (var b in _vm.DataBookmarks.Bookmarks)
    {
      Bookmarks.Add(b);
    }

    // FindIndex returns -1 when nothing is selected, and then no scrolling happens.
    var idx = _vm.DataBookmarks.Bookmarks.FindIndex(x => x.IsSelected);
    if (idx >= 0)
    {
      BookmarkBringIntoView(idx);
    }

    UpdateClearButtonState();

    // Only a primary result closes the list; a cancelled edit leaves it open.
    if (result == ContentDialogResult.Primary)
    {
      _popupCaller.IsOpen = false;
    }
  }

  private void ClearButton_Click(object sender, RoutedEventArgs e)
  {
    // The loop counts over the store but indexes the local list by the same index, so both lists
    // must have the same length and order, as they do after a copy.
    for(int i = 0; i <_vm.DataBookmarks.Bookmarks.Count; i++)
    {
      Bookmarks[i].IsSelected = false;
      _vm.DataBookmarks.Bookmarks[i].IsSelected = false;

      Bookmarks[i].IsBookmarkModified = false;
      _vm.DataBookmarks.Bookmarks[i].IsBookmarkModified = false;
    }

    _vm.DataBookmarks.SelectedBookmark.Clear();
    _vm.IsBookmarkModified = false;
    // The remembered bookmark id is reset too, so no bookmark is reselected later.
    _vm.DataBookmarks.LastSelectedBookMarkID = String.Empty;
    _vm.ApplySelectedBookmark(true);

    UpdateClearButtonState();

    _popupCaller.IsOpen = false;
  }

  private void UpdateClearButtonState()
  {
    // Clear is enabled only while some bookmark in the store is selected.
    btnClear.IsEnabled = _vm.DataBookmarks.Bookmarks.Any(b => b.IsSelected);
  }
  #endregion
}
