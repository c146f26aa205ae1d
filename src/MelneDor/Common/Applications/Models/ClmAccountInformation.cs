/*
 * Settable account and object-type ids plus a dictionary of init parameters that starts null; no
 * logic or validation.
 */
using System.Collections.Generic;

namespace MelneDor.Common.Applications.Models
{
    public class ClmAccountInformation
    {
        public string AccountId { get; set; }
        public string AccountObjectTypeId { get; set; }
        public string CallObjectTypeId { get; set; }
        public Dictionary<string, object> InitParameters { get; set; } 
    }
}
