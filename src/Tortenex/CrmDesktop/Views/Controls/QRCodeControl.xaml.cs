/*
 * Code-behind for a XAML control whose constructor only loads its markup through
 * InitializeComponent.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using QRCoder;
using SeltaVo.Settings;

namespace Tortenex.CrmDesktop.Views.Controls;

public partial class QRCodeControl
{
	public QRCodeControl()
	{
		InitializeComponent();
	}
}
