/*
 * Creates IDataService instances by reflection and keeps one instance per non-empty key in a
 * static dictionary, so repeated calls with the same key return the same object with its
 * configuration intact. GetInstance(key) picks the concrete type through
 * GetAssociatedInstanceType, which tests the key against three specialised services before falling
 * back to InstanceType. GetDCRInstance uses the keyed path and configures the data change request
 * service and its child line service only once, treating a null ObjectName as "not yet
 * configured". RawResults carries either row arrays or an error string, with derived flags for
 * checking what came back.
 */
using System;
using System.Collections.Generic;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

using SeltaVo.Metadata;

namespace SeltaVo.Repository
{
    public class DataServiceFactory
    {
        /// <summary>
        /// Every unkeyed instance and every keyed fallback is created from this type with
        /// Activator.CreateInstance, so it needs a public parameterless constructor; a type that
        /// does not implement IDataService comes back as null from the as cast.
        /// </summary>
        public static Type InstanceType { get; set; } = typeof(DataService);

        /// <summary>
        /// Resolved from the service locator on each access rather than held in a field.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Shared by all callers and not locked; entries stay until ClearCache is called.
        /// </summary>
        private static IDictionary<String, IDataService> _cache = new Dictionary<String, IDataService>();

        /// <summary>
        /// Always a new instance that is neither cached nor given a Key.
        /// </summary>
        public static IDataService GetInstance()
        {
            return Activator.CreateInstance(InstanceType) as IDataService;
        }

        public static IDataService GetInstance(string key)
        {
            // A null or empty key skips both the cache and the key-to-type mapping.
            if (string.IsNullOrEmpty(key))
            {
                return Activator.CreateInstance(InstanceType) as IDataService;
            }
            IDataService instance = null;
            // On a miss the type comes from the key, the new instance gets that key, and the
            // result is cached. If creation yields null, null is cached too, so later calls with
            // that key return null without trying again.
            if (_cache.TryGetValue(key, out instance) == false)
            {
                Type instanceType = GetAssociatedInstanceType(key);
                instance = Activator.CreateInstance(instanceType) as IDataService;

                if (instance != null)
                    instance.Key = key;
                _cache.Add(key, instance);
            }
            return instance;
        }

        /// <summary>
        /// After clearing, the next keyed request builds a new instance, so GetDCRInstance would
        /// run its setup again.
        /// </summary>
        public static void ClearCache()
        {
            _cache.Clear();
        }

        /// <summary>
        /// The checks run in order and the first match wins, so a key that passes several tests
        /// gets the earliest type.
        /// </summary>
        private static Type GetAssociatedInstanceType(string key)
        {
            // Add additional instance types here if needed
            if (AffiliationPersonDataService.IsAffiliationPersonType(key))
                return typeof(AffiliationPersonDataService);

            // Only the boolean result of AddUpdateLog for this key decides the type here.
            if (UpdateLogDataService.AddUpdateLog(key))
                return typeof(UpdateLogDataService);

            if (AttachmentSysDataService.IsAttachmentSysType(key))
                return typeof(AttachmentSysDataService);

            return InstanceType;
        }

        /// <summary>
        /// Because the "CreateDCR" key is cached, the setup below runs on the first call only;
        /// later calls return the same configured instance.
        /// </summary>
        public static IDataService GetDCRInstance()
        {
            IDataService dataService = GetInstance("CreateDCR");
            if (dataService.ObjectName == null)
            {
                dataService.ObjectName = "data_change_request__v";
                dataService.SelectFields = new HashSet<string>() {
                        "name__v",
                        "account__v",
                        "address__v",
                        "child_account__v",
                        "country_mapping__v",
                        "error__v",
                        "data_change_request_status__v",
                        "notes__v",
                        "object_type__v",
                        "parent_data_change_request__v",
                        "type__v",
                        "network_customer_master_mode__v"
                };
                // The session id field is selected only when metadata reports that the column
                // exists.
                if (MetadataProvider.DoesFieldExist("data_change_request__v", "network_session_id__v"))
                {
                    dataService.SelectFields.UnionWith(new HashSet<string>() {"network_session_id__v"});
                }
                // The child comes from the unkeyed path, so it is not cached on its own and is
                // reached only through the parent.
                IDataService dataServiceChild = GetInstance();
                dataServiceChild.ObjectName = "data_change_request_line__v";
                dataServiceChild.SelectFields = new HashSet<string>() {
                        "name__v",
                        "field_api_name__v",
                        "field_name__v",
                        "old_value__v",
                        "new_value__v",
                        "data_change_request__v",
                        "old_localized_value__v",
                        "new_localized_value__v"
                };

                // The child line service is attached under this relationship name.
                dataService.AddChild("data_change_request_lines__vr", dataServiceChild);
            }
            return dataService;
        }
    }

    public class RawResults
    {
        public IList<global::Metadata.SeltaVo.Metadata.VaultObject.Field> RetrievableFields { get; set; }
        public List<object[]> Values { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// Success means only that no error text is present; Values can still be null, which
        /// HasResult checks.
        /// </summary>
        public bool Success => string.IsNullOrEmpty(Error);
        public bool HasResult => Success && Values != null;
        public bool HasResultData => HasResult && Values.Count > 0;

        public object[] FirstOrDefaultValue
        {
            get
            {
                // Returns the first row only when there is at least one row with at least one
                // column; for example, Values = [[]] yields null.
                if (!HasResultData || Values[0].Length == 0) return null;
                return Values[0];
            }
        }

        /// <summary>
        /// Results built this way have no error, so Success is true even when the list is empty.
        /// </summary>
        public RawResults(List<object[]> result)
        {
            this.Values = result;
        }

        public RawResults(string error)
        {
            this.Error = error;
        }

        public RawResults()
        {
        }
    }
}
