/*
 * Extends IModalVM and IViewModel with positive and negative CommunityToolkit RelayCommands,
 * neither of which takes a parameter.
 */
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface IModalCmdVM : IModalVM, IViewModel
    {
        RelayCommand PositiveCmd { get; }
        RelayCommand NegativeCmd { get; }
    }
}
