/*
 * Pairs a country code with a display label and a mapped value; ToString returns Label so list
 * controls display the label.
 */
namespace SeltaVo.Utils
{
    public class NetworkCountryCodeMapping
    {
        public string MappedValue { get; set; }

        public string CountryCode { get; set; }

        public string Label { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }
}
