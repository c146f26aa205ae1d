/*
 * Names the object that pairs a country with an event configuration, with one field for each.
 */
namespace SeltaVo.Repository.EM
{
    public class EMEventConfigurationCountrySchema : GenericSchema
    {
        public const string name = "em_event_configuration_country__v";

        public const string fldCountry = "country__v";
        public const string fldEventConfiguration = "event_configuration__v";
    }
}
