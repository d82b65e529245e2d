/*
 * Shows the draft dungeon leaderboard for either last week or the current week in a scrolling
 * list, with a context menu for opening a player's profile. Last week's ranks are shown at once.
 * For the current week it requests fresh rankings and builds the list on the next dungeon-changed
 * notification, which arrives through a subscription held while the menu is enabled. Each frame,
 * Update closes the context menu on a mouse release outside a player tap and toggles the scroll
 * gradients.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class subMenu_DraftDungeonLeaderBoard : GameMenu, IGameMenu
{
	public GameObject ddlp_Original;

	public SpriteSwapper m_LeagueIcon;

	public Transform m_ContextMenuParent;

	public GuildMemberModify guildMemberModifyPrefab;

	GuildMemberModify guildMemberModify;

	GameObject gmm_guildMemberModifyGO;

	RectTransform gmm_guildMemberRect;

	Text gmm_modifyNameText;

	private bool m_tappedthisframe;

	public ListItem_DDLeaderboardPanel currentSelected;

	private List<ListItem_DDLeaderboardPanel> m_Panels = new List<ListItem_DDLeaderboardPanel>();

	public GameObject m_GradientTop;

	public GameObject m_GradientBot;

	public ScrollBox2 scroller;

	private ScrollRect scrollRect;

	private RectTransform scrolltransform;

	//to avoid race condition with rankings
	bool m_WaitingOnRankings;
	/// <summary>
	/// The league badge uses the current tier even when last week's list is shown.
	/// </summary>
	public void SetUp(bool lastWeek)
	{
		m_LeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(DraftDungeonManager.Instance.GetPvPTier()));

        scroller.Clear();

		if (lastWeek)
		{
			SetUpInteneral(DraftDungeonManager.Instance.GetLastWeeksRanks());
		}
		else
		{
			DraftDungeonManager.Instance.UpdateRankings();
            // OnDungeonChanged consumes this flag, so only the first notification after the
            // request rebuilds the list.
            m_WaitingOnRankings = true;
		}
	}

    private void OnEnable()
	{
		DraftDungeonManager.Instance.AddDungeonChangedAction(OnDungeonChanged);
    }


	private void OnDisable()
	{
		DraftDungeonManager.Instance.RemoveDungeonChangedAction(OnDungeonChanged);
    }

    private void OnDungeonChanged()
	{
		if (m_WaitingOnRankings)
		{
            m_WaitingOnRankings = false;
            SetUpInteneral(DraftDungeonManager.Instance.GetRanks());
        }
    }

    /// <summary>
    /// Entries from a zero-score rank group are skipped unless they belong to the current user. A
    /// group with score 0 holding another player and the current user shows only the current user.
    /// </summary>
    private void SetUpInteneral(List<DraftDungeonManager.RankList> ranks)
	{
		//clear scroll position
		foreach (Transform child in scroller.transform)
		{
			((RectTransform)child).anchoredPosition = Vector2.zero;
		}

		var commandersCached = new List<DraftDungeonPlayerRanking>();

		foreach (var r in ranks)
		{
			foreach (var p in r.m_Players)
			{
				if (r.m_Score == 0 && p.userID != BlitzHelper.currentUser.ID)
				{
					continue;
				}

				var commanderCached = new DraftDungeonPlayerRanking();
				commanderCached.rank = r;
				commanderCached.user = p;
				commanderCached.DDBRef = this;
				commanderCached.clickCallback = OnPlayerClicked;
                commandersCached.Add(commanderCached);

            }
		}

        // scrollRect is assigned only after this build, and Update skips the gradient logic until
        // then.
        scroller.AddItems(commandersCached, ddlp_Original);

        SetUpContextMenu();

        scrollRect = scroller.GetComponent<ScrollRect>();

        scrolltransform = scroller.GetComponent<RectTransform>();

    }

    /// <summary>
    /// The context menu is created once and kept. It is briefly activated so its parts can be
    /// cached, then hidden.
    /// </summary>
    void SetUpContextMenu()
	{
		if (guildMemberModify == null)
		{
            guildMemberModify = GameObject.Instantiate(guildMemberModifyPrefab);
            guildMemberModify.transform.SetParent(m_ContextMenuParent, false);
            guildMemberModify.gameObject.SetActive(true);
            gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
            gmm_guildMemberRect = guildMemberModify.m_RectTransform;
            gmm_modifyNameText = guildMemberModify.m_Playername;
            guildMemberModify.gameObject.SetActive(false);
        }
	}
	/// <summary>
	/// Reads currentSelected, so it must be set before a call with enable true. The panels get this
	/// menu as DDBRef. m_tappedthisframe keeps Update from closing the menu on the same mouse
	/// release that opened it.
	/// </summary>
	public void OnPlayerClicked(Vector3 position, bool enable)
	{
		if (enable)
		{
			m_tappedthisframe = true;
			guildMemberModify.gameObject.SetActive(false);
			ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);
			guildMemberModify.InitializeDraftLeaderboard(currentSelected.m_Player, OnProfileClicked);
			guildMemberModify.SetPosition(position);
			if (gmm_modifyNameText != null)
			{
                gmm_modifyNameText.text = GameUtil.DecodeNonAsciiString(currentSelected.m_Player.username);
			}

        }
		else
		{
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);

        }
	}

    public void OnProfileClicked()
    {
        VillageManager.Instance.OpenPlayerProfile(currentSelected.m_Player.userID);
    }


    public void ButtonBack()
    {
        CloseMenu();
    }

	public void Update()
	{
		// A release that did not come from a player tap clears the selection and closes the
		// context menu. The flag is reset every frame.
		if (Input.GetMouseButtonUp(0) && !m_tappedthisframe)
		{
			currentSelected = null;
			if (guildMemberModify != null)
				ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
		m_tappedthisframe = false;

        if (scrollRect != null)
		{
			// When the scroller is taller than its contents, nothing can scroll and both gradients
			// are hidden. Otherwise the epsilon stops float noise at the list ends from showing a
			// gradient.
			if (scrolltransform.rect.height > scroller.contentBoxSize.y)
			{
                m_GradientBot.gameObject.SetActive(false);
                m_GradientTop.gameObject.SetActive(false);
            }
			else
			{
                m_GradientBot.gameObject.SetActive(scrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
                m_GradientTop.gameObject.SetActive(scrollRect.normalizedPosition.y < 1f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
            }
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
