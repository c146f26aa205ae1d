/*
 * Gives the shape of a call attendee view model: its entity, invite label and flag, account,
 * default location address, sample opt-in status, child account, owning call report and address
 * list. InvitedLabel and HasInvite raise a change notice on every set, even when the value does
 * not change; the other members are plain auto-properties with no notification.
 */
namespace SeltaVo.ViewModel.Call
{
    using CommunityToolkit.WinUI.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Security.Principal;
    using Tortenex.CrmDesktop.Common.Database;
    using Tortenex.CrmDesktop.Services.Logging;
    using SeltaVo.Configuration;
    using SeltaVo.Model;
    using SeltaVo.Resources;
    using SeltaVo.SampleManagement;
    using SeltaVo.Service;
    using Windows.Devices.Sms;
    using Windows.Media.Capture.Frames;
    using Windows.Web.Http;

    public class VMCallEntity : VMBase, ITortenexDialogData, INotifyPropertyChanged
    {
        private string _invitedLabel;
        private bool _hasInvite;

        public bool IsNewChildCallFromCLM { get; set; }
        public SObject Entity { get; set;  }
        public string InvitedLabel
        {
            get => this._invitedLabel;

            set
            {
                this._invitedLabel = value;
                this.NotifyPropertyChanged(nameof(this.InvitedLabel));
            }
        }

        public bool HasInvite
        {
            get => this._hasInvite;

            set
            {
                this._hasInvite = value;
                this.NotifyPropertyChanged(nameof(this.HasInvite));
            }
        }

        public MAccount Account { get; }

        public MAddress DefaultLocationAddress { get; }

        public VMSampleOptInStatus SampleOptInStatusVM { get; set; }

        public MChildAccount ChildAccount { set; get; }

        /// <summary>
        /// Nullable and initialized to null, so code reading it must handle a missing report.
        /// </summary>
        public VMCallReport? CallReport { get; set; } = null;

        /// <summary>
        /// Get-only with no initializer, so it stays null unless assigned during construction.
        /// </summary>
        public List<MAddress> Addresses { get; }
    }
}
