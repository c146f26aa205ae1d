/*
 * Declares the share panel view model. Init loads presentation share properties and an optional
 * account. The view then reads the link, thumbnail, labels, RemoteClm join details, sharing apps
 * and message templates. Actions cover copying the link and opening the QR code, WhatsApp and
 * LineWorks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.ViewModels.Models;

namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    public interface ISharePresentationVM
    {
        /// <summary>
        /// presProps is a List, so several presentations can be passed at once; account is
        /// nullable, so Init can be called without one.
        /// </summary>
        Task Init(List<IShareProperties> presProps, MelneDor.Common.Applications.Services.Account? account);

        bool IsShareLink { get; }

        Task CopyLinkAsync();
        Task OpenQRCode();
        Task OpenWhatsApp();
        Task OpenLineWorks();

        /// <summary>
        /// Nullable, so the view must handle having no link to show.
        /// </summary>
        string? ShareableLink { get; }
        ShortLinkResult ShortLinkInfo { get; }

        string? PresThumb { get; }
        int PresThumbWidth { get; }
        int PresThumbHeight { get; }
        string PresNameLabel { get; }
        string MainLabel { get; }
        string SendViaLabel { get; }

        /// <summary>
        /// RemoteClm join details come as key/value label pairs, one pair for the join URL and one
        /// for the join id.
        /// </summary>
        bool IsRemoteClmJoinInfoEnabled { get; }
        string RemoteClmJoinInfoLabel { get; }
        string RemoteClmJoinUrlKeyLabel { get; }
        string RemoteClmJoinUrlValueLabel { get; }
        string RemoteClmJoinIdKeyLabel { get; }
        string RemoteClmJoinIdValueLabel { get; }

        bool IsSpinnerVisible { get; }

        ObservableCollection<SharingAppInfo> SharingApps { get; }

        string CancelLabel { get; }


        void OnClose();
        void CleanUp();

        bool IsMessageTemplatesEnabled { get; }
        IMessageTemplatesControlVM MessageTemplatesVM { get; }
    }
}
