/*
 * Resolves a display label for a medical event status value. When status__v on medical_event__v is
 * a picklist field, the label comes straight from picklist metadata. Otherwise it comes from a
 * local SQLite table, EMEventStatusOfflineLabels, which holds one row per em_event record type id
 * with an encoded list of status/label pairs. GetInstance creates the shared instance and the
 * table when needed, and the first GetStatusLabel call loads the table and both objects' record
 * types through BuildMapping. Lookup tries the em_event record type matching the medical event's
 * record type, then a fixed key, then every stored row, and falls back to the raw status value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata;
using CommonServiceLocator;
namespace SeltaVo.ViewModel.MedicalEvent
{
    public class EMEventStatusOfflineLabels
    {
        /// <summary>
        /// Record type id to its ordered status/label pairs; it stays null until BuildMapping runs,
        /// which is how GetStatusLabel knows to load it.
        /// </summary>
        private Dictionary<string, List<KeyValuePair<string, string>>> _labelData;
        /// <summary>
        /// The order here fixes both the table schema and the reader indexes in BuildMapping: index
        /// 0 is object_type__v and index 1 is Labels.
        /// </summary>
        private readonly List<string> _availableFieldsInTable = new List<string>();
        private readonly string _tableName = "EMEventStatusOfflineLabels";
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private List<ObjectType> _emEventObjectTypes;
        private List<ObjectType> _medEventObjectTypes;
        private bool _alreadyFetchLabels;
        /// <summary>
        /// Delimits pairs within a Labels value, while _inBetween separates a status from its label
        /// inside each pair.
        /// </summary>
        private const string _separator = ";;;;";
        private const string _inBetween = "||||";

        private EMEventStatusOfflineLabels()
        {
            _alreadyFetchLabels = false;
            _availableFieldsInTable.Add("object_type__v");
            _availableFieldsInTable.Add("Labels");
            _labelData = null;
        }
        private static EMEventStatusOfflineLabels _instance = null;
        /// <summary>
        /// Creates the instance on first call, and creates the table only when status is not a
        /// picklist; the CreateTable result is not checked. The same instance is returned until
        /// ClearInstance runs.
        /// </summary>
        public static EMEventStatusOfflineLabels GetInstance()
        {
            if (_instance == null)
            {
                _instance = new EMEventStatusOfflineLabels();
                if(!_instance.IsMedicalEventStatusPicklistType())
                    _instance.CreateTable();
            }
            return _instance;
        }

        public static void ClearInstance()
        {
            // The next GetInstance builds a fresh instance, checks the field type again and
            // reloads labels on first use.
            _instance = null;
        }

        private bool CreateTable()
        {
            string tableColumnList = string.Empty;

            foreach (string fieldName in _availableFieldsInTable)
            {
                if (fieldName == "object_type__v")
                {
                    tableColumnList += fieldName + " TEXT primary key,";
                }
                else
                {
                    tableColumnList += fieldName + " TEXT,";
                }
            }
            // Trims the trailing comma, giving "object_type__v TEXT primary key,Labels TEXT".
            tableColumnList = tableColumnList.Trim(',');

            using (var conn = DbFunc.NewDbConn)
            {
                var comm = new SQLite.SQLiteCommand(conn);
                try
                {
                    // "if not exists" lets this run for every new instance without failing on a
                    // table that is already there.
                    comm.CommandText = $"create table if not exists {_tableName} ({tableColumnList})";
                    comm.ExecuteNonQuery();
                    return true;
                }
                catch (Exception)
                {
                    // Any SQL error is swallowed and shows only as the false return.
                    return false;
                }
                finally
                {
                    comm.Dispose();
                }
            }
        }

        public string GetStatusLabel(string medEventRecordtypeId, string statusVod)
        {
            if (string.IsNullOrEmpty(statusVod))
                return string.Empty;

            // The field type is read from metadata on every call, not cached.
            if (IsMedicalEventStatusPicklistType())
            {
                var medEventStatusLabelFromPicklist = _metadataProvider.GetPicklistLabel(statusVod, "medical_event__v", "status__v");
                if (!string.IsNullOrEmpty(medEventStatusLabelFromPicklist))
                    return medEventStatusLabelFromPicklist;

                // A picklist value with no label is shown as its raw code.
                return statusVod;
            }

            // Loads on the first non-picklist call; later calls reuse the dictionary until
            // BuildMapping is called again.
            if (_labelData == null)
                BuildMapping();

            // An empty mapping, from no rows or a failed read, shows every status as its raw
            // value.
            if (_labelData.Count == 0)
                return statusVod;

            var result = ExactNameMatch(medEventRecordtypeId, statusVod);
            if (!string.IsNullOrEmpty(result))
                return result;

            // The fixed key is tried before the general scan, so its label wins over other record
            // types that map the same status.
            if (_labelData.ContainsKey("012000000000000AAA"))
            {
                result = TryGetMatchFromDictionary("012000000000000AAA", statusVod);
                if (!string.IsNullOrEmpty(result))
                    return result;
            }

            // As a last resort, the first row in dictionary enumeration order that has the status
            // supplies the label; the fixed key is checked again here but cannot match by now.
            foreach (var (recordtypeId, list) in _labelData)
            {
                result = TryGetMatchFromDictionary(recordtypeId, statusVod);
                if (!string.IsNullOrEmpty(result))
                    return result;
            }

            return statusVod;
        }
        private string ExactNameMatch(string medEventRecordtypeId, string statusVod)
        {
            if (string.IsNullOrEmpty(medEventRecordtypeId))
                return string.Empty;

            // _medEventObjectTypes is filled only by BuildMapping, and the null-conditional
            // returns empty if that has not run.
            var medEvtRt = _medEventObjectTypes?.FirstOrDefault(x => x.Id == medEventRecordtypeId);
            if (medEvtRt == null)
                return string.Empty;
            ObjectType emEvtRt = null;

            // Matches by display Name first, and falls back to ApiName only when Name is empty or
            // finds nothing. For example, a type with Name "X" and ApiName "x__v" uses an em_event
            // type named "X" if one exists, and otherwise one with ApiName "x__v".
            if (!string.IsNullOrEmpty(medEvtRt.Name))
                emEvtRt = _emEventObjectTypes?.FirstOrDefault(x => x.Name == medEvtRt.Name);
            if (emEvtRt == null && !string.IsNullOrEmpty(medEvtRt.ApiName))
                emEvtRt = _emEventObjectTypes?.FirstOrDefault(x => x.ApiName == medEvtRt.ApiName);
            if (string.IsNullOrEmpty(emEvtRt?.Id))
                return string.Empty;

            // The em_event record type Id is the key of that type's table row.
            var result = TryGetMatchFromDictionary(emEvtRt.Id, statusVod);
            if (!string.IsNullOrEmpty(result))
                return result;
            return string.Empty;
        }

        public void BuildMapping()
        {
            // Record types are reloaded on every call, even when status is a picklist.
            _medEventObjectTypes = _metadataProvider.GetObjectTypes("medical_event__v").ToList();
            // _emEventObjectTypes is loaded here so ExactNameMatch can map record types.
            _emEventObjectTypes = _metadataProvider.GetObjectTypes("em_event__v").ToList();
            // The dictionary is replaced before any early return, so after a picklist check or a
            // failed read GetStatusLabel sees an empty, non-null mapping.
            _labelData = new Dictionary<string, List<KeyValuePair<string, string>>>();

            //When the status is a picklist, the table is not created.
            if (IsMedicalEventStatusPicklistType())
                return;
            using (var conn = DbFunc.NewDbConn)
            {
                var comm = conn.CreateCommand();
                try
                {
                    string fieldsToGet = string.Join(",", _availableFieldsInTable); 
                                        comm.CommandText = "Select " + fieldsToGet + " From " + _tableName; 
                    using (var reader = comm.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            var offlineLabel = reader.ValString(0);
                            var labels = reader.ValString(1);
                            // Rows with an empty key or empty Labels are skipped; a repeated key
                            // would keep the later row.
                            if (!string.IsNullOrEmpty(offlineLabel) && !string.IsNullOrEmpty(labels))
                            {
                                _labelData[offlineLabel] = MakePairs(labels);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is swallowed, and rows read before the failure stay in
                    // _labelData.
                    var exMessage = ex.Message;
                }
                finally
                {
                    comm.Dispose();
                }
            }
        }

        private string TryGetMatchFromDictionary(string emEventRecordtype, string statusVod)
        {
            if (_labelData != null && _labelData.ContainsKey(emEventRecordtype))
            {
                foreach (var pair in _labelData[emEventRecordtype])
                {
                    // Ordinal, case-sensitive comparison; the first matching pair wins.
                    if (pair.Key == statusVod)
                    {
                        return pair.Value;
                    }
                }
            }

            // Empty means no match, since MakePairs never stores an empty label.
            return string.Empty;
        }

        public bool IsMedicalEventStatusPicklistType()
        {
            var statusField = _metadataProvider.GetObjectField("status__v", "medical_event__v");
            // True only when the field exists and is a picklist; a missing field leads to the
            // offline table path.
            return statusField != null && statusField.Type == FieldType.Picklist;
        }

        private List<KeyValuePair<string, string>> MakePairs(string input)
        {
            var pairs = new List<KeyValuePair<string, string>>();

            if (string.IsNullOrEmpty(input))
                return pairs;

            // RemoveEmptyEntries drops blank segments such as one left by a trailing separator.
            var pairStrings = input.Split(_separator, StringSplitOptions.RemoveEmptyEntries);
            if (pairStrings == null)
                return pairs;
            foreach (var kpString in pairStrings)
            {

                var kp = kpString.Split(_inBetween, StringSplitOptions.RemoveEmptyEntries);
                // Only segments that split into exactly two non-empty parts become pairs. For
                // example, "a||||A;;;;b||||B;;;;c" yields (a, A) and (b, B) and drops "c", and
                // "||||Z" is dropped because it splits to just "Z".
                if (kp != null && kp.Length == 2)
                {
                    pairs.Add(new KeyValuePair<string, string>(kp[0], kp[1]));
                }
            }

            return pairs;
        }
    }
}
