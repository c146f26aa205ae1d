using Windows.Foundation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
 
namespace SeltaVo.View.Controls.Scheduler;

/// <summary>
/// Copy to call cycle view
/// </summary>
public sealed partial class CopyToCallCycleView
{
	/// <summary>
	/// The code builds the XAML content only. The call cycle list has no items source set here.
	/// </summary>
	public CopyToCallCycleView()
	{
		InitializeComponent();
	}
}
