/*
 * Builds one server option row. Instantiate loads the prefab from Resources, clones it and stores
 * the server name, address, asset and JSON locations and analytics server on the clone. Only the
 * name is shown, in m_TxtServerName.
 */
using UnityEngine;

public class listItem_ServerChoice : MonoBehaviour 
{
	public UnityEngine.UI.Text m_TxtServerName;

	private string m_ServerName;
	private string m_ServerAddress;
	private string m_AssetLoc;
	private string m_JsonLoc;
	private string m_AnalyticsAddress;
	
	/// <summary>
	/// The clone has no parent, so the caller must place it in a list.
	/// </summary>
	public static listItem_ServerChoice Instantiate(string serverName, string serverAddress, 
	                                               string assetLoc, string jsonLoc, string analyticsServer)
	{
		listItem_ServerChoice prefab = Resources.Load<listItem_ServerChoice>("UI/Listitems/listItem_ServerChoice");
		listItem_ServerChoice newInit = GameObject.Instantiate<listItem_ServerChoice>(prefab);
		newInit.m_ServerName = serverName;
		newInit.m_ServerAddress = serverAddress;
		newInit.m_TxtServerName.text = serverName;
		newInit.m_AssetLoc = assetLoc;
		newInit.m_JsonLoc = jsonLoc;
		newInit.m_AnalyticsAddress = analyticsServer;
		return newInit;
	}

	public void ButtonSelected()
	{
	}
}
