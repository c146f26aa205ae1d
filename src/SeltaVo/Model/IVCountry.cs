/*
 * Read-only view of a country: its id, full name and country code.
 */
namespace SeltaVo.Model
{
    public interface IVCountry
    {
        string id { get; }
        string FullName { get; }
        string CountryCode { get; }
    }
}
