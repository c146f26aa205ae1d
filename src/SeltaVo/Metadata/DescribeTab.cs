/*
 * Describes one tab for XmlSerializer. Each public property maps to a hyphenated XML element,
 * except custom, which is an attribute, and each property reads and writes its own private backing
 * field.
 */
using System.Xml.Serialization;

namespace SeltaVo.Metadata
{
    public class DescribeTab
    {
        private bool customField;
        private string iconUrlField;
        private string labelField;
        private string miniIconUrlField;
        private string sobjectNameField;
        private string urlField;

        /// <summary>
        /// Because custom is an attribute, it reads as false when the attribute is absent from the
        /// XML.
        /// </summary>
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
        /// IsNullable = true makes XmlSerializer write a null value as an element marked xsi:nil
        /// instead of leaving the element out. mini-icon-url, sobject-name and url follow the same
        /// rule.
        /// </summary>
        [System.Xml.Serialization.XmlElement("icon-url", IsNullable = true)]
        public string iconUrl
        {
            get
            {
                return this.iconUrlField;
            }
            set
            {
                this.iconUrlField = value;
            }
        }

        /// <summary>
        /// Without IsNullable, a null label is omitted when serializing, and it stays null when the
        /// element is missing on read.
        /// </summary>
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

        [System.Xml.Serialization.XmlElement("mini-icon-url", IsNullable = true)]
        public string miniIconUrl
        {
            get
            {
                return this.miniIconUrlField;
            }
            set
            {
                this.miniIconUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("sobject-name", IsNullable = true)]
        public string sobjectName
        {
            get
            {
                return this.sobjectNameField;
            }
            set
            {
                this.sobjectNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElement("url", IsNullable = true)]
        public string url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }
    }
}
