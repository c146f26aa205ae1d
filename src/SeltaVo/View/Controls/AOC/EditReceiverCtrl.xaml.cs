/*
 * Content of a popup for editing a receiver. SetDataContext must be called with the view model
 * before the control is used: it points the view model's cancel and save commands at this
 * control's handlers, then binds the view model. Both handlers close the popup, and Save first
 * calls the view model's Save.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Interfaces;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.AOC
{
    public sealed partial class EditReceiverCtrl : Microsoft.UI.Xaml.Controls.UserControl
    {
        VMFlyoutReceiverEdit _vm;
        Popup _flyout;
        public EditReceiverCtrl(Popup flyout)
        {
            this.InitializeComponent();
            _flyout = flyout;
            // Sized once to the window's bounds at construction; a later window resize does not
            // change these values.
            this.Height = App.Window.Bounds.Height;
            this.Width = App.Window.Bounds.Width;
        }

        internal void SetDataContext(VMFlyoutReceiverEdit vm)
        {
            _vm = vm;
            // Replaces any commands already on the view model, so the bound buttons run this
            // control's handlers.
            _vm.Commandcancel__v = new CommunityToolkit.Mvvm.Input.RelayCommand(Cancel);
            _vm.Commandsave__v = new CommunityToolkit.Mvvm.Input.RelayCommand(Save);
            DataContext = _vm;
        }

        void Cancel()
        {
            if (_flyout != null)
                _flyout.IsOpen = false;

        }

        void Save()
        {
            _vm.Save();
            // The view model's Save runs before the popup closes, and a null popup only skips the
            // close.
            if (_flyout != null)
                _flyout.IsOpen = false;
        }
    }
}
