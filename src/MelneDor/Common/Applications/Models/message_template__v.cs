/*
 * SObject record for a message template holding text, language and status, whose constructor sets
 * SObjName to the record type name.
 */
using Newtonsoft.Json;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    public class message_template__v : SObject
    {
        public message_template__v()
        {
            SObjName = "message_template__v";
        }

        public string message_template_text__v { get; set; }
        public string language__v { get; set; }
        public string message_template_status__v { get; set; }
    }
}
