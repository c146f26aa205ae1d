using Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Metadata;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.View
{
    /// <summary>
    /// The call report page (DescribeCallPageConfig) sets its detailing and sample flags from the
    /// signals of the call layout's control sections: the codes must arrive as the signal types it
    /// tests, with their values.
    /// </summary>
    public class CallLayoutSignalsTests
    {
        private const string CallLayout = @"{
          ""objectTypeMapping"": { ""ot1"": ""call_layout"" },
          ""layouts"": [ { ""name"": ""call_layout"", ""sections"": [
            { ""type"": ""control"", ""controlName"": ""call_details_section__v"", ""title"": ""Detailing"", ""name"": ""d"",
              ""properties"": { ""sd"": ""true"", ""RD"": ""false"", ""htp"": ""true"" } },
            { ""type"": ""control"", ""controlName"": ""samples_section__v"", ""title"": ""Samples"", ""name"": ""s"",
              ""properties"": { ""nb"": ""true"", ""so"": ""true"", ""nslns"": ""false"" } } ] } ] }";

        [Fact]
        public void DetailingAndSampleSignalsArriveAsTheTypesTheCallPageReads()
        {
            var sections = new MetadataResponseDeserializer().DeserializeLayoutResult(CallLayout).Layouts.Single().Sections;

            var detailing = Assert.IsType<DescribeLayoutControlSection>(sections[0]);
            Assert.Equal(ControlSectionType.call_details_section__v, detailing.ControlSectionType);
            var detailingSignals = detailing.SectionSignals.ToDictionary(s => s.SectionSignalType, s => s.Value);
            Assert.True(detailingSignals[SectionSignalType.SignForDetails]);
            // Codes are matched without regard to case; a false value is kept as a false signal.
            Assert.False(detailingSignals[SectionSignalType.RequireDetails]);
            Assert.True(detailingSignals[SectionSignalType.HighlightTargetProducts]);

            var samples = Assert.IsType<DescribeLayoutControlSection>(sections[1]);
            var sampleSignals = samples.SectionSignals.ToDictionary(s => s.SectionSignalType, s => s.Value);
            Assert.True(sampleSignals[SectionSignalType.NoBRC]);
            Assert.True(sampleSignals[SectionSignalType.EnableSignature]);
            Assert.False(sampleSignals[SectionSignalType.NoSamplingLicenseNoSignature]);
        }
    }
}
