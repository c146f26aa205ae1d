/*
 * Reads account, address and medical inquiry data from the local store for inquiry screens. It
 * provides an account's addresses, its email, phone and fax values, the other inquiries in the
 * same group, and whether an inquiry is submitted or signed. Some queries go through a
 * DataServiceFactory query object: set ObjectName, SelectFields and WhereClause, then call Execute
 * and read GetSObjects. Others run SQL directly on a pooled SQLite connection while holding its
 * lock. Ids longer than 20 characters are also matched on mobile_id__v when that field exists, so
 * records still known by their device id are found. Values placed inside quoted literals go
 * through EscapeSqlValue.
 */
using CommonServiceLocator;
using CommunityToolkit.WinUI.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using System.Reflection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.Validation;
using SeltaVo.View;
using SeltaVo.View.Controls;

namespace SeltaVo.Repository;

/// <summary>
/// Holds no state of its own; every method builds fresh query objects or commands per call, so
/// calls can come in any order.
/// </summary>
class RepoMedicalInq
    {
        /// <summary>
        /// Each read asks the service locator again rather than caching, so whatever provider is
        /// registered at call time is used.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside its literal, e.g. O'Brien becomes
        /// O''Brien. Null stays null and interpolates as nothing, giving a comparison against ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns active addresses for an account. The select list is every declared property of
        /// MAddress, so a new property there becomes a queried column.
        /// </summary>
        public static List<MAddress> GetAddresses(string accountId)
        {
            // A new query object per call, so select list and clause from earlier calls never leak
            // in.
            var query = DataServiceFactory.GetInstance();
            query.ObjectName = "address__v";
            query.SelectFields = new HashSet<string>();
            // DeclaredProperties leaves out properties inherited from a base type, so only members
            // written on MAddress itself become columns.
            foreach (var prop in typeof(MAddress).GetTypeInfo().DeclaredProperties)
            {
                query.SelectFields.Add(prop.Name);
            }
            // inactive__v is compared to the text 'false', so under SQL rules a row whose flag is
            // null matches neither value and is not returned.
            query.WhereClause = $" {"inactive__v"}='false' and {"account__v"} = '{EscapeSqlValue(accountId)}'";
            // When the account has a mobile id, addresses linked by either the mobile id or the
            // server id are returned.
            if(MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                // The account is loaded to learn both of its ids. The clause is then replaced, not
                // extended. Example: an account with id A and mobile id M returns active addresses
                // whose account__v is A or M.
                var account = DataServiceUtils.GetObjectFromId("account__v", accountId, new List<string> { "mobile_id__v", "id"}) as MAccount;
                if(account != null && !string.IsNullOrEmpty(account.mobile_id__v))
                {
                    query.WhereClause = $" {"inactive__v"}='false' and ({"account__v"} = '{EscapeSqlValue(account.mobile_id__v)}' or {"account__v"} = '{EscapeSqlValue(account.id)}')";
                }
            }
            // The query runs only after the final clause is chosen, so the mobile id branch fully
            // decides which rows come back.
            query.Execute(true);
            var addressList = new List<MAddress>();
            // A record that is not an MAddress is added as null rather than skipped.
            foreach (SObject tmpSObj in query.GetSObjects())
            {
                var address = tmpSObj as MAddress;
                addressList.Add(address);
            }
            return addressList;
        }
        /// <summary>
        /// Returns the distinct non-empty values of every email-typed account field. Column 0 is id
        /// and is skipped by starting the loop at 1. Query errors are logged and give an empty or
        /// partial list.
        /// </summary>
        internal static List<string> GetEmails(string accountId)
        {
            List<string> emailsList = new List<string>();

            var fieldsMetaReader = MetadataProvider;
            var accountDescribe = fieldsMetaReader.GetDescribeObjectResult("account__v");
            // The lock is held across building and reading the command, so other work on this
            // pooled connection waits until the method returns.
            SQLiteConnectionWithLock synchConnection = DbFunc.NewPooledConn;
            using (synchConnection.Lock())
            {
                var command = synchConnection.CreateCommand();
                // id is always the first column, which is why reading starts at index 1. With no
                // email fields on the account, only id is selected and the result is empty.
                command.CommandText = "Select id";
                foreach (Field field in accountDescribe.Fields)
                {
                    if (field.IsEmail)
                    {
                        command.CommandText += "," + DBUtils.Esc(field.Name);
                    }
                }
                var escapedId = EscapeSqlValue(accountId);
                // Same length rule as the other lookups. An 18 character id matches only on id; a
                // 36 character id also matches mobile_id__v when that field exists.
                if (!string.IsNullOrEmpty(accountId) && accountId.Length > 20 && fieldsMetaReader.DoesFieldExist("account__v", "mobile_id__v"))
                {
                    command.CommandText += $" from {"account__v"} where {"id"} = '{escapedId}' or {"mobile_id__v"} = '{escapedId}'";
                }
                else
                {
                    command.CommandText += $" from {"account__v"} where {"id"} = '{escapedId}'";
                }
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Example: id plus two email fields gives columns 0 to 2; the loop
                            // reads columns 1 and 2 of each matching row.
                            for (int i = 1; i < reader.NumColumns; i++)
                            {
                                string email = reader.VGetString(i);
                                // Duplicates across rows and columns are dropped, and the list
                                // keeps the order in which values were first seen.
                                if (!string.IsNullOrEmpty(email) && !emailsList.Contains(email))
                                    emailsList.Add(email);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("GetEmails", e);
                }
            }

            return emailsList;
        }

        /// <summary>
        /// Collects distinct phone numbers from the account's phone fields, then from the listed
        /// addresses. addressIds is inserted into an in-list as given, so it must already be a
        /// quoted, comma-separated list.
        /// </summary>
        internal static List<string> GetPhones(string accountId, string addressIds)
        {
            var phoneList = new List<string>();

            var accountQuery = DataServiceFactory.GetInstance();
            accountQuery.ObjectName = "account__v";

            // This list serves as both the select list and the filter on read values, so only its
            // fields can contribute numbers.
            var phoneAccFields = ConstantsAPI.ACCOUNT_PHONE_FIELDS;
            accountQuery.SelectFields = new HashSet<string>(phoneAccFields);
            var escapedId = EscapeSqlValue(accountId);
            if (!string.IsNullOrEmpty(accountId) && accountId.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                accountQuery.WhereClause = $"{"id"} = '{escapedId}' or {"mobile_id__v"} = '{escapedId}'";
            }
            else
            {
                accountQuery.WhereClause = "id = '" + escapedId + "'";
            }
            accountQuery.Execute(true);
            // When the id matches one row by id and another by mobile_id__v, phones from both
            // accounts are merged.
            foreach (var account in accountQuery.GetSObjects())
            {
                foreach (var prop in accountQuery.SelectFields)
                {
                    if (phoneAccFields.Contains(prop))
                    {
                        var phone = account.GetValue(prop);
                        if (phone != null)
                        {
                            var phoneString = phone.ToString();
                            if (!string.IsNullOrEmpty(phoneString) && !phoneList.Contains(phoneString))
                            {
                                phoneList.Add(phoneString);
                            }
                        }
                    }
                }
            }

            // With null or empty addressIds no address query runs, and only the account's phones
            // are returned.
            if (!string.IsNullOrEmpty(addressIds))
            {
                var addressQuery = DataServiceFactory.GetInstance();
                addressQuery.ObjectName = "address__v";
                var phoneAddrFields = ConstantsAPI.ADDR_PHONE_FIELDS;
                addressQuery.SelectFields = new HashSet<string>(phoneAddrFields);
                // When mobile_id__v exists, the same ids are also matched against it, covering
                // addresses not yet synced.
                if(MetadataProvider.GetFieldDefn("address__v", "mobile_id__v", true) != null)
                {
                    // Example: addressIds "'a1','a2'" gives id in ('a1','a2') OR mobile_id__v in
                    // ('a1','a2').
                    addressQuery.WhereClause = $"{"id"} in ({addressIds}) OR {"mobile_id__v"} in ({addressIds})";
                }
                else
                {
                    addressQuery.WhereClause = "id in (" + addressIds + ")";
                }
                addressQuery.Execute(true);
                foreach (var address in addressQuery.GetSObjects())
                {
                    foreach (var prop in addressQuery.SelectFields)
                    {
                        if (phoneAddrFields.Contains(prop))
                        {
                            var phone = address.GetValue(prop);
                            if (phone != null)
                            {
                                var phoneString = phone.ToString();
                                if (!string.IsNullOrEmpty(phoneString) && !phoneList.Contains(phoneString))
                                {
                                    phoneList.Add(phoneString);
                                }
                            }
                        }
                    }
                }
            }

            // Account phones come first, followed by new address phones, each in order of first
            // appearance.
            return phoneList;
        }

        /// <summary>
        /// Account fax is added without a duplicate check; address faxes from fax_cda__v and
        /// fax_2__v are skipped when already in the list.
        /// </summary>
        internal static List<string> GetFaxes(string accountId, string addressIds)
        {
            var faxList = new List<string>();

            var accountQuery = DataServiceFactory.GetInstance();
            accountQuery.ObjectName = "account__v";

            // Only fax_cda__v is read from the account; address rows add fax_2__v as well.
            accountQuery.SelectFields = new HashSet<string>{"fax_cda__v"};
            var escapedId = EscapeSqlValue(accountId);
            if (!string.IsNullOrEmpty(accountId) && accountId.Length > 20 && MetadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                accountQuery.WhereClause = $"{"id"} = '{escapedId}' or {"mobile_id__v"} = '{escapedId}'";
            }
            else
            {
                accountQuery.WhereClause = "id = '" + escapedId + "'";
            }
            accountQuery.Execute(true);
            // Each matching account row adds its fax if it is non-empty.
            foreach (var account in accountQuery.GetSObjects())
            {
                var fax = account.GetValue("fax_cda__v");
                if (fax != null)
                {
                    var faxString = fax.ToString();
                    if (!string.IsNullOrEmpty(faxString))
                    {
                        faxList.Add(faxString);
                    }
                }
            }

            if (!string.IsNullOrEmpty(addressIds))
            {
                var addressQuery = DataServiceFactory.GetInstance();
                addressQuery.ObjectName = "address__v";
                addressQuery.SelectFields = new HashSet<string>{"fax_cda__v", "fax_2__v"};
                // The same id list is matched on mobile_id__v only when the field is defined, as
                // in GetPhones.
                if (MetadataProvider.GetFieldDefn("address__v", "mobile_id__v", true) != null)
                {
                    addressQuery.WhereClause = $"{"id"} in ({addressIds}) OR {"mobile_id__v"} in ({addressIds})";
                }
                else
                {
                    addressQuery.WhereClause = "id in (" + addressIds + ")";
                }
                addressQuery.Execute(true);
                foreach (var address in addressQuery.GetSObjects())
                {
                    foreach (var prop in addressQuery.SelectFields)
                    {
                        if (prop == "fax_cda__v" || prop == "fax_2__v")
                        {
                            var fax = address.GetValue(prop);
                            if (fax != null)
                            {
                                var faxString = fax.ToString();
                                if (!string.IsNullOrEmpty(faxString) && !faxList.Contains(faxString))
                                {
                                    faxList.Add(faxString);
                                }
                            }
                        }
                    }
                }
            }

            // Account fax values come first, then address faxes not already present.
            return faxList;
        }

        /// <summary>
        /// Returns ids of other inquiries sharing the group identifier, excluding the given id.
        /// </summary>
        internal static List<string> GetSiblingMIs(string id, string groupIdentifier)
        {
            var miList = new List<string>();
            // No SelectFields is set here; only id is read from each returned record.
            var miDataService = DataServiceFactory.GetInstance();
            miDataService.ObjectName = @"medical_inquiry__v";
            // A null groupIdentifier is compared against '', and the given id is excluded even if
            // it is a mobile id.
            miDataService.WhereClause = $"{"group_identifier__v"} = '{EscapeSqlValue(groupIdentifier)}' and {"id"} != '{EscapeSqlValue(id)}'";
            miDataService.Execute(true);
            foreach (var mi in miDataService.GetSObjects())
            {
                // A record that is not an MMedicalInquiry makes submittedMI null, and reading its
                // id then throws out of this method.
                var submittedMI = mi as MMedicalInquiry;
                miList.Add(submittedMI.id);
            }
            return miList;
        }

        /// <summary>
        /// True only when the status is exactly submitted__v. A missing row gives false, but a
        /// query error gives true.
        /// </summary>
        public static bool IsSubmitted(string id)
        {
            // The lock is released when the using block ends, including on the early returns
            // inside it.
            SQLiteConnectionWithLock synchConnection = DbFunc.NewPooledConn;
            using (synchConnection.Lock())
            {
                var command = synchConnection.CreateCommand();
                var escapedId = EscapeSqlValue(id);
                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("medical_inquiry__v", "mobile_id__v"))
                {
                    command.CommandText = $"Select {"medical_inquiry_status__v"} from {"medical_inquiry__v"} where {"id"} = '{escapedId}' or {"mobile_id__v"} = '{escapedId}'";
                }
                else
                {
                    command.CommandText = $"Select {"medical_inquiry_status__v"} from {"medical_inquiry__v"} where {"id"} = '{escapedId}'";
                }
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read. When both id and mobile_id__v match
                        // different rows, that first row alone decides.
                        if (reader.Read())
                        {
                            var status = reader.VGetString(0);
                            // A null status from the row would throw here, and the catch then
                            // returns true.
                            if(status.Equals("submitted__v"))
                            {
                                return true;
                            }
                            // Any other status, including an empty one, counts as not submitted.
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getStatus", e);
                }
            }
            // Reached only after an exception was logged. A failed read is reported as submitted.
            return true;
        }

        /// <summary>
        /// Signed means both signature date and signature are non-empty and the date is not "0". A
        /// missing row gives false, but a query error gives true.
        /// </summary>
        public static bool IsSigned(string id)
        {
            SQLiteConnectionWithLock synchConnection = DbFunc.NewPooledConn;
            using (synchConnection.Lock())
            {
                var command = synchConnection.CreateCommand();
                var escapedId = EscapeSqlValue(id);
                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("medical_inquiry__v", "mobile_id__v"))
                {
                    command.CommandText = $"Select {"signature_date__v"}, {"signature__v"} from {"medical_inquiry__v"} where {"id"} = '{escapedId}' or {"mobile_id__v"} = '{escapedId}'";
                }
                else
                {
                    command.CommandText = $"Select {"signature_date__v"}, {"signature__v"} from {"medical_inquiry__v"} where {"id"} = '{escapedId}'";
                }
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Both columns are read as strings, so the signature date is checked
                            // as text and "0" counts as unset.
                            var signDate = reader.VGetString(0);
                            var sign = reader.VGetString(1);
                            if (!string.IsNullOrEmpty(signDate) && !string.IsNullOrEmpty(sign) && !signDate.Equals("0"))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // No matching row means not signed.
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("getStatus", e);
                }
            }
            // Reached only after an exception was logged. A failed read is reported as signed.
            return true;
        }

    }
