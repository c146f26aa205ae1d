/*
 * Links an event configuration to a country and is bound to em_event_configuration_country__v. The
 * interface exposes the two link fields under plainer names.
 */
namespace SeltaVo.Model.EM
{
    public interface IEMEventConfigurationCountry : IEMObjectResponding
    {
        string EventConfigId { get; }
        
        string CountryId { get; }
    }

    public class MEMEventConfigurationCountry : MEMObject, IEMEventConfigurationCountry
    {
        public MEMEventConfigurationCountry() : base()
        {
            SObjName = "em_event_configuration_country__v";
        }

        #region Event Configuration Country
        /// <summary>
        /// Neither link field has an initializer, so EventConfigId and CountryId read null until
        /// they are set.
        /// </summary>
        private string _event_configuration__v;
        public string event_configuration__v
        {
            get => _event_configuration__v;

            set => base.SetProperty(ref _event_configuration__v, value);
        }

        private string _country__v;
        public string country__v
        {
            get => _country__v;
            set => base.SetProperty(ref _country__v, value);
        }
        #endregion


        public string EventConfigId => event_configuration__v;

        public string CountryId => country__v;

    }
}
