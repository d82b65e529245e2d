/*
 * Typed readers for key/value property records. Each one looks up a record by id and converts its
 * untyped value with System.Convert. When the record or its value is missing, the numeric readers
 * fall back to 0 and the string reader falls back to null.
 */
using System;

[Serializable]
public class GSProperties : GSStaticData<GSProperties>
{
	public object value;

	#region Utility

	public static float ByIdAsFloat(string id)
	{
		GSProperties properties = GSStaticData<GSProperties>.ByID (id);
		if (properties != null) 
		{
			object value = properties.value;
			if (value != null)
			{
				// Convert throws when the value cannot be converted, and it parses strings with
				// the current culture.
				return Convert.ToSingle (value);
			}
		}
		return 0;
	}

	public static int ByIdAsInt(string id)
	{
		GSProperties properties = GSStaticData<GSProperties>.ByID (id);
		if (properties != null) 
		{
			object value = properties.value;
			if (value != null)
			{
				// Fractional values are rounded to the nearest even integer: 2.5 becomes 2 and 3.5
				// becomes 4.
				return Convert.ToInt32(value);
			}
		}
		return 0;
	}

	public static string ByIdAsString(string id)
	{
		GSProperties properties = GSStaticData<GSProperties>.ByID (id);
		if (properties != null) 
		{
			object value = properties.value;
			if (value != null)
			{
				return Convert.ToString(value);
			}
		}
		return null;
	}

	#endregion
}
