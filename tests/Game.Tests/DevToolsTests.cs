// The developer tools that run from the village: the debug log menu (every line logged since the
// start, newest first, the whole message on a tap), the D log switches, and the debug canvas that
// D.LogToScreen writes to.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DevToolsTests : GameTest
{
	public override void Dispose()
	{
		D.dcm = null;
		D.uiLogginOn = true;
		D.battleLoggingOn = true;
		VillageStart.Leave();
		base.Dispose();
	}

	// Logged in, as the game always enters the village.
	static VillageManager EnterVillage()
	{
		return VillageStart.Enter();
	}

	static menu_DevDebugLogs OpenDebugLogs(VillageManager village)
	{
		village.ButtonDevDebugLogs();
		PlayerLoop.RunFrames(10);
		menu_DevDebugLogs menu = VillageManager.TryGetMenu<menu_DevDebugLogs>();
		Assert.NotNull(menu);
		return menu;
	}

	static LogMessageListItem Row(menu_DevDebugLogs menu, string condition)
	{
		return menu.GetComponentsInChildren<LogMessageListItem>().FirstOrDefault(row => row.message.Condition == condition);
	}

	static Text RowText(LogMessageListItem row)
	{
		return row.transform.Find("m_MessageText").GetComponent<Text>();
	}

	[Fact]
	public void TheDebugLogMenuShowsTheLinesLoggedBeforeAndWhileItIsOpen()
	{
		VillageManager village = EnterVillage();
		Debug.LogWarning("dev tools: logged before the menu opened");

		menu_DevDebugLogs menu = OpenDebugLogs(village);
		LogMessageListItem before = Row(menu, "dev tools: logged before the menu opened");
		Assert.NotNull(before);
		Assert.Equal("dev tools: logged before the menu opened", RowText(before).text);
		Assert.Equal(Color.yellow, RowText(before).color);

		// A line logged while the menu is open comes in at the top; the row shows its first line.
		Debug.LogError("dev tools: logged while it is open\nits second line");
		LogMessageListItem during = Row(menu, "dev tools: logged while it is open\nits second line");
		Assert.NotNull(during);
		Assert.Equal(0, during.transform.GetSiblingIndex());
		Assert.Equal("dev tools: logged while it is open", RowText(during).text);
		Assert.Equal(Color.red, RowText(during).color);

		// Tapping the row shows the whole message.
		GameObject fullMessage = menu.transform.Find("m_FullMessageContainer").gameObject;
		Assert.False(fullMessage.activeSelf);
		during.transform.Find("m_Button").GetComponent<Button>().onClick.Invoke();
		Assert.True(fullMessage.activeSelf);
		Text fullText = menu.transform.Find("m_FullMessageText").GetComponent<Text>();
		Assert.StartsWith("dev tools: logged while it is open\nits second line\n", fullText.text);
		Assert.Equal(Color.red, fullText.color);

		menu.CloseMenu();
		PlayerLoop.RunFrames(10);
		Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_None));
		Assert.True(village.AtVillageHome());
	}

	[Fact]
	public void TheLogSwitchesKeepTheirLinesOutOfTheLog()
	{
		menu_DevDebugLogs menu = OpenDebugLogs(EnterVillage());

		D.uiLogginOn = false;
		D.LogUI("dev tools: a menu line");
		D.Log("dev tools: a battle line");
		Assert.Null(Row(menu, "dev tools: a menu line"));
		Assert.NotNull(Row(menu, "dev tools: a battle line"));

		D.uiLogginOn = true;
		D.battleLoggingOn = false;
		D.LogWarningUI("dev tools: another menu line");
		D.LogError("dev tools: another battle line");
		Assert.NotNull(Row(menu, "dev tools: another menu line"));
		Assert.Null(Row(menu, "dev tools: another battle line"));
	}

	[Fact]
	public void TheDebugCanvasShowsTheScreenLinesNewestFirstAndSlidesIn()
	{
		DebugCanvasManager canvas = new GameObject("DebugCanvas").AddComponent<DebugCanvasManager>();
		// As the canvas's prefab has them: a panel 300 wide, a text box of many lines.
		RectTransform panel = canvas.panel.GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(300f, 600f);
		canvas.panel = panel;
		canvas.inputField.lineType = InputField.LineType.MultiLineNewline;
		D.LogToScreen("dropped: no canvas yet");

		canvas.init();
		Assert.Same(canvas, D.dcm);
		Assert.Equal(BlitzHelper.internalVersion, canvas.versionText.text);
		D.LogToScreen("first line");
		D.LogToScreen("second line");
		Assert.Equal("second line\nfirst line\n", canvas.inputField.text);

		// The panel starts out of sight, one width to the right, and slides in on the D button.
		PlayerLoop.RunFrames(30);
		Assert.Equal(300f, canvas.panel.localPosition.x);
		canvas.dButtonPressed();
		PlayerLoop.RunFrames(30);
		Assert.Equal(0f, canvas.panel.localPosition.x);
		canvas.dButtonPressed();
		PlayerLoop.RunFrames(30);
		Assert.Equal(300f, canvas.panel.localPosition.x);

		// The canvas outlives the scene it was made in.
		Scenes.Register();
		SceneManager.LoadScene(VillageManager.VILLAGE_SCENE_BUNDLE);
		PlayerLoop.RunFrames(5);
		Assert.True(canvas != null);
	}
}
