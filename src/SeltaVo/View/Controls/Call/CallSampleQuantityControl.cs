/*
 * Part of the call sample quantity control, exposing the numeric keypad it uses as NumberPad,
 * which only this class can assign.
 */
namespace SeltaVo.View.Controls.Call
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using SeltaVo.Model;
    using SeltaVo.View.Utility;
    using SeltaVo.ViewModel;
    using Windows.System;
    public sealed partial class CallSampleQuantityControl : UserControlBase
    {
        public ExtCtrNumber NumberPad { get; private set; }
    }
}
