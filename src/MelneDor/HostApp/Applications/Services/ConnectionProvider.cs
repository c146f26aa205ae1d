/*
 * Holds the login connections offered to the user. The list always starts with two built-in
 * entries, production and sandbox, with localized names. Custom entries parsed from the app
 * settings string follow, sorted by display name. Custom connections can be added, updated by
 * label or removed, and SerializeToSetting writes the custom ones back in the same '~'-separated
 * format. URLs entered by the user are normalized to an absolute https form before they are
 * stored. Changes to the collection are made under a lock on the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneDor.Common.Applications.Metadata;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Collections;
using Tortenex.CrmDesktop.Common.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using DynamicData.Binding;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace MelneDor.HostApp.Applications.Services;

public class ConnectionProvider : ReactiveObject, IConnectionProvider
{
    /// <summary>
    /// The explicit interface member exposes the same observable collection as a plain IList.
    /// </summary>
    IList<Tortenex.CrmDesktop.ViewModels.Models.Connection> IConnectionProvider.Connections => Connections;

    public ObservableCollectionExtended<Tortenex.CrmDesktop.ViewModels.Models.Connection> Connections { get; } = [];

    private Tortenex.CrmDesktop.Common.Localization.ILocalizationService LocalizationService { get; }
    private IAppSettingsProvider AppSettingsProvider { get; }

    public ConnectionProvider(ILocalizationService localizationService, IAppSettingsService appSettingsService)
    {
        LocalizationService = localizationService;
        AppSettingsProvider = appSettingsService.AppSettingsProvider;
        // The list is built once from settings when the object is constructed.
        AddConnections(AppSettingsProvider.CustomConnections);
    }

    private void AddConnections(string? customConnections)
    {
        lock (Connections)
        {
            // Clearing first makes the two built-ins the first entries; custom entries are
            // appended after them.
            Connections.Clear();
            Connections.Add(new Tortenex.CrmDesktop.ViewModels.Models.Connection(LocalizationService.GetLocalizedText(LocalizedMessageType.PRODUCTION_CONNECTION_NAME), "https://login.salesforce.com", ConnectionType.Production));
            Connections.Add(new Tortenex.CrmDesktop.ViewModels.Models.Connection(LocalizationService.GetLocalizedText(LocalizedMessageType.TEST_CONNECTION_NAME), "https://test.salesforce.com", ConnectionType.Sandbox));
        }

        if (!string.IsNullOrEmpty(customConnections))
        {
            // Entries are separated by '~', and each entry's ';'-separated fields go to the
            // Connection constructor; for example "a~b" gives two custom entries.
            var serverConnections = customConnections.Split(['~']);

            if (serverConnections != null)
            {
                lock (Connections)
                {
                    Connections.AddRange(serverConnections.Select(x => new Tortenex.CrmDesktop.ViewModels.Models.Connection(x.Split([';']))).OrderBy(x => x.DisplayName));
                }
            }
        }

        // Matching is by display name and ignores case. When nothing matches, no entry is
        // selected.
        if (!string.IsNullOrWhiteSpace(AppSettingsProvider.SelectedConnectionName))
        {
            var connectionToSelect = Connections.FirstOrDefault(x => x.DisplayName.ToLower() == AppSettingsProvider.SelectedConnectionName.ToLower());
            if (connectionToSelect != null)
            {
                connectionToSelect.IsSelected = true;
            }
        }
    }

    public string SerializeToSetting()
    {
        lock (Connections)
        {
            // Only Custom entries are written, because the built-ins are recreated from localized
            // text at startup. Trim removes any separator left at either end.
            return string.Join("~", Connections.Where(x => x.ConnectionType == ConnectionType.Custom).Select(x => x.ToString()).ToArray()).Trim('~');
        }
    }

    /// <summary>
    /// Returns null and changes nothing when the label or URL is blank. A URL that cannot be
    /// normalized throws, with the original input as the message. Labels are matched
    /// case-insensitively against all entries, including the built-ins, and a match only has its
    /// URL replaced.
    /// </summary>
    public Tortenex.CrmDesktop.ViewModels.Models.Connection? AddOrReplaceConnection(string hostLabel, string hostUrl)
    {
        Tortenex.CrmDesktop.ViewModels.Models.Connection? retVal = null;
        if (!string.IsNullOrWhiteSpace(hostLabel) && !string.IsNullOrWhiteSpace(hostUrl))
        {
            var hostLabelFixed = hostLabel.Trim();
            var hostUrlFixed = hostUrl.Trim();
            if (!CheckConnectionUrl(ref hostUrlFixed))
            {
                throw new Exception(hostUrl);
            }

            lock (Connections)
            {
                retVal = Connections.FirstOrDefault(x => x.DisplayName.ToLowerInvariant() == hostLabelFixed.ToLowerInvariant());
                if (retVal == null)
                {
                    retVal = new Tortenex.CrmDesktop.ViewModels.Models.Connection(hostLabelFixed, hostUrlFixed, ConnectionType.Custom);
                    Connections.Add(retVal);

                    // After an addition the whole list is re-sorted by display name. This can move
                    // the built-ins away from the top, unlike the order set by AddConnections.
                    var connectionsToSave = Connections.OrderBy(x => x.DisplayName).ToList();
                    Connections.Clear();
                    Connections.AddRange(connectionsToSave);
                }
                else
                {
                    retVal.ServerUrl = hostUrlFixed;
                }
            }
        }
        return retVal;
    }

    public static bool CheckConnectionUrl(ref string url)
    {
        var temp = url;
        if (!ValidateUrl(ref temp))
        {
            // if url contains scheme it is wrong else prepend "https"
            if (temp.Contains(Uri.SchemeDelimiter))
            {
                return false;
            }

            temp = $"{Uri.UriSchemeHttps}{Uri.SchemeDelimiter}{temp}";
            if (!ValidateUrl(ref temp))
            {
                return false;
            }
        }

        url = temp;
        return true;
    }

    /// <summary>
    /// Any absolute URI is accepted. A non-https scheme is rewritten to https, and port -1 resets
    /// it to the scheme default, so an http address on port 8080 comes back as https with no
    /// explicit port. The stored value is AbsoluteUri, which is the normalized form of the address.
    /// Exceptions while building the URI give false.
    /// </summary>
    private static bool ValidateUrl(ref string url)
    {
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uriResult))
            {
                if (uriResult.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                {
                    url = uriResult.AbsoluteUri;
                    return true;
                }
                // convert to "https" 
                var uri = new UriBuilder(uriResult);
                uri.Scheme = Uri.UriSchemeHttps;
                uri.Port = -1;
                uriResult = uri.Uri;
                url = uriResult.AbsoluteUri;
                return true;
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    /// <summary>
    /// Returns false for null or for an entry that is not in the list. Any entry, built-ins
    /// included, can be removed.
    /// </summary>
    public bool RemoveConnection(Tortenex.CrmDesktop.ViewModels.Models.Connection? connection)
    {
        bool retVal = false;

        if (connection != null)
        {
            lock (Connections)
            {
                if (Connections.Contains(connection))
                {
                    Connections.Remove(connection);
                    retVal = true;
                }
            }
        }
        return retVal;
    }
}
