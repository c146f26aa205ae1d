/*
 * SObject record holding a presentation reference and a template reference as strings, with
 * SObjName set in the constructor.
 */
using Newtonsoft.Json;
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    public class message_template_content__v : SObject
    {
        public message_template_content__v()
        {
            SObjName = "message_template_content__v";
        }

        public string clm_presentation__v { get; set; }
        public string message_template__v { get; set; }
    }
}
