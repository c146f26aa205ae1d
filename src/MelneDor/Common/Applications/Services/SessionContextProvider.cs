/*
 * Exposes session contexts built empty through ParametersBase.CreateEmpty and derives Username and
 * VaultId from the auth context's RestApiParams, giving null wherever any link in that chain is
 * null.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Parameters;

namespace MelneDor.Common.Applications.Services
{
	public class SessionContextProvider
	{
		public virtual IAuthContext AuthContext { get; } = ParametersBase.CreateEmpty<AuthContext>();
		public virtual IMeetingContext MeetingContext { get; } = ParametersBase.CreateEmpty<MeetingContext>();
		public virtual string Username => AuthContext?.RestApiParams?.VaultUsername;
		public virtual string VaultId => AuthContext?.RestApiParams?.VaultId;
	}
}
