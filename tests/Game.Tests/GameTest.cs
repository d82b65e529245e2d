// Base of the tests: the engine's state is static, as Unity's is, so each test starts from a fresh
// player loop and a fresh PlayerPrefs folder.
using System;
using System.IO;
using UnityEngine;

public abstract class GameTest : IDisposable
{
	protected readonly string dataDir;

	protected GameTest()
	{
		dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		PlayerLoop.Reset();
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}
}
