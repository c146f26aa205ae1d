/*
 * Code-behind for an edit-mode control that only loads its XAML layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSampleOtherForEdit : UserControl
    {
        public VCallSampleOtherForEdit()
        {
            this.InitializeComponent();
        }

       
    }
}
