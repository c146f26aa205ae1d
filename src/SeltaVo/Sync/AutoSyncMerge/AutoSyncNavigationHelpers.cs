/*
 * Decides from the type of the current page whether an auto-sync merge must wait, and which pages
 * need a close warning. Blocking covers the warning pages, the login page, media-library and
 * player pages, and any time media is syncing; a navigation that is still in progress can supply
 * its own answer.
 */
using System;
using CommonServiceLocator;
using SeltaVo.Service;
using SeltaVo.View;
using SeltaVo.View.AOC;
using SeltaVo.View.Call;
using SeltaVo.View.CoachReporting;
using SeltaVo.View.ConsentCapture;
using SeltaVo.View.Contract;
using SeltaVo.View.Email;
using SeltaVo.View.MedicalEvent;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Views.Interfaces;

namespace SeltaVo.Sync.AutoSyncMerge
{
    /// <summary>
    /// See interface file for documentation.
    /// </summary>
    public class AutoSyncNavigationHelpers : IAutoSyncNavigationHelpers
    {
        /// <summary>
        /// The type must equal one of the listed page types exactly; a subclass of one of them does
        /// not match. Null returns false.
        /// </summary>
        public bool ShowCloseWarningForPage(Type pageType)
        {
            if (pageType == null) return false;

            if (pageType == typeof(VerticalSectionPage) ||
                pageType == typeof(OrderSignaturePage) ||
                pageType == typeof(AOCSignaturePage) ||
                pageType == typeof(SignaturePage) ||
                pageType == typeof(RemoteSignaturePage) ||
                pageType == typeof(MIRemoteSignaturePage) ||
                pageType == typeof(MISignaturePage) ||
                pageType == typeof(MedicalEventSignInPage) ||
                pageType == typeof(SurveyTargetExecutionPage) ||
                pageType == typeof(AdvCoachingReportSurveyPage) ||
                pageType == typeof(ApprovedEmailPage) ||
                pageType == typeof(ContractPartnerSignaturePage) ||
                pageType == typeof(VConsentCapture) ||
                pageType == typeof(EmailOptinSignaturePage) ||
                pageType == typeof(DeliverySplitPage)||
                pageType == typeof(SamplesOptInPage)
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocks merging on any close-warning page, on the login page, and whenever IsClmPageType
        /// is true.
        /// </summary>
        public bool ShouldBlockMerge(Type pageType)
        {
            if (ShowCloseWarningForPage(pageType))
            {
                return true;
            }

            if (pageType == typeof(PageLogin))
            {
                return true;
            }

            if (IsClmPageType(pageType))
            {
                return true;
            }

            return false;
        }

        public bool IsClmPageType(Type pageType)
        {
            // Evaluated as (type test) || IsMediaSyncing, so an active media sync blocks merging
            // on any page, even when pageType is null.
            return pageType is Type
                && (typeof(IMediaLibraryPlaceholderPage).IsAssignableFrom(pageType)
                    || typeof(IClmPlayerContainerPage).IsAssignableFrom(pageType))
                || ServiceLocator.Current.GetInstance<IMediaUpdateTrigger>().IsMediaSyncing;
        }

        /// <summary>
        /// A non-null in-progress navigation status takes precedence over the current page's type.
        /// </summary>
        public bool CheckCurrentNavMergeStatus()
        {
            INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            if (navigationService.InProgressNavigationMergeStatus != null)
            {
                return (bool)navigationService.InProgressNavigationMergeStatus;
            }

            Type pageType = navigationService.GetCurrentPageType();
            return !ShouldBlockMerge(pageType);
        }
    }
}
