/*
 * Shows the account-delta zoom tile and asks its account-delta data context to clean up when the
 * tile unloads.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.CodeDom.Compiler;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPZoomTileAccountDelta : UserControl
    {
        public HPZoomTileAccountDelta()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This does nothing when DataContext is not account-delta data, and it logs any Cleanup
        /// exception instead of letting it escape.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                (this.DataContext as SeltaVo.ViewModel.HomePage.HPDataAccountDelta)?.Cleanup();
            }
            catch (Exception ex)
            {
                Service.Logger.WriteException("TortenexObservableObject:UserControl_Unloaded", ex);
            }
        }
    }
}
