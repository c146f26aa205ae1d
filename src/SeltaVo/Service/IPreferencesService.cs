/*
 * Declares load and save of the preferences model and an object-id resolver, extending IService.
 */
using Tortenex.CrmDesktop.Common.Interfaces;
using SeltaVo.Model;

namespace SeltaVo.Service
{
    public interface IPreferencesService : IService
    {
        MPreferences Load();
        bool Save(MPreferences model);
        string ResolveObjectId(string objectName, string id);
    }
}
