/*
 * Runs the popup for a selected player row. SetPosition records a world point and places the box
 * and its arrow beside it, and Update repeats that placement every frame so the popup follows the
 * row. The Initialize methods choose which of the profile, promote, demote and kick buttons appear
 * by comparing the local player's guild rank with the target's. Promote and demote open the shared
 * GuildRankSelector with the stored callbacks, except that demoting a guild leader while a
 * leadership transfer is available runs the transfer directly.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.Events;

public class GuildMemberModify : MonoBehaviour 
{
	public static GameObject lastSelected = null;
	public ZoopAnimation zoop;
	public RectTransform m_RectTransform;
	public RectTransform m_Arrow;
	public GameObject box;
	public GameObject arrow;
	public GameObject profileButton;
	public GameObject promoteButton;
	public GameObject demoteButton;
	public GameObject kickButton;
	public Text m_Playername;
	public GameObject modifyGO;
	
	GuildMember selectedMember;

	/// <summary>
	/// The world point the popup tracks; SetPosition writes it and Update reads it every frame.
	/// </summary>
	Vector3 targetPosition;

	public GuildRankSelector rankSelector;

	UnityEngine.Events.UnityAction promoteCallback = null;
	UnityEngine.Events.UnityAction demoteCallback = null;

	public void SetPosition(Vector3 positionToUse)
	{
		// Update reads m_RectTransform without this fallback, so it must be assigned in the
		// inspector or by SetPosition before the first frame.
		if(m_RectTransform == null)
			m_RectTransform = GetComponent<RectTransform>();

		targetPosition = positionToUse;

		Canvas topCanvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
		// The box and the arrow start from the same screen point. Only the box is clamped, so the
		// arrow keeps pointing at the row while the box stays on screen.
		Vector3 boxPos = topCanvas.worldCamera.WorldToScreenPoint(positionToUse);
		Vector3 arrowPos = topCanvas.worldCamera.WorldToScreenPoint(positionToUse);
		// This is the lowest screen y allowed for the box centre: half the box height less the
		// arrow height. For example, a 200-high box with a 20-high arrow gives 80.
		float heightModifier = ( m_RectTransform.rect.height * 0.5f ) - m_Arrow.rect.height;
		if(boxPos.y < heightModifier)
			boxPos.y = heightModifier;

		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(topCanvas.transform as RectTransform, boxPos, topCanvas.worldCamera, out localPos);
		transform.position = topCanvas.transform.TransformPoint(localPos);

		RectTransformUtility.ScreenPointToLocalPointInRectangle(topCanvas.transform as RectTransform, arrowPos, topCanvas.worldCamera, out localPos);
		// The arrow sits to the right of the box centre by half the box width plus the arrow
		// width, minus 5.
		m_Arrow.transform.position = topCanvas.transform.TransformPoint(new Vector2(localPos.x + ( m_RectTransform.rect.width *0.5f) + m_Arrow.rect.width - 5, localPos.y));
	}

	#region MonoBehavior Methods
	void Update()
	{
		Canvas topCanvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
		Vector3 boxPos = topCanvas.worldCamera.WorldToScreenPoint(targetPosition);
		Vector3 arrowPos = topCanvas.worldCamera.WorldToScreenPoint(targetPosition);
		float heightModifier = ( m_RectTransform.rect.height * 0.5f ) - m_Arrow.rect.height;
		// Unlike SetPosition, the floor is multiplied by the canvas scale factor plus 0.5, so with
		// scale 1 the 80 from the SetPosition example becomes 120.
		heightModifier *= topCanvas.scaleFactor + 0.5f; // 0.5f to fudge for the arrow
		if(boxPos.y < heightModifier)
			boxPos.y = heightModifier;

		Vector2 localPos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(topCanvas.transform as RectTransform, boxPos, topCanvas.worldCamera, out localPos);
		transform.position = topCanvas.transform.TransformPoint(localPos);

		RectTransformUtility.ScreenPointToLocalPointInRectangle(topCanvas.transform as RectTransform, arrowPos, topCanvas.worldCamera, out localPos);
		m_Arrow.transform.position = topCanvas.transform.TransformPoint(new Vector2(localPos.x + ( m_RectTransform.rect.width *0.5f) + m_Arrow.rect.width - 5, localPos.y));
	}
	#endregion
	#region Public Methods
	/// <summary>
	/// Promote and demote callbacks are only stored and handed to the rank selector later; profile
	/// and kick listeners are replaced on each call.
	/// </summary>
	public void InitializeGuildMember(GuildMember targetMember, UnityEngine.Events.UnityAction profilePressed = null, UnityEngine.Events.UnityAction demotePressed = null, 
		UnityEngine.Events.UnityAction kickPressed = null, UnityEngine.Events.UnityAction promotePressed = null)
	{
		selectedMember = targetMember;
		// Profile and kick listeners are cleared first so that repeated initializations don't
		// stack handlers.
		if(profileButton != null && profilePressed!= null )
		{
			Button targetButton = profileButton.GetComponentInChildren<Button>();
			targetButton.onClick.RemoveAllListeners();
			targetButton.onClick.AddListener(profilePressed);
		}
		// A null demote or promote callback leaves the one stored by an earlier call in place.
		if(demoteButton != null && demotePressed != null)
		{
			demoteCallback = demotePressed;
		}
		if(kickButton != null && kickPressed != null)
		{
			UnityEngine.UI.Button kickTarget = kickButton.GetComponentInChildren<UnityEngine.UI.Button>();
			kickTarget.onClick.RemoveAllListeners();
			kickTarget.onClick.AddListener(kickPressed);
		}
		if(promoteButton != null && promotePressed != null)
		{
			promoteCallback = promotePressed;
		}

		//No guild
		if (BlitzHelper.currentUser.guild == null || BlitzHelper.currentUser.guild.GetGuildMemberByID(targetMember.PlayerID) == null)
		{
			// Only the profile button is offered when the local user has no guild or the target
			// isn't in it.
			profileButton.SetActive(true);
			demoteButton.SetActive(false);
			kickButton.SetActive(false);
			promoteButton.SetActive(false);
			return;
		}
		
		GuildMember localmember = BlitzHelper.currentUser.guild.GetGuildMemberByID((int)BlitzHelper.currentUser.ID);
		// Without a local member record, the method returns before setting any button, leaving
		// them as the previous call set them.
		if(localmember == null)
		{
			return;
		}
		// Ranks are compared as integers, with a larger value meaning a higher rank; at 800 or
		// above the local player may manage others.
		GuildRank currentRank = localmember.MemberRank;
		GuildRank targetRank = targetMember.MemberRank;


		//Higher than peasant
		if ((int)currentRank >= 800)
		{
			//If above target, goblins have no rank
			if ((int)currentRank > (int)targetRank && targetRank != GuildRank.Goblin)
			{
				// Demote appears when the local player outranks a target who isn't a Goblin, or
				// when the target is the guild leader while a leadership transfer is available.
				demoteButton.SetActive(true);
			}
			else if (targetRank == GuildRank.GuildLeader && GuildManager.Instance.IsLeadershipTransferAvailable())
			{
				demoteButton.SetActive(true);
			}
			else
			{
				demoteButton.SetActive(false);
			}
			//Must be higher than target
			if ((int)currentRank > (int)targetRank)
			{
				// Kick needs a strictly higher rank, so players of equal rank can't kick each
				// other.
				kickButton.SetActive(true);
			}
			else
			{
				kickButton.SetActive(false);
			}
			if ( (currentRank == GuildRank.GuildLeader && (int)targetRank <= 800) ||
			    (currentRank == GuildRank.ViceLeader && (int)targetRank <= 550) ||
			    (currentRank == GuildRank.Officer && (int)targetRank < 550) )
			{
				// The promote limit depends on the local rank: a leader may promote targets valued
				// up to 800, a vice leader up to 550, and an officer only below 550.
				promoteButton.SetActive(true);
			}
			else
			{
				promoteButton.SetActive(false);
			}
			
		}
		//Peasants and below can't
		else
		{
			demoteButton.SetActive(false);
			kickButton.SetActive(false);
			promoteButton.SetActive(false);
		}
		
		// The selector is hidden on each fresh initialization so a previous member's rank list
		// doesn't stay open.
		rankSelector.gameObject.SetActive(false);
	}

	public void InitializeNonMember(UnityEngine.Events.UnityAction profilePressed = null)
	{
		// Clearing the member makes OnPromoteFirstClick and OnDemoteFirstClick do nothing for this
		// player.
		selectedMember = null;
		if(profileButton != null && profilePressed!= null)
		{
			Button targetButton = profileButton.GetComponentInChildren<Button>();
			targetButton.onClick.RemoveAllListeners();
			targetButton.onClick.AddListener(profilePressed);
		}
		
		profileButton.SetActive(true);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		promoteButton.SetActive(false);
		
		rankSelector.gameObject.SetActive(false);
	}

	public void InitializeDraftLeaderboard(ServerObjects.DungeonPlayer targetPlayer, UnityEngine.Events.UnityAction profilePressed = null)
	{
		selectedMember = null;
		if(profileButton != null && profilePressed!= null)
		{
			Button targetButton = profileButton.GetComponentInChildren<Button>();
			targetButton.onClick.RemoveAllListeners();
			targetButton.onClick.AddListener(profilePressed);
		}

		profileButton.SetActive(true);
		demoteButton.SetActive(false);
		kickButton.SetActive(false);
		promoteButton.SetActive(false);
		
		rankSelector.gameObject.SetActive(false);
	}

	
	public GuildRank GetSelectedRank()
	{
		// Meaningful only after the selector's OnSelectRank has run.
		return rankSelector.GetSelectedRank();
	}
	
	public void OnPromoteFirstClick()
	{
		if(rankSelector != null && selectedMember != null)
		{
			rankSelector.Initialize(true, selectedMember, promoteCallback);
		}
	}
	
	public void OnDemoteFirstClick()
	{
		if(rankSelector != null && selectedMember != null)
		{
			// A leader target during an available transfer skips the rank list and hands over
			// leadership at once.
			if (selectedMember.MemberRank == GuildRank.GuildLeader && GuildManager.Instance.IsLeadershipTransferAvailable())
			{
				TransferLeadership();
			}
			else
			{
				rankSelector.Initialize(false, selectedMember, demoteCallback);
			}
		}
		
	}
		
	public void CloseRankSelector()
	{
		if(rankSelector.gameObject.activeSelf)
		{
			rankSelector.gameObject.SetActive(false);
		}
	}
	
	private void TransferLeadership()
	{
		// A failed or non-transferred response changes nothing. On success, the server's rank
		// updates are applied to the cached guild, the transfer flag is cleared, an open member
		// list is refreshed, and the popup closes.
		GuildManager.Instance.TransferLeadership((ServerObjects.ServerObj_Response resp) =>
		{
			if (resp != null && resp.success && resp.transfered)
			{
				if (resp.updatedUsers != null)
				{
					foreach (ServerObjects.UserRankUpdate update in resp.updatedUsers)
					{
						BlitzHelper.currentUser.guild.UpdateMemberRank(update.userID, update.rank);
					}
				}
				
				GuildManager.Instance.SetLeadershipTransfer(false);
				
				if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildMembers))
				{
					VillageManager.Instance.GetMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers).RefreshMembers();
				}
				
				this.gameObject.SetActive(false);
			}
		});
	}
	#endregion
}
