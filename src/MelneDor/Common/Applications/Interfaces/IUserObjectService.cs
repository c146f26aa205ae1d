/*
 * Exposes the current user record, its language and language code, plus a CleanUp call.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Interfaces;

public interface IUserObjectService
{
    public user__sys CurrentUser { get; }
    public string CurrentUserLanguage { get; }
    public string CurrentUserLanguageCode { get; }
    void CleanUp();
}
