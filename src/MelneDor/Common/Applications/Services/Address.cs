/*
 * Maps address__v query records into Address objects; SelectStatement asks for exactly the five
 * fields FromRec reads, so the two must change together.
 */
using Newtonsoft.Json.Linq;

namespace MelneDor.Common.Applications.Services;

public class Address
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Zip { get; set; }

    public static string SelectStatement => "SELECT id, name__v, city__v, state__v, zip__v FROM address__v";

    /// <summary>
    /// Every selected field must be present in rec, though its value may be JSON null.
    /// </summary>
    public static Address FromRec(JToken rec) =>
        new()
        {
            Id = (string)rec.Value<JValue>("id").Value,
            Name = (string)rec.Value<JValue>("name__v").Value, 
            City = (string)rec.Value<JValue>("city__v").Value,
            State = (string)rec.Value<JValue>("state__v").Value,
            Zip = (string)rec.Value<JValue>("zip__v").Value,
        };
}
