// The asset-bundle layer the start rests on: the ABMs (menus, environments, characters) load the
// bundle folders of src/Bundles through their manifests, and hand out assets or, for what is
// missing, null as their callers expect.
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using UnityEngine;
using Xunit;

public class BundleTests : GameTest
{
	readonly List<string> errors = new List<string>();

	public BundleTests()
	{
		ABMs.Reset();
		Application.logMessageReceived += OnLog;
	}

	public override void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		ABMs.Reset();
		base.Dispose();
	}

	void OnLog(string message, string stackTrace, LogType type)
	{
		if (type == LogType.Error) errors.Add(message);
	}

	static string FileURL(string folder)
	{
		return new Uri(folder + "/").AbsoluteUri;
	}

	// The three ABMs, as StartSceneManager.DoInitialDownloads makes them.
	static ABM CreateABMs(string assetBundleAddress)
	{
		ABM menus = MenusABM.Create(assetBundleAddress);
		EnvABM.Create(assetBundleAddress);
		CharABM.Create(assetBundleAddress);
		Assert.True(PlayerLoop.RunUntil(ABMs.Initialized, 100));
		return menus;
	}

	[Fact]
	public void TheStartBundlesLoadAndDMBundleUtilFindsTheirAssets()
	{
		ABM menus = CreateABMs(FileURL(Path.Combine(Application.dataPath, "Bundles")));
		BundleListHandle loader = menus.LoadBundleList(new List<string> { "audiosource", "languagesource", DMBundleUtil.ABM_MENUS_BUNDLE }, true);
		Assert.True(PlayerLoop.RunUntil(loader.IsDone, 100));

		Assert.NotNull(menus.LoadAsset<GameObject>("audiosource", "MasterAudio"));
		Assert.Contains("TXT_UI_Generic_Yes", menus.LoadAsset<TextAsset>("languagesource", "LanguageSourceMain").text);

		DMBundleUtil.Initialize();
		Assert.True(PlayerLoop.RunUntil(DMBundleUtil.IsInitialized, 100));
		Assert.Equal("languagesource", DMBundleUtil.GetBundleNameForAsset("LanguageSourceMain"));
		Assert.True(DMBundleUtil.IsAssetsBundleLoaded("MasterAudio"));
		Assert.Empty(errors);
	}

	[Fact]
	public void DBFileHelperReadsABindataTableThroughMenusABM()
	{
		// A bundle root of this test's own: its menus/bindata folder is the bindata bundle, and the
		// rest (the menus manifest) comes from src/Bundles.
		string root = Path.Combine(dataDir, "bundles");
		Directory.CreateDirectory(Path.Combine(root, "menus", "bindata"));
		File.WriteAllBytes(Path.Combine(root, "menus", "bindata", "TestTable.bytes"), new byte[] { 1, 2, 3 });

		ABM menus = CreateABMs(FileURL(root));
		BundleListHandle loader = menus.LoadBundleList(new List<string> { "bindata" }, true);
		Assert.True(PlayerLoop.RunUntil(loader.IsDone, 100));

		Assert.Equal(new byte[] { 1, 2, 3 }, DB.DBFileHelper.TestLoadFromAB("TestTable").bytes);
		Assert.Null(DB.DBFileHelper.TestLoadFromAB("NoSuchTable"));
	}

	[Fact]
	public void AMissingBundleReachesItsCallerAsNullWithAnError()
	{
		ABM menus = CreateABMs(FileURL(Path.Combine(Application.dataPath, "Bundles")));
		BundleListHandle loader = menus.LoadBundleList(new List<string> { "no_such_bundle" }, true);
		Assert.True(PlayerLoop.RunUntil(loader.IsDone, 100));

		Assert.False(menus.IsAssetBundleLoaded("no_such_bundle"));
		Assert.Null(menus.LoadAsset<GameObject>("no_such_bundle", "Anything"));
		Assert.Null(DB.DBFileHelper.TestLoadFromAB("StaminaDB"));
		Assert.NotEmpty(errors);

		BundleAssetHandle<GameObject> handle = menus.LoadAssetAsync<GameObject>("no_such_bundle", "Anything", string.Empty, false);
		Assert.True(PlayerLoop.RunUntil(handle.IsDone, 100));
		Assert.Null(handle.asset);
	}
}
