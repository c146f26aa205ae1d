/*
 * Serves message catalog text and counts of new slides, and signals message updates by
 * incrementing a counter that raises property change notifications.
 */
namespace MelneDor.Common.Applications.Services {
    #region Usings

    using CommonServiceLocator;
    using Tortenex.CrmDesktop.Common.Interfaces.Services;
    using Tortenex.CrmDesktop.Common.Models;
    using Tortenex.CrmDesktop.Common.Utilities;
    using SeltaVo;
    using SeltaVo.Settings;

    #endregion

    public class MessageService : NotifyBase, IMessageService {
        private int _MessageUpdateCount;

        public int MessageUpdateCount {
            get {
                return _MessageUpdateCount;
            }
            private set {
                _MessageUpdateCount = value;
                RaisePropertyChanged(nameof(MessageUpdateCount));
            }
        }

        public string GetMessageText(string name, string category, string defaultValue = null) {
            // Until MessagesUpdated has run at least once the counter is 0, so callers get
            // defaultValue without consulting MessageManager.
            if(MessageUpdateCount == 0) {
                return defaultValue;
            }

            return MessageManager.getMessageCatalogWithDefault(name, category, defaultValue);
        }

        public int UnreadKeyMessageCount(string presentationId) {
            // The presentation and its slides are read by id through the presentation service the
            // rest of the program resolves; deleted slides do not count.
            var pres = ServiceLocator.Current.GetInstance<ICustomPresentationService>().GetPresentation(presentationId);
            // A missing presentation or slide list counts as 0.
            return pres?.ExistingPresentationSlides?.Count(slide => slide.IsNew) ?? 0;
        }

        public void MessagesUpdated() {
            // The increment is dispatched to the UI thread, so PropertyChanged is raised there.
            DispatcherHelper.CheckBeginInvokeOnUi(() => {
                MessageUpdateCount++;
            });
        }
    }
}
