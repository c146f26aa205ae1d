/*
 * Works out, once at construction, which of the IsDCR, IsRequired and IsPending flags a field
 * indicator shows, using a field type and a pending flag. It also exposes fixed icon URIs and
 * tooltip texts read from the message catalog, with a default for each text. The constructor
 * stores its inputs and loads the texts, then calls InitDCRInfo. InitDCRInfo sets the flags
 * through SetProperty so bound views are notified.
 */
using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls
{
    public class DCRInfo : TortenexObservableObject
    {
        private const string PENDING_ICON_URI = "ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-dcr-pending.svg";
        private const string DCR_ICON_URI = "ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-dcr.svg";
        private const string REQUIRED_ICON_URI = "ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-dcr-req.svg";

        private readonly DCRFieldType _dcrType;
        private readonly bool _hasPendingDCR;
        private bool _isDCR;
        private bool _isRequired;
        private bool _isPending;

        /// <summary>
        /// displayPendingDCRIcon forces IsPending to true whatever the type or hasPendingDCR; e.g.
        /// (false, ModifyHistory, true) ends with only IsPending set.
        /// </summary>
        public DCRInfo(bool hasPendingDCR, DCRFieldType dcrType, bool displayPendingDCRIcon = false)
        {
            _dcrType = dcrType;
            _hasPendingDCR = hasPendingDCR;
            DisplayPendingDCRIcon = displayPendingDCRIcon;

            PendingInfoText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_DCR_EXIST,
                MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_PENDING);
            DCRInfoText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_LOCK_ICON_MESSAGE,
                MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_MODIFY);
            // Uses the same message key and default as DCRInfoText, so the required and DCR
            // tooltips read the same.
            RequiredInfoText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_LOCK_ICON_MESSAGE,
                MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_MODIFY);

            // Must run last, because InitDCRInfo reads _dcrType, _hasPendingDCR and
            // DisplayPendingDCRIcon.
            InitDCRInfo();
        }

        public bool IsDCR
        {
            get => _isDCR;
            set => SetProperty(ref _isDCR, value);
        }

        public bool IsRequired
        {
            get => _isRequired;
            set => SetProperty(ref _isRequired, value);
        }

        public bool IsPending
        {
            get => _isPending;
            set => SetProperty(ref _isPending, value);
        }

        /// <summary>
        /// Fixed at construction; InitDCRInfo reads it to force the pending flag.
        /// </summary>
        public bool DisplayPendingDCRIcon { get; private set; }

        /// <summary>
        /// Unlike the flags above, these texts raise no change notification when they are set.
        /// </summary>
        public string DCRInfoText { get; set; }

        public string PendingInfoText { get; set; }

        public string RequiredInfoText { get; set; }

        public string PendingIconUri => PENDING_ICON_URI;

        public string DCRIconUri => DCR_ICON_URI;

        public string RequiredIconUri => REQUIRED_ICON_URI;

        /// <summary>
        /// Flags only go from false to true here. DCR sets IsDCR, Required sets IsRequired, and
        /// ModifyHistory or DCRRequest set neither. Each of these four adds IsPending when
        /// _hasPendingDCR is true; any other type leaves all flags false.
        /// </summary>
        private void InitDCRInfo()
        {
            switch (_dcrType)
            {
                case DCRFieldType.DCR:
                    if (_hasPendingDCR)
                    {
                        IsPending = true;
                        IsDCR = true;
                    }
                    else
                    {
                        IsDCR = true;
                    }
                    break;
                case DCRFieldType.Required:
                    if (_hasPendingDCR)
                    {
                        IsPending = true;
                        IsRequired = true;
                    }
                    else
                    {
                        IsRequired = true;
                    }
                    break;
                case DCRFieldType.ModifyHistory:
                case DCRFieldType.DCRRequest:
                    if (_hasPendingDCR)
                    {
                        IsPending = true;
                    }
                    break;
            }

            //The DCR display for read only objects doesn't use the pending flag from the field to display icon pending,
            //so we need to set that value at the end so it works
            if (DisplayPendingDCRIcon)
            {
                IsPending = true;
            }
        }
    }
}
