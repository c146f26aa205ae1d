using SeltaVo.Model;
using SeltaVo.Repository;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// Inventory monitoring products read from the synced product table (RepoInvMonProducts).
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class InventoryProductsTests : IClassFixture<InventoryProductsTests.SyncedProducts>
    {
        /// <summary>A brand and an inventory monitoring product under it, by type only, synced once for the class.</summary>
        public sealed class SyncedProducts : SyncedStart
        {
            public SyncedProducts()
            {
                SyncAsync(
                    Describe("product__v", "", "id:ID", "name__v:String", "parent_product__v:Lookup:product__v", "sample_u_m__v:String", "description__v:String",
                        "sort_code__v:String", "product_identifier__v:String", "quantity_per_case__v:Number", "product_type__v:Picklist", "inventory_monitoring__v:Boolean"),
                    Data("product__v", "id,name__v,parent_product__v,product_type__v,inventory_monitoring__v",
                        "B1,Brand,,brand__v,false",
                        "P1,Pill,B1,inventory_monitoring__v,false")).GetAwaiter().GetResult();
                // The sync's metadata reset drops the cached signed-in user; reading it again caches
                // one, as signing in does, so the classes after this one still find a user.
                _ = MUser.LoginUser;
            }
        }

        public InventoryProductsTests(SyncedProducts start)
        {
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => start.Locator);
        }

        [Fact]
        public void A_product_loaded_by_id_gets_its_brand_as_the_bulk_loader_gives_it()
        {
            var product = RepoInvMonProducts.GetInvMonProduct("P1");

            Assert.Equal("B1", product.Brand?.id);
        }
    }
}
