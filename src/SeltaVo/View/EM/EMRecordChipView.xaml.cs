/*
 * Code-behind for a chip view whose data context is a selector chip; the rounding and icon sizes
 * for binding are derived from LineHeight.
 */
using System.Reactive;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Views;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM;

public sealed partial class EMRecordChipView
{
    public IEMRecordSelectorChip Chip => (IEMRecordSelectorChip)DataContext;

    public double LineHeight { get; set; } = 32;
    public CornerRadius CornerRadiusForLineHeight => new CornerRadius(LineHeight / 2);
    /// <summary>
    /// With the default of 32, the corner radius is 16 and the icon diameter is 26.
    /// </summary>
    public double IconDiameterForLineHeight => LineHeight - 6;

    public EMRecordChipView()
    {
        InitializeComponent();
        DataContextChanged += (s, e) => Bindings.Update();
    }
}
