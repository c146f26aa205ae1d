/*
 * Declares asynchronous calls that open a relative URL, an object record, the home page or a tab,
 * each returning a bool.
 */
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.ValroNor
{
    public interface IGoOnlineService
    {
        Task<bool> OpenUrl(string relativeUrl);

        Task<bool> GoOnline(string objectName, string objectId);

        Task<bool> OpenHomePage();

        Task<bool> OpenTabOrHomePage(string tabLabel);

        Task<bool> OpenTabOrAnalytics(string tabLabel);
    }
}
