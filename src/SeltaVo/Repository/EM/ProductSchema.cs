/*
 * Holds only the object name used for product records.
 */
namespace SeltaVo.Repository.EM
{
    public class ProductSchema : GenericSchema
    {
        public const string name = "product__v";
    }
}
