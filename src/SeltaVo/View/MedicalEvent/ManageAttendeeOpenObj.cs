/*
 * Opens an event attendee record from a list row through one shared object. The object is created
 * on first request and reused after that. Its command hands the selected row to a method that asks
 * the view-model builder for a read-only view model and then navigates to it.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MedicalEvent
{
    class ManageAttendeeOpenObj
    {
        static ManageAttendeeOpenObj _instance;
        private ManageAttendeeOpenObj()
        {
        }

        internal static ManageAttendeeOpenObj GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ManageAttendeeOpenObj();
                // A new instance always starts with IsConnectedMode false.
                _instance.IsConnectedMode = false;
            }
            return _instance;
        }

        public void OpenConnectedOrStubObject(object sobject)
        {
            var attendee = sobject as SeltaVo.Model.MEventAttendee;
            // Any parameter that is not an MEventAttendee, null included, does nothing.
            if (attendee == null)
                return;
            VMBase vmBase = ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder >().CreateInstance(
                attendee.id, "event_attendee__v", attendee.object_type__v, eObjectState.Read, null);

            ServiceLocator.Current.GetInstance<INavigationService>().Navigate("event_attendee__v", vmBase);
        }

        public RelayCommand<object> CommandOpenAttendeeObject
        {
            // Each read of this property builds a new RelayCommand, and every one of them calls
            // the same shared method.
            get { return new RelayCommand<object>((object selected) => { this.OpenConnectedOrStubObject(selected); }); }
        }

        public bool IsConnectedMode
        {
            get;
            set;
        }
    }
}
