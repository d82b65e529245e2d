/*
 * Converts GSSchedule.EventType values to and from their enum names in JSON. A name that cannot be
 * parsed is read as Invalid and a warning is logged. A value that cannot be cast is written as an
 * empty string.
 */
using System;
using Core;
using Newtonsoft.Json;
using UnityEngine;

public class EventTypeConverter : JsonConverter {
        
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(GSSchedule.EventType);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        try
        {
            // Enum.Parse matches names case-sensitively. A null token value also throws, so both
            // cases end in the catch below.
            return (GSSchedule.EventType)Enum.Parse(typeof(GSSchedule.EventType), reader.Value.ToString());
        }
        catch
        {
            Debug.LogWarningFormat("Unable to convert EventType {0} while deserializing GSSchedule", reader.Value);
            return GSSchedule.EventType.Invalid;
        }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        try
        {
            var eventType = (GSSchedule.EventType)value;
            writer.WriteValue(eventType.ToString());
        }
        catch
        {
            writer.WriteValue(string.Empty);
        }
    }
}
