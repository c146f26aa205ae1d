/*
 * Turns metadata JSON text into describe-object and describe-layout models; the class holds no
 * state. Object results go through Json.NET in a single call. Layout results are parsed by hand:
 * the root's objectTypeMapping dictionary becomes ObjectTypeMapping entries, and each element of
 * layouts goes through DeserializeLayout. DeserializeLayout in turn sends each section to
 * DeserializeLayoutSection, which picks a section model from the section's "type" string.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Metadata;
using Metadata.SeltaVo.Metadata.Utilities;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Metadata
{
    public class MetadataResponseDeserializer
    {
        public DescribeObjectResult DeserializeObjectResult(string data)
        {
            // Each enum converter is given a fallback value, default FieldType and
            // ControlSectionType.None. A null deserialization result throws, with the raw text in
            // the message.
            return JsonConvert.DeserializeObject<DescribeObjectResult>(data,
                new EnumWithErrorHandlingJsonConverter<FieldType>(default(FieldType)),
                new EnumWithErrorHandlingJsonConverter<ControlSectionType>(ControlSectionType.None)) ?? throw new System.Exception($"failed to parse {data} to DescribeObjectResult");
        }

        public DescribeLayoutResult DeserializeLayoutResult(string data)
        {
            var res = new DescribeLayoutResult();

            var obj = JObject.Parse(data);

            // Parse object type to layout mappings
            if (obj.TryGetValue("objectTypeMapping", out var typeNode))
            {
                // When the key is missing, or maps to an empty object, ObjectTypeMappings is left
                // as the new DescribeLayoutResult set it. Example: {"abc":"main"} yields one
                // mapping with ObjectTypeId "abc" and LayoutName "main".
                var mappings = typeNode.ToObject<Dictionary<string, string>>();
                if (mappings != null && mappings.Any())
                {
                    res.ObjectTypeMappings = mappings.Select(kvp => new ObjectTypeMapping
                    { 
                        ObjectTypeId = kvp.Key,
                        LayoutName = kvp.Value
                    }).ToArray();
                }
            }

            if (obj.TryGetValue("layouts", out var layoutArr))
            {
                // Layouts is assigned only when "layouts" is present, and order follows the JSON
                // array.
                res.Layouts = layoutArr.Children().Select(DeserializeLayout).ToArray();
            }

            return res;
        }

        public DescribeLayout DeserializeLayout(JToken node)
        {
            // A missing name becomes an empty string, and missing sections, actions or layoutRules
            // become empty arrays, so the layout never carries null collections from absent keys.
            // The JSON key "layoutRules" fills Rules.
            var res = new DescribeLayout
            {
                Name = node.Value<string>("name") ?? string.Empty,
                Sections = node["sections"]?.Children().Select(DeserializeLayoutSection).ToArray() ?? System.Array.Empty<DescribeLayoutSection>(),
                Actions = node["actions"]?.ToObject<DescribeLayoutAction[]>() ?? System.Array.Empty<DescribeLayoutAction>(),
                Rules = node["layoutRules"]?.ToObject<DescribeLayoutRule[]>() ?? System.Array.Empty<DescribeLayoutRule>()
            };

            return res;
        }

        public DescribeLayoutSection DeserializeLayoutSection(JToken node)
        {
            DescribeLayoutSection? layoutSection = null;
            // A missing type becomes an empty string, which matches no branch below and so ends in
            // the exception at the bottom.
            var type = node.Value<string>("type") ?? string.Empty;
            if (type.IsSameAs("control"))
            {
                var controlSectionType = ControlSectionType.None;
                // A missing or unparsable controlName leaves the section type at None instead of
                // failing.
                if (System.Enum.TryParse(node.Value<string>("controlName"), out ControlSectionType typ))
                {
                    controlSectionType = typ;
                }
                var controlSection = new DescribeLayoutControlSection(controlSectionType, node.Value<string>("title"), node.Value<string>("name"));
                var properties = node["properties"];
                if (properties != null)
                {
                    // Declared once outside the loop and passed as out, so a failed translation
                    // leaves it at its default.
                    SectionSignalType signalType = default;
                    // Only JProperty children are read, so properties is expected to be a JSON
                    // object; other token kinds are skipped.
                    foreach (JProperty prop in properties.Children().OfType<JProperty>())
                    {
                        if (prop.Name.IsSameAs("sectionkey"))
                        {
                            controlSection.SectionKey = prop.ToObject<string>();
                        }
                        else if (prop.Name.IsSameAs("fieldnames"))
                        {
                            // prop.First is the property's value, read as a string array.
                            controlSection.FieldNames = prop.First?.ToObject<string[]>();
                        }
                        else
                        {
                            // A property becomes a signal only when its name translates and its
                            // value parses as a boolean. A non-boolean value, or a name with no
                            // translation, falls through to a generic property instead. Example:
                            // "true" gives a signal with value true, while "yes" is kept as a
                            // property.
                            if (SectionSignalTranslator.TryTranslate(prop.Name, out signalType) && bool.TryParse(prop.Value.ToString(), out bool signalValue))
                            {
                                controlSection.SectionSignals.Add(new DescribeLayoutSectionSignal(signalType, signalValue));
                            }
                            else
                            {
                                // The property keeps its name and its value as text.
                                controlSection.SectionProperties.Add(new DescribeLayoutSectionProperty(prop.Name, prop.Value.ToString(), prop.Type));
                            }
                        }
                    }
                }
                layoutSection = controlSection;
            }
            else if (type.IsSameAs("related_object"))
            {
                // Related-object sections bind directly through Json.NET; a null result throws.
                layoutSection = node.ToObject<DescribeLayoutRelatedObjectSection>() ?? throw new System.Exception($"failed to parse {node} to DescribeLayoutRelatedObjectSection");
            }
            else if(type.IsSameAs("detail"))
            {
                layoutSection = node.ToObject<DescribeLayoutDetailSection>() ?? throw new System.Exception($"failed to parse {node} to DescribeLayoutDetailSection");
            }
            else if(type.IsSameAs("attachment"))
            {
                // Attachment sections always get attachments_section__v, whatever controlName
                // says.
                layoutSection =new DescribeLayoutAttachmentSection(ControlSectionType.attachments_section__v, node.Value<string>("title"), node.Value<string>("name"));
            }

            // Records the section's position among its siblings in the sections array. Example:
            // the third section gets InitialIndex 2.
            if(layoutSection != null && node.Parent != null && node.Parent.Children().Contains(node))
            {
                layoutSection.InitialIndex = node.Parent.Children().IndexOf(node);
            }

            // A type that matches no branch throws, naming the type.
            return layoutSection ?? throw new System.Exception($"failed to parse {node}. Unknown type {type}");
        }
    }
}
