/*
 * XmlSerializer types for a related list. RelatedList carries a label, name, row limit, field and
 * sobject name, its columns and its sort entries. Each column names a field, format and label, and
 * each sort entry names a column and an ascending flag. Every XML-bound property reads and writes
 * one private field.
 */
using System.Xml.Serialization;

namespace SeltaVo.Metadata
{
    public class RelatedList
    {
        private RelatedListColumn[] columnsField;
        private bool customField;
        private string fieldField;
        private string labelField;
        private int limitRowsField;
        private string nameField;
        private string sobjectField;
        private RelatedListSort[] sortField;

        /// <summary>
        /// columns and sort are unwrapped arrays. Each item is its own columns or sort element
        /// directly inside the list, in array order, and the array is null when none appear.
        /// </summary>
        [System.Xml.Serialization.XmlElement("columns")]
        public RelatedListColumn[] columns
        {
            get
            {
                return this.columnsField;
            }
            set
            {
                this.columnsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("custom")]
        public bool custom
        {
            get
            {
                return this.customField;
            }
            set
            {
                this.customField = value;
            }
        }

        /// <summary>
        /// XmlElement without a name uses the property name, so this maps to an element called
        /// field, and IsNullable writes a null as xsi:nil. sobject follows the same pattern.
        /// </summary>
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public string field
        {
            get
            {
                return this.fieldField;
            }
            set
            {
                this.fieldField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("label")]
        public string label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                this.labelField = value;
            }
        }

        /// <summary>
        /// An int attribute: it reads as 0 when absent, and its XML value must parse as an integer
        /// or deserialization fails.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("limit-rows")]
        public int limitRows
        {
            get
            {
                return this.limitRowsField;
            }
            set
            {
                this.limitRowsField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("name")]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public string sobject
        {
            get
            {
                return this.sobjectField;
            }
            set
            {
                this.sobjectField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("sort")]
        public RelatedListSort[] sort
        {
            get
            {
                return this.sortField;
            }
            set
            {
                this.sortField = value;
            }
        }
    }

    public class RelatedListColumn
    {
        private string fieldField;
        private string formatField;
        private string labelField;
        private string nameField;
        /// <summary>
        /// isRequired is internal, and XmlSerializer only handles public members, so it is never
        /// written to or read from XML. It starts false, and only code in the same assembly can set
        /// it.
        /// </summary>
        internal bool isRequired = false;

        /// <summary>
        /// Like RelatedList.field, the element name field comes from the property name, and nulls
        /// are written as nil; format behaves the same way.
        /// </summary>
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public string field
        {
            get
            {
                return this.fieldField;
            }
            set
            {
                this.fieldField = value;
            }
        }

        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public string format
        {
            get
            {
                return this.formatField;
            }
            set
            {
                this.formatField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("label")]
        public string label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                this.labelField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("name")]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }

    public class RelatedListSort
    {
        private bool ascendingField;
        private string columnField;

        /// <summary>
        /// ascending is an attribute, so a sort entry without it reads as false.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ascending")]
        public bool ascending
        {
            get
            {
                return this.ascendingField;
            }
            set
            {
                this.ascendingField = value;
            }
        }

        /// <summary>
        /// column holds a plain string, not a reference to a RelatedListColumn; nothing here checks
        /// it against the columns array.
        /// </summary>
        [System.Xml.Serialization.XmlElement("column")]
        public string column
        {
            get
            {
                return this.columnField;
            }
            set
            {
                this.columnField = value;
            }
        }
    }
}
