/// <summary>
/// The endpoints file: where the game server, the asset bundles, the JSON data and the analytics
/// server are, and the environment's name (StartSceneManager.InitializeFromEndpoints reads it).
/// </summary>
public class EndpointsObject
{
	public string gameServer;
	public string assetBundleLocation;
	public string jsonLocation;
	public string enviroment;
	public string analyticsServer;
}
