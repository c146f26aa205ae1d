/*
 * Exercises HTMLReportDownloader end to end without a network. The constructor creates a temp
 * folder and a SQLite database, fakes the metadata, REST caller, content-name and device-id
 * services, and installs them in a process-wide Autofac service locator. It then swaps the private
 * handler of HttpClientInstanceAuth.Instance for Answering and seeds attachment__sys with two
 * files of record R1. Answering logs each requested attachment id and returns a body built from
 * that id, so the test can check both the files on disk and how many fetches happened. Dispose
 * restores the handler, closes the database and removes the folder.
 */
using System.Net;
using System.Net.Http;
using System.Reflection;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.Sync;
using SeltaVo.Sync.Vault;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// HTMLReportDownloader: the report attachments named by id are read from attachment__sys (a
    /// temp-folder SQLite database) and fetched through the shared auth client, whose handler here
    /// answers each attachment with its own content, into one folder per report record.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class HtmlReportDownloadTests : IDisposable
    {
        /// <summary>
        /// HttpClient derives from HttpMessageInvoker, so setting this private field on the shared
        /// instance sends every request through Answering. If the runtime has no field by this
        /// name, GetField returns null and the first GetValue or SetValue throws.
        /// </summary>
        private static readonly FieldInfo Handler = typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-reports-").FullName;
        private readonly CommonFolderPathProvider _folders;
        private readonly DbConnectionProvider _db;
        /// <summary>
        /// Field initializers run before the constructor body, so the real handler is captured
        /// before it is replaced. Dispose puts it back for the other classes in the collection.
        /// </summary>
        private readonly object _originalHandler = Handler.GetValue(HttpClientInstanceAuth.Instance);
        /// <summary>
        /// Answering locks this list before adding to it, because sends could arrive on several
        /// threads at once.
        /// </summary>
        private readonly List<string> _requests = new List<string>();

        public HtmlReportDownloadTests()
        {
            _folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(_folders);
            // One list drives both the describe fields and the table columns. Only size__sys is
            // typed Number in the describe; every column is TEXT in the table.
            string[] names = { "attachment_id__sys", "file_name__sys", "object_record_id__sys", "object_name__sys", "format__sys", "md5checksum__sys", "size__sys" };
            var describe = new DescribeObjectResult
            {
                Fields = names.Select(n => new Field { Name = n, Type = n == "size__sys" ? FieldType.Number : FieldType.String }).ToArray(),
            };
            // The fake answers by member name, and get_Version is the property getter. The request
            // builder takes the HTTP method from argument 0 and the URL from argument 1.
            var caller = Fake<ICommFuncCallerEx>.Create(
                ("GetRestApiBaseUrl", _ => "https://vault.test"),
                ("ConstructRestApiRequestFromUrl", a => new HttpRequestMessage((HttpMethod)a[0], (string)a[1])),
                ("get_Version", _ => "24.1"));
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            // Returns the seven-field describe for attachment__sys only, and null for any other
            // object name.
            builder.RegisterInstance(Fake<IMetadataProvider>.Create(("GetDescribeObjectResult", a => (string)a[0] == "attachment__sys" ? describe : null)).Service).As<IMetadataProvider>();
            builder.RegisterInstance(caller.Service).As<ICommFuncCallerEx>();
            builder.RegisterInstance(Fake<IContentNameProvider>.Create().Service).As<IContentNameProvider>();
            builder.RegisterInstance(Fake<IAutoSyncDownloadWebApiClient>.Create(("GetDeviceIDAsync", _ => Task.FromResult("device-1"))).Service).As<IAutoSyncDownloadWebApiClient>();
            var locator = new AutofacServiceLocator(builder.Build());
            // The locator is global. The Collection attribute keeps classes that replace it from
            // running in parallel.
            ServiceLocator.SetLocatorProvider(() => locator);
            Handler.SetValue(HttpClientInstanceAuth.Instance, new Answering(this));

            _db.SqliteConn.Execute("CREATE TABLE attachment__sys (id TEXT PRIMARY KEY, IsChanged_vod TEXT, IsNew_vod TEXT, IsDeleted TEXT, " +
                string.Join(", ", names.Select(n => n + " TEXT")) + ")");
            // Both attachments belong to record R1 of html_report__v, so they must land in the
            // same record folder. format, md5 checksum and the change flags stay null.
            _db.SqliteConn.Execute("INSERT INTO attachment__sys (id, attachment_id__sys, file_name__sys, object_record_id__sys, object_name__sys, size__sys) VALUES " +
                "('A1', 'A1', 'index.html', 'R1', 'html_report__v', '10'), ('A2', 'A2', 'chart.js', 'R1', 'html_report__v', '20')");
        }

        public void Dispose()
        {
            Handler.SetValue(HttpClientInstanceAuth.Instance, _originalHandler);
            _db.SqliteConn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private sealed class Answering(HtmlReportDownloadTests test) : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The handler reads the id from the attachmentId query parameter. A request
                // without that parameter would be logged and answered as null.
                string id = System.Web.HttpUtility.ParseQueryString(request.RequestUri.Query)["attachmentId"];
                lock (test._requests) test._requests.Add(id);
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("content of " + id) });
            }
        }

        [Fact]
        public async Task Two_reports_of_one_record_downloaded_one_after_the_other_are_both_kept()
        {
            var downloader = new HTMLReportDownloader();

            // Two separate calls check that the second download into R1's folder leaves the first
            // file in place.
            await downloader.DownloadHTMLReportsFromIds(new List<string> { "A1" });
            await downloader.DownloadHTMLReportsFromIds(new List<string> { "A2" });

            string record = Path.Combine(_folders.HtmlReportsFolder, "R1");
            Assert.Equal("content of A1", File.ReadAllText(Path.Combine(record, "index.html")));
            Assert.Equal("content of A2", File.ReadAllText(Path.Combine(record, "chart.js")));
            // Both markers stand, so the next sync fetches neither again.
            await downloader.DownloadHTMLReportsFromIds(new List<string> { "A1", "A2" });
            // Only the first two calls reach the server. Requesting A1 and A2 a second time adds
            // nothing to the log.
            Assert.Equal(new[] { "A1", "A2" }, _requests);
        }
    }
}
