/*
 * Wraps one Account for display in the send-presentation account list. The name and primary
 * practice are copied into bindable properties at construction, while avatar, furigana and id are
 * read straight from the account on each get. Setting PrimaryPractice also updates
 * IsPrimaryPracticeVisible.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Enums;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.ViewModels.Controls
{
    /// <summary>
    /// Defines a viewmodel for handling the UI Logic behind the SendPresentation User Control.
    /// </summary>
    public class SendPresentationAccountVM : BindableBaseThreadSafe, ISendPresentationAccountVM
    {
        public SendPresentationAccountVM(ISendPresentationDataService spDataService, Account account)
        {
            _spDataService = spDataService;
            _account = account;
            FormattedName = _account.FormattedName;
            // Assigning through the setter ensures IsPrimaryPracticeVisible is also computed from
            // the initial practice.
            PrimaryPractice = _account.PrimaryParentName;
        }

        public string FormattedName
        {
            get
            {
                return _formattedName;
            }

            set
            {
                SetProperty(ref _formattedName, value);
            }
        }

        public string PrimaryAddress
        {
            get
            {
                return _primaryAddress;
            }

            set
            {
                SetProperty(ref _primaryAddress, value);
            }
        }

        public string PrimaryPractice
        {
            get
            {
                return _primaryPractice;
            }

            set
            {
                SetProperty(ref _primaryPractice, value);
                // Visible only when the text contains a non-whitespace character, so null, "" and
                // "  " all hide it.
                IsPrimaryPracticeVisible = !string.IsNullOrWhiteSpace(value);
            }
        }

        /// <summary>
        /// Not a notifying property: it reflects the account object each time it is read and raises
        /// no change event.
        /// </summary>
        public Uri AvatarUri
        {
            get { return _account.AvatarUri; }
        }

        public string Furigana
        {
            get { return _account.Furigana; }
        }

        public bool IsPrimaryPracticeVisible
        {
            get { return _isPrimaryPracticeVisible; }
            set { SetProperty(ref _isPrimaryPracticeVisible, value); }
        }

        public string Id
        {
            get
            {
                return _account.Id;
            }
        }

        public Account Account
        {
            get { return _account; }
        }

        /// <summary>
        /// Update PrimaryAddress value with account address for the control
        /// </summary>
        private async Task RetrievePrimaryAddress()
        {
            var address = await _spDataService.GetAccountPrimaryAddress(_account.Id);

            if(address != null)
            { 
                PrimaryAddress = $"{address.Name}, {address.City}, {address.State} {address.Zip}";
            }

            if (_primaryAddress == null)
                PrimaryAddress = "";
        }

        private string _formattedName;
        private string _primaryAddress;
        private string _primaryPractice;
        private ISendPresentationDataService _spDataService;
        /// <summary>
        /// Held for the object's lifetime; Id, AvatarUri, Furigana and Account all read from it.
        /// </summary>
        private Account _account;
        private bool _isPrimaryPracticeVisible;
    }
}
