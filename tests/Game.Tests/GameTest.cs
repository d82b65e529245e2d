// Base of the tests: the engine's state is static, as Unity's is, so each test starts from a fresh
// player loop and a fresh PlayerPrefs folder. The bindata bundle's blobs are built once, as the host
// builds them before the game starts.
using System;
using System.IO;
using UnityEngine;

public abstract class GameTest : IDisposable
{
	protected readonly string dataDir;
	static bool s_BinDataBuilt;

	protected GameTest()
	{
		if (!s_BinDataBuilt)
		{
			BinData.Build(Path.Combine(Application.dataPath, "Bundles"));
			s_BinDataBuilt = true;
		}
		dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		PlayerLoop.Reset();
		// A tutorial a test left running (its statics) would hold the next test's village.
		IntroTutorialManager.isTutorial = false;
		IntroTutorialManager.isConditionalTutorial = false;
		IntroTutorialManager.pendingConditionalCheck = false;
		// The news is fetched once a run (NewsManager's statics): each test's village fetches its own.
		typeof(NewsManager).GetField("s_DoOnce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
		IntroTutorialManager.isIntroBattle = false;
		IntroTutorialManager.tutorialTrueStrike = false;
		// The battle a test left (a raid's, an arena's): the intro's battles set only their own fields.
		BattleInitData.Reset();
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}
}
