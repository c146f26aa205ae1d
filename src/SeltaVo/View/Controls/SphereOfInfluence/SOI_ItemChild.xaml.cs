/*
 * Code-behind for an item whose DataContext is an SOI_Affiliation. It copies its own selection
 * state into that view model's ShowSelected flag and re-raises clicks from its XAML as two events.
 * A click on the item goes out through ChildClickEvent with this control as sender, while a click
 * on a name hyperlink goes out through OnChildNameTapped with the hyperlink itself as sender.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Globalization.DateTimeFormatting;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Controls;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.ViewModel.SphereOfInfluence;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    /// <summary>
    /// Same shape as RoutedEventHandler, so handlers get the sender and the routed args unchanged.
    /// </summary>
    public delegate void ChildNameTapped(object sender, RoutedEventArgs e);
    
    public sealed partial class SOI_ItemChild : UserControl
    {
        private bool isSelected;
        
        public event ChildNameTapped OnChildNameTapped;
        public event RoutedEventHandler ChildClickEvent;
        
        /// <summary>
        /// Exposes the inner ItemChildButton from the XAML so outside code can anchor popups to
        /// this item.
        /// </summary>
        public FrameworkElement SOIEditPlacementTarget 
        {
            get
            {
                return ItemChildButton;
            }
        }
        
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Writes ShowSelected only when the value actually changes, so setting the same
                // value twice leaves the view model alone; the setter assumes DataContext is an
                // SOI_Affiliation.
                if (isSelected != value)
                {
                    isSelected = value;
                    if (isSelected) 
                    {
                        (DataContext as SOI_Affiliation)!.ShowSelected = true;
                    }
                    else
                    {
                        (DataContext as SOI_Affiliation)!.ShowSelected = false;
                    }
                }
            }
        }


        private SOI_Affiliation ViewModel
        {
            get { return DataContext as SOI_Affiliation; }
        }
        public SOI_ItemChild()
        {
            this.InitializeComponent();
        }
        
        private void SOIItemChild_OnClick(object sender, RoutedEventArgs e)
        {
            // Passes this control, not the inner button, as sender, so listeners can tell which
            // item was clicked.
            ChildClickEvent?.Invoke(this, e);
        }

        /// <summary>
        /// All the name hyperlinks in the XAML share this handler, whichever layout grid they sit
        /// in.
        /// </summary>
        private void ChildNameButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Forwards the original sender, the tapped hyperlink, unlike ChildClickEvent.
            if (OnChildNameTapped != null)
            {
                OnChildNameTapped(sender, e);
            }
        }
    }
}
