/*
 * Checks that NitroMessageParser.Parse does not report a received sync timestamp when a data block
 * in the answer has a row it cannot read. The constructor sets up a real folder provider and
 * connection provider over a temp folder and installs them as the global service locator. The
 * parser's own collaborators are empty fakes. Dispose releases the connection provider before
 * deleting the folder.
 */
using System.Text;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Auth;
using SeltaVo.Service;
using SeltaVo.Sync.Nitro;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The Nitro sync answer parser (NitroMessageParser.Parse) over a nitro database in a temp folder.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class NitroParseTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-nitro-").FullName;
        private readonly DbConnectionProvider _db;

        public NitroParseTests()
        {
            var folders = new CommonFolderPathProvider { BaseFolder = _folder };
            _db = new DbConnectionProvider(folders);
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            _db.Dispose();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        [Fact]
        public void A_data_block_whose_rows_cannot_be_read_keeps_the_sync_timestamp_from_advancing()
        {
            var parser = new NitroMessageParser(Fake<ICommFuncCallerEx>.Create().Service, Fake<IActivityLogWrapper>.Create().Service,
                Fake<INitroDbRepository>.Create().Service);
            // The row lacks the header's second column.
            var answer = ":DATABEGIN:sales__c:SYNC\nid,amount\nS1\n:DATAEND:\n:LastUpdTs:2026-12-01T08:00:00Z\n";

            // The answer is read through a StreamReader over its UTF-8 bytes, as if it came off
            // the network.
            parser.Parse(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(answer))), false);

            // A LastUpdTs line is present, yet ReceivedTimestamp stays false because the block
            // before it failed.
            Assert.False(parser.ReceivedTimestamp);
        }
    }
}
