/*
 * Holds one call cycle's index, call count and date, along with display labels for them. The cycle
 * title comes from SchedulerInfo for the date.
 */
using System;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.Model.MySchedule
{
	public class CallCycleModel
	{
		public CallCycleModel(int index, int callCount, DateTime date)
		{
			Index = index;
			CallCount = callCount;
			Date = date;
		}

		public int Index { get; set; }
		public int CallCount { get; set; }
		public DateTime Date { get; set; }
		public string CallCycleLabel => SchedulerInfo.GetCycleWeekTitle(Date);
		public string CallCountLabel {
			get
			{
				// Exactly 1 uses the singular catalog message. Any other count, including 0, fills
				// {0} in the plural message, e.g. 3 gives "3 Calls" by default.
				return CallCount == 1 ? string.Format(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("SINGLE_CALL", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "1 Call")) : 
									string.Format(SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault ("CALLS", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "{0} Calls"), CallCount);
			}
		}

    }
}
