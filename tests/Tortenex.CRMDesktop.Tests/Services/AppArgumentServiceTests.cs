/*
 * Feeds raw launch arguments to AppArgumentService and checks what it parses from them: a session
 * context from launch links, a custom app action from Engage or ClmMedia links, and an activation
 * target from the host name. Links without the needed parameters must give false together with
 * SessionContext.Invalid, a null action or Unknown. CleanSessionInformation replaces token and
 * endpoint values in a link with the parameter names before the link is shown elsewhere.
 */
using DataModelsShared.RemoteMeeting;
using MelneDor.Common.Applications.Models.Core;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.CustomAppActions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Models.Core;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    /// <summary>
    /// The launch arguments (deep links) turned into a session, a custom action or an activation
    /// target by AppArgumentService.
    /// </summary>
    public class AppArgumentServiceTests
    {
        /// <summary>
        /// One service instance, built with a real log wrapper, serves every test in this class.
        /// </summary>
        private readonly AppArgumentService _service = new AppArgumentService(new LogWrapper());

        /// <summary>
        /// Each raw string is wrapped as an argument at position 0.
        /// </summary>
        private static ParsedAppArgument Arg(string raw) => new ParsedAppArgument(0, raw);

        [Fact]
        public void MeetingLaunchLinkBecomesSessionContext()
        {
            // The query parameters fill the contexts: uid is the user id, msu and mcr the server
            // address and context root, and m, c, v, p and r the meeting ids, call id and
            // password.
            var ok = _service.TryParseSessionContext(
                Arg("com.tortenex.vaultcrm://launch?m=M1&u=jane&uid=U1&b=https%3A%2F%2Fapi.example&t=S1&msu=https%3A%2F%2Fmc.example&mcr=root&c=C1&v=V1&p=pw&r=R1"),
                out var context);

            Assert.True(ok);
            Assert.Equal("U1", context.AuthContext.VaultUserId);
            // The percent-encoded server address comes back decoded.
            Assert.Equal("https://mc.example", context.AuthContext.MCServerURL);
            Assert.Equal("root", context.AuthContext.MCContextRoot);
            Assert.Equal(("M1", "C1", "V1", "pw", "R1"),
                (context.MeetingContext.MeetingId, context.MeetingContext.CallId, context.MeetingContext.RemoteMeetingId,
                 context.MeetingContext.Password, context.MeetingContext.TortenexMeetingId));
        }

        [Fact]
        public void JoinLinkKeepsAPasswordAndUserNameWithLinkCharacters()
        {
            // The password and user name hold &, =, +, # and %, all of which have meaning in a
            // query string.
            var link = ParsedAppArgumentCollection.FromJoinMeetingRequest(new JoinMeetingRequest
            {
                TortenexMeetingId = "R1", MeetingId = "M1", Password = "p&w=1+2#%", ObjectId = "C1", UserId = "U1", UserName = "jane+crm@example.com", RemoteMeetingId = "V1",
            });

            // The launch link is read at position 1 of the built collection, and every value is
            // expected back exactly as it was given.
            Assert.True(_service.TryParseSessionContext(link.GetArgAt(1), out var context));
            Assert.Equal(("p&w=1+2#%", "jane+crm@example.com", "V1"),
                (context.MeetingContext.Password, context.AuthContext.RestApiParams.VaultUsername, context.MeetingContext.RemoteMeetingId));
        }

        [Theory]
        [InlineData("com.tortenex.vaultcrm://launch?m=M1&u=jane&access_token=A")] // neither session token nor user id
        [InlineData("com.tortenex.vaultcrm://launch")] // no parameters
        [InlineData("--squirrel-firstrun")] // not an activation link
        public void LinkWithoutCredentialsGivesInvalidSession(string raw)
        {
            // On failure the out value is the shared SessionContext.Invalid instance, not null.
            Assert.False(_service.TryParseSessionContext(Arg(raw), out var context));
            Assert.Same(SessionContext.Invalid, context);
            // A null argument also gives false, with no exception thrown.
            Assert.False(_service.TryParseSessionContext(null, out _));
        }

        [Fact]
        public void EngageLinkBecomesEngageActionWithUndecodedUserId()
        {
            // %2B is decoded once by the query string; the action's user id is not decoded a second
            // time, so the '+' stays.
            Assert.True(_service.TryParseCustomAppAction(Arg("com.tortenex.vaultcrm://Engage?Action=start&uid=a%2Bb"), out var action));

            var engage = Assert.IsType<EngageCustomAppAction>(action);
            // The target comes from the host, and the lowercase start still maps to the Start
            // command.
            Assert.Equal(CustomAppActionTarget.Engage, engage.CustomAppActionTarget);
            Assert.Equal(CustomAppActionCommand.Start, engage.CustomAppActionAction);
            Assert.Equal("a+b", engage.UserId);
        }

        [Fact]
        public void ClmMediaLinkBecomesClmMediaAction()
        {
            Assert.True(_service.TryParseCustomAppAction(
                Arg("com.tortenex.vaultcrm://ClmMedia?Action=View&uid=U1&ClmUrl=https%3A%2F%2Fclm.example&ClmMediaContextId=X&ClmPresentationContext=P"),
                out var action));

            var media = Assert.IsType<ClmMediaCustomAppAction>(action);
            // The ClmMedia host gives its own action type carrying the View command and the user
            // id.
            Assert.Equal((CustomAppActionTarget.ClmMedia, CustomAppActionCommand.View, "U1"),
                (media.CustomAppActionTarget, media.CustomAppActionAction, media.UserId));
        }

        [Theory]
        [InlineData("com.tortenex.vaultcrm://Engage?Action=Jump&uid=U1")] // unknown command
        [InlineData("com.tortenex.vaultcrm://MediaLibrary?Action=View")] // a target with no action built for it
        [InlineData("com.tortenex.vaultcrm://launch?uid=U1")] // not a custom action link
        public void OtherLinksGiveNoCustomAction(string raw)
        {
            // Every rejected link gives false and leaves the action null.
            Assert.False(_service.TryParseCustomAppAction(Arg(raw), out var action));
            Assert.Null(action);
        }

        [Fact]
        public void ActivationTargetIsReadFromHost()
        {
            Assert.True(_service.TryParseActivationAction(Arg("com.tortenex.vaultcrm://MSAuthSuccess?state=1"), out var target));
            // The host name alone picks the target; the query is not needed for it.
            Assert.Equal(AppActivationTarget.MSAuthSuccess, target);

            Assert.False(_service.TryParseActivationAction(Arg("com.tortenex.vaultcrm://Elsewhere?state=1"), out _));
            Assert.False(_service.TryParseActivationAction(null, out target));
            // A null argument gives false and sets the target to Unknown.
            Assert.Equal(AppActivationTarget.Unknown, target);
        }

        [Fact]
        public void CleaningHidesTokensButKeepsOtherParameters()
        {
            var cleaned = AppArgumentService.CleanSessionInformation(
                "com.tortenex.vaultcrm://launch/?m=M1&t=SECRET&e=https://vault&access_token=AT&refresh_token=RT&p=");

            // The t, e, access_token and refresh_token values are each replaced by their
            // parameter's name; m keeps its value and the empty p stays empty.
            Assert.Equal("com.tortenex.vaultcrm://launch/?m=M1&t=t&e=e&access_token=access_token&refresh_token=refresh_token&p=", cleaned);
        }
    }
}
