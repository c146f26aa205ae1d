/*
 * Presents one multichannel activity line: its key message, a thumbnail and a description. Each is
 * resolved and cached on first read. The key message comes from the line's key message id, or else
 * from its slide document. The thumbnail loads asynchronously from the stored image for that key
 * message and falls back to one of two shared placeholder images. Data loading also requests the
 * custom, share channel and listed line fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services.Sync;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Model;
using SeltaVo.ViewModel.Interfaces;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Repository;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Metadata;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;

namespace SeltaVo.ViewModel
{
    public class VMMultichannelActivityLine : VMBase
    {
        /// <summary>
        /// Cached key message. It stays null while neither source resolves, so each read tries
        /// again.
        /// </summary>
        private LogicalKeyMessage _keyMessage;

        private ImageSource _thumbnail;

        private string _keyMessageDescription;

        /// <summary>
        /// Placeholder images shared by all instances. Each is created the first time a line needs
        /// it.
        /// </summary>
        private static BitmapImage _defaultThumbImage;
        private static BitmapImage _websiteThumbImage;


        public LogicalKeyMessage KeyMessage
        {
            get
            {
                if(_keyMessage == null)
                {
                    MMultiChannelActivityLine mcal = Model as MMultiChannelActivityLine;
                    if (mcal == null)
                        return null;

                    // The key message id takes precedence, and the slide document is consulted
                    // only when that id is empty.
                    if (mcal.key_message__v.IsSomething())
                    {
                        _keyMessage = new LogicalKeyMessage(RepoKeyMessages.GetKeyMessage(mcal.key_message__v));
                    }
                    else if (mcal.slide_document__v.IsSomething())
                    {
                        // A null document leaves the key message null.
                        MDocument doc = DataServiceUtils.GetObjectFromId("documents", mcal.slide_document__v, null) as MDocument;
                        if (doc != null)
                        {
                            _keyMessage = new LogicalKeyMessage(doc);
                        }

                    }
                }
                return _keyMessage;
            }

            set
            {
                _keyMessage = value;
            }

        }

        public ImageSource Thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    // The first read starts the load and returns null. The loaded image then
                    // arrives through the setter, which raises the change notification for
                    // bindings.
                    getThumbnail();
                }
                return _thumbnail;
            }
            set
            {
                // Notifies only on an actual change.
                if (_thumbnail != value)
                {
                    _thumbnail = value;
                    RaisePropertyChanged("Thumbnail");
                }
            }
        }

        private async Task getThumbnail()
        {
            // A stored image is used whenever one is found. The placeholders are used only when
            // there is no key message or no stored image.
            BitmapImage image = KeyMessage != null ?
                await RepoOverview.getStoredThumbnail(KeyMessage) :
                null;
            if (image != null)
            {
                Thumbnail = image;
                return;
            }

            // Without a key message this is false, so the default placeholder is used.
            bool isWebsite = KeyMessage?.IsWebsitePresentationSupported ?? false;

            if (isWebsite)
            {
                if (_websiteThumbImage == null)
                {
                    _websiteThumbImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Presentation/website-fallback.png"));
                }
                Thumbnail = _websiteThumbImage;
            }
            else
            {
                if (_defaultThumbImage == null)
                {
                    _defaultThumbImage = new BitmapImage(new Uri("ms-appx:///CRMDesktopResources/Presentation/media_disabled4096x3072.png"));
                }
                Thumbnail = _defaultThumbImage;
            }

        }

        /// <summary>
        /// When the key message has products but the line has no product, a copy without products
        /// is returned. In every other case, including a null key message or null line, the input
        /// comes back unchanged.
        /// </summary>
        public static LogicalKeyMessage GetCallKeyMessageKeyMsg(LogicalKeyMessage KeyMsg, MMultiChannelActivityLine mcal)
        {
            if(KeyMsg != null
                &&  mcal != null
                &&  KeyMsg.HasProducts()
                &&  string.IsNullOrEmpty(mcal.product__v))
            {
                return KeyMsg.CloneWithoutProducts();
            }
            return KeyMsg;
        }

        public string KeyMessageDescription
        {
            get
            {
                // An empty cached value counts as unset, so a missing description is replaced by
                // the catalog's "No description" text on first read and then kept.
                if (string.IsNullOrEmpty(_keyMessageDescription))
                {
                    _keyMessageDescription = KeyMessage != null ? KeyMessage.Description : "";
                            
                    if (string.IsNullOrEmpty(_keyMessageDescription))
                    {
                        _keyMessageDescription = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CLM_SLIDE_NO_DESCRIPTION, MessageCatalogConstants.MSG_CAT_CLM, "No description");
                    }
                }

                return _keyMessageDescription;

            }
        }


        protected override void InitDataService()
        {
            base.InitDataService();

            var objDesc = MetadataProvider.GetDescribeObjectResult(
                Model2.ObjectName.MultichannelActivityLine);
            if (objDesc != null)
            {
                // The set is created if the base setup left it null, so fields can be added to it.
                if (DataSvc.SelectFields == null)
                {
                    DataSvc.SelectFields = new HashSet<string>();
                }

                foreach (var fld in objDesc.Fields)
                {
                    string fldName = fld.Name.Trim();
                    // "zvod_CC" is 7 characters, so the trimmed name needs at least 2 more.
                    // "zvod_CC_x" (9) qualifies but "zvod_CC1" (8) does not. The share channel
                    // field and the fields listed in MCAL_FIELD_LIST are also added.
                    if ((fldName.StartsWith("zvod_CC") &&
                         fldName.Length >= 9) ||
                        fld.Name == Model2.FieldName.ShareChannel ||
                        MobileTransactionBuilder.MCAL_FIELD_LIST.Contains(fld.Name))
                    {
                        // The untrimmed name is added, even though the prefix and length tests use
                        // the trimmed one.
                        DataSvc.SelectFields.Add(fld.Name);
                    }
                    

                }
            }

        }


    }
}
