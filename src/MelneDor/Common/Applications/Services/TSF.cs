/*
 * Carries one allowed_products__v string value, settable and initially null.
 */
namespace MelneDor.Common.Applications.Services;

public class TSF
{
    public TSF()
    {
    }

    public string allowed_products__v { get; set; }
}
