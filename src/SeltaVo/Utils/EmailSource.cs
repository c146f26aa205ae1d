/*
 * Gathers the email addresses of an account, address or event attendee record. GetEmailData asks
 * the metadata provider for the record's email-type fields, optionally reloads those fields from
 * the data service, drops fields listed in the exclusions table, and fills two lists:
 * ManageableEmails with every remaining field and the backing list of Emails with only the
 * non-empty values. The static GetAccountDisplayEmail picks a single address for an account detail
 * by a fixed priority. Exclusions are cached in a static field shared by all instances, and Clear
 * empties that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyAccounts;
using SeltaVo.ViewModel.EngageMeeting;
using MAccount = SeltaVo.Model.MAccount;
using MAddress = SeltaVo.Model.MAddress;
using MEventAttendee = SeltaVo.Model.MEventAttendee;

namespace SeltaVo.Utils
{
    public class EmailSource
    {
        /// <summary>
        /// Resolved from the service locator when each instance is built, including through the
        /// parameterless constructor.
        /// </summary>
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        
        /// <summary>
        /// Holds each email field paired with its non-empty value; Emails is projected from this
        /// list.
        /// </summary>
        private List<Tuple<global::Metadata.SeltaVo.Metadata.VaultObject.Field, string>> _fieldsAndEmails;
        private AccountEmailInfo _parent;
        /// <summary>
        /// Shared by all instances; stays null until EmailFieldExclusions is first read, and Clear
        /// sets it back to null.
        /// </summary>
        private static Dictionary<string, HashSet<string>> _emailFieldExclusions;
        private bool _useDataBaseValues = true;

        /// <summary>
        /// The three public constructors cast to SObject and pass on to the private constructor,
        /// which does the loading.
        /// </summary>
        public EmailSource(MAccount account, AccountEmailInfo parent, bool UseDatabaseValues = true) : this((SObject)account, parent, UseDatabaseValues) { }

        public EmailSource(MAddress address, AccountEmailInfo parent, bool UseDatabaseValues = true) : this((SObject)address, parent, UseDatabaseValues) { }

        public EmailSource(MEventAttendee address, AccountEmailInfo parent, bool UseDatabaseValues = true) : this((SObject)address, parent, UseDatabaseValues) { }

        public EmailSource() { }

        /// <summary>
        /// Both lists are created before the type check, so an unsupported record still gives an
        /// instance with empty lists and a null SObj.
        /// </summary>
        private EmailSource(SObject sobject, AccountEmailInfo parent = null, bool UseDatabaseValues = true)
        {
            _parent = parent;
            _fieldsAndEmails = new List<Tuple<global::Metadata.SeltaVo.Metadata.VaultObject.Field, string>>();
            ManageableEmails = new List<ManageableEmailSource>();

            if (!(sobject is MAccount || sobject is MAddress || sobject is MEventAttendee))
            {
                return;
            }

            // UseDatabaseValues and SObj are only set for supported types; for other types the
            // field keeps its default of true.
            _useDataBaseValues = UseDatabaseValues;
            SObj = sobject;

            GetEmailData();
        }

        public bool UseDatabaseValues
        {
            get
            {
                return _useDataBaseValues;
            }
            set
            {
                // Data is reloaded only when the flag really changes and a record is set, so an
                // unchanged assignment causes no query.
                if (_useDataBaseValues != value)
                {
                    _useDataBaseValues = value;
                    if (SObj != null)
                        GetEmailData();
                }
            }
        }

        public SObject SObj { get; private set; }

        /// <summary>
        /// Builds new EmailInfo objects on each read, tagged with the record's object name and the
        /// source field name.
        /// </summary>
        public List<EmailInfo> Emails => _fieldsAndEmails.Select(x => new EmailInfo(x.Item2, SObj.SObjName, x.Item1.Name)).ToList();

        public List<ManageableEmailSource> ManageableEmails { get; private set; }

        public bool IsFromMAccount => SObj is MAccount;

        public bool IsFromMAddress => SObj is MAddress;

        public bool IsFromMEventAttendee => SObj is MEventAttendee;

        private void GetEmailData()
        {
            // Both lists are cleared first so that a reload from the UseDatabaseValues setter does
            // not append duplicates.
            _fieldsAndEmails.Clear();
            ManageableEmails.Clear();

            var descRes = _metadataProvider.GetDescribeObjectResult(SObj.SObjName);

            // Without a describe result both lists stay empty.
            if (descRes == null)
                return;

            // Get fields that are email
            var emailFields = descRes.Fields.Where(x => x.IsEmail).ToList();
            // Attendees are reduced to the single email__v field; if that field is not among the
            // email fields, nothing is loaded.
            if (IsFromMEventAttendee)
            {
                //  EAttendees only ever use the 'email__v' field so whichever fields they actually
                //  have defined don't apply here.
                var emailField = emailFields.FirstOrDefault(x => x.Name == "email__v");
                if (emailField == null)
                    return;

                emailFields.Clear();
                emailFields.Add(emailField);
            }
            if (emailFields.Count == 0)
                return;

            // Get needed fields for query
            var fields = new HashSet<string> { "id", "name__v" };
            // The query fields are id, name__v and every email field name; the HashSet drops any
            // repeats.
            foreach (var field in emailFields)
                fields.Add(field.Name);

            var objectFromId = SObj;
            // When true, the record is fetched again by id with only these fields; when false,
            // values are read from the SObj already in memory.
            if(_useDataBaseValues)
            {
                //  This is actually a really dangerous thing to do for next/prev search.
                //  This is sort of feigning next/prev searching when technically it should just be navigating to whatever is already in this entity
                objectFromId = DataServiceUtils.GetObjectFromId(SObj.SObjName, SObj.id, fields);
            }

            // A failed or empty reload leaves both lists empty.
            if (objectFromId == null)
                return;

            // The exclusions map an object name to a set of field names; here they are fetched on
            // each load rather than through the cached property.
            var exclusions = GetEmailFieldExclusions();

            // For each email-type field
            foreach (var field in emailFields)
            {
                // A field is skipped only when its object name is listed and the set holds that
                // field name.
                if (!exclusions.ContainsKey(SObj.SObjName) ||
                    !exclusions[SObj.SObjName].Contains(field.Name))
                {
                    // Non-string or null values become an empty string. ManageableEmails gets
                    // every eligible field, but only non-empty values reach Emails: a record with
                    // two email fields, one blank, gives two manageable entries and one email.
                    string email = objectFromId.GetValue(field.Name) as string ?? string.Empty;
                    ManageableEmails.Add(new ManageableEmailSource(SObj, field, email, _parent));

                    if (!string.IsNullOrEmpty(email))
                    {
                        _fieldsAndEmails.Add(new Tuple<global::Metadata.SeltaVo.Metadata.VaultObject.Field, string>(field, email));
                    }
                }
            }
        }

        /// <summary>
        /// Goes to EmailFieldHelpers on each call; caching happens only in the EmailFieldExclusions
        /// property.
        /// </summary>
        internal static Dictionary<string, HashSet<string>> GetEmailFieldExclusions() => EmailFieldHelpers.GetEmailFieldExclusions();

        private static Dictionary<string, HashSet<string>> EmailFieldExclusions
        {
            get
            {
                // If the lookup returns null, the cache stays null and the next read queries
                // again.
                if (_emailFieldExclusions == null)
                {
                    //Populate from database
                    _emailFieldExclusions = GetEmailFieldExclusions();
                }

                return _emailFieldExclusions;
            }
        }

        /// <summary>
        /// Returns whether the given email field is eligible for selection, as specified
        /// by the email_field_exclusions__v table
        /// </summary>
        /// <param name="objectName">objectName of field</param>
        /// <param name="fieldName">Field Name</param>
        private static bool IsEmailFieldEligable(
            string objectName,
            string fieldName)
        {
            // Returns false if our parameters are invalid
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            // Return true if the email field exclusions dictionary is null/empty
            if (EmailFieldExclusions == null ||
                !EmailFieldExclusions.Any())
            {
                // With no exclusions at all, every named field is eligible.
                return true;
            }

            // We have exclusions, validate by looking it up
            if (EmailFieldExclusions.ContainsKey(objectName) &&
                EmailFieldExclusions[objectName].Contains(fieldName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a specific email (EmailInfo) based on an account and a parent
        /// address from the same account, if any
        /// </summary>
        /// <param name="obj">AccountDetail or ChildAccountDetail to use for the email info</param>
        /// <returns>EmailInfo object for the account </returns>
        internal static EmailInfo GetAccountDisplayEmail(object obj)
        {
            // Returns the first non-empty eligible email in this order: email_cda__v, the
            // remaining MAccount.AcctEmailFields, the primary address's MAddress.AddrEmailFields,
            // then those fields on the account's other active addresses; otherwise null.
            EmailInfo ret = null;
            MAccount account = null;

            // Only an AccountDetail, or a ChildAccountDetail with a child account, yields an
            // account; any other object returns null.
            if (obj is AccountDetail)
            {
                account = (obj as AccountDetail).Account;
            }
            else if (obj is ChildAccountDetail && (obj as ChildAccountDetail).child_account__vr != null)
            {
                account = (obj as ChildAccountDetail).child_account__vr.Account;
            }

            if (account == null) { return ret; }

            // Check email_cda__v first
            if (IsEmailFieldEligable(account.SObjName, "email_cda__v") &&
                !string.IsNullOrEmpty(account.email_cda__v))
            {
                ret = new EmailInfo(account.email_cda__v, account.SObjName, "email_cda__v");
                return ret;
            }

            // Check acct email fields; we don't check inactive, because account
            // object doesn't support this
            if (MAccount.AcctEmailFields != null)
            {
                foreach (string fieldName in MAccount.AcctEmailFields)
                {
                    // Skip email_cda__v, since we already evaluated this
                    if (fieldName == "email_cda__v")
                    {
                        continue;
                    }

                    if (IsEmailFieldEligable(account.SObjName, fieldName))
                    {
                        // Convert.ToString turns a null value into an empty string, so empty
                        // fields are passed over.
                        string email = Convert.ToString(account.GetValue(fieldName));
                        if (!string.IsNullOrEmpty(email))
                        {
                            ret = new EmailInfo(email, account.SObjName, fieldName);
                            break;
                        }
                    }
                }
            }

            // Check primary address if no email found yet
            if (ret == null)
            {
                MAddress primaryAddress = null;

                if (obj is AccountDetail)
                {
                    primaryAddress = (obj as AccountDetail).address__v;
                }
                else if (obj is ChildAccountDetail)
                {
                    // child_account__vr cannot be null here, because a null account would already
                    // have returned.
                    primaryAddress = (obj as ChildAccountDetail).child_account__vr.address__v;
                }

                // Without a primary address, the other addresses are not searched either.
                if (primaryAddress != null &&
                    MAddress.AddrEmailFields != null)
                {
                    foreach (string fieldName in MAddress.AddrEmailFields)
                    {
                        if (IsEmailFieldEligable(primaryAddress.SObjName, fieldName))
                        {
                            string email = Convert.ToString(primaryAddress.GetValue(fieldName));
                            if (!string.IsNullOrEmpty(email))
                            {
                                ret = new EmailInfo(email, primaryAddress.SObjName, fieldName);
                                break;
                            }
                        }
                    }

                    // If still no email, check other addresses for active ones
                    if (ret == null)
                    {
                        List<SObject> otherAddresses = account.GetChild("address__vr");

                        if (otherAddresses != null &&
                            otherAddresses.Count > 0)
                        {
                            foreach (var otherAddr in otherAddresses)
                            {
                                // Entries that are null, the primary address (matched by id) or
                                // marked inactive are skipped.
                                if (otherAddr != null &&
                                    primaryAddress.id != otherAddr.id &&
                                    !((otherAddr as MAddress).inactive__v))
                                {
                                    foreach (string fieldName in MAddress.AddrEmailFields)
                                    {
                                        if (IsEmailFieldEligable(otherAddr.SObjName, fieldName))
                                        {
                                            string email = Convert.ToString(otherAddr.GetValue(fieldName));
                                            if (!string.IsNullOrEmpty(email))
                                            {
                                                ret = new EmailInfo(email, otherAddr.SObjName, fieldName);
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Stops the outer loop once an inner field gave an email, so the
                                // earliest address in the child list wins.
                                if (ret != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The next eligibility check reloads the exclusions from the data source.
        /// </summary>
        public static void Clear()
        {
            _emailFieldExclusions = null;
        }
    }
}
