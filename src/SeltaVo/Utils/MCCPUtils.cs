/*
 * Converts the MCCP activity preference between the string stored by the preferences provider and
 * the MCCPActivityType enum, so reads and writes use the same two string values.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace SeltaVo.Utils;

public class MCCPUtils
{
    public static MCCPActivityType GetActivityStatus()
    {
        // Any stored value other than the two recognized strings, including null, falls back to
        // MyActivity.
        MCCPActivityType type = MCCPActivityType.MyActivity;
        IPreferencesProvider preferences = ServiceLocator.Current.GetInstance<IPreferencesProvider>();
        switch (preferences.MCCPActivityType)
        {
            case "my_activity__v":
                type = MCCPActivityType.MyActivity;
                break;
            case "team_activity__v":
                type = MCCPActivityType.TeamActivity;
                break;
        }

        return type;
    }

    public static void SetActivityStatus(MCCPActivityType value)
    {
        IPreferencesProvider preferences = ServiceLocator.Current.GetInstance<IPreferencesProvider>();
        // Enum values other than these two leave the stored preference unchanged.
        switch (value)
        {
            case MCCPActivityType.MyActivity:
                {
                    preferences.MCCPActivityType = "my_activity__v";
                    break;
                }

            case MCCPActivityType.TeamActivity:
                {
                    preferences.MCCPActivityType = "team_activity__v";
                    break;
                }
        }
    }
}
