/*
 * Boss variant of the mission row. After the base setup it finds the battle's first enemy flagged
 * as boss, shows that character's boss image and puts its names in the title. Locked battles show
 * the image greyscaled and darkened with an "undiscovered" label. MapMissionPicker chooses this
 * prefab using the same isBoss == 1 test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapMissionPanelBoss : MapMissionPanel
{
	public SpriteSwapper bossImage;

	public Text bossUndiscovered;

	public override void SetUp(MapMissionPicker missionPicker, menu_Map.MapLocation.Mission mission, int index, Action<int> missionSelectAction)
	{
		base.SetUp(missionPicker, mission, index, missionSelectAction);
		GSCharacter boss = this.getBoss(mission);
		// The image is shown only when a boss with a boss image exists.
		this.bossImage.gameObject.SetActive(boss != null && boss.bossBattleImage != null);
		if (boss != null)
		{
			if (boss.bossBattleImage != null)
			{
				this.bossImage.SetSprite(boss.bossBattleImage, false);
			}
			// Title is the localized "Boss" label, the display name and the localized name, where
			// the literal string "null" counts as no name and becomes empty.
			this.m_MissionName.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_MapMissionPanel_Boss + " " + boss.localizedDisplayName + " " + ((!(boss.localizedName == "null")) ? boss.localizedName : Core.Str.EMPTY);
		}
		bool isUnlocked = DB.BattleDB.BattleIsUnlocked(mission.m_BattleID);
		this.bossImage.GetComponent<UIDesaturater>().SetGreyscaled(!isUnlocked);
		// Falls back to the Image on the same object when none was assigned.
		if (this.bossImage.myImg == null)
		{
			this.bossImage.myImg = this.bossImage.GetComponent<Image>();
		}
		if (this.bossImage.myImg == null)
		{
			Debug.LogError("MapMissionPanelBoss.SetUp: No image assigned on bossImage.", base.gameObject);
		}
		else
		{
			this.bossImage.myImg.color = ((!isUnlocked) ? ColorConstants.bossDarkened : Color.white);
		}
		this.bossUndiscovered.gameObject.SetActive(!isUnlocked);
	}

	/// <summary>
	/// Returns null when the battle has no enemy list or no enemy flagged as boss; otherwise it
	/// looks up the boss character by enemy ID.
	/// </summary>
	private GSCharacter getBoss(menu_Map.MapLocation.Mission mission)
	{
		int battleID = mission.m_BattleID;
		List<GSBattleEnemy> enemies = GSBattleEnemy.ByBattleID(battleID);
		if (enemies == null)
		{
			return null;
		}
		GSBattleEnemy bossEnemy = enemies.FirstOrDefault((GSBattleEnemy x) => x.isBoss == 1);
		if (bossEnemy == null)
		{
			return null;
		}
		return GSStaticData<GSCharacter>.ByID(bossEnemy.enemyID);
	}
}
