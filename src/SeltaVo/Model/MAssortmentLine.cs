/*
 * Assortment line record, tagged assortment_line__v, whose setters raise a change notification
 * only when the new value differs from the stored one. Lines order themselves by sorting__v and
 * then by section label through IComparable. Two shared static lines act as extra sections: an
 * "Others" section collapsed by default and a "Previously Added" section, both with an empty id.
 * Their labels are read from the metadata provider and the message catalog when the type's statics
 * are initialized, so both sources must be usable before the class is first touched.
 */
using System;
using SeltaVo.Settings;
namespace SeltaVo.Model
{
   public class MAssortmentLine : SObject, IComparable<MAssortmentLine>
    {
        public MAssortmentLine()
        {
            this.SObjName = "assortment_line__v";
        }

        /// <summary>
        /// Each setter compares against its backing field before assigning, so assigning the
        /// current value raises no notification.
        /// </summary>
        private string _assortment__v;
        private string _section_label__v;
        private string _product__v;
        private string _parent_section__v;
        /// <summary>
        /// Null means the line has no explicit position; CompareTo places such lines after every
        /// line that has one.
        /// </summary>
        private Int32? _sorting__v;
        private string _external_id__v;
        /// <summary>
        /// Defaults to false; among the code here, only SectionOther sets it to true.
        /// </summary>
        private Boolean _collapse_by_default__v;

        #region Public properties
        /// <summary>
        /// The string passed to RaisePropertyChanged must match the property name, since listeners
        /// identify the changed property by it.
        /// </summary>
        public string assortment__v
       {
            get { return _assortment__v; }
            set
            {
                if (_assortment__v != value)
                {
                    _assortment__v = value;
                    RaisePropertyChanged("assortment__v");
                }
            }
        }

        public string section_label__v
        {
            get { return _section_label__v; }
            set
            {
                if (_section_label__v != value)
                {
                    _section_label__v = value;
                    RaisePropertyChanged("section_label__v");
                }
            }
        }

        public string product__v
        {
            get { return _product__v; }
            set
            {
                if (_product__v != value)
                {
                    _product__v = value;
                    RaisePropertyChanged("product__v");
                }
            }
        }

        public string parent_section__v
        {
            get { return _parent_section__v; }
            set
            {
                if (_parent_section__v != value)
                {
                    _parent_section__v = value;
                    RaisePropertyChanged("parent_section__v");
                }
            }
        }

        public Int32? sorting__v
        {
            get { return _sorting__v; }
            set
            {
                // The lifted comparison treats null against 5 as different but null against null
                // as equal, so clearing an already empty value stays silent.
                if (_sorting__v != value)
                {
                    _sorting__v = value;
                    RaisePropertyChanged("sorting__v");
                }
            }
        }

        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        public Boolean collapse_by_default__v
        {
            get { return _collapse_by_default__v; }
            set
            {
                if (_collapse_by_default__v != value)
                {
                    _collapse_by_default__v = value;
                    RaisePropertyChanged("collapse_by_default__v");
                }
            }
        }
        #endregion

        /// <summary>
        /// Lines with a sorting__v value come before lines without one; ties, including both empty,
        /// fall back to section_label__v. With sorting 2 vs none the result is -1, and 3 vs 5 gives
        /// -2 or another negative. A null other throws; a null section_label__v sorts before any
        /// label.
        /// </summary>
        public int CompareTo(MAssortmentLine other)
        {
            // With no sorting here and 2 on the other line, this returns 1, putting this line
            // after the other.
            if (!this.sorting__v.HasValue && other.sorting__v.HasValue)
                return 1;
            if (this.sorting__v.HasValue && !other.sorting__v.HasValue)
                return -1;
            // When both values are null neither branch above returns, so control drops straight to
            // the label comparison.
            if (this.sorting__v.HasValue &&
                other.sorting__v.HasValue)
            {
                var result = this.sorting__v.Value.CompareTo(other.sorting__v.Value);
                if (result != 0)
                {
                    return result;
                }
            }
            // The two-argument string.Compare uses the current culture, so label order can vary
            // with the thread's culture settings.
            return string.Compare(this.section_label__v, other.section_label__v);
        }

        /// <summary>
        /// One shared instance; changing any of its properties is seen, and notified, everywhere it
        /// is used. The field definition is looked up twice, and "Others" is used when the lookup
        /// returns null.
        /// </summary>
        public static MAssortmentLine SectionOther = new MAssortmentLine()
        {
            id = string.Empty,
            section_label__v = SObject.GetMetadataProvider().GetFieldDefn("assortment__v", "all_others__v", true) == null
                    ? "Others"
                    : SObject.GetMetadataProvider().GetFieldDefn("assortment__v", "all_others__v", true).Label
            ,
            collapse_by_default__v = true
        };

        /// <summary>
        /// Leaves sorting__v null and collapse_by_default__v false, so against ordered lines it
        /// sorts last and starts expanded, unlike SectionOther.
        /// </summary>
        public static MAssortmentLine SectionPreviouslyAdded = new MAssortmentLine()
        {
            id = string.Empty,
            section_label__v = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_OM_PREVIOUSLY_ADDED, MessageCatalogConstants.MSG_CAT_ORDER_MANAGEMENT, "Previously Added")
        };
    }
}
