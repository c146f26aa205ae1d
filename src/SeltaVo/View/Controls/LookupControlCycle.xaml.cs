/*
 * Builds a searchable, sortable lookup list of schedule cycle entries and reports the user's pick
 * through the callback given to the constructor. GetData sorts the schedule items from
 * MyScheduleCallCycleFunc into 84 daily buckets starting at SchedulerInfo.BaseCycleDate and drops
 * days without data. It then adds one row per remaining day, followed by one row for each of the
 * 12 weeks that has days. mainData holds two collections: DataLookup, the full list, and
 * FilteredResult, the shown or filtered subset. Searching, sorting and GetFilteredData pass
 * between these two, and choosing a row by list selection or link stores it in SelectedData before
 * invoking the callback. CycleData groups days and summarises their item counts into Count and
 * Description.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Metadata.SeltaVo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using SeltaVo.Controls;
using SeltaVo.Settings;
using SeltaVo.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.Search;

namespace SeltaVo.View.Controls
{
    public sealed partial class LookupControlCycle :UserControl
    {
		/// <summary>
		/// Invoked with the chosen GenLookupData as sender and null event args.
		/// </summary>
		RoutedEventHandler actionSelect;
		public GenLookupData SelectedData
		{
			get;
			set;
		}
		
		MainData mainData = new MainData();

		public LookupControlCycle(RoutedEventHandler actionSelect ) 
		{
			this.InitializeComponent();
			this.actionSelect = actionSelect;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			LoadData();
		}

        private void LoadData()
        {
			String captionType = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
			String captionDetail = MessageManager.getMessageCatalogWithDefault("TITLE", MessageCatalogConstants.MSG_CAT_COMMON, "Title");

			mainData.HeaderData.Column0.ColLabel = captionType;
			mainData.HeaderData.Column0.Enabled = true;
			mainData.HeaderData.Column0.Alignment = HorizontalAlignment.Left;
			// Title gets twice the width of Name (2* against 1*).
			mainData.HeaderData.Column0.Width = new GridLength(1, GridUnitType.Star);
			mainData.HeaderData.Column1.ColLabel = captionDetail;
			mainData.HeaderData.Column1.Enabled = true;
			mainData.HeaderData.Column1.Alignment = HorizontalAlignment.Left;
			mainData.HeaderData.Column1.Width = new GridLength(2, GridUnitType.Star);
			mainData.HeaderData.SetSortColumn(0, false);

			GetData();
			DataContext = mainData;
			gridHeader.DataContext = mainData;
			itemListView.ItemsSource = GetFilteredData();
			SortColumn();
		}
		/// <summary>
		/// Without forcing, an empty FilteredResult falls back to DataLookup. Forcing returns
		/// FilteredResult even when it is empty, so a search with no matches shows an empty list
		/// instead of every row.
		/// </summary>
		private ObservableCollection<GenLookupData> GetFilteredData(bool forcedToFilter = false)
		{
			if (forcedToFilter)
			{
				return mainData.FilteredResult;
			}
			else
			{
				if (mainData.FilteredResult.Count > 0)
				{
					return mainData.FilteredResult;
				}
				else
				{
					return mainData.DataLookup;
				}
			}
		}
		private void ColumnHeader_Click(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			if (button != null)
			{
				// The grid column that holds the header button is used as the sort column index.
				int i = Grid.GetColumn(button);
				mainData.HeaderData.SetSortColumn(i, true);

				SortColumn();
			}
		}
		public void Link_Click(object sender, RoutedEventArgs e)
		{
			HyperlinkButton button = sender as HyperlinkButton;
			if (button != null)
			{
				ExtractSelectedData(button.DataContext as GenLookupData);
			}
		}
		private void ExtractSelectedData(GenLookupData data)
		{
			if (data != null)
			{
				SelectedData = data;
				actionSelect.Invoke(data, null);
			}
		}
		public void ProcessSearchTextChange(string searchString)
		{
			mainData.FilteredResult.Clear();
			// The term is trimmed and upper-cased so it matches case-insensitively against the
			// upper-cased Name and Description.
			searchString = searchString.Trim().ToUpper();

			if (String.IsNullOrEmpty(searchString))
			{
				itemListView.ItemsSource = GetFilteredData();
			}
			else if (searchString.Length < 2 && !AppConst.CjkRegex.IsMatch(searchString))
			{
				itemListView.ItemsSource = GetFilteredData();
			}
			else
			{
				var filteredList = from x in mainData.DataLookup where x.Cycle.Name.ToUpper().Contains(searchString) || x.Cycle.Description.ToUpper().Contains(searchString) select x;
				var resultList = from x in filteredList select x;
				foreach (var o in resultList)
				{
					mainData.FilteredResult.Add(o);
				}
				itemListView.ItemsSource = GetFilteredData(true);
			}
		}
		public void GetData()
		{
			ObservableCollection<DayViewData> cycleData = new ObservableCollection<DayViewData>();
			mainData.DataLookup.Clear();
			mainData.FilteredResult.Clear();

			List<VMCalendarItem> listOfAllEvents = new List<VMCalendarItem>();
			MyScheduleCallCycleFunc.AddScheduleItemsToList(listOfAllEvents);
			listOfAllEvents.Sort();
			cycleData.Clear();
			// 84 days covers the same span as the 12 weekly buckets built below.
			for (DateTime goDate = SchedulerInfo.BaseCycleDate, end = SchedulerInfo.BaseCycleDate.AddDays(84); goDate < end; goDate = goDate.AddDays(1))
			{
				cycleData.Add(new DayViewData(goDate));
			}

			DayViewData dayData = null;
			foreach (VMCalendarItem item in listOfAllEvents)
			{
				// Items whose date has no matching bucket, for example outside the 84-day range,
				// are skipped when FindByDate returns null.
				dayData = DayViewData.FindByDate(cycleData, item.CurrentDate.Date);
				if (dayData != null)
				{
					dayData.DayData.Add(item);
				}
			}

			foreach (DayViewData data in cycleData)
			{
				data.UpdateCycleHeader();

			}

			// Iterating backwards lets RemoveAt delete days with no data without shifting indices
			// that have not been visited yet.
			for (int i = cycleData.Count - 1; i >= 0; i--)
			{
				if (!cycleData[i].HasData)
				{
					cycleData.RemoveAt(i);
				}
			}
			List<CycleData> cycleWeekList = new List<CycleData>();

			// Twelve week buckets are labelled LABEL_WEEK followed by a 1-based number, so the
			// first is "<LABEL_WEEK> 1".
			for (int week = 0; week < 12; week++)
			{
				CycleData newData = new CycleData { IsWeekData = true };
				newData.Name = SchedulerInfo.LABEL_WEEK + " " + (week + 1);
				cycleWeekList.Add(newData);
			}

			foreach (DayViewData data in cycleData)
			{
				CycleData newData = new CycleData();
				newData.Name = data.LabelDowFullWithCycleNumber;
				newData.Add(data);
				newData.UpdateInfo();

				GenLookupData newGenData = new GenLookupData();
				newGenData.Cycle = newData;
				newGenData.Value0.Data = newData.Name;
				newGenData.Value0.AlternateSortData = data.SortableDowCycleString;
				newGenData.Value1.Data = newData.Description;
				mainData.DataLookup.Add(newGenData);

				int weekIndex = SchedulerInfo.GetCycleWeekIndex(data.Date);
				// The same day object goes both into its own single-day row and into its week
				// bucket.
				cycleWeekList[weekIndex].Add(data);
			}
			for (int i = 0; i < cycleWeekList.Count; i++)
			{
                CycleData cycle = cycleWeekList[i];
				// Weeks with no remaining days get no lookup row.
				if (cycle.Data.Count == 0)
				{
					continue;
				}
				cycle.UpdateInfo();

				GenLookupData newGenData = new GenLookupData();
				newGenData.Cycle = cycle;
				newGenData.Value0.Data = cycle.Name;
				// The week row's sort key is "7 " followed by the character whose code equals the
				// week index i.
				newGenData.Value0.AlternateSortData = 7 + " " + (char)i;
				newGenData.Value1.Data = cycle.Description;
				mainData.DataLookup.Add(newGenData);
			}
		}

		private void SortColumn()
		{
			// With no list or an empty list there is nothing to sort. Otherwise the current source
			// becomes FilteredResult, so the sort works on whatever is shown, whether filtered or
			// the full list.
			if (!(itemListView.ItemsSource is ObservableCollection<GenLookupData>) || (itemListView.ItemsSource as ObservableCollection<GenLookupData>).Count() == 0)
			{
				return;
			}
			mainData.FilteredResult = itemListView.ItemsSource as ObservableCollection<GenLookupData>;

			int colSort = mainData.HeaderData.SortColumnIndex;
			if (colSort >= 0)
			{
				if (mainData.HeaderData.DataHeader[colSort].IsSortAscending)
				{
					// Ties on the chosen column are broken by GetSecondarySortData; this secondary
					// key stays ascending in both branches.
					var orderedByDataCol0 = from x in GetFilteredData(true) orderby x.GetSortData(colSort), x.GetSecondarySortData() select x;
					mainData.FilteredResult = new ObservableCollection<GenLookupData>(orderedByDataCol0);

					itemListView.ItemsSource = GetFilteredData(true);
				}
				else
				{
					var orderedByDataCol0 = from x in GetFilteredData(true) orderby x.GetSortData(colSort) descending, x.GetSecondarySortData() select x;
					mainData.FilteredResult = new ObservableCollection<GenLookupData>(orderedByDataCol0);

					itemListView.ItemsSource = GetFilteredData(true);
				}
			}
		}
		private void LookupSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListView listView = sender as ListView;
			// SelectedIndex is -1 when the selection is cleared, and that case is not reported.
			if (listView != null && listView.SelectedIndex != -1)
			{
				ExtractSelectedData(listView.SelectedItem as GenLookupData);
			}
		}

	}

	public class CycleData : TortenexObservableObject
	{
		public ObservableCollection<DayViewData> Data { get; set; } = new ObservableCollection<DayViewData>();
		private bool _isWeekData;
		public bool IsWeekData
		{
			get
			{
				return _isWeekData;
			}
			set
			{
				_isWeekData = value;
				RaisePropertyChanged(nameof(IsWeekData));
			}
		}
		private string _name = "";
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				RaisePropertyChanged(nameof(Name));
			}
		}
		private string _description = "";
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
				RaisePropertyChanged(nameof(Description));
			}
		}
		private int _count;
		public int Count
		{
			get
			{
				return _count;
			}
			set
			{
				_count = value;
				RaisePropertyChanged(nameof(Count));
			}
		}
		public void Add(DayViewData dayData)
		{
			Data.Add(dayData);
		}
		/// <summary>
		/// Only days with HasData contribute. Their DayData counts are summed and their
		/// LabelHeaderWithCount labels are joined with ", ", so two such days with 3 and 2 items
		/// give Count 5 and a Description listing both labels.
		/// </summary>
		public void UpdateInfo()
		{
			int count = 0;
			StringBuilder str = new StringBuilder();
			foreach (var data in Data)
			{
				if (data.HasData)
				{
					count += data.DayData.Count;

					if (str.Length > 0)
					{
						str.Append(", ");
					}
					str.Append(data.LabelHeaderWithCount);
				}
			}
			Count= count;
			// Description is replaced only when the total is positive; otherwise it keeps its
			// previous value, which is "" initially.
			if (count > 0)
			{
				Description = str.ToString();
			}
		}
	}
}
