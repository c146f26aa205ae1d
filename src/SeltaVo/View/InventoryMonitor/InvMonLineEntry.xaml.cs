/*
 * Hosts a DataEntryPage for the currently selected line of a mass-data-entry view. The constructor
 * sets the DataContext to the selected item and subscribes to the page's navigation event, which
 * moves the view's selection up or down. Render rebuilds the hosted panel for the current
 * selection and adds the line information list. UpdateUpDownButtons copies the view's CanMoveUp
 * and CanMoveDown onto the panel. CleanUp unsubscribes, cleans up the page and clears both
 * references, so no other member can be used after it.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.View.InventoryMonitor
{
    internal sealed partial class InvMonLineEntry : UserControl
    {
        DataEntryPage _dataEntryPage;
        IMassDataEntry _view = null;

        public InvMonLineEntry(DataEntryPage dataEntryPage, IMassDataEntry view)
        {
            this.InitializeComponent();
            _view = view;
            DataContext = _view.GetSelectedItem();
            _dataEntryPage = dataEntryPage;
           
            // This subscription is removed only in CleanUp. Until then the page keeps this control
            // referenced.
            _dataEntryPage.EventNavigation += new EventHandler<EventArgsGeneric>(DataEntryPage_EventNavigation);
        }


        private void DataEntryPage_EventNavigation(object sender, EventArgsGeneric e)
        {
            // A paramInt of -1 means move up. Any other value moves down.
            if (e.paramInt == -1)
            {
                _view.MoveUp();
            }
            else
            {
                _view.MoveDown();
            }
        }

       
        public void CleanUp()
        {
            if (null != _dataEntryPage)
            {
                _dataEntryPage.EventNavigation -= new EventHandler<EventArgsGeneric>(DataEntryPage_EventNavigation);
                _dataEntryPage.Cleanup();
            }
            _dataEntryPage = null;
            _view = null;
        }
        
        public void TriggerLineChangeAccept()
        {
            // Asks the hosted panel to accept a number that is being typed but not yet committed.
            // The Child is treated as an ExtPanel.
            if(this.LineEntry.Child != null)
                (this.LineEntry.Child as ExtPanel).AcceptNumberValue();
        }
        private static void addLine(StackPanel stackPanel)
        {
            // The separator is skipped while the panel is empty, so no border appears above the
            // first entry.
            if(stackPanel.Children.Count > 0)
                stackPanel.Children.Add(new Border() { BorderBrush = Application.Current.Resources["ColorD"] as SolidColorBrush, Margin = new Thickness(0, 10, 0, 4), BorderThickness = new Thickness(1)});
            
        }

        private void ProductInfo_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Product info is shown only for a line with a product. It relies on _view being a
            // ViewInvMonLine.
            if (DataContext is VMInvMonLine && (DataContext as VMInvMonLine).Product != null) 
            {
                ViewModel.InventoryMonitor.VMInvMonLine line = (ViewModel.InventoryMonitor.VMInvMonLine)DataContext;

                Model.MProduct prod = line.Product;
                (_view as ViewInvMonLine).ShowProductInfo(prod);

            }
        }

        internal void Render()
        {
            // The old panel is detached before the DataContext moves to the new selection and the
            // page renders again.
            LineEntry.Child = null;
            DataContext = _view.GetSelectedItem();
            LineEntry.Child = _dataEntryPage.Render(_view);

            //Add additional infos
            if (LineEntry.Child is ExtPanel && DataContext != null && DataContext is VMInvMonLine)
            {
                ExtPanel parent = (ExtPanel)LineEntry.Child;
                // Cleared on every Render so repeated renders do not stack several line
                // information lists.
                parent.panelExtraInfo.Children.Clear();

                ItemsControl itemsControl = new ItemsControl();
                VMInvMonLine line = (VMInvMonLine)DataContext;
                itemsControl.ItemsSource = line.LineInformation;
                itemsControl.ItemTemplateSelector = Resources["LineInfoTemplateSelector"] as DataTemplateSelector;
                
                parent.panelExtraInfo.Children.Add(itemsControl);

                Binding visibilityBinding = new Binding()
                {
                    Path = new PropertyPath("LineInformation.Count"),
                    Converter = new CountToVisibility()
                };
                // This binding resolves against the line DataContext, so the panel's visibility
                // follows the number of LineInformation entries through CountToVisibility.
                parent.panelExtraInfo.SetBinding(VisibilityProperty, visibilityBinding);
            }
        }

        internal void UpdateUpDownButtons()
        {
            if(this.LineEntry.Child != null)
            {
                (this.LineEntry.Child as ExtPanel).MoveDown = _view.CanMoveDown();
                (this.LineEntry.Child as ExtPanel).MoveUp = _view.CanMoveUp();
            }
        }
    }
}
