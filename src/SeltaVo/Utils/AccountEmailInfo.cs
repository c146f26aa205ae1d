/*
 * Gathers the email addresses that can be offered for one account, optionally together with an
 * event attendee and the account's addresses, and tracks which one is selected. The constructor
 * stores the load options and then calls RefreshAccountInfo, which may reload the account, builds
 * one EmailSource per attendee, account and address, and then checks that the selection still
 * exists. Emails and EmailsMinusMangage rebuild a flat list from those sources on every read.
 * SelectedEmail picks a default from that list on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Repository;
using SeltaVo.ViewModel.Email;
using SeltaVo.Model;
using System.Collections.ObjectModel;
using SeltaVo.View.Controls.Email;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Utils
{
    public class AccountEmailInfo
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        public string AccountNameContent { get; private set; }
        public List<EmailSource> AccountEmails { get; private set; }
        public Uri AccountIcon { get; private set; }
        public bool IsValid { get; private set; }
        public MAccount Account { get; private set; }
        public string LanguageCode { get; private set; }
        public string Language { get; private set; }
        public MEventAttendee EventAttendee { get; private set; }
        public VMRecipientSpecificField RSFvm { get; set; }
        public ObservableCollection<EmailPageAlert> DisplayAlerts { get; set; }
        public ManageableEmailSource LastEditedRecord { get; set; }
        public string LastEditedProperty { get; set; }

        /// <summary>
        /// The two option fields must be set before RefreshAccountInfo runs, because it reads both
        /// of them.
        /// </summary>
        public AccountEmailInfo(MAccount account, bool loadFullAccount = true, string EventAttendeeId = null)
        {
            AccountEmails = new List<EmailSource>();
            IsValid = false;

            Account = account;
            _loadFullAccount = loadFullAccount;
            _eventAttendeeId = EventAttendeeId;

            RefreshAccountInfo();
        }

        public AccountEmailInfo()
        {
        }

        /// <summary>
        /// With a null Account nothing is rebuilt and IsValid keeps its previous value.
        /// </summary>
        public void RefreshAccountInfo()
        {
            if (Account != null)
            {
                // If the full reload returns nothing, the account passed in is kept, so Account is
                // never replaced by null here.
                if (_loadFullAccount)
                {
                    var loadedFullAccount = DataServiceUtils.GetObjectFromId(DefaultTortenexObjects.Account, Account.id) as MAccount;
                    if (loadedFullAccount == null)
                        loadedFullAccount = Account;
                    Account = loadedFullAccount;
                }

                if (_eventAttendeeId != null)
                    EventAttendee = DataServiceUtils.GetObjectFromId(DefaultTortenexObjects.EventAttendee, _eventAttendeeId) as MEventAttendee;

                AccountIcon = GetAccountIcon(Account);
                AccountNameContent = Account.formatted_name__v ?? string.Empty;
                LanguageCode = Account.language__v;
                Language = LanguageCodeHelpers.CodeNameToLanguage(DefaultTortenexObjects.Account, Account.object_type__v, Account.language__v);

                // PrepareEmailSources reads EventAttendee and Account, so it must run after both
                // are set above.
                PrepareEmailSources();

                IsValid = true;
                // After the sources are rebuilt, a previously chosen email that no longer appears
                // in Emails is cleared, so the next read of SelectedEmail picks a new default.
                if (_selectedEmail != null)
                    if (!Emails.Contains(_selectedEmail))
                        _selectedEmail = null;
            }
        }

        /// <summary>
        /// Adds a trailing "manage addresses" entry when at least one manageable source is
        /// updateable. Because the base list always has at least one entry, this list is never
        /// empty.
        /// </summary>
        public List<EmailInfo> Emails
        {
            get
            {
                List<EmailInfo> emails = EmailsMinusMangage;
                if (AllowToManageEmailAddress)
                    emails.Add(new EmailInfo(ApprovedEmailUtils.ManageEmailAddressesText));
                return emails;
            }
        }

        /// <summary>
        /// Flattens the sources in the order PrepareEmailSources added them: attendee, account,
        /// then addresses. When no source yields an address, a single NoneText entry is returned.
        /// </summary>
        public List<EmailInfo> EmailsMinusMangage
        {
            get
            {
                List<EmailInfo> emails = new List<EmailInfo>();
                foreach (EmailSource accountEmail in AccountEmails)
                {
                    emails.AddRange(accountEmail.Emails);
                }

                if (emails.Count == 0)
                    emails.Add(new EmailInfo(ApprovedEmailUtils.NoneText));
                return emails;
            }
        }

        private EmailInfo _selectedEmail;
        private bool _loadFullAccount = true;
        private string _eventAttendeeId;

        public EmailInfo SelectedEmail
        {
            get
            {
                if (_selectedEmail == null)
                {
                    if (Emails.Count == 0)
                        return new EmailInfo(string.Empty);

                    // Always defaulting to the Event Attendee Guest, if present.
                    if (EventAttendee != null)
                    {
                        // PrepareEmailSources adds the attendee source ahead of the account, so
                        // the first entry is the attendee's first address when it has one.
                        _selectedEmail = Emails.First();
                        return _selectedEmail;
                    }

                    string primaryEmailField = "account__v.email_cda__v";
                    // An entry is chosen only if it comes from the account's email field and its
                    // address passes IsSomething. Otherwise the first entry in the list is used.
                    EmailInfo primaryEmail = Emails.FirstOrDefault(x => x.Source == primaryEmailField && x.Email.IsSomething());
                    if ( null != primaryEmail)
                        _selectedEmail = primaryEmail;
                    else
                        _selectedEmail = Emails.First();
                }
                return _selectedEmail;
            }
            set
            {
                // Setting null makes the next read pick a default again.
                _selectedEmail = value;
            }
        }

        public bool AllowToManageEmailAddress
        {
            get
            {
                var result = GetManageableEmailSources().Count(x=> x.IsUpdateable);
                return result > 0;
            }
        }

        /// <summary>
        /// Merges the ManageableEmails of every source, keeping the order of the sources.
        /// </summary>
        public List<ManageableEmailSource> GetManageableEmailSources()
        {
            var manageableEmailSources = new List<ManageableEmailSource>();
            foreach (var accountEmail in AccountEmails)
            {
                 manageableEmailSources.AddRange(accountEmail.ManageableEmails);
            }

            return manageableEmailSources;
            
        }

        private Uri GetAccountIcon(MAccount account)
        {
            return account.IconUri;
        }
 
        /// <summary>
        /// Addresses are only added when the Address object describes at least one email field.
        /// With a full load they are queried; otherwise they come from the account's already loaded
        /// address__vr children. Entries that are not MAddress are skipped.
        /// </summary>
        private void PrepareEmailSources()
        {
            AccountEmails = new List<EmailSource>();
            if (EventAttendee != null)
            {
                AccountEmails.Add(new EmailSource(EventAttendee, this, _loadFullAccount));
            }

            AccountEmails.Add(new EmailSource(Account, this, _loadFullAccount));
            if (ContainEmailFieldsInMAddress())
            { 
                if (_loadFullAccount)
                {
                    var addresses = GetAddressesForAccount();
                    foreach (var address in addresses)
                    {
                        AccountEmails.Add(new EmailSource(address, this, _loadFullAccount));
                    }
                }
                else
                {
                    if (Account.Children.ContainsKey("address__vr"))
                    {
                        foreach (var sObject in Account.Children["address__vr"])
                        {
                            var thisAddress = sObject as MAddress;
                            if (thisAddress != null)
                                AccountEmails.Add(new EmailSource(thisAddress, this, _loadFullAccount));
                        }
                    }
                }
            }
        }

        private List<MAddress> GetAddressesForAccount()
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = DefaultTortenexObjects.Address;
            dataService.SelectFields = new HashSet<string> { SystemFields.id.ToString(), 
                                                    SystemFields.name__v.ToString(), 
                                                    SystemFields.account__v.ToString(),
                                                    SystemFields.street_address_1_cda__v.ToString(),
                                                    SystemFields.street_address_2_cda__v.ToString(),
                                                    SystemFields.city_cda__v.ToString(),
                                                    SystemFields.state_province__v.ToString(),
                                                    SystemFields.postal_code_cda__v.ToString(),
                                                    SystemFields.country__v.ToString()};
            // Single quotes are doubled so that the id stays inside the quoted literal of the
            // where clause.
            string accountId = (this.Account.id ?? string.Empty).Replace("'", "''");
            if (string.IsNullOrEmpty(Account.mobile_id__v))
            {
                dataService.WhereClause = string.Format("{0} = '{1}' AND IsDeleted = 'false'", SystemFields.account__v, accountId);
            }
            else
            {
                string accountMobileId = this.Account.mobile_id__v.Replace("'", "''");
                // Matches addresses whose account__v holds either the account's id or its mobile
                // id, and leaves out deleted rows.
                dataService.WhereClause = $"({SystemFields.account__v} = '{accountId}' OR {SystemFields.account__v} = '{accountMobileId}')  AND IsDeleted = 'false'";
            }
            
            dataService.Execute();
            // Cast throws if any returned object is not an MAddress.
            return dataService.GetSObjects().Cast<MAddress>().ToList();
        }
        private bool ContainEmailFieldsInMAddress()
        {
            // When no describe result exists, this returns false, so no address sources are built.
            DescribeObjectResult DescribeAddressObject = _metadataProvider.GetDescribeObjectResult(DefaultTortenexObjects.Address);
            if (DescribeAddressObject == null)
                return false;
            return DescribeAddressObject.Fields.Where(x => x.IsEmail).ToList().Count > 0;
        }
    }


}
