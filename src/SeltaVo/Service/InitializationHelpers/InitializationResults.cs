/*
 * Defines the abstract result that each page initializer returns, and two concrete results. Every
 * result reports a PageType, which the gateway later uses to pick its teardown.
 */
using SeltaVo.View;
using SeltaVo.ViewModel;

namespace SeltaVo.Service.InitializationHelpers
{
    public abstract class BaseInitializationResult
    {
        /// <summary>
        /// Each result class reports one fixed value here.
        /// </summary>
        public abstract PageTypeEnum PageType { get; }
    }

    public class CallSignaturePageResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get { return PageTypeEnum.CallSignaturePage; }
        }

        /// <summary>
        /// Holds the parameter as it was passed, or null when the parameter was of another type.
        /// </summary>
        public ViewModel.Call.VMSignaturePage VMSignaturePage { get; set; }
    }

    public class CommercialInsightListPageResult : BaseInitializationResult
    {
        public override PageTypeEnum PageType
        {
            get { return PageTypeEnum.CommercialInsightListPage; }
        }

        public ViewModel.CommercialInsights.VMCommercialInsightListPage VM { get; set; }
    }
}
