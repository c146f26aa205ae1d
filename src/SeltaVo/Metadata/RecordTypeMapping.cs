/*
 * XmlSerializer types describing which layout and picklist values apply to a record type.
 * RecordTypeMapping holds flags, ids and a name, plus one PicklistForRecordType entry per
 * picklist; each entry pairs a picklist name with its PicklistEntry values. Each property reads
 * and writes one private field.
 */
using System.Xml.Serialization;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.Metadata
{
    public class PicklistForRecordType
    {
        private string picklistNameField;
        private PicklistEntry[] picklistValuesField;

        [System.Xml.Serialization.XmlElement("picklist-name")]
        public string picklistName
        {
            get
            {
                return this.picklistNameField;
            }
            set
            {
                this.picklistNameField = value;
            }
        }

        /// <summary>
        /// Each value is its own picklist-values element, in sequence with no wrapper around them;
        /// if none are present, the array is left null.
        /// </summary>
        [System.Xml.Serialization.XmlElement("picklist-values", IsNullable = true)]
        public PicklistEntry[] picklistValues
        {
            get
            {
                return this.picklistValuesField;
            }
            set
            {
                this.picklistValuesField = value;
            }
        }
    }

    public class RecordTypeMapping
    {
        private bool availableField;
        private bool defaultRecordTypeMappingField;
        private string layoutIdField;
        private string nameField;
        private PicklistForRecordType[] picklistsForRecordTypeField;
        private string recordTypeIdField;

        /// <summary>
        /// available and default-record-type-mapping are XML attributes, and each reads as false
        /// when absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("available")]
        public bool available
        {
            get
            {
                return this.availableField;
            }
            set
            {
                this.availableField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("default-record-type-mapping")]
        public bool defaultRecordTypeMapping
        {
            get
            {
                return this.defaultRecordTypeMappingField;
            }
            set
            {
                this.defaultRecordTypeMappingField = value;
            }
        }

        /// <summary>
        /// layoutId and name are not nullable, so a null value is left out of the output.
        /// </summary>
        [System.Xml.Serialization.XmlElement("layout-id")]
        public string layoutId
        {
            get
            {
                return this.layoutIdField;
            }
            set
            {
                this.layoutIdField = value;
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

        /// <summary>
        /// One picklists-for-record-type element per picklist, repeated directly inside the
        /// mapping; their order in the XML is their order in the array.
        /// </summary>
        [System.Xml.Serialization.XmlElement("picklists-for-record-type", IsNullable = true)]
        public PicklistForRecordType[] picklistsForRecordType
        {
            get
            {
                return this.picklistsForRecordTypeField;
            }
            set
            {
                this.picklistsForRecordTypeField = value;
            }
        }

        /// <summary>
        /// recordTypeId may be null; IsNullable writes a null as an xsi:nil element instead of
        /// omitting it.
        /// </summary>
        [System.Xml.Serialization.XmlElement("record-type-id", IsNullable = true)]
        public string recordTypeId
        {
            get
            {
                return this.recordTypeIdField;
            }
            set
            {
                this.recordTypeIdField = value;
            }
        }
    }
}
