/*
 * Builds a throwaway SQLite database for each test and checks which products the order repository
 * offers. The constructor points the folder provider at a new temp directory and describes
 * product__v and my_setup_products__v through a metadata double. It registers the real
 * MetadataProvider over that double, clears both statically reached repositories and creates the
 * tables from those descriptions. The test then inserts rows with raw SQL before querying. Dispose
 * clears the repositories again, closes the connection and removes the folder.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Repository.OrderManagement;
using SeltaVo.Service;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoCore
{
    /// <summary>
    /// The products an order offers (RepoOrderProducts, read by VMOrder.InitProducts) from a temp
    /// database whose tables the program creates (DatabaseFunc.createTable) and whose rows hold
    /// what a sync stores; the object descriptions go through the program's MetadataProvider.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class OrderProductsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own directory
        /// and database.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-order-").FullName;
        private readonly DbConnectionProvider _db;

        public OrderProductsTests()
        {
            DispatcherHelper.Initialize(true);
            var folders = new CommonFolderPathProvider { BaseFolder = _folder, UserIdentifier = "U1" };
            _db = new DbConnectionProvider(folders);
            var objects = new[]
            {
                Describe("product__v", ("name__v", FieldType.String), ("product_type__v", FieldType.Picklist), ("parent_product__v", FieldType.Object),
                    ("company_product__v", FieldType.Boolean), ("status__v", FieldType.Picklist)),
                Describe("my_setup_products__v", ("product__v", FieldType.Object), ("ownerid__v", FieldType.String), ("favorite__v", FieldType.Boolean)),
            }.ToDictionary(d => d.Name);
            // Declares product__v as its own child through parent_product__v, the field the test
            // rows use to hang kit items under a kit and products under a brand.
            objects["product__v"].ChildRelationships = new[] { new ChildRelationship { Name = "child_products__vr", ChildObject = "product__v", Field = "parent_product__v" } };
            var dbService = Fake<IMetadataDbService>.Create(
                ("GetDescribeObjectResult", a => objects.GetValueOrDefault((string)a[0])),
                ("GetUserInfo", _ => new GetUserInfoResult { userId = "U1" })).Service;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(folders).As<ICommonFolderPathProvider>();
            builder.RegisterInstance(_db).As<IDbConnectionProvider>();
            // Registered as a factory with SingleInstance, so the provider is built when first
            // resolved and then shared.
            builder.Register(_ => new MetadataProvider(dbService, Fake<IAuthProvider>.Create().Service, folders)).As<IMetadataProvider>().SingleInstance();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // These repositories are reached statically, so whatever they hold survives between
            // tests unless cleared here and in Dispose.
            RepoProducts.Clear();
            RepoOrderProducts.Clear();

            foreach (var name in objects.Keys)
            {
                // Each table takes its columns from the descriptions above, so Describe must list
                // every column the inserts below use.
                DatabaseFunc.createTable(name, _db.SqliteConn, false);
            }
        }

        // A reference field product__v is read through the relationship product__vr.
        private static DescribeObjectResult Describe(string name, params (string Name, FieldType Type)[] fields) =>
            new DescribeObjectResult
            {
                Name = name,
                Fields = fields.Prepend((Name: "id", Type: FieldType.Id)).Select(f => new Field
                {
                    Name = f.Name, Type = f.Type, RelationshipOutboundName = f.Type == FieldType.Object ? f.Name + "r" : string.Empty,
                }).ToArray(),
            };

        public void Dispose()
        {
            RepoProducts.Clear();
            RepoOrderProducts.Clear();
            _db.SqliteConn.Close();
            // Deletion can fail while a file is still open; the IOException is swallowed so
            // cleanup does not fail the test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// A null parent is stored as an empty string, the Boolean as the text true or false, and
        /// status is always active__v.
        /// </summary>
        private void Product(string id, string name, string type, string parent, bool company = true) =>
            _db.SqliteConn.Execute("INSERT INTO product__v (id, name__v, product_type__v, parent_product__v, company_product__v, status__v) VALUES (?, ?, ?, ?, ?, 'active__v')",
                id, name, type, parent ?? "", company ? "true" : "false");

        [Fact]
        public void The_order_products_of_the_users_brands_are_listed_a_kit_with_its_items()
        {
            // Expected outcome: D1 is in the user's setup through MS1, and D2 is not. So P4 under
            // D2 drops out, and so does P3 as a non-company product. P1 and P2 are listed, along
            // with P1's two kit items. The detail products D1 and D2 are not among the keys.
            Product("D1", "Brand", "detail__v", null);
            Product("D2", "Other brand", "detail__v", null);
            Product("P1", "Kit", "order__v", "D1");
            Product("P1b", "Kit item b", "kit_item__v", "P1");
            Product("P1a", "Kit item a", "kit_item__v", "P1");
            Product("P2", "Plain", "order__v", "D1");
            Product("P3", "Not company", "order__v", "D1", company: false);
            Product("P4", "Not in my setup", "order__v", "D2");
            _db.SqliteConn.Execute("INSERT INTO my_setup_products__v (id, product__v, ownerid__v, favorite__v) VALUES ('MS1', 'D1', 'U1', 'false')");

            var products = RepoOrderProducts.GetMyOrderProducts();

            // Keys are sorted ordinally so P1a and P1b compare by plain character codes,
            // independent of the dictionary's own order.
            Assert.Equal(new[] { "P1", "P1a", "P1b", "P2" }, products.Keys.OrderBy(k => k, StringComparer.Ordinal));
            var kit = Assert.IsType<KitOrderProduct>(products["P1"]);
            Assert.Equal("D1", kit.Brand?.id);
            Assert.Equal(new[] { "P1a", "P1b" }, kit.KitItems.Select(i => i.Product.id).OrderBy(k => k, StringComparer.Ordinal));
            // The kit item points back to the very same KitOrderProduct instance stored under P1,
            // not to an equal copy.
            Assert.Same(kit, Assert.IsType<KitItemOrderProduct>(products["P1a"]).Kit);
            Assert.IsType<OrderProduct>(products["P2"]);
        }
    }
}
