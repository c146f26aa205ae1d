using System;

namespace Tortenex.CrmDesktop.Common.Interfaces;

/// <summary>
/// A view model that a view or modal host can show. View is the old view link, kept obsolete as
/// on ViewModelBase.
/// </summary>
public interface IViewModel
{
    [Obsolete]
    object View { get; }
}
