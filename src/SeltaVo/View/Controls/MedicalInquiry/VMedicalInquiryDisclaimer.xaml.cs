/*
 * Builds the disclaimer control from its XAML and binds it to the supplied view model by making
 * that view model its DataContext.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Reactive.Disposables;
using SeltaVo.ViewModel.MedicalInquiry;

namespace SeltaVo.View.Controls.MedicalInquiry
{
    public sealed partial class VMedicalInquiryDisclaimer
    {
        public VMedicalInquiryDisclaimer(VMMedicalInquiryDisclaimer vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
        }
    }
}
