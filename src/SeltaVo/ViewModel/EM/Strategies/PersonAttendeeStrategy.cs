/*
 * Supplies the person-specific attendee answers, taking the title and up to two addresses straight
 * from the person record. Persons have no identifier and no MCCP rows.
 */
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.ConnectedMode;

namespace SeltaVo.ViewModel.EM.Strategies
{
    public class PersonAttendeeStrategy : IEMAttendeeStrategy
    {
        private MPerson _person;

        public PersonAttendeeStrategy(MPerson person)
        {
            _person = person;
        }

        public string GetPageTitle()
        {
            // Produces "Last, First". A null part becomes empty in C# concatenation, so the comma
            // stays: a null last name with first name Ann gives ", Ann".
            return _person.last_name__sys + ", " + _person.first_name__sys;
        }

        public string GetSpecialty()
        {
            return string.Empty;
        }

        public string GetObjectName()
        {
            return "person__sys";
        }

        public string GetObjectId()
        {
            return _person.id;
        }

        public string GetApiObjectType()
        {
            return "persons";
        }

        public string GetAttendeeField()
        {
            return "person__v";
        }

        public string GetAttendeeFieldsConfig(MEMEvent @event)
        {
            return @event.contact_attendee_fields__v;
        }

        public SObject GetModel()
        {
            return _person;
        }

        /// <summary>
        /// Formats the primary and secondary address sets, each without a second street line, and
        /// resolves the country codes first.
        /// </summary>
        public List<string> GetAddresses()
        {
            string primaryAddressFormat = MAddress.FormatAddress(
                    _person.primary_street__v, string.Empty,
                    _person.primary_city__v, _person.primary_state_province__v,
                    _person.primary_zip_code__v, EMUtils.ResolveCountryCode(_person.primary_country__v), "person__sys", "primary_state_province__v");

            string secondaryAddressFormat = MAddress.FormatAddress(
                    _person.secondary_street__v, string.Empty,
                    _person.secondary_city__v, _person.secondary_state_province__v,
                    _person.secondary_zip_code__v, EMUtils.ResolveCountryCode(_person.secondary_country__v), "person__sys", "secondary_state_province__v");

            string[] addresses = [primaryAddressFormat, secondaryAddressFormat];
            // Drops blank strings, so the list holds zero, one or two entries in
            // primary-then-secondary order.
            return addresses.Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
        }

        /// <summary>
        /// Returns an empty list for any event, the same result the account version gives when it
        /// exits early.
        /// </summary>
        public List<EMAttendeeMccpRow> GetMccpData(MEMEvent @event)
        {
            return [];
        }
    }
}
