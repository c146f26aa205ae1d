/*
 * Holds a `product_map__v` record that ties an object and dependent field to a controlling detail
 * product or group. It carries the allowed picklist values as one semicolon-separated string. That
 * string is parsed on demand into a cached set, which is dropped whenever the string changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    public class MProductMap : SObject
    {
        private string _available_picklist_values__v;
        /// <summary>
        /// This caches the parsed set. Null means it must be rebuilt on the next read.
        /// </summary>
        private HashSet<string> _availablePicklistValues;
        public MProductMap()
        {
            SObjName = "product_map__v";
        }

        public string available_picklist_values__v
        {
            get => _available_picklist_values__v;
            set
            {
                // The cache is cleared only when `SetProperty` reports a change, so setting the
                // same text keeps the current set.
                if (SetProperty(ref _available_picklist_values__v, value))
                {
                    _availablePicklistValues = null;
                }
            }
        }

        public string object__v { get; set; }
        public string dependent_field__v { get; set; }
        public string controlling_detail_product__v { get; set; }
        public string controlling_detail_group__v { get; set; }

        /// <summary>
        /// "a;b;a" gives {"a","b"}, and null or empty gives an empty set. The parts are not
        /// trimmed, so "a; b" keeps " b" and "a;" adds an empty entry. The returned set is the
        /// cached instance, so edits to it persist until the string changes.
        /// </summary>
        public HashSet<string> AvailablePicklistValues => _availablePicklistValues ??=
            string.IsNullOrEmpty(available_picklist_values__v)
                ? new HashSet<string>()
                : available_picklist_values__v.Split(';').ToHashSet();
    }
}
