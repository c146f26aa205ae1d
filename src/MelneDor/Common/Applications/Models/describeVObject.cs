/*
 * Holds a VObjectName with CRC and Data strings; no logic or checks.
 */
namespace MelneDor.Common.Applications.Models
{
    public class DescribeVObject
    {
        public string VObjectName { get; set; }
        public string CRC { get; set; }
        public string Data { get; set; }
    }
}
