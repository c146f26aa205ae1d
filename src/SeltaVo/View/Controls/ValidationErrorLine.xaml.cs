/*
 * A one-line error display driven by the ErrorText dependency property. Its change callback copies
 * the text into the inner ErrorInfoLine and collapses the control when there is nothing to show.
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
    public sealed partial class ValidationErrorLine
      : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        public string ErrorText
        {
            // A null stored value reads back as an empty string.
            get => GetValue(ErrorTextProperty) as string ?? string.Empty;
            set => SetValue(ErrorTextProperty, value);
        }
        /// <summary>
        /// The change callback does not run for the default empty string, so until ErrorText is
        /// first set the control's visibility is whatever the XAML gives it.
        /// </summary>
        public static readonly DependencyProperty ErrorTextProperty = DependencyProperty.Register("ErrorText", typeof(string),
            typeof(ValidationErrorLine), new PropertyMetadata(string.Empty, ErrorTextChanged));

        private static void ErrorTextChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            if (depObj is not ValidationErrorLine lineCtrl)
                return;

            // A null value clears the inner text and collapses the control.
            if (args.NewValue is not string txt)
            {
                lineCtrl.ErrorInfoLine.InfoText = string.Empty;
                lineCtrl.Visibility = Visibility.Collapsed;
                return;
            }

            // Set and hide if we are blank
            lineCtrl.ErrorInfoLine.InfoText = txt;
            // The text is stored even when the control is collapsed.
            lineCtrl.Visibility = txt.IsSomething() ? Visibility.Visible : Visibility.Collapsed;
        }

        public ValidationErrorLine()
        {
            InitializeComponent();
        }
    }
}
