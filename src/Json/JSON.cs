using System.Text.Json;
using System.Text.Json.Serialization;

namespace MeltdownReactor.Json;

/// <summary>
/// Enums are written as names and read as names or numbers. Comments and trailing commas are
/// allowed, and public fields are included because the game's data types keep fields.
/// </summary>
public static class JSON
{
    private static readonly JsonSerializerOptions _options = new()
    {
        WriteIndented = true,
        IncludeFields = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        Converters = { new JsonStringEnumConverter() }
    };

    public static string Serialize(object value)
    {
        return JsonSerializer.Serialize(value, value.GetType(), _options);
    }

    public static T Deserialize<T>(string json)
    {
        return JsonSerializer.Deserialize<T>(json, _options)!;
    }

    public static void Load<T>(string path, out T data)
    {
        data = Deserialize<T>(File.ReadAllText(path));
    }
}
