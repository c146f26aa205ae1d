using SQLite;

namespace SeltaVo.Settings;

/// <summary>
/// Instance wrapper over the static MessageManager so callers can depend on ITortenexMessageManager
/// instead of the static class.
/// </summary>
public class TortenexMessageManager : ITortenexMessageManager
{
    public string GetMessageCatalogWithDefault(string name, string category, string def, params string[] bindVals)
    {
        // No connection is passed here, unlike MessageManagerAgent, so the lookup uses whatever
        // store MessageManager picks itself.
        return MessageManager.getMessageCatalogWithDefault(name,category,def,bindVals);
    }

    public string GetMessageCatalog(string name, string category, params string[] bindVals)
    {
        return MessageManager.getMessageCatalog(name, category, bindVals);
    }
}
