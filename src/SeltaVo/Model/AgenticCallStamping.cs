/*
 * Decides whether a record gets the agentic-call flag set and sets it when allowed. The global
 * switch is read from the ai_settings__v settings group, ownership is checked against the current
 * user, and the field is checked for existence and writability through the metadata provider,
 * which is fetched from the service locator on every access. Callers run QualifiesToStamp first
 * and StampAgenticCallEnabled second, and ShouldStampNewPlannedCall chains both on a throwaway
 * MCall. SelectAgenticCallEnabledField adds the flag to a query only where the field exists, so
 * reads do not fail on objects that lack it.
 */
namespace SeltaVo.Model;

using System.Collections.Generic;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;

public static class AgenticCallStamping
{
    private static IMetadataProvider MetadataProvider
    {
        get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
    }

    /// <summary>
    /// Reads the flag from the ai_settings__v group and falls back to false when the setting is
    /// absent.
    /// </summary>
    public static bool IsAgenticCallEnabled()
    {
        return TortenexSettings.GetBooleanWithDefault("enable_agentic_call__v", false, "ai_settings__v");
    }

    /// <summary>
    /// Returns true only when the switch is on, the record is not null, and its owner matches the
    /// current user id by exact, case-sensitive comparison.
    /// </summary>
    public static bool QualifiesToStamp(SObject record, bool agenticCallEnabled)
    {
        if (record == null || !agenticCallEnabled)
        {
            return false;
        }

        // A missing user info object gives a null id, and that makes the method return false
        // rather than matching records whose owner is empty.
        var currentUserId = MetadataProvider.GetUserInfo()?.userId;
        return !string.IsNullOrEmpty(currentUserId)
            && string.Equals(record.ownerid__v, currentUserId, StringComparison.Ordinal);
    }

    /// <summary>
    /// The checks run from cheapest to most expensive: the record's own value is checked before any
    /// metadata lookup.
    /// </summary>
    public static bool CanStampField(SObject record)
    {
        if (record == null || string.IsNullOrEmpty(record.SObjName))
        {
            return false;
        }

        // If already stamped, skip
        if ((record.GetValue("agentic_call_enabled__v") as bool?) == true)
        {
            return false;
        }

        // Check if the field exists on this object
        if (!MetadataProvider.DoesFieldExist(record.SObjName, "agentic_call_enabled__v"))
        {
            return false;
        }

        // Check if field is updateable/creatable
        return MetadataProvider.IsFieldUpdateOrCreatable(record.SObjName, "agentic_call_enabled__v");
    }

    public static void StampAgenticCallEnabled(SObject record)
    {
        if (CanStampField(record))
        {
            record.SetValue("agentic_call_enabled__v", true);
        }
    }

    /// <summary>
    /// Leaves selectFields unchanged when the object has no such field, so the query never names a
    /// column that is missing.
    /// </summary>
    public static void SelectAgenticCallEnabledField(ISet<string> selectFields, string objectName)
    {
        if (MetadataProvider.DoesFieldExist(objectName, "agentic_call_enabled__v"))
        {
            selectFields.Add("agentic_call_enabled__v");
        }
    }

    /// <summary>
    /// Helper method to stamp a new MCall record before insert.
    /// </summary>
    /// <param name="userId">The owner user ID</param>
    /// <returns>True if stamping was applied</returns>
    public static bool ShouldStampNewPlannedCall(string userId)
    {
        // The MCall is never saved; it only carries the owner id through the same checks that real
        // records go through.
        var mcall = new MCall { ownerid__v = userId };
        bool enabled = IsAgenticCallEnabled();

        if (QualifiesToStamp(mcall, enabled))
        {
            StampAgenticCallEnabled(mcall);
        }

        // Comparing the nullable value with true makes both unset and false return false.
        return mcall.agentic_call_enabled__v == true;
    }
}
