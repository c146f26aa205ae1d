/*
 * Builds the home page's task list: the current user's tasks that are not deleted and not
 * completed and are due no later than seven days ahead, sorted by date. getData queries the tasks
 * and looks up the linked persons in one batched query to fill WhoName. It also derives each
 * task's related object type from the prefix of WhatId, and PopulateTaskWhatName then fetches the
 * related records' names per type. After loading, the current and overdue counts are computed, and
 * HasData, CountText and SectionWidth follow the loaded list. Loading happens once, in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Utility;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.HomePage;

class HPDataTask : TortenexObservableObject, IHomePageVM
{     
    #region Properties
    public ObservableCollection<object> ListData 
    {
        set
        {
            if (_listData != value)
            {
                _listData = value;
                RaisePropertyChanged("ListData");
                // CountText and HasData are computed from the list, so replacing it raises their
                // change events too.
                RaisePropertyChanged("CountText");
                RaisePropertyChanged("HasData");
            }
        }

        get
        {
            return _listData;
        }
    }
    public String LabelTitle
    {
        get { return MessageManager.getMessageCatalogWithDefault("HOME_TASKS_TITLE", MessageCatalogConstants.MSG_CAT_TABLET, "My Tasks"); }
    }
    public String LabelNone
    {
        get { return MessageManager.getMessageCatalogWithDefault("NO_TASKS", MessageCatalogConstants.MSG_CAT_COMMON, "No open tasks"); }
    }
    public String LabelCurrent
    {
        get { return MessageManager.getMessageCatalogWithDefault("HOME_TASK_STATUS_TOOLTIP_CURRENT", MessageCatalogConstants.MSG_CAT_TABLET, "Current"); }
    }
    public String LabelOverdue
    {
        get { return MessageManager.getMessageCatalogWithDefault("HOME_TASK_STATUS_TOOLTIP_OVERDUE", MessageCatalogConstants.MSG_CAT_TABLET, "Overdue"); }
    }
    public String LabelFuture
    {
        get { return MessageManager.getMessageCatalogWithDefault("HOME_TASK_STATUS_TOOLTIP_FUTURE", MessageCatalogConstants.MSG_CAT_TABLET, "Future"); }
    }
    public String LabelCompleted
    {
        get { return MessageManager.getMessageCatalogWithDefault("HOME_TASK_STATUS_TOOLTIP_COMPLETED", MessageCatalogConstants.MSG_CAT_TABLET, "Completed"); }
    }

    /// <summary>
    /// The brushes are static, so they are created on first use of the class and shared by all
    /// instances. This one comes from the app resource ColorX and is null if that resource is not a
    /// SolidColorBrush.
    /// </summary>
    public static Brush brushCurrent = Microsoft.UI.Xaml.Application.Current.Resources["ColorX"] as Microsoft.UI.Xaml.Media.SolidColorBrush;
    public Brush BrushCurrent
    {
        get { return brushCurrent; }
    }

    public static Brush brushOverdue = new Microsoft.UI.Xaml.Media.SolidColorBrush(ColorHelper.FromArgb(255, 255, 0, 0));
    public Brush BrushOverdue
    {
        get 
        {
            return brushOverdue;
        }
    }

    public static Brush brushFuture = new Microsoft.UI.Xaml.Media.SolidColorBrush(Colors.Green);
	public Brush BrushFuture
    {
        get 
        {
            return brushFuture;
        }
    }

    public bool HasData
    {
        // HasData and CountText both read the list's count on each get.
        get { return ListData.Count > 0; }
    }

    public String CountText
    {
        get { return ViewUtils.CountText(ListData.Count); }
    }

    private int _taskCountCurrent;
    public int TaskCountCurrent
    {
        set
        {
            if (_taskCountCurrent != value)
            {
                _taskCountCurrent = value;
                RaisePropertyChanged("TaskCountCurrent");
            }
        }

        get
        {
            return _taskCountCurrent;
        }
    }

    private int _taskCountOverdue;
    public int TaskCountOverdue
    {
        set
        {
            if (_taskCountOverdue != value)
            {
                _taskCountOverdue = value;
                RaisePropertyChanged("TaskCountOverdue");
            }
        }

        get
        {
            return _taskCountOverdue;
        }
    }
	#endregion

	#region Local Methods

    readonly private IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public ObservableCollection<object> _listData = new ObservableCollection<object>();
    public HPDataTask()
    {
        LoadData();
    }

    private void LoadData()
    {
        _listData = getData();
        ListData = _listData;
        // The counts are taken after the list is set, because UpdateTaskStatusCount reads
        // ListData.
        UpdateTaskStatusCount();
    }

    private void UpdateTaskStatusCount()
    {
        int countCurrent = 0;
        int countOverdue = 0;
        // Every item is cast to MTask, which holds because getData adds only tasks. A task flagged
        // both current and overdue counts as current, and tasks that are neither, such as future
        // ones, add to no count; current, overdue and future tasks give 1 and 1.
        foreach (MTask vo in ListData)
        {
            if (vo.IsStatusCurrent)
                countCurrent++;
            else if (vo.IsStatusOverDue)
                countOverdue++;
        }
        TaskCountCurrent = countCurrent;
        TaskCountOverdue = countOverdue;
    }

    private ObservableCollection<Object> getData() 
    {
        var whos = new List<string>();
        var dicPerson = new Dictionary<string, MPerson>();
        var list = new ObservableCollection<object>();

        // This runs before the prefix lookups in the loop below that resolve RelatedObject.
        HomePageUtils.RefreshObjectPrefixes();

        var today = DateTime.Today;
        // Tasks dated after this moment are skipped in the loop. With today the 10th, the cutoff
        // is the 17th at 00:00. Past-due dates are kept.
        var future = today.AddDays(7);

        IDataService dataService = DataServiceFactory.GetInstance();
        dataService.ObjectName = "Task";
        dataService.SelectFields = new HashSet<string> { "id", "Subject", "Description", "WhoId", "WhatId", "AccountId", "ActivityDate", "Status", "Priority", "ownerid__v" };
        // Only the not-deleted filter goes into the query; the date, status and owner filters are
        // applied in memory below.
        dataService.WhereClause = "IsDeleted <> 'true'" ;
        dataService.Execute(true);

        var objectList = dataService.GetSObjects().OrderBy(x => ((MTask)x).ActivityDateValue);
        // The owner filter compares ownerid__v with the logged-in user's id from the metadata
        // provider.
        var ownerId = _metadataProvider.GetUserInfo().userId;
        foreach (MTask vo in objectList)
        {
            if (vo.ActivityDateValue > future)
                continue;
            if (vo.IsStatusCompleted)//exclude Completed
                continue;
            if (vo.ownerid__v != ownerId)//exclude other users
                continue;
            list.Add(vo);
            // WhoIds are collected only for kept tasks so that one IN query can fetch all their
            // persons.
            if (!string.IsNullOrEmpty(vo.WhoId))
            {
                whos.Add(vo.WhoId);
            }
        }
        if(whos.Count > 0)
        {
            dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "person__sys";
            dataService.SelectFields = new HashSet<string> { "id", "account_name__v", "name__v" };
            if (whos.Count > 0)
            {
                dataService.WhereClause = "id IN " + StringUtils.ToCommaSeperated(whos);
            }
            dataService.Execute(true);

            foreach (MPerson person in dataService.GetSObjects())
            {
                dicPerson.Add(person.id, person);
            }
        }
        bool hasPerson = dicPerson.Count > 0;
        MPerson tmpPerson = null;
        foreach (MTask item in list)
        {
            // A task whose person is not found keeps its WhoName unchanged.
            if (hasPerson && !string.IsNullOrEmpty(item.WhoId) && dicPerson.TryGetValue(item.WhoId, out tmpPerson))
                item.WhoName = tmpPerson.name__v;
            if (!string.IsNullOrEmpty(item.WhatId))
            {
                // RelatedObject holds the object type resolved from the id prefix of WhatId, and
                // PopulateTaskWhatName groups by it.
                item.RelatedObject = HomePageUtils.GetPrefixObject(HomePageUtils.GetPrefixFromId(item.WhatId), "call2__v");
            }
        }

        PopulateTaskWhatName(list);

        return list;
    }

    private void PopulateTaskWhatName(ObservableCollection<object> list)
    {
        // Groups distinct WhatIds by related object type, with types matched case-insensitively,
        // so each type needs one name query. A WhatId shared by several tasks is stored once.
        var OrderedList = new Dictionary<string, Dictionary<string, IdValueClass>>(StringComparer.CurrentCultureIgnoreCase);
        Dictionary<string, IdValueClass> idList = null;
        foreach (MTask item in list)
        {
            if (!string.IsNullOrEmpty(item.RelatedObject))
            {
                if (!OrderedList.TryGetValue(item.RelatedObject, out idList))
                {
                    idList = new Dictionary<string, IdValueClass>();
                    OrderedList.Add(item.RelatedObject, idList);
                }
                if (!idList.ContainsKey(item.WhatId))
                {
                    idList.Add(item.WhatId, new IdValueClass(item.WhatId, "", item));
                }
            }
        }

        foreach (var entry in OrderedList)
        {
            var objectType = entry.Key;
            idList = entry.Value;
            var tasks = HomePageUtils.GetIdNameList(objectType, idList.Keys.ToList());
            // Every task in the list is checked against the ids returned for this type, not only
            // the tasks of that type, and takes the first matching name. A task whose id matches
            // in no type keeps its WhatName.
            foreach (MTask data in list)
            {
                foreach (var task in tasks)
                {
                    if (data.WhatId == task.Id)
                    {
                        data.WhatName = task.Value;
                        break;
                    }
                }
            }
        }
    }
    #endregion
    #region IHomePageVM Members

    public IHomePageWidget HomePageWidget
    {
        get
        {
            return _hpWidget;
        }
        set
        {
            _hpWidget = value;
        }
    }

    public double SectionWidth
    {
        // The widget takes 0.6 when it has tasks and 0.3 when the list is empty, the same width
        // the sync widget always uses.
        get { return IsAnyData ? 0.6 : 0.3; }
    }

    public bool IsAnyData
    {
        get { return HasData; }
    }

    private IHomePageWidget _hpWidget;

    public string BackName
    {
        get
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            return (navigationService as NavigationService).GetPreviousPageName();
        }
    }
	#endregion
}
