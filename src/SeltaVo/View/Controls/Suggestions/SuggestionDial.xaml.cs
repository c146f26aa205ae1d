/*
 * A dial control whose code-behind only loads its XAML, so what it shows comes entirely from the
 * markup and its bindings.
 */
using CommunityToolkit.WinUI.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions {
    public sealed partial class SuggestionDial : UserControl {
        public SuggestionDial() {
            InitializeComponent();
        }
    }
}
