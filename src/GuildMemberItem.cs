/*
 * Shows one guild member as a list row. Initialize fills in the name, avatar, level, rank,
 * donation or event points, and online status from a GuildMember. OnPointerUp toggles the row as
 * the selection held in menu_GuildMembers.currentSelected and reports modifyAnchor's position
 * through clickCallback, so the owner can place a popup there. A static flag lets other code
 * swallow the next pointer-up on any row. SetRanking and UpdatePointsText rewrite texts afterwards
 * for leaderboard-style lists.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class GuildMemberItem : MonoBehaviour, IPointerUpHandler
{
	/// <summary>
	/// Shared by all rows. It is set through IgnoreNextMouseUp, and the first OnPointerUp on any
	/// row clears it and does nothing else.
	/// </summary>
	private static bool sIgnoreNextMouseUp = false;

	public Action<Vector3, bool> clickCallback; // Bool indicates whether or not this can be clicked again to unfocus it.
	public Text nameText;
	public Text levelText;
	public Text rankText;
	public GameObject donationPanel;
	public Text donatedText;
	public GameObject eventPanel;
	[SerializeField] private SpriteSwapper m_RankOrderFrame;
	[SerializeField] private SpriteSwapper m_EventPointsImage;
	[SerializeField] private TooltipButton m_EventPointsTooltip;
	public Text eventScore;
	public Text activeTimeText;
	[SerializeField] private RectTransform m_PlayerAvatarContainer;
	public SpriteSwapper onlineStatusImage;
	public Transform modifyAnchor;

	private GuildMember guildMember;
	private GSLeaderboardEvent m_OverrideEvent;

	public GuildMember GetMember()
	{
		return guildMember;
	}

	public static void IgnoreNextMouseUp(bool ignore)
	{
		sIgnoreNextMouseUp = ignore;
	}
	
	#region Public Methods
	public void Initialize(GuildMember member, GSLeaderboardEvent overrideEvent)
	{
		m_OverrideEvent = overrideEvent;
		guildMember = member;

		// The avatar is built for the local user when the member's ID matches the signed-in user;
		// otherwise it uses the member's stored avatar ID and level.
		PlayerAvatar avatar = PlayerAvatar.Instantiate(m_PlayerAvatarContainer);
		if(avatar != null)
		{
			if(guildMember.PlayerID == (int)BlitzHelper.currentUser.ID)
				avatar.SetupForLocalUser();
			else
				avatar.SetupForRemoteUser(member.avatarId, member.Level);
		}

		if(nameText != null)
		{
			//Name text
			nameText.text = GameUtil.DecodeNonAsciiString(member.Username);
		}

		//Donations
		if (donatedText != null)
		{
			// The panel is shown here, but the event branches below can hide it again, so their
			// choice wins.
			donationPanel.SetActive(true);
			menu_Guild menu = VillageManager.Instance.GetMenu<menu_Guild>();
			
			if(menu != null)
			{
				int numDonated = 0;
				// The local player's row from the guild menu's member list adds the donations made
				// since that list was fetched (the guild menu's cache); a list fetched later holds them.
				if(member.PlayerID == (int)BlitzHelper.currentUser.ID && BlitzHelper.currentUser.guild.Members.Contains(member))
				{
					numDonated = member.guildPointsDonated + menu.cachedDonationPoints;
				}
				else
				{
					numDonated = member.guildPointsDonated;
				}
				
				donatedText.text = numDonated.ToString();
			}
			else
			{
				donatedText.text = member.guildPointsDonated.ToString();
			}
		}

		// An override event takes priority and reads its points from LeaderboardEvent. Otherwise a
		// running tournament shows the member's own eventScore. With neither, the donation panel
		// shows.
		if (m_OverrideEvent != null)
		{
			donationPanel.SetActive(false);
			
			eventPanel.SetActive(true);

			eventScore.text = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, member.PlayerID).ToString();

            if (m_EventPointsImage != null)
            {
                m_EventPointsImage.SetSprite(m_OverrideEvent.pointsImage);
            }

            if(m_EventPointsTooltip != null)
            {
                m_EventPointsTooltip.SetTooltip(m_OverrideEvent.pointsTooltip);
            }
		}
		else if (TournamentEvent.currentEvent != null)
		{
			donationPanel.SetActive(false);
			eventPanel.SetActive(true);
			eventScore.text = member.eventScore.ToString(); 			
		}
		else
		{
			donationPanel.SetActive(true);
			eventPanel.SetActive(false);
		}
		//Level Text
		if (levelText != null)
		{
			levelText.text = member.Level.ToString();
		}
		
		//Rank Text
		if (rankText != null)
		{
			rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
		}
		
		if (onlineStatusImage != null)
		{
			// Seconds since the member was last active. Under 1800 (30 minutes) shows online,
			// under 7200 (2 hours) shows yellow, and anything else shows offline; for example,
			// 3600 gives yellow.
			float score = DBTimeHelper.GetCurrentDBTimestamp() - member.lastActiveTime;
			if (score < 1800)
			{
				onlineStatusImage.SetSprite("guild-member-online");
			}
			else if (score < 7200)
			{
				onlineStatusImage.SetSprite("guild-member-yellow");
			}
			else
			{
				onlineStatusImage.SetSprite("guild-member-offline");
			}			
		}	
		if (activeTimeText != null)
		{
			activeTimeText.text = string.Format(ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_LastOnline,TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - member.lastActiveTime), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
		}
	}
		
	public void OnPointerUp(PointerEventData eventData)
	{
		if(sIgnoreNextMouseUp)
		{
			sIgnoreNextMouseUp = false;
			return;
		}

		// Clicking a different row selects it and passes true. Clicking the already selected row
		// clears the selection and passes false.
		if (menu_GuildMembers.currentSelected == null || menu_GuildMembers.currentSelected != this)
		{
			menu_GuildMembers.currentSelected = this;
			if(clickCallback != null)
			{
				clickCallback(modifyAnchor.position, true);
			}
		}
		else
		{
			menu_GuildMembers.currentSelected = null;
			if(clickCallback != null)
			{
				clickCallback(modifyAnchor.position, false);
			}
		}	
	}

	public void ButtonOnline()
    {
        Tooltip.Get().OpenTooltip("PlayerOnline");
	}
	
	public void UpdatePointsText(int points)
	{
		// The value is reread for the override event, so Initialize must have received a non-null
		// event before this is called.
		eventScore.text = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, guildMember.PlayerID).ToString();
	}

	public int GetUserID()
	{
		// Returns 0 until Initialize has stored a member.
		return guildMember != null? guildMember.PlayerID : 0;
	}

	public void SetRanking(int rank)
	{
		// Ranks 1 to 3 get their own frame icon, and any other value, including 0, gets icon 04.
		// For example, 2 selects guild-member-rank-list-icon-02.
		if (rank > 0 && rank < 4)
		{
			string spriteName = string.Format("guild-member-rank-list-icon-0{0}", rank);
			m_RankOrderFrame.SetSprite(spriteName);
		}
		else
		{
			m_RankOrderFrame.SetSprite("guild-member-rank-list-icon-04");
		}

		// The rank replaces the level number written by Initialize.
		levelText.text = rank.ToString();
	}
	#endregion
}
