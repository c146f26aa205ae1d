/*
 * A grouping that pairs one DayViewData key with its calendar items, so grouped list views can
 * show a day header above that day's rows.
 */
using System.Collections; 
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq; 

namespace SeltaVo.ViewModel.MySchedule
{
    public class DayItemsGroup:IGrouping<DayViewData, VMCalendarItem>
    {
        private ObservableCollection<VMCalendarItem> _dayItemsGroup;
        public DayItemsGroup(DayViewData key, IEnumerable<VMCalendarItem> items)
        {
            this.Key = key;
            // The items are copied into a new collection here, so later changes to the source
            // sequence do not show up in the group.
            _dayItemsGroup = new ObservableCollection<VMCalendarItem>(items);
        }
         
        public DayViewData Key { get; }  
        public IEnumerator<VMCalendarItem> GetEnumerator()
        { 
                return _dayItemsGroup.GetEnumerator(); 
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dayItemsGroup.GetEnumerator();
        } 
    }
}
