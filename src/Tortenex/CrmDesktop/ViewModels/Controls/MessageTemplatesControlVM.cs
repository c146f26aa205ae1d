/*
 * Shows message templates filtered by one selected language, together with a language picker and
 * localized labels. Init takes the data service, picks a starting language, builds the language
 * entries and then builds the template list. Picking a language later through an entry's command
 * re-runs only the template filtering. The template list always starts with an entry that wraps no
 * template, and that entry becomes the selection after each rebuild. Label text comes from the
 * message service and is refreshed whenever its update count changes, until OnClose disposes that
 * subscription.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelneDor.Common.Applications.Infrastructure;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Models;
using System.Reactive.Linq;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using ReactiveUI;
using SeltaVo.Settings;
using CommonServiceLocator;
using MelneDor.Common.Applications.Interfaces;
using System;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace Tortenex.CrmDesktop.ViewModels.Controls
{
    /// <summary>
    /// ViewModel that provides the functionality to allow users to browse and view message templates.
    /// </summary>
    public class MessageTemplatesControlVM : BindableBaseThreadSafe, IMessageTemplatesControlVM
    {
        public MessageTemplatesControlVM(IMessageService messageService)
        {
            _messageService = messageService;

            Languages = new ObservableCollection<ILanguageInfo>();
            MessageTemplates = new ObservableCollection<IMessageTemplateVM>();

            // WhenAnyValue also emits the current count on subscription, so the three labels are
            // filled when the main-thread scheduler delivers that first value and again on each
            // later change. The handle is kept so OnClose can stop it, and Init does not create a
            // new one.
            _messageUpdateCountChanged = _messageService.WhenAnyValue(x => x.MessageUpdateCount)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateLabelText());
        }

        public void Init(IMessageTemplatesDataService dataService)
        {
            // The data service must be set before the steps below, because language selection and
            // filtering both read its valid languages and templates.
            _dataService = dataService;

            // Resolved on each Init. SetInitialLanguageSelection and UpdateAvailableLanguages read
            // the current user language from it.
            _userObjectService = ServiceLocator.Current.GetInstance<IUserObjectService>();

            IsClosed = false;

            SelectedMessageTemplate = null;

            MessageTemplates.Clear();

            IsNoMessagesForDefaultLanguage = false;
            // Clearing the id makes SetInitialLanguageSelection choose a fresh starting language
            // instead of keeping the one from an earlier Init.
            _selectedLanguageId = string.Empty;
            Languages.Clear();

            // Must run before filtering, because it sets _selectedLanguageId, which
            // ApplyCurrentLanguage matches templates against.
            UpdateAvailableLanguages();
            FilterMessageTemplates();
        }

        public void OnClose()
        {
            IsClosed = true;

            // Disposing stops label refreshes, and nulling the field makes a second OnClose do
            // nothing through the null-conditional call.
            _messageUpdateCountChanged?.Dispose();
            _messageUpdateCountChanged = null;
        }

        private void UpdateLabelText()
        {
            AddMessageLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_ADD_A_MESSAGE, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "Add a Message");
            NoMessagesLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_NO_MESSAGES, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "No Messages");
            TryCheckingOtherLanguagesLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_ENGAGELINK_TRY_CHECKING_OTHER_LANGUAGES, MessageCatalogConstants.MSG_CAT_ENGAGELINK, "Try checking other languages");
        }

        private void FilterMessageTemplates()
        {
            MessageTemplates.Clear();

            // A template VM over null is always the first item and becomes the selection, so every
            // rebuild, including one after a language change, resets the selection to it.
            var addTemplateVM = new MessageTemplateVM(null, _messageService);
            MessageTemplates.Add(addTemplateVM);
            SelectedMessageTemplate = addTemplateVM;

            ApplyCurrentLanguage();

            foreach (var messageTemplate in _filteredMessageTemplates)
            {
                var templateVM = new MessageTemplateVM(messageTemplate, _messageService);
                MessageTemplates.Add(templateVM);
            }

            // The flag counts only real templates, not the leading entry. For example, with 3
            // valid templates of which 2 have language "en" and "en" selected, MessageTemplates
            // holds 3 items and the flag is false; if none match, it holds 1 item and the flag is
            // true.
            IsNoMessagesForDefaultLanguage = _filteredMessageTemplates.Count == 0;
        }

        private void ApplyCurrentLanguage()
        {
            // Starts empty, so a null ValidMessageTemplates yields no templates instead of keeping
            // the previous language's list.
            _filteredMessageTemplates = new List<message_template__v>();

            if (_dataService.ValidMessageTemplates != null)
            {
                // Matching ignores case, so a template tagged "EN" shows under a selected id of
                // "en"; templates with a null language never show.
                _filteredMessageTemplates = _dataService.ValidMessageTemplates
                    .Where(x => x.language__v != null && x.language__v.Equals(_selectedLanguageId, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        private void SetInitialLanguageSelection()
        {
            // Picks a language only when none is set, and Init guarantees this by clearing the id
            // first.
            if(string.IsNullOrEmpty(_selectedLanguageId))
            {
                // if valid languages does not contain current user language, then use one existing language
                if (_dataService.ValidLanguages.Count > 0 && !_dataService.ValidLanguages.Any(l => l.Name == _userObjectService.CurrentUserLanguage))
                {
                    // Name comparison here is case-sensitive, unlike template filtering. With
                    // valid languages "fr" and "de" and a user language of "en", "fr" is chosen;
                    // with no valid languages at all, the else branch uses the user language even
                    // though no entry will list it.
                    _selectedLanguageId = _dataService.ValidLanguages.First().Name;
                }
                else
                {
                    _selectedLanguageId = _userObjectService.CurrentUserLanguage;
                }
            }
        }

        public ObservableCollection<IMessageTemplateVM> MessageTemplates
        {
            get
            {
                return _messageTemplates;
            }
            set
            {
                SetProperty(ref _messageTemplates, value);
            }
        }

        public IMessageTemplateVM SelectedMessageTemplate
        {
            get
            {
                return _selectedMessageTemplate;
            }
            set
            {
                SetProperty(ref _selectedMessageTemplate, value);
            }
        }

        public ObservableCollection<ILanguageInfo> Languages
        {
            get
            {
                return _languages;
            }
            set
            {
                SetProperty(ref _languages, value);
            }
        }

        public bool IsClosed
        {
            get
            {
                return _isClosed;
            }
            set
            {
                SetProperty(ref _isClosed, value);
            }
        }

        public string AddMessageLabel
        {
            get
            {
                return _addMessageLabel;
            }
            set
            {
                SetProperty(ref _addMessageLabel, value);
            }
        }

        public string NoMessagesLabel
        {
            get
            {
                return _noMessagesLabel;
            }
            set
            {
                SetProperty(ref _noMessagesLabel, value);
            }
        }

        public string TryCheckingOtherLanguagesLabel
        {
            get
            {
                return _tryCheckingOtherLanguagesLabel;
            }
            set
            {
                SetProperty(ref _tryCheckingOtherLanguagesLabel, value);
            }
        }

        public bool IsNoMessagesForDefaultLanguage
        {
            get
            {
                return _isNoMessagesForDefaultLanguage;
            }
            set
            {
                SetProperty(ref _isNoMessagesForDefaultLanguage, value);
            }
        }

        public bool IsLanguageSelectorVisible
        {
            get
            {
                return _isLanguageSelectorVisible;
            }
            set
            {
                SetProperty(ref _isLanguageSelectorVisible, value);
            }
        }

        private void UpdateAvailableLanguages()
        {
            // Needs _dataService and _userObjectService from Init, and ValidLanguages must be
            // non-null here and below.
            SetInitialLanguageSelection();

            // For MessageTemplatesControlView, device language is not set for mobile. In this case, if language is only english, we should hide language selector.
            // For presentations, no language is defined for metadata, we show tabs anyway, so here if desktop failed to retrieve user language, then we show selector
            IsLanguageSelectorVisible = _dataService.ValidLanguages.Count > 1 || String.IsNullOrWhiteSpace(_userObjectService.CurrentUserLanguage);

            // Entries are rebuilt on each Init. The one whose Name equals the selected id starts
            // checked, and each entry gets its own command that routes a pick to SelectLanguage.
            Languages.Clear();
            foreach (var lang in _dataService.ValidLanguages)
            {
                var languageInfo = new LanguageInfo
                {
                    Id = lang.Name,
                    DisplayName = lang.Label,
                    IsChecked = lang.Name == _selectedLanguageId,
                    SelectCmd = new RelayCommand<ILanguageInfo>(SelectLanguage)
                };
                Languages.Add(languageInfo);
            }
        }

        private void SelectLanguage(ILanguageInfo? selectedLanguage)
        {
            // A null parameter is ignored, leaving the current language and template list as they
            // are.
            if (selectedLanguage != null)
            {
                _selectedLanguageId = selectedLanguage.Id;
                // Every entry is re-evaluated so that only entries with the chosen id stay
                // checked, which keeps the picker in step with the filter; the rebuild below then
                // resets SelectedMessageTemplate to the leading entry.
                foreach (var lang in Languages)
                {
                    lang.IsChecked = lang.Id == _selectedLanguageId;
                }

                FilterMessageTemplates();
            }
        }

        private ObservableCollection<IMessageTemplateVM> _messageTemplates;
        private IMessageTemplateVM _selectedMessageTemplate;
        private IMessageTemplatesDataService _dataService;
        private IUserObjectService _userObjectService;
        private IMessageService _messageService;
        private IDisposable? _messageUpdateCountChanged;
        private ObservableCollection<ILanguageInfo> _languages;
        private string _selectedLanguageId;
        private string _addMessageLabel;
        private string _noMessagesLabel;
        private string _tryCheckingOtherLanguagesLabel;
        private bool _isNoMessagesForDefaultLanguage;
        private bool _isLanguageSelectorVisible;
        private bool _isClosed;
        /// <summary>
        /// Replaced on every filter run; the initial empty list matters only before the first Init.
        /// </summary>
        private List<message_template__v> _filteredMessageTemplates = new List<message_template__v>();
    }

    /// <summary>
    /// Bindable entry for one language in the picker. Each property raises change notification
    /// through ObservableObject's SetProperty, so an IsChecked change made by SelectLanguage
    /// reaches the view.
    /// </summary>
    internal class LanguageInfo : ObservableObject, ILanguageInfo
    {
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                SetProperty(ref _displayName, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                SetProperty(ref _isChecked, value);
            }
        }

        public RelayCommand<ILanguageInfo>? SelectCmd
        {
            get
            {
                return _selectCmd;
            }
            set
            {
                SetProperty(ref _selectCmd, value);
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                SetProperty(ref _id, value);
            }
        }

        private string _displayName;
        private bool _isChecked;
        private RelayCommand<ILanguageInfo>? _selectCmd;
        private string _id;
    }
}
