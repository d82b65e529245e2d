/*
 * Reads loosely typed debug values by id and converts them to float, int or string. When the row
 * or its value is missing, it returns 0, 0 or null.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class GSDebugProperties : GSStaticData<GSDebugProperties>
{
	public object value;

	public static float ByIdAsFloat(string id)
	{
		var gsData = ByID(id);
		if(gsData != null)
		{
			var v = gsData.value;
			if(v != null)
			{
				return Convert.ToSingle(v);
			}
		}
		return 0f;
	}

	public static int ByIdAsInt(string id)
	{
		var gsData = ByID(id);
		if(gsData != null)
		{
			var v = gsData.value;
			if(v != null)
			{
				// Convert.ToInt32 rounds a fractional number half to even, so 2.5 gives 2 and 3.5
				// gives 4.
				return Convert.ToInt32(v);
			}
		}
		return 0;
	}

	public static string ByIdAsString(string id)
	{
		var gsData = ByID(id);
		if(gsData != null)
		{
			var v = gsData.value;
			if(v != null)
			{
				return Convert.ToString(v);
			}
		}
		return null;
	}
}
