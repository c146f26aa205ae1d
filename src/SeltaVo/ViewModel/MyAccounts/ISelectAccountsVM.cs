namespace SeltaVo.ViewModel.MyAccounts
{
    /// <summary>
    /// Marks the modal view model that selects the accounts of an account list.
    /// </summary>
    public interface ISelectAccountsVM
    {
    }
}
