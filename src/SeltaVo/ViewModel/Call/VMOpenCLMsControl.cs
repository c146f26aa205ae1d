/*
 * View model for one call attendee that supplies the media label from a message catalog lookup,
 * passing "Media" as the default text.
 */
#nullable enable
using SeltaVo.Settings;


namespace SeltaVo.ViewModel.Call
{
    public class VMOpenCLMsControl : TortenexObservableObject
    {
        public VMCallEntity Attendee { get; set; }

        public VMOpenCLMsControl(VMCallEntity attendee) : base()
        {
            Attendee = attendee;
        }

        public string MediaLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MEDIA, MessageCatalogConstants.MSG_CAT_IPAD, "Media");
    }
}
