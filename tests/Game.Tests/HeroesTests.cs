// The hero jobs from the village, through the game's own menus against the game server stand-in:
// a summon, a gacha box, the shop (an unpaid app store purchase and a coin purchase), experience
// items, a rank-up and an awakening on a hero, a pet equipped and upgraded; then the refusals they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a new instance for each test, so every test runs the constructor and then Dispose.
/// The tests read the player's state through static accessors (User, CurrencyManager) and call the
/// server through ServerManager.Instance, with Wait turning its callbacks into blocking calls.
/// </summary>
public class HeroesTests : GameTest
{
	/// <summary>
	/// Both alias the currency manager's own type codes, so getCurrency here reads the same
	/// balances the game's menus change.
	/// </summary>
	const int COINS = CurrencyManager.SOFT_CURRENCY_TYPE;
	const int CROWNS = CurrencyManager.HARD_CURRENCY_TYPE;
	/// <summary>
	/// Class IDs for GetUnitByClassID and the "Hero_&lt;classID&gt;" buttons: TIM is a hero the new
	/// player already has at level 1, while GRUB appears only once summoned.
	/// </summary>
	const int TIM = 86, GRUB = 89;
	/// <summary>
	/// Item IDs of summon keys. Each one is passed to GSSummonKey.ByItemID to get the key row whose
	/// id a summon request takes, and is also the suffix of the key's button name
	/// "SummonKey_&lt;id&gt;".
	/// </summary>
	const int EVENT_KEY = 205, BASIC_KEY = 201, GOLDEN_KEY = 202;
	/// <summary>
	/// The first two are item IDs. HATCH_PET_EGG is instead the crafting id that
	/// SendMSG_villageCraft takes to turn a held egg into a pet.
	/// </summary>
	const int SMALL_EXP_POTION = 9001, PET_EGG = 14001, HATCH_PET_EGG = 40;

	/// <summary>
	/// Kept from the constructor so tests can call OpenMenu on it and reach its buttons such as
	/// m_ButtonHeroes.
	/// </summary>
	readonly VillageManager village;

	// A new player past the intro, in the village, as the start path brings him there.
	public HeroesTests()
	{
		// Runs in each test's constructor, so every test starts from the same new player rather
		// than from what another test left.
		village = VillageStart.Enter();
	}

	/// <summary>
	/// The steps run in order: the game restart comes first, then the check-in flag is cleared on
	/// the shared SocialManager instance, then the base teardown, and only then is the server
	/// stopped and the endpoints variable cleared.
	/// </summary>
	public override void Dispose()
	{
		// RestartGame runs only while a ServerManager instance exists; without one, only the
		// resets below run.
		if (ServerManager.Instance != null)
		{
			StartSceneManager.RestartGame();
		}
		SocialManager.Instance.userCheckinDone = false;
		base.Dispose();
		GameServer.Stop();
		// Cleared so that a later test does not read this test's endpoints URL from the process
		// environment.
		Environment.SetEnvironmentVariable("GAME_ENDPOINTS_URL", null);
	}

	/// <summary>
	/// Read on every access, so tests fetch a hero again through it after a server call that
	/// changes the hero, instead of keeping the Character they had before the call.
	/// </summary>
	static LocalUser User
	{
		get { return BlitzHelper.currentUser; }
	}

	static int Held(int itemID)
	{
		// An item with no entry counts as 0, so Held(x) == 0 holds whether a spent item's entry
		// was removed or set to zero.
		return User.items.TryGetValue(itemID, out int n) ? n : 0;
	}

	/// <summary>
	/// Makes a callback-style server call blocking. The request is sent with a callback that stores
	/// the response, and the player loop runs until it arrives, with a limit of 100 passed to
	/// RunUntil. A failed answer is returned like a good one, so callers assert success or
	/// errorCode themselves.
	/// </summary>
	static ServerObj_Response Wait(Action<Action<ServerObj_Response>> send)
	{
		ServerObj_Response answer = null;
		// The lambda captures the local, so the condition given to RunUntil sees the answer once
		// the callback sets it.
		send(r => answer = r);
		Assert.True(PlayerLoop.RunUntil(() => answer != null, 100), "no answer");
		return answer;
	}

