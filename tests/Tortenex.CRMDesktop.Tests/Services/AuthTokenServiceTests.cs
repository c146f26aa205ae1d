/*
 * Checks AuthTokenService after Initialize has been given a domain and a user name. A blank token
 * leaves the cached token in place. A domain that is not an absolute URI leaves the service
 * uninitialized, so later credential calls return null or false. Deleting for the current user
 * clears cached tokens except the types listed as kept.
 */
using MelneDor.Common.Applications;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Services.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Services
{
    public class AuthTokenServiceTests
    {
        [Fact]
        public async Task AccessTokenIsKeptInMemoryOnlyAndABlankTokenChangesNothing()
        {
            var service = new AuthTokenService(new LogWrapper());
            service.Initialize("https://vault.test/api", "ann");

            Assert.True(await service.StoreCredentialAsync(CredentialType.AccessToken, "a1"));
            // A whitespace-only token is still reported as stored, yet the cached a1 is kept.
            Assert.True(await service.StoreCredentialAsync(CredentialType.AccessToken, " "));

            Assert.True(service.IsInitialized);
            Assert.Equal("a1", service.AccessToken);
            // A refresh token that was never stored reads as an empty string, not null.
            Assert.Equal(string.Empty, service.RefreshToken);
        }

        [Fact]
        public async Task DomainThatIsNoAbsoluteUriLeavesTheServiceUninitialized()
        {
            var service = new AuthTokenService(new LogWrapper());
            // A bare host without a scheme is not accepted as the domain.
            service.Initialize("vault.test", "ann");

            Assert.False(service.IsInitialized);
            Assert.Null(await service.RetrieveCredentialAsync(CredentialType.RefreshToken));
            Assert.False(await service.CheckRefreshTokenAsync());
            Assert.False(await service.DeleteAndRevokeForCurrentUser());
        }

        [Fact]
        public async Task DeleteForCurrentUserForgetsStoredTokensButKeepsSkippedOnes()
        {
            var service = new AuthTokenService(new LogWrapper());
            service.Initialize("https://vault.test", "ann");
            // Cached in memory before the credential store is written; whether that write succeeds
            // depends on the machine, so only the cache is looked at.
            await service.StoreCredentialAsync(CredentialType.RefreshToken, "r1");
            await service.StoreCredentialAsync(CredentialType.DeviceId, "d1");

            // DeviceId is passed as a type to keep, so the refresh token is cleared while d1
            // stays.
            Assert.True(await service.DeleteAndRevokeForCurrentUser(new[] { CredentialType.DeviceId }));

            Assert.Equal(string.Empty, service.RefreshToken);
            Assert.Equal("d1", service.DeviceId);
        }
    }
}
