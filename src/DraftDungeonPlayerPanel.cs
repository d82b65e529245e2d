/*
 * Draws one marker panel for a draft dungeon leaderboard. The panel snaps to a target transform's
 * position and colors and labels itself as the local player, a record entry or anyone else. It
 * shows how many players share the spot, either as stacked images or as a count, and builds one
 * avatar in its container. Both public Initialize overloads run InitInternal first, because that
 * step creates the avatar each overload then sets up. The button handler opens the leaderboard
 * passed in at setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DraftDungeonPlayerPanel : MonoBehaviour
{
	[SerializeField] private RectTransform m_PlayerAvatarContainer;
	[SerializeField] private Text m_RankText;
	[SerializeField] private Text m_CountText;

	[SerializeField] private Text m_PlayerText;

	[SerializeField] private Image[] m_Stack = new Image[4];
	[SerializeField] private Image m_Arrow;
	[SerializeField] private Image m_Border;
	[SerializeField] private Image m_RankImage;
	[SerializeField] private Sprite[] m_RankIcons = new Sprite[3];

	private RectTransform m_Target;

	private PlayerAvatar m_PlayerAvatar;

	private subMenu_DraftDungeonLeaderBoard m_LeaderBoard;

	/// <summary>
	/// When neither isPlayer nor isBest is set, players must hold at least one entry, since the
	/// first entry supplies the remote avatar class.
	/// </summary>
	public void Initialize(int rank, bool isPlayer, bool isBest, List<ServerObjects.DungeonPlayer> players, RectTransform target, subMenu_DraftDungeonLeaderBoard leaderBoard)
	{
		InitInternal(players.Count, isPlayer, isBest, target, leaderBoard);

		if (isPlayer || isBest)
		{
			m_PlayerAvatar.SetupForLocalUser();
		}
		else
		{
			m_PlayerAvatar.SetupForRemoteUser(players[0].avatarClassID, null);
		}

		m_PlayerAvatar.SetOutlineActive(false);

        m_RankText.text = rank.ToString();

		// Ranks are 1-based. With three icons, ranks 1 to 3 get an icon, while rank 0 or rank 4
		// and above hide the image.
		int idx = rank - 1;
		if (idx >= 0 && idx < m_RankIcons.Length)
		{
			m_RankImage.gameObject.SetActive(true);
			m_RankImage.sprite = m_RankIcons[idx];
		}
		else
		{
			m_RankImage.gameObject.SetActive(false);
		}
	}

	public void Initialize(RectTransform target, subMenu_DraftDungeonLeaderBoard leaderBoard)
	{
		InitInternal(1, true, false, target, leaderBoard);
		m_PlayerAvatar.SetupForLocalUser();
		m_RankImage.gameObject.SetActive(false);
	}

	private void InitInternal(int count, bool isPlayer, bool isBest, RectTransform target, subMenu_DraftDungeonLeaderBoard leaderBoard)
	{
		transform.position = target.position;
		m_LeaderBoard = leaderBoard;

		if (isPlayer)
		{
			m_Arrow.color = ColorConstants.rankTeal;
			m_Border.color = ColorConstants.rankTeal;
			m_PlayerText.color = ColorConstants.rankTeal;
			LocUtil.LocalizeAndAssignText(m_PlayerText, I2.Loc.Localize.TermModification.ToUpper, "TXT_UI_DraftDungeon_You");
			m_PlayerText.gameObject.SetActive(true);
		}
		else if (isBest)
		{
			m_Arrow.color = ColorConstants.skillNameYellow;
			m_Border.color = ColorConstants.skillNameYellow;
			m_PlayerText.color = ColorConstants.skillNameYellow;
			LocUtil.LocalizeAndAssignText(m_PlayerText, I2.Loc.Localize.TermModification.ToUpper, "TXT_UI_DraftDungeon_Record");
			m_PlayerText.gameObject.SetActive(true);
		}
		else
		{
			m_Arrow.color = Color.white;
			m_Border.color = Color.white;
			m_PlayerText.gameObject.SetActive(false);
		}

		// With 4 stack images and 3 players, the 2 extra players fit, so the last 2 images are
		// hidden. With 6 players, the 5 extras overflow and the count text reads x6 instead.
		if (count - 1 <= m_Stack.Length)
		{
			m_CountText.gameObject.SetActive(false);

			int numToDisable = m_Stack.Length - (count - 1);
			for (var i = 0; i < numToDisable; ++i)
			{
				m_Stack[m_Stack.Length - i - 1].gameObject.SetActive(false);
			}
		}
		else
		{
			m_CountText.gameObject.SetActive(true);
			m_CountText.text = "x" + count;
		}

		CreateAvatar();
	}

	private void CreateAvatar()
	{
		// Reuses an existing avatar so that calling Initialize again does not spawn a second one.
		if (m_PlayerAvatar == null)
		{
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
		}
	}

	public void ButtonLeaderBoard()
	{
		m_LeaderBoard.gameObject.SetActive(true);
        m_LeaderBoard.SetUp(false);
	}
}
