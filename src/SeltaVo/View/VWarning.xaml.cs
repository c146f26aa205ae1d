/*
 * A warning page that hosts itself in its own Popup on the app's XamlRoot. The popup's open state
 * is bound two-way to the view model's IsPopupOpen, so the view model shows and hides it. Callers
 * read or clear the password box, and pressing Enter there runs the unlock button's command when
 * it can execute. The page is sized to the window's bounds once, at construction.
 */
using CommonServiceLocator;
using Microsoft.UI;
using Microsoft.UI.Input;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.ViewModel;
using SeltaVo.Sync;
using Windows.System;
using SeltaVo;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.View
{
    public sealed partial class VWarning : Page
    {
        private VMWarning _vm;

        public VMWarning VM { get { return _vm; } }
        public Popup WarningPopup { get; set; }

        public VWarning(VMWarning viewmodel)
        {
            InitializeComponent();
            WarningPopup = new Popup { XamlRoot = App.XamlRoot };
            WarningPopup.Child = this;
            WarningPopup.DataContext = viewmodel;
            DataContext = viewmodel;
            _vm = viewmodel;
            // The two-way binding lets the view model open or close the popup, and also updates
            // IsPopupOpen when the popup closes.
            Binding pop = new Binding { Path = new PropertyPath("IsPopupOpen"), Mode = BindingMode.TwoWay };
            WarningPopup.SetBinding(Popup.IsOpenProperty, pop);
            SetLayout();
        }

        public string getTextBoxContents()
        {
            return WarningTextBox.Password;
        }

        public void ClearPassworkTextBox()
        {
            WarningTextBox.Password = String.Empty;
        }

        private void TextBoxKeyUp(object sender, KeyRoutedEventArgs e)
        {
            // Enter acts like the unlock button, passing the page itself as the command parameter
            // so the command can read the password.
            if (e.Key.Equals(VirtualKey.Enter))
            {
                if (ButtonUnlock.Command.CanExecute(this))
                {
                    ButtonUnlock.Command.Execute(this);
                }
            }
        }

        private void SetLayout()
        {
            // The size is taken once, so later window resizes are not followed.
            border.Width = App.Window.Bounds.Width;
            border.Height = App.Window.Bounds.Height;
        }
    }
}
