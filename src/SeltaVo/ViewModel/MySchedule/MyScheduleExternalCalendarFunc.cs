/*
 * Reads external calendars and their events and expands each event into one scheduler item for
 * each day it covers. GetExternalCalendars lists a user's calendars with the default one moved to
 * the front, and GetExternalCalendar loads one by id. AddScheduleItemsToList loads the events in a
 * date range through GetItems, then loads the calendar once so every item can carry its color and
 * title. GetItems selects events that overlap the range, keeping those with no end time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.CommonImp;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Utility;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace SeltaVo.ViewModel.MySchedule
{
  class MyScheduleExternalCalendarFunc
  {
    private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider =>
      CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
    /// <summary>
    /// Returns the owner's non-deleted calendars, with the first one flagged default moved to index
    /// 0.
    /// </summary>
    public static List<MExternalCalendar> GetExternalCalendars(string ownerid)
    {
      var driver = DataServiceFactory.GetInstance();

      // Select from Universe
      driver.ObjectName = "external_calendar__v";
      driver.ResultType = typeof(SeltaVo.Model.MExternalCalendar);
      driver.SelectFields = new HashSet<string>(new[]
      {
        "id",
        "hex_color__v",
        "is_default_calendar__v",
        "title__v",
        "ownerid__v"
      });

      var strWhere = new StringBuilder("isDeleted = 'false' ");

      // owner

      strWhere.Append(" and ownerid__v ='" + ownerid?.Replace("'", "''") + "'");

      driver.WhereClause = strWhere.ToString();

      driver.Execute();

      var calendars = new List<MExternalCalendar>();
      // Rows that do not cast to MExternalCalendar are skipped.
      foreach (var item in driver.GetSObjects())
      {
        var calendar = item as MExternalCalendar;
        if (calendar != null)
        {
          calendars.Add(calendar);
        }
      }

      // FindIndex gives -1 when there is no default and 0 when it is already first; only an index
      // above 0 moves anything.
      var index = calendars.FindIndex(c => c.is_default_calendar__v);
      if (index > 0)
      {
        var defaultCalendar = calendars[index];
        calendars.RemoveAt(index);
        calendars.Insert(0, defaultCalendar);
      }

      return calendars;
    }

    public static MExternalCalendar GetExternalCalendar(string calendarId)
    {
      var driver = DataServiceFactory.GetInstance();

      // Select from By Id
      driver.ObjectName = "external_calendar__v";
      driver.ResultType = typeof(SeltaVo.Model.MExternalCalendar);
      driver.SelectFields = new HashSet<string>(new[]
      {
        "id",
        "hex_color__v",
        "is_default_calendar__v",
        "title__v",
        "ownerid__v"
      });

      var strWhere = new StringBuilder("isDeleted = 'false' ");

      strWhere.Append(" and id ='" + calendarId?.Replace("'", "''") + "'");

      driver.WhereClause = strWhere.ToString();

      driver.Execute();

      MExternalCalendar calendar = null;
      // With several rows the last non-null one wins; a row of another type leaves calendar null.
      foreach (var item in driver.GetSObjects())
      {
        if (item != null)
        {
          calendar = item as MExternalCalendar;
        }
      }

      return calendar;
    }

    /// <summary>
    /// Get external_calendar_event__v and transfer it to VMCalendarItem for scheduler
    /// </summary>
    /// <param name="startDate">The start date</param>
    /// <param name="endDate">The end date for schedule</param>
    /// <param name="externalCalendarId">The external calendar id</param>
    /// <param name="listData">The entity data list of scheduler</param>
    public static void AddScheduleItemsToList(DateTime startDate, DateTime endDate, string externalCalendarId, List<VMCalendarItem> listData)
    {
      if (string.IsNullOrEmpty(externalCalendarId) || listData == null)
      {
        return;
      }

      var listEvents = GetItems(startDate, endDate, externalCalendarId);
      // load the calendar for color and title
      var calendar = GetExternalCalendar(externalCalendarId);
      foreach (var ev in listEvents)
      {
        listData.AddRange(ToVMCalendarItem(ev, calendar));
      }
    }

    /// <summary>
    /// Expands one event into an item per covered day; all items share Id, StartTime and EndTime
    /// and differ only in CurrentDate.
    /// </summary>
    private static List<VMCalendarItem> ToVMCalendarItem(MExternalCalendarEvent data, MExternalCalendar calendar = null)
    {
      var itemList = new List<VMCalendarItem>();

      // An event without a start datetime produces no items.
      if (data.start_datetime__v is not DateTime startDateTime)
      {
        return itemList;
      }

      // Use inclusive date boundaries so DateTimes with a Time == 00:00 at the end
      // do not create an extra empty day item.
      var rangeStart = startDateTime.Date;
      // With no end datetime the event is treated as lasting until its start, so it covers only
      // its start day.
      var rangeEnd = data.end_datetime__v.HasValue ? data.end_datetime__v.GetValueOrDefault() : data.start_datetime__v.Value;
      // Example: day 1 22:00 to day 2 00:00 becomes day 1 23:59:59.9999999, giving one item; an
      // event starting and ending at the same midnight is not shifted back before its own day.
      if (rangeEnd.TimeOfDay == TimeSpan.Zero && rangeEnd > rangeStart)
      {
        rangeEnd = rangeEnd.AddTicks(-1);
      }
      var rangeEndDate = rangeEnd.Date;
      // Inclusive loop over whole days; if the end falls on an earlier date than the start, no
      // items are made.
      for (var date = rangeStart; date <= rangeEndDate; date = date.AddDays(1))
      {
        VMCalendarItem item = new()
        {
          Id = data.id,
          Title = data.title__v,
          ItemData = data,
          ItemType = EnumCalendarDataType.external_calendar_event__v,
          AllDay = data.is_all_day__v,
          StartTime = data.start_datetime__v.Value,
          EndTime = data.end_datetime__v.HasValue ? data.end_datetime__v.GetValueOrDefault() : data.start_datetime__v.Value,

          // We also set CurrentDate equals the current date in the loop
          CurrentDate = date,

          // Set up the prop to handle display style and displau info for Engage Hints.
          UnavailableToSchedule = data.unavailable_for_engage_scheduling__v,
          ExternalCalendarBorderBrush = string.IsNullOrWhiteSpace(calendar?.hex_color__v) ? ColorUtils.GetApplicationBrush("ExternalCalendarBorderBrush") : ColorUtils.HexToBrush(calendar.hex_color__v),
          ExternalCalendarTitle = calendar?.title__v ?? string.Empty
        };

        itemList.Add(item);
      }

      return itemList;
    }

    /// <summary>
    /// Loads non-deleted events of one calendar whose span overlaps startDate through the whole of
    /// endDate.
    /// </summary>
    private static List<MExternalCalendarEvent> GetItems(DateTime startDate, DateTime endDate, string calendarId)
    {
      var metaDataProvider = MetadataProvider;

      var startDateRange = ValueFormatterAPI.ValueToString(startDate, metaDataProvider.GetObjectField("start_datetime__v", "external_calendar_event__v", true), System.Globalization.CultureInfo.InvariantCulture, false);
      // One day is added and compared with a strict less-than, so events starting at any time on
      // endDate are included; e.g. days 1 to 3 select starts before day 4 00:00.
      var endDateRange = ValueFormatterAPI.ValueToString(endDate.AddDays(1), metaDataProvider.GetObjectField("start_datetime__v", "external_calendar_event__v", true), System.Globalization.CultureInfo.InvariantCulture, false);

      var driver = DataServiceFactory.GetInstance();

      // Select from External Call Event
      driver.ObjectName = "external_calendar_event__v";
      driver.ResultType = typeof(SeltaVo.Model.MExternalCalendarEvent);
      driver.SelectFields = new HashSet<string>(new[]
        {
          "id",
          "external_calendar_event_id__v",
          "name__v",
          "title__v",
          "created_by__v",
          "start_datetime__v",
          "end_datetime__v",
          "is_all_day__v",
          "description__v",
          "locations__v",
          "object_type__v",
          "unavailable_for_engage_scheduling__v"
       });

      var strWhere = new StringBuilder($"isDeleted = 'false' ");

      strWhere.Append(" and external_calendar__v ='" + calendarId?.Replace("'", "''") + "'"); // calendar
      strWhere.Append(" and start_datetime__v < '" + endDateRange + "'");
      // Note: end datetime may be missed, condition below make sure such recored will not be ignored.
      strWhere.Append(" and (end_datetime__v is null or end_datetime__v >= '" + startDateRange + "')");

      driver.WhereClause = strWhere.ToString();
      driver.Execute();

      // Rows that do not cast to MExternalCalendarEvent become null entries in the list.
      return driver.GetSObjects().Select(sobj => sobj as MExternalCalendarEvent).ToList();
    }
  }
}
