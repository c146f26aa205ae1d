/*
 * Data service that treats Task records as special when writing to the sync table. Task updates
 * always qualify, and any log key containing "Task" reports that an update log is needed.
 */
using SeltaVo.Model;

namespace SeltaVo.Repository;

public class UpdateLogDataService : DataService
{
    protected override bool CanSObjUpdateSyncTable(SObject sobject, bool updateMode)
    {
        // Only an update of a Task qualifies here. Task inserts and all other objects are left to
        // the base class rule.
        if ("Task".Equals(sobject.SObjName) & updateMode)
        {
            return true;
        }
        return base.CanSObjUpdateSyncTable(sobject, updateMode);
    }

    /// <summary>
    /// The match is on a substring and is case-sensitive, so "MyTaskList" returns true while "task"
    /// and null return false.
    /// </summary>
    public static bool AddUpdateLog(string key)
    {
        // Everytime updating task record we should create a update log
        if (!string.IsNullOrEmpty(key) && key.Contains("Task"))
        {
            return true;
        }
        return false;
    }
}
