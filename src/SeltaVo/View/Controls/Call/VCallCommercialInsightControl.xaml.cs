/*
 * Shows one commercial insight of a call as a card. The card is built from page metadata once per
 * view model and cached in CallCommercialInsightsControlSection. When the DataContext changes, the
 * cached or newly built card is moved into MainGrid. While loaded, the control listens to its
 * parent list's ContainerContentChanging. When its own item container enters the recycle queue,
 * the card is detached, so the cached element is free to be attached by another control.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Metadata;
using SeltaVo.View.Call;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Views.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallCommercialInsightControl : UserControl
    {
        /// <summary>
        /// The view model the current card belongs to. It is compared by reference to skip needless
        /// rebuilds.
        /// </summary>
        private VMCommercialInsight _viewModel;
        /// <summary>
        /// The card currently inside MainGrid, or null when none is attached.
        /// </summary>
        private FrameworkElement _attachedChild;
        private ListViewBase _parentList;
        /// <summary>
        /// The list item hosting this control, matched against containers being recycled.
        /// </summary>
        private SelectorItem _container;

        public VCallCommercialInsightControl()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The container is looked up on every Loaded. The list is only looked up when no
            // subscription is held.
            _container = this.GetFirstAncestorOfType<SelectorItem>();
            if(_parentList == null)
            {
                _parentList = this.GetFirstAncestorOfType<ListViewBase>();
                if(_parentList != null)
                {
                    // Removing before adding keeps at most one subscription from this control.
                    _parentList.ContainerContentChanging -= OnContainerContentChanging;
                    _parentList.ContainerContentChanging += OnContainerContentChanging;
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if(_parentList != null)
            {
                _parentList.ContainerContentChanging -= OnContainerContentChanging;
                // Clearing the list lets the next Loaded find it and subscribe again.
                _parentList = null;
            }
        }

        private void OnContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            // Containers being filled with content are ignored; only recycling matters here.
            if (!args.InRecycleQueue)
                return;

            // The event fires for every container of the list, so only the one hosting this
            // control detaches the card.
            if (_container != null && args.ItemContainer == _container)
            {
                DetachChild();
            }
        }

        private void DetachChild()
        {
            if (_attachedChild != null)
            {
                // Once removed, the cached card has no parent and can be added to another grid.
                MainGrid.Children.Remove(_attachedChild);
                _attachedChild = null;
            }
        }

        private FrameworkElement BuildPage(VMCommercialInsight vmCommercialInsight)
        {
            if (vmCommercialInsight == null ||
                vmCommercialInsight.CallReport == null )
                return null;

            // A view model already built for returns the same element. That element may still sit
            // in another panel, which the DataContext handler deals with.
            if (CallCommercialInsightsControlSection.CachedCommercialInsightPageElements.TryGetValue(vmCommercialInsight, out FrameworkElement cachedPage))
            {
                return cachedPage;
            }
            // Keyed by field name. A later field with the same name replaces an earlier one,
            // including added fields over regular ones.
            Dictionary<string, VMField> vmFieldDictionary = new Dictionary<string, VMField>();
            TortenexPage tortenexPage = TortenexPageBuilder.CreateTortenexPage(vmCommercialInsight, null);
            ItemsControl contentSource = new ItemsControl{ DataContext = vmCommercialInsight };
            
            foreach (var vSection in tortenexPage.VSections)
            {
                // Collapsed sections and sections that build no content are skipped, and their
                // fields stay out of the dictionary.
                if (vSection.ToRender() == Visibility.Collapsed)
                    continue;
                vSection.DataContext = vmCommercialInsight;
                var vSectionContent = vSection.BuildSection(new Thickness(0), vmCommercialInsight, false);

                if (vSectionContent == null)
                {
                    continue;
                }
                foreach (VMField vmField in vSection.VMFields)
                {
                    vmFieldDictionary[vmField.DescribeControl.DefnField.Name] = vmField;
                }
               
                foreach (VMField vmField in vSection.AddedVMFields)
                {
                    vmFieldDictionary[vmField.DescribeControl.DefnField.Name] = vmField;
                }
               
                contentSource.Items.Add(vSectionContent);
                
            }
            
            vmCommercialInsight.SetVMFields(vmFieldDictionary, false);
            Grid container = new Grid()
            {
                Padding = vmCommercialInsight.IsViewMode() ? new Thickness(16, 0, 16, 16) : new Thickness(16, 16, 16, 0),
                Style = Microsoft.UI.Xaml.Application.Current.Resources["GridCardSurfaceStyle"] as Style,
            };
            // Column 0 takes the remaining width. Column 1 sizes to the delete button and is empty
            // when there is none.
            container.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(90, GridUnitType.Star),
            });
            container.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(0, GridUnitType.Auto),
            });
            Grid.SetColumn(contentSource, 0);
            container.Children.Add(contentSource);
            if(vmCommercialInsight.IsEditMode() && vmCommercialInsight.IsEditable())
            {
                // The delete button appears only in editable edit mode, and only for a new record
                // or when the describe result marks commercial_insight__v deletable. A missing
                // describe result counts as not deletable.
                if((vmCommercialInsight.VMState == eObjectState.NEW ||  ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult("commercial_insight__v", null)?.Deletable == true))
                {
                    DSButton deleteButton = new DSButton()
                    {
                        DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Default,
                        DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.Icon,
                        DSIconType = Tortenex.CrmDesktop.Common.Features.DSIconType.Delete,
                        Tag = container,
                        Margin = new Thickness(16, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Top,
                        Command = vmCommercialInsight.CallReport.CommandRemoveCommercialInsight,
                        CommandParameter = vmCommercialInsight
                    };
                    container.Children.Add(deleteButton);
                    Grid.SetColumn(deleteButton, 1);
                }
            }
            // The built page object is cached together with the card.
            CallCommercialInsightsControlSection.CacheCommercialInsightPage(vmCommercialInsight, container, tortenexPage);
            return container;
        }

        private void VCallCommercialInsightControl_OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            // Nothing is rebuilt when the same view model is set again and its card is still in
            // MainGrid.
            if (ReferenceEquals(_viewModel, DataContext) &&
                _attachedChild is not null &&
                MainGrid.Children.Contains(_attachedChild))
            {
                return;
            }
            _viewModel = DataContext as VMCommercialInsight;
            DetachChild();
            var childElement = BuildPage(_viewModel);
            if (childElement is not null)
            {
                // A cached card can still be a child of another panel. An element can have only
                // one parent, so it is taken out of that panel before being added here.
                if (childElement.Parent is Panel parent)
                    parent.Children.Remove(childElement);
                MainGrid.Children.Add(childElement);
                _attachedChild = childElement;
                this.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed when there is no view model, or it has no call report, since BuildPage
                // then returns null.
                this.Visibility = Visibility.Collapsed;
            }
        }
    }
}
