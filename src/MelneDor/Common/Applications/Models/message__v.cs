/*
 * SObject record shape for a message, with category, text, language and active fields all kept as
 * strings, including active__v.
 */
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    public class message__v : SObject
    {
        public string category__v { get; set; }
        public string text__v { get; set; }
        public string language__v { get; set; }
        public string user_language_code__v { get; set; }
        public string active__v { get; set; }
        public string message_language__v { get; set; }
    }
}
