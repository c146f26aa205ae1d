/*
 * Builds a language filter for the email page: a combo box of template languages, wrapped in an
 * expander, with a warning panel when the chosen accounts prefer different languages. The
 * constructor collects distinct languages from the template summaries, and then
 * AddLanguageBoxToExpander builds the combo and expander. The combo's first entry is always an
 * "All" option, and one account language can be pre-selected. Every change in the combo's
 * selection runs the supplied callback. RebuildLanguageBox replaces the expander when a different
 * account list arrives, and GetEmailTemplateFilter reads the chosen language code back out.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.View.Controls.Email
{
    public class EmailFilterLanguageExpander : IEmailPageFilterExpander {
        /// <summary>
        /// ToString returns the label, so the combo box shows LanguageLabel for each item while the
        /// filter reads LanguageCode.
        /// </summary>
        private class LanguageMapper
        {
            public string LanguageLabel{get;set;}
            public string LanguageCode{get;set;}
            public override string ToString() {
                return LanguageLabel;
            }
        }
        private List<AccountEmailInfo> _accounts;
        private Expander _expander;
        private ComboBox _combo;
        private Action _action;
        /// <summary>
        /// Languages from the templates, one per distinct code, with the undefined entry moved to
        /// the front. It is filled once in the constructor and kept across rebuilds.
        /// </summary>
        private List<LanguageMapper> _languagesFromTemplates;
        private ApprovedEmailEntryModule _approvedEmailEntryModule;
        /// <summary>
        /// _languagesFromTemplates must be set before AddLanguageBoxToExpander runs, because that
        /// method returns early when the list is empty.
        /// </summary>
        public EmailFilterLanguageExpander(IEnumerable<AccountEmailInfo> accounts, IEnumerable<EmailTemplateSummary> templateSummary, Action actionAfterSelectionChanged, ApprovedEmailEntryModule approvedEmailEntryModule) {
            _accounts = accounts != null? accounts.ToList():new List<AccountEmailInfo>();
            _action = actionAfterSelectionChanged;
            _languagesFromTemplates = GetLanguagesFromTemplates(templateSummary);
            _approvedEmailEntryModule = approvedEmailEntryModule;
            AddLanguageBoxToExpander();
        }

        /// <summary>
        /// The expander stays null when there are no accounts or no template languages, so this
        /// also tells callers whether the filter has any UI.
        /// </summary>
        public bool HasLanguageFilter
        {
            get { return _expander != null; }
        }
        public Expander GetEmailFilterExpander { get { return _expander; } }
        public ComboBox Combo { get { return _combo; } }
        /// <summary>
        /// Gives an empty string when there is no combo or no selection. Otherwise it gives the
        /// selected code; for the first "All" entry that code is
        /// ApprovedEmailUtils.UndefinedLanguageText.
        /// </summary>
        public object GetEmailTemplateFilter {
            get {
                if (_combo == null || _combo.SelectedIndex < 0) {
                    return string.Empty;
                }
                LanguageMapper selectedLanguage = _combo.SelectedItem as LanguageMapper;
                if (selectedLanguage != null) {
                    return selectedLanguage.LanguageCode;
                } else {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// When the entry point is MyInsights, the account's language is not pre-selected and the
        /// combo stays on "All".
        /// </summary>
        private bool isLanguagePreSelectDisabled
        {
            get { return _approvedEmailEntryModule != null && ApprovedEmailEntryPoint.MyInsights == _approvedEmailEntryModule.EntryPoint; }
        }

        public void LoadEvents() {
            if (_expander != null) {
                _expander.LoadEvents();
            }
            if (_combo != null) {
                _combo.SelectionChanged += combo_SelectionChanged;
            }
        }

        public void UnloadEvents() {
            if (_expander != null) {
                _expander.UnloadEvents();
            }
            if (_combo != null) {
                _combo.SelectionChanged -= combo_SelectionChanged;
            }
        }

        public void AddLanguageBoxToExpander() {
            // With no accounts or no template languages, no expander is created and _expander
            // keeps its current value.
            if (_accounts.Count == 0 || _languagesFromTemplates.Count == 0) {
                return;
            }
            FrameworkElement box = BuildLanguageBox();
            if (box != null) {
                // The catalog message is the header; "Language" is used when the catalog has no
                // entry.
                string head = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER, MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Language");
                _expander = new Expander(head, box, null,null, false, TypographyThemeResourceKey.Body);
                SetEmailFilterStyle(_expander);
            }
        }

        //Accounts returns from "Addr" tab, when filter is refreshed, we need then to refresh
        //the language options based on the newly selected Account. Return false if there's no need to refresh.
        public bool RebuildLanguageBox(IEnumerable<AccountEmailInfo> accounts) {
            // The same accounts in the same order are treated as unchanged and false is returned.
            if (accounts == null || _accounts.Select(a => a.Account?.id).SequenceEqual(accounts.Select(a => a.Account?.id)) || accounts.Count() == 0) {
                return false;
            }

            // The width is kept so the rebuilt expander does not resize in the layout. The old
            // expander's events are removed before the reference is dropped.
            double? savedWidth = null;
            if (_expander != null) {
                savedWidth = _expander.Width;
            }
            UnloadEvents();
            _expander = null;
            // The new account list is stored before the rebuild, because the pre-selection and the
            // warning box both read _accounts through GetLanguagesFromAccounts.
            _accounts = accounts.ToList();
            AddLanguageBoxToExpander();
            if (_expander != null && savedWidth.HasValue) {
                _expander.Width = savedWidth.Value;
            }
            return true;
        }

        public FrameworkElement BuildLanguageBox() {
            StackPanel panel = new StackPanel()
            {
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
            };
            FrameworkElement box = BuildComboBox();
            panel.Children.Add(box);
            // With two or more distinct account languages, the combo stays on "All" and a conflict
            // warning is added below it.
            int languagesFromAcctSize = GetLanguagesFromAccounts().Count;
            if (languagesFromAcctSize > 1) {
                FrameworkElement warningBox = BuildWarningBox();
                if (warningBox != null) {
                    panel.Children.Add(warningBox);
                }
            }
            return panel;
        }

        /// <summary>
        /// Any previous combo is detached first, so the old instance no longer runs the callback
        /// when a rebuild replaces it.
        /// </summary>
        private FrameworkElement BuildComboBox() {
            if (_combo != null) {
                _combo.SelectionChanged -= combo_SelectionChanged;
            }
            string name = MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL+MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_FILTER;
            int selIndex;
            _combo = new ComboBox() {
                Style = Microsoft.UI.Xaml.Application.Current.Resources["TortenexComboBox"] as Microsoft.UI.Xaml.Style,
                Margin = new Thickness(10, 5, 6, 5),
                Name = name
            };
            // The handler is attached before ItemsSource and SelectedIndex are set, so setting the
            // initial selection can raise SelectionChanged and run the callback.
            _combo.SelectionChanged += combo_SelectionChanged;
            _combo.ItemsSource = GetAvailableLanguages(out selIndex);
            _combo.SelectedIndex = selIndex;
            return _combo;
        }

        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (_action != null) {
                _action();
            }
        }

        /// <summary>
        /// Builds the combo's items and picks the starting index. For example, templates [de, fr]
        /// become [All, de, fr]; if every account prefers fr, the result is index 2.
        /// </summary>
        private List<LanguageMapper> GetAvailableLanguages(out int selectedIndex) {
            selectedIndex = 0;
            // ToList copies the list but not the mappers, so relabeling index 0 below also changes
            // the shared entry in _languagesFromTemplates.
            List<LanguageMapper> languages = this._languagesFromTemplates.ToList();
            if (languages.Count > 0) {
                // An undefined entry is at the front, so it is relabeled to "All" rather than
                // adding a second entry. For example, [Undefined, fr] becomes [All, fr].
                if (languages[0].LanguageCode == ApprovedEmailUtils.UndefinedLanguageText) {
                    languages[0].LanguageLabel = ApprovedEmailUtils.AllLanguageText;
                } else {
                    LanguageMapper allLanguages = new LanguageMapper {
                        LanguageCode = ApprovedEmailUtils.UndefinedLanguageText,
                        LanguageLabel = ApprovedEmailUtils.AllLanguageText
                    };
                    languages.Insert(0,allLanguages);
                }
            }
            //pre-select a language that is from all Accounts selected. If there are multiple
            //languages, just leave as "All" selection.
            List<LanguageMapper> languageFromAcct = GetLanguagesFromAccounts();
            // Zero or several account languages leave index 0. A single language that no template
            // offers also falls back to 0 through FindIndex returning -1.
            if (languageFromAcct.Count == 1) {
                if (isLanguagePreSelectDisabled) {
                    selectedIndex = 0;
                } else {
                    selectedIndex = languages.FindIndex(x => x.LanguageCode == languageFromAcct[0].LanguageCode);
                    if (selectedIndex < 0) {
                        selectedIndex = 0;
                    }
                }
            }
            // An empty list gets index -1, meaning no selection.
            if (languages.Count == 0) {
                selectedIndex = -1;
            }
            return languages;
        }

        /// <summary>
        /// Duplicates are judged by code, and the first summary for each code keeps its label.
        /// Apart from the undefined entry, the order is the order of first appearance.
        /// </summary>
        private List<LanguageMapper> GetLanguagesFromTemplates(IEnumerable<EmailTemplateSummary> summaries) {
            List<LanguageMapper> languages = new List<LanguageMapper>();
            if (summaries != null) {
                foreach (EmailTemplateSummary s in summaries) {
                    string nm = s.Language;
                    string code = s.LanguageCode;
                    // The check is on the language name, not the code. A blank name turns both
                    // label and code into the undefined marker, whatever code the summary had.
                    if (string.IsNullOrWhiteSpace(s.Language)) {
                        nm = ApprovedEmailUtils.UndefinedLanguageText;
                        code = ApprovedEmailUtils.UndefinedLanguageText;
                    }
                    if (languages.All(x => x.LanguageCode != code)) {
                        LanguageMapper lm = new LanguageMapper {
                            LanguageLabel = nm,
                            LanguageCode = code
                        };
                        languages.Add(lm);
                    }
                }
            }
            //sort the list so that "Undefined" stays on top.
            int unsetIndex = languages.FindIndex(x => x.LanguageCode == ApprovedEmailUtils.UndefinedLanguageText);
            // Moving the undefined entry to index 0 is what lets GetAvailableLanguages turn it
            // into the "All" option.
            if (unsetIndex >= 0) {
                LanguageMapper lm = languages[unsetIndex];
                languages.RemoveAt(unsetIndex);
                languages.Insert(0,lm);
            }
            return languages;
        }

        //Skip duplicates and invalid language code when returning from Addr tab. Normally
        // this language code option is disabled on Addr screen. If there's a problem with the data,
        // we want to fix it in the language selection combo.
        private List<LanguageMapper> GetLanguagesFromAccounts() {
            // Uses the same blank-name and duplicate-code rules as GetLanguagesFromTemplates. The
            // count of this list decides both the pre-selection and the warning.
            List<LanguageMapper> languages = new List<LanguageMapper>();
            foreach (AccountEmailInfo a in _accounts) {
                string nm = a.Language;
                string code = a.LanguageCode;
                if (string.IsNullOrWhiteSpace(a.Language)) {
                    nm = ApprovedEmailUtils.UndefinedLanguageText;
                    code = ApprovedEmailUtils.UndefinedLanguageText;
                }
                if (languages.All(x => x.LanguageCode != code)) {
                    LanguageMapper lm = new LanguageMapper {
                        LanguageLabel = nm,
                        LanguageCode = code
                    };
                    languages.Add(lm);
                }
            }
         return languages;
        }

        /// <summary>
        /// The warning text comes from the message catalog, with an English default. The InfoBar is
        /// open and cannot be closed, so it stays visible as long as the conflict lasts.
        /// </summary>
        private FrameworkElement BuildWarningBox () {
            string warning = 
                MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_APPROVEDEMAIL_LANGUAGE_CONFLICT_WARNING, 
                        MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                        "Recipients have conflicting preferred languages. Consider sending email separately to each recipient.");
            InfoBar infoBar = new InfoBar()
            {
                Severity = InfoBarSeverity.Warning,
                IsClosable = false,
                IsOpen = true,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(16, 10, 16, 10),
                Padding = new Thickness(0),
            };
            TextBlock text = new TextBlock()
            {
                Text = warning,
                Margin = new Thickness(0, 10, 16, 10),
                TextWrapping = TextWrapping.WrapWholeWords,
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.Body),
            };
            infoBar.Content = text;
            return infoBar;
        }

        /// <summary>
        /// The toggle button gets a transparent background and border, and a left padding of 15.
        /// </summary>
        private void SetEmailFilterStyle(Expander expd) {
            expd.ToggleButton.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            expd.ToggleButton.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            expd.ToggleButton.BorderThickness = new Thickness(0);
            expd.ToggleButton.Padding = new Thickness(15, 4, 0, 4);
        }
        /// <summary>
        /// Index 0 is the "All" entry. Changing to it raises SelectionChanged and so runs the
        /// callback.
        /// </summary>
        public void Reset() {
            if (_combo != null) {
                _combo.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// True only when the selection is past "All", so a cleared or unselected combo counts as
        /// no filter.
        /// </summary>
        public bool IsFilterItemSelected
        {
            get { return _combo?.SelectedIndex > 0; }
        }
    }
}
