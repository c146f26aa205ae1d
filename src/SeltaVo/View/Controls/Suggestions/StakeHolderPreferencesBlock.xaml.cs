/*
 * A page whose code-behind only loads its XAML markup, so its layout, bindings and any behavior
 * come from that markup rather than from code here.
 */
using CommunityToolkit.WinUI.Animations;
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System.Threading.Tasks;
using SeltaVo.Common;
using SeltaVo.Models;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;

public sealed partial class StakeHolderPreferencesBlock : Page {
	public StakeHolderPreferencesBlock() {
		// Loading the markup here creates the named elements the page declares.
		InitializeComponent();
	}
}
