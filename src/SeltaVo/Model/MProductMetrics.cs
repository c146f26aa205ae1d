/*
 * Holds one product-metrics record (SObjName "product_metrics__v") as change-notifying properties,
 * along with a per-field log of edits. AddModifiedField writes each edit to the log as string
 * tuples. When the same field is edited more than once, it keeps the first original value, so the
 * entry always runs from the value before the first edit to the latest one. IsChanged reports a
 * change when the inherited flag is set or the log has any entry. initDefaultValues fills metadata
 * defaults, but only on new records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Localization;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Globalization;

namespace SeltaVo.Model
{
    public class MProductMetrics : SObject
    {
        private String _account__v;
        private String _awareness__c;
        private String _selling_Stage__c;
        /// <summary>
        /// Unlike the other fields this one is typed Object, so the != check in its setter compares
        /// references: a boxed value equal in content to the stored one still counts as a change
        /// and raises the notification.
        /// </summary>
        private Object _movement__c;
        private String _products__v;
        private String _segment__c;
        private String _location__v;
        private String _location_child__v;
        private String _location_parent__v;
        private String _detail_group__v;

        public MProductMetrics()
        {
            // SObjName is the object name that initDefaultValues passes to the metadata describe
            // lookup.
            SObjName = "product_metrics__v";
        }

        #region String utility functions

        /// <summary>
        /// Each tuple is (field name, original value as string, new value as string). There is at
        /// most one entry per field name, because AddModifiedField removes any earlier entry before
        /// it adds a new one.
        /// </summary>
        public List<Tuple<String, String, String>> ModifiedFields = new List<Tuple<String, String, String>>();
        public void AddModifiedField(String fieldName, Object originalValue, Object newValue)
        {
            // Carries the first original value forward. Example: a field edited A→B logs (f, A,
            // B); a later edit B→C finds that entry, takes "A" as originalValue, removes the entry
            // and adds (f, A, C).
            for (int i = 0; i < ModifiedFields.Count; i++)
            {
                if (ModifiedFields[i].Item1.Equals(fieldName))
                {
                    originalValue = ModifiedFields[i].Item2;
                    ModifiedFields.Remove(ModifiedFields[i]);
                    // Stopping at the first match is enough, since the log never holds two entries
                    // for one name.
                    break;
                }
            }
            // A null definition, for example for a field unknown to the metadata, sends the values
            // down the plain ToString branch.
            Field field = MetadataProvider.GetFieldDefn("product_metrics__v", fieldName, true);

            // Only LongText fields are formatted through ValueFormatterAPI with the invariant
            // culture; every other type is stored via ToString.
            ISet<FieldType> _restTypes = new HashSet<FieldType>()
                {
                    FieldType.LongText
                };

            if (field != null && _restTypes.Contains(field.Type))
            {
                // A carried-forward original value is already a string from the earlier entry, so
                // in this branch it is formatted again from that string rather than from the raw
                // value.
                ModifiedFields.Add(new Tuple<String, String, String>(fieldName, originalValue != null ? ValueFormatterAPI.ValueToString(originalValue, field, System.Globalization.CultureInfo.InvariantCulture, false) : null, ValueFormatterAPI.ValueToString(newValue, field, System.Globalization.CultureInfo.InvariantCulture, false)));
            }
            else
            {
                // A null original or new value becomes a null string.
                ModifiedFields.Add(new Tuple<String, String, String>(fieldName, originalValue != null ? originalValue.ToString() : null, newValue != null ? newValue.ToString() : null));
            }
        }

        #endregion

        #region
        public String account__v
        {
            get { return _account__v; }
            // Like every setter here, it raises RaisePropertyChanged only when the value differs;
            // for strings != compares content, so assigning an equal string raises nothing.
            set { if (_account__v != value) { _account__v = value; RaisePropertyChanged("account__v"); } }
        }
        public String Awareness__c
        {
            get { return _awareness__c; }
            set { if (_awareness__c != value) { _awareness__c = value; RaisePropertyChanged("Awareness__c"); } }
        }
        public String Selling_Stage__c
        {
            get { return _selling_Stage__c; }
            set { if (_selling_Stage__c != value) { _selling_Stage__c = value; RaisePropertyChanged("Selling_Stage__c"); } }
        }
        public Object Movement__c
        {
            get { return _movement__c; }
            set { if (_movement__c != value) { _movement__c = value; RaisePropertyChanged("Movement__c"); } }
        }
        public String products__v
        {
            get { return _products__v; }
            set { if (_products__v != value) { _products__v = value; RaisePropertyChanged("products__v"); } }
        }
        public String Segment__c
        {
            get { return _segment__c; }
            set { if (_segment__c != value) { _segment__c = value; RaisePropertyChanged("Segment__c"); } }
        }
        public String location__v
        {
            get { return _location__v; }
            set { if (_location__v != value) { _location__v = value; RaisePropertyChanged("location__v"); } }
        }
        public String location_child__v
        {
            get { return _location_child__v; }
            set { if (_location_child__v != value) { _location_child__v = value; RaisePropertyChanged("location_child__v"); } }
        }
        public String location_parent__v
        {
            get { return _location_parent__v; }
            set { if (_location_parent__v != value) { _location_parent__v = value; RaisePropertyChanged("location_parent__v"); } }
        }
        public String detail_group__v
        {
            get { return _detail_group__v; }
            set { if (_detail_group__v != value) { _detail_group__v = value; RaisePropertyChanged("detail_group__v"); } }
        }
        #endregion

        /// <summary>
        /// Returns true if the inherited IsChanged_vod flag is set or any field edit is logged;
        /// otherwise it returns the flag, which is false at that point.
        /// </summary>
        public bool IsChanged()
        {
            if(this.IsChanged_vod)
            {
                return true;
            }

            if(ModifiedFields.Count > 0)
            {
                return true;
            }

            return this.IsChanged_vod;
        }

        /// <summary>
        /// Does nothing unless the object describe is found and the record is new. Lookup fields
        /// are always skipped. With onlySetIfFieldValueIsNull true, only fields whose current value
        /// is null receive a default, so values already entered are kept.
        /// </summary>
        public override void initDefaultValues(bool onlySetIfFieldValueIsNull = false)
        {
            DescribeObjectResult describeResult = MetadataProvider.GetDescribeObjectResult(SObjName);
            if (describeResult != null && IsNew_vod)
            {
                foreach (Field field in describeResult.Fields)
                {
                    if (field?.Type != FieldType.Lookup && (!onlySetIfFieldValueIsNull || GetValue(field.Name) == null))
                    {
                        SetFieldDefaultValue(field, false);
                    }
                }
            }
        }
    }
}
