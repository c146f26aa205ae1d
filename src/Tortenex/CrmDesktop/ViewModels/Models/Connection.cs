/*
 * Holds a server connection's name, URL, selection and type, and raises change notifications for
 * each. For Production and Sandbox, the constructor ignores the given URL and uses a fixed login
 * URL. ToString and the array constructor convert to and from a "name;url" string.
 */
using ReactiveUI;
using MelneDor.Common.Applications.Metadata;

namespace Tortenex.CrmDesktop.ViewModels.Models;

public class Connection : ReactiveObject
{
    #region Backing Fields

    private string _DisplayName;

    private string _ServerUrl;

    private bool _IsSelected;

    #endregion

    #region Public Properties

    public string DisplayName
    {
        get => _DisplayName;
        set => this.RaiseAndSetIfChanged(ref _DisplayName, value);
    }

    public string ServerUrl
    {
        get => _ServerUrl;
        set
        {
            value = value?.TrimEnd('/');
            this.RaiseAndSetIfChanged(ref _ServerUrl, value);
        }
    }

    public bool IsSelected
    {
        get => _IsSelected;
        set => this.RaiseAndSetIfChanged(ref _IsSelected, value);
    }

    private ConnectionType _ConnectionType;
    public ConnectionType ConnectionType
    {
        get => _ConnectionType;
        set => this.RaiseAndSetIfChanged(ref _ConnectionType, value);
    }

    #region Readonly Properties

    /// <summary>
    /// Only Custom connections can be deleted.
    /// </summary>
    public bool CanBeDeleted => ConnectionType == ConnectionType.Custom;

    #endregion

    #endregion

    #region Construction
    public Connection(string displayName, 
        string serverUrl, 
        ConnectionType connectionType = ConnectionType.Custom)
    {
        DisplayName = displayName;

        ConnectionType = connectionType;

        // ConnectionType is assigned first because this choice reads the property rather than the
        // parameter.
        if (ConnectionType == ConnectionType.Production)
        {
            ServerUrl = "https://login.salesforce.com";
        }
        else if (ConnectionType == ConnectionType.Sandbox)
        {
            ServerUrl = "https://test.salesforce.com";
        }
        else
        {
            ServerUrl = serverUrl;
        }
    }

    /// <summary>
    /// Reverses ToString's "name;url" format. A missing name becomes "Unknown", a missing URL
    /// becomes empty, and the type is always Custom.
    /// </summary>
    public Connection(string[] parts)
        : this(parts != null && parts.Length >= 1 ? parts[0] : "Unknown", 
               parts != null && parts.Length >= 2 ? parts[1] : string.Empty, 
               ConnectionType.Custom)
    {
    }

    #endregion

    public override string ToString() => DisplayName + ";" + ServerUrl;
}
