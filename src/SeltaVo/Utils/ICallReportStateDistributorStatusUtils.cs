/*
 * The return type is bool?, so null is a third outcome that callers must handle beside true and
 * false.
 */
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Utils
{
    public interface ICallReportStateDistributorStatusUtils
    {
        bool? GetStateDistributorStatus(string recordType, bool isPersonalCall, MAddress callAddress, MAddress stateDistributorAddress);
    }
}
