/*
 * Code-behind for a split-order field item that does no more than load its XAML layout in the
 * constructor; its DataContextChanged handler takes no action.
 */
using CommunityToolkit.WinUI.UI.Animations;
using Metadata.SeltaVo.Metadata;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Views;

namespace SeltaVo.View.Controls.OrderManagement
{
    public sealed partial class NewSpiltFieldItem : UserControl
    {

        public NewSpiltFieldItem()
        {
            InitializeComponent();

        }

        private void ContentPresenter_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {


        }
    }
}
