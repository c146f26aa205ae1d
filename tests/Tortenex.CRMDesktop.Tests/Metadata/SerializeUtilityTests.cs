/*
 * Checks that an object survives MetaSerialize and MetaDeserialize, that the JSON variant
 * round-trips too, and that text passed through CompassedDataAndToBase64String comes back
 * unchanged from DecompressBase64StringThatHasCompressedData.
 */
using SeltaVo.Metadata.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Metadata
{
    public class SerializeUtilityTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void MetaSerializeRoundTripsThroughGzipAndBase64()
        {
            var text = SerializeUtility.MetaSerialize(new Sample { Name = "Account", Count = 3 });
            var back = SerializeUtility.MetaDeserialize<Sample>(text);
            Assert.Equal("Account", back.Name);
            Assert.Equal(3, back.Count);

            var json = SerializeUtility.MetaSerializeJson(new Sample { Name = "Call", Count = 7 });
            Assert.Equal(7, SerializeUtility.MetaDeserializeJson<Sample>(json).Count);
        }

        [Fact]
        public void CompressedTextRoundTrips()
        {
            // The repeated words give the compressor something to shrink, yet only the round trip
            // is asserted, not the packed length.
            var packed = SerializeUtility.CompassedDataAndToBase64String("hello hello hello");
            Assert.Equal("hello hello hello", SerializeUtility.DecompressBase64StringThatHasCompressedData(packed));
        }
    }
}
