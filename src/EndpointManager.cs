using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches the endpoints file. Its URL is a setting: the environment variable GAME_ENDPOINTS_URL,
/// or DEFAULT_URL (the game server stand-in on this machine). An empty or failed answer calls back
/// nothing, so Settings.serverAddress stays empty and StartSceneManager stops there.
/// </summary>
public class EndpointManager : Singleton<EndpointManager>
{
	public const string URL_VARIABLE = "GAME_ENDPOINTS_URL";
	public const string DEFAULT_URL = "http://127.0.0.1:8087/endpoints";

	public static string Url
	{
		get
		{
			string url = Environment.GetEnvironmentVariable(URL_VARIABLE);
			return string.IsNullOrEmpty(url) ? DEFAULT_URL : url;
		}
	}

	/// <summary>
	/// Runs as a coroutine; on an answer, calls back with the URL and the endpoints it named.
	/// </summary>
	public IEnumerator Initialize(Action<string, EndpointsObject> callback)
	{
		string url = Url;
		using (UnityWebRequest request = UnityWebRequest.Get(url))
		{
			yield return request.SendWebRequest();
			if (request.isNetworkError || request.isHttpError)
			{
				Debug.LogWarning("EndpointManager: no endpoints from " + url + ": " + request.error);
				yield break;
			}
			EndpointsObject endpoints = null;
			try
			{
				endpoints = JsonConvert.DeserializeObject<EndpointsObject>(request.downloadHandler.text ?? "");
			}
			catch (JsonException e)
			{
				Debug.LogWarning("EndpointManager: the endpoints from " + url + " are not JSON: " + e.Message);
			}
			if (endpoints == null || string.IsNullOrEmpty(endpoints.gameServer))
			{
				Debug.LogWarning("EndpointManager: no game server in the endpoints from " + url);
				yield break;
			}
			if (callback != null)
			{
				callback(url, endpoints);
			}
		}
	}
}
