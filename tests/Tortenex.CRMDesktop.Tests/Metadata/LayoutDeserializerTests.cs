/*
 * Runs MetadataResponseDeserializer over a small layout JSON. Object type ids must map to layout
 * names. A control section must split its properties into boolean signals, plain properties and
 * its section key, and an attachment section must be given its control type. A section type the
 * deserializer does not know must make it throw.
 */
using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Metadata
{
    public class LayoutDeserializerTests
    {
        /// <summary>
        /// The control section's properties mix "ana" with a true value, "anp" with the non-boolean
        /// value "maybe", a plain "color" and "sectionKey"; the second section is an attachment
        /// section.
        /// </summary>
        private const string Layout = @"{
          ""objectTypeMapping"": { ""ot1"": ""main_layout"" },
          ""layouts"": [ { ""name"": ""main_layout"", ""sections"": [
            { ""type"": ""control"", ""controlName"": ""addresses_section__v"", ""title"": ""Addresses"", ""name"": ""a"",
              ""properties"": { ""ana"": ""true"", ""anp"": ""maybe"", ""color"": ""red"", ""sectionKey"": ""k1"" } },
            { ""type"": ""attachment"", ""title"": ""Files"", ""name"": ""f"" } ] } ] }";

        [Fact]
        public void ControlSectionsKeepSignalsApartFromPlainPropertiesAndAttachmentsGetTheirType()
        {
            var result = new MetadataResponseDeserializer().DeserializeLayoutResult(Layout);

            Assert.Equal("main_layout", result.ObjectTypeMappings.Single(m => m.ObjectTypeId == "ot1").LayoutName);
            var sections = result.Layouts.Single().Sections;

            var control = Assert.IsType<DescribeLayoutControlSection>(sections[0]);
            Assert.Equal(ControlSectionType.addresses_section__v, control.ControlSectionType);
            var signal = Assert.Single(control.SectionSignals);
            // Only "ana" becomes a signal, because its value parses as a boolean; here that signal
            // is AddNewAddress with the value true.
            Assert.Equal(SectionSignalType.AddNewAddress, signal.SectionSignalType);
            Assert.True(signal.Value);
            // A signal code whose value is not a boolean stays a plain property.
            Assert.Equal(new[] { "anp", "color" }, control.SectionProperties.Select(p => p.Name));
            // sectionKey is taken out of the properties into SectionKey, which is why it is
            // missing from the list above.
            Assert.Equal("k1", control.SectionKey);

            var attachments = Assert.IsType<DescribeLayoutAttachmentSection>(sections[1]);
            Assert.Equal(ControlSectionType.attachments_section__v, attachments.ControlSectionType);
            // The attachment section, second in the list, gets InitialIndex 1.
            Assert.Equal(1, attachments.InitialIndex);
        }

        [Fact]
        public void UnknownSectionTypeFailsTheParse()
        {
            // "chart" matches no section class, so deserializing it throws instead of yielding a
            // section.
            var node = Newtonsoft.Json.Linq.JToken.Parse(@"{ ""type"": ""chart"" }");
            Assert.ThrowsAny<Exception>(() => new MetadataResponseDeserializer().DeserializeLayoutSection(node));
        }
    }
}
