/*
 * Represents one entry in the scheduler's view selector, either an account view or a cycle plan.
 * An account view entry takes its label and colors from a MyAccountsView. Its count of matching
 * accounts is either passed in or computed later by RefreshDataCountAsync, which runs the owning
 * view model's filter and appends the count to the label. A cycle plan entry picks a gauge brush
 * by comparing its attainment difference with two thresholds. Those thresholds are static, shared
 * by all items and read from settings the first time a cycle plan entry is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel
{
  using global::Metadata.SeltaVo.Metadata;
  using Microsoft.UI;
  using Microsoft.UI.Xaml.Media;
  using Service;
  using SeltaVo.Model;
  using SeltaVo.ViewModel.MySchedule;

  [DebuggerDisplay("ViewName = {ViewName}")]
  public class SchedulerViewSelectorItem : TortenexObservableObject
  {
    private static Brush brushGreen = new SolidColorBrush(ColorHelper.FromArgb(255, 124, 191, 51));
    private static Brush brushOrange = new SolidColorBrush(ColorHelper.FromArgb(255, 248, 151, 0));
    private static Brush brushRed = new SolidColorBrush(ColorHelper.FromArgb(255, 255, 0, 0));
    /// <summary>
    /// A value of -1 marks the thresholds as not yet read from settings.
    /// </summary>
    private static long threasholdGreen = -1; //up to this number is green
    private static long threasholdOrange = -1; //up to this number is orange, but above green, else is red
    private string _viewName;
    private string _viewNameWithCount;
    private int? _totalDataCount;
    private VMSchedulerAccountsBase _vmSchedulerAccts;

    public SchedulerViewSelectorItem(VMSchedulerAccountsBase vmSchedulerAccts, string name, MyAccountsView acct, int? totalCount = null)
    {
      this._vmSchedulerAccts = vmSchedulerAccts;
      this.ViewName = name ?? string.Empty;
      this.AccountView = acct;
      // Points at the item itself, so anything bound to this item can reach the whole entry
      // through this property.
      this.ItemObj = this;
      this.TotalDataCount = totalCount;
      if (totalCount.HasValue)
      {
        // For example, a view named "Targets" with a count of 12 shows "Targets (12)".
        this.ViewNameWithCount = string.Format("{0} ({1})", this.ViewName, totalCount.Value);
      }
      else
      {
        this.ViewNameWithCount = this.ViewName;
      }

      this.EntryBackgroundBrush = ColorUtils.ColorTransparent;
      this.EntryForegroundBrush = ColorUtils.ColorBlack;
      // Colors default to a transparent background and black text, and are replaced only by the
      // colors the view itself sets.
      if (acct != null && acct.Background != null)
      {
        this.EntryBackgroundBrush = acct.Background;
      }

      if (acct != null && acct.Foreground != null)
      {
        this.EntryForegroundBrush = acct.Foreground;
      }
    }

    /// <summary>
    /// Builds a cycle plan entry. The chained constructor receives no view and uses totalTarget as
    /// the count, so the label shows the plan's target total.
    /// </summary>
    public SchedulerViewSelectorItem(VMSchedulerAccountsBase vmSchedulerAccts, string name, string id, string territory, int totalTarget, long attainment_difference__v)
      : this(vmSchedulerAccts, name, null, totalTarget)
    {
      // The thresholds must be loaded before the comparisons below.
      this.ParseThreashold();
      this.CyclePlanName = this.ViewName = name;
      this.CyclePlanId = id;
      this.CyclePlanTerritory = territory;

      this.ItemObj = this;
      // Replaces the empty view from the chained constructor, so IsCyclePlan reads this new view
      // and the entry has a view to filter on.
      this.AccountView = new MyAccountsView(id, name, true);
      this.EntryBackgroundBrush = ColorUtils.ColorTransparent;
      this.EntryForegroundBrush = ColorUtils.ColorBlack;
      // Lower differences get better colors. For example, with thresholds 5 and 10, a difference
      // of 3 is green, 8 is orange and 12 is red.
      if (attainment_difference__v <= threasholdGreen)
      {
        this.GaugeCtrlColor = brushGreen;
      }
      else if (attainment_difference__v <= threasholdOrange)
      {
        this.GaugeCtrlColor = brushOrange;
      }
      else
      {
        this.GaugeCtrlColor = brushRed;
      }
    }

    public MyAccountsView AccountView { get; private set; }

    public SchedulerViewSelectorItem ItemObj { get; private set; }

    public string ViewName
    {
      get => this._viewName;
      private set => this.SetProperty(ref this._viewName, value);
    }

    public Brush EntryBackgroundBrush { get; private set; }

    public Brush EntryForegroundBrush { get; private set; }

    public string ViewNameWithCount
    {
      get => this._viewNameWithCount;
      private set => this.SetProperty(ref this._viewNameWithCount, value);
    }

    public int? TotalDataCount
    {
      get => this._totalDataCount;
      private set => this.SetProperty(ref this._totalDataCount, value);
    }

    public string CyclePlanName { get; private set; }

    public string CyclePlanTerritory { get; private set; }

    public bool IsCyclePlan => this.AccountView != null && this.AccountView.IsCycle;

    public string CyclePlanId { get; private set; }

    public Brush GaugeCtrlColor { get; private set; }

    public async Task RefreshDataCountAsync(CancellationToken cancellationToken)
    {
      List<SchedulerItemBase> data = null;
      // Title and hierarchy entries have no accounts to count and keep their plain label.
      if (this.AccountView != null && !this.AccountView.IsTitle && !this.AccountView.IsHierarchy)
      {
        // A known count, whether passed in or computed earlier, is never recomputed, so repeated
        // calls do no work.
        if (!this.TotalDataCount.HasValue && !cancellationToken.IsCancellationRequested)
        {
          // FromCurrentSynchronizationContext queues the filter on the calling thread's context
          // rather than a pool thread, so the method must be called from a thread that has one. If
          // the token is cancelled before the work starts, the awaited task is cancelled and the
          // await throws.
          await Task.Factory.StartNew(
              () =>
              {
                data = this._vmSchedulerAccts.DoAccountViewFilter(this.AccountView, cancellationToken);
              },
              cancellationToken,
              TaskCreationOptions.None,
              TaskScheduler.FromCurrentSynchronizationContext());

          if (data != null && !cancellationToken.IsCancellationRequested)
          {
            this.TotalDataCount = data.Count;
            this.ViewNameWithCount = string.Format("{0} ({1})", this.ViewName, data.Count);
          }
        }
      }
    }

    private void ParseThreashold()
    {
      //Only parse settings once
      if (threasholdGreen != -1)
      {
        return;
      }

      threasholdGreen = 0;
      threasholdOrange = 0;
      // The setting is a comma-separated list: the first entry is the green threshold and the
      // second the orange threshold. Missing entries stay at 0.
      string[] settings = TortenexSettings.GetTextWithDefault(TortenexSettings.ConvertMessageNameToSettings(MessageCatalogConstants.MSG_CYCLE_PLAN_THRESHOLD), MessageCatalogConstants.DEFAULT_CYCLE_PLAN_THRESHOLD, "tortenex_settings__v").Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
      if (settings.Length > 0)
      {
        threasholdGreen = ParseUtilities.VParseInt(settings[0].Trim());
      }

      if (settings.Length > 1)
      {
        threasholdOrange = ParseUtilities.VParseInt(settings[1].Trim());
      }

      // Keeps orange at or above green. For example, a setting of just "2" gives green 2 and
      // orange 2, so anything above 2 is red.
      if (threasholdOrange < threasholdGreen)
      {
        threasholdOrange = threasholdGreen;
      }
    }
  }
}
