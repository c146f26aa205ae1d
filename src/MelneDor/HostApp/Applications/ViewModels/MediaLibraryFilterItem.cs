/*
 * Holds one filter category of a media library filter: a set of selectable values, a flyout built
 * in code that lists them, and a delegate through which selection changes are reported. Each value
 * in a collection assigned to FilterValues has its SelectionChanged pointed at this item, so
 * toggling that value invokes OnFilterValuesUpdated. The starting empty collection and values
 * added to a collection later are not wired this way. IsFilterPopupOpen is set before a flyout
 * opens and cleared by that flyout's Closed handler, which stops a second flyout opening while one
 * is showing.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Features;
using MelneDor.Common.Applications.Infrastructure;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class MediaLibraryFilterItem : ReactiveUI.ReactiveObject, IMediaLibraryFilterItem
    {
        /// <summary>
        /// Joins the field API name and the filter name with a pipe; with API name "A" and a null
        /// name the key is "A|", because string concatenation treats null as empty. The key is null
        /// only when neither part passes IsSomething.
        /// </summary>
        public string FilterKey
        {
            get
            {
                if (this.FilterFieldApiName.IsSomething() || this.FilterName.IsSomething())
                    return this.FilterFieldApiName + "|" + this.FilterName;

                return null;
            }
        }

        /// <summary>
        /// May be null; selectedValuesUpdated invokes it with no arguments.
        /// </summary>
        public MediaLibraryFilterItem.OnFilterValuesUpdatedDelegate OnFilterValuesUpdated { get; set; }
        private string _filterName;
        private string _filterFieldApiName;
        private bool _isFilterPopupOpen;
        private IMessageService _messageService;
        public bool IsFilterPopupOpen
        {
            get
            {
                return _isFilterPopupOpen;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref this._isFilterPopupOpen, value, "IsFilterPopupOpen");
            }
        }

        public string FilterName
        {
            get
            {
                return _filterName;
            }
            set
            {
                this.RaiseAndSetIfChangedTS(ref this._filterName, value, "FilterName");
            }
        }


        /// <summary>
        /// Counted again on each read. A null collection gives 0. No shown code raises a change
        /// notification for this property.
        /// </summary>
        public int SelectionCount => this.FilterValues != null ? this.FilterValues.Where(x => x.IsSelected).Count() : 0;

        /// <summary>
        /// Unlike FilterName, the setter stores the value without raising a property change.
        /// </summary>
        public string FilterFieldApiName
        {
            get => _filterFieldApiName;
            set
            {
                _filterFieldApiName = value;
            }
        }
        /// <summary>
        /// Set once in the constructor from the message catalog, with "No Results" as the fallback
        /// text.
        /// </summary>
        [ReactiveUI.Fody.Helpers.Reactive]
        public string NoResultsLabel { get; private set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsShowingNoResults { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public bool IsExpanded { get; set; }
        public Metadata.SeltaVo.Metadata.VaultObject.Field FieldDefn { get; set; }
        #region Filter Values
        private ObservableCollection<MediaLibraryFilterValue> _filterValues = new ObservableCollection<MediaLibraryFilterValue>();
        public ObservableCollection<MediaLibraryFilterValue> FilterValues
        {
            get
            {
                return _filterValues;
            }
            set
            {
                // A null collection skips the wiring and is stored as it is.
                if (value != null)
                {
                    foreach (var filterVals in value)
                    {
                        filterVals.SelectionChanged = this.selectedValuesUpdated;
                    }
                }

                this.RaiseAndSetIfChangedTS(ref this._filterValues, value, "FilterValues");
            }
        }
        #endregion Filter Values
        /// <summary>
        /// Each read of this property builds a new command around select.
        /// </summary>
        public RelayCommand<UIElement> SelectCommand => new RelayCommand<UIElement>(select);
        public MediaLibraryFilterItem(IMessageService messageService)
        {
            _messageService = messageService;
            NoResultsLabel = _messageService.GetMessageText("CLM_NO_RESULTS", MessageCatalogConstants.MSG_CAT_CLM, "No Results");
        }
        private void select(UIElement target)
        {
            // Returns at once while a flyout from an earlier call is still open.
            if (_isFilterPopupOpen) return;
            IsFilterPopupOpen = true;
            Flyout flyout = new Flyout();

            flyout.AreOpenCloseAnimationsEnabled = false;
            flyout.Placement = FlyoutPlacementMode.Left;
            // Each call builds a new Flyout, so the handler is attached here and removed again in
            // Popup_Closed.
            flyout.Closed += Popup_Closed;

            Grid grid = new Grid
            {
                Width = 375,
                MaxHeight = 500,
                Margin = new Thickness(1)
            };
            Border border = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Child = grid
            };
            // SelectionMode None keeps the ListView itself from tracking selection, so the
            // selected state lives only on each value's IsSelected.
            if (this.FilterValues.Any())
            {
                var listView = new ListView
                {
                    Style = Application.Current.Resources["FilterValuesListviewStyle"] as Style,
                    ItemsSource = this.FilterValues,
                    SelectionMode = ListViewSelectionMode.None,
                    ItemTemplate = Application.Current.Resources["FilterValueTemplate"] as DataTemplate,
                    ItemContainerStyle = Application.Current.Resources["FilterValueItemStyle"] as Style,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    BorderThickness = new Thickness(0),
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };
                grid.Children.Add(listView);
            }
            else
            {
                // With no values, the catalog text is shown in place of the list, and the grid
                // gets a fixed height of 154 so the flyout does not shrink to the height of one
                // line of text.
                var noFilterValuesLabel = _messageService.GetMessageText("CLM_NO_RESULTS", MessageCatalogConstants.MSG_CAT_CLM, "No Results");
                var textBlock = new TextBlock()
                {
                    Text = noFilterValuesLabel,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextWrapping = TextWrapping.NoWrap,
                    FontFamily = new Microsoft.UI.Xaml.Media.FontFamily("Segoe UI"),
                    FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
                    FontStyle = Windows.UI.Text.FontStyle.Italic,
                    FontSize = 14
                };
                grid.Children.Add(textBlock);
                grid.Height = 154;

            }
            flyout.Content = border;

            // When the target sits inside another flyout, its nearest FlyoutPresenter is set as
            // the pass-through element, so input still reaches that outer flyout while this one is
            // open.
            var flyoutPresenter = target.GetFirstAncestorOfType<FlyoutPresenter>();
            flyout.OverlayInputPassThroughElement = flyoutPresenter;

            // The flyout opens to the left of the target, as set by its placement.
            flyout.ShowAt(target as FrameworkElement);
        }
        private void Popup_Closed(object sender, object e)
        {
            // Clearing the flag lets the next select call open a new flyout.
            this.IsFilterPopupOpen = false;
            var flyout = sender as Flyout;
            flyout.Closed -= Popup_Closed;
        }

        /// <summary>
        /// Setting IsSelected on wired values may start their SelectionChanged callbacks, and
        /// through them OnFilterValuesUpdated.
        /// </summary>
        public void Reset()
        {
            foreach (var filterValue in FilterValues)
                filterValue.IsSelected = false;
        }

        private void selectedValuesUpdated()
        {
            // The null check and the null-conditional call both skip the invocation when no
            // handler is set.
            if (this.OnFilterValuesUpdated != null)
            {
                this.OnFilterValuesUpdated?.Invoke();
            }
        }
        /// <summary>
        /// DisposeResources is empty here, so this call only suppresses finalization unless a
        /// subclass overrides DisposeResources.
        /// </summary>
        public void Dispose()
        {
            this.DisposeResources();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeResources()
        {
        }

        /// <summary>
        /// The signature takes no parameters, so handlers learn only that some selection changed,
        /// not which value.
        /// </summary>
        public delegate void OnFilterValuesUpdatedDelegate();
    }
}
