/*
 * Exposes ISI/PI footers in a string-keyed dictionary, an enable flag, a lookup by user language
 * code, and an Init method that takes a short-link result.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public interface IIsiPiDataService
    {
        void Init(ShortLinkResult shortLink);

        Dictionary<string, IsiPiFooter> IsiPiMessages { get; }

        bool IsIsiPiFooterEnabled { get; }

        IsiPiFooter TryGetIsiPiMessagesByUserLanguageCode(string userLanguageCode);
    }
}
