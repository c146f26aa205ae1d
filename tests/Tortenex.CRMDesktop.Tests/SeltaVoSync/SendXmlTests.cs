/*
 * Checks the XML that CommFunc.BuildMobileComm writes to a stream, and one attachment insert
 * written by CommFuncAttachment.WriteInsertXmlTransaction. The constructor creates the program's
 * own locking connection by reflection and registers fakes in the global locator, including a
 * database provider that returns that same connection and a fixed last-sync timestamp. The helpers
 * Record, Order and Consent build the transactions. Build writes the message, rewinds the stream
 * and parses it, so each test can assert both the XML and the returned MobileCommunication.
 * Dispose closes the connection and deletes the temp folder.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Service;
using SeltaVo.Sync;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoSync
{
    /// <summary>
    /// The mobile communication XML that the send paths post (CommFunc.BuildMobileComm): one group per
    /// plain record, inserts and updates told apart, and the job id the server polls.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class SendXmlTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-sendxml-").FullName;
        private readonly SQLiteConnection _conn;

        public SendXmlTests()
        {
            // The program's own SQLiteConnectionWithLock (sqlite-net has one of the same name), which the orders write through.
            _conn = (SQLiteConnection)Activator.CreateInstance(typeof(CommFunc).Assembly.GetType("SQLite.SQLiteConnectionWithLock"),
                new SQLiteConnectionString(Path.Combine(_folder, "send.db"), false), null);
            var builder = new ContainerBuilder();
            // This timestamp is expected to reappear unchanged as the LastSyncTs attribute of the
            // root element.
            builder.RegisterInstance(Fake<IMetadataDbService>.Create(("GetLastSyncTimestamp", _ => "2026-12-01T08:00:00.000Z")).Service).As<IMetadataDbService>();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            // The provider hands out the same connection the tests pass in directly, so both paths
            // share one database.
            builder.RegisterInstance(Fake<IDbConnectionProvider>.Create(("get_SqliteConn", _ => _conn)).Service).As<IDbConnectionProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public void Dispose()
        {
            _conn.Close();
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static ObjectSync Record(string id, bool isNew)
        {
            // Flags are strings. IsNew_vod decides insert or update, and every record is marked
            // changed.
            var o = new ObjectSync { SObjectType = "product_metric__v" };
            o.Data["id"] = id;
            o.Data["IsNew_vod"] = isNew ? "true" : "false";
            o.Data["IsChanged_vod"] = "true";
            return o;
        }

        private (XElement Root, MobileCommunication Comm) Build(MobileTransactionContext context)
        {
            using var stream = new MemoryStream();
            var comm = CommFunc.BuildMobileComm(_conn, stream, context, isAutoSend: false);
            // BuildMobileComm leaves the stream at its end. Without rewinding, XDocument.Load
            // would read nothing and throw.
            stream.Position = 0;
            return (XDocument.Load(stream).Root, comm);
        }

        [Fact]
        public void Each_record_is_its_own_group_sent_as_insert_or_update_under_the_job_id()
        {
            var context = new MobileTransactionContext { GroupId = "g1" };
            context.OtherObjects.AddRange(new[] { Record("PM-NEW", true), Record("PM-OLD", false) });

            var (root, comm) = Build(context);

            Assert.Equal("2026-12-01T08:00:00.000Z", (string)root.Attribute("LastSyncTs"));
            Assert.True(comm.OfflineGeneratedJobId);    // no job yet: a local one until the server gives one
            Assert.Equal(comm.JobId, (string)root.Attribute("JobId"));
            Assert.Equal(new[] { "PM-NEW I", "PM-OLD U" }, root.Elements("MOBILE_TRANSACTIONS")
                .Select(g => (string)g.Attribute("id") + " " + (string)g.Element("MOBILE_TRANSACTION").Attribute("action")));
            Assert.Equal(new[] { "PM-NEW", "PM-OLD" }, comm.TransactionGroups.Select(g => g.TransactionId));

            // Setting JobId on the same context and building again makes the message carry that
            // id, and OfflineGeneratedJobId turns false.
            context.JobId = "job-7";
            (root, comm) = Build(context);
            Assert.False(comm.OfflineGeneratedJobId);
            Assert.Equal("job-7", (string)root.Attribute("JobId"));
        }

        private static OrderObject Order(string id, bool withIsNewFlag)
        {
            // The parent transaction is also the first entry of Transactions, so the order's group
            // lists it as a transaction.
            var order = new OrderObject { ParentTransaction = new MTransaction("order__v") { TransactionId = id } };
            order.ParentTransaction.Data["id"] = id;
            // Leaving the flag out yields an order row without IsNew_vod.
            if (withIsNewFlag) order.ParentTransaction.Data["IsNew_vod"] = "true";
            order.Transactions.Add(order.ParentTransaction);
            return order;
        }

        [Fact]
        public void An_order_that_fails_part_way_is_left_out_and_the_next_order_stays_a_group_of_its_own()
        {
            // An order row without its is-new flag: WriteOrderDetails fails after the order's group is opened.
            var context = new MobileTransactionContext { GroupId = "g1" };
            context.OrderTransactions.AddRange(new[] { Order("O-1", false), Order("O-2", true) });
            context.OtherObjects.Add(Record("PM-NEW", true));

            var groups = Build(context).Root.Elements("MOBILE_TRANSACTIONS").ToList();

            // O-1 is missing entirely, and the other record's group comes before O-2's group.
            Assert.Equal(new[] { "PM-NEW", "O-2" }, groups.Select(g => (string)g.Attribute("id")));
            // O-2's group holds exactly one transaction, its parent, sent as an insert.
            Assert.Equal("O-2 I", groups[1].Elements("MOBILE_TRANSACTION").Select(t => (string)t.Attribute("id") + " " + (string)t.Attribute("action")).Single());
        }

        private static ObjectSync Consent(string id, string field = null, string value = null)
        {
            // Every consent built here is new. Only the optional field links it to another
            // consent.
            var o = new ObjectSync { SObjectType = "multichannel_consent__v", TransactionId = id };
            o.Data["id"] = id;
            o.Data["IsNew_vod"] = "true";
            if (field != null) o.Data[field] = value;
            return o;
        }

        [Fact]
        public void Consents_that_name_the_same_related_consent_send_it_once()
        {
            // No parent in the message: the two consents are grouped by the one related consent.
            var context = new MobileTransactionContext { GroupId = "g1" };
            // MC-T names a capture transaction, SE-GONE, that is not in the message. MC-A and MC-B
            // both name MC-T as related.
            context.OtherObjects.AddRange(new[] { Consent("MC-T", "consent_capture_transaction_id__v", "SE-GONE"),
                Consent("MC-A", "related_transaction_id__v", "MC-T"), Consent("MC-B", "related_transaction_id__v", "MC-T") });
            // Single throws unless exactly one group has id MC-T, so this also checks that MC-T is
            // not sent twice.
            var group = Build(context).Root.Elements("MOBILE_TRANSACTIONS").Single(g => (string)g.Attribute("id") == "MC-T");
            Assert.Equal(new[] { "MC-T", "MC-A", "MC-B" }, group.Elements("MOBILE_TRANSACTION").Select(t => (string)t.Attribute("id")));

            // With the parent in the message: the related consent follows the parent once.
            var c1 = Consent("MC-1", "consent_capture_transaction_id__v", "MC-P");
            var c2 = Consent("MC-2", "consent_capture_transaction_id__v", "MC-P");
            // Both children name MC-R as related and MC-P as their capture parent.
            c1.Data["related_transaction_id__v"] = c2.Data["related_transaction_id__v"] = "MC-R";
            context = new MobileTransactionContext { GroupId = "g2" };
            context.OtherObjects.AddRange(new[] { c1, c2, Consent("MC-P"), Consent("MC-R") });
            group = Build(context).Root.Elements("MOBILE_TRANSACTIONS").Single(g => (string)g.Attribute("id") == "MC-P");
            // MC-R appears once, right after the parent, and before the two consents that name it.
            Assert.Equal(new[] { "MC-P", "MC-R", "MC-1", "MC-2" }, group.Elements("MOBILE_TRANSACTION").Select(t => (string)t.Attribute("id")));
        }

        [Fact]
        public void A_new_attachment_keeps_characters_beyond_the_basic_plane_in_its_description()
        {
            var xml = new StringBuilder();
            // The writer is disposed at the end of the block, which flushes everything into the
            // StringBuilder before it is read.
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                CommFuncAttachment.WriteInsertXmlTransaction(_conn, writer, new Dictionary<string, string>
                {
                    ["attachment_id__sys"] = "AT-1", ["IsNew_vod"] = "true", ["description__sys"] = "Team \U0001F600 photo",
                });
            }

            // Single also ensures the description field is written exactly once.
            var description = XElement.Parse(xml.ToString()).Descendants("FIELD").Single(f => (string)f.Attribute("name") == "description__sys");
            // U+1F600 takes two UTF-16 code units, and the value must come back with both intact.
            Assert.Equal("Team \U0001F600 photo", (string)description.Attribute("value"));
        }
    }
}
