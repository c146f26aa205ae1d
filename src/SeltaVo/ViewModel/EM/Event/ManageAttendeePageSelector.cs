/*
 * Opens the manage attendees page, passing the event object as the navigation parameter.
 */
using System;
using System.Threading.Tasks;
using SeltaVo.Model;
using SeltaVo.Service;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.EM.Event
{
    public class ManageAttendeePageSelector
    {
        private readonly SObject _eventObject;
        private readonly Func<Task> _callbackWhenDone;

        public ManageAttendeePageSelector(SObject eventObject, Func<Task> callbackWhenDone = null)
        {
            _eventObject = eventObject;
            _callbackWhenDone = callbackWhenDone;
        }

        public void GoToManageAttendeePage(bool forceToAttendeePage = false)
        {
            // The navigation service is resolved from the service locator on each call.
            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("ManageAttendeesPage", _eventObject);
        }
    }
}
