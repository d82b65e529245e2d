/*
 * Json.NET converter that reads and writes enum type T as its name string. Unparseable input logs
 * a warning and returns InvalidValue; values that cannot be written become an empty string.
 */
using Core;
using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The struct constraint cannot require an enum, so both read and write check IsEnum and throw
/// ArgumentException otherwise.
/// </summary>
public class EnumJsonConverter<T> : JsonConverter where T : struct
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(T);
	}

	public override object ReadJson(JsonReader reader,
		Type objectType, object existingValue,
		JsonSerializer serializer)
	{
		if(!typeof(T).IsEnum)
		{
		    throw new ArgumentException(
				Str.Build(
					"Generic type ", 
					typeof(T).Name, 
					", must be an enum."
				)
			);
		}

		try
		{
			// Enum.Parse also accepts numeric strings and comma-separated names.
			return (T)Enum.Parse(typeof(T), reader.Value.ToString());
		}
		catch
		{
			Debug.LogWarningFormat(
				"Unable to convert {0} {1} while deserializing.", 
				typeof(T).Name, 
				reader.Value
			);

			return InvalidValue();
		}
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		if(!typeof(T).IsEnum)
		{
			throw new ArgumentException(
				Str.Build(
					"Generic type ", 
					typeof(T).Name, 
					", must be an enum."
				)
			);
		}

		try
		{
			var enumValue = (T)value;
			writer.WriteValue(enumValue.ToString());
		}
		catch
		{
			writer.WriteValue(string.Empty);
		}
	}

	/// <summary>
	/// Fallback for unparseable input: by default, the first value returned by Enum.GetValues.
	/// Override it to choose a different fallback.
	/// </summary>
	public virtual T InvalidValue()
	{
		var allValues = (T[])Enum.GetValues(typeof(T));

		if(allValues.Length <= 0)
		{
			throw new ArgumentException(
				Str.Build(
					"Generic type ", 
					typeof(T).Name, 
					", is an enum with no values."
				)
			);
		}

		return allValues[0];
	}
}
