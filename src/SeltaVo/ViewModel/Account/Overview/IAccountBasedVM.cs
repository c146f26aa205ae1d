/*
 * Contract for view models tied to one account, exposing only its read-only id.
 */
namespace SeltaVo.ViewModel.Account.Overview;

public interface IAccountBasedVM
{
    string AccountId { get; }
}
