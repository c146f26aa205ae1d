/*
 * Reads an embedded manifest resource of the executing assembly and returns its whole text
 * asynchronously.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MelneDor.Common.Applications.Services;

using MelneDor.Common.Applications.Interfaces;

public class ResourceService : IResourceService
{
    public ResourceService()
    {
    }

    public async Task<string> GetResourceContentsAsync(string resourceName)
    {
        string resourceAsText = null;

        // Null, empty or whitespace names skip the lookup and return null; a name with no matching
        // resource gives a null stream, which the StreamReader constructor rejects.
        if (!string.IsNullOrWhiteSpace(resourceName))
        {
            using var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            using var reader = new StreamReader(resourceStream);

            resourceAsText = await reader.ReadToEndAsync();
        }

        return resourceAsText;
    }
}
