/*
 * A WinUI control that draws a bar made of two parts, a normal part and an urgent part. Each
 * part's width is a dependency property. A change to either width re-runs SetCornerRadius, which
 * rounds only the outer ends of the combined bar.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Suggestions;

public sealed partial class PercentageBarGraph : UserControl
{
    public double TotalBarWidth
    {
        get { return (double)GetValue(TotalWidth); }
        set { SetValue(TotalWidth, value); }
    }

    /// <summary>
    /// This runs when NormalPercentageWidth changes, through the callback registered on
    /// NormalWidth.
    /// </summary>
    private void UpdateOnNormalWidth()
    {
        SetCornerRadius();
    }

    public double NormalPercentageWidth
    {
        get { return (double)GetValue(NormalWidth); }
        set { SetValue(NormalWidth, value); }
    }

    private void UpdateOnUrgentWidth()
    {
        SetCornerRadius();
    }

    /// <summary>
    /// Example: Normal 30 and Urgent 20 round the left corners of borderNormal (8,0,0,8) and the
    /// right corners of borderUrgent. Normal 30 and Urgent 0 round all four corners of
    /// borderNormal. If neither width is above zero, no radius changes.
    /// </summary>
    private void SetCornerRadius()
    {
        if (NormalPercentageWidth > 0 && UrgentPercentageWidth > 0)
        {
            borderNormal.CornerRadius = new CornerRadius(8, 0, 0, 8);
            borderUrgent.CornerRadius = new CornerRadius(0, 8, 8, 0);
        }
        else
        {
            if (NormalPercentageWidth > 0)
            {
                borderNormal.CornerRadius = new CornerRadius(8);
            }
            else
            {
                if (UrgentPercentageWidth > 0)
                {
                    borderUrgent.CornerRadius = new CornerRadius(8);
                }
            }
        }
    }
    /// <summary>
    /// The default is 150. No change callback is registered, so setting this width never updates
    /// the corner radii.
    /// </summary>
    public static readonly DependencyProperty TotalWidth =
        DependencyProperty.Register("TotalBarWidth", typeof(double), typeof(PercentageBarGraph),
            new PropertyMetadata(150.0));

    /// <summary>
    /// The default is 50. The callback runs only when the value changes, so the default on its own
    /// never calls SetCornerRadius.
    /// </summary>
    public static readonly DependencyProperty NormalWidth =
        DependencyProperty.Register("NormalPercentageWidth", typeof(double), typeof(PercentageBarGraph),
            new PropertyMetadata(50.0, (d, _) => ((PercentageBarGraph)d).UpdateOnNormalWidth()));


    public double UrgentPercentageWidth
    {
        get { return (double)GetValue(UrgentWidth); }
        set { SetValue(UrgentWidth, value); }
    }
    public static readonly DependencyProperty UrgentWidth =
        DependencyProperty.Register("UrgentPercentageWidth", typeof(double), typeof(PercentageBarGraph),
            new PropertyMetadata(50.0, (d, _) => ((PercentageBarGraph)d).UpdateOnUrgentWidth()));

    public PercentageBarGraph()
    {
        InitializeComponent();
    }
}
