/*
 * Tests VaultDataService against a local HTTP server. A query must be posted with the session and
 * describe headers. The returned rows must be converted by the field types in the query describe.
 * An answer with a FAILURE status or with no describe must give null, and an HTTP 500 must reach
 * the caller as HttpRequestException. Service builds the whole chain again for each test, reading
 * debug options through TempFolderFiles on a new, empty temp folder. The same class also checks
 * attachment metadata validation and the CONTAINS rewrite in ClmApiDataServiceShared.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models.Auth;
using Tortenex.CrmDesktop.Common.Models.Services;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using Newtonsoft.Json.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    public class VaultDataServiceTests
    {
        /// <summary>
        /// A session context that is always signed in. Its endpoint points at the local server, so
        /// every request the data service makes goes there, and its session id "session-42" is what
        /// later arrives as the Authorization header.
        /// </summary>
        private class SignedIn : SessionContextProvider
        {
            public SignedIn(string endPoint) => AuthContext = MelneDor.Common.Parameters.AuthContext.Create(
                endPoint, "session-42", "rep@vault.test", "user-1", endPoint, null, null, null, "vault-9");
            public override IAuthContext AuthContext { get; }
        }

        /// <summary>
        /// The queryDescribe fragment added to the server's answers. It types status__v as a
        /// picklist, active__v as a boolean, and two Number fields with scale 0 and scale 2; the
        /// assertions show scale 0 read back as a whole number and scale 2 as a double.
        /// </summary>
        private const string Describe = "\"queryDescribe\":{\"object\":{\"name\":\"account__v\"},\"fields\":[" +
            "{\"name\":\"id\",\"type\":\"ID\"},{\"name\":\"status__v\",\"type\":\"Picklist\"},{\"name\":\"active__v\",\"type\":\"Boolean\"}," +
            "{\"name\":\"visits__v\",\"type\":\"Number\",\"scale\":0},{\"name\":\"score__v\",\"type\":\"Number\",\"scale\":2}]}";

        private static VaultDataService Service(LocalHttpServer server)
        {
            var log = new LogWrapper();
            // The version "v25.1" given here ends up in the request path checked below as
            // /api/v25.1/query.
            var settings = new AuthSettings("auth", "api", "v25.1", "S256", "https://login.test/", new AppSettingsService(log),
                new MelneDor.Common.Parameters.DebugOptionsFromFile.DebugOptionsProvider(
                    new MelneDor.Common.Parameters.DebugOptionsFromFile.DebugOptionsRepo(TempFolderFiles.In(TempFolderFiles.NewFolder()), log),
                    log, new MelneDor.Common.Parameters.DebugOptionsFromFile.DebugOptionsDefaultValues(),
                    new ProtocolRegistryService(log, typeof(VaultDataServiceTests).Assembly, "k", "v", "l")));
            // The endpoint is the server's base URL plus "/api", which is why the posted path
            // starts with /api.
            return new VaultDataService(new VaultDataQuery(new SignedIn(server.BaseUrl + "/api"), settings, log), log);
        }

        [Fact]
        public async Task AQueryIsPostedToTheVaultAndItsValuesAreTypedByTheDescribe()
        {
            // The status WARNING still yields records, unlike the FAILURE case in the theory
            // below. Row A1 carries extra__v, which the describe does not list; row A2 has an
            // empty picklist array and a null boolean.
            using var server = new LocalHttpServer(r => (200, "{\"responseStatus\":\"WARNING\",\"responseDetails\":{},\"data\":[" +
                "{\"id\":\"A1\",\"status__v\":[\"active__v\"],\"active__v\":true,\"visits__v\":5000000000,\"score__v\":4.5,\"extra__v\":\"x\"}," +
                "{\"id\":\"A2\",\"status__v\":[],\"active__v\":null,\"visits__v\":12,\"score__v\":1}]," + Describe + "}"));

            // The '&' and the quotes in the query check that the text reaches the server unchanged
            // after form encoding.
            var result = await Service(server).QueryAsync("SELECT id FROM account__v WHERE name__v = 'A&B'");

            var request = server.Requests.Single();
            Assert.Equal("POST", request.Method);
            Assert.Equal("/api/v25.1/query", request.PathAndQuery);
            Assert.Equal("session-42", request.Headers["Authorization"]);
            Assert.Equal("true", request.Headers["X-VaultAPI-DescribeQuery"]);
            // The query travels form-encoded in the body under the key "q"; ParseQueryString
            // decodes it, so the '&' must come back as one character.
            Assert.Equal("SELECT id FROM account__v WHERE name__v = 'A&B'", HttpUtility.ParseQueryString(request.Body)["q"]);

            var first = (JObject)result.Records[0];
            // A picklist arrives as an array; the single value ["active__v"] is reduced to the
            // plain string.
            Assert.Equal("active__v", first["status__v"]);
            Assert.Equal(JTokenType.Boolean, first["active__v"].Type);
            // 5000000000 is larger than int.MaxValue, so a scale-0 Number has to be held as a long
            // to keep its value.
            Assert.Equal(5000000000L, (long)first["visits__v"]);
            Assert.Equal(4.5, (double)first["score__v"]);
            // A field missing from the describe is dropped from the record, so the indexer finds
            // no property.
            Assert.Null(first["extra__v"]);
            var second = (JObject)result.Records[1];
            // An empty picklist array removes the property altogether. A JSON null, by contrast,
            // is kept as a Null token, as the next line shows.
            Assert.Null(second["status__v"]);
            Assert.Equal(JTokenType.Null, second["active__v"].Type);
            Assert.Equal(12, (int)second["visits__v"]);
        }

        /// <summary>
        /// Two ways to get no result: a FAILURE status even when a describe is present, or a
        /// SUCCESS answer that has no queryDescribe.
        /// </summary>
        [Theory]
        [InlineData("{\"responseStatus\":\"FAILURE\",\"responseDetails\":{},\"data\":[]," + Describe + "}")]
        [InlineData("{\"responseStatus\":\"SUCCESS\",\"responseDetails\":{},\"data\":[]}")]
        public async Task AFailedOrUndescribedAnswerGivesNoResult(string answer)
        {
            using var server = new LocalHttpServer(r => (200, answer));
            Assert.Null(await Service(server).QueryAsync("SELECT id FROM account__v"));
        }

        [Fact]
        public void AttachmentsMustBeSmallTextAndLocalQueriesTakeInForContains()
        {
            AttachmentFieldValidationResult Check(string obj, string field, string mime, long size) =>
                ClmApiDataServiceShared.ValidateAttachmentFieldMeta(obj, new AttachmentFieldMetadata { FieldName = field, MimeType = mime, FileSize = size });
            // The MIME type is matched without regard to case, and a size exactly at MAX_FILE_SIZE
            // passes; the next line shows one byte more gives OverMaxSize.
            Assert.Equal(AttachmentFieldValidationResult.NoErrors, Check("call2__v", "notes__v", "TEXT/PLAIN", ClmApiDataServiceShared.MAX_FILE_SIZE));
            Assert.Equal(AttachmentFieldValidationResult.OverMaxSize, Check("call2__v", "notes__v", "image/png", ClmApiDataServiceShared.MAX_FILE_SIZE + 1));
            // A null MIME type counts as the wrong type, not as unknown or allowed.
            Assert.Equal(AttachmentFieldValidationResult.WrongFileType, Check("call2__v", "notes__v", null, 1));
            // On approved_document__v the email_html_file__v field accepts only text/html, so the
            // text/plain type that passes on call2__v is rejected here.
            Assert.Equal(AttachmentFieldValidationResult.NoErrors, Check("approved_document__v", "email_html_file__v", "text/html", 1));
            Assert.Equal(AttachmentFieldValidationResult.WrongFileType, Check("approved_document__v", "email_html_file__v", "text/plain", 1));

            // CONTAINS is replaced in either letter case and with any spacing before the
            // parenthesis, always producing "IN " followed by a single space.
            Assert.Equal("SELECT id FROM a WHERE id IN ('1') AND b IN ('2')",
                ClmApiDataServiceShared.EnsureSQLNotation("SELECT id FROM a WHERE id CONTAINS  ('1') AND b contains('2')"));
        }

        [Fact]
        public async Task AnHttpErrorReachesTheCaller()
        {
            // A 500 status is not turned into a null result; the exception surfaces to the caller.
            using var server = new LocalHttpServer(r => (500, "{}"));
            await Assert.ThrowsAsync<HttpRequestException>(() => Service(server).QueryAsync("SELECT id FROM account__v"));
        }
    }
}
