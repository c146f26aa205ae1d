using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Tortenex.CrmDesktop.Common.Utilities;

/// <summary>  
/// This conversion requires Newtonsoft namespace.
/// Must passing default value of enum.
///
/// ex:
/// [JsonProperty(PropertyName = "method"),
/// JsonConverter(typeof(EnumWithErrorHandlingJsonConverter<PrintMethod>), PrintMethod.Unknown)]
/// public PrintMethod Method { get; set; }
/// </summary>  
public class EnumWithErrorHandlingJsonConverter<T>(T defaultReturn) : StringEnumConverter where T : Enum
{
    /// <summary>
    /// Never assigned or read.
    /// </summary>
    private readonly Type? EnumType;
    private readonly object? DefaultReturn = defaultReturn;

    /// <summary>
    /// Unparseable enum text yields the default passed to the constructor instead of failing the
    /// whole deserialization. Only JsonSerializationException is caught; other reader errors still
    /// propagate.
    /// </summary>
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        try
        {
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
        catch (JsonSerializationException)
        {
            return DefaultReturn;
        }
    }

    public override bool CanConvert(Type objectType)
    {
        // Only the exact enum T matches, so nullable T? properties are not handled by this
        // converter.
        return objectType == typeof(T);
    }
}
