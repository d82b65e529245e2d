// The game's data: the static tables load from their files through the game's own code, the
// bindata blobs are built from their JSON and read back through the engine's asset bundle and
// ObjectSerializer<T>, and the rules the jobs rest on hold on that data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
	static string BundlesFolder
	{
		get { return Path.Combine(Application.dataPath, "Bundles"); }
	}

	readonly List<string> m_Errors = new List<string>();

	public DataTests()
	{
		GSStaticDataManager.Reset();
		Application.logMessageReceived += OnLog;
	}

	public override void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		GSStaticDataManager.Reset();
		base.Dispose();
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception) m_Errors.Add(condition);
	}

	// Every table class of the game that has a data file: the file loads through GSStaticData<T>
	// with more than one row and no error.
	[Fact]
	public void EveryTableWithADataFileLoadsItsRows()
	{
		string folder = Path.Combine(Application.dataPath, "Resources", "json");
		List<Type> tables = typeof(GSStaticData).Assembly.GetTypes()
			.Where(t => !t.IsAbstract && !t.ContainsGenericParameters && typeof(GSStaticData).IsAssignableFrom(t)
				&& File.Exists(Path.Combine(folder, t.Name + ".json")))
			.ToList();
		Assert.Contains(typeof(GSProperties), tables);
		Assert.Contains(typeof(GSCrafting), tables);
		foreach (Type table in tables)
		{
			Type generic = table;
			while (!(generic.IsGenericType && generic.GetGenericTypeDefinition() == typeof(GSStaticData<>))) generic = generic.BaseType;
			IDictionary rows = (IDictionary)generic.GetProperty("data").GetValue(null);
			Assert.True(rows.Count > 1, table.Name + " has " + rows.Count + " rows");
		}
		Assert.Empty(m_Errors);
	}

	[Fact]
	public void PropertiesGiveTheTypeTheirReadersExpect()
	{
		Assert.Equal(30, GSProperties.ByIdAsInt("guild max members"));
		Assert.Equal(1.3f, GSProperties.ByIdAsFloat("strong affinity multiplier"));
		Assert.Equal("^[A-Za-z0-9]{3,16}$", GSProperties.ByIdAsString("name validation regex"));
		Assert.Equal(new[] { 16001, 70100 }, JsonConvert.DeserializeObject<int[]>(GSProperties.ByIdAsString("pvp battle end items")));
		// A key the table doesn't hold reads as 0, or null as text.
		Assert.Equal(0, GSProperties.ByIdAsInt("no such property"));
		Assert.Null(GSProperties.ByIdAsString("no such property"));
	}

	[Fact]
	public void FeaturesUnlockAtTheirLevel()
	{
		Assert.Equal(4, GSLevelUnlock.ByFeature("pvp"));
		Assert.Equal(6, GSLevelUnlock.ByFeature("guild"));
		Assert.Equal(0, GSLevelUnlock.ByFeature("no such feature"));
	}

	[Fact]
	public void CraftingRequirementsAndItemsFollowTheirCraft()
	{
		// The stamina potion costs coins twice over (the costs add up), the awakening costs gems and coins.
		List<GSCraftingRequirement> potion = GSCraftingRequirement.ByCraftingID(35);
		Assert.Equal(300, potion.Where(r => r.craftingReqType == 3 && r.reqKey == 2).Sum(r => r.reqVal));
		List<GSCraftingRequirement> awaken = GSCraftingRequirement.ByCraftingID(10);
		Assert.Equal(new[] { 130001, 130002 }, awaken.Where(r => r.craftingReqType == 1).Select(r => r.reqKey).ToArray());
		Assert.Null(GSCraftingRequirement.ByCraftingID(12345));
		// Each item a craft gives is a row of the item table, and each craft item belongs to a craft.
		HashSet<string> items = new HashSet<string>(JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(
			File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "json", "GSItem.json"))).Select(row => (string)row["id"]));
		foreach (GSCraftingItem craftItem in GSStaticData<GSCraftingItem>.data.Values)
		{
			Assert.Contains(craftItem.itemID.ToString(), items);
			Assert.True(GSStaticData<GSCrafting>.IDExists(craftItem.craftingID.ToString()));
		}
	}

	[Fact]
	public void EveryRankBelowAHerosMaxHasItsRankUpCosts()
	{
		foreach (GSCharacter hero in GSStaticData<GSCharacter>.data.Values.Where(hero => hero.tokenItemID != 0))
			for (int rank = 1; rank < hero.maxRank; rank++)
				Assert.NotNull(GSCharacterRankUp.GetRankUpCosts(hero.id, hero.rarity, rank));
	}

	[Fact]
	public void PetEquipCostsRiseWithTimesEquipped()
	{
		Assert.Equal(0, GSPetCosts.ByTimesEquipped(0).cost);
		Assert.Equal(250, GSPetCosts.ByTimesEquipped(2).cost);
		Assert.Null(GSPetCosts.ByTimesEquipped(99));
	}

	[Fact]
	public void DeviceQualityComesFromTheMatchingRowOrTheDefault()
	{
		string log;
		int saved = GSQuality.s_ForcedQuality;
		try
		{
			GSQuality.s_ForcedQuality = -1;
			// The data's rows name other devices: the default, low.
			Assert.Equal(0, GSQuality.GetDeviceQuality(out log));
			Assert.Equal("Quality level set to default.", log);

			GSStaticData<GSQuality>.RuntimeFill(new Dictionary<string, GSQuality>
			{
				{ "1", new GSQuality { gpuName = SystemInfo.graphicsDeviceName, quality = "High" } },
				{ "2", new GSQuality { modelName = "Other Phone", quality = "Low" } },
			});
			Assert.Equal(1, GSQuality.GetDeviceQuality(out log));
			Assert.StartsWith("Quality level found (ID: \"1\"", log);

			GSQuality.s_ForcedQuality = 0;
			Assert.Equal(0, GSQuality.GetDeviceQuality(out log));
			Assert.Equal("Quality level forced.", log);
		}
		finally
		{
			GSQuality.s_ForcedQuality = saved;
		}
	}

	// BinData builds each blob whose type the game holds; the engine's bundle gives the .bytes under
	// the table's name, and the game's ObjectSerializer<T> reads back what the JSON says.
	[Fact]
	public void BlobsBuildFromTheirJsonAndReadBackThroughTheBundle()
	{
		foreach (string name in BinData.Tables.Keys)
		{
			Assert.True(File.Exists(Path.Combine(BundlesFolder, BinData.Bundle, name + ".json")), name);
		}
		List<string> built = BinData.Build(BundlesFolder);
		Assert.Contains("LocTextDB", built);

		AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(BundlesFolder, BinData.Bundle));
		try
		{
			foreach (string name in built)
			{
				Type type = BinData.TypeOf(BinData.Tables[name]);
				string json = File.ReadAllText(Path.Combine(BundlesFolder, BinData.Bundle, name + ".json"));
				TextAsset asset = bundle.LoadAsset<TextAsset>(name);
				Assert.NotNull(asset);
				object serializer = Activator.CreateInstance(typeof(ObjectSerializer<>).MakeGenericType(type));
				object read = serializer.GetType().GetMethod("GetSerializedObjectFromTextAsset").Invoke(serializer, new object[] { asset });
				Assert.Equal(JsonConvert.SerializeObject(JsonConvert.DeserializeObject(json, type)), JsonConvert.SerializeObject(read));
			}

			// The fixed texts, as LocTextDB reads them.
			Dictionary<string, Dictionary<string, string>> texts = new ObjectSerializer<Dictionary<string, Dictionary<string, string>>>()
				.GetSerializedObjectFromTextAsset(bundle.LoadAsset<TextAsset>("LocTextDB"));
			Assert.Equal("Loading...", texts["txt_loading"]["EN"]);
			Assert.Equal("Chargement...", texts["txt_loading"]["FR"]);
		}
		finally
		{
			bundle.Unload(true);
		}
	}

	[Fact]
	public void TableTypesAreReadFromTheirNames()
	{
		Assert.Equal(typeof(Dictionary<string, Dictionary<string, string>>), BinData.TypeOf("Dictionary<string, Dictionary<string, string>>"));
		Assert.Equal(typeof(List<int>[]), BinData.TypeOf("List<int>[]"));
		Assert.Equal(typeof(GSQuality), BinData.TypeOf("GSQuality"));
		Assert.Null(BinData.TypeOf("List<NoSuchType>"));
	}

	// Every term that the code and the data read has its English text in the language source: the
	// code's ScriptLocalization properties and term strings (outside comments), the terms the data rows name (and the
	// leagues' lower-case names), the rarity banners and the heroes' races.
	[Fact]
	public void EveryTermTheCodeAndTheDataReadHasItsEnglishText()
	{
		Regex term = new Regex("\"((?:TXT|Data|Text|Tutorial)_[A-Z]\\w*[A-Za-z0-9])\"");
		HashSet<string> read = new HashSet<string>();
		foreach (string file in Directory.GetFiles(Application.dataPath, "*.cs", SearchOption.AllDirectories).Where(f => Path.GetFileName(f) != "ScriptLocalization.cs"))
		{
			string code = Regex.Replace(File.ReadAllText(file), "//.*", "");
			read.UnionWith(Regex.Matches(code, @"ScriptLocalization\.(\w+)").Select(m => m.Groups[1].Value).Where(name => name != "Get"));
			read.UnionWith(term.Matches(code).Select(m => m.Groups[1].Value));
		}
		foreach (string file in Directory.GetFiles(Path.Combine(Application.dataPath, "Resources", "json"), "*.json").Concat(Directory.GetFiles(BundlesFolder, "*.json", SearchOption.AllDirectories)).Where(f => !f.Contains("languagesource")))
		{
			read.UnionWith(term.Matches(File.ReadAllText(file)).Select(m => m.Groups[1].Value));
		}
		read.UnionWith(read.Where(name => name.StartsWith("Data_PvpDB_tier_")).Select(name => name + "_Lower").ToList());
		read.UnionWith(GSCharacter.localizeRarityIDSuffix.Values.Select(suffix => "Data_ENUM_" + suffix));
		read.UnionWith(GSStaticData<GSCharacter>.data.Values.Select(hero => "Data_GSCharacter_race_" + hero.race));

		JObject terms = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(BundlesFolder, "languagesource", "LanguageSourceMain.json")))["terms"];
		List<string> missing = read.Where(name => string.IsNullOrEmpty((string)terms[name]?[0])).OrderBy(name => name).ToList();
		Assert.True(missing.Count == 0, missing.Count + " terms have no English text:\n" + string.Join("\n", missing));
	}
}
