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
      : global::Microsoft.UI.Xaml.Controls.UserControl,
      global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// Guards InitializeComponent so the markup loads only once.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        private bool _contentLoaded;

        /// <summary>
        /// The banner has no code behind; all content and bindings come from its markup.
        /// </summary>
        public ValidationErrorBanner()
        {
            InitializeComponent();
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            var resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/Controls/ValidationErrorBanner.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        /// <summary>
        /// No named elements or events are wired here; only the loaded flag is set.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public void Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, global::System.Object target)
        {
            return null;
        }
    }
}
