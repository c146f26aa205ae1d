/*
 * Checks rules the model records keep on their own, with every test pointing the process-wide
 * service locator at a fresh Autofac container before touching them. The constructor registers a
 * metadata fake for each test. The database test then swaps in a locator that also hands out a
 * connection to a temp-folder SQLite file whose update trigger aborts, so the cell's save meets a
 * refused write. Sharing the ServiceLocatorCollection keeps these tests from running at the same
 * time as other classes that also set the global locator.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Model;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// Rules the records keep themselves: the order account plans are listed in, and the change
    /// log of a product rating. The metadata (not built yet) is a test double that knows no field.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class ModelRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with its own container
        /// and locator.
        /// </summary>
        public ModelRulesTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            DispatcherHelper.Initialize(true);
        }

        [Fact]
        public void Account_plans_list_named_ones_first_whatever_order_they_come_in()
        {
            // The named plan is already first here, so the first sort alone would not prove
            // anything.
            var plans = new List<MAccountPlan> { new MAccountPlan { name__v = "Growth" }, new MAccountPlan { name__v = "" } };
            plans.Sort();
            Assert.Equal(new[] { "Growth", "" }, plans.Select(p => p.name__v));

            // Reversing puts the unnamed plan first, so the second sort must move "" back behind
            // "Growth" for the order to match.
            plans.Reverse();
            plans.Sort();
            Assert.Equal(new[] { "Growth", "" }, plans.Select(p => p.name__v));
        }

        [Fact]
        public void A_cleared_rating_is_logged_with_its_first_value()
        {
            var metrics = new MProductMetrics();
            // Two edits of one field, A to B and then B to null. The log keeps a single entry that
            // pairs the first old value, A, with the latest new value, null.
            metrics.AddModifiedField("segment__c", "A", "B");
            metrics.AddModifiedField("segment__c", "B", null);

            Assert.Equal(Tuple.Create("segment__c", "A", (string)null), Assert.Single(metrics.ModifiedFields));
        }

        [Fact]
        public void A_metric_edit_the_database_refuses_leaves_the_shown_value_as_stored()
        {
            // A temp folder holds the database file so the test never touches a real user
            // database.
            var folder = Directory.CreateTempSubdirectory("crm-pm-").FullName;
            // The program's own SQLiteConnectionWithLock (sqlite-net has one of the same name).
            var conn = (SQLiteConnection)Activator.CreateInstance(typeof(ProductMetricConfig).Assembly.GetType("SQLite.SQLiteConnectionWithLock"),
                new SQLiteConnectionString(Path.Combine(folder, "main.db"), false), null);
            try
            {
                conn.Execute("CREATE TABLE product_metrics__v (id TEXT, segment__c TEXT)");
                conn.Execute("INSERT INTO product_metrics__v (id, segment__c) VALUES ('PM000000000000000001', 'A')");
                // The trigger makes every UPDATE on the table abort with an error, while the row
                // keeps its 'A'.
                conn.Execute("CREATE TRIGGER refuse BEFORE UPDATE ON product_metrics__v BEGIN SELECT RAISE(ABORT, 'disk full'); END");
                var builder = new ContainerBuilder();
                builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
                // "get_SqliteConn" is the getter of the SqliteConn property, answered with the
                // locked connection made above.
                builder.RegisterInstance(Fake<IDbConnectionProvider>.Create(("get_SqliteConn", _ => conn)).Service).As<IDbConnectionProvider>();
                var locator = new AutofacServiceLocator(builder.Build());
                ServiceLocator.SetLocatorProvider(() => locator);
                // Metrics holds the record id at position 0 and the stored value at position 1,
                // which the metric's Index of 1 points at.
                var cell = new ProductMetricConfig
                {
                    Metric = new MetricConfiguration("M1", "segment__c", null, null, 1, "", "Picklist") { Index = 1 },
                    Product = new RatingsProduct("P1", "Product", true, "Detail"),
                    Metrics = new List<string> { "PM000000000000000001", "A" },
                };

                cell.setValue("B");

                // After the refused update, both the row and the cell's slot still read 'A', so
                // the cell does not show a value the database never took.
                Assert.Equal("A", conn.ExecuteScalar<string>("SELECT segment__c FROM product_metrics__v"));
                Assert.Equal("A", cell.Metrics[1]);
            }
            finally
            {
                // An open connection can hold the file, so it is closed before the folder is
                // deleted. An IOException from the delete is ignored so cleanup cannot fail the
                // test.
                conn.Close();
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }
    }
}
