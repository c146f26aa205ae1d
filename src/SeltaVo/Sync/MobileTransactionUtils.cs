/*
 * Static helpers for the mobile sync cycle over a local SQLite database. They load pending call,
 * child and other records into transaction objects, write upload batches as MOBILE_TRANSACTIONS
 * XML, and record each outcome afterwards. Loading goes through readData to turn rows into
 * dictionaries, getRequiredFieldDefaults and getDefaultValue to fill blank required fields, and
 * setEntityReference to derive attendee types. After a response, writeSyncLog and writeErrors fill
 * SyncLog_vod and the error list, the save*Errors methods upsert failed transactions as Base64
 * text into ErrorTransactions_vod, and the get*ErrorTransaction readers restore them. Most methods
 * create their own command on the caller's connection, then log and swallow SQL failures instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SQLite;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Metadata.Utilities;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using Windows.Storage;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using System.Threading.Tasks;

namespace SeltaVo.Sync
{
    using Metadata = global::Metadata.SeltaVo.Metadata.VaultObject;

    /// <summary>
    /// Every member is static and the class keeps no instance state. Its only static data are the
    /// two object-name sets and the provider properties, which ask the service locator again on
    /// each read. Most methods take the connection from the caller. IsPersonAccount(string) and the
    /// setEntityReference call inside duplicateCall fetch the shared connection from
    /// IDbConnectionProvider instead.
    /// </summary>
    public class MobileTransactionUtils
    {
        /// <summary>
        /// Nothing is cached: every read of these properties calls
        /// ServiceLocator.Current.GetInstance again. Methods that use a provider several times copy
        /// it into a local first, as getRequiredFieldDefaults does with MetadataProvider.
        /// </summary>
        private static ICommonFolderPathProvider CommonFolderPathProvider => ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
        /// <summary>
        /// Supplies describes, field definitions, default formulas and the text helpers
        /// EscapeSingleQuotes and FilterControlChar to most of the loading and logging methods in
        /// this class.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Used only for GetObjectNameFromId in the UpdateObject log writer and for the
        /// DoesTableExist checks that come before querying optional call child tables and Task.
        /// </summary>
        private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();

        /// <summary>
        /// Returns a dictionary of required field and default value to be used
        /// Only works for objects not being sent.  It will check the DB for the fields already in the object,
        /// the describes for the required fields and the default formulas for the fields.
        /// </summary>
        /// <param name="conn">database connection</param>
        /// <param name="objectType">object being checked</param>
        /// <param name="id">id of the object, used to query the object for the fields</param>
        public static Dictionary<string, string> getRequiredFieldDefaults(SQLiteConnection conn, string objectType, string id, bool checkNewDescribe = true)
        {
            // Maps a column or field name to the default text to send. A field that already has a
            // stored value never appears, and a field whose formula is missing or cannot be parsed
            // is left out rather than mapped to null.
            var result = new Dictionary<string, string>();
            // The command is created up front but only executes when at least one required field
            // has a local column. It is disposed after the read, whichever branch ran.
            var cmd = conn.CreateCommand();
            IMetadataProvider provider = MetadataProvider;
            // newMeta is only looked up when checkNewDescribe is true. When it is null, the method
            // falls back to the current describe alone. Both lookups first translate objectType
            // through GetObjectNameFromSafeName, while the SQL below uses objectType unchanged as
            // the table name.
            Metadata.DescribeObjectResult newMeta = checkNewDescribe ? provider.GetDescribeObjectNewResult(provider.GetObjectNameFromSafeName(objectType), null) : null;
            // meta must be non-null: both branches below read meta.Fields with no check before any
            // query runs.
            Metadata.DescribeObjectResult meta = provider.GetDescribeObjectResult(provider.GetObjectNameFromSafeName(objectType), null);

            // values holds required fields that have a local column, in the order they are
            // selected. missingValues holds required fields known only to the newer describe.
            var values = new List<Metadata.Field>();
            var missingValues = new List<Metadata.Field>();

            // verify we have the required fields
            if (newMeta == null)
            {
                // Without a newer describe, every non-nillable editable field is assumed to have a
                // local column and is selected below. A field that is missing from the table makes
                // the query fail, and the catch below logs it.
                foreach (Metadata.Field f in meta.Fields)
                {
                    if (!f.Nillable && f.Editable)
                        values.Add(f);
                }
            }
            else
            {
                // With a newer describe, newMeta decides which fields are required and meta
                // decides whether a local column exists. Example: a required editable field
                // present in both goes to values and is checked against the row. One that appears
                // only in newMeta goes to missingValues and gets its default without a row check.
                foreach (Metadata.Field f in newMeta.Fields)
                {
                    if (f.Nillable || !f.Editable)
                        continue;

                    bool foundField = false;
                    // The name comparison is ordinal and case-sensitive. A field whose name
                    // differs only in letter case between the two describes is therefore treated
                    // as having no local column.
                    foreach (Metadata.Field fo in meta.Fields)
                    {
                        if (f.Name.Equals(fo.Name))
                        {
                            foundField = true;
                            break;
                        }
                    }

                    if (!foundField)
                        missingValues.Add(f);
                    else
                        values.Add(f);
                }
            }

            // The query selects IsChanged_vod first so that reader column i maps to values[i - 1].
            // The order of the appended fields must match values.
            if (values.Count > 0)
            {
                var sql = new StringBuilder("Select IsChanged_vod");
                foreach (Metadata.Field f in values)
                    sql.Append(",").Append(DBUtils.Esc(f.Name));
                // objectType is used unchanged as the table name, while the describes above were
                // looked up through its safe-name translation, so both must name the same object.
                sql.Append(" from ").Append(objectType).Append(" where id = ?");
                // The id is bound before the optional mobile-id clause is appended, so the first
                // placeholder, id = ?, receives it. The mobile-id branch binds the same value a
                // second time for its own placeholder.
                cmd.Bind(id);

                // add support for objects in RTS where the record may have been pushed before it is saved
                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(objectType, "mobile_id__v"))
                {
                    // Example: a 36-character mobile id passes the length test, so the query
                    // becomes where id = ? or mobile_id__v = ? with the value bound twice. A
                    // server id of 20 characters or fewer skips this and matches id only.
                    sql.Append(" or mobile_id__v = ?");
                    cmd.Bind(id);
                }

                cmd.CommandText = sql.ToString();
                // The logged SQL shows only placeholders, so the bound id values do not appear in
                // the log.
                Logger.Info("SQL", cmd.CommandText);
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        // Only the first returned row is inspected. When the id matches one row
                        // and the mobile id matches another, SQLite's return order decides which
                        // row is used.
                        if (rdr.Read())
                        {
                            // ignore 0 as it is IsChanged_vod
                            for (int i = 1; i < rdr.NumColumns; ++i)
                            {
                                // Only null or empty stored values receive a default. A required
                                // field that already has a value is left out of the result.
                                if (string.IsNullOrEmpty(rdr.VGetString(i)))
                                {
                                    // not specified, so lets get it

                                    string defaultValue = getDefaultValue(objectType, values[i - 1]);

                                    // A field left out here is not retried later in this method.
                                    // The caller gets no entry for it, so the blank value it read
                                    // from the row stays as it is.
                                    if (defaultValue != null)
                                    result.Add(rdr.GetName(i), defaultValue);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed query loses every row-based default. The missingValues loop below
                    // still runs, so the result may then hold only defaults for fields without a
                    // local column.
                    Logger.WriteException("getRequiredFieldDefaults", e);
                }
            }

            cmd.Dispose();

            // Fields absent from the current describe have no local column, so their defaults are
            // added unconditionally. A name that is also in the first loop would throw on Add.
            foreach (Metadata.Field f in missingValues)
            {
                // No row check is possible for these fields, because they have no local column to
                // read.
                string defaultValue = getDefaultValue(objectType, f);

                if (defaultValue != null)
                    result.Add(f.Name, defaultValue);
            }

            // The callers in this class merge this map into the record's data, so these defaults
            // overwrite the blank values read from the row.
            return result;
        }

        /// <summary>
        /// Gets the default value for the field
        /// </summary>
        /// <param name="objectType">The object type</param>
        /// <param name="field">Field in the given object</param>
        /// <returns>String version of the value</returns>
        public static string getDefaultValue(string objectType, Metadata.Field field)
        {
            // The formula text comes back as stored. The code below accepts only a bare number for
            // Number fields and a double-quoted literal for every other field type.
            string value = MetadataProvider.GetDefaultValueFormula(objectType, field.Name, objectType);

            if (value == null)
            {
                Logger.Warn("No Default", "Missing default for required field " + objectType + "." + field.Name);
                return null;
            }

            string formattedValue = null;
            // Only FieldType.Number is parsed as a number. Every other field type goes through the
            // quoted-string branch.
            if (field.Type == Metadata.FieldType.Number)
            {
                decimal i;
                // intValue stays 0 unless the integer parse succeeds, and it is read only in that
                // case.
                int intValue = 0;
                // System int fields are tried as integers first, so a value such as 3 is not
                // written as a decimal.
                if (field.IsSystemInt32 && int.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out intValue))
                {
                    // Example, in a culture that uses a period as the decimal separator: a formula
                    // of 2.0 on a system int field parses as the integer 2 and is written as 2. A
                    // formula of 2.5 fails int.TryParse and falls through to the decimal branch,
                    // giving 2.5.
                    formattedValue = intValue.ToString(CultureInfo.InvariantCulture);
                }
                // Verify value is correct format. Need it not in local format since stored in DB
                else if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out i))
                {
                    // Percent defaults are scaled by 100 before formatting. Example: a formula of
                    // 0.25 on a percent field becomes the decimal 25.00, because decimal
                    // multiplication keeps the two fraction digits, and it is written as 25.00.
                    if (field.IsPercent)
                        i *= 100;
                    // Invariant formatting writes a period as the decimal separator whatever the
                    // device culture. Example: in a culture with a comma separator, 1,5 parses as
                    // 1.5 and is stored as 1.5.
                    formattedValue = i.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // Text that is not a number in the current culture, such as a formula
                    // expression, yields no default, and the caller's map leaves the field out.
                    Logger.Warn("Invalid Default", "Cannot process default value for field " + objectType + "." + field.Name + ": " + value);
                    return null;
                }
            }
            else
            {
                // verify this is a string
                if (!value.StartsWith("\""))
                {
                    // A formula that does not start with a double quote is treated as something
                    // this code cannot evaluate, so no default is produced.
                    Logger.Warn("Invalid Default", "Cannot process default value for field " + objectType + "." + field.Name + ": " + value);
                    return null;
                }

                // need to remove surrounding double quotes
                formattedValue = value.Trim('\"');
            }
            // Trim removes all leading and trailing double-quote characters. A formula of "Open"
            // becomes Open, one made only of quotes becomes an empty string, and quotes in the
            // middle are kept.
            return formattedValue;
        }

        /// <summary>
        /// Convenience overload that uses the shared connection from IDbConnectionProvider, not one
        /// supplied by the caller.
        /// </summary>
        public static bool IsPersonAccount(string id)
        {
            var conn = ServiceLocator.Current.GetInstance<IDbConnectionProvider>().SqliteConn;
            return IsPersonAccount(id, conn);
        }

        public static bool IsPersonAccount(string id, SQLiteConnection conn)
        {
            // Stays false when no row matches, so an account missing from the local table is
            // reported as not a person account.
            bool isPersonAccount = false;
            var cmd = conn.CreateCommand();
            // add support for accounts in RTS where the record may have been pushed before it is saved
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && ServiceLocator.Current.GetInstance<IMetadataProvider>().DoesFieldExist("account__v", "mobile_id__v"))
            {
                // The same id is bound to both placeholders, so it matches either the server id or
                // the mobile id of the account.
                cmd.CommandText = "Select ispersonaccount__v from account__v where id = ? or mobile_id__v = ?";
                cmd.Bind(id);
                cmd.Bind(id);
            }
            else
            {
                cmd.CommandText = "Select ispersonaccount__v from account__v where id = ?";
                cmd.Bind(id);
            }
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    // Only the first row is read. Comparing with true makes any result other than
                    // true, including an unreadable value, count as false.
                    if (rdr.Read())
                        isPersonAccount = rdr.ValStringAsBool(0) == true;
                }
            }
            catch (Exception e)
            {
                // A query failure is logged and treated as false. setEntityReference then falls
                // back to group_account__v.
                Logger.WriteException("ispersonaccount__v", e);
            }
            return isPersonAccount;
        }

        /// <summary>
        /// Fills attendee_type__v from whichever reference field is set when entity_reference_id__v
        /// is present but empty. medical_inquiry__v, address__v and order__v pass the first checks
        /// but never have attendee_type__v set. data is modified in place.
        /// </summary>
        public static void setEntityReference(SQLiteConnection conn, ref Dictionary<string, string> data, string objectType)
        {
            // Without the entity reference column there is nothing to fill, whatever the object
            // type.
            if (!data.ContainsKey("entity_reference_id__v"))
                return;

            // Tables without attendee_type__v, other than the three named objects, are left
            // untouched. This prevents the indexer below from throwing on a missing key.
            if (!data.ContainsKey("attendee_type__v") && !objectType.Equals("medical_inquiry__v") && !objectType.Equals("address__v") && !objectType.Equals("order__v"))
                return;

            // A reference that already has a value stops here, so attendee_type__v is derived only
            // for records whose reference is null or empty.
            if (!string.IsNullOrEmpty(data["entity_reference_id__v"]))
                return;

            // attendee type and type are the same field on a user, don't set attendee type
            if (!objectType.Equals("medical_inquiry__v") && !objectType.Equals("address__v") && !objectType.Equals("order__v"))
            {
                // An attendee type that is already set is never replaced. The branches below run
                // only when it is null or empty.
                if (string.IsNullOrEmpty(data["attendee_type__v"]))
                {
                    // The precedence is account, then user, then medical event. The first
                    // non-empty reference decides the type.
                    if (data.ContainsKey("account__v") && !string.IsNullOrEmpty(data["account__v"]))
                    {
                        // IsPersonAccount reads the account row through conn, so the account must
                        // already be in the local table. When it is missing or the read fails, the
                        // type becomes group_account__v.
                        if (IsPersonAccount(data["account__v"], conn))
                        {
                            data["attendee_type__v"] = "person_account__v";
                        }
                        else
                        {
                            data["attendee_type__v"] = "group_account__v";
                        }
                    }
                    else if (data.ContainsKey("user__v") && !string.IsNullOrEmpty(data["user__v"]))
                    {
                        // Reached only when account__v is absent or empty, so an account reference
                        // wins over a user reference on the same record.
                        data["attendee_type__v"] = "user__v";

                    }
                    else if (data.ContainsKey("medical_event__v") && !string.IsNullOrEmpty(data["medical_event__v"]))
                    {
                        // When none of account__v, user__v and medical_event__v is set,
                        // attendee_type__v stays empty.
                        data["attendee_type__v"] = "event__v";
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an empty mobile id and "" when no row matches or the query fails.
        /// objectType is concatenated into the SQL, so it must be a table name.
        /// </summary>
        public static string getIdFromMobileId(string objectType, string mobileId, SQLiteConnection conn)
        {
            if (string.IsNullOrEmpty(mobileId))
                return null;

            string id = "";
            var cmd = conn.CreateCommand();
            // objectType is the table name. Only the first row with this mobile id is used, and if
            // several rows share it, SQLite's return order decides which id comes back.
            cmd.CommandText = "Select id from " + objectType + " where mobile_id__v = ?";
            cmd.Bind(mobileId);
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                        id = rdr.VGetString(0);
                }
            }
            catch (Exception) { }
            return id;
        }

        /// <summary>
        /// Returns "" when the file is missing or cannot be read. NUL characters and control
        /// characters are stripped before the text is returned.
        /// </summary>
        public static async Task<string> GetActivityLogsFromTxtFile()
        {
            // The method contains no await, so it runs to completion synchronously and returns a
            // task that is already finished.
            string activityLogStr = "";
            var commFolderPath = CommonFolderPathProvider;
            // The path joins the user data folder with the activity log file name, both taken from
            // ICommonFolderPathProvider.
            var file = System.IO.Path.Combine(commFolderPath.UserDataFolder, commFolderPath.ActivityLogFile);
            if (file != null)
            {
                try
                {
                    // FileMode.Open throws when the file does not exist, and the empty catch below
                    // turns that, or any read failure, into the initial empty string.
                    using (System.IO.Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The whole file is read into memory in one call, so a large log comes
                        // back as a single string.
                        activityLogStr = reader.ReadToEnd();
                        activityLogStr = activityLogStr.Replace("\0", "");
                        activityLogStr = MetadataProvider.FilterControlChar(activityLogStr);
                    }
                }
                catch (Exception ex)
                { }
            }
            return activityLogStr;
        }

        // Methods for logging errors to SyncLog screen
        public static void writeSyncLog(SQLiteConnection conn, List<CallReport> reports, SyncType syncType)
        {
          
            // One command is reused for every row. Each insert resets CommandText and clears the
            // bindings first, so parameters left from the previous report cannot shift the
            // placeholders.
            var cmd1 = conn.CreateCommand();
            // Each report has its own try, so a failure on one report is logged and the loop moves
            // on to the next.
            foreach (var report in reports)
                try
                {
                    // Counted as success: a successful report, or error code 501V unless this is
                    // an AutoSend of a report that is not being submitted. This is the exact
                    // complement of the failure test in saveCallErrors, so each report either gets
                    // a success row here or is stored for retry there. Example: 501V during
                    // AutoSend with IsSubmit false takes the error path.
                    if (report.Success || (report.ErrorCode!=null && report.ErrorCode.Equals("501V")&&(syncType != SyncType.AutoSend || report.IsSubmit)))
                    {
                        // The success row leaves the Message column out.
                        var sql1 = "Insert into SyncLog_vod (id, ObjectName, Description, Status) values (?,?,?,?)";
                            cmd1.CommandText = sql1;
                            cmd1.ClearBinding();
                            cmd1.Bind(report.Data["id"]);
                            // ObjectName is fixed to call2__v for every call report, sub-calls
                            // included.
                            cmd1.Bind("call2__v");
                            // The description reads as the report's Label, then on, then its
                            // EntityName.
                            cmd1.Bind(report.Label + " on " + report.EntityName);
                            
                            // The status text is the localized common success message, whereas the
                            // other writeSyncLog overloads store the literal Success.
                            cmd1.Bind(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_SUCCESS, MessageCatalogConstants.MSG_CAT_COMMON, new string[0]));
                            try
                            {
                                cmd1.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("writeSyncLog", e);
                            }
                            // Successful reports add nothing to the error list and skip the error
                            // handling below.
                            continue;
                    }

                    // sb gathers the messages of all errors, one per line, for the single
                    // error-list entry written after the loop.
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    foreach (var error in report.Errors)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status, Message) values (?,?,?,?,?)";

                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        // Each error is a string array: [0] is the object name, [1] is the id and
                        // [2] is the message. All of the log writers share this layout.
                        sb.Append(error[2]);
                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        // The id and object name come from the error entry, so an error about a
                        // child record is logged under that child's id rather than the call's id.
                        cmd1.Bind(error[1]);
                        cmd1.Bind(error[0]);
                        cmd1.Bind(report.Label + " on " + report.EntityName);
                        
                        // The status is the localized common error message. The raw error text
                        // goes into the Message column.
                        cmd1.Bind(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, new string[0]));
                        cmd1.Bind(error[2]);
                        Logger.Info("SQL", cmd1.CommandText);
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }

                        // write to the az log
                        ActivityLog.updateActionLog("Error", "",
                            MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error")
                            + " :" + MetadataProvider.EscapeSingleQuotes(error[2]), MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), report.Data["id"], "", "", "", ActivityLog.logid.ErrorAZ);
                    }

                    var action = "Update";
                    // IsNew_vod is read without a key check. A report whose Data lacks it throws
                    // here, the outer catch logs it, and no error-list row is written for that
                    // report.
                    if (report.Data["IsNew_vod"].Equals("true"))
                        action = "Create";

                    // unlockAction is only read when TryGetValue found the key, so its null
                    // starting value is never compared.
                    string  unlockAction = null;
                    // Unlock takes precedence over Create and Update as the action shown in the
                    // error list.
                    if (report.Data.TryGetValue("unlock__v", out unlockAction) && (unlockAction.Equals("true")))
                    {
                        action = "Unlock";
                    }

                    // A failed report with no error entries gets the catalog's no-response text,
                    // so its entry still carries a message.
                    if (sb.Length == 0)
                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET",
                                "No response received from server for this object."));
                    // The entry is keyed by the call's id with object call2__v. It keeps the
                    // report's error code, whereas every other error-list writer in this class
                    // passes an empty code.
                    DatabaseFunc.addToErrorList(conn, report.Data["id"], "call2__v", action, sb.ToString(), report.ErrorCode);
                }
                catch (Exception e)
                {
                    Logger.WriteException("writeSyncLog", e);
                }
            // The shared command is disposed once, after all reports are processed.
            cmd1.Dispose();
        }

        /// <summary>
        /// Successes whose object has neither person__sys names nor name__v are skipped without a
        /// log row. If reading the description throws, objectSync.Description is used instead.
        /// </summary>
        public static void writeSyncLog(SQLiteConnection conn, List<ObjectSync> objects)
        {
            // One command is shared across all objects and reset before each insert, as in the
            // other overloads.
            var cmd1 = conn.CreateCommand();
            foreach (var objectSync in objects)
                try
                {
                    // update the az log and sync log screen
                    if (objectSync.Success)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status) values (?,?,?,?)";
                        var description = "";
                        try {
                            // person__sys records are described by first name, a space and last
                            // name. A missing name key throws, and the catch falls back as
                            // described above.
                            if (objectSync.SObjectType.Equals("person__sys"))
                            {
                                description = objectSync.Data["first_name__sys"] + " " + objectSync.Data["last_name__sys"];
                            }
                            else if (!objectSync.Data.ContainsKey("name__v"))
                            {
                                continue;
                            }
                            else
                            description = objectSync.Data["name__v"];
                        }
                        catch(Exception e) {
                            Logger.Error("writeSyncLog", e.Message);
                            description = objectSync.Description; 
                        }

                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        cmd1.Bind(objectSync.Data["id"]);
                        cmd1.Bind(objectSync.SObjectType);
                        cmd1.Bind(description);
                        // The status here is the literal Success, not a catalog message.
                        cmd1.Bind("Success");
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }
                        continue;
                    }

                    // One SyncLog row and one activity-log entry are written per error. This
                    // overload adds nothing to the error list; writeErrors does that separately.
                    foreach (var error in objectSync.Errors)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status, Message) values (?,?,?,?,?)";
                        var description = "";
                        try {
                            if (objectSync.SObjectType.Equals("person__sys"))
                            {
                                description = objectSync.Data["first_name__sys"] + " " + objectSync.Data["last_name__sys"];
                            }
                            else if (objectSync.Data.ContainsKey("name__v"))
                                description = objectSync.Data["name__v"];
                        }
                        catch(Exception e) {
                            // A failed description lookup leaves the description empty. Unlike the
                            // success path, Description is not used as a fallback here.
                            Logger.Error("writeSyncLog", e.Message);
                        }

                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        // A trailing space is added to the id for unlocks so that the unlock error
                        // row does not collide with a row for the same record id.
                        if (objectSync.IsUnlock)
                            cmd1.Bind(error[1] + " ");
                        else
                            cmd1.Bind(error[1]);
                        // ObjectName comes from the error entry, which may name a different object
                        // than SObjectType.
                        cmd1.Bind(error[0]);
                        cmd1.Bind(description);
                        cmd1.Bind("Error");
                        cmd1.Bind(error[2]);

                        Logger.Info("SQL", cmd1.CommandText);
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }

                        // write to the az log
                        ActivityLog.updateActionLog("Error", "",
                            MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error")
                            + " :" + MetadataProvider.EscapeSingleQuotes(error[2]), MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), objectSync.Data["id"], "", "", "", ActivityLog.logid.ObjectSyncErrorAZ);
                    }
                }
                catch (Exception e)
                {
                    // Any exception for one object, including a missing id key, is logged and the
                    // loop continues with the next object.
                    Logger.WriteException("writeSyncLog", e);
                }
            cmd1.Dispose();
        }

        public static void writeSyncLog(SQLiteConnection conn, List<UpdateObject> objects)
        {
            var cmd1 = conn.CreateCommand();
            foreach (var update in objects)
                try
                {
                    // update the az log and sync log screen
                    if (update.Success)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status) values (?,?,?,?)";
                        var description = "";
                        try
                        {
                            // The display name is looked up from the database by object type and
                            // TransactionId, not taken from the update's own Data.
                            description = MetadataDbService.GetObjectNameFromId(update.SObjectType, update.TransactionId);
                        }
                        catch (Exception e)
                        {
                            Logger.Error("writeSyncLog", e.Message);
                            // If the lookup throws, the update's Description is used instead.
                            description = update.Description;
                        }
                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        // Update Data values are wrapped. The logged id is the id field's
                        // OriginalValue.
                        cmd1.Bind(update.Data["id"].OriginalValue);
                        cmd1.Bind(update.SObjectType);
                        cmd1.Bind(description);
                        cmd1.Bind("Success");
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }
                        continue;
                    }

                    // As in the ObjectSync overload, errors are logged here and the error list is
                    // filled separately by writeErrors.
                    foreach (var error in update.Errors)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status, Message) values (?,?,?,?,?)";
                        var description = "";

                        try
                        {
                            description = MetadataDbService.GetObjectNameFromId(update.SObjectType, update.TransactionId);
                        }
                        catch (Exception e)
                        {
                            // If the lookup fails, the description stays empty for this error row,
                            // with no fallback.
                            Logger.Error("writeSyncLog", e.Message);
                        }

                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        cmd1.Bind(error[1]);
                        cmd1.Bind(error[0]);
                        cmd1.Bind(description);
                        cmd1.Bind("Error");
                        cmd1.Bind(error[2]);
                        Logger.Info("SQL", cmd1.CommandText);
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }

                        // write to the az log
                        ActivityLog.updateActionLog("Error", "",
                            MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error")
                            + " :" + MetadataProvider.EscapeSingleQuotes(error[2]), MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), update.Data["id"].OriginalValue, "", "", "", ActivityLog.logid.UpdateObjectErrorAZ);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("writeSyncLog", e);
                }
            cmd1.Dispose();
        }

        public static void writeSyncLog(SQLiteConnection conn, List<OrderObject> objects)
        {
            var cmd1 = conn.CreateCommand();
            // Only the parent transaction of each order is logged. Child orders get no rows of
            // their own here.
            foreach (var orders in objects)
                try
                {
                    // update the az log and sync log screen
                    if (orders.ParentTransaction.Success)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status) values (?,?,?,?)";
                        var description = "";
                        // this should never happen, we always have a name
                        try
                        {
                            // A missing name__v throws KeyNotFoundException, which is caught and
                            // replaced by the fallback text Order.
                            description = orders.ParentTransaction.Data["name__v"];
                        }
                        catch (Exception e)
                        {
                            Logger.Error("writeSyncLog", e.Message);
                            description = "Order";
                        }
                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        // The success row uses the parent transaction's id and object type.
                        cmd1.Bind(orders.ParentTransaction.Data["id"]);
                        cmd1.Bind(orders.ParentTransaction.SObjectType);
                        cmd1.Bind(description);
                        cmd1.Bind("Success");
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }
                        continue;
                    }

                    // Errors are taken from the parent transaction only.
                    foreach (var error in orders.ParentTransaction.Errors)
                    {
                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status, Message) values (?,?,?,?,?)";
                        var description = "";

                        try
                        {
                            // If name__v is missing, the error row keeps an empty description.
                            description = orders.ParentTransaction.Data["name__v"];
                        }
                        catch (Exception e)
                        {
                            Logger.Error("writeSyncLog", e.Message);
                        }

                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        cmd1.Bind(error[1]);
                        cmd1.Bind(error[0]);
                        cmd1.Bind(description);
                        cmd1.Bind("Error");
                        cmd1.Bind(error[2]);
                        Logger.Info("SQL", cmd1.CommandText);
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }

                        // write to the az log
                        ActivityLog.updateActionLog("Error", "",
                            MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error")
                            + " :" + error[2], MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), orders.ParentTransaction.Data["id"], "", "", "", ActivityLog.logid.ObjectSyncErrorAZ);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("writeSyncLog", e);
                }
            cmd1.Dispose();
        }

        /// <summary>
        /// Adds one error-list entry per failed call objective and writes no SyncLog rows.
        /// Successful objects are ignored.
        /// </summary>
        public static void writeCallObjectiveErrors(SQLiteConnection conn, List<ObjectSync> objects)
        {
            foreach (var report in objects)
            {
                // update the error list screen
                if (!report.Success)
                {
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    foreach (var error in report.Errors)
                    {
                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        sb.Append(error[2]);
                    }

                    // A failure without any messages still produces an entry, using the catalog's
                    // no-response text.
                    if (sb.Length==0)
                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET", "No response received from server for this object."));
                
                    var action = "Update";
                    // Create is chosen only when IsNew_vod is present and exactly true. A missing
                    // flag or any other value means Update.
                    if(report.Data.ContainsKey("IsNew_vod") && report.Data["IsNew_vod"].Equals("true"))
                        action = "Create";
                    
                    // The entry uses the object's own id and SObjectType, with an empty error
                    // code.
                    DatabaseFunc.addToErrorList(conn, report.Data["id"], report.SObjectType, action, sb.ToString(), "");
                }
            }
        }

        /// <summary>
        /// The action is Create for every failure unless isDelete is set, in which case it is
        /// Delete. This overload never reports Update.
        /// </summary>
        public static void writeErrors(SQLiteConnection conn, List<ObjectSync> objects, bool isDelete = false)
        {
            foreach (var report in objects)
            {
                // update the error list screen
                if (!report.Success)
                {
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    foreach (var error in report.Errors)
                    {
                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        sb.Append(error[2]);
                    }

                    // A failed delete with no error messages is not added to the error list.
                    if (sb.Length == 0)
                    {
                        if (isDelete)
                            continue;

                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET", "No response received from server for this object."));
                    }

                    var action = "Create";
                    if (isDelete)
                        action = "Delete";
                    // Successful objects are not removed from the error list here. The save*Errors
                    // methods do that through deleteErrorTransactionAndList.
                    DatabaseFunc.addToErrorList(conn, report.Data["id"], report.SObjectType, action, sb.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Unlike the other writers, an update with no error messages adds an error-list row only
        /// when it has more than one error entry.
        /// </summary>
        public static void writeErrors(SQLiteConnection conn, List<UpdateObject> objects)
        {
            // Only failed updates are considered, and each entry is keyed by the original id value
            // with the action Update.
            foreach (var update in objects)
            {
                // update the error list screen
                if (!update.Success)
                {
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    // Example: two error entries with messages A and B give A, a line break and B.
                    // A single entry with an empty message leaves sb empty, so no row is added.
                    foreach (var error in update.Errors)
                    {
                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        sb.Append(error[2]);
                    }

                    if (sb.Length == 0 && (update.Errors.Count > 1))
                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET", "No response received from server for this object."));

                    if (sb.Length > 0)
                        DatabaseFunc.addToErrorList(conn, update.Data["id"].OriginalValue, update.SObjectType, "Update", sb.ToString(), "");
                }
            }
        }

        public static void writeErrors(SQLiteConnection conn, List<OrderObject> objects)
        {
            // Orders without a parent transaction are skipped. Only the parent's failure and
            // messages are recorded, not those of child orders.
            foreach (var orders in objects)
            {
                // update the error list screen
                if (orders.ParentTransaction != null && !orders.ParentTransaction.Success)
                {
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    foreach (var error in orders.ParentTransaction.Errors)
                    {
                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        sb.Append(error[2]);
                    }

                    var action = "Update";
                    // The Create rule is the same as in writeCallObjectiveErrors: the flag must be
                    // present and equal to true.
                    if (orders.ParentTransaction.Data.ContainsKey("IsNew_vod") && orders.ParentTransaction.Data["IsNew_vod"].Equals("true"))
                        action = "Create";

                    if (sb.Length == 0)
                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET", "No response received from server for this object."));
                    
                    DatabaseFunc.addToErrorList(conn, orders.ParentTransaction.Data["id"], orders.ParentTransaction.SObjectType, action, sb.ToString(), "");
                }
            }
        }

        public static void writeErrors(SQLiteConnection conn, List<MasterDetailObject> objects)
        {
            // Same flow as the order overload: one entry per failed parent transaction, and none
            // for the detail transactions.
            foreach (var masterDetails in objects)
            {
                // update the error list screen
                if (masterDetails.ParentTransaction != null && !masterDetails.ParentTransaction.Success)
                {
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    foreach (var error in masterDetails.ParentTransaction.Errors)
                    {
                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        sb.Append(error[2]);
                    }

                    if (sb.Length == 0)
                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET", "No response received from server for this object."));

                    var action = "Update";
                    // A missing IsNew_vod flag is treated as Update rather than throwing.
                    if (masterDetails.ParentTransaction.Data.ContainsKey("IsNew_vod") && masterDetails.ParentTransaction.Data["IsNew_vod"].Equals("true"))
                        action = "Create";
                    DatabaseFunc.addToErrorList(conn, masterDetails.ParentTransaction.Data["id"], masterDetails.ParentTransaction.SObjectType, action, sb.ToString(), "");
                }
            }
        }

        // Methods for clearing logs
        public static void clearLogsAndErrors(SQLiteConnection conn)
        {
            // One command runs three deletes in turn. Each has its own try, so a failure on one
            // table does not stop the others.
            var cmd = conn.CreateCommand();
            
            // These deletes have no WHERE clause and empty each whole table. The error list is
            // then cleared through DatabaseFunc.
            cmd.CommandText = "Delete from SyncLog_vod";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearLogsAndErrors", e);
            }

            cmd.CommandText = "Delete from AddLog_vod";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearLogsAndErrors", e);
            }

            cmd.CommandText = "Delete from UpdateLog_vod";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("clearLogsAndErrors", e);
            }

            cmd.Dispose();

            // clear errors
            DatabaseFunc.clearErrorList(conn);
        }

        /// <summary>
        /// Exceptions from each report are swallowed without logging. A report whose flags could
        /// not be cleared leaves no trace, and the remaining reports continue.
        /// </summary>
        public static void clearFlags(SQLiteConnection conn, List<CallReport> reports)
        {
            foreach (CallReport report in reports)
                try
                {
                    // CallReport.clearFlags does the database work using the connection passed
                    // here.
                    report.clearFlags(conn);
                }
                catch (Exception e) 
                {
                }
        }

        /// <summary>
        /// Same pattern as clearFlags for call reports: it calls clearSubmittedFlags on each report
        /// and ignores that report's failures.
        /// </summary>
        public static void clearSubmittedFlags(SQLiteConnection conn, List<CallReport> reports)
        {
            foreach (CallReport report in reports)
            {
                try
                {
                    report.clearSubmittedFlags(conn);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Each order clears its own submitted flags. An exception for one order is ignored and the
        /// next order is processed.
        /// </summary>
        public static void clearSubmittedFlags(SQLiteConnection conn, List<OrderObject> orders)
        {
            foreach (OrderObject order in orders)
            {
                try
                {
                    order.clearSubmittedFlags(conn);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Same per-item pattern for master-detail objects.
        /// </summary>
        public static void clearSubmittedFlags(SQLiteConnection conn, List<MasterDetailObject> mdObjects)
        {
            foreach (MasterDetailObject mdObject in mdObjects)
            {
                try
                {
                    mdObject.clearSubmittedFlags(conn);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Removes DeletedObjects rows only for the deletes the server accepted. Failed deletes
        /// stay queued.
        /// </summary>
        public static void clearDeletes(SQLiteConnection conn, List<ObjectSync> objects)
        {
            var cmd = conn.CreateCommand();
            var sb = new StringBuilder();
            foreach (var deletes in objects)
            {
                if (deletes.Success)
                {
                    if (sb.Length > 0)
                        sb.Append(",");

                    // The placeholder and its bound id are added in the same step, so the bind
                    // order always matches the placeholder order. Example: three successes give in
                    // (?,?,?) with their ids bound in list order.
                    sb.Append("?");
                    cmd.Bind(deletes.Data["id"]);
                }
            }

            // No statement runs when nothing succeeded.
            if (sb.Length > 0)
            {
                cmd.CommandText = "Delete from DeletedObjects where id in (" + sb.ToString() + ")";
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc clearDeletes", e);
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Unlike clearDeletes, every object's id is removed from DeletedObjects, whatever its
        /// Success value.
        /// </summary>
        public static void clearRealTimeDeletes(SQLiteConnection conn, List<ObjectSync> objects)
        {
            var cmd = conn.CreateCommand();
            var sb = new StringBuilder();
            foreach (var deletes in objects)
            {
                if (sb.Length > 0)
                    sb.Append(",");

                sb.Append("?");
                cmd.Bind(deletes.Data["id"]);
            }

            if (sb.Length > 0)
            {
                cmd.CommandText = "Delete from DeletedObjects where id in (" + sb.ToString() + ")";
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc clearDeletes", e);
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Empties Unlocked_vod entirely, with no filter.
        /// </summary>
        public static void clearUnlocks(SQLiteConnection conn)
        {
            var cmd = conn.CreateCommand();
            
            cmd.CommandText = "Delete from Unlocked_vod";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc clearUnlocks", e);
            }
            cmd.Dispose();
        }

        /// <summary>
        /// Removes Unlocked_vod rows only for unlock transactions that succeeded. The IN list is
        /// built from bound parameters in the same order as the placeholders.
        /// </summary>
        public static void clearUnlocks(SQLiteConnection conn, List<ObjectSync> objects)
        {
            var cmd = conn.CreateCommand();
            int count = 0;
            // The list text starts with the opening parenthesis, and count decides whether a comma
            // comes before each placeholder.
            var sb = new StringBuilder("(");
            
            foreach (var sync in objects)
            {
                // Both conditions are needed: non-unlock transactions and failed unlocks keep
                // their Unlocked_vod rows.
                if (sync.IsUnlock && sync.Success)
                {
                    if (count > 0)
                        sb.Append(",");

                    sb.Append("?");
                    cmd.Bind(sync.Data["id"]);
                    count++;
                }
            }

            // With no matching objects the statement becomes in (). SQLite accepts an empty list,
            // and the statement deletes nothing.
            sb.Append(")");
            cmd.CommandText = "Delete from Unlocked_vod Where id in " + sb.ToString();
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc clearUnlocks", e);
            }
            cmd.Dispose();
        }

        /// <summary>
        /// There is no try here. An exception from one object's clearFlags propagates to the caller
        /// and leaves the later objects unprocessed.
        /// </summary>
        public static void clearFlags(SQLiteConnection conn, List<ObjectSync> objects)
        {
            foreach (var obj in objects)
                obj.clearFlags(conn);
        }

        /// <summary>
        /// Returns early when DCR records cannot be created for Account. Only successful
        /// data_change_request__v parents are cleared, and only their scope=child DCR transactions.
        /// </summary>
        public static void clearFlags(SQLiteConnection conn, List<MasterDetailObject> masterDetailTransactions)
        {
            if (!ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords(VObjectTypeName.Account))
                return;

            // A set is used so that an id reached from several parents is bound only once.
            var idSet = new HashSet<string>();

            // only set the flags to false for scope='child' records and only clear successful records
            foreach (var masterDetail in masterDetailTransactions)
            {
                // Parents that are not DCRs, or whose upload failed, are skipped along with all
                // their children.
                if (masterDetail.ParentTransaction.SObjectType != "data_change_request__v" || !masterDetail.ParentTransaction.Success)
                    continue;

                // this contains all scope=child records, but not the top most
                foreach (var transaction in masterDetail.Transactions)
                {
                    // Transactions that are not MTransaction are ignored, because the id is read
                    // from MTransaction.Data.
                    var mtransaction = transaction as MTransaction;

                    if (mtransaction == null)
                        continue;

                    if (mtransaction.SObjectType != "data_change_request__v")
                        continue;

                    // HashSet.Add ignores a repeated id.
                    idSet.Add(mtransaction.Data["id"]);
                }
            }

            if (idSet.Count > 0)
            {
                var cmd = conn.CreateCommand();

                // Both updates share one try. If the header update throws, the line update is
                // skipped and the error is ignored without logging.
                try
                {
                    // BindInList adds parameters, so the bindings are cleared between the two
                    // statements. The second statement reuses the same id set against the line
                    // table's parent lookup.
                    cmd.CommandText = "update data_change_request__v set IsNew_vod='false', IsChanged_vod='false' where id in " + BindInList(cmd, idSet);
                    cmd.ExecuteNonQuery();

                    cmd.ClearBinding();
                    cmd.CommandText = "update data_change_request_line__v set IsNew_vod='false', IsChanged_vod='false' where data_change_request__v in " + BindInList(cmd, idSet);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// No try here either. The first exception from clearSubmittedFlags stops the loop and
        /// reaches the caller.
        /// </summary>
        public static void clearSubmittedFlags(SQLiteConnection conn, List<ObjectSync> objects)
        {
            foreach (var obj in objects)
                obj.clearSubmittedFlags(conn);
        }

        /// <summary>
        /// A failed report is upserted into ErrorTransactions_vod, keyed by its id, for retry.
        /// Every other report has its stored error and error-list rows removed by id or mobile id.
        /// </summary>
        public static void saveCallErrors(SQLiteConnection conn, List<CallReport> reports, SyncType syncType)
        {
            // One command is shared by all reports and is reset with ClearBinding after each
            // successful insert.
            var cmd = conn.CreateCommand();
            foreach (var report in reports)
            {

                // Failure here is the complement of the success test in the CallReport
                // writeSyncLog. Example: a report that failed with a code other than 501V, or with
                // 501V during AutoSend without IsSubmit, is stored for retry.
                if (!report.Success && (report.ErrorCode == null || !report.ErrorCode.Equals("501V") || (syncType == SyncType.AutoSend && !report.IsSubmit)))
                {
                    // INSERT OR REPLACE keeps at most one stored transaction per key, so a later
                    // failure overwrites the earlier one.
                    cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                    // The parameters are named :1, :2 and :3, so each Bind targets its placeholder
                    // by name rather than by position.
                    cmd.Bind(":1", report.Data["id"]);
                    // The type is stored as the enum member's name, which is the literal that
                    // getCallReportErrorTransaction filters on.
                    cmd.Bind(":2", TransactionType.CallReport.ToString());
                    // ToBase64String gives the text that getCallReportErrorTransaction later turns
                    // back into a CallReport with FromBase64String.
                    cmd.Bind(":3", report.ToBase64String());


                    try
                    {
                        cmd.ExecuteNonQuery();
                        // ClearBinding runs only after a successful execute. After a failure, the
                        // next row's Bind calls go to the same named parameters.
                        cmd.ClearBinding();
                        Logger.Debug("CommFunc saveCallErrors", "upsert ErrorTransactions_vod ");
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc saveCallErrors", e);
                    }
                }
                else
                {
                    // A report without mobile_id__v passes an empty string as the second key.
                    string mobileId = report.Data.ContainsKey("mobile_id__v") ? report.Data["mobile_id__v"] : string.Empty;
                    // Success removes both the stored retry transaction and the error-list entry,
                    // matched by id or mobile id.
                    deleteErrorTransactionAndList(conn, report.Data["id"], mobileId);
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Same flow as saveCallErrors for call objectives, but without the 501V exception. Any
        /// failure is stored under type CallObjective, which getCallObjectiveErrorTransaction reads
        /// back.
        /// </summary>
        public static void saveCallObjectiveSyncErrors(SQLiteConnection conn, List<ObjectSync> objects)
        {
            var cmd = conn.CreateCommand();
            foreach (var objectSync in objects)
            {

                if (!objectSync.Success)
                {
                    cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                    cmd.Bind(":1", objectSync.Data["id"]);
                    cmd.Bind(":2", TransactionType.CallObjective.ToString());
                    cmd.Bind(":3", objectSync.ToBase64String());


                    try
                    {
                        cmd.ExecuteNonQuery();
                        cmd.ClearBinding();
                        Logger.Debug("CommFunc saveObjectSync", "upsert ErrorTransactions_vod ");
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc saveObjectSync", e);
                    }
                }
                else
                {
                    // Success clears any earlier stored failure and error-list entry for this
                    // objective.
                    string mobileId = objectSync.Data.ContainsKey("mobile_id__v") ? objectSync.Data["mobile_id__v"] : string.Empty;
                    deleteErrorTransactionAndList(conn, objectSync.Data["id"], mobileId);
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Stores failed objects under TransactionType ObjectSync, the type that
        /// getObjectSyncErrorTransaction filters on, and removes stored errors for successes.
        /// </summary>
        public static void saveObjectSyncErrors(SQLiteConnection conn, List<ObjectSync> objects)
        {
            var cmd = conn.CreateCommand();
            foreach (var objectSync in objects)
            {

                if (!objectSync.Success)
                {
                    cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                    cmd.Bind(":1", objectSync.Data["id"]);
                    cmd.Bind(":2", TransactionType.ObjectSync.ToString());
                    // The whole ObjectSync is serialized, so a later read returns its Data, errors
                    // and flags as they were at this point.
                    cmd.Bind(":3", objectSync.ToBase64String());


                    try
                    {
                        cmd.ExecuteNonQuery();
                        cmd.ClearBinding();
                        Logger.Debug("CommFunc saveObjectSync", "upsert ErrorTransactions_vod ");
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc saveObjectSync", e);
                    }
                }
                else
                {
                    string mobileId = objectSync.Data.ContainsKey("mobile_id__v") ? objectSync.Data["mobile_id__v"] : string.Empty;
                    deleteErrorTransactionAndList(conn, objectSync.Data["id"], mobileId);
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Failed deletes are stored under type DeleteObject. A successful delete clears any
        /// earlier stored failure and its error-list entry.
        /// </summary>
        public static void saveDeleteSyncErrors(SQLiteConnection conn, List<ObjectSync> objects)
        {
            var cmd = conn.CreateCommand();
            foreach (var objSync in objects)
            {

                if (!objSync.Success)
                {
                    cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                    cmd.Bind(":1", objSync.Data["id"]);
                    cmd.Bind(":2", TransactionType.DeleteObject.ToString());
                    cmd.Bind(":3", objSync.ToBase64String());


                    try
                    {
                        cmd.ExecuteNonQuery();
                        cmd.ClearBinding();
                        Logger.Debug("CommFunc saveDeleteSync", "upsert ErrorTransactions_vod ");
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc saveDeleteSync", e);
                    }
                }
                else
                {
                    string mobileId = objSync.Data.ContainsKey("mobile_id__v") ? objSync.Data["mobile_id__v"] : string.Empty;
                    deleteErrorTransactionAndList(conn, objSync.Data["id"], mobileId);
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Update ids are wrapped values, so the stored key is the id's OriginalValue.
        /// getUpdateErrorTransaction reads these rows back by type UpdateObject.
        /// </summary>
        public static void saveUpdateObjectErrors(SQLiteConnection conn, List<UpdateObject> objects)
        {
            var cmd = conn.CreateCommand();
            foreach (var update in objects)
            {
                // save error transaction into the database
                if (!update.Success)
                {
                        cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                        cmd.Bind(":1", update.Data["id"].OriginalValue);
                        cmd.Bind(":2", TransactionType.UpdateObject.ToString());
                        cmd.Bind(":3", update.ToBase64String());

                        try
                        {
                            cmd.ExecuteNonQuery();
                            Logger.Debug("CommFunc saveUpdateObjectErrors", "upsert ErrorTransactions_vod ");
                            cmd.ClearBinding();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CommFunc saveUpdateObjectErrors", e);
                        }
                }
                else
                {
                    // The mobile id, when present, is also taken from its OriginalValue.
                    string mobileId = update.Data.ContainsKey("mobile_id__v") ? update.Data["mobile_id__v"].OriginalValue : string.Empty;
                    deleteErrorTransactionAndList(conn, update.Data["id"].OriginalValue, mobileId);
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Before a failed object is stored, its status in memory is moved to what it would have
        /// become, so that a retry sends the intended status. Submitted master-detail objects
        /// become submitted__v, or completed__v for content_acknowledgement__v. Orders and child
        /// orders become submitted__v or voided__v.
        /// </summary>
        public static void saveMasterDetailObjectErrors<T>(SQLiteConnection conn, List<T> objects)
        {
            // T is unconstrained, so type tests decide the behaviour for each item at run time.
            // One command serves every stored item.
            var cmd = conn.CreateCommand();
            foreach (var obj in objects)
            {
                // Items that are not MobileTransactions are ignored completely.
                if (obj is MobileTransactions)
                {
                    // if this has been submitted successfully but has an error, we want to change to status to submitted if there is a status available
                    if (obj is MasterDetailObject && (obj as MasterDetailObject).IsSubmit)
                    {
                        // The status is changed only when the parent transaction and its Data
                        // exist.
                        if ((obj as MasterDetailObject).ParentTransaction != null && (obj as MasterDetailObject).ParentTransaction.Data != null)
                        {
                            // GetAssociatedStatusName picks the status field for the object type.
                            // The value written depends only on whether the type is
                            // content_acknowledgement__v.
                            var statusName = SObject.GetAssociatedStatusName((obj as MasterDetailObject).SObjectType, true);
                            if ((obj as MasterDetailObject).SObjectType == "content_acknowledgement__v")
                                (obj as MasterDetailObject).ParentTransaction.Data[statusName] = "completed__v";
                            else
                                (obj as MasterDetailObject).ParentTransaction.Data[statusName] = "submitted__v";
                        }
                    }
                    else if (obj is OrderObject)
                    {
                        var order = obj as OrderObject;
                        const string statusName = "order_status__v";
                        // if there is a status, change this to match the order
                        if (order.IsSubmitted)
                        {
                            // Submitted is checked before voided, so it wins if both flags are
                            // set. An order that is neither keeps its current status.
                            order.ParentTransaction.Data[statusName] = "submitted__v";
                        }
                        else if (order.IsVoided)
                        {
                            order.ParentTransaction.Data[statusName] = "voided__v";
                        }

                            // Child orders are updated after the parent, each by its own submitted
                            // or voided flag, whatever the parent's flags were.
                            foreach (var childOrder in order.ChildOrders)
                            {
                                if (childOrder.IsSubmitted)
                                {
                                    childOrder.ParentTransaction.Data[statusName] = "submitted__v";
                                }
                                else if (childOrder.IsVoided)
                                {
                                    childOrder.ParentTransaction.Data[statusName] = "voided__v";
                                }
                        }
                    }

                    var trans = obj as MobileTransactions;
                    // save error transaction into the database
                    if (!trans.ParentTransaction.Success)
                    {
                        cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                        // The stored key is the parent transaction's id.
                        // getOrderObjectErrorTransaction and getMasterDetailErrorTransaction look
                        // it up by id or mobile id.
                        cmd.Bind(":1", trans.ParentTransaction.Data["id"]);

                        // OrderObject is tested first, so the order type is recorded before the
                        // master-detail test is tried.
                        if (obj is OrderObject)
                            cmd.Bind(":2", TransactionType.OrderObject.ToString());
                        else if (obj is MasterDetailObject)
                            cmd.Bind(":2", TransactionType.MasterDetailObject.ToString());

                        // The object is serialized after the status change above, so the stored
                        // copy carries the changed status.
                        cmd.Bind(":3", obj.ToBase64String());

                        try
                        {
                            cmd.ExecuteNonQuery();
                            cmd.ClearBinding();
                            Logger.Debug("CommFunc saveOrderObjectErrors", "upsert ErrorTransactions_vod ");
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CommFunc saveOrderObjectErrors", e);
                        }
                    }
                    else
                    {
                        // delete the transactions when they are successful, by id or mobile id
                        if (obj is OrderObject)
                        {
                            // Successful orders and master-detail objects are cleared in the same
                            // way; the two branches differ only in their type test.
                            string mobileId = (trans.ParentTransaction.Data.ContainsKey("mobile_id__v")) ? trans.ParentTransaction.Data["mobile_id__v"] : string.Empty;
                            deleteErrorTransactionAndList(conn, trans.ParentTransaction.Data["id"], mobileId);
                        }
                        else if (obj is MasterDetailObject)
                        {
                            string mobileId = (trans.ParentTransaction.Data.ContainsKey("mobile_id__v")) ? trans.ParentTransaction.Data["mobile_id__v"] : string.Empty;
                            deleteErrorTransactionAndList(conn, trans.ParentTransaction.Data["id"], mobileId);
                        }
                    }
                }
            }

            cmd.Dispose();
        }


        #region Expense Logging Methods

        /// <summary>
        /// Logs only the header transaction of each expense. Its child transactions get no SyncLog
        /// rows.
        /// </summary>
        public static void WriteSyncLog(SQLiteConnection conn, List<ExpenseObject> objects)
        {
            var cmd1 = conn.CreateCommand();
            foreach (var expense in objects)
                try
                {
                    // update the az log and sync log screen
                    var header = expense.GetHeader();
                    // An expense without a header is skipped entirely.
                    if (header == null)
                        continue;

                    if (header.Success)
                    {
                        string description;
                        string temp;
                        // The success description falls back to the word Expense, while the error
                        // rows below fall back to an empty string.
                        description = header.Data.TryGetValue("name__v", out temp) ? temp : "Expense";

                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status) values (?,?,?,?)";
                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        cmd1.Bind(header.Data["id"]);
                        cmd1.Bind(header.SObjectType);
                        cmd1.Bind(description);
                        cmd1.Bind("Success");
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }
                        continue;
                    }

                    foreach (var error in header.Errors)
                    {
                        string description;
                        string temp;
                        description = header.Data.TryGetValue("name__v", out temp) ? temp : string.Empty;

                        var sql = "Insert into SyncLog_vod (id, ObjectName, Description, Status, Message) values (?,?,?,?,?)";

                        cmd1.CommandText = sql;
                        cmd1.ClearBinding();
                        // As in the other writers, the id and object name come from the error
                        // entry.
                        cmd1.Bind(error[1]);
                        cmd1.Bind(error[0]);
                        cmd1.Bind(description);
                        cmd1.Bind("Error");
                        cmd1.Bind(error[2]);
                        Logger.Info("SQL", cmd1.CommandText);
                        try
                        {
                            cmd1.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("writeSyncLog", e);
                        }

                        // write to the az log
                        ActivityLog.updateActionLog("Error", "",
                            MessageManager.getMessageCatalogWithDefault(conn, MessageCatalogConstants.MSG_COMMON_ERROR, MessageCatalogConstants.MSG_CAT_COMMON, "Error")
                            + " :" + error[2], MessageManager.getMessageCatalog(conn, MessageCatalogConstants.MSG_TABLET_SYNC, MessageCatalogConstants.MSG_CAT_TABLET), header.Data["id"], "", "", "", ActivityLog.logid.ObjectSyncErrorAZ);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("writeSyncLog", e);
                }
            cmd1.Dispose();
        }

        /// <summary>
        /// Adds one error-list entry per failed expense header, joining its messages with line
        /// breaks.
        /// </summary>
        public static void WriteErrors(SQLiteConnection conn, List<ExpenseObject> objects)
        {
            foreach (var expense in objects)
            {
                var header = expense.GetHeader();
                
                if (header == null)
                    continue;

                // update the error list screen
                if (!header.Success)
                {
                    var sb = new StringBuilder();
                    bool firstTime = true;
                    foreach (var error in header.Errors)
                    {
                        if (firstTime)
                            firstTime = false;
                        else
                            sb.AppendLine();

                        sb.Append(error[2]);
                    }

                    string mode;
                    // TryGetValue avoids a KeyNotFoundException. A header without IsNew_vod is
                    // reported as Update.
                    bool isModeNew = header.Data.TryGetValue("IsNew_vod", out mode) && mode.Equals("true");

                    var action = "Update";
                    if (isModeNew)
                        action = "Create";

                    if (sb.Length == 0)
                        sb.Append(MessageManager.getMessageCatalogWithDefault(conn, "NO_ERROR_MSG", "TABLET",
                                "No response received from server for this object."));
                    // The entry is keyed by the header's own Data id, not HeaderId.
                    DatabaseFunc.addToErrorList(conn, header.Data["id"], header.SObjectType, action, sb.ToString(), "");
                }
            }
        }

        /// <summary>
        /// Stores failed expenses for retry and clears stored errors for successful ones, skipping
        /// expenses that have no header.
        /// </summary>
        public static void SaveExpenseObjectErrors(SQLiteConnection conn, List<ExpenseObject> objects)
        {
            var cmd = conn.CreateCommand();
            foreach (var expense in objects)
            {
                var header = expense.GetHeader();

                if (header == null)
                    continue;

                // HeaderId takes precedence over the header's data id as the key, so the saved
                // error and its removal use the same key.
                var objectId = expense.HeaderId ?? header.Data["id"];

                if (!header.Success)
                {
                    cmd.CommandText = "INSERT OR REPLACE INTO ErrorTransactions_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
                    cmd.Bind(":1", objectId);
                    cmd.Bind(":2", TransactionType.ExpenseObject.ToString());
                    // The whole ExpenseObject is serialized, not just the header, while the key is
                    // the header's id.
                    cmd.Bind(":3", expense.ToBase64String());

                    try
                    {
                        cmd.ExecuteNonQuery();
                        cmd.ClearBinding();
                        Logger.Debug("CommFunc SaveExpenseObjectErrors", "upsert ErrorTransactions_vod");
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc SaveExpenseObjectErrors", e);
                    }
                }
                else
                {
                    string mobileId;
                    // The out variable is reassigned from the conditional, so an absent mobile id
                    // becomes an empty string rather than null.
                    mobileId = header.Data.TryGetValue("mobile_id__v", out mobileId) ? mobileId : string.Empty;
                    deleteErrorTransactionAndList(conn, objectId, mobileId);
                }
            }

            cmd.Dispose();
        }

        /// <summary>
        /// Exceptions from each expense are ignored, so the remaining expenses still clear their
        /// flags.
        /// </summary>
        public static void ClearSubmittedFlags(SQLiteConnection conn, List<ExpenseObject> objects)
        {
            foreach (var expense in objects)
            {
                try
                {
                    expense.ClearSubmittedFlags(conn);
                }
                catch (Exception e)
                {
                }
            }
        }

        #endregion
        // Methods for apply error transactions
        public static void applyCallErrors(SQLiteConnection conn)
        {
            // apply call errors, then remove the successful ones
            var cmd = conn.CreateCommand();
            // Every stored call error is read. The Data column of each row holds Base64 text of a
            // DataContract-serialized CallReport.
            cmd.CommandText = "select id, Data from CallError_vod";
            // Only ids whose report saved successfully are collected, so rows that fail stay for
            // the next attempt.
            var deletes = new List<string>();
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    // GetOrdinal resolves the two column positions once, before the loop.
                    int idIndex = rdr.GetOrdinal("id");
                    int dataIndex = rdr.GetOrdinal("Data");

                    while (rdr.Read())
                    {
                        // A Data value that is not valid Base64 throws outside the inner try,
                        // which stops reading the remaining rows.
                        byte[] data = System.Convert.FromBase64String(rdr.VGetString(dataIndex));
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(data))
                            {
                                ms.Position = 0;
                                // A serializer is built for each row, and it reads exactly the
                                // CallReport contract.
                                DataContractSerializer ser = new DataContractSerializer(typeof(CallReport));
                                CallReport callo = (CallReport)ser.ReadObject(ms);

                                // A null object or a false result from Save leaves the stored row
                                // in place.
                                if (callo != null && callo.Save(conn))
                                    deletes.Add(rdr.VGetString(idIndex));
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CommFunc applyObjectSyncErrors", e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc applyObjectSyncErrors", e);
            }

            // The delete runs after the reader is closed and reuses the same command. The select
            // had no parameters, so the first bound id lines up with the first placeholder.
            if (deletes.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Delete from CallError_vod where id in (");
                bool first = true;

                foreach (string id in deletes)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(",");

                    sb.Append("?");
                    cmd.Bind(id);
                }

                sb.Append(")");
                cmd.CommandText = sb.ToString();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc applyCallErrors", e);
                }
            }

            cmd.Dispose();
        }

        public static void applyObjectSyncErrors(SQLiteConnection conn)
        {
            // apply call errors, then remove the successful ones
            var cmd = conn.CreateCommand();
            // Same flow as applyCallErrors, for ObjectError_vod rows that hold serialized
            // ObjectSync objects.
            cmd.CommandText = "select id, Data from ObjectError_vod";
            var deletes = new List<string>();
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    int idIndex = rdr.GetOrdinal("id");
                    int dataIndex = rdr.GetOrdinal("Data");

                    while (rdr.Read())
                    {
                        byte[] data = Convert.FromBase64String(rdr.VGetString(dataIndex));
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(data))
                            {
                                ms.Position = 0;
                                DataContractSerializer ser = new DataContractSerializer(typeof(ObjectSync));
                                ObjectSync callo = (ObjectSync)ser.ReadObject(ms);

                                // reapply is called with true as its second argument. A true
                                // result marks the row for deletion.
                                if (callo != null && callo.reapply(conn, true))
                                    deletes.Add(rdr.VGetString(idIndex));
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CommFunc applyObjectSyncErrors", e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc applyObjectSyncErrors", e);
            }

            if (deletes.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Delete from ObjectError_vod where id in (");
                bool first = true;

                foreach (string id in deletes)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(",");

                    sb.Append("?");
                    cmd.Bind(id);
                }

                sb.Append(")");
                cmd.CommandText = sb.ToString();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc applyObjectSyncErrors", e);
                }
            }

            cmd.Dispose();
        }

        public static void applyUpdateObjectErrors(SQLiteConnection conn)
        {
            // apply call errors, then remove the successful ones
            var cmd = conn.CreateCommand();
            // Same flow, for UpdateError_vod rows that hold serialized UpdateObject values.
            cmd.CommandText = "select id, Data from UpdateError_vod";
            var deletes = new List<string>();
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    int idIndex = rdr.GetOrdinal("id");
                    int dataIndex = rdr.GetOrdinal("Data");

                    while (rdr.Read())
                    {
                        byte[] data = Convert.FromBase64String(rdr.VGetString(dataIndex));
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(data))
                            {
                                ms.Position = 0;
                                DataContractSerializer ser = new DataContractSerializer(typeof(UpdateObject));
                                UpdateObject callo = (UpdateObject)ser.ReadObject(ms);

                                // A false result from reapply keeps the row for a later pass.
                                if (callo != null && callo.reapply(conn))
                                    deletes.Add(rdr.VGetString(idIndex));
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.WriteException("CommFunc applyUpdateObjectErrors", e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc applyUpdateObjectErrors", e);
            }

            if (deletes.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Delete from UpdateError_vod where id in (");
                bool first = true;

                foreach (string id in deletes)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(",");

                    sb.Append("?");
                    cmd.Bind(id);
                }

                sb.Append(")");
                cmd.CommandText = sb.ToString();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc applyUpdateObjectErrors", e);
                }
            }

            cmd.Dispose();
        }

        public static void applyMobileTransactionErrors(SQLiteConnection conn)
        {
            // apply call errors, then remove the successful ones
            var cmd = conn.CreateCommand();
            // OrderError_vod rows may hold either an order or a master-detail object, serialized
            // under the MobileTransactions contract.
            cmd.CommandText = "select id, Data from OrderError_vod";
            var deletes = new List<string>();
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    int idIndex = rdr.GetOrdinal("id");
                    int dataIndex = rdr.GetOrdinal("Data");

                    while (rdr.Read())
                    {
                        byte[] data = Convert.FromBase64String(rdr.VGetString(dataIndex));
                        // Errors while parsing or reapplying a single row are swallowed without
                        // logging, and that row is kept.
                        try
                        {
                            using (MemoryStream ms = new MemoryStream(data))
                            {
                                ms.Position = 0;
                                // OrderObject and MasterDetailObject must be listed as known
                                // types, because the stored data may hold either subclass of
                                // MobileTransactions.
                                DataContractSerializer ser = new DataContractSerializer(typeof(MobileTransactions), new Type[] { typeof(OrderObject), typeof(MasterDetailObject) });

                                var transaction = ser.ReadObject(ms);

                                // The concrete type decides which reapply runs. An object of
                                // neither type is not reapplied, and its row is kept.
                                if (transaction is OrderObject)
                                {
                                    var order = transaction as OrderObject;
                                    if (order != null && order.reapply(conn))
                                        deletes.Add(rdr.VGetString(idIndex));
                                }
                                else if (transaction is MasterDetailObject)
                                {
                                    var masterDetail = transaction as MasterDetailObject;
                                    if (masterDetail != null && masterDetail.reapply(conn))
                                        deletes.Add(rdr.VGetString(idIndex));
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc applyOrderObjectErrors", e);
            }

            if (deletes.Count > 0)
            {
                StringBuilder sb = new StringBuilder("Delete from OrderError_vod where id in (");
                bool first = true;

                foreach (string id in deletes)
                {
                    if (first)
                        first = false;
                    else
                        sb.Append(",");

                    sb.Append("?");
                    cmd.Bind(id);
                }

                sb.Append(")");
                cmd.CommandText = sb.ToString();
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc applyOrderObjectErrors", e);
                }
            }

            cmd.Dispose();
        }
        
        /// <summary>
        /// The fixed set of event-management objects that may be uploaded in bulk batches.
        /// </summary>
        public static readonly IReadOnlySet<string> BulkUploadableObjects = new HashSet<string>()
        {
            "em_attendee__v",
            "em_event_speaker__v",
            "em_event_budget__v",
            "em_event_session__v",
            "em_event_session_attendee__v",
            "em_event_team_member__v",
            "em_event_material__v",
            "em_expense_estimate__v",
            "em_event_product__v"
        };

        // Methods for data formatting and querying
        static List<String> ObjectToUploadZvodFields = new List<string> { "order__v", "order_line__v", "inventory_monitoring__v", "multichannel_activity_line__v" };

        /// <summary>
        /// A field is valid if metadata defines it, if it is one of the local sync columns, if it
        /// is one of the listed per-object extras, or if it exists as a column in the local table.
        /// </summary>
        public static bool IsFieldValidForSObject(string SobjectName, string fieldName, SQLiteConnection conn)
        {
            // A field that the object's metadata defines is accepted without further checks.
            if (MetadataProvider.GetFieldDefn(SobjectName, fieldName) != null)
                return true;

            // These local bookkeeping columns are valid on every object.
            var staticFields = new List<String> { "UploadTimeStamp", "IsNew_vod", "IsChanged_vod" };
            if (staticFields.Contains(fieldName))
                return true;

            // The per-object extras are territory__v on accounts, Name_vod__c on object types,
            // mobile_id__v and ParentObject on attachments, and mobile_id__v on objects listed in
            // NO_MOBILE_ID_OBJECTS.
            if (SobjectName == "account__v")
            {
                if (fieldName == "territory__v")
                {
                    return true;
                }
            }
            else if (SobjectName == "object_type__v")
            {
                if (fieldName == "Name_vod__c")
                {
                    return true;
                }
            }
            else if (SobjectName == "attachment__sys")
            {
                List<String> attachmentFields = new List<String> { "mobile_id__v", "ParentObject" };

                if (attachmentFields.Contains(fieldName))
                {
                    return true;
                }
            }
            else if (ConstantsAPI.NO_MOBILE_ID_OBJECTS.Contains(SobjectName) && fieldName == "mobile_id__v")
            {
                return true;
            }

            // The table check comes last and does not use conn. A column that exists only in the
            // local table still counts as valid.
            if (DatabaseFunc.IsFieldDefinedInTable(SobjectName, fieldName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends ",field" for every describe field, so the caller's list must already hold at
        /// least one column. Attachments also get Body. The two listed object/field pairs are left
        /// out. Nothing is added when there is no describe.
        /// </summary>
        public static void getFieldsForSync(SQLiteConnection conn, string objectType, ref StringBuilder fieldList)
        {
            // Only the current describe is used, so fields that exist only in a newer describe are
            // not selected.
            var objMeta = MetadataProvider.GetDescribeObjectResult(objectType);

            if (objMeta == null)
                return;

            // add body for attachments
            if (objectType == "attachment__sys")
            {
                // Body comes before the describe fields and is appended without Esc.
                fieldList.Append(",");
                fieldList.Append("Body");
            }

            foreach (var field in objMeta.Fields)
            {
                // These two fields are never added for the named objects, so they are never read
                // through this field list.
                if (field.Name.Equals("lock__v") && objectType.Equals("medical_inquiry__v"))
	                continue; //skip this field
                if (field.Name.Equals("network_create_unverified__v") && objectType.Equals("data_change_request__v"))
                    continue; //skip this field
                fieldList.Append(",");
                // Describe field names go through Esc, while the fixed names at the start of the
                // caller's list are written as they are.
                fieldList.Append(field.Name.Esc());
            }
        }

        /// <summary>
        /// With a newer describe, only fields present in both describes that are creatable in the
        /// newer one are returned. Without it, all creatable current fields are returned. An empty
        /// set is returned when there is no current describe.
        /// </summary>
        public static ISet<string> getNewObjectFieldsForSync(SQLiteConnection conn, string objectType)
        {
            var provider = MetadataProvider;
            ISet<string> fieldSet = new HashSet<string>();
            Metadata.DescribeObjectResult meta = provider.GetDescribeObjectResult(objectType);
            // newMeta may be null, which selects the single-describe branch below.
            Metadata.DescribeObjectResult newMeta = provider.GetDescribeObjectNewResult(objectType);           

            if (meta == null)
                return fieldSet;

            // ONLY sync fields that are in both places, but NOT read only 
            // This logic does NOT do permission checking on field create    
            if (newMeta == null)
            {
                foreach (Metadata.Field fn in meta.Fields)
                {
                    // Only Creatable decides membership here, with no Nillable or Editable test.
                    if(fn.Creatable)
                        fieldSet.Add(fn.Name);

                }
            }
            else
            {
                // Example: a field that is creatable in newMeta and present in meta is added. A
                // field found only in newMeta, or read-only in newMeta, is not.
                foreach (Metadata.Field fn in newMeta.Fields)
                {

                    foreach (Metadata.Field fo in meta.Fields)
                    {
                        if (fn.Name.Equals(fo.Name))
                        {
                            // Creatable is read from the newer describe, not the current one.
                            if (!fn.Creatable) //field is in the metadata but read only, ignore                               
                                break;

                            fieldSet.Add(fn.Name);
                            break;
                        }
                    }
                }
            }

            return fieldSet;       
        }

        /// <summary>
        /// id is always included, even when there is no describe.
        /// </summary>
        public static ISet<string> getFieldsForUpdateObject(SQLiteConnection conn, string objectType)
        {
            // The set starts with id, so an update has its key field even when no describe exists.
            ISet<string> fieldSet = new HashSet<string> { "id" };
            var meta = MetadataProvider.GetDescribeObjectResult(objectType);

            if (meta == null)
                return fieldSet;

            foreach (var field in meta.Fields)
            {
                // Editable, not Creatable, decides membership here, unlike the new-object field
                // sets.
                if(field.Editable)
                    fieldSet.Add(field.Name);
            }

            // documents also get status__v, whatever its Editable flag says.
            if (objectType.Equals("documents"))
            {
                fieldSet.Add("status__v");
            }

            return fieldSet;
        }

        public static ISet<string> getFieldsForNewObject(SQLiteConnection conn, string objectType)
        {
            ISet<string> fieldSet = new HashSet<string>();

            // With no describe the set is returned empty, and none of the object-specific extras
            // below are added.
            var meta = MetadataProvider.GetDescribeObjectResult(objectType);

            if (meta == null)
                return fieldSet;

            // Every describe field is included, with no Creatable or Editable filter.
            foreach (var field in meta.Fields)
                fieldSet.Add(field.Name);

            // name__v is added whenever the object defines it. The set ignores the repeat if the
            // describe already listed it.
            if (MetadataProvider.GetObjectField("name__v", objectType) != null)
                fieldSet.Add("name__v");

            // ispersonaccount__v is always included for accounts.
            if (objectType.Equals("account__v"))
                fieldSet.Add("ispersonaccount__v");

            if (objectType.Equals("attachment__sys"))
            {
                // Attachments also get the parent object, parent id and body field names from
                // ConstantsAPI.
                fieldSet.Add(ConstantsAPI.FLD_ATTACHMENT_PARENT_OBJECT);
                fieldSet.Add(ConstantsAPI.FLD_ATTACHMENT_PARENTID);
                fieldSet.Add(ConstantsAPI.FLD_ATTACHMENT_BODY);
            }

            if (objectType.Equals("documents")) 
            {
                // documents get the extra _composite_upload__x field name.
                fieldSet.Add("_composite_upload__x");
            }

            return fieldSet;
        }

        // lightning version of CallReports..all fields are in the ID and doesn't check isNew or isChanged
        public static List<CallReportInfo> getNewChangedCallReportIds(SQLiteConnection conn, string extraWhere = null)
        {
            // Produces one CallReportInfo per top-level call, new ones first and then changed
            // ones, each filled with its sub-call ids, child ids and Task rows.
            // getNewChangedCallReports then loads the full data from these ids.
            List<CallReportInfo> reportInfoList = new List<CallReportInfo>();

            // verify if we have mobile_id
            bool hasMobileIdField = MetadataProvider.GetObjectField("mobile_id__v", "call2__v") != null;

            // extraWhere is appended verbatim after AND. It must be a complete SQL condition that
            // refers only to call2__v columns.
            var whereClause = string.IsNullOrEmpty(extraWhere) ? "" : " AND " + extraWhere;

            var cmd = conn.CreateCommand();
            // Top-level calls are those whose parent_call__v is an empty string. A NULL parent
            // does not match = '' and is not returned.
            if (hasMobileIdField)
                cmd.CommandText = "Select id, mobile_id__v from call2__v where parent_call__v ='' and IsNew_vod='true'" + whereClause;
            else
                cmd.CommandText = "Select id from call2__v where parent_call__v ='' and IsNew_vod='true'" + whereClause;
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    // The mobile id ordinal stays -1 when the table has no such column, and it is
                    // only read when the column exists.
                    int idIndex = rdr.GetOrdinal("id");
                    int idIndexMob = -1;
                    if (hasMobileIdField)
                        idIndexMob = rdr.GetOrdinal("mobile_id__v");

                    while (rdr.Read())
                    {
                        var reportId = rdr.VGetString(idIndex);

                        // Rows with an empty id are ignored.
                        if (!string.IsNullOrEmpty(reportId))
                        {
                            var reportInfo = new CallReportInfo
                            {
                                Id = reportId,
                                IsNew = true
                            };

                            // MobileId stays unset when the table has no mobile id column.
                            if (hasMobileIdField && idIndexMob >= 0)
                                reportInfo.MobileId = rdr.VGetString(idIndexMob);

                            reportInfoList.Add(reportInfo);
                        }                        
                    }
                }
            }
            catch (Exception e)
            {
                // A failed query goes to the activity log with its stack trace, and the method
                // continues with whatever calls were read.
                ActivityLog.updateActionLog("Sync", "", "Error getting new calls. " + e.Message + "  " + e.StackTrace, ActivityLog.logid.Unknown);
                Logger.WriteException("CommFunc getNewChangedCallReportIds", e);
            }

            // Changed calls are those with IsChanged_vod true and IsNew_vod false. A call that is
            // both new and changed is therefore listed once, as new.
            if (hasMobileIdField)
                cmd.CommandText = "Select id, mobile_id__v from call2__v where parent_call__v='' AND IsChanged_vod='true' AND IsNew_vod='false'" + whereClause;
            else
                cmd.CommandText = "Select id from call2__v where parent_call__v='' AND IsChanged_vod='true' AND IsNew_vod='false'" + whereClause;
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    int idIndex = rdr.GetOrdinal("id");
                    int idIndexMob = -1;
                    if (hasMobileIdField)
                        idIndexMob = rdr.GetOrdinal("mobile_id__v");
                    while (rdr.Read())
                    {
                        // The id is read by position 0, which is id in both forms of the select.
                        var reportId = rdr.VGetString(0);

                        if (!string.IsNullOrEmpty(reportId))
                        {
                            var reportInfo = new CallReportInfo
                            {
                                Id = reportId,
                                IsNew = false
                            };

                            if (hasMobileIdField && idIndexMob >= 0)
                                reportInfo.MobileId = rdr.VGetString(idIndexMob);

                            reportInfoList.Add(reportInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("Sync", "", "Error getting updated calls. " + e.Message + "  " + e.StackTrace, ActivityLog.logid.Unknown);
                Logger.WriteException("CommFunc getNewChangedCallReportIds", e);
            }


            // A sub-call can reference its parent through either the server id or the mobile id,
            // so both are matched when a mobile id is known.
            foreach (var info in reportInfoList)
            {
                // Bindings from the previous call are cleared, because the same command is reused
                // for every call.
                cmd.ClearBinding();
                if (hasMobileIdField && !string.IsNullOrEmpty(info.MobileId))
                {
                    // Both parameters are bound in the order their placeholders appear.
                    cmd.CommandText = "Select id, IsNew_vod, IsChanged_vod, mobile_id__v FROM call2__v WHERE parent_call__v = ? OR parent_call__v = ?";
                    cmd.Bind(info.Id);
                    cmd.Bind(info.MobileId);
                }
                else
                {
                    cmd.CommandText = "Select id, IsNew_vod, IsChanged_vod FROM call2__v WHERE parent_call__v = ?";
                    cmd.Bind(info.Id);
                }
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        int idIndex = rdr.GetOrdinal("id");
                        int isNewIndex = rdr.GetOrdinal("IsNew_vod");
                        int isChangedIndex = rdr.GetOrdinal("IsChanged_vod");
                        int idIndexMob = -1;
                        if (hasMobileIdField)
                            idIndexMob = rdr.GetOrdinal("mobile_id__v");
                        while (rdr.Read())
                        {
                            var callId = rdr.VGetString(idIndex);
                            var isNew = rdr.VGetString(isNewIndex);
                            var isChanged = rdr.VGetString(isChangedIndex);

                            // Rows with an empty IsNew_vod or IsChanged_vod are skipped. Only rows
                            // whose flags are both set count as children to upload. The dictionary
                            // value is true for a new record and false for a changed one.
                            if (!String.IsNullOrEmpty(callId) && !String.IsNullOrEmpty(isNew) && !String.IsNullOrEmpty(isChanged))
                            {
                                // The indexer keeps one entry per sub-call id even if the id
                                // appears in more than one row.
                                info.ChildCalls[callId] = isNew == "true";
                                if (hasMobileIdField)
                                    info.ChildMobileIds.Add(rdr.VGetString(idIndexMob));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ActivityLog.updateActionLog("Sync", "", "Error getting updated calls. " + e.Message + "  " + e.StackTrace, ActivityLog.logid.Unknown);
                    Logger.WriteException("CommFunc getNewChangedCallReportIds", e);
                }

                // idList holds every id the call family may be referenced by: the parent's id, the
                // sub-call ids and, when the table has mobile ids, the matching mobile ids. Child
                // tables are searched against the whole list.
                var idList = new List<string>();
                // Example: a call C with mobile id M and one sub-call S with mobile id SM gives
                // idList C, S, M, SM.
                idList.Add(info.Id);
                idList.AddRange(info.ChildCalls.Select(x=>x.Key));
                if (hasMobileIdField)
                {
                    idList.Add(info.MobileId);
                    idList.AddRange(info.ChildMobileIds);
                }

                // Each lookup fills the matching dictionary on info with child id to isNew,
                // searching the child's lookup column against the whole idList.
                GetCallChildObjectIds(conn, "call2_sample__v", info.SampleIds, idList);
                GetCallChildObjectIds(conn, "call2_expense__v", info.ExpenseIds, idList);
                GetCallChildObjectIds(conn, "expense__v", info.MultiExpenseIds, idList);
                GetCallChildObjectIds(conn, "call2_discussion__v", info.DiscussionIds, idList);
                GetCallChildObjectIds(conn, "call2_key_message__v", info.KeyMesssageIds, idList);
                // Follow-up tasks point to the call through call__v instead of call2__v.
                GetCallChildObjectIds(conn, "call_followup_task__v", info.FollowupTaskIds, idList, "call__v");

                // The clickstream, medical discussion and attachment lookups below run only when
                // their describes exist.
                var metaProvider = MetadataProvider;
                // need to verify these objects exist in our metadata
                if (metaProvider.GetDescribeObjectResult("call_clickstream__v") != null)
                    GetCallChildObjectIds(conn, "call_clickstream__v", info.SurveyIds, idList, "call__v");

                if (metaProvider.GetDescribeObjectResult("medical_discussion__v") != null)
                    GetCallChildObjectIds(conn, "medical_discussion__v", info.MedicalDiscussionIds, idList, "interaction__v");

                // Attachments are found through object_record_id__sys, and only when the
                // attachment describe exists.
                if (metaProvider.GetDescribeObjectResult("attachment__sys") != null)
                    GetCallChildObjectIds(conn, "attachment__sys", info.AttachmentIds, idList, "object_record_id__sys");

                // Task fields are requested once here and reused for both the new and the changed
                // query.
                StringBuilder fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
                // The Task select list is built from the Task describe, in the same way as for any
                // other object.
                getFieldsForSync(conn, "Task", ref fieldList);

                // Task rows are read only if the table exists locally. Otherwise TaskData stays
                // empty.
                if (MetadataDbService.DoesTableExist("Task", conn))
                {
                    cmd.ClearBinding();
                    // After ClearBinding, BindInList binds one parameter per id, so the
                    // placeholders start at the first bound value.
                    cmd.CommandText = "Select " + fieldList.ToString() + " from Task where WhatId IN " + BindInList(cmd, idList) + " and IsNew_vod='true'";
                    try
                    {
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Passing Task or no object name gives the same zvod handling
                                // here, because Task is neither call2__v nor cycle_plan_target__v
                                // nor one of ObjectToUploadZvodFields. Non-null zvod columns are
                                // dropped either way.
                                var taskDict = readData(rdr, true, "Task");
                                // Priority and Status are dropped from every task before upload,
                                // in the same way getCallReport drops them.
                                taskDict.Remove("Priority");
                                taskDict.Remove("Status");
                                // TaskData holds the tasks of the whole call family.
                                // getCallReportRTS later picks those whose WhatId equals each
                                // call's id.
                                info.TaskData.Add(taskDict);
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc getCallReport", e);
                    }

                    cmd.ClearBinding();
                    // The changed query reuses fieldList and the same idList, so new and changed
                    // tasks cover the same family.
                    cmd.CommandText = "Select " + fieldList.ToString() + " from Task where WhatId IN " + BindInList(cmd, idList) + " and IsNew_vod='false' and IsChanged_vod='true'";
                    try
                    {
                        using (SQLiteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var taskDict = readData(rdr, false);
                                taskDict.Remove("Priority");
                                taskDict.Remove("Status");
                                info.TaskData.Add(taskDict);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteException("CommFunc getCallReport", e);
                    }
                }
            }

            // Calls whose queries failed are simply absent. No exception reaches the caller from
            // the top-level reads.
            return reportInfoList;
        }

        /// <summary>
        /// Fills dict with child id → isNew for rows in the table SObject whose lookupField is any
        /// of callIds. Tables missing from the local database are skipped silently. The entry for
        /// an id repeated across rows is overwritten.
        /// </summary>
        private static void GetCallChildObjectIds(SQLiteConnection conn, string SObject, Dictionary<string, bool> dict, List<string> callIds, string lookupField = "call2__v")
        {
            // A table that does not exist locally is skipped, so a missing optional child table is
            // not an error.
            if (!MetadataDbService.DoesTableExist(SObject, conn))
                return;

            // just need the ids
            var cmd = conn.CreateCommand();
            // SObject and lookupField are concatenated into the SQL; only the ids are bound.
            cmd.CommandText = "Select id, IsNew_vod, IsChanged_vod FROM " + SObject + " WHERE " + lookupField + " IN " + BindInList(cmd, callIds);
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    int idIndex = rdr.GetOrdinal("id");
                    int isNewIndex = rdr.GetOrdinal("IsNew_vod");
                    int isChangedIndex = rdr.GetOrdinal("IsChanged_vod");
                    while (rdr.Read())
                    {
                        var id = rdr.VGetString(idIndex);
                        var isNew = rdr.VGetString(isNewIndex);
                        var isChanged = rdr.VGetString(isChangedIndex);

                        // Example: a row with IsNew_vod true and IsChanged_vod false gives
                        // dict[id] = true. A row with either flag NULL or empty is not added.
                        if (!String.IsNullOrEmpty(id) && !String.IsNullOrEmpty(isNew) && !String.IsNullOrEmpty(isChanged))
                            dict[id] = isNew == "true";
                    }
                }
            }
            catch (Exception e)
            {
                ActivityLog.updateActionLog("Sync", "", "Error getting updated calls. " + e.Message + "  " + e.StackTrace, ActivityLog.logid.Unknown);
                Logger.WriteException("CommFunc GetCallChildObjectIds", e);
            }
        }

        /// <summary>
        /// Appends one bound parameter per value to cmd and returns the matching "(?,?,...)" text.
        /// Binding is positional, so callers must bind in the same order the placeholders appear in
        /// the SQL. An empty sequence yields "()".
        /// </summary>
        private static string BindInList(SQLiteCommand cmd, IEnumerable<string> values)
        {
            var placeholders = new StringBuilder("(");
            bool first = true;
            foreach (var value in values)
            {
                if (first)
                    first = false;
                else
                    placeholders.Append(",");

                placeholders.Append("?");
                // Each value is bound as it is enumerated, so a lazy sequence is walked once here
                // and its placeholders and bindings stay in step.
                cmd.Bind(value);
            }
            placeholders.Append(")");
            return placeholders.ToString();
        }

        // lightning version of CallReports..all fields are in the ID and doesn't check isNew or isChanged
        public static List<CallReport> getNewChangedCallReports(SQLiteConnection conn, List<CallReportInfo> reportInfos)
        {
            // Returns the top-level reports, each with its sub-call reports attached as
            // SubHeaderData.
            List<CallReport> reportList = new List<CallReport>();

            try
            {
                foreach (var info in reportInfos)
                {
                    // The same info is passed for the parent and for every sub-call, because info
                    // holds the child ids of the whole family.
                    CallReport report = getCallReportRTS(conn, info.Id, info.IsNew, info);
                    // A parent that cannot be read is dropped together with all its sub-calls.
                    if (report != null)
                    {
                        reportList.Add(report);
                        foreach (var pair in info.ChildCalls)
                        {
                            try
                            {
                                // Each sub-call is loaded with its own new or changed flag from
                                // ChildCalls.
                                CallReport subReport = getCallReportRTS(conn, pair.Key, pair.Value, info);
                                if (subReport != null)
                                    report.SubHeaderData.Add(subReport);
                            }
                            catch (Exception e)
                            {
                                // A failing sub-call is logged and skipped; the parent and the
                                // other sub-calls are kept.
                                Logger.WriteException("CommFunc getCallReport", e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception outside the sub-call try ends the loop, and the reports built so
                // far are returned.
                ActivityLog.updateActionLog("Sync", "", "Error getting new calls. " + e.Message + "  " + e.StackTrace, ActivityLog.logid.Unknown);
                Logger.WriteException("CommFunc getNewChangedCallReports", e);
            }

            return reportList;
        }
        /// <summary>
        /// Builds one CallReport, either the top-level call or a sub-call, from the ids collected
        /// in info. Children are read only for the ids listed in info, not by scanning the tables
        /// again.
        /// </summary>
        public static CallReport getCallReportRTS(SQLiteConnection conn, string id, bool isNew, CallReportInfo info)
        {
            var cmd = conn.CreateCommand();
            // id, IsNew_vod and IsChanged_vod lead the select list, and getFieldsForSync appends
            // each describe field after them.
            var fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            getFieldsForSync(conn, "call2__v", ref fieldList);

            // Ids longer than 20 characters are treated as possible mobile ids. Example: a
            // generated 36-character id matches either column, while a 20-character server id
            // matches id only.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
            {
                // LIMIT 1 keeps a single row even if the id matches one record's id and another
                // record's mobile id.
                cmd.CommandText = "Select " + fieldList.ToString() + " from call2__v where id = ? or mobile_id__v = ? LIMIT 1";
                cmd.Bind(id);
                cmd.Bind(id);
            }
            else
            {
                cmd.CommandText = "Select " + fieldList.ToString() + " from call2__v where id = ? LIMIT 1";
                cmd.Bind(id);
            }
            
            CallReport result = null;
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        result = new CallReport();
                        // TransactionId is the id as passed in, which may be a mobile id rather
                        // than the stored id.
                        result.TransactionId = id;
                        // turn recordset into a dictionary object
                        result.Data = readData(rdr, isNew, "call2__v");

                        // Required defaults are filled only for changed records. New records are
                        // sent as read.
                        if (!isNew)
                        {
                            // if this is an update and required fields are missing, set the missing fields to their defaults
                            var required = getRequiredFieldDefaults(conn, "call2__v", id);

                            // check for conflicts here
                            foreach (var item in required)
                            {
                                // The defaults replace the values read from the row.
                                // getRequiredFieldDefaults only returns fields that are blank in
                                // the row or have no local column.
                                if (result.Data.ContainsKey(item.Key))
                                    result.Data[item.Key] = item.Value;
                                else
                                    result.Data.Add(item.Key, item.Value);
                            }
                        }

                        // dictScope refers to the same dictionary as result.Data, so the changes
                        // made by setEntityReference are already visible there.
                        var dictScope = result.Data;
                        setEntityReference(conn, ref dictScope, "call2__v");

                        // correctly set new/changed
                        if (result.Data.ContainsKey("IsNew_vod"))
                            result.Data["IsNew_vod"] = isNew ? "true" : "false";

                        // IsNew_vod is forced to match the caller's flag and IsChanged_vod is
                        // forced to true, whatever values were stored.
                        if (result.Data.ContainsKey("IsChanged_vod"))
                            result.Data["IsChanged_vod"] = "true";

                        result.Data = dictScope;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // When no row was found or the read failed, null is returned before any child is
            // loaded.
            if (result == null)
                return result;

            // Children may reference the call through its id or its mobile id, so both are passed
            // to each child query.
            var mobileIdForChildren = result.Data.ContainsKey("mobile_id__v") ? result.Data["mobile_id__v"] : string.Empty;

            // Each call reads only the children listed in info, filtered again to rows whose
            // lookup column points at this call.
            PopulateCallSubObjectRTS(conn, result.SampleData, info.SampleIds, id, mobileIdForChildren, "call2_sample__v", "call2__v");
            PopulateCallSubObjectRTS(conn, result.ExpenseData, info.ExpenseIds, id, mobileIdForChildren, "call2_expense__v", "call2__v");
            PopulateCallSubObjectRTS(conn, result.MultiExpenseData, info.MultiExpenseIds, id, mobileIdForChildren, "expense__v", "call2__v");
            PopulateCallSubObjectRTS(conn, result.DiscussionData, info.DiscussionIds, id, mobileIdForChildren, "call2_discussion__v", "call2__v");
            // Follow-up tasks use call__v as their lookup column.
            PopulateCallSubObjectRTS(conn, result.FollowupTaskData, info.FollowupTaskIds, id, mobileIdForChildren, "call_followup_task__v", "call__v");

            // Tasks gathered for the whole family are assigned to the call whose id matches WhatId
            // exactly.
            var ids = info.TaskData.Where(x => x.ContainsKey("WhatId") && x["WhatId"] == id);
            result.TaskData.AddRange(ids);
            PopulateCallSubObjectRTS(conn, result.KeyMessageData, info.KeyMesssageIds, id, mobileIdForChildren, "call2_key_message__v", "call2__v");

            // need to verify these objects exist in our metadata
            var metaProvider = MetadataProvider;
            // Attachments are filtered through object_record_id__sys, and only when the attachment
            // describe exists. Surveys and medical discussions below likewise depend on their
            // describes.
            if (metaProvider.GetDescribeObjectResult("attachment__sys") != null)
                PopulateCallSubObjectRTS(conn, result.AttachmentData, info.AttachmentIds, id, mobileIdForChildren, "attachment__sys", "object_record_id__sys");

            if (metaProvider.GetDescribeObjectResult("call_clickstream__v") != null)
                PopulateCallSubObjectRTS(conn, result.SurveyData, info.SurveyIds, id, mobileIdForChildren, "call_clickstream__v", "call__v");

            if (metaProvider.GetDescribeObjectResult("medical_discussion__v") != null)
                PopulateCallSubObjectRTS(conn, result.MedicalDiscussions, info.MedicalDiscussionIds, id, mobileIdForChildren, "medical_discussion__v", "interaction__v");

            // Child failures inside PopulateCallSubObjectRTS are logged there, so a report may
            // come back with some child lists empty.
            return result;
        }
        /// <summary>
        /// Reads the new children (idDict value true) and then the changed ones (false) for one
        /// call. Each query is limited to rows whose lookup field equals the call's id or mobile
        /// id.
        /// </summary>
        private static void PopulateCallSubObjectRTS(SQLiteConnection conn, List<Dictionary<string, string>> dataDictList, Dictionary<string, bool> idDict, string id, string mobileId, string TableName, string fieldName = "call2__v")
        {
            // The select list is id, IsNew_vod and IsChanged_vod, followed by every describe field
            // of the table.
            var fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            getFieldsForSync(conn, TableName, ref fieldList);

            // need to verify these objects exist in our metadata
            bool isMObileIdSupported = MetadataProvider.GetFieldDefn(TableName, "mobile_id__v") != null;
            // One command serves both queries. The changed query clears the new query's bindings
            // first.
            var cmd1 = conn.CreateCommand();
            // newData is a lazy query over idDict and is evaluated again on each enumeration.
            // idDict is not modified in this method, so every enumeration yields the same keys in
            // the same order.
            var newData = idDict.Where(x => x.Value == true).Select(x => x.Key);
            // No query runs for new rows when no child in idDict is new.
            if (newData.Any())
            {
                if (!string.IsNullOrEmpty(mobileId))
                {
                    // The call's id and mobile id are bound before the IN lists because they
                    // appear first in the WHERE text. Binding order must follow placeholder order.
                    cmd1.Bind(id);
                    cmd1.Bind(mobileId);
                    // Example: call id C, mobile id M and new keys A and B give bindings C, M, A,
                    // B and the text (lookup = ? OR lookup = ?) AND id IN (?,?).
                    var newDataConditional = BindInList(cmd1, newData);
                    // Child keys longer than 20 characters are treated as possible mobile ids and
                    // are matched against mobile_id__v as well as id.
                    if (isMObileIdSupported && newData.Any(x => x != null && x.Length > 20))
                    {
                        // Example: new keys A and a 25-character key L give bindings C, M, A, L,
                        // L. L is bound a second time for the mobile_id__v list.
                        var newDataMobileIdConditional = BindInList(cmd1, newData.Where(x => x != null && x.Length > 20));
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where (" + fieldName + " = ? OR " + fieldName + " = ?) AND (id IN " + newDataConditional + " OR mobile_id__v IN " + newDataMobileIdConditional + ")";
                    }
                    else
                    {
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where (" + fieldName + " = ? OR " + fieldName + " = ?) AND id IN " + newDataConditional;
                    }
                }
                else
                {
                    // Without a call mobile id, only the call id is bound, and it is matched
                    // against a single lookup placeholder.
                    cmd1.Bind(id);
                    if (isMObileIdSupported && newData.Any(x => x != null && x.Length > 20))
                    {
                        // The full key list comes first and the long-key list second, matching
                        // their order in the WHERE text.
                        var allNewDataConditonal = BindInList(cmd1, newData);
                        var newDataMobileIdConditional = BindInList(cmd1, newData.Where(x => x != null && x.Length > 20));
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where " + fieldName + " = ? AND (id IN " + allNewDataConditonal + " OR mobile_id__v IN " + newDataMobileIdConditional + ")";
                    }
                    else
                    {
                        // BindInList runs while the text is built, after the call id was bound, so
                        // the call id stays the first parameter.
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where " + fieldName + " = ? AND id IN " + BindInList(cmd1, newData);
                    }
                }

                try
                {
                    using (SQLiteDataReader rdr1 = cmd1.ExecuteReader())
                    {
                        while (rdr1.Read())
                        {
                            // New rows are read with the table name, so readData can apply that
                            // object's zvod rules.
                            var dataDict = readData(rdr1, true, TableName);

                            var dictScope = dataDict;
                            // dictScope is the same dictionary as dataDict, and setEntityReference
                            // fills attendee_type__v in place.
                            setEntityReference(conn, ref dictScope, TableName);

                            // Both flags are forced to true for new rows, whatever values were
                            // stored.
                            if (dictScope.ContainsKey("IsNew_vod"))
                                dictScope["IsNew_vod"] = "true";

                            if (dictScope.ContainsKey("IsChanged_vod"))
                                dictScope["IsChanged_vod"] = "true";

                            dataDictList.Add(dictScope);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc getCallReport", e);
                }
            }

            // Changed children are those whose idDict value is false.
            var changedData = idDict.Where(x => x.Value == false).Select(x => x.Key);
            if (changedData.Any())
            {
                // The new-record query left its parameters bound on cmd1, so they are cleared
                // before the changed query binds its own.
                cmd1.ClearBinding();
                if (!string.IsNullOrEmpty(mobileId))
                {
                    // The binding order follows the same rule as the new-row query: call id,
                    // mobile id, then the lists.
                    cmd1.Bind(id);
                    cmd1.Bind(mobileId);
                    var allChangedDataConditional = BindInList(cmd1, changedData);
                    if (isMObileIdSupported && changedData.Any(x => x != null && x.Length > 20))
                    {
                        var changedDataMobileIdConditional = BindInList(cmd1, changedData.Where(x => x != null && x.Length > 20));
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where (" + fieldName + " = ? OR " + fieldName + " = ?) AND (id IN " + allChangedDataConditional + " OR mobile_id__v IN " + changedDataMobileIdConditional + ")";
                    }
                    else
                    {
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where (" + fieldName + " = ? OR " + fieldName + " = ?) AND id IN " + allChangedDataConditional;
                    }
                }
                else
                {
                    cmd1.Bind(id);
                    if (isMObileIdSupported && changedData.Any(x => x != null && x.Length > 20))
                    {
                        var changedDataConditional = BindInList(cmd1, changedData);
                        var changedDataMobileIdConditional = BindInList(cmd1, changedData.Where(x => x != null && x.Length > 20));
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where " + fieldName + " = ? AND (id IN " + changedDataConditional + " OR mobile_id__v IN " + changedDataMobileIdConditional + ")";
                    }
                    else
                    {
                        cmd1.CommandText = "Select " + fieldList.ToString() + " from " + TableName + " where " + fieldName + " = ? AND id IN " + BindInList(cmd1, changedData);
                    }
                }

                try
                {
                    using (SQLiteDataReader rdr1 = cmd1.ExecuteReader())
                    {
                        while (rdr1.Read())
                        {
                            // Changed rows are read without a table name, so readData applies its
                            // default zvod rule.
                            var equipData = readData(rdr1, false);

                            // ensure we have all required fields
                            var required = getRequiredFieldDefaults(conn, TableName, rdr1.VGetString(0));

                            // Required defaults are fetched for each changed row by the id in
                            // column 0, which is id because the select list starts with it.
                            foreach (var item in required)
                            {
                                if (equipData.ContainsKey(item.Key))
                                    equipData[item.Key] = item.Value;
                                else
                                    equipData.Add(item.Key, item.Value);
                            }

                            var dictScope = equipData;
                            setEntityReference(conn, ref dictScope, TableName);

                            // IsNew_vod is left as stored for changed rows; only IsChanged_vod is
                            // forced to true.
                            if (dictScope.ContainsKey("IsChanged_vod"))
                                dictScope["IsChanged_vod"] = "true";

                            dataDictList.Add(dictScope);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc getCallReport", e);
                }
            }
        }

        /// <summary>
        /// Older loader that scans each child table for rows of this call flagged new or changed,
        /// then recurses for sub-calls through parent_call__v. Only the call's own id is matched,
        /// not its mobile id.
        /// </summary>
        public static CallReport getCallReport(SQLiteConnection conn, string id, bool isNew)
        {
            // Every query here filters on the call's id alone and on the stored IsNew_vod and
            // IsChanged_vod flags.
            var cmd = conn.CreateCommand();
            var fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            getFieldsForSync(conn, "call2__v", ref fieldList);

            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
            {
                cmd.CommandText = "Select " + fieldList.ToString() + " from call2__v where id = ? or mobile_id__v = ? LIMIT 1";
                cmd.Bind(id);
                cmd.Bind(id);
            }
            else
            {
                cmd.CommandText = "Select " + fieldList.ToString() + " from call2__v where id = ? LIMIT 1";
                cmd.Bind(id);
            }

            CallReport result = null;
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        result = new CallReport();
                        // TransactionId keeps the id as passed, which may be a mobile id.
                        result.TransactionId = id;
                        // turn recordset into a dictionary object
                        result.Data = readData(rdr, isNew, "call2__v");

                        // As in the RTS loader, required defaults are filled only for a changed
                        // call.
                        if (!isNew)
                        {
                            // if this is an update and required fields are missing, set the missing fields to their defaults
                            var required = getRequiredFieldDefaults(conn, "call2__v", id);

                            // check for conflicts here
                            foreach (var item in required)
                            {
                                if (result.Data.ContainsKey(item.Key))
                                    result.Data[item.Key] = item.Value;
                                else
                                    result.Data.Add(item.Key, item.Value);
                            }
                        }

                        var dictScope = result.Data;
                        setEntityReference(conn, ref dictScope, "call2__v");
                        // The assignment stores the same dictionary that setEntityReference
                        // changed in place.
                        result.Data = dictScope;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // Children are read only for a call that was found.
            if (result == null)
                return result;

            // get samples (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // fieldList is rebuilt for each child table and shared by that table's new and changed
            // queries.
            getFieldsForSync(conn, "call2_sample__v", ref fieldList);
            // The same command object is reused for every child query. Each query clears its
            // bindings first so that earlier parameters do not shift the placeholders.
            cmd.ClearBinding();
            // The call id is the single bound parameter for each child query.
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_sample__v where call2__v = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // New children are read as they are stored. Only changed children get
                        // required-field defaults below.
                        var sampleDict = readData(rdr, true, "call2_sample__v");

                        var dictScope = sampleDict;
                        setEntityReference(conn, ref dictScope, "call2_sample__v");
                        result.SampleData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get samples (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            // Changed means IsNew_vod false and IsChanged_vod true, so no record appears in both
            // lists.
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_sample__v where call2__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var sampleDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "call2_sample__v", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (sampleDict.ContainsKey(item.Key))
                                sampleDict[item.Key] = item.Value;
                            else
                                sampleDict.Add(item.Key, item.Value);
                        }

                        var dictScope = sampleDict;
                        setEntityReference(conn, ref dictScope, "call2_sample__v");
                        result.SampleData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get attachments (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // The attachment select list comes from the attachment describe and includes Body
            // first.
            getFieldsForSync(conn, "attachment__sys", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            // Attachments are found through attachment_id__sys here, while the RTS path uses
            // object_record_id__sys.
            cmd.CommandText = "Select " + fieldList + " from attachment__sys where attachment_id__sys = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var summaryDict = readData(rdr, true, "attachment__sys");
                        // Attachment rows are added without setEntityReference, unlike samples and
                        // expenses.
                        result.AttachmentData.Add(summaryDict);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get attachments (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList + " from attachment__sys where attachment_id__sys = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var summaryDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "attachment__sys", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (summaryDict.ContainsKey(item.Key))
                                summaryDict[item.Key] = item.Value;
                            else
                                summaryDict.Add(item.Key, item.Value);
                        }

                        // Changed attachments get required defaults but no entity reference
                        // handling.
                        result.AttachmentData.Add(summaryDict);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get equipment purchased (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // call2_expense__v rows go into ExpenseData, while expense__v rows below go into
            // MultiExpenseData.
            getFieldsForSync(conn, "call2_expense__v", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_expense__v where call2__v = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var equipDict = readData(rdr, true, "call2_expense__v");

                        var dictScope = equipDict;
                        setEntityReference(conn, ref dictScope, "call2_expense__v");
                        result.ExpenseData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get equipment purchased (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_expense__v where call2__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var equipDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "call2_expense__v", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (equipDict.ContainsKey(item.Key))
                                equipDict[item.Key] = item.Value;
                            else
                                equipDict.Add(item.Key, item.Value);
                        }

                        var dictScope = equipDict;
                        setEntityReference(conn, ref dictScope, "call2_expense__v");
                        result.ExpenseData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get expenses (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            getFieldsForSync(conn, "expense__v", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from expense__v where call2__v = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var equipDict = readData(rdr, true, "expense__v");

                        var dictScope = equipDict;
                        setEntityReference(conn, ref dictScope, "expense__v");
                        result.MultiExpenseData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get expenses (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from expense__v where call2__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var equipDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "expense__v", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (equipDict.ContainsKey(item.Key))
                                equipDict[item.Key] = item.Value;
                            else
                                equipDict.Add(item.Key, item.Value);
                        }

                        var dictScope = equipDict;
                        setEntityReference(conn, ref dictScope, "expense__v");
                        result.MultiExpenseData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get followup tasks (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            getFieldsForSync(conn, "call_followup_task__v", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            // Follow-up tasks reference the call through call__v.
            cmd.CommandText = "Select " + fieldList.ToString() + " from call_followup_task__v where call__v = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var taskDict = readData(rdr, true, "call_followup_task__v");

                        var dictScope = taskDict;
                        setEntityReference(conn, ref dictScope, "call_followup_task__v");

                        result.FollowupTaskData.Add(dictScope);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get followup tasks (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call_followup_task__v where call__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var taskDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "call_followup_task__v", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (taskDict.ContainsKey(item.Key))
                                taskDict[item.Key] = item.Value;
                            else
                                taskDict.Add(item.Key, item.Value);
                        }

                        var dictScope = taskDict;
                        setEntityReference(conn, ref dictScope, "call_followup_task__v");
                        result.FollowupTaskData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get discussions (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // Discussions follow the same new-then-changed pattern, each with setEntityReference.
            getFieldsForSync(conn, "call2_discussion__v", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_discussion__v where call2__v = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var discDict = readData(rdr, true, "call2_discussion__v");

                        var dictScope = discDict;
                        setEntityReference(conn, ref dictScope, "call2_discussion__v");
                        result.DiscussionData.Add(dictScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get discussions (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_discussion__v where call2__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var discDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "call2_discussion__v", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (discDict.ContainsKey(item.Key))
                                discDict[item.Key] = item.Value;
                            else
                                discDict.Add(item.Key, item.Value);
                        }

                        var discScope = discDict;
                        setEntityReference(conn, ref discScope, "call2_discussion__v");
                        result.DiscussionData.Add(discScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get tasks (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // Task rows reference the call through WhatId.
            getFieldsForSync(conn, "Task", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from Task where WhatId = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var taskDict = readData(rdr, true, "Task");
                        // Priority and Status are removed from every task read here, new or
                        // changed.
                        taskDict.Remove("Priority");
                        taskDict.Remove("Status");
                        result.TaskData.Add(taskDict);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get tasks (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from Task where WhatId = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var taskDict = readData(rdr, false);
                        taskDict.Remove("Priority");
                        taskDict.Remove("Status");
                        result.TaskData.Add(taskDict);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // get key messages (new)
            fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
            // Key messages use the same pattern as discussions.
            getFieldsForSync(conn, "call2_key_message__v", ref fieldList);
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_key_message__v where call2__v = ? and IsNew_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var kmDict = readData(rdr, true, "call2_key_message__v");

                        var kmScope = kmDict;
                        setEntityReference(conn, ref kmScope, "call2_key_message__v");
                        result.KeyMessageData.Add(kmScope);
                    }
                }
            }
            catch (Exception e)
            {
                // Key message failures log only the exception message, not the full exception.
                Logger.Error("CommFunc getCallReport", e.Message);
            }

            // get key messages (changed)
            cmd.ClearBinding();
            cmd.Bind(id);
            cmd.CommandText = "Select " + fieldList.ToString() + " from call2_key_message__v where call2__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var kmDict = readData(rdr, false);

                        // ensure we have all required fields
                        var required = getRequiredFieldDefaults(conn, "call2_key_message__v", rdr.VGetString(0));

                        foreach (var item in required)
                        {
                            if (kmDict.ContainsKey(item.Key))
                                kmDict[item.Key] = item.Value;
                            else
                                kmDict.Add(item.Key, item.Value);
                        }
                        var kmScope = kmDict;
                        setEntityReference(conn, ref kmScope, "call2_key_message__v");
                        result.KeyMessageData.Add(kmScope);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("CommFunc getCallReport", e.Message);
            }

            // need to verify these objects exist in our metadata
            if (MetadataProvider.GetDescribeObjectResult("call_clickstream__v") != null)
            {
                // get surveys (new)
                fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
                // Survey rows come from call_clickstream__v, which is read only when its describe
                // exists, and they are added without setEntityReference.
                getFieldsForSync(conn, "call_clickstream__v", ref fieldList);
                cmd.ClearBinding();
                cmd.Bind(id);
                cmd.CommandText = "Select " + fieldList.ToString() + " from call_clickstream__v where call__v = ? and IsNew_vod='true'";
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var summaryDict = readData(rdr, true, "call_clickstream__v");
                            result.SurveyData.Add(summaryDict);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("CommFunc getCallReport", e.Message);
                }

                // get surveys (changed)
                cmd.ClearBinding();
                cmd.Bind(id);
                cmd.CommandText = "Select " + fieldList.ToString() + " from call_clickstream__v where call__v = ? and IsNew_vod='false' and IsChanged_vod='true'";
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var summaryDict = readData(rdr, false);

                            // ensure we have all required fields
                            var required = getRequiredFieldDefaults(conn, "call_clickstream__v", rdr.VGetString(0));

                            foreach (var item in required)
                            {
                                if (summaryDict.ContainsKey(item.Key))
                                    summaryDict[item.Key] = item.Value;
                                else
                                    summaryDict.Add(item.Key, item.Value);
                            }

                            result.SurveyData.Add(summaryDict);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("CommFunc getCallReport", e.Message);
                }
            }

            // get additional interaction discussion data
            addCallChildren(conn, result, "medical_discussion__v", "interaction__v", id);

            // get sub calls
            cmd.ClearBinding();
            // Sub-calls are found by parent_call__v equal to this id with no flag filter, so every
            // sub-call is loaded.
            cmd.Bind(id);
            cmd.CommandText = "Select id, IsNew_vod from call2__v where parent_call__v = ?";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    int idIndex = rdr.GetOrdinal("id");
                    int newIndex = rdr.GetOrdinal("IsNew_vod");
                    while (rdr.Read())
                    {
                        var reportId = rdr.VGetString(idIndex);
                        // Each sub-call is loaded with its own new/changed state, so a changed
                        // parent can carry new sub-calls.
                        var subIsNew = rdr.VGetStringAsBool(newIndex);
                        // Each sub-call is loaded by a recursive call, which also reads that
                        // sub-call's own children and sub-calls.
                        var subReport = getCallReport(conn, reportId, subIsNew);
                        // A sub-call that cannot be read is skipped.
                        if (subReport != null)
                            result.SubHeaderData.Add(subReport);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReport", e);
            }

            // Child queries that failed leave their lists partly or wholly empty; the report is
            // still returned.
            return result;
        }

        /// <summary>
        /// Submitted top-level calls only, new ones first and then changed ones. A report is left
        /// out if referencesNewObject is true.
        /// </summary>
        public static List<CallReport> getNewChangedSubmittedCallReports(SQLiteConnection conn)
        {
            List<CallReport> reportList = new List<CallReport>();

            var cmd = conn.CreateCommand();
            // The status column name is fixed and concatenated into both queries.
            string status = "call2_status__v";

            // Only rows whose status equals Submitted_vod exactly are selected.
            cmd.CommandText = "Select id from call2__v where parent_call__v='' and IsNew_vod='true' and " + status + "='Submitted_vod'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Each report is loaded through getCallReport, so its children and
                        // sub-calls come with it.
                        CallReport report = getCallReport(conn, rdr.VGetString(0), true);
                        // referencesNewObject is evaluated on the loaded report, and a true result
                        // leaves the report out of the list.
                        if (report != null && !report.referencesNewObject())
                            reportList.Add(report);
                    }

                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getNewChangedSubmittedCallReports", e);
            }

            // now do changed
            cmd.CommandText = "Select id from call2__v where parent_call__v='' AND IsChanged_vod='true' AND IsNew_vod='false' AND " + status + "='Submitted_vod'";
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Changed calls use the same filter and exclusion, and are loaded with
                        // isNew false so their required defaults are filled.
                        CallReport report = getCallReport(conn, rdr.VGetString(0), false);
                        if (report != null && !report.referencesNewObject())
                            reportList.Add(report);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getNewChangedSubmittedCallReports", e);
            }

            return reportList;
        }

        public static Dictionary<string, string> readData(SQLiteDataReader Rdr, bool isNew)
        {
            // Passing null as the object name makes readData drop every non-null zvod column. A
            // null name is not in ObjectToUploadZvodFields and matches neither special case.
            return readData(Rdr, isNew, null);
        }
        /// <summary>
        /// Turns the current row into a column → text map. A NULL becomes null, except
        /// entity_reference_id__v and attendee_type__v, which become "" so that setEntityReference
        /// can tell they are present but empty. Only the first occurrence of a duplicate column
        /// name is kept.
        /// </summary>
        public static Dictionary<string, string> readData(SQLiteDataReader Rdr, bool isNew, string sobject)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Columns are walked in select order, bounded by NumColumns.
            for (int i = 0; i < Rdr.NumColumns; i++)
            {
                if (Rdr.IsDBNull(i))
                {
                    // Only these two column names get an empty string for NULL. Every other NULL
                    // column maps to null, zvod columns included, because the NULL test comes
                    // before the zvod filter.
                    if (Rdr.GetName(i).Equals("entity_reference_id__v") || Rdr.GetName(i).Equals("attendee_type__v"))
                        dict.Add(Rdr.GetName(i), "");
                    else
                        dict.Add(Rdr.GetName(i), null);
                }
                else
                {
                    // zvod fields are skipped unless the object uploads them
                    if (Rdr.GetName(i).StartsWith("zvod") && !ObjectToUploadZvodFields.Contains(sobject))
                    {
                        // For cycle_plan_target__v, only zvod columns with the prefixes
                        // zvod_account_, zvod_address_ or zvod_tsf_ are kept, compared in lower
                        // case. Example: zvod_Account_name is kept and zvod_other is dropped.
                        if (!string.IsNullOrEmpty(sobject) && "cycle_plan_target__v".Equals(sobject))
                        {
                            var lowerName = Rdr.GetName(i).ToLower();
                            if (!lowerName.StartsWith("zvod_account_") && !lowerName.StartsWith("zvod_address_") && !lowerName.StartsWith("zvod_tsf_"))
                                continue;
                        }
                        else if (!"call2__v".Equals(sobject) || (!Rdr.GetName(i).Equals("zvod_unique_group_activities__v") && !MCall.IsCallPullInFields(Rdr.GetName(i))))
                            continue;
                    }

                    var val = Rdr.Val(i);
                    // The value is stored as text from ValString, whatever its column type.
                    var data = Rdr.ValString(i);

                    // A later column whose name was already seen is ignored, so the first
                    // occurrence wins.
                    if (!dict.ContainsKey(Rdr.GetName(i)))
                        dict.Add(Rdr.GetName(i), data);
                }
            }
            return dict;
        }

        // Methods for duplicating call
        public static string duplicateCall(SQLiteConnection conn, CallReport report, string callId, string parentCallId)
        {
            // duplicate the call report
            string newCallId = System.Guid.NewGuid().ToString().Replace('-', '#');
            // dict holds the source call row as column to text. It then gets the new identity and
            // links before it is inserted.
            var dict = new Dictionary<string, string>();
            var cmd = conn.CreateCommand();

            // Ids longer than 20 characters may be mobile ids of records pushed before they were
            // saved, so mobile_id__v is matched as well. The same rule appears in IsPersonAccount,
            // getRequiredFieldDefaults and getCallReport.
            if (!string.IsNullOrEmpty(callId) && callId.Length > 20 && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
            {
                // Select * copies every column, including the local bookkeeping columns.
                cmd.CommandText = "Select * from call2__v where id = ? or mobile_id__v = ?";
                cmd.Bind(callId);
                cmd.Bind(callId);
            }
            else
            {
                cmd.CommandText = "Select * from call2__v where id = ?";
                cmd.Bind(callId);
            }

            // Stays empty when the source has no mobile id, which makes the child copies match on
            // the call id alone.
            var originalMobileId = string.Empty;
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        // NULL columns are left out of dict, so the insert omits them and the new
                        // row gets the column's default, or NULL when none is declared.
                        for (int i = 0; i < rdr.NumColumns; i++)
                        {
                            if (!rdr.IsDBNull(i))
                            {
                                var val = rdr.VGetString(i, string.Empty);
                                dict.Add(rdr.GetName(i), val);
                            }
                        }

                        // The original mobile id is kept before id and mobile_id__v are
                        // overwritten. Children may point at the parent through either value, and
                        // duplicateCallChildren matches both.
                        if (dict.ContainsKey("mobile_id__v"))
                            originalMobileId = dict["mobile_id__v"];

                        // The new id is a GUID with each hyphen replaced by #, 36 characters long,
                        // so later lookups by it also try mobile_id__v.
                        dict["id"] = newCallId;                 
                        // When the table has a mobile id column, it gets the same value as id.
                        if (dict.ContainsKey("mobile_id__v"))
                            dict["mobile_id__v"] = newCallId;
                        // The copy is marked new so that it is picked up as a create.
                        dict["IsNew_vod"] = "true";

                        // need to set entity_reference_id
                        if (dict.ContainsKey("entity_reference_id__v") && string.IsNullOrEmpty(dict["entity_reference_id__v"]))
                        {
                            // The precedence is account, person, user, then medical event.
                            // Example: an empty account__v with person__v set gives the person id.
                            if (dict.ContainsKey("account__v") && !string.IsNullOrEmpty(dict["account__v"]))
                                dict["entity_reference_id__v"] = dict["account__v"];
                            else if (dict.ContainsKey("person__v") && !string.IsNullOrEmpty(dict["person__v"]))
                                dict["entity_reference_id__v"] = dict["person__v"];
                            else if (dict.ContainsKey("user__v") && !string.IsNullOrEmpty(dict["user__v"]))
                                dict["entity_reference_id__v"] = dict["user__v"];
                            else if (dict.ContainsKey("medical_event__v") && !string.IsNullOrEmpty(dict["medical_event__v"]))
                                dict["entity_reference_id__v"] = dict["medical_event__v"];
                        }

                        // set the parent call if needed, otherwise specify the error call reference if the field exists
                        if (!string.IsNullOrEmpty(parentCallId))
                            dict["parent_call__v"] = parentCallId;
                        else if (MetadataProvider.DoesFieldExist("call2__v", "error_reference_call__v"))
                            dict["error_reference_call__v"] = callId;

                        // setEntityReference gets the shared connection from IDbConnectionProvider
                        // rather than conn.
                        var connProvider = ServiceLocator.Current.GetInstance<IDbConnectionProvider>();
                        // When a reference was filled above, setEntityReference returns at once
                        // and attendee_type__v keeps its copied value.
                        setEntityReference(connProvider.SqliteConn, ref dict, "call2__v");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("duplicateCall", e);
            }

            // dict is empty when the source row was not found or the read failed. In that case
            // nothing is inserted and no children are copied, but the freshly generated id is
            // still returned.
            if (dict.Count > 0)
            {
                // The column list and the value list are built side by side, in the dictionary's
                // enumeration order, so each value lines up with its column.
                StringBuilder sb = new StringBuilder("Insert into ");
                StringBuilder sb2 = new StringBuilder(" values (");

                sb.Append("call2__v").Append(" (");

                bool isFirst = true;
                foreach (KeyValuePair<string, string> item in dict)
                {
                    if (isFirst)
                        isFirst = false;
                    else
                    {
                        sb.Append(",");
                        sb2.Append(",");
                    }

                    // Column names go through Esc.
                    sb.Append(item.Key.Esc());
                    // Values are written inline as quoted literals with single quotes escaped, not
                    // bound. Every column therefore goes in as text, including those that were
                    // numbers in the source row.
                    sb2.Append("'").Append(MetadataProvider.EscapeSingleQuotes(item.Value)).Append("'");
                }

                sb.Append(")").Append(sb2.ToString()).Append(")");

                // The select's bindings are cleared, because the insert has no parameters.
                cmd.ClearBinding();
                cmd.CommandText = sb.ToString();
                try
                {
                    // A failed insert is logged, but the child copies below still run under the
                    // new id.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    Logger.WriteException("duplicateCall", e);
                }

                // now duplicate the children
                duplicateCallChildren(conn, callId, originalMobileId, newCallId, "call2_discussion__v", "call2__v");
                // Each child table is matched by the old id and the original mobile id, and each
                // copy gets the new call id as its parent.
                duplicateCallChildren(conn, callId, originalMobileId, newCallId, "call2_expense__v", "call2__v");
                duplicateCallChildren(conn, callId, originalMobileId, newCallId, "call2_sample__v", "call2__v");
                duplicateCallChildren(conn, callId, originalMobileId, newCallId, "call_clickstream__v", "call__v");
                // Tasks also receive the in-memory report, so tasks held on it can be copied too.
                duplicateCallTasks(conn, callId, originalMobileId, newCallId, "Task", "WhatId", report);
                duplicateCallChildren(conn, callId, originalMobileId, newCallId, "call2_key_message__v", "call2__v");
                duplicateCallChildren(conn, callId, originalMobileId, newCallId, "medical_discussion__v", "interaction__v");

                // now duplicate all children
                cmd.ClearBinding();
                // Sub-calls are found by the source call's id only, not by its mobile id.
                cmd.Bind(callId);
                cmd.CommandText = "Select id from call2__v where parent_call__v = ?";
                var childList = new List<string>();
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            childList.Add(rdr.VGetString(0));
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("duplicateCall", e);
                }

                // Each sub-call is duplicated recursively with the new call as its parent, which
                // sets parent_call__v instead of error_reference_call__v.
                foreach (var childId in childList)
                {
                    // childReport is null when the sub-call is not among report.SubHeaderData.
                    // duplicateCallTasks then copies only the tasks found in the database.
                    var childReport = report.SubHeaderData.FirstOrDefault(x => x.Data["id"] == childId);
                    duplicateCall(conn, childReport, childId, newCallId);
                }
            }

            return newCallId;
        }
        /// <summary>
        /// Copies the tasks of one call from the database, then the tasks held on report that were
        /// not found there. Each copy gets a new id and the new call in callField.
        /// </summary>
        public static void duplicateCallTasks(SQLiteConnection conn, string oldCallId, string oldMobileId, string newCallId, string sObject, string callField, CallReport report)
        {
            // duplicate task report
            var cmd = conn.CreateCommand();
            // cmd2 runs the inserts while the reader on cmd is still open.
            var cmd2 = conn.CreateCommand();
            // With a mobile id, both values are matched against callField.
            if (!string.IsNullOrEmpty(oldMobileId))
            {
                cmd.CommandText = "Select * from " + sObject + " where " + callField + " = ? OR " + callField + " = ?";
                cmd.Bind(oldCallId);
                cmd.Bind(oldMobileId);
            }
            else
            {
                cmd.CommandText = "Select * from " + sObject + " where " + callField + " = ?";
                cmd.Bind(oldCallId);
            }
            // Source ids already copied, used to skip their in-memory counterparts.
            var originalIdsList = new List<string>();
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var dict = new Dictionary<string, string>();
                        for (int i = 0; i < rdr.NumColumns; i++)
                        {
                            if (!rdr.IsDBNull(i))
                            {
                                var val = rdr.VGetString(i, "");
                                dict.Add(rdr.GetName(i), val);
                            }
                        }
                        // Child ids replace '-' with '_' in the GUID, while the call id replaces
                        // '-' with '#'. Keep the two forms distinct if anything parses them.
                        var childId = Guid.NewGuid().ToString().Replace('-', '_');
                        // The source id is recorded before dict["id"] is overwritten.
                        if (dict.ContainsKey("id"))
                            originalIdsList.Add(dict["id"]);
                        dict["id"] = childId;
                        if (dict.ContainsKey("mobile_id__v"))
                            dict["mobile_id__v"] = childId;
                        // callField is the link column; for tasks it is WhatId.
                        dict[callField] = newCallId;
                        dict["IsNew_vod"] = "true";

                        // need to set entity_reference_id
                        setEntityReference(conn, ref dict, sObject);

                        if (dict.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder("Insert into ");
                            StringBuilder sb2 = new StringBuilder(" values (");

                            sb.Append(sObject).Append(" (");

                            bool firstChild = true;
                            foreach (KeyValuePair<string, string> item in dict)
                            {
                                if (firstChild)
                                    firstChild = false;
                                else
                                {
                                    sb.Append(",");
                                    sb2.Append(",");
                                }

                                sb.Append(item.Key.Esc());
                                sb2.Append("'").Append(MetadataProvider.EscapeSingleQuotes(item.Value)).Append("'");
                            }

                            sb.Append(")").Append(sb2.ToString()).Append(")");

                            // Each insert reuses cmd2 with a new literal statement and no
                            // parameters.
                            cmd2.CommandText = sb.ToString();
                            try
                            {
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("duplicateCallChild", e);
                            }

                        }

                    }

                }
                // Task dictionaries held on the report can carry pull-in data that is not in the
                // database. Ids already copied from the database are skipped, so each task is
                // inserted once.
                if (report != null)
                {
                    foreach (var dictWithAddedPullInData in report.TaskData)
                    {
                        // A copy is made so that the report's own task dictionaries keep their
                        // ids.
                        var dict = new Dictionary<string, string>(dictWithAddedPullInData);
                        if (dict.ContainsKey("id") && originalIdsList.Contains(dict["id"])) //already duplicated from the database above
                            continue;
                        // Each in-memory task also gets a fresh underscore-style id.
                        var childId = Guid.NewGuid().ToString().Replace('-', '_');
                        if (dict.ContainsKey("id"))
                            originalIdsList.Add(dict["id"]);
                        dict["id"] = childId;
                        if (dict.ContainsKey("mobile_id__v"))
                            dict["mobile_id__v"] = childId;
                        dict[callField] = newCallId;
                        dict["IsNew_vod"] = "true";

                        // need to set entity_reference_id
                        setEntityReference(conn, ref dict, sObject);

                        if (dict.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder("Insert into ");
                            StringBuilder sb2 = new StringBuilder(" values (");

                            sb.Append(sObject).Append(" (");

                            bool firstChild = true;
                            foreach (KeyValuePair<string, string> item in dict)
                            {
                                if (firstChild)
                                    firstChild = false;
                                else
                                {
                                    sb.Append(",");
                                    sb2.Append(",");
                                }

                                sb.Append(item.Key.Esc());
                                sb2.Append("'").Append(MetadataProvider.EscapeSingleQuotes(item.Value)).Append("'");
                            }

                            sb.Append(")").Append(sb2.ToString()).Append(")");

                            cmd2.CommandText = sb.ToString();
                            try
                            {
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("duplicateCallChild", e);
                            }

                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Both phases share this catch, so a failed database read also skips the in-memory
                // tasks.
                Logger.WriteException("duplicateCallChild", e);
            }
        }
        /// <summary>
        /// Copies every child row that links to the old call by id or mobile id, with no flag
        /// filter. Each copy gets a new id and the new call as its parent.
        /// </summary>
        public static void duplicateCallChildren(SQLiteConnection conn, string oldCallId, string oldMobileId, string newCallId, string sObject, string callField)
        {
            // duplicate children
            var cmd = conn.CreateCommand();
            // cmd2 runs the inserts while the reader on cmd is open.
            var cmd2 = conn.CreateCommand();
            if (!string.IsNullOrEmpty(oldMobileId))
            {
                cmd.CommandText = "Select * from " + sObject + " where " + callField + " = ? OR " + callField + " = ?";
                cmd.Bind(oldCallId);
                cmd.Bind(oldMobileId);
            }
            else
            {
                cmd.CommandText = "Select * from " + sObject + " where " + callField + " = ?";
                cmd.Bind(oldCallId);
            }
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // All non-NULL columns are copied as text.
                        var dict = new Dictionary<string, string>();
                        for (int i = 0; i < rdr.NumColumns; i++)
                        {
                            if (!rdr.IsDBNull(i))
                            {
                                var val = rdr.VGetString(i, "");
                                dict.Add(rdr.GetName(i), val);
                            }
                        }

                        // the new id is the same as the mobile id
                        var newChildId = System.Guid.NewGuid().ToString().Replace('-', '_');
                        // Child ids use underscores in place of hyphens and are also 36 characters
                        // long.
                        dict["id"] = newChildId;
                        if (dict.ContainsKey("mobile_id__v"))
                            dict["mobile_id__v"] = newChildId;
                        // The link column is pointed at the new call before entity references are
                        // derived.
                        dict[callField] = newCallId;
                        dict["IsNew_vod"] = "true";

                        // need to set entity_reference_id
                        setEntityReference(conn, ref dict, sObject);

                        if (dict.Count > 0)
                        {
                            StringBuilder sb = new StringBuilder("Insert into ");
                            StringBuilder sb2 = new StringBuilder(" values (");

                            sb.Append(sObject).Append(" (");

                            bool firstChild = true;
                            foreach (KeyValuePair<string, string> item in dict)
                            {
                                if (firstChild)
                                    firstChild = false;
                                else
                                {
                                    sb.Append(",");
                                    sb2.Append(",");
                                }

                                sb.Append(item.Key.Esc());
                                sb2.Append("'").Append(MetadataProvider.EscapeSingleQuotes(item.Value)).Append("'");
                            }

                            sb.Append(")").Append(sb2.ToString()).Append(")");

                            // A failed insert for one child is logged, and the next row is still
                            // copied.
                            cmd2.CommandText = sb.ToString();
                            try
                            {
                                cmd2.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                Logger.WriteException("duplicateCallChild", e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("duplicateCallChild", e);
            }
        }

        /// <summary>
        /// Rows of sobj are always appended to callReport.MedicalDiscussions, whatever sobj names.
        /// getCallReport calls this for medical_discussion__v.
        /// </summary>
        public static void addCallChildren(SQLiteConnection conn, CallReport callReport, string sobj,
            string callLookupFieldName, string id)
        {
            var metaProvider = MetadataProvider;
            // Nothing is read when the object has no describe.
            var objMeta = metaProvider.GetDescribeObjectResult(sobj);
            if (objMeta != null)
            {
                StringBuilder fieldList = new StringBuilder("id, IsNew_vod, IsChanged_vod");
                SQLiteCommand cmd = conn.CreateCommand();
                getFieldsForSync(conn, sobj, ref fieldList);

                // The single placeholder receives the id bound before the text is set.
                cmd.Bind(id);
                cmd.CommandText = "Select " + fieldList.ToString() + " from " + sobj + " where " + callLookupFieldName + " = ? and IsNew_vod='true'";

                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // New rows are read with the object name and keep their stored flags.
                            var result = readData(rdr, true, sobj);

                            // need to set entity_reference_id
                            setEntityReference(conn, ref result, sobj);

                            callReport.MedicalDiscussions.Add(result);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc getCallReport", e);
                }

                // get children (changed)
                cmd.ClearBinding();
                cmd.Bind(id);
                cmd.CommandText = "Select " + fieldList.ToString() + " from " + sobj + " where " + callLookupFieldName + " = ? and IsNew_vod='false' and IsChanged_vod='true'";
                try
                {
                    using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Changed rows get required defaults by their id in column 0 before
                            // the entity reference is set.
                            var result = readData(rdr, false);

                            // ensure we have all required fields
                            var required = getRequiredFieldDefaults(conn, sobj, rdr.VGetString(0));

                            foreach (var item in required)
                            {
                                if (result.ContainsKey(item.Key))
                                    result[item.Key] = item.Value;
                                else
                                    result.Add(item.Key, item.Value);
                            }

                            // need to set entity_reference_id
                            setEntityReference(conn, ref result, sobj);

                            callReport.MedicalDiscussions.Add(result);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteException("CommFunc getCallReport", e);
                }
            }
        }

        /// <summary>
        /// Writes one bulk MOBILE_TRANSACTIONS element for unwritten creates, updates with
        /// updatable fields and deletes. Nothing is written when all three are empty. The group id
        /// is unique per call.
        /// </summary>
        public static void WriteBulkBatch(string objectName, List<ObjectSync> objects, List<UpdateObject> updates, List<ObjectSync> deletes,
            XmlWriter xmlout, MobileCommunication comm, HashSet<string> substitutes, SQLiteConnection conn)
        {
            // Only objects that no earlier batch has written are sent.
            var notWrittenObjects = from obj in objects where !obj.Written select obj;
            var notWrittenList = notWrittenObjects.ToList();

            // Updates with no updatable fields count as empty when deciding whether to write the
            // element.
            var updatesHaveFields = updates.Any(u => MobileXMLHelpers.HasUpdatableFields(conn, u));

            // Example: every object already written, no update with fields and no deletes gives no
            // element at all.
            if (notWrittenList.Count == 0 && !updatesHaveFields && deletes.Count == 0)
                return;

            xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
            xmlout.WriteAttributeString("type", "bulk");
            // The group id combines Bulk, the object name and a new GUID, so two batches for the
            // same object get different ids.
            var mobileTransactions = new MobileTransactions
            {
                TransactionId = $"Bulk-{objectName}-{System.Guid.NewGuid()}"
            };
            xmlout.WriteAttributeString("id", mobileTransactions.TransactionId);
            // The group is registered on comm before any transaction is added, and the writers
            // below add each transaction to it.
            comm.TransactionGroups.Add(mobileTransactions);

            // Creates are written first, then updates, then deletes, inside the same element.
            WriteBulkObjects(notWrittenList.ToList(), xmlout, comm, mobileTransactions, substitutes, conn);
            // All updates are passed, including those without fields. WriteBulkUpdateObjects
            // leaves any update with a null id out of the group.
            WriteBulkUpdateObjects(updates, xmlout, mobileTransactions, substitutes, conn);
            WriteBulkDeletes(deletes, xmlout, mobileTransactions);

            xmlout.WriteEndElement();
        }

        /// <summary>
        /// The group id is the object name plus the communication's group id. Objects missing
        /// groupbyfield are grouped under "". The field is added to their Data before grouping,
        /// because the group key indexes it.
        /// </summary>
        public static void WriteBatchLegacy(string objectName, List<ObjectSync> objects, XmlWriter xmlout, string groupbyfield,
            MobileCommunication comm, HashSet<string> substitutes, SQLiteConnection conn)
        {
            // Unlike WriteBulkBatch, this handles only creates, with no updates or deletes.
            var notWrittenObjects = from obj in objects where !obj.Written select obj;
            var notWrittenList = notWrittenObjects.ToList();

            if (notWrittenList.Count == 0)
                return;

            xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
            // The type attribute is the object name here rather than bulk.
            xmlout.WriteAttributeString("type", objectName);
            MobileTransactions mobileTransactions = new MobileTransactions();
            mobileTransactions.TransactionId = objectName + "_" + comm.GroupId;
            xmlout.WriteAttributeString("id", mobileTransactions.TransactionId);
            comm.TransactionGroups.Add(mobileTransactions);

            foreach (var obj in notWrittenList)
            {
                // Example: objects whose groupbyfield values are X, missing and X form two groups,
                // X with two objects and the empty value with one.
                if (!obj.Data.ContainsKey(groupbyfield))
                    obj.Data[groupbyfield] = string.Empty;
            }

            // GroupBy keeps groups in order of first appearance and keeps objects in their
            // original order within each group.
            var grouped = notWrittenList.GroupBy(x => x.Data[groupbyfield]);
            foreach (var group in grouped)
            {
                // Each group is written as a run of objects inside the same element; nothing marks
                // the group boundaries.
                WriteBulkObjects(group.ToList(), xmlout, comm, mobileTransactions, substitutes, conn);
            }

            xmlout.WriteEndElement();
        }

        /// <summary>
        /// Each object is marked Written and its id is added to substitutes before it is
        /// serialized. Later objects in the same upload can then refer to it, and later batches
        /// skip it.
        /// </summary>
        public static void WriteBulkObjects(List<ObjectSync> objects, XmlWriter xmlout, MobileCommunication comm, MobileTransactions mobileTransactions, HashSet<string> substitutes, SQLiteConnection conn)
        {
            foreach (var obj in objects)
            {
                // The object joins the group before it is written.
                mobileTransactions.Transactions.Add(obj);
                // Written is set before serialization, so a later batch does not write the object
                // again even if serialization throws.
                obj.Written = true;
                var newId = obj.Data["id"];
                substitutes.Add(newId);
                obj.TransactionId = newId;
                // The object is serialized with the current substitutes set, which already
                // contains its own id.
                MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, obj.SObjectType, obj.Data, substitutes);
            }
        }

        public static void WriteBulkUpdateObjects(List<UpdateObject> updates, XmlWriter xmlout,
            MobileTransactions mobileTransactions, HashSet<string> substitutes, SQLiteConnection conn)
        {
            foreach (var update in updates)
            {
                try
                {
                    // The id returned by WriteUpdateObject becomes the update's TransactionId.
                    var id = MobileXMLHelpers.WriteUpdateObject(conn, xmlout, update, substitutes);
                    // A null id means nothing was written for the update, so it is not tracked in
                    // the group.
                    if (id == null)
                        continue;

                    update.TransactionId = id;
                    mobileTransactions.Transactions.Add(update);
                }
                catch (Exception ex)
                {
                    // A failing update is logged and left out of the group, and the loop continues
                    // with the next update.
                    Logger.WriteException("WriteBulkUpdateObjects", ex);
                }
            }
        }

        public static void WriteBulkDeletes(List<ObjectSync> deletes, XmlWriter xmlout, MobileTransactions mobileTransactions)
        {
            foreach (var delete in deletes)
            {
                // The delete's record id serves as both the transaction id and the id field value.
                var id = delete.Data["id"];
                delete.TransactionId = id;
                mobileTransactions.Transactions.Add(delete);

                // Layout for each delete: MOBILE_TRANSACTION with id and action D, holding OBJECT
                // named by the object type, which holds one FIELD carrying the id field name and
                // the id.
                xmlout.WriteStartElement("MOBILE_TRANSACTION");
                xmlout.WriteAttributeString("id", id);
                xmlout.WriteAttributeString("action", "D");

                xmlout.WriteStartElement("OBJECT");
                xmlout.WriteAttributeString("name", delete.SObjectType);
                xmlout.WriteStartElement("FIELD");
                // The FIELD name comes from GetSafeIdName for the object type.
                xmlout.WriteAttributeString("name", SObject.GetSafeIdName(delete.SObjectType));
                xmlout.WriteAttributeString("value", id);
                // The three closing calls end FIELD, OBJECT and MOBILE_TRANSACTION, in that order.
                xmlout.WriteEndElement();
                xmlout.WriteEndElement();

                xmlout.WriteEndElement();
            }
        }

        public static bool checkForUpdateQueueItem(SQLiteConnection conn, string SObjectId)
        {
            // Returns true on the first matching row.
            var cmd = conn.CreateCommand();
            // The single :1 parameter is matched against both SObjectId and MobileId.
            cmd.CommandText = "Select SObjectId From UpdateQueue_vod where SObjectId = :1 OR MobileId = :1";
            cmd.Bind(":1", SObjectId);
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        return true;
                    }
                }
            }
            catch { }
            // Query failures are swallowed and reported as false.
            return false;
        }

        public static bool IsObjectInDeleteTrackting(SQLiteConnection conn, string objectId)
        {
            // Without the DeleteTracking_vod table the answer is false.
            if (DatabaseFunc.IsTableExisting(conn, "DeleteTracking_vod"))
            {
                // The command is built with the SQLiteCommand constructor on conn rather than with
                // CreateCommand.
                var cmd = new SQLiteCommand(conn);
                cmd.CommandText = "SELECT id From DeleteTracking_vod where id = :1";
                cmd.Bind(":1", objectId);
                try
                {
                    // ExecuteScalar takes the first column of the first row, and IsSomething
                    // decides whether it counts as present.
                    if (cmd.ExecuteScalar<string>().IsSomething())
                    {
                        return true;
                    }
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// An AddLog_vod row for the id counts as an existing error for any transaction type. The
        /// type is checked only against ErrorTransactions_vod.
        /// </summary>
        public static bool checkForExistingErrorObject(SQLiteConnection conn, string SObjectId, TransactionType transType)
        {
            var cmd = new SQLiteCommand(conn);
            // AddLog_vod is checked first, and a hit returns at once.
            cmd.CommandText = "SELECT id from AddLog_vod where id = :1";
            cmd.Bind(":1", SObjectId);
            try
            {
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        return true;
                    }
                }
            }
            catch { }

            // In ErrorTransactions_vod, both the id and the type must match.
            var cmd2 = conn.CreateCommand();
            cmd2.CommandText = "Select SObjectId From ErrorTransactions_vod WHERE SObjectId = :1 AND TransactionType = :2";
            cmd2.Bind(":1", SObjectId);
            // The type is matched by its enum name, as the save*Errors methods store it.
            cmd2.Bind(":2", transType.ToString());
            try
            {
                using (SQLiteDataReader rdr = cmd2.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        return true;
                    }
                }
            }
            catch { }

            return false;
        }

        public static bool deleteErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            var cmd = conn.CreateCommand();
            // Deletes the stored transaction under either key, whatever its TransactionType.
            cmd.CommandText = "DELETE From ErrorTransactions_vod WHERE SObjectId = :1 OR SObjectId = :2";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                cmd.ExecuteNonQuery();
                // true means the statement ran, even if no row matched.
                return true;
            }
            catch (Exception e)
            {
                Logger.WriteException("deleteErrorTransaction", e);
            }

            return false;
        }

        public static bool deleteErrorList(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            var cmd = conn.CreateCommand();
            // Removes error-list entries whose id is either key.
            cmd.CommandText = "Delete from ErrorList_vod where id = :1 OR id = :2";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch { }
            // Failures are swallowed without logging.
            return false;
        }

        public static bool deleteErrorTransactionAndList(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            // The non-short-circuit & ensures the error-list delete runs even when the transaction
            // delete fails. The result is true only if both succeed.
            return deleteErrorTransaction(conn, SObjectId, MobileId) & deleteErrorList(conn, SObjectId, MobileId);
        }

        public static ObjectSync getObjectSyncErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            // An empty id returns null without querying. An empty mobile id is still bound as the
            // second key.
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            ObjectSync result = null;
            var cmd = conn.CreateCommand();
            // The type literal matches the name of TransactionType.ObjectSync, which
            // saveObjectSyncErrors stores.
            cmd.CommandText = "select TransactionData from ErrorTransactions_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'ObjectSync'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                // ExecuteScalar takes the first row's TransactionData. If the two keys match
                // different rows, only one of them is returned.
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    // FromBase64String rebuilds the ObjectSync from the stored text. A decoding
                    // failure is logged, and null is returned.
                    result = val.FromBase64String<ObjectSync>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getUpdateErrorTransaction", e);
            }

            return result;
        }

        public static UpdateObject getUpdateErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            UpdateObject result = null;
            var cmd = conn.CreateCommand();
            // Matches the rows stored by saveUpdateObjectErrors, whose key is the id's
            // OriginalValue.
            cmd.CommandText = "select TransactionData from ErrorTransactions_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'UpdateObject'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<UpdateObject>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getUpdateErrorTransaction", e);
            }

            return result;
        }

        public static CallReport getCallReportErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            CallReport result = null;
            var cmd = conn.CreateCommand();
            // Matches the rows that saveCallErrors stored under type CallReport.
            cmd.CommandText = "select TransactionData from ErrorTransactions_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'CallReport'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<CallReport>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReportErrorTransaction", e);
            }

            return result;
        }
        public static ObjectSync getCallObjectiveErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            ObjectSync result = null;
            var cmd = conn.CreateCommand();
            // Matches the rows that saveCallObjectiveSyncErrors stored under type CallObjective.
            cmd.CommandText = "select TransactionData from ErrorTransactions_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'CallObjective'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<ObjectSync>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReportErrorTransaction", e);
            }

            return result;
        }
        public static OrderObject getOrderObjectErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            OrderObject result = null;
            var cmd = conn.CreateCommand();
            // Matches the OrderObject rows stored by saveMasterDetailObjectErrors.
            cmd.CommandText = "select TransactionData from ErrorTransactions_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'OrderObject'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<OrderObject>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getOrderObjectErrorTransaction", e);
            }

            return result;
        }
        public static MasterDetailObject getMasterDetailErrorTransaction(SQLiteConnection conn, string SObjectId, string MobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            MasterDetailObject result = null;
            var cmd = conn.CreateCommand();
            // Matches the MasterDetailObject rows stored by saveMasterDetailObjectErrors.
            cmd.CommandText = "select TransactionData from ErrorTransactions_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'MasterDetailObject'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", MobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<MasterDetailObject>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getMasterDetailErrorTransaction", e);
            }

            return result;
        }

        /// <summary>
        /// SpecialObjectHistory_vod holds serialized transactions in the same SObjectId,
        /// TransactionType and TransactionData layout as ErrorTransactions_vod.
        /// </summary>
        public static void saveCallObjectiveSpecialObjectHistory(SQLiteConnection conn, ObjectSync callObj)
        {
            var cmd = conn.CreateCommand();
            // INSERT OR REPLACE overwrites an earlier entry that has the same key.
            cmd.CommandText = "INSERT OR REPLACE INTO SpecialObjectHistory_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
            cmd.Bind(":1", callObj.Data["id"]);
            cmd.Bind(":2", TransactionType.CallObjective.ToString());
            cmd.Bind(":3", callObj.ToBase64String());

            try
            {
                cmd.ExecuteNonQuery();
                cmd.ClearBinding();
                Logger.Debug("CommFunc saveCallSpecialObjectHistory", "upsert SpecialObjectHistory_vod ");
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc saveCallSpecialObjectHistory", e);
            }
        }

        /// <summary>
        /// Stores the call report under the report's id with type CallReport.
        /// </summary>
        public static void saveCallSpecialObjectHistory(SQLiteConnection conn, CallReport report)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO SpecialObjectHistory_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
            cmd.Bind(":1", report.Data["id"]);
            cmd.Bind(":2", TransactionType.CallReport.ToString());
            cmd.Bind(":3", report.ToBase64String());

            try
            {
                cmd.ExecuteNonQuery();
                cmd.ClearBinding();
                Logger.Debug("CommFunc saveCallSpecialObjectHistory", "upsert SpecialObjectHistory_vod ");
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc saveCallSpecialObjectHistory", e);
            }
        }

        public static void saveOrderSpecialObjectHistory(SQLiteConnection conn, OrderObject order)
        {
            // Orders without a parent transaction or an id are not stored.
            if (order.ParentTransaction == null || !order.ParentTransaction.Data.ContainsKey("id"))
                return;

            var cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO SpecialObjectHistory_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
            cmd.Bind(":1", order.ParentTransaction.Data["id"]);
            cmd.Bind(":2", TransactionType.OrderObject.ToString());
            cmd.Bind(":3", order.ToBase64String());

            try
            {
                cmd.ExecuteNonQuery();
                cmd.ClearBinding();
                Logger.Debug("CommFunc saveOrderSpecialObjectHistory", "upsert SpecialObjectHistory_vod ");
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc saveOrderSpecialObjectHistory", e);
            }
        }

        public static void saveMasterDetailSpecialObjectHistory(SQLiteConnection conn, MasterDetailObject md)
        {
            // Master-detail objects without a parent transaction or an id are not stored.
            if (md.ParentTransaction == null || !md.ParentTransaction.Data.ContainsKey("id"))
                return;

            var cmd = conn.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO SpecialObjectHistory_vod(SObjectId, TransactionType, TransactionData) VALUES(:1, :2, :3)";
            cmd.Bind(":1", md.ParentTransaction.Data["id"]);
            cmd.Bind(":2", TransactionType.MasterDetailObject.ToString());
            cmd.Bind(":3", md.ToBase64String());

            try
            {
                cmd.ExecuteNonQuery();
                cmd.ClearBinding();
                Logger.Debug("CommFunc saveMasterDetailSpecialObjectHistory", "upsert SpecialObjectHistory_vod ");
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc saveMasterDetailSpecialObjectHistory", e);
            }
        }

        public static void purgeSpecialObjectHistory(SQLiteConnection conn)
        {
            var cmd = conn.CreateCommand();
            // Deletes every entry with no filter; failures are ignored.
            cmd.CommandText = "DELETE From SpecialObjectHistory_vod";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch { }
        }

        public static bool deleteSpecialObjectHistory(SQLiteConnection conn, string id, string mobileId)
        {
            var cmd = conn.CreateCommand();
            // Removes entries of any type under either key.
            cmd.CommandText = "DELETE From SpecialObjectHistory_vod WHERE SObjectId = :1 OR SObjectId = :2";
            cmd.Bind(":1", id);
            cmd.Bind(":2", mobileId);
            try
            {
                cmd.ExecuteNonQuery();
                // true means the statement ran, even if nothing was deleted.
                return true;
            }
            catch { }
            return false;
        }

        public static CallReport getCallReportSpecialObjectHistory(SQLiteConnection conn, string SObjectId, string mobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            CallReport result = null;
            var cmd = conn.CreateCommand();
            // Reads back a CallReport stored by saveCallSpecialObjectHistory.
            cmd.CommandText = "select TransactionData from SpecialObjectHistory_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'CallReport'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", mobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<CallReport>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getCallReportErrorTransaction", e);
            }

            return result;
        }
        public static OrderObject getOrderObjectSpecialObjectHistory(SQLiteConnection conn, string SObjectId, string mobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            OrderObject result = null;
            var cmd = conn.CreateCommand();
            // Reads back an order stored by saveOrderSpecialObjectHistory.
            cmd.CommandText = "select TransactionData from SpecialObjectHistory_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'OrderObject'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", mobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<OrderObject>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getOrderObjectSpecialObjectHistory", e);
            }

            return result;
        }
        public static MasterDetailObject getMasterDetailSpecialObjectHistory(SQLiteConnection conn, string SObjectId, string mobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            MasterDetailObject result = null;
            var cmd = conn.CreateCommand();
            // Reads back a master-detail object stored by saveMasterDetailSpecialObjectHistory.
            cmd.CommandText = "select TransactionData from SpecialObjectHistory_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'MasterDetailObject'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", mobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<MasterDetailObject>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getMasterDetailSpecialObjectHistory", e);
            }

            return result;
        }
        public static ObjectSync getCallObjectiveSpecialObjectHistory(SQLiteConnection conn, string SObjectId, string mobileId)
        {
            if (string.IsNullOrEmpty(SObjectId))
                return null;

            ObjectSync result = null;
            var cmd = conn.CreateCommand();
            // Reads back a call objective stored by saveCallObjectiveSpecialObjectHistory.
            cmd.CommandText = "select TransactionData from SpecialObjectHistory_vod Where (SObjectId = :1 OR SObjectId = :2) and TransactionType = 'CallObjective'";
            cmd.Bind(":1", SObjectId);
            cmd.Bind(":2", mobileId);
            try
            {
                var val = cmd.ExecuteScalar<string>();
                if (!String.IsNullOrEmpty(val))
                {
                    result = val.FromBase64String<ObjectSync>();
                }
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc getMasterDetailSpecialObjectHistory", e);
            }

            return result;
        }

        public static bool updateExistingUpdateTransaction(SQLiteConnection conn, int Id, UpdateObject update)
        {
            bool result = false;
            var cmd = conn.CreateCommand();
            // Replaces the serialized update stored in the UpdateQueue_vod row whose id is Id.
            cmd.CommandText = "UPDATE UpdateQueue_vod Set TransactionData = :1 WHERE id = :2";
            cmd.Bind(":1", update.ToBase64String());
            // Id is bound as an integer.
            cmd.Bind(":2", Id);

            try
            {
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc updateExistingUpdateTransaction", e);
            }

            return result;
        }

        public static bool removeGroupFromUploadQueue(SQLiteConnection conn, string GroupId)
        {
            bool result = false;
            var cmd = conn.CreateCommand();
            // Removes every queued transaction in the group.
            cmd.CommandText = "DELETE FROM UpdateQueue_vod where GroupId = :1";
            cmd.Bind(":1", GroupId);

            try
            {
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc removeGroupFromUploadQueue", e);
            }

            return result;
        }

        public static bool updateTransactionServerTime(SQLiteConnection conn, string GroupId, DateTime ServerTimeStamp)
        {
            // DateTime.MinValue means the server gave no timestamp, so stored values are left
            // unchanged.
            if (ServerTimeStamp == DateTime.MinValue)
                return false;

            bool result = false;
            var cmd = conn.CreateCommand();
            // Every row of the group gets the same server time.
            cmd.CommandText = "UPDATE UpdateQueue_vod Set ServerTimeStamp = :1 WHERE GroupId = :2";
            // The timestamp is converted to the database text format by
            // convertSourceDatetimeToDBString before it is bound.
            cmd.Bind(":1", LocalizationUtils.convertSourceDatetimeToDBString(ServerTimeStamp));
            cmd.Bind(":2", GroupId);

            try
            {
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc updateTransactionServerTime", e);
            }

            return result;
        }

        public static bool updateTransactionGroupJobId(SQLiteConnection conn, string GroupId, string JobId)
        {
            bool result = false;
            var cmd = conn.CreateCommand();
            // The job id is set on every row of the group.
            cmd.CommandText = "UPDATE UpdateQueue_vod Set JobId = :1 WHERE GroupId = :2";
            cmd.Bind(":1", JobId);
            cmd.Bind(":2", GroupId);

            try
            {
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc updateTransactionGroupJobId", e);
            }

            return result;
        }

        public static bool clearTransactionGroupJobId(SQLiteConnection conn, string GroupId)
        {
            bool result = false;
            var cmd = conn.CreateCommand();
            // Clearing the job id also clears the server timestamp, so that the group is treated
            // as not yet submitted.
            cmd.CommandText = "UPDATE UpdateQueue_vod Set JobId = '', ServerTimeStamp = '' WHERE GroupId = :1";
            // Only rows of this group are reset.
            cmd.Bind(":1", GroupId);

            try
            {
                cmd.ExecuteNonQuery();
                result = true;
            }
            catch (Exception e)
            {
                Logger.WriteException("CommFunc clearTransactionGroupJobId", e);
            }

            return result;
        }
    }
}
