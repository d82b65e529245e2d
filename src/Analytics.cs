using System.Collections.Generic;

/// <summary>
/// The analytics plug-in's front (its component, ca.melvario.analytics.Analytics_TALDAVIO, is kept
/// across a restart): the attributes that go with every event, such as the environment and the
/// servers the endpoints named. Nothing is sent anywhere; AnalyticsManager copies them into each
/// event it records.
/// </summary>
public class Analytics : SingletonWithoutMonoBehaviour<Analytics>
{
	private readonly Dictionary<string, string> m_CommonAttributes = new Dictionary<string, string>();

	public IDictionary<string, string> commonAttributes
	{
		get { return m_CommonAttributes; }
	}

	public void UpdateCommonAttribute(string name, string value)
	{
		m_CommonAttributes[name] = value;
	}
}
