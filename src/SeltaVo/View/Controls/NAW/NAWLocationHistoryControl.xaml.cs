using System.CodeDom.Compiler;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.ViewModel.NAW;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Common.Services;
namespace SeltaVo.View.Controls.NAW;
//
// * @description Control For Location history grid in Create Pharmacy UI
// 

public sealed partial class NAWLocationHistoryControl : UserControl
{
    /// <summary>
    /// Hosts the location history grid; all content and bindings come from the XAML, so the
    /// constructor only loads it.
    /// </summary>
    public NAWLocationHistoryControl()
    {
        this.InitializeComponent ();
    }
}
