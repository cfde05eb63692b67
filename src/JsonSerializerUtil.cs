using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

/// <summary>
/// JSON with the field names of the classes and enums written as their names.
/// </summary>
public static class JsonSerializerUtil
{
    private static readonly JsonSerializerSettings _serializeSettings = new JsonSerializerSettings
    {
        Converters = new List<JsonConverter> { new StringEnumConverter() },
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        // A member that cannot be read (e.g. on an engine object) is left out instead of failing
        // the whole text.
        Error = (sender, args) =>
        {
            Debug.LogWarning("JsonSerializerUtil - skipped " + args.ErrorContext.Path + ": " + args.ErrorContext.Error.Message);
            args.ErrorContext.Handled = true;
        }
    };

    private static readonly JsonSerializerSettings _deserializeSettings = new JsonSerializerSettings
    {
        Converters = new List<JsonConverter> { new StringEnumConverter() }
    };

    public static string SerializeObject(object value)
    {
        return JsonConvert.SerializeObject(value, _serializeSettings);
    }

    public static string SerializeObject<T>(T value)
    {
        return JsonConvert.SerializeObject(value, typeof(T), _serializeSettings);
    }

    public static T DeserializeObject<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, _deserializeSettings);
    }
}
