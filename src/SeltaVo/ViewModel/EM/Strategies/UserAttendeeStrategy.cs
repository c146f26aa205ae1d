/*
 * Supplies the user-specific attendee answers, drawing the title, identifier and address from the
 * user record. Users get no MCCP rows.
 */
using SeltaVo.Model;
using SeltaVo.Model.EM;

namespace SeltaVo.ViewModel.EM.Strategies
{
    public class UserAttendeeStrategy : IEMAttendeeStrategy
    {
        private MUser _user;

        public UserAttendeeStrategy(MUser user)
        {
            _user = user;
        }

        public string GetPageTitle()
        {
            // LastNameFirstName is used as it is, with no formatting added here.
            return _user.LastNameFirstName;
        }

        public string GetSpecialty()
        {
            return _user.user_identifier__v;
        }

        public string GetObjectName()
        {
            return "user__sys";
        }

        public string GetObjectId()
        {
            return _user.id;
        }

        public string GetApiObjectType()
        {
            return "users";
        }

        public string GetAttendeeField()
        {
            return "user__v";
        }

        public string GetAttendeeFieldsConfig(MEMEvent @event)
        {
            return @event.user_attendee_fields__v;
        }

        public SObject GetModel()
        {
            return _user;
        }

        /// <summary>
        /// Always returns exactly one entry holding address__v unchanged. Unlike the person
        /// version, a blank or null address is kept in the list.
        /// </summary>
        public List<string> GetAddresses()
        {
            return [_user.address__v];
        }

        /// <summary>
        /// Returns an empty list whatever the event.
        /// </summary>
        public List<EMAttendeeMccpRow> GetMccpData(MEMEvent @event)
        {
            return [];
        }
    }
}
