/*
 * Holds an object name and a list of field names; the list is created with each instance and only
 * its contents can change.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SeltaVo.Metadata
{
    public class DescribeSearchLayout
    {
        public string SObjectName
        {
            get; set;
        }

        public List<string> Fields
        {
            get
            {
                return _fields;
            }
        }

        private List<string> _fields = new List<string>();
    }
}
