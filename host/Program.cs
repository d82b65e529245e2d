// The start: plays the Unity player's part. It builds the bindata blobs (BinData), registers the scenes (scene name -> the root
// components the game's code shows for it), loads the first scene and runs frames, taking a
// player's taps as lines on standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public const string FirstScene = "real_start_scene";

	public static int Main(string[] args)
	{
		int frameLimit = 3000;
		for (int i = 0; i + 1 < args.Length; i++)
			if (args[i] == "--frames") frameLimit = int.Parse(args[i + 1]);

		BinData.Build(System.IO.Path.Combine(Application.dataPath, "Bundles"));
		// The game server stand-in on a free loopback port, unless the endpoints URL names a server.
		// Unless GAME_DATA_DIR names a device folder, where it keeps its users too, they live as long as
		// this run, so the device's saved data (PlayerPrefs) starts empty too.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_ENDPOINTS_URL")))
		{
			Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", GameServer.Start() + "endpoints");
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR")))
				Environment.SetEnvironmentVariable("GAME_DATA_DIR", System.IO.Directory.CreateTempSubdirectory("game-data-").FullName);
		}

		Scenes.Register();
		SceneManager.LoadScene(FirstScene);

		var lines = new BlockingCollection<string>();
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		int frames = 0;
		while (!Application.isQuitting && frames < frameLimit)
		{
			// A frame first: the scene loaded starts before the first tap.
			PlayerLoop.RunFrame();
			frames++;
			if (lines.TryTake(out string line, lines.IsCompleted ? 0 : 33))
			{
				if (!Commands.Run(line.Trim())) break;
			}
		}
		Console.WriteLine($"host: stopped after {frames} frames");
		GameServer.Stop();
		return 0;
	}
}
