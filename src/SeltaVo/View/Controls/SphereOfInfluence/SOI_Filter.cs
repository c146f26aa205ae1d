/*
 * A filter panel for a sphere-of-influence list. The user picks values for role, influence,
 * account record type, relationship strength, therapeutic area and any picklist custom fields, and
 * each pick is stored as a MyKeyValue selection on the shared VMSOI view model. After every change
 * the view model reloads its data and the parent SOI_Control refreshes. Bookmarks save these
 * selections as a "field::==::(value)key;;" string, and choosing a bookmark parses that string
 * back into the selections. The Save, Save As and Delete buttons are enabled by comparing the
 * current selections with the selected bookmark's stored criteria, ignoring the parenthesized
 * values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.SphereOfInfluence;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    public sealed partial class SOI_Filter : UserControl
    {
        /// <summary>
        /// Resolved once from the service locator when the control is constructed; used on load to
        /// find the object type whose custom fields become extra filter rows.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// The view model that holds every selection and the bookmark list; most handlers use it
        /// without a null check, so the constructor must receive a non-null instance.
        /// </summary>
        private VMSOI _viewModel;
        /// <summary>
        /// Asked to refresh itself after the filter changes, through SaveFilterInfo.
        /// </summary>
        private SOI_Control _parentControl;

        /// <summary>
        /// Holds the id of the bookmark being deleted between the confirmation dialog opening and
        /// its callback, because DeleteBookmark receives only the routed event arguments; it is
        /// reset to empty after use.
        /// </summary>
        private string _bookmarkIdToDelete = string.Empty;

        public bool IsSaved;

        /// <summary>
        /// Set by DeleteBookmark so that the next bookmark selection change without an id keeps the
        /// current filters instead of clearing them; BookmarkListViewSelectionChanged resets it in
        /// that branch.
        /// </summary>
        private bool _fromDeleteAction;

        /// <summary>
        /// Both arguments are stored before InitializeComponent, so later handlers such as Loaded
        /// can already use them.
        /// </summary>
        public SOI_Filter(VMSOI viewModel, SOI_Control parentControl)
        {
            _viewModel = viewModel;
            _parentControl = parentControl;
            this.InitializeComponent();
        }

        /// <summary>
        /// Callback for NewSOIBookmarkCreatedMessage. It selects the bookmark at the given index
        /// and recomputes the button states. A negative index or a null list is ignored, and any
        /// exception, for example from an index past the end of the list, is swallowed.
        /// </summary>
        private void OnNewBookmarkCreatedMessage(int index)
        {
            try
            {
                if (_viewModel.DataBookmarks is not null && index >= 0)
                { 
                    _viewModel.SelectedBookmark = _viewModel.DataBookmarks[index];
                    EnableSaveAndSaveAsButtons();
                }                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wires selection tracking for the fixed list views. Relationship strength and therapeutic
        /// area are tracked only when their rows are shown. It then builds one button with a flyout
        /// for each custom attribute and sets the bookmark area's visibility from the view model's
        /// permission flags.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            RoleListView.Loaded += ListViewLoaded;
            InfluenceListView.Loaded += ListViewLoaded;
            AccountTypeListView.Loaded += ListViewLoaded;

            if (_viewModel.ShowRelationshipStrength)
            {
                RelationshipStrengthButton.Visibility = Visibility.Visible;
                RelationshipStrengthListView.Loaded += ListViewLoaded;
            }
            else
            { 
                RelationshipStrengthButton.Visibility = Visibility.Collapsed;
            }

            if (_viewModel.ShowTherapeuticArea)
            {
                TherapeuticAreaButton.Visibility = Visibility.Visible;
                TherapeuticAreaListView.Loaded += ListViewLoaded;
            }
            else
            {
                TherapeuticAreaButton.Visibility = Visibility.Collapsed;
            }

            var objectTypeId = _metadataProvider.GetDefaultObjectTypeId("affiliation__v", false);
            // Fills SOI_Utils.DataAffiliationCustomAttributes for this object type; the loop below
            // and GetFilterCriteria, Clear and SetBookmark all read that shared list.
            SOI_Utils.GetCustomFieldsInfo(objectTypeId);
            // Cleared first so that a repeated Loaded event rebuilds the custom rows instead of
            // adding duplicates.
            sectionCustomFields.Children.Clear();

            foreach (var item in SOI_Utils.DataAffiliationCustomAttributes)
            {
                var grid = new Grid();

                // Column layout: the label takes 3 parts and the selected value 2 parts of the
                // remaining width, and the chevron icon keeps its natural size.
                grid.ColumnDefinitions.AddAll(new ColumnDefinition()
                {
                    Width = new GridLength(3, GridUnitType.Star)
                },
                new ColumnDefinition()
                {
                    Width = new GridLength(2, GridUnitType.Star)
                }, new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                });

                var textBlock = new TextBlock()
                {
                    Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.FilterItemLabel),
                    Text = item.fieldLabel
                };

                Grid.SetColumn(textBlock, 0);
                grid.Children.Add(textBlock);

                var valueTextBlock = new TextBlock()
                {
                    Style = App.Current.Resources["SecondaryFillBodyTextBlockStyle"] as Style,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0)
                };

                Grid.SetColumn(valueTextBlock, 1);
                
                // Seeds the dictionary with the first picklist entry before any binding is made,
                // so the indexer paths below resolve to an existing entry. Fields that already
                // have a selection keep it across reloads.
                if (!_viewModel.SelectedAffiliationCustomFields.ContainsKey(item.fieldName))
                {
                    _viewModel.SelectedAffiliationCustomFields[item.fieldName] = item.DataPicklistEntriesWithAll.First();
                }

                // The indexer path is built from the field name, so this text block shows whatever
                // entry is stored for this field in SelectedAffiliationCustomFields.
                PropertyPath path = new PropertyPath("SelectedAffiliationCustomFields[" + item.fieldName + "]");
                Binding binding = new Binding()
                {
                    Mode = BindingMode.OneWay,
                    Path = path,
                    Source = _viewModel
                };
                valueTextBlock.SetBinding(TextBlock.TextProperty, binding);

                grid.Children.Add(valueTextBlock);

                var chevron = new FontIcon() { FontSize = 16, Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.FilterItemSecondaryControlAccessibilityFillEnabled), Glyph = "\uE974", VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(chevron, 2);
                grid.Children.Add(chevron);

                var flyout = new Flyout()
                {
                    Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.RightEdgeAlignedTop,
                    FlyoutPresenterStyle = App.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                    ShouldConstrainToRootBounds = false,
                    AreOpenCloseAnimationsEnabled = false
                };


                var customListView = new ListView()
                {
                    SelectionMode = ListViewSelectionMode.Single,
                    ItemsSource = item.DataPicklistEntriesWithAll,

                };
                customListView.Loaded += ListViewLoaded;

                PropertyPath propertyPath = new PropertyPath("SelectedAffiliationCustomFields[" + item.fieldName + "]");

                // Two-way, so choosing an item in the flyout list writes it back into the
                // dictionary, and resets made in code (Clear, SetBookmark) move the list's
                // selection.
                Binding listViewBinding = new Binding()
                {
                    Mode = BindingMode.TwoWay,
                    Path = propertyPath,
                    Source = _viewModel
                };
                // Because the list view also gets ListViewLoaded, each pick here triggers the same
                // button update and data reload as the fixed filters.
                customListView.SetBinding(Selector.SelectedItemProperty, listViewBinding);
                flyout.Content = customListView;

                var button = new DSButton()
                {
                    Style = Resources["SOIFilterItemButtonStyle"] as Style,
                    Content = grid,
                    Flyout = flyout
                };

                sectionCustomFields.Children.Add(button);
            }

            // Bookmark creation messages are listened for only when bookmarks are shown;
            // UserControl_Unloaded unregisters under the same condition.
            if(_viewModel.ShowBookmark)
            {
                AppMessage.NewSOIBookmarkCreatedMessage.Register(this, this.OnNewBookmarkCreatedMessage);
                this.splBookmark.Visibility = Visibility.Visible;
                BookmarkListView.Loaded += BookmarkListViewOnLoaded;

                if (_viewModel.BookmarkDeletable)
                {
                    this.btnBMDelete.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnBMDelete.Visibility = Visibility.Collapsed;
                }

                if (_viewModel.BookmarkEditable)
                {
                    this.btnBMSave.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnBMSave.Visibility = Visibility.Collapsed;
                }

                if (_viewModel.BookmarkCreatable)
                {
                    this.btnBMSaveAs.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnBMSaveAs.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                this.splBookmark.Visibility = Visibility.Collapsed;
                this.splBookmarkButtons.Visibility = Visibility.Collapsed;
                this.btnBMDelete.Visibility = Visibility.Collapsed;
                this.btnBMSave.Visibility = Visibility.Collapsed;
                this.btnBMSaveAs.Visibility = Visibility.Collapsed;
            }
            
            // Runs once after everything is built, so the bookmark buttons start in a state that
            // matches the current selections.
            EnableSaveAndSaveAsButtons();
        }

        /// <summary>
        /// Selection and unload handlers are attached each time the bookmark list loads and
        /// detached in BookmarkListViewUnloaded, which keeps one subscription for each load.
        /// </summary>
        private void BookmarkListViewOnLoaded(object sender, RoutedEventArgs e)
        {
            BookmarkListView.SelectionChanged += BookmarkListViewSelectionChanged;
            BookmarkListView.Unloaded += BookmarkListViewUnloaded;
        }

        /// <summary>
        /// Detaches the Loaded handlers added in UserControl_Loaded. Removing a handler that was
        /// never added, as for hidden rows, has no effect.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel.ShowBookmark)
            {
                AppMessage.NewSOIBookmarkCreatedMessage.UnRegister(this, this.OnNewBookmarkCreatedMessage);
            }

            RoleListView.Loaded -= ListViewLoaded;
            InfluenceListView.Loaded -= ListViewLoaded;
            AccountTypeListView.Loaded -= ListViewLoaded;
            RelationshipStrengthListView.Loaded -= ListViewLoaded; 
            TherapeuticAreaListView.Loaded -= ListViewLoaded;           
            BookmarkListView.Loaded -= BookmarkListViewOnLoaded;
        }

        /// <summary>
        /// The order matters: the selections are reset before the button states are compared with
        /// them, and the data reload comes last so it sees the cleared filter.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            Clear();
            EnableSaveAndSaveAsButtons();
            SaveFilterInfo();
        }

        /// <summary>
        /// Resets every filter to the entry at index 0 of its list. With clearBookmark false, the
        /// bookmark selection is left alone, so the bookmark selection handler can reset the fields
        /// and keep the bookmark the user just picked.
        /// </summary>
        private void Clear(bool clearBookmark = true)
        {
            if (_viewModel.DataBookmarks != null && _viewModel.DataBookmarks.Count > 0 && clearBookmark)
            {
                _viewModel.SelectedBookmark = _viewModel.DataBookmarks.First();
            }

            _viewModel.SelectedAffiliationRole = _viewModel.DataAffiliationRoleWithAll[0];
            _viewModel.SelectedAffiliationInfluence = _viewModel.DataAffiliationInfluenceWithAll[0];
            _viewModel.SelectedAccountRecordType = _viewModel.DataAccountRecordTypeWithAll[0];
            _viewModel.SelectedAffiliationRelationshipStrength = _viewModel.DataAffiliationRelationshipStrengthWithAll[0];
            _viewModel.SelectedAffiliationTherapeuticArea = _viewModel.DataAffiliationTherapeuticAreaWithAll[0];

            foreach (var item in SOI_Utils.DataAffiliationCustomAttributes)
            {
                _viewModel.SelectedAffiliationCustomFields[item.fieldName] = item.DataPicklistEntriesWithAll[0];
            }
        }

        /// <summary>
        /// Reloads the view model's data from index 0, notifies bindings that IsFilterDefined may
        /// have changed, and then refreshes the parent.
        /// </summary>
        private void SaveFilterInfo()
        {
            _viewModel.LoadDisplayData(0);
            _viewModel.RaisePropertyChanged("IsFilterDefined");
            _parentControl.RefreshPage();
        }

        /// <summary>
        /// Overwrites the selected bookmark's stored criteria with the current selections and saves
        /// it. Index 0 of the bookmark list is excluded; that is the entry Clear and DeleteBookmark
        /// fall back to.
        /// </summary>
        private void btnBMSave_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null && 
                BookmarkListView.ItemsSource != null && 
                BookmarkListView.SelectedIndex > 0 && 
                BookmarkListView.SelectedValue != null &&
                BookmarkListView.SelectedValue is MBookmark)
            {
                _viewModel.BookMarkFilterCriteria = GetFilterCriteria();
                MBookmark selectedMBookmark = BookmarkListView.SelectedValue as MBookmark;
                if (selectedMBookmark != null)
                {
                    selectedMBookmark.filter_criteria__v = _viewModel.BookMarkFilterCriteria;
                    _viewModel.SaveBookmark(selectedMBookmark);
                    EnableSaveAndSaveAsButtons();               
                }
            }
        }

        /// <summary>
        /// Puts the current criteria on the view model before raising the popup flag, so the
        /// criteria are already in place when the popup is shown.
        /// </summary>
        private void btnBMSaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.BookMarkFilterCriteria = GetFilterCriteria();
                _viewModel.DisplayBookmarkPopup = true;
            }
        }

        /// <summary>
        /// Serializes the current selections in a fixed order. The five built-in fields come first,
        /// each only when its IsFilter...Defined flag is true, followed by every custom attribute.
        /// FormatFilterCriteria then drops any entry whose key fails IsSomething.
        /// </summary>
        private string GetFilterCriteria()
        {
            var currentFilterCriteria = string.Empty;
            StringBuilder sb = new StringBuilder();

            if (_viewModel.IsFilterRoleDefined)
            {
                FormatFilterCriteria("role__v", _viewModel.SelectedAffiliationRole, ref sb);
            }

            if (_viewModel.IsFilterInfluenceDefined)
            {
                FormatFilterCriteria("influence__v", _viewModel.SelectedAffiliationInfluence, ref sb);
            }

            if (_viewModel.IsFilterRecordTypeDefined)
            {
                FormatFilterCriteria("object_type__v", _viewModel.SelectedAccountRecordType, ref sb);
            }

            if (_viewModel.IsFilterRelationshipStrengthDefined)
            {
                FormatFilterCriteria("relationship_strength__v", _viewModel.SelectedAffiliationRelationshipStrength, ref sb);
            }

            if (_viewModel.IsFilterTherapeuticAreaDefined)
            {
                FormatFilterCriteria("therapeutic_area__v", _viewModel.SelectedAffiliationTherapeuticArea, ref sb);
            }

            foreach (var item in SOI_Utils.DataAffiliationCustomAttributes)
            {
                FormatFilterCriteria(item.fieldName, _viewModel.SelectedAffiliationCustomFields[item.fieldName], ref sb);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored criteria of the selected bookmark, or empty when no bookmark with an
        /// id is selected. An empty result makes EnableSaveAndSaveAsButtons treat the state as "no
        /// bookmark".
        /// </summary>
        private string GetCurrentFilterCriteria()
        {
            if(_viewModel.SelectedBookmark?.id?.IsSomething() == true)
            {
                return _viewModel.SelectedBookmark.filter_criteria__v ?? String.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Appends one condition. When the key and value are equal, only the key is written.
        /// Otherwise the value goes in parentheses before the key, so role__v with Key "K1" and
        /// Value "High" gives "role__v::==::(High)K1;;". ParseFilterCriteriaKey and RemoveBetween
        /// both rely on this shape.
        /// </summary>
        private void FormatFilterCriteria(string fieldName, MyKeyValue keyValue, ref StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(fieldName) && keyValue.Key.IsSomething())
            {
                if (keyValue.Key.Equals(keyValue.Value))
                {
                    sb.Append(fieldName).Append("::==::").Append(keyValue.Key).Append(";;");
                }
                else
                {
                    sb.Append(fieldName).Append("::==::").Append("(").Append(keyValue.Value).Append(")").Append(keyValue.Key).Append(";;");
                }
            }
        }

        /// <summary>
        /// Deletion needs a selected bookmark with an id. The id is kept in a field, and
        /// DeleteBookmark is passed to the warning dialog as its action handler, so the removal
        /// happens only from that dialog.
        /// </summary>
        private void btnBMDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel?.SelectedBookmark?.id?.IsSomething() == true)
            {
                _bookmarkIdToDelete = _viewModel.SelectedBookmark.id;
                TortenexWarning ah = new TortenexWarning(MessageManager.getMessageCatalogWithDefault("CONFIRM_DELETE", "Common", "Are you sure?"), _viewModel.LabelDelete, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), new RoutedEventHandler(this.DeleteBookmark), null);
                ah.Show(sender);
            }
        }

        /// <summary>
        /// The selection handler is detached while the view model deletes the bookmark, so the list
        /// changes caused by the removal do not run the filter logic. Afterwards the first bookmark
        /// is selected, and _fromDeleteAction tells the no-id branch of the selection handler to
        /// keep the current filters.
        /// </summary>
        private void DeleteBookmark(object sender, RoutedEventArgs args)
        {
            if (!string.IsNullOrEmpty(_bookmarkIdToDelete))
            {
                BookmarkListView.SelectionChanged -= BookmarkListViewSelectionChanged;
                _viewModel.DeleteBookmark(_bookmarkIdToDelete);
                _bookmarkIdToDelete = string.Empty;
                BookmarkListView.SelectionChanged += BookmarkListViewSelectionChanged;
                _fromDeleteAction = true;
                _viewModel.SelectedBookmark = _viewModel.DataBookmarks.First();
                EnableSaveAndSaveAsButtons();                
            }
        }

        /// <summary>
        /// When a bookmark with an id is chosen, the fields are reset without touching the bookmark
        /// and its criteria are applied. Save is disabled because the selections now match what was
        /// stored. When the new selection has no id, the filters are cleared unless the change came
        /// from a delete. Both paths then update the button strip and reload the data.
        /// </summary>
        private void BookmarkListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_viewModel.SelectedBookmark?.id?.IsSomething() == true)
            {
                Clear(false);
                SetBookmark(((MBookmark)BookmarkListView.SelectedValue).filter_criteria__v);
                this.btnBMSave.IsEnabled = false;

                if (_viewModel.BookmarkCreatable)
                {
                    this.btnBMSaveAs.IsEnabled = true;
                }

                if (_viewModel.BookmarkDeletable)
                {
                    this.btnBMDelete.IsEnabled = true;
                }
            }
            else
            {
                if (!_fromDeleteAction)
                {
                    Clear(false);
                    EnableSaveAndSaveAsButtons();                    
                }
                else
                {
                    _fromDeleteAction = false;
                }

                this.btnBMSave.IsEnabled = false;
                this.btnBMDelete.IsEnabled = false;
            }

            CheckBkkmarkButtonVisibility();
            SaveFilterInfo();
        }

        /// <summary>
        /// Parses a criteria string back into the selections. Conditions are split on ";;" and each
        /// one on "::==::". A condition that does not give exactly two parts is skipped, and a
        /// field missing from the string keeps the value Clear(false) gave it. For example,
        /// "role__v::==::(High)K1;;" gives the field "role__v" and the key "K1".
        /// </summary>
        private void SetBookmark(string filterCriteria)
        {
            if (!string.IsNullOrEmpty(filterCriteria))
            {
                string[] conditions = filterCriteria.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);

                if (conditions != null && conditions.Length > 0)
                {
                    foreach (string condition in conditions)
                    {
                        string[] field = condition.Split(new string[] { "::==::" }, StringSplitOptions.RemoveEmptyEntries);
                        if (field != null && field.Length == 2)
                        {
                            var fieldName = field[0];
                            var key = ParseFilterCriteriaKey(field[1]);
                            // A key missing from a field's list falls back to that list's first
                            // entry through the FirstOrDefault overload that takes a default
                            // value. Names other than the five built-in fields are matched against
                            // the custom attributes, and unknown names are ignored.
                            switch (fieldName)
                            {
                                case "role__v":
                                    _viewModel.SelectedAffiliationRole = _viewModel.DataAffiliationRoleWithAll.FirstOrDefault(x => x.Key == key, _viewModel.DataAffiliationRoleWithAll[0]);
                                    break;
                                case "object_type__v":
                                    _viewModel.SelectedAccountRecordType = _viewModel.DataAccountRecordTypeWithAll.FirstOrDefault(x => x.Key == key, _viewModel.DataAccountRecordTypeWithAll[0]);
                                    break;
                                case "influence__v":
                                    _viewModel.SelectedAffiliationInfluence = _viewModel.DataAffiliationInfluenceWithAll.FirstOrDefault(x => x.Key == key, _viewModel.DataAffiliationInfluenceWithAll[0]);
                                    break;
                                case "relationship_strength__v":
                                    _viewModel.SelectedAffiliationRelationshipStrength = _viewModel.DataAffiliationRelationshipStrengthWithAll.FirstOrDefault(x => x.Key == key, _viewModel.DataAffiliationRelationshipStrengthWithAll[0]);
                                    break;
                                case "therapeutic_area__v":
                                    _viewModel.SelectedAffiliationTherapeuticArea = _viewModel.DataAffiliationTherapeuticAreaWithAll.FirstOrDefault(x => x.Key == key, _viewModel.DataAffiliationTherapeuticAreaWithAll[0]);
                                    break;
                                default:
                                    var attribute = SOI_Utils.DataAffiliationCustomAttributes.FirstOrDefault(x => fieldName.Equals(x.fieldName));
                                    if (attribute != null)
                                    {
                                        _viewModel.SelectedAffiliationCustomFields[fieldName] = attribute.DataPicklistEntriesWithAll.FirstOrDefault(x => key.Equals(x.Key), attribute.DataPicklistEntriesWithAll[0]);
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns empty for null or empty input.
        /// </summary>
        private string ParseFilterCriteriaKey(string value)
        {
            string keyValue = string.Empty;

            if (!string.IsNullOrEmpty(value))
            {
                // The key follows the last ")". A value that ends in ")" is taken whole as a key,
                // so "(High)K1" yields "K1" but "K1(x)" stays "K1(x)".
                if (value.Contains("(") && value.Contains(")") && !value.EndsWith(")"))
                {
                    int end = value.LastIndexOf(")");
                    keyValue = value.Substring(end + 1);
                }
                else
                {
                    keyValue = value;
                }
            }
            return keyValue;
        }

        /// <summary>
        /// Detaches itself together with the selection handler; BookmarkListViewOnLoaded attaches
        /// both again if the list loads again.
        /// </summary>
        private void BookmarkListViewUnloaded(object sender, RoutedEventArgs e)
        {
            BookmarkListView.Unloaded -= BookmarkListViewUnloaded;
            BookmarkListView.SelectionChanged -= BookmarkListViewSelectionChanged;
        }

        /// <summary>
        /// Shared handler for every filter list view. It reacts only when the sender's items source
        /// is a non-empty ObservableCollection&lt;MyKeyValue&gt;, and then it updates the bookmark
        /// buttons and reloads the data.
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = sender as ListView;

            if (listView is not null)
            {
                if(listView.ItemsSource is ObservableCollection<MyKeyValue> collection)
                {
                    if (collection.Count > 0)
                    {
                        EnableSaveAndSaveAsButtons();
                        SaveFilterInfo();
                    }
                }                
            }
        }

        /// <summary>
        /// Enables bookmark buttons by comparing the stored and current criteria after removing
        /// every parenthesized value, so only field names and keys count. For example,
        /// "role__v::==::(High)K1;;" becomes "role__v::==::K1;;". With a bookmark selected, Save is
        /// enabled only when the two differ and editing is allowed. With none selected, the stored
        /// criteria are empty, so Save As is enabled whenever any filter produces a condition.
        /// </summary>
        private void EnableSaveAndSaveAsButtons()
        {
            if (_viewModel.ShowBookmark)
            {
                var cfc = GetCurrentFilterCriteria();
                var fc = GetFilterCriteria();

                if (!string.IsNullOrEmpty(cfc))
                {
                    // The removal runs only when the first "(" comes before the first ")"; in
                    // every other case the string is compared unchanged.
                    if ((cfc.IndexOf("(") >= 0 && cfc.IndexOf(")") >= 0) && cfc.IndexOf("(") < cfc.IndexOf(")"))
                    {
                        cfc = RemoveBetween(cfc, '(', ')');
                    }
                }

                if (!string.IsNullOrEmpty(fc))
                {
                    if ((fc.IndexOf("(") >= 0 && fc.IndexOf(")") >= 0) && fc.IndexOf("(") < fc.IndexOf(")"))
                    {
                        fc = RemoveBetween(fc, '(', ')');
                    }
                }

                if (_viewModel?.SelectedBookmark?.id?.IsSomething() == true)
                {
                    if (_viewModel.BookmarkDeletable)
                    {
                        this.btnBMDelete.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btnBMDelete.Visibility = Visibility.Collapsed;
                    }

                    if (_viewModel.BookmarkEditable)
                    {
                        this.btnBMSave.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.btnBMSave.Visibility = Visibility.Collapsed;
                    }

                    if (_viewModel.BookmarkDeletable)
                    {
                        this.btnBMDelete.IsEnabled = true;
                    }

                    if (_viewModel.BookmarkCreatable)
                    {
                        this.btnBMSaveAs.IsEnabled = true;
                    }

                    if (cfc == fc)
                    {
                        this.btnBMSave.IsEnabled = false;
                    }
                    else
                    {
                        if (_viewModel.BookmarkEditable)
                        {
                            this.btnBMSave.IsEnabled = true;
                        }
                    }
                }
                else
                {
                    this.btnBMDelete.IsEnabled = false;
                    this.btnBMSave.IsEnabled = false;

                    // The stored criteria are empty here, so the two strings are equal only when
                    // the current selections produce no conditions.
                    if (cfc == fc)
                    {
                        this.btnBMSaveAs.IsEnabled = false;
                    }
                    else
                    {
                        this.btnBMSaveAs.IsEnabled = true;

                        this.btnBMDelete.Visibility = Visibility.Collapsed;
                        this.btnBMSave.Visibility = Visibility.Collapsed;
                    }
                }

                CheckBkkmarkButtonVisibility();
            }
        }

        /// <summary>
        /// Shows the button strip only when at least one of Save, Save As or Delete is both visible
        /// and enabled; otherwise the whole strip is collapsed.
        /// </summary>
        private void CheckBkkmarkButtonVisibility()
        {
            if ((this.btnBMSave.Visibility == Visibility.Visible && this.btnBMSave.IsEnabled) ||
                (this.btnBMSaveAs.Visibility == Visibility.Visible && this.btnBMSaveAs.IsEnabled) ||
                (this.btnBMDelete.Visibility == Visibility.Visible && this.btnBMDelete.IsEnabled))
            {
                this.splBookmarkButtons.Visibility = Visibility.Visible;
            }
            else
            {
                this.splBookmarkButtons.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Removes each segment from begin to the nearest following end, inclusive, using a lazy
        /// regex match. The characters are escaped with a backslash so that parentheses are matched
        /// literally. Null or empty input returns empty.
        /// </summary>
        private string RemoveBetween(string s, char begin, char end)
        {
            string criteria = string.Empty;

            if (!string.IsNullOrEmpty(s))
            {
                Regex regex = new Regex(string.Format("\\{0}.*?\\{1}", begin, end));
                criteria = regex.Replace(s, string.Empty);
            }

            return criteria;
        }

        /// <summary>
        /// Pairs with ListViewLoaded: removes both handlers it added, so a list view that loads
        /// again gets exactly one subscription.
        /// </summary>
        private void ListViewUnloaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;

            if(listView is not null)
            {
                listView.SelectionChanged -= ListViewSelectionChanged;
                listView.Unloaded -= ListViewUnloaded;
            }            
        }

        /// <summary>
        /// Attached to each filter list view's Loaded event; it subscribes that list view's
        /// selection changes to the shared update handler and arranges cleanup on unload.
        /// </summary>
        private void ListViewLoaded(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;

            if (listView is not null)
            {
                listView.SelectionChanged += ListViewSelectionChanged;
                listView.Unloaded += ListViewUnloaded;
            }
        }

        /// <summary>
        /// Limits the panel to 90% of the window height left after subtracting 115. For example, a
        /// window height of 815 leaves (815 - 115) * 0.9 = 630. If the control is 700 tall and the
        /// scroll viewer 500, the difference is 200, so MaxHeight becomes 625 and the scroll
        /// viewer's MaxHeight 425. Nothing changes when the control already fits or when the
        /// available height does not exceed the difference.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (App.Window.Bounds.Height > 115)
            {
                var layotHeightAvailable = (App.Window.Bounds.Height - 115) * 0.9;

                double ScrollViewerActualHeight = scrollViewer.ActualHeight;

                if (this.ActualHeight > layotHeightAvailable && this.ActualHeight > ScrollViewerActualHeight)
                {
                    var heightDiff = this.ActualHeight - ScrollViewerActualHeight;
                    if (layotHeightAvailable > heightDiff)
                    {
                        this.MaxHeight = layotHeightAvailable - 5;
                        scrollViewer.MaxHeight = layotHeightAvailable - heightDiff - 5;
                    }
                }
            }
        }
    }
}
