/*
 * Builds and drives the scrolling list of mission rows for one map location and difficulty. SetUp
 * destroys the old rows, creates a boss or normal row for each mission while adding up their
 * heights, chooses a scroll target and starts an unfold animation. Update moves the content toward
 * that target, or fades the tint out during AnimatedClear and then calls Clear. It also shows the
 * selected row's reward reset timer and the edge gradients. Rows report clicks back through
 * SelectMission, and each row's Update waits while IsAnimating is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapMissionPicker : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key for the saved row index, read in SetUp.
	/// </summary>
	public static readonly string LAST_SELECTED_MISSION_PREFKEY = "LastSelectedMissionIndex";

	/// <summary>
	/// Seconds of unfold time per row; eight rows give 0.6 seconds.
	/// </summary>
	private static readonly float ANIMATION_DURATION = 0.075f;

	private static readonly float FADE_DURATION = 0.3f;

	public Text m_LocationName;

	public Image m_TopEdgeGradient;

	public Image m_BottomEdgeGradient;

	public ScrollRect m_ScrollRect;

	public MapMissionPanel m_MissionPanelPrefab;

	public MapMissionPanelBoss m_MissionPanelBossPrefab;

	public UITintable m_Tint;

	public GameObject m_RewardsResetPanel;

	public Text m_RewardsResetText;

	public MapMissionPanel m_SelectedMission;

	/// <summary>
	/// Starts empty so Clear and the loops work before the first SetUp.
	/// </summary>
	private MapMissionPanel[] m_MissionPanels = new MapMissionPanel[0];

	private bool m_IsClear = true;

	private Action<int> m_MissionSelectAction;

	private float m_FromVerticalPosition;

	private float m_ToVerticalPosition;

	private float m_AnimationTimer;

	private float m_AnimationDuration;

	private bool m_Animating;

	private bool m_AnimatedClear;

	private float m_ViewportHeight;

	private float m_ContentHeight;

	private float m_MissionPanelHeight;

	private float m_MissionPanelBossHeight;

	public bool IsClear()
	{
		return this.m_IsClear;
	}

	public bool IsAnimating()
	{
		return this.m_Animating;
	}

	public void SetUp(menu_Map.MapLocation location, int difficulty, Action<int> missionSelectAction)
	{
		this.m_LocationName.text = location.m_LocationName;
		this.m_MissionSelectAction = missionSelectAction;
		this.m_SelectedMission = null;
		this.Clear();
		// Heights come from the prefabs and are used both to size the content and to work out
		// scroll positions.
		this.m_MissionPanelHeight = this.m_MissionPanelPrefab.GetComponent<RectTransform>().rect.height;
		this.m_MissionPanelBossHeight = this.m_MissionPanelBossPrefab.GetComponent<RectTransform>().rect.height;
		this.m_ViewportHeight = this.m_ScrollRect.viewport.GetComponent<RectTransform>().rect.height;
		this.m_ContentHeight = 0f;
		int lastBeatenMissionNumber = 0;
		MapMissionPanel lastUnlockedPanel = null;
		MapMissionPanel newlyUnlockedPanel = null;
		this.m_MissionPanels = new MapMissionPanel[location.m_Difficulties[difficulty].m_Missions.Length];
		for (int i = 0; i < location.m_Difficulties[difficulty].m_Missions.Length; i++)
		{
			menu_Map.MapLocation.Mission mission = location.m_Difficulties[difficulty].m_Missions[i];
			int battleID = mission.m_BattleID;
			List<GSBattleEnemy> enemies = GSBattleEnemy.ByBattleID(battleID);
			// A battle with any enemy flagged isBoss == 1 gets the taller boss row.
			if (enemies != null && enemies.Any((GSBattleEnemy x) => x.isBoss == 1))
			{
				this.m_MissionPanels[i] = UnityEngine.Object.Instantiate<MapMissionPanelBoss>(this.m_MissionPanelBossPrefab);
				this.m_ContentHeight += this.m_MissionPanelBossHeight;
			}
			else
			{
				this.m_MissionPanels[i] = UnityEngine.Object.Instantiate<MapMissionPanel>(this.m_MissionPanelPrefab);
				this.m_ContentHeight += this.m_MissionPanelHeight;
			}
			// Rows call this picker's SelectMission, which then forwards the index to the caller's
			// action.
			this.m_MissionPanels[i].SetUp(this, mission, i, new Action<int>(this.SelectMission));
			this.m_MissionPanels[i].transform.SetParent(this.m_ScrollRect.content, false);
			if (DB.BattleDB.BattleIsBeaten(location.m_Difficulties[difficulty].m_Missions[i].m_BattleID))
			{
				lastBeatenMissionNumber = i + 1;
			}
			DB.BattleDB.BattleDBItem battleDBItem = (!DB.BattleDB.s_Battles.ContainsKey(battleID)) ? null : DB.BattleDB.s_Battles[battleID];
			// A row whose needKey equals the saved recent-win key is pending unlock; if several
			// match, the last one wins.
			if (battleDBItem != null && battleDBItem.needKey == PlayerPrefs.GetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, -1))
			{
				newlyUnlockedPanel = this.m_MissionPanels[i];
			}
			// Interactable reflects the lock state the row set in its own SetUp, so this keeps the
			// last unlocked row.
			if (this.m_MissionPanels[i].m_SelectButton.interactable)
			{
				lastUnlockedPanel = this.m_MissionPanels[i];
			}
		}
		this.m_ScrollRect.content.sizeDelta = new Vector2(this.m_ScrollRect.content.sizeDelta.x, this.m_ContentHeight);
		// A newly unlocked row takes priority for scrolling but is not selected here; its own
		// Update selects it when the effect starts.
		if (newlyUnlockedPanel != null)
		{
			this.m_ToVerticalPosition = this.CalculateVerticalPostion(newlyUnlockedPanel.GetIndex(), this.m_ContentHeight, this.m_ViewportHeight, this.m_MissionPanelHeight, this.m_MissionPanelBossHeight);
		}
		else if (lastUnlockedPanel != null)
		{
			int missionIndex = lastUnlockedPanel.GetIndex();
			int savedMissionIndex = PlayerPrefs.GetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, lastUnlockedPanel.GetIndex());
			// The saved index is used only if it lies between 0 and Length-2 and was saved for
			// this location; the location key is then cleared so it is used only once. With 5
			// missions a saved index of 4 is rejected and the last unlocked row is used.
			if (savedMissionIndex >= 0 && savedMissionIndex < location.m_Difficulties[difficulty].m_Missions.Length - 1 && PlayerPrefs.GetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, -1) == location.m_Index)
			{
				missionIndex = savedMissionIndex;
				PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, -1);
			}
			this.SelectMission(missionIndex);
			this.m_ToVerticalPosition = this.CalculateVerticalPostion(missionIndex, this.m_ContentHeight, this.m_ViewportHeight, this.m_MissionPanelHeight, this.m_MissionPanelBossHeight);
		}
		else
		{
			// With no unlocked rows, nothing is selected and the list stays at the top.
			this.SelectMission(-1);
			this.m_ToVerticalPosition = 0f;
		}
		this.m_Animating = true;
		this.m_AnimatedClear = false;
		this.m_IsClear = false;
		this.m_AnimationTimer = 0f;
		this.m_AnimationDuration = (float)this.m_MissionPanels.Length * MapMissionPicker.ANIMATION_DURATION;
		// The content starts offset by its full height plus one row height, and Update moves it to
		// the target position.
		this.m_FromVerticalPosition = this.m_ContentHeight + this.m_MissionPanelHeight;
		this.m_ScrollRect.content.anchoredPosition = new Vector2(this.m_ScrollRect.content.anchoredPosition.x, this.m_FromVerticalPosition);
		this.m_Tint.SetAlpha(1f);
		this.m_RewardsResetPanel.SetActive(false);
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_area_listunfold", false);
	}

	/// <summary>
	/// The guard stops a second call from restarting the fade.
	/// </summary>
	public void AnimatedClear()
	{
		if (this.m_AnimatedClear)
		{
			return;
		}
		this.m_Animating = true;
		this.m_AnimatedClear = true;
		this.m_AnimationTimer = 0f;
		this.m_AnimationDuration = MapMissionPicker.FADE_DURATION;
	}

	public void Clear()
	{
		foreach (MapMissionPanel mapMissionPanel in this.m_MissionPanels)
		{
			if (mapMissionPanel != null)
			{
				UnityEngine.Object.Destroy(mapMissionPanel.gameObject);
			}
		}
		this.m_MissionPanels = new MapMissionPanel[0];
		this.m_IsClear = true;
	}

	public void SelectMission(int index)
	{
		this.SelectMission(index, false);
	}

	/// <summary>
	/// An out-of-range index clears the selection but is still passed to the action. With no action
	/// set, the method returns before changing any row's look.
	/// </summary>
	public void SelectMission(int index, bool scrollToIndex)
	{
		this.m_SelectedMission = ((index < 0 || index >= this.m_MissionPanels.Length) ? null : this.m_MissionPanels[index]);
		if (this.m_MissionSelectAction == null)
		{
			return;
		}
		this.m_MissionSelectAction(index);
		for (int i = 0; i < this.m_MissionPanels.Length; i++)
		{
			// Parsed as (index == i) != activeSelf, so only rows whose shown state differs from
			// the wanted one are changed.
			if (index == i != this.m_MissionPanels[i].m_SelectedImage.gameObject.activeSelf)
			{
				if (index == i)
				{
					// The curve grows the highlight to 1.2 at 70% of the zoop, then settles at 1.
					this.m_MissionPanels[i].m_SelectedImage.ZoopEvent(true, ZoopAnimation.ZOOP_DURATION, 1.2f, new AnimationCurve(new Keyframe[]
					{
						new Keyframe(0f, 0f),
						new Keyframe(0.7f, 1.2f),
						new Keyframe(1f, 1f)
					}), false);
				}
				else
				{
					this.m_MissionPanels[i].m_SelectedImage.gameObject.SetActive(false);
				}
				this.m_MissionPanels[i].m_UnSelectedImage.gameObject.SetActive(index != i);
			}
		}
		if (scrollToIndex)
		{
			this.m_ScrollRect.content.anchoredPosition = new Vector2(this.m_ScrollRect.content.anchoredPosition.x, this.CalculateVerticalPostion(index, this.m_ContentHeight, this.m_ViewportHeight, this.m_MissionPanelHeight, this.m_MissionPanelBossHeight));
		}
	}

	/// <summary>
	/// Disables every row's button, greys the unlocked rows other than the selected one and freezes
	/// scrolling; UnlockMissionSelection restores each row from its real lock state.
	/// </summary>
	public void LockMissionSelection()
	{
		for (int i = 0; i < this.m_MissionPanels.Length; i++)
		{
			this.m_MissionPanels[i].m_SelectButton.interactable = false;
			if (this.m_MissionPanels[i].IsUnlocked() && i != this.m_SelectedMission.GetIndex())
			{
				UITintable.SetTint(this.m_MissionPanels[i].gameObject, Color.grey);
			}
		}
		this.m_ScrollRect.enabled = false;
	}

	public void UnlockMissionSelection()
	{
		for (int i = 0; i < this.m_MissionPanels.Length; i++)
		{
			this.m_MissionPanels[i].UpdateUnlockedState();
			UITintable.SetTint(this.m_MissionPanels[i].gameObject, Color.white);
		}
		this.m_ScrollRect.enabled = true;
	}

	/// <summary>
	/// Adds the heights of rows 0 through missionIndex and subtracts the viewport height, which
	/// puts the row's bottom at the viewport's bottom. With rows of 100, 100 and 150 and a 200-high
	/// viewport, index 2 gives 350 - 200 = 150. Content that fits in the viewport returns 0.
	/// </summary>
	private float CalculateVerticalPostion(int missionIndex, float contentHeight, float viewportHeight, float missionPanelHeight, float missionPanelBossHeight)
	{
		float canvasScale = Core.Util.GetCanvasScale(this.m_ScrollRect.content);
		if (contentHeight > viewportHeight)
		{
			float heightThroughMission = 0f;
			for (int i = 0; i <= missionIndex; i++)
			{
				heightThroughMission += ((!(this.m_MissionPanels[i] is MapMissionPanelBoss)) ? missionPanelHeight : missionPanelBossHeight);
			}
			return Mathf.Max(heightThroughMission - viewportHeight, 0f);
		}
		return 0f;
	}

	private void Update()
	{
		// The reset panel follows whichever row is selected and shows its countdown in days,
		// hours, minutes and seconds.
		if (this.m_SelectedMission != null && this.m_SelectedMission.m_DailyPieceResetTime > 0f)
		{
			this.m_RewardsResetPanel.SetActive(true);
			this.m_RewardsResetText.text = TimeStringConverter.SecToString((int)this.m_SelectedMission.m_DailyPieceResetTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
		}
		else
		{
			this.m_RewardsResetPanel.SetActive(false);
		}
		if (this.m_Animating)
		{
			this.m_AnimationTimer += Time.deltaTime;
			if (this.m_AnimatedClear)
			{
				// The tint alpha falls from 1 to 0 over FADE_DURATION.
				this.m_Tint.SetAlpha(1f - Mathf.Clamp01(this.m_AnimationTimer / this.m_AnimationDuration));
			}
			else
			{
				// Mathf.Lerp clamps its fraction, so the position stops at the target once the
				// timer passes the duration.
				this.m_ScrollRect.content.anchoredPosition = new Vector2(this.m_ScrollRect.content.anchoredPosition.x, Mathf.Lerp(this.m_FromVerticalPosition, this.m_ToVerticalPosition, this.m_AnimationTimer / this.m_AnimationDuration));
			}
			if (this.m_AnimationTimer > this.m_AnimationDuration)
			{
				this.m_Animating = false;
				if (this.m_AnimatedClear)
				{
					this.Clear();
				}
			}
		}
		// When all content fits, both gradients are hidden. Otherwise the bottom gradient shows
		// unless the view is at the bottom, and the top gradient shows unless it is at the top.
		if (this.m_ScrollRect.viewport.rect.height > this.m_ScrollRect.content.rect.height)
		{
			this.m_BottomEdgeGradient.gameObject.SetActive(false);
			this.m_TopEdgeGradient.gameObject.SetActive(false);
		}
		else
		{
			this.m_BottomEdgeGradient.gameObject.SetActive(this.m_ScrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
			this.m_TopEdgeGradient.gameObject.SetActive(this.m_ScrollRect.normalizedPosition.y < 1f - Core.Util.SUPER_LOW_PRECISION_EPSILON);
		}
	}
}
