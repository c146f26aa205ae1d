/*
 * User control that creates its own view model and exposes a settable background brush defaulting
 * to an application resource.
 */
namespace SeltaVo.View.Controls {

    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Media;
    using global::System;
    using SeltaVo.ViewModel;
    
    
    public sealed partial class PagingCtrl : global::Microsoft.UI.Xaml.Controls.UserControl {
        
        /// <summary>
        /// Created with the control; only this class can replace it.
        /// </summary>
        public SeltaVo.ViewModel.VMPagingCtrl VM {
            get;
            private set;
        } = new SeltaVo.ViewModel.VMPagingCtrl();
        
        /// <summary>
        /// The "as" cast yields null if that resource is not a SolidColorBrush.
        /// </summary>
        public global::Microsoft.UI.Xaml.Media.SolidColorBrush BackgroundColor {
            get;
            set;
        } = global::Microsoft.UI.Xaml.Application.Current.Resources["Undefined_Grey"] as global::Microsoft.UI.Xaml.Media
            .SolidColorBrush;
        public PagingCtrl() {
            // Field initializers above have already run here.
            this.InitializeComponent();
        }
    }
}
