/*
 * Places a today marker and a SafeZone band along a horizontal bar whose width stands for the span
 * from StartDate to EndDate. Changes to EndDate or MaxBarWidth go through UpdateScoreDispatcher to
 * UpdateScore, which turns the elapsed fraction of the period into left margins.
 * WedgeDisplayToggle only swaps which marker elements are visible. UnderReached and OverReached
 * are percentages of the bar width that size the band on each side of the marker, and changing
 * them or StartDate does not start a recalculation.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.View.Controls.MCCP
{
  public sealed partial class MCCPStatusTodayBar : UserControl
  {
    public MCCPStatusTodayBar()
    {
      this.InitializeComponent();

      txtToday.Text = MessageManager.getMessageCatalogWithDefault(
        "TODAY", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Today");
    }
    public int UnderReached
    {
      get { return (int)GetValue(UnderReachedToggleProperty); }
      set { SetValue(UnderReachedToggleProperty, value); }
    }
    /// <summary>
    /// Registered under the name UnderReached. The value is read as a percentage of MaxBarWidth, so
    /// 25 means a quarter of the bar.
    /// </summary>
    public static readonly DependencyProperty UnderReachedToggleProperty =
      DependencyProperty.Register("UnderReached", typeof(int), typeof(MCCPStatusTodayBar), new PropertyMetadata(0));
    public int OverReached
    {
      get { return (int)GetValue(OverReachedToggleProperty); }
      set { SetValue(OverReachedToggleProperty, value); }
    }
    public static readonly DependencyProperty OverReachedToggleProperty =
      DependencyProperty.Register("OverReached", typeof(int), typeof(MCCPStatusTodayBar), new PropertyMetadata(0));
    public bool WedgeDisplayToggle
    {
      get { return (bool)GetValue(WedgeDisplayToggleProperty); }
      set { SetValue(WedgeDisplayToggleProperty, value); }
    }
    /// <summary>
    /// Default is false; the callback only switches which elements are visible
    /// and does not recompute margins.
    /// </summary>
    public static readonly DependencyProperty WedgeDisplayToggleProperty =
      DependencyProperty.Register("WedgeDisplayToggle", typeof(bool), typeof(MCCPStatusTodayBar), new PropertyMetadata(false, (d, a) =>
      { ((MCCPStatusTodayBar)d).ToggleWedgeOrLine(); }));
    private void ToggleWedgeOrLine()
    {
      if (WedgeDisplayToggle)
      {
        TimelineHeaderOffset.Visibility = Visibility.Visible;
        SafeZone.Visibility = Visibility.Collapsed;
        TimelineOffset.Visibility = Visibility.Collapsed;
      }
      else
      {
        TimelineHeaderOffset.Visibility = Visibility.Collapsed;
        SafeZone.Visibility = Visibility.Visible;
        TimelineOffset.Visibility = Visibility.Visible;
      }
    }
    public DateTime? StartDate
    {
      get { return (DateTime?)GetValue(StartDateProperty); }
      set { SetValue(StartDateProperty, value); }
    }
    public static readonly DependencyProperty StartDateProperty =
      DependencyProperty.Register("StartDate", typeof(DateTime?), typeof(MCCPStatusTodayBar), new PropertyMetadata(null));
    public DateTime? EndDate
    {
      get { return ((DateTime?)GetValue(EndDateProperty)); }
      set { SetValue(EndDateProperty, value); }
    }
    public static readonly DependencyProperty EndDateProperty =
      DependencyProperty.Register("EndDate", typeof(DateTime?), typeof(MCCPStatusTodayBar), new PropertyMetadata(null, (d, a) =>
      { ((MCCPStatusTodayBar)d).UpdateScoreDispatcher(); }));
    public double MaxBarWidth
    {
      get { return (double)GetValue(MaxBarWidthProperty); }
      set { SetValue(MaxBarWidthProperty, value); }
    }
    public static readonly DependencyProperty MaxBarWidthProperty =
      DependencyProperty.Register("MaxBarWidth", typeof(double), typeof(MCCPStatusTodayBar), new PropertyMetadata(0.0, (d, a) =>
      { ((MCCPStatusTodayBar)d).UpdateMaxBarWidth(); }));
    private double _BarMaxLength = 200d;
    /// <summary>
    /// Read once when the type is initialized, so positions keep using that day for as long as the
    /// process runs.
    /// </summary>
    private static DateTime today = DateTime.Today;
    private void UpdateMaxBarWidth()
    {
      // Assigning the fallback width fires this property's change callback again, which then sees
      // a nonzero width.
      if (MaxBarWidth == 0)
      {
        MaxBarWidth = _BarMaxLength;
      }
      UpdateScoreDispatcher();
    }
    private void UpdateScoreDispatcher()
    {
      ThreadingUtil.ForceOnUILow(UpdateScore);
    }
    private void UpdateScore()
    {
      if (EndDate == null || StartDate == null)
      {
        return;
      }
      if (MaxBarWidth == 0)
      {
        MaxBarWidth = _BarMaxLength;
      }
      var FullPeriod = (EndDate.Value - StartDate.Value).TotalDays;
      // Days left until EndDate. With a 10-day period and 4 days left, prog below becomes 1 - 4/10
      // = 0.6.
      var DiffToday = (EndDate.Value - today).TotalDays;
      TimelineHeaderOffset.Margin = new Thickness(0, 0, 0, 0);
      // Today falls before StartDate here: the header margin stays cleared and all other margins
      // keep their earlier values.
      if (DiffToday > FullPeriod)
      {
        return;
      }
      var prog = 1.0 - DiffToday / FullPeriod;
      // The period is already over, so the markers are pinned near the right end. 17 / 4 is
      // integer division and yields 4, so on a 200 width the wedge sits at 181. For UnderReached
      // 30, the band starts at max(0, 200 - 15 - 60) - 4 = 121.
      if (EndDate.Value.CompareTo(DateTime.Today) < 0)
      {
        if (WedgeDisplayToggle)
        {
          TimelineHeaderOffset.Margin = new Thickness(MaxBarWidth - 15 - 17 / 4, 0, 0, 0);
        }
        else
        {
          TimelineOffset.Margin = new Thickness(MaxBarWidth - 15 - 1, 0, 0, 0);
          SafeZone.Margin = new Thickness(Math.Max(0, MaxBarWidth - 15 - UnderReached / 100.0 * MaxBarWidth) - 17 / 4, 0, 0, 0);
        }
      }
      else
      {
        var underReachedAmt = UnderReached / 100.0 * MaxBarWidth;
        // Caps the band's left part at the elapsed length so it cannot reach past the bar start.
        // With UnderReached 80, prog 0.6 and width 200, this gives 120 instead of 160.
        if ((UnderReached / 100.0) > prog)
        {
          underReachedAmt = MaxBarWidth * prog;
        }
        // Below 95% elapsed, the marker follows prog, so 0.6 of 200 puts it at 120. From 95% on it
        // is held at width minus 17, which is 183 on a 200 width.
        if (prog < 0.95)
        {
          if (WedgeDisplayToggle)
          {
            TimelineHeaderOffset.Margin = new Thickness(MaxBarWidth * prog, 0, 0, 0);
          }
          else
          {
            TimelineOffset.Margin = new Thickness(MaxBarWidth * prog, 0, 0, 0);
            // The band starts underReachedAmt left of the marker, for example 120 - 60 = 60.
            SafeZone.Margin = new Thickness(MaxBarWidth * prog - underReachedAmt, 0, 0, 0);
          }
        }
        else
        {
          if (WedgeDisplayToggle)
          {
            TimelineHeaderOffset.Margin = new Thickness(MaxBarWidth - 17, 0, 0, 0);
          }
          else
          {
            TimelineOffset.Margin = new Thickness(MaxBarWidth - 17, 0, 0, 0);
            SafeZone.Margin = new Thickness(MaxBarWidth - 17 - underReachedAmt, 0, 0, 0);
          }
        }

        // The left and right border widths draw the band around the marker. OverReached 10 on a
        // 200 width adds 21 on the right. This step runs only while the period is still open.
        SafeZone.BorderThickness = new Thickness(underReachedAmt + 1, 0, OverReached / 100.0 * MaxBarWidth + 1, 0);
        // Shifts the label left by half its rendered width to center it on its position.
        // ActualWidth reflects the last layout pass.
        txtToday.Margin = new Thickness(-txtToday.ActualWidth / 2, 3, 0, 3);
      }
    }
  }
}
