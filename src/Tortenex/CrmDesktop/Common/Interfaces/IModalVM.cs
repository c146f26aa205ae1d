/*
 * A view model run as a modal: StartModal yields the result, and FinishModal ends it with one.
 */
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.Interfaces;

public interface IModalVM : IViewModel
{
    Task<ExecResult> StartModal();
    Task FinishModal(ExecResult execResult);
}
