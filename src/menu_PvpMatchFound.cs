using UnityEngine;
using ServerObjects;
using System.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// Lists opponents, then hands off to the hero picker for team selection; only one battle start is
/// accepted while it lives.
/// </summary>
public class menu_PvpMatchFound : GameMenu, IGameMenu
{
	public GameObject selectOpponentParent;
	public GameObject bg;
	public GameObject opponentParentObject;
	public subMenu_HeroPicker heroPicker;
	bool matchStarted;
	bool isFaked;
	menu_Pvp menuPvp;
	List<Character> enemies;
	ServerObjects.pvpOppData opponent;

	public bool IsMatchStarted()
	{
		return matchStarted;
	}

	/// <summary>
	/// isFaked is stored and passed through to the battle unchanged. Each call replaces the
	/// opponent list, so calling again with new data is safe.
	/// </summary>
	public void DisplayMatchFound(ServerObjects.pvpOppData[] oppData, menu_Pvp menuPvp, bool isFaked = false)
	{
		this.isFaked = isFaked;

		selectOpponentParent.SetActive(true);
		bg.SetActive(true);

		this.menuPvp = menuPvp;

		//delete old items
		for (int i = 0; i < opponentParentObject.transform.childCount; i++)
		{
			// Destroy is deferred to end of frame, so the children still count here and the index
			// loop visits each one once.
			Destroy(opponentParentObject.transform.GetChild(i).gameObject);
		}

		//build the new search results list
		for (var i = 0; i < oppData.Length; i++)
		{
			// The index i gives each list item its position in oppData.
			listItem_PvpOpponent itm = listItem_PvpOpponent.Instantiate(oppData[i], this, i);
			RectTransform rect = itm.GetComponent<RectTransform>();
			rect.SetParent(opponentParentObject.transform, false);
		}
	}
	private void OnDisable()
	{
		base.OnDisable();		
		// Reopens the PvP menu whenever this one is disabled, so menuPvp must be set before the
		// first disable.
		menuPvp.gameObject.SetActive(true);
	}
	public void ShowHeroSelect(ServerObjects.pvpOppData opponent)
	{
		// A null opponent leaves the opponent list showing and changes nothing.
		if (opponent == null)
		{
			return;
		}

		this.opponent = opponent;
		selectOpponentParent.SetActive(false);
		bg.SetActive(false);
		heroPicker.gameObject.SetActive(true);

		// The team is cached in enemies because the start-match response checks and uses it later.
		enemies = GetOpponentTeam(opponent);

		// The second callback runs when the picker backs out and restores the opponent list.
		heroPicker.SetUpPvp(enemies, StartBattle, () => {
			bg.SetActive(true);
			selectOpponentParent.SetActive(true);
		});
	}

	//returns the list of opponent's characters, properly ordered
	public static List<Character> GetOpponentTeam(pvpOppData opponent)
	{
		// Defenders come first in pvpDefenders order, then the remaining units in dictionary
		// order, up to MAX_UNITS total.
		var team = new List<Character>();
		var priMemberIDs = new List<int>();

		// Add any priority members first
		if (opponent.pvpDefenders != null && opponent.pvpDefenders.Length > 0)
		{
			foreach (int unitId in opponent.pvpDefenders)
			{
				// Defender IDs missing from units, or whose class has no GSCharacter, are skipped
				// and do not count toward the cap.
				if(opponent.units.ContainsKey(unitId))
				{
					var unit = opponent.units[unitId];
					//load character reference
					GSCharacter charRef = GSCharacter.ByClassID(unit.classID);

					if( charRef == null)
					{
						continue;
					}

					//calculated experience of character
					int exp = unit.exp;

					//get character
					Character tmpCharacter = Character.FromCharacter(charRef, exp, unit.rank, unit.unitID);

					//set power multiplier based on property
					tmpCharacter.multiplier = GSProperties.ByIdAsFloat("pvp opponent power multiplier");
					// Only defenders get the power multiplier, their real rank and unitKeys;
					// filler units get rank 0 and no multiplier.
					if (unit.unitKeys != null)
						tmpCharacter.unitKeys = unit.unitKeys;


					//max team size
					team.Add(tmpCharacter);
					// Recorded so the second pass does not add the same unit twice.
					priMemberIDs.Add(unitId);
					if(team.Count >= subMenu_HeroPicker.MAX_UNITS)
					{
						break;
					}
				}
			}
		}

		// If no defender was usable, the team is filled purely from units, possibly empty.
		foreach (int unitId in opponent.units.Keys)
		{
			//skip already added priority members
			if (priMemberIDs.Contains(unitId))
			{
				continue;
			}

			//max team size
			if(team.Count >= subMenu_HeroPicker.MAX_UNITS)
			{
				break;
			}

			var unit = opponent.units[unitId];

			//load character reference
			GSCharacter charRef = GSCharacter.ByClassID(unit.classID);

			if( charRef == null)
			{
				continue;
			}

			//calculated experience of character
			int exp = unit.exp;

			//get character
			Character tmpCharacter = Character.FromCharacter(charRef, exp, 0, unit.unitID);

			team.Add(tmpCharacter);
		}
		return team;
	}

	/// <summary>
	/// matchStarted is never reset here, so this menu instance can start at most one match.
	/// </summary>
	public void StartBattle()
	{
		// Only allow once match at a time.
		if(matchStarted)
		{
			return;
		}
		matchStarted = true;

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

		// Set the Pvp Defenses
		List<int> selectedUnitIds = heroPicker.GetSelectedUnits().Where(x => x != subMenu_HeroPicker.INVALID_ID).ToList();

		if (selectedUnitIds != null)
		{
			List<int> unitPowers = new List<int>(selectedUnitIds.Count);
			for (int i = 0; i < selectedUnitIds.Count; i++)
			{
				// Every selected ID must be a key in the current user's units, or this lookup
				// throws.
				unitPowers.Add((int)BlitzHelper.currentUser.units[selectedUnitIds[i]].displayPower); // They should all be units, but who knows maybe we'll find a way to be defensive with assets.
			}

			ServerManager.Instance.SendMSG_pvpSetPVPDefender(selectedUnitIds, unitPowers);
		}


		// Send start match message to server
		ServerManager.Instance.SendMSG_pvpStartMatch(opponent.userID, (respObj)=>
			{
				// A zero pvpID means no battle started; the response is then ignored and
				// matchStarted stays true.
				if(respObj.pvpID != 0) // a non-zero PVPID means a battle has started.
				{
					// An empty enemy list aborts here even after the server confirmed the match.
					if(enemies == null || enemies.Count <= 0)
					{
						Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
						return;
					}

					// Get the list of characters selected from the hero picker
					int[] selected = heroPicker.GetSelectedUnits();
					// Build the "my team" list in selected order
					List<Character> myTeam = (from id in selected from x in BlitzHelper.currentUser.units.Values where x.unitID == id select x).ToList();

					//Start Battle!
					BattleStart.StartMultBattle(myTeam, enemies, respObj.stealTokenCounts, respObj.pvpID, opponent, isFaked);
				}
			});
	}

	//implement IGameMenu
	public void ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
		}
	}
}
