/*
 * Keeps two cached views of key_message__v records. GetKeyMessages returns a sorted list, filtered
 * to active records when an active__v field exists. GetExistingKeyMessages returns every record
 * keyed by id, with no active filter. Both select every property declared on MKeyMessage, drop
 * detail_group__v when detail groups are disabled, and leave out records with no Product. Both
 * caches last until Clear, and the id lookups go through them.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeltaVo.Model;
using SeltaVo.Utils;

namespace SeltaVo.Repository
{
    public class RepoKeyMessages
    {
        /// <summary>
        /// Returned directly, so every caller shares and can change the same list.
        /// </summary>
        private static List<MKeyMessage> _keyMessages;
        private static Dictionary<string, MKeyMessage> _existingKeyMessages;
        private static Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider MetadataProvider => CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();

        internal static void Clear()
        {
            _keyMessages = null;
            _existingKeyMessages = null;
        }

        public static List<MKeyMessage> GetKeyMessages()
        {
            if (_keyMessages != null)
                return _keyMessages;

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "key_message__v";

            dataService.SelectFields = new HashSet<string>();
            // DeclaredProperties lists only properties declared on MKeyMessage itself, not
            // inherited ones, and each property name is used as a field name.
            foreach (PropertyInfo property in typeof(MKeyMessage).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(property.Name);
            }

            Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider metadataProvider = MetadataProvider;
            if (!metadataProvider.IsDetailGroupEnabled())
            {
                dataService.SelectFields.Remove("detail_group__v");
            }

            // When metadata has no active__v field, no filter is set and all key messages are
            // loaded.
            if (metadataProvider.GetObjectField("active__v", "key_message__v") != null)
            {
                dataService.WhereClause = "active__v = 'true'";
            }

            dataService.Execute();

            _keyMessages = [];
            foreach (SObject o in dataService.GetSObjects())
            {
                MKeyMessage km = o as MKeyMessage;
                // Records whose Product is null are left out of both caches.
                if (km.Product != null)
                {
                    _keyMessages.Add(km);
                }
            }
            
            // List.Sort with no comparer uses MKeyMessage's own ordering and throws
            // InvalidOperationException if the type has none.
            _keyMessages.Sort();

            return _keyMessages;
        }

        public static Dictionary<string, MKeyMessage> GetExistingKeyMessages()
        {
            if (_existingKeyMessages != null)
                return _existingKeyMessages;

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "key_message__v";

            dataService.SelectFields = new HashSet<string>();
            foreach (PropertyInfo property in typeof(MKeyMessage).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(property.Name);
            }

            if (!MetadataProvider.IsDetailGroupEnabled())
            {
                dataService.SelectFields.Remove("detail_group__v");
            }

            dataService.Execute();

            _existingKeyMessages = [];
            foreach (SObject o in dataService.GetSObjects())
            {
                MKeyMessage km = o as MKeyMessage;
                if (km.Product != null)
                {
                    // When ids repeat, the later record overwrites the earlier one.
                    _existingKeyMessages[km.id] = km;
                }
            }
            return _existingKeyMessages;
        }

        internal static MKeyMessage GetExistingKeyMessage(string id)
        {
            MKeyMessage km = null;
            // Dictionary.TryGetValue throws ArgumentNullException for a null id; an unknown id
            // returns null.
            GetExistingKeyMessages().TryGetValue(id, out km);
            return km;
        }

        internal static MKeyMessage GetKeyMessage(string id)
        {
            // Linear search of the active list, so inactive key messages return null here even
            // when GetExistingKeyMessage finds them.
            return GetKeyMessages().FirstOrDefault(x => x.id == id);
        }
    }
}
