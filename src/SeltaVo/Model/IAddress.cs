/*
 * Read-only view of an address: its id, city and state or province.
 */
namespace SeltaVo.Model
{
    public interface IAddress
    {
        string id { get; }
        string City { get; }
        string StateProvince { get; }
    }
}
