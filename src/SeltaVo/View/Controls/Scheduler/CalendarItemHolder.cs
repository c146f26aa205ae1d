/*
 * Holds a calendar Button together with the first and last slot indexes given to its constructor.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.Scheduler
{
    public class CalendarItemHolder
    {
        // these are slot index
        public int SlotIndexBegin { get; set; }
        public int SlotIndexEnd { get; set; }
        public Button Item { get; set; }

        public CalendarItemHolder(int start, int end)
        {
            SlotIndexBegin = start;
            SlotIndexEnd = end;
        }

        /// <summary>
        /// Returns the same Button as the Item property, which stays null until it is assigned.
        /// </summary>
        public Button GetItem()
        {
            return Item;
        }
    }
}
