/*
 * Panel for editing an attachment's description. Its cancel, save and description labels come from
 * the message catalog at construction, with English defaults, and once loaded it puts keyboard
 * focus in the description text box.
 */
#nullable disable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using System.Runtime.InteropServices.WindowsRuntime;

namespace SeltaVo.View.Controls.Attachments
{
    public sealed partial class VEditDescription : UserControl
    {
        /// <summary>
        /// These labels are plain auto-properties without change notification; they are set once,
        /// in the constructor.
        /// </summary>
        public string LabelCancel 
		{ 
			get;
			set;
		}

		public string LabelSave 
		{ 
			get;
			set;
		}

		public string LabelDescription 
		{ 
			get;
			set;
		}

        public VEditDescription()
        {
            this.InitializeComponent();
            LabelCancel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            LabelSave = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            LabelDescription =  MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_DESCRIPTION, MessageCatalogConstants.MSG_CAT_TABLET, "Description");

            // The Focus call is queued on the DispatcherQueue, so it runs after this Loaded
            // handler returns rather than inside it.
            Loaded += (_, _) =>
            {
                DispatcherQueue.TryEnqueue(() => { attachmentDescriptionTextbox.Focus(FocusState.Programmatic);});
            };
        }
    }
}
