/*
 * User preferences: last view and territory, scheduler and call settings, event management flags
 * and a time zone. They are saved through Save, optionally with a view and territory, and reloaded
 * with Reload.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

public interface IPreferencesProvider : IProvider
{
    string LastViewId { get; }

    string LastTerrId { get; }

    int CallsPerDay { get; set; }

    bool CollapseSchedule { get; set; }

    bool DisableCallCycle { get; set; }

    string LastSchedulerAccountList { get; set; }

    string MCCPActivityType { get; set; }

    bool IsEventManagementUser { get; }

    bool IsEventManagementUserEnabled { get; }

    string EventCountryConfiguration { get; }

    string TimeZone { get; set; }

    string SchedulerLayout { get; set; }
    bool SchedulerShowWeekends { get; set; }

    void Save();

    void Save(string viewId, string terrId);

    /// <summary>
    /// Takes the available views as tuples pairing a view ID with a restriction flag.
    /// </summary>
    void ValidLastViewIfPossible(List<(string viewId, bool isRestricted)> availableViews);
    void Reload();
    void AutoUploadIfChangesMade();
}
