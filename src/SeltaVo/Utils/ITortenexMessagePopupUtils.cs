/*
 * Awaitable message display; title is null when omitted.
 */
using System.Threading.Tasks;

namespace SeltaVo.Utils
{
    public interface ITortenexMessagePopupUtils
    {
        Task ShowMessageAsync(string message, string title = null);
    }
}
