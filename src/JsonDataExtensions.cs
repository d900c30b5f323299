using LitJson;

/// <summary>
/// Lookups on a JSON object that fail quietly.
/// </summary>
public static class JsonDataExtensions
{
    /// <summary>
    /// Finds key in a JSON object. Returns false, with value null, when the data is not an
    /// object or lacks the key.
    /// </summary>
    public static bool TryGetValue(this JsonData data, string key, out JsonData value)
    {
        if (data != null && data.IsObject && data.ContainsKey(key))
        {
            value = data[key];
            return true;
        }
        value = null;
        return false;
    }

    /// <summary>
    /// Reads a JSON number, whole or fractional, as a float. LitJson's own cast to float goes
    /// through long and throws on a fractional number.
    /// </summary>
    public static float ToFloat(this JsonData data)
    {
        return data.IsDouble ? (float)(double)data : (long)data;
    }
}
