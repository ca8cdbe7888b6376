using Newtonsoft.Json;

namespace PrineTia;

/// <summary>Thin Newtonsoft wrapper: malformed JSON reads as null.</summary>
internal static class Json
{
    public static T Read<T>(string json) where T : class
    {
        // Only JSON errors become null; any other exception still reaches the caller.
        try { return JsonConvert.DeserializeObject<T>(json); }
        catch (JsonException) { return null; }
    }

    public static string Write<T>(T value) => JsonConvert.SerializeObject(value, Formatting.Indented);
}
