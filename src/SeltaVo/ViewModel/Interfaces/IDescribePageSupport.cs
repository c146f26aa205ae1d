namespace SeltaVo.ViewModel.Interfaces
{
    /// <summary>
    /// A view model that holds a describe-page control; a clone drops it so the original's stays.
    /// </summary>
    public interface IDescribePageSupport
    {
        void ClearDescribePageControl();
    }
}
