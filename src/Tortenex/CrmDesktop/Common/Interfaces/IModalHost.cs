/*
 * Holds the current modal, which can be null, shows one and awaits its ExecResult, and closes it
 * with a given result.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.Interfaces;

public interface IModalHost
{
    IModalVM? ModalVM { get; }
    Task<ExecResult> ShowModal(IModalVM modalVM);
    Task CloseModal(ExecResult execResult);
}
