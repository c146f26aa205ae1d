/*
 * Pairs an authentication context with a meeting context in one session object whose two
 * references are set once in the constructor, and offers two shared ready-made sessions built from
 * the empty and the invalid parameter objects.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Parameters;

namespace MelneDor.Common.Applications.Models.Core
{
    public class SessionContext : ISessionContext
    {
        public IAuthContext AuthContext { get; }

        public IMeetingContext MeetingContext { get; }

        public SessionContext(IAuthContext authContext, IMeetingContext meetingContext)
        {
            AuthContext = authContext;
            MeetingContext = meetingContext;
        }

        /// <summary>
        /// Built once when the class is first used; every reader gets this same instance.
        /// </summary>
        public static SessionContext Empty { get; } = new SessionContext(ParametersBase.CreateEmpty<MelneDor.Common.Parameters.AuthContext>(), ParametersBase.CreateEmpty<MelneDor.Common.Parameters.MeetingContext>());

        public static SessionContext Invalid { get; } = new SessionContext(ParametersBase.CreateInvalid<MelneDor.Common.Parameters.AuthContext>(), ParametersBase.CreateInvalid<MelneDor.Common.Parameters.MeetingContext>());
    }
}
