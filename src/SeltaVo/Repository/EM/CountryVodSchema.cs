/*
 * Names the country object and its two-letter code and name fields.
 */
namespace SeltaVo.Repository.EM
{
    public class CountryVodSchema: GenericSchema
    {
        public const string name = "vcountry__v";

        public const string fldAlpha2Code = "alpha_2_code__v";
        public const string fldCountryName = "country_name__v";
    }
}
