/*
 * Per-recipient view model for the email screen that tracks alerts for one account and provides
 * brushes for that recipient's row. Alerts holds every accepted alert. DisplayAlerts, which lives
 * on AccountEmailInfo, shows only alerts with no source id or whose source matches
 * CurrentTemplateId, and changing CurrentTemplateId rebuilds it. AddAlert and ClearAlert turn away
 * alerts for other accounts, and each change to Alerts raises ShowAlert. SetStyle chooses
 * highlight or default brushes and highlights only when the row is selected and a template id is
 * set.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using SeltaVo.Resources;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;

namespace SeltaVo.View.Controls.Email
{
    public class RecipientItemInfo : SeltaVo.ViewModel.TortenexObservableObject
    {

        /// <summary>
        /// This replaces EmailInfo.DisplayAlerts with a new empty collection, so anything already
        /// in it is dropped. SetStyle then writes to EmailInfo.RSFvm, so RSFvm must already be set.
        /// </summary>
        public RecipientItemInfo(AccountEmailInfo info, System.Action fixAlertAction = null)
        {
            EmailInfo = info;
            Alerts = new System.Collections.Generic.List<EmailPageAlert>();
            DisplayAlerts = new System.Collections.ObjectModel.ObservableCollection<EmailPageAlert>();
            this.SetStyle(false);
        }

        /// <summary>
        /// Built again on every read from the catalog label and EmailInfo.Language. For example,
        /// with the default label and language fr it reads "Preferred Language: fr".
        /// </summary>
        public string PreferredLanguage => GetPreferredLang();
        public AccountEmailInfo EmailInfo { get; private set; }

        private System.Collections.Generic.List<EmailPageAlert> Alerts { get; set; }
        /// <summary>
        /// True whenever any alert is held, including alerts hidden from DisplayAlerts because they
        /// belong to another template.
        /// </summary>
        public bool ShowAlert { get { return this.Alerts.Count > 0; } }

        private string _CurrentTemplateId;
        public System.Collections.ObjectModel.ObservableCollection<EmailPageAlert> DisplayAlerts
        {
            get
            {
                return EmailInfo.DisplayAlerts;
            }
            private set
            {
                EmailInfo.DisplayAlerts = value;
            }
        }

        /// <summary>
        /// Returns false for null, for another account's alert, or for an alert already held by
        /// Equals. Otherwise it records the alert and returns true, even if the display list then
        /// skips it.
        /// </summary>
        public bool AddAlert(EmailPageAlert alert)
        {
            if (!BelongToThisOwner(alert) || IsExisted(alert))
            {
                return false;
            }

            this.Alerts.Add(alert);
            RaisePropertyChanged(nameof(ShowAlert));

            //Only add to Display list when not from another template
            if (string.IsNullOrEmpty(alert.WhereFromId) ||
                alert.WhereFromId == this._CurrentTemplateId)
            {
                ToAddDisplayAlert(alert);
            }

            return true;
        }

        /// <summary>
        /// Removes only the first match by Equals. DisplayAlerts is checked on its own because the
        /// alert may never have been shown. Returns false when nothing matched.
        /// </summary>
        public bool ClearAlert(EmailPageAlert alert)
        {
            if (!BelongToThisOwner(alert))
            {
                return false;
            }

            for (int i = 0; i < this.Alerts.Count; i++)
            {
                if (alert.Equals(this.Alerts[i]))
                {
                    this.Alerts.RemoveAt(i);
                    RaisePropertyChanged(nameof(ShowAlert));

                    if (this.DisplayAlerts.Contains(alert))
                    {
                        this.DisplayAlerts.Remove(alert);
                    }

                    return true;
                }
            }
            return false;
        }

        public string CurrentTemplateId
        {
            get
            {
                return _CurrentTemplateId;
            }
            set
            {
                _CurrentTemplateId = value;

                // Changing the template id reshapes the display list but does not call SetStyle,
                // so the brushes stay as they were until SetStyle runs again.
                UpdateAlerts();
                RaisePropertyChanged();
            }
        }

        public string ManageEmailLabel => ApprovedEmailUtils.ManageEmailAddressesText;

        public void ClearAlerts()
        {
            this.Alerts.Clear();
            this.DisplayAlerts.Clear();
            RaisePropertyChanged(nameof(ShowAlert));
        }
        public void ClearAlerts(string fromId)
        {
            // A null or empty fromId does nothing, so alerts without a source id cannot be cleared
            // through this overload.
            if (string.IsNullOrEmpty(fromId) || this.Alerts.Count == 0)
            {
                return;
            }

            // Walks backward so that RemoveAt does not shift the entries not yet visited.
            for (int i = this.Alerts.Count - 1; i >= 0; i--)
            {
                if (Alerts[i].WhereFromId == fromId)
                {
                    if (DisplayAlerts.Contains(Alerts[i]))
                    {
                        DisplayAlerts.Remove(Alerts[i]);
                    }

                    this.Alerts.RemoveAt(i);
                }
            }
            // Raised even when nothing matched and nothing was removed.
            RaisePropertyChanged(nameof(ShowAlert));
        }

        private void UpdateAlerts()
        {
            // Cleared first so alerts from the previous template disappear before the filtered set
            // is added back.
            this.DisplayAlerts.Clear();

            foreach (var alert in this.Alerts
                .Where(x => string.IsNullOrEmpty(x.WhereFromId) || x.WhereFromId == _CurrentTemplateId))
            {
                ToAddDisplayAlert(alert);
            }
        }

        private string GetPreferredLang()
        {
            string label = MessageManager.getMessageCatalogWithDefault(
                       MessageCatalogConstants.MSG_APPROVEDEMAIL_PREFERREDLANGUAGE,
                       MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                                               "Preferred Language");
            return string.Format("{0}: {1}", label, EmailInfo.Language);
        }

        private bool IsExisted(EmailPageAlert alert)
        {
            if (alert == null)
            {
                return false;
            }

            return this.Alerts.Any(x => x.Equals(alert));
        }

        private bool BelongToThisOwner(EmailPageAlert alert)
        {
            if (alert == null)
            {
                return false;
            }

            return this.EmailInfo.Account.id == alert.AlertAcctId;
        }

        private void ToAddDisplayAlert(EmailPageAlert alert)
        {
            if (alert == null)
            {
                return;
            }

            // An alert is skipped when one with the same message and account but no source id is
            // already shown. So a template alert that repeats a source-less one stays hidden,
            // while two template alerts with the same text both appear.
            if (!this.DisplayAlerts.Any(x => x.AlertMessage == alert.AlertMessage
                    && x.AlertAcctId == alert.AlertAcctId
                    && string.IsNullOrEmpty(x.WhereFromId)))
            {
                this.DisplayAlerts.Add(alert);
            }
        }

        #region Colors
        /// <summary>
        /// These brushes are looked up once for each instance. The selected foreground uses the
        /// same WarmGrey resource as the default name, language and field brushes, so a highlight
        /// visibly changes only the background and the remove icon.
        /// </summary>
        private SolidColorBrush _selectedBackground = App.Current.Resources["Pointover_Blue"] as SolidColorBrush;

        private SolidColorBrush _selectedWhiteForeground = App.Current.Resources["WarmGrey"] as SolidColorBrush;

        private SolidColorBrush _defaultBackground = new SolidColorBrush(Colors.Transparent);

        private SolidColorBrush _defaultNameForeground = App.Current.Resources["WarmGrey"] as SolidColorBrush;

        private SolidColorBrush _defaultLanguageForeground = App.Current.Resources["WarmGrey"] as SolidColorBrush;

        private SolidColorBrush _defaultRemoveIconForeground = App.Current.Resources["ColorV"] as SolidColorBrush;

        private SolidColorBrush _defaultFieldForeground = App.Current.Resources["WarmGrey"] as SolidColorBrush;

        public void SetStyle(bool selected)
        {
            // The non-short-circuit & evaluates both sides. A highlight needs both a non-empty
            // template id and selected set to true.
            bool highlight = !string.IsNullOrEmpty(_CurrentTemplateId) & selected;

            this.RecipientMainBackground = highlight ? this._selectedBackground : this._defaultBackground;
            this.NameForeground = highlight ? this._selectedWhiteForeground : this._defaultNameForeground;
            this.LanguageForeground = highlight ? this._selectedWhiteForeground : this._defaultLanguageForeground;
            this.RemoveIconForeground = highlight ? this._selectedWhiteForeground : this._defaultRemoveIconForeground;
            // The field colour is pushed to the RSFvm object on EmailInfo rather than kept in this
            // class.
            this.EmailInfo.RSFvm.FieldForeground = highlight ? _selectedWhiteForeground : _defaultFieldForeground;
        }
        #endregion

        #region Visual Element Properies
        /// <summary>
        /// Each setter below raises PropertyChanged on every assignment, without comparing against
        /// the old value.
        /// </summary>
        private SolidColorBrush _nameForeground;
        public SolidColorBrush NameForeground
        {
            get { return _nameForeground; }
            set
            {
                _nameForeground = value; RaisePropertyChanged();
            }
        }
        private SolidColorBrush _languageForeground;
        public SolidColorBrush LanguageForeground
        {
            get { return _languageForeground; }
            set
            {
                _languageForeground = value; RaisePropertyChanged();
            }
        }


        private SolidColorBrush _RecipientMainBackground;
        public SolidColorBrush RecipientMainBackground
        {
            get { return _RecipientMainBackground; }
            set
            {
                _RecipientMainBackground = value; RaisePropertyChanged();
            }
        }
        private SolidColorBrush _RemoveIconForeground;
        public SolidColorBrush RemoveIconForeground
        {
            get { return _RemoveIconForeground; }
            set
            {
                _RemoveIconForeground = value; RaisePropertyChanged();
            }
        }
        #endregion
    }
}
