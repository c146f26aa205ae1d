/*
 * Static helpers shared by home page view models. Two static maps link object names and their id
 * prefixes. RefreshObjectPrefixes fills them from the DescribeObject table and the describe
 * results in metadata, and until it runs, prefix lookups return only their defaults. The other
 * helpers build new ids, fetch id-to-name pairs through the data service, format dates, pick
 * multichannel activity object types, read alert settings, navigate to a record and split strings
 * around a keyword. IdValueClass is the id, display value and optional payload triple that the
 * lookups return.
 */
using CommonServiceLocator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Extensions;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Model;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SQLite;
using SeltaVo.Database;
using SeltaVo.Settings;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.HomePage
{
    internal class HomePageUtils
    {
        /// <summary>
        /// Prefix to object name uses the default case-sensitive comparer, while name to prefix
        /// ignores case under the current culture.
        /// </summary>
        static private Dictionary<string, string> DictionaryObjectPrefixName = new();
        static private Dictionary<string, string> DictionaryObjectNamePrefix = new(StringComparer.CurrentCultureIgnoreCase);

        public static readonly string NavigateToHomePageSection = "NavigateToHomePageSection";
        public static readonly string NavigateIsZoomedInViewActive = "IsZoomedInViewActive";

        /// <summary>
        /// Resolved from the service locator on every access.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// For example, "001ABC" gives "001", "ab" gives "ab", and null or empty gives "".
        /// </summary>
        public static string GetPrefixFromId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return "";
            }
            if (id.Length < 3)
            {
                return id;
            }
            return id.Substring(0, 3);
        }

        /// <summary>
        /// The GUID text loses its hyphens, so an object without a known prefix gets "zzz" plus 36
        /// characters, 39 in all.
        /// </summary>
        public static string GetNewId(string objectName)
        {
            string prefix = GetObjectPrefix(objectName);
            return prefix + Guid.NewGuid().ToString().Replace('-', '_');
        }

        /// <summary>
        /// Names not cached by RefreshObjectPrefixes get "zzz".
        /// </summary>
        public static string GetObjectPrefix(string objectName)
        {
            string prefix = "";
            if (!DictionaryObjectNamePrefix.TryGetValue(objectName, out prefix))
            {
                prefix = "zzz";
            }
            return prefix;
        }

        public static string GetPrefixObject(string prefix)
        {
            return GetPrefixObject(prefix, "");
        }

        /// <summary>
        /// A failed TryGetValue sets objectName to null, so the default has to be assigned again.
        /// </summary>
        public static string GetPrefixObject(string prefix, string defaultObjectName)
        {
            string objectName = defaultObjectName;
            if (!DictionaryObjectPrefixName.TryGetValue(prefix, out objectName))
            {
                objectName = defaultObjectName;
            }
            return objectName;
        }

        /// <summary>
        /// Both maps are cleared first, so lookups made during a refresh see only what has been
        /// added so far.
        /// </summary>
        public static void RefreshObjectPrefixes()
        {
            DictionaryObjectPrefixName.Clear();
            DictionaryObjectNamePrefix.Clear();

            IMetadataProvider meta = MetadataProvider;
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
            // The connection lock is held for the whole read.
            using (conn.Lock())
            {
                SQLiteCommand cmd = conn.CreateCommand();

                cmd.CommandText = "SELECT ObjectName FROM DescribeObject ORDER BY ObjectName";
                SQLiteDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    int index0 = reader.GetOrdinal("ObjectName");

                    string objectName = "";
                    // Rows come sorted by name and the first entry wins, so when two objects share
                    // a prefix, the prefix maps back to the alphabetically first name.
                    while (reader.Read())
                    {
                        objectName = reader.VGetString(index0);
                        DescribeObjectResult res = meta.GetDescribeObjectResult(objectName);
                        // Objects without a describe result or prefix are left out, so
                        // GetObjectPrefix returns "zzz" for them.
                        if (res != null && !String.IsNullOrEmpty(res.Prefix))
                        {
                            if (!DictionaryObjectNamePrefix.ContainsKey(objectName))
                            {
                                DictionaryObjectNamePrefix.Add(objectName, res.Prefix);
                            }
                            if (!DictionaryObjectPrefixName.ContainsKey(res.Prefix))
                            {
                                DictionaryObjectPrefixName.Add(res.Prefix, objectName);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the query returns the same id twice.
        /// </summary>
        public static Dictionary<string, string> GetIdNameDictionary(string objectName, IList<string> inList)
        {
            var dict = new Dictionary<string, string>();
            foreach (var itr in GetIdNameList(objectName, inList))
            {
                dict.Add(itr.Id, itr.Value);
            }
            return dict;
        }

        /// <summary>
        /// Case records are named by CaseNumber and all others by name__v. An empty inList adds no
        /// WHERE clause, so every record of the object is read.
        /// </summary>
        public static List<IdValueClass> GetIdNameList(string objectName, IList<string> inList)
        {
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = objectName;
            var nameField = "name__v";
            if (objectName == "Case")
            {
                nameField = "CaseNumber";
            }

            ds.SelectFields = new HashSet<string>() { "id", nameField };
            if (inList.Count > 0)
            {
                var inListStr = inList.ToCommaSeperated();
                // When the object has mobile_id__v, ids longer than 20 characters are also matched
                // against it. For example, a short id and a 36-character id are both searched in
                // id, and the long one also in mobile_id__v.
                if (MetadataProvider.GetFieldDefn(objectName, "mobile_id__v", true) != null)
                {
                    if (inList.Any(x => x != null && x.Length > 20))
                    {
                        var cloudIdListStr = inList.Where(x => x != null && x.Length > 20).ToCommaSeperated();
                        ds.WhereClause = $"id IN {inListStr} OR mobile_id__v IN {cloudIdListStr}";
                    }
                    else
                    {
                        ds.WhereClause = $"id IN {inListStr}";
                    }
                }
                else
                {
                    ds.WhereClause = $"id IN {inListStr}";
                }
            }

            ds.Execute();
            var array = new List<IdValueClass>();
            foreach (var obj in ds.GetSObjects())
            {
                if (objectName == "Case")
                {
                    array.Add(new IdValueClass(obj.id, obj.CaseNumber));
                }
                else
                {
                    array.Add(new IdValueClass(obj.id, obj.name__v));
                }
            }
            return array;
        }

        /// <summary>
        /// Passes the standard .NET "g" pattern, short date with short time.
        /// </summary>
        public static string DisplayDateTimeInLocalFormat(DateTime dt)
        {
            return LocalizationUtils.DateToString(dt, "g");
        }

        /// <summary>
        /// A null date gives an empty string.
        /// </summary>
        public static string DisplayDateTimeInLocalFormat(DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return string.Empty;
            }
            return DisplayDateTimeInLocalFormat(dt.Value);
        }

        /// <summary>
        /// Only properties declared on MSentEmail itself are requested, not inherited ones; the
        /// result is null if the record returned is not an MSentEmail.
        /// </summary>
        public static MSentEmail GetSentEmailObjFromId(string id)
        {
            Type objType = typeof(MSentEmail);
            TypeInfo info = objType.GetTypeInfo();
            var dicFileds = new HashSet<string>(info.DeclaredProperties.Select(x => x.Name));

            return DataServiceUtils.GetObjectFromId("sent_email__v", id, dicFileds) as MSentEmail;
        }

        public static List<string> GetEngageVodRecordTypeIds()
        {
            List<string> ret = new List<string>();

            ret = MetadataProvider.GetObjectTypes("multichannel_activity__v").Where(objectType => objectType.ApiName == "engage__v").Select(x => x.Id).ToList();
            return ret;
        }

        /// <summary>
        /// Every multichannel activity object type except engage__v and cobrowse__v.
        /// </summary>
        public static List<string> GetCustomVodRecordTypeIds()
        {
            List<string> ret = new List<string>();

            ret = MetadataProvider.GetObjectTypes("multichannel_activity__v").Where(objectType => objectType.ApiName is not ("engage__v" or "cobrowse__v")).Select(x => x.Id).ToList();
            return ret;
        }

        /// <summary>
        /// Since the setting defaults to 0, alerts count as on when it is unset; only a negative
        /// value turns them off.
        /// </summary>
        public static bool IsHomePageContentAlertOn()
        {
            return HomePageAlertThersholdDays() >= 0;
        }

        public static int HomePageAlertThersholdDays()
        {
            return TortenexSettings.GetIntegerWithDefault("content_alert_msg_num_days__v", null, null, 0);
        }

        /// <summary>
        /// Does nothing if either argument is null; the widget adds its parameters to the
        /// navigation service before the record opens in View state.
        /// </summary>
        public static void NavagiteToSObject(IHomePageWidget widget, SObject sObj)
        {
            if (widget == null || sObj == null)
            {
                return;
            }
            var navServ = ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();
            widget.AddNavigationParameter(navServ);
            navServ.Navigate(sObj.SObjName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(sObj.id, sObj.SObjName, sObj.object_type__v, SeltaVo.Metadata.eObjectState.View));
        }

        /// <summary>
        /// Splits at the first match: input "abcdef" with keyword "cd" gives "ab", "cd" and "ef".
        /// An empty keyword or no match returns false with all three parts empty.
        /// </summary>
        public static bool SeperateThreeParts(string input, string keyword, out string part1, out string part2, out string part3)
        {
            part1 = part2 = part3 = string.Empty;
            if (string.IsNullOrEmpty(keyword))
            {
                return false;
            }

            var index = input.IndexOf(keyword);
            if (index < 0)
            {
                return false;
            }
            part1 = input[..index];
            part2 = input.Substring(index, keyword.Length);
            part3 = input[(index + keyword.Length)..];
            return true;
        }

        public static DateTime DateTimeNow => DateTime.Now;

        /// <summary>
        /// A null account gives an empty string.
        /// </summary>
        public static string AccountUserNameDisplay(MAccount acct)
        {
            if (acct == null)
            {
                return string.Empty;
            }

            return acct.formatted_name__v;
        }
    }

    /// <summary>
    /// ToString returns Value, so lists of these show the name; Cargo holds an optional payload and
    /// is null for the two-argument constructor.
    /// </summary>
    public class IdValueClass
    {
        public string Id { get; set; }
        public string Value { get; set; }
        public object Cargo { get; set; }

        public IdValueClass(string id, string value)
        {
            this.Id = id;
            this.Value = value;
            Cargo = null;
        }
        public IdValueClass(string id, string value, object cargo)
        {
            this.Id = id;
            this.Value = value;
            this.Cargo = cargo;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
