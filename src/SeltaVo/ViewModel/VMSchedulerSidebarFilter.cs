/*
 * Loads the scheduler's saved filter list from a stored option, turns it into filter items, drops
 * the ones whose field is no longer offered, and writes a trimmed string back when anything was
 * dropped. The IsSidebar flag picks which of two stored options is read and also which one is
 * rewritten. Text starting with "[" is read as JSON and first checked against field metadata; any
 * other text is parsed as a ";;"-joined list. On saving, the JSON form is chosen when any item
 * carries MCCP data, and the joined form is used otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace SeltaVo.ViewModel
{
    public class VMSchedulerSidebarFilter
    {
        /// <summary>
        /// Resolved from the service locator on every access, so each saved item in the JSON branch
        /// triggers its own lookup.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// Only reads the stored text; the same IsSidebar flag is passed on so that any trimmed
        /// result is written back to the option it came from.
        /// </summary>
        public static ObservableCollection<SidebarFilterItem> ConvertSerializableObjectsToSideBarFilterItems(bool IsSidebar,
            List<SidebarFilterItem> availableFields, List<SidebarFilterItem> availableMccpFields)
        {
            string vodOptions = Settings.TortenexOptions.getVodOption(IsSidebar ? Settings.TortenexOptions.SIDEBARFILTERS : Settings.TortenexOptions.LISTSCHEDULERFILTERS);

            return DeserializeFilterItems(vodOptions, IsSidebar, availableFields, availableMccpFields);
        }

        /// <summary>
        /// A null or empty vodOptions returns an empty collection and writes nothing back.
        /// </summary>
        public static ObservableCollection<SidebarFilterItem> DeserializeFilterItems(string vodOptions, bool IsSidebar,
            List<SidebarFilterItem> availableFields, List<SidebarFilterItem> availableMccpFields)
        {
            ObservableCollection<SidebarFilterItem> SideBarFilters = new ObservableCollection<SidebarFilterItem>();

            if (!string.IsNullOrEmpty(vodOptions))
            {
                // A leading "[" marks the JSON array written by SerializeV2; everything else is
                // taken to be the ";;" form written by SerializeV3.
                if (vodOptions.StartsWith("["))
                {
                    // JSON stored: filter out deleted field filters
                    List<MySchedule.SchedulerSidebar.SerializableFilterItem> SideBarSavedFilters = MySchedule.SchedulerSidebar.SidebarFilterSerialiation.FromWireJson(vodOptions);

                    if (SideBarSavedFilters != null)
                    {
                        foreach (var item in SideBarSavedFilters)
                        {
                            // A saved item is kept only when the metadata lookup returns a field;
                            // items whose lookup returns null are skipped silently.
                            if (MetadataProvider.GetObjectField(item.FieldName, item.ObjectName, true) != null)
                            {
                                SideBarFilters.Add(item.SidebarFilterItem);
                            }
                        }
                    }
                }
                else
                {
                    // AVPAPI Format(v3)
                    SideBarFilters = new ObservableCollection<SidebarFilterItem>(SidebarFilterItem.ParseFilterCriteria(vodOptions));
                }

                //get mccp sidebar filters and remove any unavailable ones
                ObservableCollection<SidebarFilterItem> MissingFilters = new ObservableCollection<SidebarFilterItem>();

                // Only removals in the availability check below set this flag; items skipped by
                // the metadata lookup above do not cause a rewrite on their own.
                bool needsUpdate = false;

                // Each filter is checked only against the list for its own kind: one with a valid
                // MCCP table name must match an entry in availableMccpFields, any other must match
                // one in availableFields. So a filter with a valid MCCP table name that matches
                // only availableFields is still removed.
                foreach (SidebarFilterItem filter in SideBarFilters)
                {
                    if (((filter.HasValidMccpTableName && !availableMccpFields.Any(x => x.EqualsTableAndProperty(filter))) ||
                        (!filter.HasValidMccpTableName && !availableFields.Any(x => x.EqualsTableAndProperty(filter)))))
                    {
                        needsUpdate = true;
                        MissingFilters.Add(filter);
                    }
                }

                // Removal runs in a second loop because changing an ObservableCollection while a
                // foreach walks it throws InvalidOperationException.
                foreach (SidebarFilterItem item in MissingFilters)
                {
                    SideBarFilters.Remove(item);
                }

                if (needsUpdate)
                {
                    // The rewrite can change the stored format: if no remaining item carries MCCP
                    // data, a list that was stored as JSON is saved back in the ";;" form.
                    string TrimmedSidebarOption = SerializeFilters(SideBarFilters.ToList());
                    Settings.TortenexOptions.updateVodOption(IsSidebar ? Settings.TortenexOptions.SIDEBARFILTERS : Settings.TortenexOptions.LISTSCHEDULERFILTERS, TrimmedSidebarOption);
                }
            }

            return SideBarFilters;
        }

        /// <summary>
        /// Serializes filter.
        /// Note:
        ///   If there are mccp filters, SerializeV2 is used to keep mccp filters.
        /// </summary>
        public static string SerializeFilters(List<SidebarFilterItem> filters)
        {
            // If any MCCP filter exists, it should be stored in v2 format.
            if (filters.Any(x => x.MCCP.HasData))
            {
                return SerializeV2(filters);
            }
            else
            {
                return SerializeV3(filters);
            }
        }

        /// <summary>
        /// Each item supplies its own serializable form through GetFilterItemToSerialize2, and the
        /// whole list becomes one JSON array.
        /// </summary>
        protected static string SerializeV2(List<SidebarFilterItem> filters)
        {
            List<MySchedule.SchedulerSidebar.SerializableFilterItem> serializableFilters = new List<MySchedule.SchedulerSidebar.SerializableFilterItem>();

            foreach (SidebarFilterItem item in filters)
            {
                serializableFilters.Add(item.GetFilterItemToSerialize2());
            }

            return MySchedule.SchedulerSidebar.SidebarFilterSerialiation.ToWireJson(serializableFilters);
        }

        /// <summary>
        /// Sequelize special characters in filter into raw text.
        /// </summary>
        /// <example>
        ///   MyField ;; MyValueStartedWithSemiColon and containging ; character  --> AVPAPI String = "MyField__c^MyValueSemiColonStartedWithSemiColonAndContainging; character"
        /// </example>
        protected static string SerializeV3(List<SidebarFilterItem> filters)
        {
            // An empty result is stored as "", which DeserializeFilterItems reads back as no
            // filters.
            if (filters == null || filters.Count == 0)
            {
                return "";
            }

            // Items are joined with ";;", for example filters A and B give "A;;B", so
            // SidebarFilterItem.SerializeToVaultFormat must escape that sequence inside values.
            return string.Join(";;", filters.Select(f => SidebarFilterItem.SerializeToVaultFormat(f)));
        }
    }
}
