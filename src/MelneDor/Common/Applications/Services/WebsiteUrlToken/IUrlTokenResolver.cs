/*
 * One URL token resolver: reports whether it supports a token, and resolves a token to a string.
 */
namespace MelneDor.Common.Applications.Services.WebsiteUrlToken
{
    public interface IUrlTokenResolver
    {
        bool IsSupported(string token);
        string ResolveToken(string token);
    }
}
