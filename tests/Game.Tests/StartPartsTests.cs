// The parts of the start that stand on their own: the GDPR consent dialog answering through
// onGDPRAgree, the social account check scene, the IAP store, the analytics record, and the data
// the start reads (the intro tutorial's file, the bundles it downloads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartPartsTests : GameTest
{
	/// <summary>Stands for StartSceneManager, which the dialog answers by name.</summary>
	public class ConsentReceiver : MonoBehaviour
	{
		public readonly List<string> answers = new List<string>();

		public void onGDPRAgree(string isAgreed)
		{
			answers.Add(isAgreed);
		}
	}

	public class StartSceneMarker : MonoBehaviour
	{
	}

	readonly CultureInfo culture = CultureInfo.CurrentCulture;

	public override void Dispose()
	{
		CultureInfo.CurrentCulture = culture;
		DevCheats.ignoreSocialLinks = false;
		base.Dispose();
	}

	[Fact]
	public void TheGDPRDialogIsAskedInTheEUUntilAgreedAndAnswersThroughOnGDPRAgree()
	{
		CultureInfo.CurrentCulture = new CultureInfo("en-US");
		CMPGDPRUtils.Initialize();
		Assert.False(CMPGDPRUtils.Instance.checkIsGDPREnforcedCountry());

		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		Assert.True(CMPGDPRUtils.Instance.checkIsGDPREnforcedCountry());
		Assert.False(CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates());

		ConsentReceiver receiver = new GameObject("StartSceneManager").AddComponent<ConsentReceiver>();
		CMPGDPRUtils.Instance.showGDPRDialog(receiver.gameObject.name);
		Commands.Click("GDPRDecline");
		Assert.Equal(new[] { "false" }, receiver.answers);
		Assert.False(CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates());

		PlayerLoop.RunFrame();
		Assert.Null(GameObject.Find(CMPGDPRUtils.DIALOG_NAME));
		CMPGDPRUtils.Instance.showGDPRDialog(receiver.gameObject.name);
		Commands.Click("GDPRAgree");
		Assert.Equal(new[] { "false", "true" }, receiver.answers);
		Assert.True(CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates());
		Assert.Equal(CMPGDPRUtils.POLICY_VERSION, PlayerPrefs.GetInt(CMPGDPRUtils.AGREED_POLICY_KEY));
	}

	[Fact]
	public void TheSocialAccountCheckSignsInThenGoesBackToTheStartScene()
	{
		Scenes.Register();
		SceneManager.RegisterScene("StartScene", typeof(StartSceneMarker));
		SocialManager.Instance.userCheckinDone = false;

		SceneManager.LoadScene("SocialAccountCheck");
		Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "StartScene", 20));
		Assert.True(SocialManager.Instance.userCheckinDone);
		Assert.True(SocialManager.Instance.authenticationDone);
		Assert.False(SocialManager.Instance.authenticationSuccessful);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<StartSceneMarker>());

		// With social linking turned off at the dev start, the check passes without signing in.
		SocialManager.Instance.userCheckinDone = false;
		SocialManager.Instance.Reset();
		DevCheats.ignoreSocialLinks = true;
		SceneManager.LoadScene("SocialAccountCheck");
		Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "StartScene", 20));
		Assert.True(SocialManager.Instance.userCheckinDone);
		Assert.False(SocialManager.Instance.authenticationDone);
	}

	[Fact]
	public void TheIAPStoreStartsWithTheGamesProducts()
	{
		IAPPurchaser purchaser = new GameObject("Unity IAP").AddComponent<IAPPurchaser>();
		Assert.Same(purchaser, IAPPurchaser.Instance);
		Assert.False(purchaser.IsInitialized());
		Assert.True(PlayerLoop.RunUntil(purchaser.IsInitialized, 10));

		// A second store, as a reloaded start scene brings, leaves the first in place.
		new GameObject("Unity IAP").AddComponent<IAPPurchaser>();
		PlayerLoop.RunFrame();
		Assert.Same(purchaser, IAPPurchaser.Instance);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<IAPPurchaser>());
	}

	[Fact]
	public void AnalyticsRecordTheCallsWithTheCommonAttributes()
	{
		Analytics.Instance.UpdateCommonAttribute("environment", "dev");
		AnalyticsManager.Instance.SetUrl("http://127.0.0.1:1/analytics");
		AnalyticsManager.Instance.area = "village";
		AnalyticsManager.Instance.LoadScreen(2.5f, true);
		AnalyticsManager.Instance.DoTutorialStep("intro story seen", 4);

		Assert.Equal("http://127.0.0.1:1/analytics", AnalyticsManager.Instance.url);
		Assert.Equal(new[] { "load_screen", "tutorial_step" }, AnalyticsManager.Instance.events.Select(e => e.EventName));
		TrackingEvent load = AnalyticsManager.Instance.events[0];
		Assert.Equal(2.5f, load.Payload["seconds"]);
		Assert.Equal(true, load.Payload["first_load"]);
		Assert.Equal("dev", load.Attr["environment"]);
		Assert.Equal("village", load.Attr["area"]);
		Assert.Equal(4, AnalyticsManager.Instance.events[1].Payload["step_number"]);
	}

	static JToken Json(params string[] path)
	{
		return JToken.Parse(File.ReadAllText(Path.Combine(Application.dataPath, Path.Combine(path))));
	}

	// The intro tutorial's file, as TutorialData reads it: its steps name battles on the intro map
	// (map 2000, whose win keys a dev start without the intro grants), heroes, language terms and
	// story prefabs that the start's data holds.
	[Fact]
	public void TheIntroTutorialFileNamesWhatTheDataHolds()
	{
		JObject tutorial = (JObject)Json("Resources", "json", "tutorial.json");
		JObject steps = (JObject)tutorial["steps"];
		List<string> sequence = tutorial["introSequence"].ToObject<List<string>>();
		// Every sequence (the intro's and each tutorial's) names steps of the file.
		foreach (JProperty named in tutorial.Properties().Where(p => p.Value is JArray))
		{
			Assert.All(named.Value, id => Assert.True(steps.ContainsKey((string)id), named.Name + ": " + id));
		}
		Assert.Contains((string)tutorial["firstBattleStep"], sequence);

		// Replaying the intro stops at a checkpoint that waits for the village.
		Assert.Contains(sequence.Select(id => (string)steps[id]["type"]), t => t == "waitForVillage");
		Assert.True(sequence.Select(id => (string)steps[id]["type"]).Count(t => t == "enterCheckpoint") >= 1);

		JArray battles = (JArray)Json("Bundles", "bindata", "BattleDB.json")["battles"];
		JObject terms = (JObject)Json("Bundles", "languagesource", "LanguageSourceMain.json")["terms"];
		JObject prefabs = (JObject)Json("Bundles", "prefabs_menus", "prefabs.json");
		JObject manifest = (JObject)Json("Bundles", "menus", "AssetBundleManifest.json");
		foreach (JObject step in steps.Properties().Select(p => (JObject)p.Value))
		{
			if (step["battleID"] != null)
			{
				JToken battle = battles.First(b => (int)b["ID"] == (int)step["battleID"]);
				Assert.Equal((int)step["mapID"], (int)battle["mapID"]);
				Assert.Equal(2000, (int)battle["mapID"]);
				Assert.Contains(GSBattleEnemy.data.Values, e => e.battleID == (int)step["battleID"]);
			}
			if (step["tutorialCharacter"] != null)
			{
				Assert.NotNull(GSCharacter.ByID((string)step["tutorialCharacter"]["characterId"]));
			}
			// The words a step shows: its texts, its speech, its arrow's.
			IEnumerable<JToken> words = ((JArray)step["texts"] ?? new JArray()).Concat(((JArray)step["story"] ?? new JArray()).Select(e => e["txt"]));
			foreach (JToken text in words.Concat(new[] { step["tipArrowData"]?["arrowText"] }).Where(t => t != null))
			{
				Assert.True(terms.ContainsKey((string)text), (string)text);
			}
			if ((string)step["type"] == "prefab screen")
			{
				Assert.True(manifest.ContainsKey((string)prefabs[(string)step["prefab"]]), (string)step["prefab"]);
			}
		}
		// The intro battle won is the intro's first checkpoint.
		Assert.Contains(battles, b => (int)b["mapID"] == 2000 && (int)b["winKey"] == 151);
	}

	// Every bundle the start asks for is in its set's manifest, with its folder.
	[Fact]
	public void TheBundlesTheStartDownloadsAreInTheManifests()
	{
		List<string> menus = new List<string> { "audiosource", "languagesource", "bindata", "prefabs_menus", "intro_part02", "tutorial", "sprite_intro_tutorial_bundle",
			"scene_battle", "sprite_healthbars_bundle", VillageManager.VILLAGE_SCENE_BUNDLE, VillageManager.TUTORIAL_SCENE_BUNDLE, VillageManager.MENUS_SCENE_BUNDLE };
		menus.AddRange(VillageManager.REQUIRED_BUNDLE_LIST);
		Dictionary<string, List<string>> sets = new Dictionary<string, List<string>>
		{
			{ "menus", menus },
			{ "environments", new List<string> { "prefabs_environments" } },
			{ "characters", new List<string> { "prefabs_characters", "shardofwhispers_bundle" } },
		};
		foreach (GSDownloadQueue entry in GSDownloadQueue.sortedDownloadQueue())
		{
			sets[entry.directory].Add(entry.assetbundle);
		}
		foreach (KeyValuePair<string, List<string>> set in sets)
		{
			JObject manifest = (JObject)Json("Bundles", set.Key, "AssetBundleManifest.json");
			foreach (string bundle in set.Value)
			{
				Assert.True(manifest.ContainsKey(bundle), set.Key + " lacks " + bundle);
			}
			foreach (JProperty bundle in manifest.Properties())
			{
				Assert.True(Directory.EnumerateFiles(Path.Combine(Application.dataPath, "Bundles", bundle.Name)).Any(), "no folder " + bundle.Name);
			}
		}
	}
}
