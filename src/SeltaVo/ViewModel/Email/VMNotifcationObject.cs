/*
 * Holds one notification message and raises a NotificationMessage change event on every set, even
 * when the value is unchanged.
 */
namespace SeltaVo.ViewModel.Email
{
    public class VMNotifcationObject : TortenexObservableObject
    {
        private string _notificationMessage;

        public string NotificationMessage
        {
            get
            {
                return _notificationMessage;
            }
            set
            {
                _notificationMessage = value;
                RaisePropertyChanged("NotificationMessage");
            }
        }
    }
}
