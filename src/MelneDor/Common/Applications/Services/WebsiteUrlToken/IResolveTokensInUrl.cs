/*
 * Resolves the tokens in a URL through a list of token resolvers; the two enums name the user and
 * account tokens.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    public interface IResolveTokensInUrl
    {
        List<IUrlTokenResolver> TokenResolvers { get; }
        string Url { get; }
        string Resolve();
    }

    public enum WebsiteUrlUserToken
    {
        userEmailAddress,
        userName
    }

    public enum WebsiteUrlAccountToken
    {
        accTitle,
        accFname,
        accLname,
        accCredentials,
    }
}
