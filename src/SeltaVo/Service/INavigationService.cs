using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.ViewModel;

namespace SeltaVo.Service
{
    public interface INavigationService : INavigationServiceBase
    {
        /// <summary>
        /// Triggers a media update only when navigation allows it.
        /// </summary>
        void TriggerMediaUpdateIfSafe();
        bool? InProgressNavigationMergeStatus { get; }

        // We need this property so we can update
        // the History object after a Clone operation
        NavigationHistory History { get; set; }

        void NavigateTo(TortenexNavigationState dest);
        void NavigateTo(VMBase vm);

        /// <summary>
        /// Returns the top state without navigating.
        /// </summary>
        TortenexNavigationState Peek();
    }
}
