using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What menu_Guild's prefab holds that the game's code does not make (the prefab files are not
/// here), made when the menu is made: the chat entry prefabs (m_ChatPrefabs), one for each prefab
/// name the GSChatMessages rows use, each named after and carrying its kind of GuildChatObject; the
/// titans' model and camera places (titanValues, cameraValues), one for each GSGuildTitan; and the
/// member popup prefab, a template rather than a live child, whose rank selector's rows carry their
/// Text as the members page's do. The entries' controls are wired. The
/// village's menu canvas renders through a UI camera (GiveCanvasACamera), through which the member
/// popup places itself.
/// </summary>
public partial class menu_Guild
{
	private static readonly Type[] CHAT_OBJECT_KINDS =
	{
		typeof(GuildMessageObject),
		typeof(GuildActivityObject),
		typeof(GuildJoinRequestObject),
		typeof(GuildDevMessageObject),
		typeof(GuildEventObject),
		typeof(GuildTeamObject),
	};

	// An entry's tap selects its sender (the member popup), its name opens his profile; a join
	// request's rows accept and reject it; an event phase's button goes to its event.
	private static readonly string CHAT_OBJECT_WIRES = "wire . Button.onClick GuildChatObject.OnItemClicked\n"
		+ "wire m_PlayerName Button.onClick GuildChatObject.ProfileButtonClicked\n";
	private static readonly string JOIN_REQUEST_WIRES = "wire m_ButtonAccept Button.onClick GuildJoinRequestObject.JoinButtonClicked\n"
		+ "wire m_ButtonReject Button.onClick GuildJoinRequestObject.RejectButtonClicked";
	private static readonly string EVENT_WIRES = "wire m_Button Button.onClick GuildEventObject.OnButtonClick";

	public override void Initialize()
	{
		base.Initialize();
		if (m_ChatPrefabs.Count == 0)
		{
			foreach (Type kind in CHAT_OBJECT_KINDS)
			{
				GameObject template = new GameObject(kind.Name);
				template.SetActive(false);
				template.transform.SetParent(transform, false);
				m_ChatPrefabs.Add((GuildChatObject)template.AddComponent(kind));
				PrefabContent.Apply(template, CHAT_OBJECT_WIRES + (kind == typeof(GuildJoinRequestObject) ? JOIN_REQUEST_WIRES : kind == typeof(GuildEventObject) ? EVENT_WIRES : ""));
			}
		}
		if (titanValues.Length == 0 || cameraValues.Length == 0)
		{
			int[] titans = GSStaticData<GSGuildTitan>.data.Values.Select(titan => int.Parse(titan.id)).ToArray();
			titanValues = titans.Select(id => new PositionData { id = id, size = 1f }).ToArray();
			cameraValues = titans.Select(id => new PositionData { id = id, pos = new Vector3(0f, 1f, -5f), size = 3f }).ToArray();
		}
		guildMemberModifyPrefab.gameObject.SetActive(false);
		GuildRankSelector selector = guildMemberModifyPrefab.rankSelector;
		selector.rankText = Enumerable.Range(1, Enum.GetValues(typeof(GuildRank)).Length).Select(i => selector.transform.Find("Rank_" + i).gameObject.AddComponent<Text>()).ToArray();
		GiveCanvasACamera(transform);
	}

	/// <summary>
	/// The highest canvas above a village menu gets a UI camera when it has none.
	/// </summary>
	public static void GiveCanvasACamera(Transform menu)
	{
		Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(menu);
		if (canvas != null && canvas.worldCamera == null)
		{
			Camera camera = new GameObject("UI Camera").AddComponent<Camera>();
			camera.transform.SetParent(canvas.transform, false);
			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = camera;
		}
	}
}
