/*
 * Holds the per-cell state for one scheduler column. A column index is resolved once, in the
 * constructor, into a validity flag and, for valid columns, the calendar item for that column's
 * date.
 */
using SeltaVo.View.Controls.Scheduler.Converters;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler;

public class SchedulerCellData : TortenexObservableObject
{
    private ListSchedulerItem _data;
    private bool _isSelected;
    private bool _isInValidColumns;
    private VMCalendarItem _calendarItem;
    private bool _isBusy;

    public ListSchedulerItem Data
    {
        get => _data;
        set => SetProperty(ref _data, value);
    }

    /// <summary>
    /// Changing ColumnIndex after construction does not recompute IsInValidColumns or CalendarItem.
    /// </summary>
    public int ColumnIndex { get; set; }
    
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsInValidColumns
    {
        get => _isInValidColumns;
        private set => SetProperty(ref _isInValidColumns, value);
    }
    
    public VMCalendarItem CalendarItem
    {
        get => _calendarItem;
        // Private setter: outside code cannot assign it. For invalid columns it stays null, which
        // SchedulerCell treats as an empty cell.
        private set => SetProperty(ref _calendarItem, value);
    }

    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }
    

    public SchedulerCellData(ListSchedulerItem data, int columnIndex)
    {
        Data = data;
        ColumnIndex = columnIndex;
        
        IsInValidColumns = SchedulerContentColumnVisibilityConverter.IsInValidColumns(ColumnIndex, out var date);
        if (IsInValidColumns)
        {
            // The date is only read when the column is valid.
            CalendarItem = SchedulerContentColumnVisibilityConverter.FindCalendarItem(Data, date.Value);
        }
    }
}
