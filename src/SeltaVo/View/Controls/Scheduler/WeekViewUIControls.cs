/*
 * Groups the layout elements of one day column in a week view with its WeekDay, and decides which
 * cycle header elements are shown. The longer constructor also sets the cycle title, edit title
 * and delete panel. With the shorter one those stay null, and UpdateCycleHeaderVisibility skips
 * them. Visibility depends on whether the day has entries, the caller's manager flag and a delete
 * permission from the metadata provider.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.View.Controls.Scheduler;

public class WeekViewUIControls
{
    public bool isWeekend;
    public WeekDay uiWeekDay;
    public ColumnDefinition uiColumnDefDay;
    public ColumnDefinition uiColumnDefDOW;
    public ColumnDefinition uiColumnDefAllDay;
    public Panel uiPanelAllDay;
    /// <summary>
    /// This holds the title that just indicates which week it is in.
    /// </summary>
    public TextBlock uiCycleTitle;
    /// <summary>
    /// This holds the title for the plan when you are in edit mode.
    /// </summary>
    public FrameworkElement uiCycleEditTitle;

    /// <summary>
    /// Resolved from the service locator when the instance is built, so a provider must be
    /// registered before any instance is created.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    /// <summary>
    /// The delete button - exists for the whole week.
    /// </summary>
    public Panel uiCycleDeletePanel;

    /// <summary>
    /// False when no WeekDay is set or its day data is empty, and then every cycle header element
    /// is collapsed.
    /// </summary>
    public bool HasData => uiWeekDay != null && uiWeekDay.Data.DayData.Count > 0;

    public WeekViewUIControls(bool isWeekend, WeekDay uiWeekDay, ColumnDefinition uiColumnDefDay,
        ColumnDefinition uiColumnDefDOW, ColumnDefinition uiColumnDefAllDay, Panel uiPanelAllDay)
    {
        this.isWeekend = isWeekend;
        this.uiWeekDay = uiWeekDay;
        this.uiColumnDefDay = uiColumnDefDay;
        this.uiColumnDefDOW = uiColumnDefDOW;
        this.uiColumnDefAllDay = uiColumnDefAllDay;
        this.uiPanelAllDay = uiPanelAllDay;
    }

    public WeekViewUIControls(bool isWeekend, WeekDay uiWeekDay, ColumnDefinition uiColumnDefDay,
        ColumnDefinition uiColumnDefDOW, ColumnDefinition uiColumnDefAllDay, Panel uiPanelAllDay, TextBlock uiCycleTitle,
        FrameworkElement uiCycleEditTitle, Panel uiCycleDeletePanel) : this(isWeekend, uiWeekDay, uiColumnDefDay,
        uiColumnDefDOW, uiColumnDefAllDay, uiPanelAllDay)
    {
        this.uiCycleTitle = uiCycleTitle;
        this.uiCycleEditTitle = uiCycleEditTitle;
        this.uiCycleDeletePanel = uiCycleDeletePanel;
    }

    public void UpdateCycleHeaderVisibility(bool isManager)
    {
        bool canDelete = _metadataProvider.CanDelete("call_cycle_entry__v");
        // Title indicator
        Visibility titleVisibility = HasData ? Visibility.Visible : Visibility.Collapsed;
        // Delete button.
        Visibility deletePanelVisibility = (HasData && canDelete && isManager) ? Visibility.Visible : Visibility.Collapsed;

        // The delete panel needs data, the delete right and a manager; a manager on a day with no
        // entries still gets it collapsed.
        if (uiCycleDeletePanel != null)
            uiCycleDeletePanel.Visibility = deletePanelVisibility;
        if(uiCycleTitle != null)
            uiCycleTitle.Visibility = titleVisibility;
        // Unlike the delete panel, the edit title ignores the delete right and needs only data and
        // a manager.
        if (uiCycleEditTitle != null)
            uiCycleEditTitle.Visibility = (isManager && HasData) ? Visibility.Visible : Visibility.Collapsed;
    }
}
