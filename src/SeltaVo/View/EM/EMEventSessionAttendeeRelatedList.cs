/*
 * Adds entries to the base related list's new-record arguments. On an `em_event_session__v` parent
 * page, it copies the session's `event__v` into `ctrl_event__v`. On every page, it stores the
 * current top of the navigation stack under `NavigationState`.
 */
using System.Collections.Generic;
using CommonServiceLocator;
using SeltaVo.Model.EM;
using SeltaVo.Service;
using SeltaVo.ViewModel.EM;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.EM
{
    internal class EMEventSessionAttendeeRelatedList : TortenexRelatedList
    {
        /// <summary>
        /// Looked up from the service locator on each access rather than cached.
        /// </summary>
        private INavigationService NavigationService => ServiceLocator.Current.GetInstance<INavigationService>();

        internal override Dictionary<string, object> AddNewArgs()
        {
            var args = base.AddNewArgs();
            if (DescribeControl.ParentPage?.ObjectName == "em_event_session__v")
            {
                // This cast assumes the base data context's model is an `MEMEventSession` whenever
                // the parent page is a session page.
                var memEvent = (MEMEventSession)DataContext.BaseDataContext.Model;
                args["ctrl_event__v"] = memEvent.event__v;
            }
            args["NavigationState"] = NavigationService.Peek();
            return args;
        }
    }
}
