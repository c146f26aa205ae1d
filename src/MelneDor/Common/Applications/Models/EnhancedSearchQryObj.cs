/*
 * Plain holder of nine settable string properties with no logic; the property names keep their
 * lowercase, field-style spelling, such as name__v and presDesc.
 */
namespace MelneDor.Common.Applications.Models
{
    public class EnhancedSearchQryObj
    {
        public string id { get; set; }

        public string name__v { get; set; }

        public string presDesc { get; set; }

        public string presProd { get; set; }

        public string presKeyWords { get; set; }

        public string keyMsgName { get; set; }

        public string keyMsgDesc { get; set; }

        public string keyMsgKeywords { get; set; }

        public string keyMsgProd { get; set; }
    }
}
