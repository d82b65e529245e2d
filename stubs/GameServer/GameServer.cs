// Stand-in for the game's server: a plain HTTP server on 127.0.0.1 (HttpListener) that keeps its
// users in memory (and in the device folder GAME_DATA_DIR when one is named) and answers the game's
// ServerManager (src/ServerManager.cs holds the wire form):
//   POST /           one message {"msg", "userID", "password", "data"}; the answer is the JSON of a
//                    ServerObjects.ServerObj_Response ({"success": true, ...} or
//                    {"success": false, "errorCode": n, "error": "..."}), see Messages.cs
//   GET  /endpoints  the endpoints file that EndpointManager fetches
//   POST /analytics  the analytics server: takes anything, answers {}
//   GET  /news/<name> a news image (Messages.NewsImage), a PNG
// Start(port) starts it (0 = a free port) and returns its base URL; Stop() ends it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class GameServer
{
	// The port of the endpoints URL that the game uses when GAME_ENDPOINTS_URL is not set.
	public const int DefaultPort = 8087;

	private static HttpListener s_Listener;
	private static Messages s_Messages;

	public static string BaseUrl { get; private set; }

	public static string Start(int port = 0)
	{
		Stop();
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		BaseUrl = "http://127.0.0.1:" + port + "/";
		s_Messages = new Messages(new GameData(FindRepositoryRoot()), Environment.GetEnvironmentVariable("GAME_DATA_DIR"));
		s_Listener = new HttpListener();
		s_Listener.Prefixes.Add(BaseUrl);
		s_Listener.Start();
		HttpListener listener = s_Listener;
		new Thread(() => Serve(listener)) { IsBackground = true, Name = "GameServer" }.Start();
		return BaseUrl;
	}

	public static void Stop()
	{
		if (s_Listener == null) return;
		try { s_Listener.Close(); } catch (ObjectDisposedException) { }
		s_Listener = null;
		BaseUrl = null;
	}

	private static void Serve(HttpListener listener)
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (HttpListenerException) { return; }
			catch (ObjectDisposedException) { return; }
			catch (InvalidOperationException) { return; }
			ThreadPool.QueueUserWorkItem(_ =>
			{
				// A request that fails is answered by nobody; it must not end the process that hosts the stand-in.
				try { Answer(context); }
				catch (Exception e) { Console.WriteLine("GameServer: " + e.Message); }
			});
		}
	}

	private static void Answer(HttpListenerContext context)
	{
		string path = context.Request.Url.AbsolutePath.TrimEnd('/');
		byte[] image = path.StartsWith("/news/") ? s_Messages.NewsImage(path.Substring("/news/".Length)) : null;
		if (image != null)
		{
			Write(context, 200, "image/png", image);
			return;
		}
		string answer;
		int status = 200;
		if (path == "/endpoints")
		{
			answer = Endpoints().ToString(Formatting.None);
		}
		else if (path == "/analytics")
		{
			answer = "{}";
		}
		else if (path == "" && context.Request.HttpMethod == "POST")
		{
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
			answer = s_Messages.Handle(body).ToString(Formatting.None);
			s_Messages.Keep();
		}
		else
		{
			status = 404;
			answer = "{\"success\":false,\"errorCode\":404,\"error\":\"not found\"}";
		}
		Write(context, status, "application/json", Encoding.UTF8.GetBytes(answer));
	}

	private static void Write(HttpListenerContext context, int status, string contentType, byte[] bytes)
	{
		try
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
		catch (HttpListenerException) { }
		catch (ObjectDisposedException) { }
		catch (InvalidOperationException) { }
	}

	// gameServer and analyticsServer point here; the asset bundles and the JSON are the repository's
	// folders, as file:// URLs ending in '/'.
	private static JObject Endpoints()
	{
		string root = FindRepositoryRoot();
		return new JObject
		{
			["gameServer"] = BaseUrl,
			["assetBundleLocation"] = new Uri(Path.Combine(root, "src", "Bundles") + Path.DirectorySeparatorChar).AbsoluteUri,
			["jsonLocation"] = new Uri(Path.Combine(root, "src", "Resources", "json") + Path.DirectorySeparatorChar).AbsoluteUri,
			["enviroment"] = "dev",
			["analyticsServer"] = BaseUrl + "analytics",
		};
	}

	// The folder holding src/Game.csproj, looked for upwards from the working directory and from
	// this assembly's folder.
	public static string FindRepositoryRoot()
	{
		foreach (string start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, "src", "Game.csproj"))) return dir.FullName;
			}
		}
		throw new DirectoryNotFoundException("GameServer: no src/Game.csproj above " + Environment.CurrentDirectory);
	}
}
