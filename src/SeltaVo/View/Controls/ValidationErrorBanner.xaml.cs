/*
 * A sealed user control, marked for generated bindable custom properties, whose constructor only
 * loads its markup and adds no behaviour of its own.
 */
using System;
using System.CodeDom.Compiler;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using WinRT;

namespace SeltaVo.View.Controls
{
    [WinRT.GeneratedBindableCustomProperty()]
    public sealed partial class ValidationErrorBanner
      : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// The banner has no code behind; all content and bindings come from its markup.
        /// </summary>
        public ValidationErrorBanner()
        {
            // Loads the compiled markup and builds its element tree; without this call the control
            // would render empty and any bindings it declares would never be set up.
            InitializeComponent();
        }
    }
}
