/*
 * Code-behind for a popup user control that loads its markup when constructed and exposes a
 * settable VMCycleView through VM.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Runtime.CompilerServices;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class CycleSelectionPopup : UserControl
    {
        /// <summary>
        /// Plain auto-property that raises no change notification when it is reassigned.
        /// </summary>
        public VMCycleView VM { get; set; }

        public CycleSelectionPopup()
        {
            this.InitializeComponent();
        }
    }
}
