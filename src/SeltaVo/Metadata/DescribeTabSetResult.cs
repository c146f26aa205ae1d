/*
 * Root of a tab-set description that XmlSerializer reads and writes under the element
 * describe-tab-set-result. It holds the set's label, logo, namespace and selected flag, and its
 * tabs as DescribeTab items.
 */
using System.Xml.Serialization;

namespace SeltaVo.Metadata
{
    [System.Xml.Serialization.XmlRoot("describe-tab-set-result")]
    public class DescribeTabSetResult
    {
        private string labelField;
        private string logoUrlField;
        private string namespaceField;
        private bool selectedField;
        private DescribeTab[] tabsField;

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

        [System.Xml.Serialization.XmlElement("logo-url", IsNullable = true)]
        public string logoUrl
        {
            get
            {
                return this.logoUrlField;
            }
            set
            {
                this.logoUrlField = value;
            }
        }

        /// <summary>
        /// The @ prefix lets the C# keyword namespace serve as the property name; the XML element
        /// is still called namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElement("namespace", IsNullable = true)]
        public string @namespace
        {
            get
            {
                return this.namespaceField;
            }
            set
            {
                this.namespaceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("selected")]
        public bool selected
        {
            get
            {
                return this.selectedField;
            }
            set
            {
                this.selectedField = value;
            }
        }

        /// <summary>
        /// XmlElement on an array means there is no wrapper element. Each tab appears as its own
        /// repeated tabs element directly under the root, and if none appear the array stays null
        /// after reading.
        /// </summary>
        [System.Xml.Serialization.XmlElement("tabs")]
        public DescribeTab[] tabs
        {
            get
            {
                return this.tabsField;
            }
            set
            {
                this.tabsField = value;
            }
        }
    }
}