	static void Give(int itemID, int quantity)
	{
		// Items are added straight through the server and success is asserted, so a test starts
		// with known holdings without buying them in a menu.
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_addItem(itemID, quantity, false, done)).success);
	}

	static T Open<T>(string button) where T : GameMenu
	{
		// Clicks by GameObject name, then gives the menu 10 frames to open. NotNull fails the test
		// if no menu of type T is open by then.
		Commands.Click(button);
		PlayerLoop.RunFrames(10);
		T menu = VillageManager.TryGetMenu<T>();
		Assert.NotNull(menu);
		return menu;
	}

	// ---- the jobs ----

	[Fact]
	public void ASummonWithAKeyBringsTheHeroOfItsGroup()
	{
		// Given before the summoner opens, so the key is listed when its rows are built.
		Give(EVENT_KEY, 1);
		// The new hero is detected by this count growing, since the result screen only comes later
		// in the sequence.
		int heroes = User.units.Count;
		// The heroes button's badge counts the new heroes.
		Text badge = village.m_ButtonHeroes.transform.Find(AlertManager.Get().m_NewNotificationPrefab.name + "(Clone)").GetComponentInChildren<Text>(true);
		// int.Parse throws if the badge is not a number. The count read here makes the later check
		// expect exactly one more, e.g. "2" before and "3" after.
		int newHeroes = int.Parse(badge.text);
		menu_HeroSummoner summoner = Open<menu_HeroSummoner>("m_ButtonSummon");

		// The event key's group is one hero the new player lacks: the key goes in, the hero comes out.
		Commands.Click("SummonKey_" + EVENT_KEY);
		Assert.True(PlayerLoop.RunUntil(() => User.units.Count > heroes, 200), "no hero summoned");
		Assert.NotNull(User.GetUnitByClassID(GRUB));
		// The only event key held was the one given, so spending it leaves 0.
		Assert.Equal(0, Held(EVENT_KEY));

		// The sequence ends on the result.
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>() != null, 200));
		Assert.Equal(GRUB, UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>().GetUnit().classID);
		// Compared as text, the way the badge shows it.
		Assert.Equal((newHeroes + 1).ToString(), badge.text);
		Assert.True(badge.gameObject.activeSelf);
	}

	[Fact]
	public void SummonsFillTheStarBarWhoseKeyIsListedAndSummons()
	{
		// The star key's item ID comes from the list item's static field rather than a constant
		// here.
		int starKey = expandListItem_SummonKey.s_starKeyID;
		menu_HeroSummoner summoner = Open<menu_HeroSummoner>("m_ButtonSummon");
		// Not listed while none is held.
		Assert.Null(GameObject.Find("SummonKey_" + starKey));
		Commands.Click("SummonKey_" + BASIC_KEY);
		// One basic summon fills a quarter of the bar, compared exactly with 0.25f, so four
		// summons fill it: the one here plus the three below.
		Assert.True(PlayerLoop.RunUntil(() => summoner.GetStarPointsPercent() == 0.25f, 200), "no star points");
		// Three summons more fill the bar: its points become a star key, listed while held.
		Give(BASIC_KEY, 3);
		for (int i = 0; i < 3; i++)
		{
			Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(BASIC_KEY).id, 1, done)).success);
		}
		// The full bar became exactly one star key, and the points went back to 0 instead of
		// carrying over.
		Assert.Equal(1, Held(starKey));
		Assert.Equal(0, CurrencyManager.getCurrency(CurrencyManager.STAR_POINTS_TYPE));
		// The earlier menu summon's result is still on screen; its Okay is clicked, then the
		// summoner is closed and reopened, so it is checked again after the star key is held.
		Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("m_ButtonOkay") != null, 300));
		Commands.Click("m_ButtonOkay");
		Commands.Click("m_ButtonClose");
		PlayerLoop.RunFrames(10);
		Open<menu_HeroSummoner>("m_ButtonSummon");
		Commands.Click("SummonKey_" + starKey);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>() != null, 300), "no result shown");
		Assert.Equal(0, Held(starKey));
		Character hero = UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>().GetUnit();
		// The hero is checked against the summon group table rather than a fixed ID: some row of
		// the star key's group must name the hero's character.
		Assert.Contains(GSSummonGroup.data.Values, row => row.summonGroupID == GSSummonKey.ByItemID(starKey).summonGroupID && row.characterID == GSCharacter.ByClassID(hero.classID).id);
	}

	[Fact]
	public void TheDailyKeyDueAgainIsListedAtTheSummonersOpening()
	{
		// A returning player whose last free summon, cached on the device, was a day ago.
		PlayerPrefs.SetInt("RESETPREF_" + ResetTimerManager.ResetType.freeSummon, (int)DBTimeHelper.GetCurrentDBTimestamp() - 86401);
		Open<menu_HeroSummoner>("m_ButtonSummon");
		// The daily key is granted by opening the summoner; nothing else here gives it.
		Assert.True(PlayerLoop.RunUntil(() => Held(ResetTimerManager.DAILY_SUMMON_KEY_ID) == 1, 100), "no daily key");
		// Two frames more let the key's row show its count before m_TxtQuantity is read. First
		// throws if the row has no child of that name.
		PlayerLoop.RunFrames(2);
		Assert.Equal("x1", GameObject.Find("SummonKey_" + ResetTimerManager.DAILY_SUMMON_KEY_ID).GetComponentsInChildren<Text>().First(t => t.name == "m_TxtQuantity").text);
	}

	[Fact]
	public void AGachaBoxBuySpendsItsPriceAndDrawsOneOfItsPrizes()
	{
		long crowns = CurrencyManager.getCurrency(CROWNS);
		GSGachaBox box = GSGachaBox.data["box3"];
		// Makes sure the player can afford the box, so the buy takes the paid path and not the
		// short-of-currency one.
		Assert.True(crowns >= box.Cost);
		menu_Shop shop = Open<menu_Shop>("m_ButtonStore");
		// Switches to the packs tab so that the box's "StoreItem_<id>" button exists to click.
		shop.SetMenuState(menu_Shop.StoreCategory.packs);
		Commands.Click("StoreItem_" + box.StoreItem);
		// Both checks are needed: the menu object can exist while it is inactive.
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_GachaBox>() != null && VillageManager.TryGetMenu<menu_GachaBox>().gameObject.activeInHierarchy, 100));

		// The box shows its prizes once its draws left have come.
		int prizes = GSGachaList.ByGachaBoxID(box.id).Count;
		// Waits until one reward row shows for each gacha list entry of the box.
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<listItem_GachaBoxReward>().Length == prizes, 100), "no prizes shown");
		GSStoreItems bought = null;
		ShopPurchaseManager.Purchase purchased = item => bought = item;
		// OnPurchase is a static event reached through the type, so the handler is removed in
		// finally; otherwise it would outlive the test and keep writing to this test's local.
		ShopPurchaseManager.OnPurchase += purchased;
		try
		{
			VillageManager.TryGetMenu<menu_GachaBox>().ButtonPurchase();
			Assert.True(PlayerLoop.RunUntil(() => bought != null, 100), "no purchase");
		}
		finally
		{
			ShopPurchaseManager.OnPurchase -= purchased;
		}
		// The purchase reported is the box's own store item.
		Assert.Equal(box.StoreItem, bought.ID);

		// Crowns fell by exactly the box's Cost, e.g. from 500 with a Cost of 100 to 400.
		Assert.Equal(crowns - box.Cost, CurrencyManager.getCurrency(CROWNS));
		ServerObj_Response left = Wait(done => ServerManager.Instance.SendMSG_getUserGachaItems(box.id, done));
		// The draws left, summed over the box's entries, come to 1.
		Assert.Equal(1, left.gachaItems.Values.Sum(entry => entry.quantity));

		// The draw's cards show, the screen closes, and its close callback lets a second draw through.
		RewardSequenceScreen screen = VillageManager.TryGetMenu<RewardSequenceScreen>();
		Assert.True(PlayerLoop.RunUntil(() => screen.CardRenderer.enabled, 100), "no card shown");
		// A limit of 600 lets the whole card sequence play out before the screen closes.
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() == null, 600), "the reward screen stays");
		VillageManager.TryGetMenu<menu_GachaBox>().ButtonPurchase();
		// A second draw is accepted only after the screen closes; it shows up as a total fall of
		// twice Cost, e.g. 500 - 2 × 100 = 300.
		Assert.True(PlayerLoop.RunUntil(() => CurrencyManager.getCurrency(CROWNS) == crowns - 2 * box.Cost, 100), "no second draw");
	}

	[Fact]
	public void AnUnpaidAppStorePurchaseChangesNothingWhileACoinPurchaseSpendsCoins()
	{
		// The start path started the app store.
		Assert.NotNull(IAPPurchaser.Instance);
		// The store must finish initializing within a limit of 10 before the shop is used.
		Assert.True(PlayerLoop.RunUntil(() => IAPPurchaser.Instance.IsInitialized(), 10));
		menu_Shop shop = Open<menu_Shop>("m_ButtonStore");

		// The billing stand-in answers unpaid: the purchase fails and the player keeps what he had.
		long crowns = CurrencyManager.getCurrency(CROWNS), coins = CurrencyManager.getCurrency(COINS);
		// The total of all item quantities, so any item added or removed changes it.
		int items = User.items.Values.Sum();
		shop.SetMenuState(menu_Shop.StoreCategory.currencies);
		// Store item 2 on the currencies tab; m_ButtonBuy then starts an app store purchase for
		// it.
		Commands.Click("StoreItem_2");
		Commands.Click("m_ButtonBuy");
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<menu_ShopBuyFailed>() != null, 100), "no failure shown");
		// The recorded product ID shows the purchase reached billing instead of stopping in the
		// menu.
		Assert.Contains("iap_pack2", BillingStandIn.PurchasesStarted);
		Assert.Equal(crowns, CurrencyManager.getCurrency(CROWNS));
		Assert.Equal(coins, CurrencyManager.getCurrency(COINS));
		Assert.Equal(items, User.items.Values.Sum());
		VillageManager.TryGetMenu<menu_ShopBuyFailed>().CloseMenu();
		// The failure menu is closed and given frames so the shop takes clicks again.
		PlayerLoop.RunFrames(10);

		// A basic key for coins: its crafting's price is spent, the key is given.
		int keys = Held(BASIC_KEY);
		// Takes the first requirement of store item 3's crafting recipe as its coin price, which
		// the final assertion checks against the coin balance.
		int price = DB.CraftingDB.GetCraftingRequirement(DB.StoreDB.GetStoreItem(3).craftingID).First().reqVal;
		shop.SetMenuState(menu_Shop.StoreCategory.keys);
		Commands.Click("StoreItem_3");
		Commands.Click("m_ButtonBuy");
		// Waits on the key count, which changes when the server answers.
		Assert.True(PlayerLoop.RunUntil(() => Held(BASIC_KEY) > keys, 100), "no key bought");
		Assert.Equal(coins - price, CurrencyManager.getCurrency(COINS));
	}

	[Fact]
	public void ExperienceItemsUsedOnAHeroLevelItUp()
	{
		// Three are given so that using one leaves a countable two.
		Give(SMALL_EXP_POTION, 3);
		menu_HeroGrid grid = Open<menu_HeroGrid>("m_ButtonHeroes");
		Commands.Click("Hero_" + TIM);
		PlayerLoop.RunFrames(10);
		menu_HeroCollections hero = VillageManager.TryGetMenu<menu_HeroCollections>();
		Assert.Equal(TIM, hero.GetCharacter().classID);
		// A new player's Tim starts at level 1.
		Assert.Equal(1, hero.GetCharacter().level);

		hero.ButtonTemp_Exp();
		PlayerLoop.RunFrames(5);
		Assert.True(hero.IsXPItemMenuOpen());
		// Single fails unless exactly one experience item row is listed, which is the potion
		// given.
		listItem_ExpCrystal potion = UnityEngine.Object.FindObjectsOfType<listItem_ExpCrystal>().Single();
		potion.ButtonPressed();
		// One potion used: 3 becomes 2.
		Assert.True(PlayerLoop.RunUntil(() => Held(SMALL_EXP_POTION) == 2, 100), "the potion was not used");

		Character tim = User.GetUnitByClassID(TIM);
		// One potion gives 100 experience, which is enough to leave level 1.
		Assert.Equal(100, tim.GetExperience());
		Assert.True(tim.level > 1);
		// The potion counts for the day's goal of using them (QuestDB_DailyQuests 3: two potions).
		Assert.Equal(0.5f, User.activeQuests.Single(quest => quest.questID == 3).progress);

		// Closing the items (their close button) shows the level-up, which plays through to its Okay.
		int exceptions = 0;
		// Counts only LogType.Exception messages. Unity logs an exception thrown in a frame's
		// callbacks instead of passing it to the test, so this is how one raised during the close
		// or the level-up is caught.
		void Count(string condition, string stackTrace, LogType type) => exceptions += type == LogType.Exception ? 1 : 0;
		Application.logMessageReceived += Count;
		Commands.Click("m_ExpItemsMenu/m_CloseButton");
		PlayerLoop.RunFrames(200);
		Assert.True(UnityEngine.Object.FindObjectOfType<submenu_LevelUp>() != null, "no level-up shown");
		Commands.Click("m_LevelUpMenu/m_ButtonOkay");
		PlayerLoop.RunFrames(150);
		// Unsubscribed before asserting, so a failing assertion does not leave the handler on
		// Application's static event.
		Application.logMessageReceived -= Count;
		Assert.Equal(0, exceptions);
	}

	[Fact]
	public void ARankUpSpendsTheHerosPiecesAndCoins()
	{
		// A freshly summoned Grub at rank 1, so a rank-up has something to take it to.
		Character grub = SummonGrub();
		// Costs are looked up for the hero as it is now.
		GSCharacterRankUp cost = GSCharacterRankUp.GetRankUpCosts(grub);
		// Exactly the tokens the rank-up takes, so spending them leaves none.
		Give(grub.tokenItemID, cost.tokenQuantity);
		long coins = CurrencyManager.getCurrency(COINS);
		// Opens the hero's page directly by its unitID, skipping the hero grid.
		village.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu => menu.Setup(true, grub.unitID));
		PlayerLoop.RunFrames(10);

		Commands.Click("m_ButtonRankup");
		// One rank-up takes the hero from rank 1 to 2.
		Assert.True(PlayerLoop.RunUntil(() => User.units[grub.unitID].rank == 2, 100), "no rank-up");
		Assert.True(VillageManager.TryGetMenu<menu_HeroCollections>().rankupTutDone);
		Assert.Equal(0, Held(grub.tokenItemID));
		// Coins fell by exactly the rank-up's coinCost.
		Assert.Equal(coins - cost.coinCost, CurrencyManager.getCurrency(COINS));
	}

	[Fact]
	public void ASkillsPopupAwakensTheHeroWithItsRecipe()
	{
		Character grub = SummonGrub();
		Give(130001, 2);
		// The recipe's two items are given in the amounts the awakening spends, so both reach zero
		// after it.
		Give(130002, 1);
		long coins = CurrencyManager.getCurrency(COINS);
		village.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu => menu.Setup(true, grub.unitID));
		PlayerLoop.RunFrames(10);
		Commands.Click("m_ButtonSkills");
		PlayerLoop.RunFrames(5);
		// The skill's row opens the info popup whose button starts the awakening.
		Commands.Click("Skill_grub_attack");
		PlayerLoop.RunFrames(5);

		Commands.Click("m_SkillInfoPopup/m_Button");
		Assert.True(PlayerLoop.RunUntil(() => User.units[grub.unitID].awakenedLevel == 1, 100), "not awakened");
		Assert.Equal(0, Held(130001) + Held(130002));
		// The awakening's coin price here is 1000.
		Assert.Equal(coins - 1000, CurrencyManager.getCurrency(COINS));
	}

	[Fact]
	public void APetIsEquippedOnAHeroThenUpgraded()
	{
		Pet pet = HatchPet();
		Character tim = User.GetUnitByClassID(TIM);
		Give(SMALL_EXP_POTION, 1);
		// One potion lifts Tim above the new pet's level 1, which an upgrade needs. Tim is then
		// fetched again for his new level.
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageUseExpItems(tim.unitID, SMALL_EXP_POTION, 1, done)).success);
		tim = User.GetUnitByClassID(TIM);
		Assert.True(tim.level > pet.level);

		village.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu => menu.Setup(true, tim.unitID));
		PlayerLoop.RunFrames(10);
		menu_HeroCollections hero = VillageManager.TryGetMenu<menu_HeroCollections>();
		// The enum is cast because SetMenuState takes an int.
		hero.SetMenuState((int)menu_HeroCollections.MenuState.PETS);
		Assert.True(PlayerLoop.RunUntil(() => hero.GetPetsMenu() != null && hero.GetPetsMenu().gameObject.activeInHierarchy, 100), "no pets panel");

		// The first equip is free; the pet becomes the hero's active one.
		long coins = CurrencyManager.getCurrency(COINS);
		Commands.Click("Pet_" + pet.petID);
		PlayerLoop.RunFrames(5);
		Commands.Click("m_EquipButton");
		Assert.True(PlayerLoop.RunUntil(() => User.pets[pet.petID].timesEquipped == 1, 100), "not equipped");
		Assert.Equal(tim.unitID, User.pets[pet.petID].unitID);
		// Same means activePet is the very Pet object kept in User.pets, not a copy.
		Assert.Same(User.pets[pet.petID], User.GetUnitByClassID(TIM).activePet);
		Assert.Equal(coins, CurrencyManager.getCurrency(COINS));

		// An upgrade spends its coins and raises the level; the server takes it when the panel moves on.
		int cost = User.pets[pet.petID].upgradeCost;
		Commands.Click("m_UpgradeButton");
		PlayerLoop.RunFrames(5);
		// The level and coins change on the client after a few frames, before anything reaches the
		// server.
		Assert.Equal(2, User.pets[pet.petID].level);
		Assert.Equal(coins - cost, CurrencyManager.getCurrency(COINS));
		// Setting the panel up again, with no pet and the same hero, moves it on and sends the
		// upgrade. The unchanged coins afterward show the server's answer does not charge a second
		// time.
		UnityEngine.Object.FindObjectOfType<submenu_PetInfo>().Setup(null, User.GetUnitByClassID(TIM));
		PlayerLoop.RunFrames(30);
		Assert.Equal(coins - cost, CurrencyManager.getCurrency(COINS));
	}

	[Fact]
	public void APetUpgradedThenUnequippedIsListedAgainAndKeepsItsUpgrade()
	{
		Pet pet = HatchPet();
		Character tim = User.GetUnitByClassID(TIM);
		Give(SMALL_EXP_POTION, 1);
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageUseExpItems(tim.unitID, SMALL_EXP_POTION, 1, done)).success);
		village.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu => menu.Setup(true, tim.unitID));
		PlayerLoop.RunFrames(10);
		menu_HeroCollections hero = VillageManager.TryGetMenu<menu_HeroCollections>();
		hero.SetMenuState((int)menu_HeroCollections.MenuState.PETS);
		// Waits for the pet's row in the list of pets not on a hero.
		Assert.True(PlayerLoop.RunUntil(() => GameObject.Find("Pet_" + pet.petID) != null, 100), "no pet's row");

		Commands.Click("Pet_" + pet.petID);
		PlayerLoop.RunFrames(5);
		Commands.Click("m_EquipButton");
		Assert.True(PlayerLoop.RunUntil(() => User.pets[pet.petID].timesEquipped == 1, 100), "not equipped");
		// Once equipped, the pet's row leaves the list.
		Assert.Null(GameObject.Find("Pet_" + pet.petID));
		long coins = CurrencyManager.getCurrency(COINS);
		int cost = User.pets[pet.petID].upgradeCost;
		Commands.Click("m_UpgradeButton");
		PlayerLoop.RunFrames(5);
		Commands.Click("m_UnequipButton");
		PlayerLoop.RunFrames(30);
		// A unitID of 0 means the pet is on no hero, as HatchPet asserts for a new pet.
		Assert.Equal(0, User.pets[pet.petID].unitID);
		Assert.NotNull(GameObject.Find("Pet_" + pet.petID));

		// The server took the upgrade sent after the unequip: the pet sells at level 2's price, and the
		// coins it answers are less the upgrade's.
		float price = User.pets[pet.petID].sellPrice;
		ServerObj_Response sold = Wait(done => ServerManager.Instance.SendMSG_villageSellPet(new System.Collections.Generic.List<int> { pet.petID }, done));
		Assert.Equal(Mathf.RoundToInt(price), sold.petsRemoved.Single().sellValue);
		// E.g. 1000 coins, an upgrade of 50 and a sale of 30 leave 980.
		Assert.Equal(coins - cost + sold.petsRemoved.Single().sellValue, CurrencyManager.getCurrency(COINS));
	}

	// ---- the rules ----

	[Fact]
	public void ASummonWithoutTheKeyIsRefused()
	{
		Assert.Equal(0, Held(GOLDEN_KEY));
		int heroes = User.units.Count;
		// Sent straight to the server; the summoner would open the out-of-keys panel instead.
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(GOLDEN_KEY).id, 1, done));

		Assert.False(answer.success);
		// A missing key is reported with the same code as short currency.
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, answer.errorCode);
		Assert.Equal(heroes, User.units.Count);

		// In the summoner, a key held none of opens the out-of-keys panel instead.
		menu_HeroSummoner summoner = Open<menu_HeroSummoner>("m_ButtonSummon");
		Commands.Click("SummonKey_" + GOLDEN_KEY);
		PlayerLoop.RunFrames(5);
		Assert.True(UnityEngine.Object.FindObjectOfType<submenu_SummonOutOfKeys>() != null);
		Assert.Equal(heroes, User.units.Count);
	}

	[Fact]
	public void AnOwnedHeroSummonedAgainGivesItsPieces()
	{
		// The basic key's group holds only heroes a new player has.
		Assert.True(Held(BASIC_KEY) > 0);
		int heroes = User.units.Count;
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(BASIC_KEY).id, 1, done));

		// The summon succeeds, yet no unit is added because the hero is already owned.
		Assert.True(answer.success);
		Assert.Equal(heroes, User.units.Count);
		// Single fails unless exactly one item line came back: the pieces.
		itemsAddedObj pieces = answer.itemsAdded.Single();
		Assert.Equal((int)ItemCategory.UnitPiece, DB.ItemDB.GetItem(pieces.itemID).category);
		// The amount held equals the amount added, so the player held none of these pieces before.
		Assert.Equal(pieces.quantity, Held(pieces.itemID));
	}

	[Fact]
	public void AGoldenKeyDrawOfAHeroThePlayerLacksShowsHimJoined()
	{
		// The golden key's group gives pieces of its heroes: Kai, whom a new player has, and Mira, drawn here, who joins whole.
		Give(GOLDEN_KEY, 1);
		int heroes = User.units.Count;
		Open<menu_HeroSummoner>("m_ButtonSummon");
		Commands.Click("SummonKey_" + GOLDEN_KEY);
		Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>() != null, 300), "no result shown");

		Character hero = UnityEngine.Object.FindObjectOfType<subMenu_SummonResult>().GetUnit();
		// The drawn hero joins as a unit, one more than before.
		Assert.Equal(heroes + 1, User.units.Count);
		Assert.Same(hero, User.GetUnitByClassID(hero.classID));
		// The hero's row in the golden key's group gives pieces, yet the lacking hero joined
		// whole.
		Assert.Contains(GSSummonGroup.data.Values, row => row.summonGroupID == GSSummonKey.ByItemID(GOLDEN_KEY).summonGroupID && row.characterID == GSCharacter.ByClassID(hero.classID).id && row.heroPiecesMin != null);
	}

	[Fact]
	public void AGachaDrawGivesItsItemAsItsTileShows()
	{
		// A draw gives its entry's item multiplier times, whatever its number of draws (Quantity).
		// Its one draw of coins gives coins, not items: the next draw then.
		GSGachaBox box = GSGachaBox.data["box3"];
		ServerObj_Response answer;
		GSGachaList entry;
		// Each pass is a full paid draw. Entries whose item gives currency are drawn again instead
		// of checked, since they add currency rather than items.
		do
		{
			answer = Wait(done => ServerManager.Instance.SendMSG_BuyGacha(box.id, done));
			Assert.True(answer.success);
			// Single finds the one entry that the server's gachaItemListID names.
			entry = GSGachaList.ByGachaBoxID(box.id).Single(e => e.id == answer.gacha.gachaItemListID);
		}
		while (DB.ItemDB.GetItem(entry.ItemID).category == (int)ItemCategory.GiveCurrency);
		// Makes sure the two fields differ, so the next check cannot pass by matching the wrong
		// one.
		Assert.NotEqual(entry.multiplier, entry.Quantity);
		// All item lines for the entry's item are summed, e.g. a multiplier of 3 with a Quantity
		// of 5 must give 3.
		Assert.Equal(entry.multiplier, answer.itemsAdded.Where(i => i.itemID == entry.ItemID).Sum(i => i.quantity));
	}

	[Fact]
	public void AHeroTokenRewardFillsItsBarAndEntriesThatCannotShowArePassedOver()
	{
		// Grub's tokens are the card that fills a bar; a null hero, an unknown item, a null currency
		// and a null pet are left out of the count and are passed over.
		const int GRUB_TOKEN = 110089;
		Give(GRUB_TOKEN, 5);
		// A hand-built response, never sent to the server, holding one real token reward among
		// null and unknown entries.
		ServerObj_Response response = new ServerObj_Response
		{
			unitsAdded = new Dictionary<int, unitDataObj> { { 1, null } },
			itemsAdded = new[] { new itemsAddedObj(1, 1), new itemsAddedObj(GRUB_TOKEN, 5) },
			curAdded = new[] { null, new currAddedObj(100, COINS) },
			petAdded = new Pet[] { null },
		};
		RewardSequenceScreen screen = null;
		// The screen is captured in the Setup callback so its token bar can be read.
		village.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu => { screen = menu; menu.Setup(response, RewardSequenceScreen.Skintype.Treasure); });

		Assert.True(PlayerLoop.RunUntil(() => screen != null && screen.heroTokenFillMenu.progressText.text != "", 300), "no token bar");
		// A tap during the card fills the bar at once.
		float fill = screen.heroTokenFillMenu.progressBar.fillAmount;
		Commands.Click("backgroundButton");
		Assert.True(screen.heroTokenFillMenu.progressBar.fillAmount > fill, "the tap left the bar");
		// The screen must still close with a limit of 900, so the passed-over entries do not stall
		// the sequence.
		Assert.True(PlayerLoop.RunUntil(() => VillageManager.TryGetMenu<RewardSequenceScreen>() == null, 900), "the reward screen stays");
	}

	[Fact]
	public void APurchaseShortOfCurrencyIsRefusedAndSpendsNothing()
	{
		// Silver keys cost crowns: buy until the crowns run short.
		ServerObj_Response answer = null;
		// Crafting 204 buys the item held as 204. The cap of 100 keeps the loop finite; if every
		// craft succeeded, the answer would stay a success and the refusal check below would fail.
		for (int i = 0; i < 100; i++)
		{
			answer = Wait(done => ServerManager.Instance.SendMSG_villageCraft(204, "test", 0, done));
			if (!answer.success) break;
		}
		long crowns = CurrencyManager.getCurrency(CROWNS);
		int keys = Held(204);

		Assert.False(answer.success);
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, answer.errorCode);
		Assert.True(crowns < 50);
		// Other crown spends are refused the same way, and neither the crowns nor the keys change.
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, Wait(done => ServerManager.Instance.SendMSG_BuyGacha("box3", done)).errorCode);
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, Wait(done => ServerManager.Instance.SendMSG_buyKitsuneChips(1000, done)).errorCode);
		Assert.Equal(crowns, CurrencyManager.getCurrency(CROWNS));
		Assert.Equal(keys, Held(204));
	}

	[Fact]
	public void KitsuneChipsAreBoughtWithCrowns()
	{
		long crowns = CurrencyManager.getCurrency(CROWNS), coins = CurrencyManager.getCurrency(COINS);
		// E.g. at a rate of 2, ten chips cost 20 crowns and add 10 coins.
		int rate = GSProperties.ByIdAsInt("crowns per kitsune chip");

		Assert.True(Wait(done => ServerManager.Instance.SendMSG_buyKitsuneChips(10, done)).success);

		Assert.Equal(coins + 10, CurrencyManager.getCurrency(COINS));
		Assert.Equal(crowns - 10 * rate, CurrencyManager.getCurrency(CROWNS));
	}

	[Fact]
	public void ARankUpWithoutTheHerosPiecesIsRefused()
	{
		Character tim = User.GetUnitByClassID(TIM);
		// A new player's Tim lacks the pieces, so he cannot rank up.
		Assert.False(tim.canRankUp);
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_villageRankUpUnit(tim.unitID, done));

		Assert.False(answer.success);
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, answer.errorCode);
		// A refusal leaves him at rank 1.
		Assert.Equal(1, User.GetUnitByClassID(TIM).rank);
	}

	[Fact]
	public void ExperienceItemsStopAtTheRanksLevelCap()
	{
		Character tim = User.GetUnitByClassID(TIM);
		// With no potion held, using one is refused as short currency.
		Assert.Equal(Messages.NOT_ENOUGH_CURRENCY, Wait(done => ServerManager.Instance.SendMSG_villageUseExpItems(tim.unitID, SMALL_EXP_POTION, 1, done)).errorCode);

		// A batch large enough to reach the cap of Tim's rank.
		Give(9002, 50);
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_villageUseExpItems(tim.unitID, 9002, 50, done));
		Assert.True(answer.success);
		tim = User.GetUnitByClassID(TIM);
		// The level stops at maxLevel rather than going past it.
		Assert.Equal(tim.maxLevel, tim.level);

		Give(SMALL_EXP_POTION, 1);
		answer = Wait(done => ServerManager.Instance.SendMSG_villageUseExpItems(tim.unitID, SMALL_EXP_POTION, 1, done));
		Assert.False(answer.success);
		// At the cap, use is refused as a bad request rather than short currency, and the potion
		// is kept.
		Assert.Equal(Messages.BAD_REQUEST, answer.errorCode);
		Assert.Equal(1, Held(SMALL_EXP_POTION));
	}

	[Fact]
	public void APetCannotPassItsHerosLevelNorBeSoldWhileEquipped()
	{
		Pet pet = HatchPet();
		Character tim = User.GetUnitByClassID(TIM);
		// Equipped straight through the server, so no menu is involved.
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageEquipPet(pet.petID, tim.unitID, done)).success);
		Assert.Equal(tim.unitID, User.pets[pet.petID].unitID);

		// The pet at level 1 on Tim at level 1 cannot be raised to 2.
		Assert.Equal(Messages.BAD_REQUEST, Wait(done => ServerManager.Instance.SendMSG_villageUpgradePet(pet.petID, 1, done)).errorCode);
		Assert.Equal(Messages.BAD_REQUEST, Wait(done => ServerManager.Instance.SendMSG_villageSellPet(new System.Collections.Generic.List<int> { pet.petID }, done)).errorCode);
		// The refused sale leaves the pet owned.
		Assert.True(User.pets.ContainsKey(pet.petID));

		// Unequipped, it sells for coins.
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageUnequipPet(pet.petID, tim.unitID, done)).success);
		long coins = CurrencyManager.getCurrency(COINS);
		ServerObj_Response sold = Wait(done => ServerManager.Instance.SendMSG_villageSellPet(new System.Collections.Generic.List<int> { pet.petID }, done));
		Assert.True(sold.success);
		Assert.False(User.pets.ContainsKey(pet.petID));
		Assert.Equal(coins + sold.petsRemoved.Single().sellValue, CurrencyManager.getCurrency(COINS));
		// The server's sale value is the pet's sellPrice rounded to a whole number.
		Assert.Equal(Mathf.RoundToInt(pet.sellPrice), sold.petsRemoved.Single().sellValue);
	}

	// ---- helpers ----

	Character SummonGrub()
	{
		Give(EVENT_KEY, 1);
		// The event key's group gives Grub to a new player who lacks him.
		Assert.True(Wait(done => ServerManager.Instance.SendMSG_villageSummon(GSSummonKey.ByItemID(EVENT_KEY).id, 1, done)).success);
		Character grub = User.GetUnitByClassID(GRUB);
		Assert.NotNull(grub);
		return grub;
	}

	// A pet egg hatched by its crafting.
	Pet HatchPet()
	{
		Give(PET_EGG, 1);
		// The egg is hatched by crafting; its other arguments are the ones this test passes.
		ServerObj_Response answer = Wait(done => ServerManager.Instance.SendMSG_villageCraft(HATCH_PET_EGG, "test", 0, done));
		Assert.True(answer.success);
		Pet pet = User.pets[answer.petAdded.Single().petID];
		// A hatched pet starts at level 1 and on no hero (unitID 0), which the pet tests count on.
		Assert.Equal(1, pet.level);
		Assert.Equal(0, pet.unitID);
		return pet;
	}
}
