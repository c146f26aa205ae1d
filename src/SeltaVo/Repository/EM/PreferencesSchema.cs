/*
 * Names the preferences object and its fields for event country configuration and user.
 */
namespace SeltaVo.Repository.EM
{
    public class PreferencesSchema : GenericSchema
    {
        public const string name = "preferences__v";

        public const string fldEventCountryConfig = "event_country_config__v";
        public const string fldUser = "user__v";
    }
}
