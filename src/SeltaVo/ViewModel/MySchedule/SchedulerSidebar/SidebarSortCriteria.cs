/*
 * Holds the object, field and direction used to sort the scheduler sidebar, and moves them between
 * three forms: this object, the compact "Object.Field::Direction" string kept on bookmarks, and
 * JSON stored under a vod option. GetFromVodOptions and SaveToVodOptions read and write the JSON,
 * while ParseSortDefinition and the sort_definition__v property convert the string form. A blank
 * stored value or blank string falls back to the account formatted-name ascending default.
 * OnDisplayConfigurationChanged ties the sort to the sidebar's display settings, resetting to and
 * saving that default when the two no longer fit.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.MySchedule.SchedulerSidebar
{
    [DebuggerDisplay("SidebarSortCriteria {ObjectName} -> {FieldName} Sort: {SortDirection}")]
    public class SidebarSortCriteria
    {

        /// <summary>
        /// Both labels are read from the message catalog once, when the type is first used, and
        /// every instance shares them.
        /// </summary>
        public static string AscendingLabel = MessageManager.getMessageCatalogWithDefault(
            "sort_a_to_z__v", "core2__v", "Ascending");
        public static string DescendingLabel = MessageManager.getMessageCatalogWithDefault(
            "sort_z_to_a__v", "core2__v", "Descending");

        #region Constructores, Cloning, Serialization, Parsers and static methods

        public string ObjectName { get; set; }
        public string FieldName { get; set; }
        public SidebarSortOrder SortDirection { get; set; }

        public SidebarSortCriteria(string objectName, string fieldName, SidebarSortOrder sortDirection)
        {
            ObjectName = objectName;
            FieldName = fieldName;
            SortDirection = sortDirection;
        }

        public SidebarSortCriteria Clone()
        {
            return new SidebarSortCriteria(ObjectName, FieldName, SortDirection);
        }

        /// <summary>
        /// Overwrites this instance in place rather than replacing it, so any holder of a reference
        /// sees the new values; a null source throws before any property changes.
        /// </summary>
        public void CopyFrom(SidebarSortCriteria other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            ObjectName = other.ObjectName;
            FieldName = other.FieldName;
            SortDirection = other.SortDirection;
        }

        /// <summary>
        /// Get the actual sort criteria from the vod options
        /// </summary>
        /// <returns></returns>
        public static SidebarSortCriteria GetFromVodOptions()
        {
            // A blank option or a JSON null gives the default; malformed JSON is not caught here,
            // so the deserializer's exception reaches the caller.
            var vodSortCriteria = TortenexOptions.getVodOption(TortenexOptions.SIDEBAR_SORT_CRITERIA);

            if (!string.IsNullOrWhiteSpace(vodSortCriteria))
            {
                // Since sort_definition__v is a public read-write property it is part of the
                // stored JSON, and on reading its setter re-parses it and overwrites the three
                // values the constructor received.
                var item = JsonConvert.DeserializeObject<SidebarSortCriteria>(vodSortCriteria);
                if (item != null)
                {
                    return item;
                }
            }
            return GetDefaultSortCriteria();
        }

        public void ResetToDefault()
        {
            // Same values as GetDefaultSortCriteria, but spelled out separately, so the two must
            // be changed together.
            ObjectName = "account__v";
            FieldName = "formatted_name__v";
            SortDirection = SidebarSortOrder.ASC;
        }

        public static SidebarSortCriteria GetDefaultSortCriteria()
            => new SidebarSortCriteria(
                "account__v",
                "formatted_name__v",
                SidebarSortOrder.ASC
            );

        public static void SaveToVodOptions(SidebarSortCriteria item)
        {
            // The JSON also carries the computed FormattedName and TranslatedSortOrder, which have
            // no setters and so are not read back.
            var model = JsonConvert.SerializeObject(item);
            TortenexOptions.updateVodOption(TortenexOptions.SIDEBAR_SORT_CRITERIA, model);
        }

        public string sort_definition__v
        {
            // For the default this gives "account__v.formatted_name__v::ASC"; the setter takes the
            // same shape and throws FormatException on a malformed one.
            get => $"{ObjectName}.{FieldName}::{SortDirection}";
            set => CopyFrom(ParseSortDefinition(value));
        }

        #endregion 

        #region Properties

        // Returns the name used to display the sort criteria in the sidebar.
        public string FormattedName => SidebarDisplayConfiguration.GetFormattedName(ObjectName, FieldName);

        // Returns the order used to display the sort criteria in the sidebar.
        public string TranslatedSortOrder
            => SortDirection == SidebarSortOrder.ASC
                ? AscendingLabel
                : DescendingLabel;

        #endregion

        #region Parser Methods

        /// <summary>
        /// Parses a sort definition string into a SidebarSortCriteria instance.
        /// Expected format: "ObjectApiName.FieldApiName::SortOrder"
        /// </summary>
        /// <param name="raw">The raw sort definition string</param>
        /// <returns>A new SidebarSortCriteria instance</returns>
        /// <exception cref="FormatException">Thrown when the format is invalid</exception>
        public static SidebarSortCriteria ParseSortDefinition(string raw)
        {
            // Blank or whitespace input returns the default rather than throwing.
            var item = GetDefaultSortCriteria();
            if (string.IsNullOrWhiteSpace(raw))
            {
                return item;
            }

            // A missing or repeated "::" gives a part count other than two and is rejected.
            var parts = raw.Split(new[] { "::" }, StringSplitOptions.None);
            if (parts.Length != 2)
            {
                throw new FormatException($"Sort segment '{raw}' must have exactly 2 parts (Object.Field::ASC|DESC).");
            }

            var (objectName, fieldName) = SplitObjectField(parts[0], raw);

            // Case and surrounding spaces are ignored, so "account__v.formatted_name__v :: asc"
            // yields ASC.
            if (!Enum.TryParse(parts[1].Trim(), true, out SidebarSortOrder direction))
            {
                throw new FormatException($"Invalid sort order '{parts[1]}' in segment '{raw}'. Expected ASC or DESC.");
            }

            item = new SidebarSortCriteria(objectName, fieldName, direction);
            return item;
        }

        private static (string objectName, string fieldName) SplitObjectField(string token, string fullSegment)
        {
            // Only the first dot splits, so "a.b.c" gives object "a" and field "b.c"; empty sides
            // such as ".x" are accepted after trimming.
            var dotIndex = token.IndexOf('.');
            if (dotIndex < 0)
            {
                throw new FormatException($"Expected 'Object.Field' in segment '{fullSegment}', got '{token}'.");
            }

            var obj = token.Substring(0, dotIndex).Trim();
            var field = token.Substring(dotIndex + 1).Trim();
            return (obj, field);
        }
        #endregion

        #region Display Configuration

        public SidebarDisplayConfiguration GetDisplayConfig()
        {
            // The MCCP configuration argument is null, so the returned configuration carries only
            // object and field.
            return new SidebarDisplayConfiguration(this.ObjectName, this.FieldName, null);
        }

        /// <summary>
        /// Handles changes in the sidebar display configuration.
        /// Reset the sidebar sort criteria if the display configuration has changed.
        /// </summary>
        public void OnDisplayConfigurationChanged(SidebarDisplayConfiguration sidebarDisplayConfiguration)
        {
            // The account formatted-name sort is kept under any display; any other sort survives
            // only if its object and field equal the new display's, otherwise it is reset and the
            // default is written to the vod option.
            if (this.ObjectName == "account__v" && this.FieldName == "formatted_name__v")
            {
                return;
            }
            var isAlreadyAccountOrChildAccount = this.ObjectName == sidebarDisplayConfiguration.ObjectApiName && this.FieldName == sidebarDisplayConfiguration.FieldApiName;
            if (isAlreadyAccountOrChildAccount)
            {
                return;
            }
            this.ResetToDefault();
            SaveToVodOptions(this);
        }

        #endregion
    }
}
