namespace SeltaVo.ViewModel.MyAccounts
{
    /// <summary>
    /// The modal view model that edits account lists; VMAccounts tells it when a list it shows
    /// was deleted.
    /// </summary>
    public interface IEditAccountListVM
    {
        void NotifyAccountListDeleted(string accoutListViewId);
    }
}
