/*
 * Hosts the call-objective editing UI for a call report. The constructor builds a
 * VMCallObjectivesCtrl from the report's CallObjectives and makes it the DataContext, so the
 * bindings declared in XAML resolve against that view model.
 */
using Tortenex.CrmDesktop.Common.Core;
using Tortenex.CrmDesktop.ViewModels;
using Microsoft.UI.Xaml;

using Microsoft.UI.Xaml.Controls;

using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Result;
using SeltaVo.ViewModel;
using SeltaVo.View.Utility;
using SeltaVo.View.Dialog;
using Microsoft.UI.Xaml.Media.Imaging;

using Microsoft.UI;
using Microsoft.UI.Text;
using ReactiveUI;
using System.Reactive.Disposables;
using SeltaVo.View.EM;
using SeltaVo.ViewModel.Shared;
using Microsoft.UI.Xaml.Documents;

using SeltaVo.ViewModel.EM;
using Metadata;
using Windows.Foundation;
using SeltaVo.Util;
using PInvoke;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallObjectiveEdit : UserControl
    {
        /// <summary>
        /// Holds the same instance that is assigned as DataContext, so code-behind and bindings
        /// work on one object.
        /// </summary>
        internal VMCallObjectivesCtrl ViewModel;
        public VCallObjectiveEdit(VMCallReport callReport)
        {
            InitializeComponent();
            // Created after InitializeComponent; bindings pick it up once DataContext is assigned
            // on the next line.
            ViewModel = new VMCallObjectivesCtrl(callReport.CallObjectives);
            this.DataContext = ViewModel;
        }
    }
}
