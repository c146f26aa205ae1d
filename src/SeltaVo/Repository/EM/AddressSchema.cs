/*
 * Holds only the object name used for address records.
 */
namespace SeltaVo.Repository.EM
{
    public class AddressSchema : GenericSchema
    {
        public const string Name = "address__v";
    }
}
