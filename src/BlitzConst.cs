/// <summary>
/// Named game constants, read from the properties table (GSProperties).
/// </summary>
public class BlitzConst : SingletonWithoutMonoBehaviour<BlitzConst>
{
	/// <summary>
	/// The property's value as a number; 0 when the property is missing.
	/// </summary>
	public float GetFloat(string name)
	{
		return GSProperties.ByIdAsFloat(name);
	}
}
