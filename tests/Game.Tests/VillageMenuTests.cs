// The village's menu framework: menus opened from the village stand on its menu stack, the top of
// the stack sets the top bar, and the village's buttons and top bar come back when the last closes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class VillageMenuTests : GameTest
{
	public override void Dispose()
	{
		VillageStart.Leave();
		base.Dispose();
	}

	/// <summary>A menu that shows the stamina and coins readouts, as the team and quest menus do.</summary>
	public class StaminaMenu : GameMenu, IGameMenu
	{
		public bool closed;

		public void ChangeTopConfig()
		{
			VillageManager.Instance.SetTopVisible(true, false, true);
		}

		public override void OnMenuClose()
		{
			closed = true;
		}
	}

	/// <summary>A menu that hides the top bar, as the profile menu does.</summary>
	public class FullScreenMenu : GameMenu, IGameMenu
	{
		public void ChangeTopConfig()
		{
			VillageManager.Instance.SetTopVisible(false);
		}
	}

	// Logged in, as the game always enters the village.
	static VillageManager EnterVillage()
	{
		return VillageStart.Enter();
	}

	// A tab the prefab wires reaches the handler of the menu made from it, through a tap.
	[Fact]
	public void AShopTabTappedShowsItsCategory()
	{
		EnterVillage();
		Commands.Run("click m_ButtonStore");
		PlayerLoop.RunFrames(10);
		menu_Shop shop = VillageManager.TryGetMenu<menu_Shop>();
		Assert.NotEqual(menu_Shop.StoreCategory.keys, shop.GetCategory());
		Commands.Run("click Tab_keys");
		Assert.Equal(menu_Shop.StoreCategory.keys, shop.GetCategory());
		Assert.NotNull(GameObject.Find("StoreItem_3"));
	}

	[Fact]
	public void AMenuOpenedFromTheVillageSetsTheTopBarAndClosingItGoesBackHome()
	{
		VillageManager village = EnterVillage();
		Assert.Equal(GameState.Village, GameStateManager.GetGameState());
		Assert.True(village.AtVillageHome());
		Assert.True(village.m_TopBar.activeSelf);
		Assert.True(village.m_ReadoutDiamonds.activeSelf);
		Assert.True(village.m_ButtonStore.gameObject.activeSelf);

		StaminaMenu opened = null;
		StaminaMenu menu = village.OpenMenu<StaminaMenu>(VillageManager.MenuType.Menu_SideQuests, m => opened = m);
		PlayerLoop.RunFrames(10);

		Assert.Same(menu, opened);
		Assert.True(menu.gameObject.activeInHierarchy);
		Assert.Equal(VillageManager.MenuType.Menu_SideQuests, menu.m_MenuType);
		Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests));
		Assert.Same(menu, VillageManager.TryGetMenu<StaminaMenu>());
		Assert.False(village.AtVillageHome());
		Assert.True(village.m_ReadoutStamina.activeSelf);
		Assert.True(village.m_ReadoutCoins.activeSelf);
		Assert.False(village.m_ReadoutDiamonds.activeSelf);
		Assert.False(village.m_ButtonStore.gameObject.activeSelf);
		Assert.Null(GameObject.Find("m_ButtonMap"));

		// A second menu on top sets the bar; closing it gives the bar back to the one below.
		FullScreenMenu top = village.OpenMenu<FullScreenMenu>(VillageManager.MenuType.Menu_HeroInfo);
		PlayerLoop.RunFrames(10);
		Assert.False(village.m_TopBar.activeSelf);
		top.CloseMenu();
		PlayerLoop.RunFrames(10);
		Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_HeroInfo));
		Assert.True(village.m_TopBar.activeSelf);
		Assert.True(village.m_ReadoutStamina.activeSelf);

		menu.CloseMenu();
		PlayerLoop.RunFrames(10);
		Assert.True(menu.closed);
		Assert.True(menu == null);
		Assert.False(village.IsAnyMenuOpen());
		Assert.True(village.AtVillageHome());
		Assert.True(village.m_ReadoutDiamonds.activeSelf);
		Assert.True(village.m_ButtonStore.gameObject.activeSelf);
		Assert.NotNull(GameObject.Find("m_ButtonMap"));
	}

	// Each menu of the village's buttons closes by its prefab's control, back to the village's home.
	[Fact]
	public void EachVillageMenuClosesByATapBackToTheVillageHome()
	{
		VillageManager village = EnterVillage();
		foreach ((string button, string close) in new[] { ("m_ButtonArena", "m_CloseButton"), ("m_ButtonHeroes", "m_CloseButton"),
			("m_ButtonStore", "m_CloseButton"), ("m_ButtonSummon", "m_ButtonClose"), ("m_ButtonDraftDungeon", "m_CloseButton"),
			("m_ButtonQuests", "backButton"), ("m_ButtonMap", "m_CloseButton"), ("m_ButtonGuilds", "m_CloseButton"),
			("m_ButtonGoals", "m_CloseButton"), ("m_ButtonProfile", "m_CloseButton") })
		{
			Commands.Run("click " + button);
			Assert.True(PlayerLoop.RunUntil(() => !village.AtVillageHome(), 300), button + " opens nothing");
			PlayerLoop.RunFrames(10);
			Commands.Run("click " + close);
			Assert.True(PlayerLoop.RunUntil(village.AtVillageHome, 60), close + " leaves " + button + "'s menu open");
			Assert.True(village.m_ButtonStore.gameObject.activeSelf);
			Assert.True(village.m_LeftBar.activeSelf);
		}
		// A menu over another (the hero screen over the heroes) closes back to the one under it.
		Commands.Run("click m_ButtonHeroes");
		PlayerLoop.RunFrames(10);
		Commands.Run("click Hero_86");
		Assert.True(PlayerLoop.RunUntil(() => village.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection), 60), "Hero_86 opens nothing");
		PlayerLoop.RunFrames(10);
		Commands.Run("click menu_HeroCollections(Clone)/m_CloseButton");
		Assert.True(PlayerLoop.RunUntil(() => !village.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection), 60), "the hero screen stays open");
		Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid));
	}

	[Fact]
	public void AMenuOpenedTwiceIsBroughtBackRatherThanMadeAgain()
	{
		VillageManager village = EnterVillage();
		StaminaMenu first = village.OpenMenu<StaminaMenu>(VillageManager.MenuType.Menu_SideQuests);
		village.OpenMenu<FullScreenMenu>(VillageManager.MenuType.Menu_HeroInfo);
		StaminaMenu again = village.OpenMenu<StaminaMenu>(VillageManager.MenuType.Menu_SideQuests);
		PlayerLoop.RunFrames(10);

		Assert.Same(first, again);
		Assert.True(village.m_ReadoutStamina.activeSelf);

		village.CloseAllMenus();
		PlayerLoop.RunFrames(2);
		Assert.True(village.AtVillageHome());
	}

	[Fact]
	public void TheMenuQueueHoldsItsMenusWhileOneIsOpenThenOpensOneAFrameByPriority()
	{
		VillageManager village = EnterVillage();
		FullScreenMenu open = village.OpenMenu<FullScreenMenu>(VillageManager.MenuType.Menu_HeroInfo);
		PlayerLoop.RunFrames(2);

		List<string> opened = new List<string>();
		VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_Shop, () => opened.Add("shop"), 20);
		VillageManager.MenuQueue.Add<StaminaMenu>(VillageManager.MenuType.Menu_SideQuests, m => opened.Add("side quests"), 30);
		VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_Pvp, () => opened.Add("pvp"), 10);
		// One entry a type: a second shop is dropped.
		VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_Shop, () => opened.Add("second shop"), 1);
		PlayerLoop.RunFrames(5);
		Assert.Empty(opened);

		open.CloseMenu();
		Assert.True(PlayerLoop.RunUntil(() => opened.Count > 0, 30));
		Assert.Equal(new[] { "pvp" }, opened);
		PlayerLoop.RunFrame();
		Assert.Equal(new[] { "pvp", "shop" }, opened);
		PlayerLoop.RunFrames(5);
		Assert.Equal(new[] { "pvp", "shop", "side quests" }, opened);
		Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests));
	}
}
