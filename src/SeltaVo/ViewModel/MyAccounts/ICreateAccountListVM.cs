namespace SeltaVo.ViewModel.MyAccounts;

/// <summary>
/// Marks the modal view model that creates an account list.
/// </summary>
public interface ICreateAccountListVM
{
}
