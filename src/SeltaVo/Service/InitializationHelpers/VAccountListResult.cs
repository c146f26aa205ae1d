/*
 * Result for the My Accounts page, carrying its view model and the scroll position to restore.
 */
using SeltaVo.ViewModel;

namespace SeltaVo.Service.InitializationHelpers
{
    public class VAccountListResult: BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get  { return PageTypeEnum.MyAccounts; }
        }

        public VMAccounts VMAccounts { get; set; }
        /// <summary>
        /// Set only from the ScrollPosition filter, and 0 otherwise.
        /// </summary>
        public double LastScrollPosition { get; set; }
    }
}
