using System.Collections.Generic;
using System;

[Serializable]
public class GSDialogue : GSStaticData<GSDialogue>, IEquatable<GSDialogue>
{
	public enum DialogueType
	{
		None,
		BattleCry,
		BattleCryComeback,
		Idle,
		Wounded,
		Insult,			// Used when the speaker sees another character do something good.
		JoinInsult,		// Used when the hero's party member joins a map. The target of this insult is the new party member.
		Comeback,
		ThankYou,
		YoureWelcome,
		TransitionComment,
		TransitionResponse,
		PreBattleSelection
	};
	
	/// <summary>
	/// Reply types that answer another line.
	/// </summary>
	public static readonly DialogueType[] NEGATIVE_RESPONSES = new DialogueType[]
	{
		DialogueType.BattleCryComeback,
		DialogueType.Comeback
	};
	
	public DialogueType m_Type;
	/// <summary>
	/// Equality uses only this hash, so dialogue rows with the same id compare equal even when they
	/// are separate copies.
	/// </summary>
	public int m_IDHash = -1; // Hashcode of the ID. This is used to associate dialogue options with one another, so if the stats are duplicated, we can still flag a dialogue option as 'used'.
	public int m_ClassID = -1; // Which characters (by class) can use this dialogue class.
	public string m_Text = Core.Str.EMPTY;
	public string m_LocalizedText = Core.Str.EMPTY;
	public float m_Weight = 1f; // Use this for tuning.
	public int m_RequiredHeroLevel = -1; // Is above or at this level.
	public int m_RequiredMapID = -1;
	/// <summary>
	/// -1 and 0 both mean no requirement, since the checks test for values &gt; 0.
	/// </summary>
	public int m_RequiredPartyClassID = -1; // 'party' meaning any team that the speaker is on. For battles, because only two heroes are on the same team.
	public int m_RequiredEnemyClassID = -1; // 'enemy' meaning any team that the speaker is not on.
	public string m_RequiredPartyRace = string.Empty; // 'party' also meaning any team that the speaker is on.
	public string m_RequiredEnemyRace = string.Empty; // 'enemy' also meaning any team that the speaker is not on.

	//................................................................................
	public GSDialogue(
		string id, string characterID, DialogueType type, string text, float weight,
		int reqHeroLevel, string reqArea, string reqPartyClass, string reqEnemyClass,
		string reqPartyRace, string reqEnemyRace
	)
	{
		// An unresolvable character id leaves m_ClassID at -1, which groups the line under class
		// -1.
		var speakingCharacter = (!Core.Str.IsEmpty(characterID)) ? GSCharacter.ByID(characterID) : null; // Used to get the class ID.
		var partyClassReq = (!Core.Str.IsEmpty(reqPartyClass)) ? GSCharacter.ByID(reqPartyClass) : null;
		var enemyClassReq = (!Core.Str.IsEmpty(reqEnemyClass)) ? GSCharacter.ByID(reqEnemyClass) : null;

		// An unknown area leaves the map requirement at -1, meaning any map.
		var mapReq = DB.MapDB.getMap(reqArea);
				
		this.id = id;
		// Throws if id is null.
		m_IDHash = id.GetHashCode();

		if(speakingCharacter != null) m_ClassID = speakingCharacter.classID;
		
		m_Type = type;
		m_Text = text;
		// Negative weights clamp to 0.
		m_Weight = UnityEngine.Mathf.Max(weight, 0);
		m_RequiredHeroLevel = reqHeroLevel;

		if(mapReq != null) m_RequiredMapID = mapReq.ID;
		if(partyClassReq != null) m_RequiredPartyClassID = partyClassReq.classID;
		if(enemyClassReq != null) m_RequiredEnemyClassID = enemyClassReq.classID;
	
		m_RequiredPartyRace = reqPartyRace;
		m_RequiredEnemyRace = reqEnemyRace;
	}
	
	
	
	// classId, <Type, [DialogueOptionIDs]>
	static Dictionary<int, Dictionary<DialogueType, List<string>>> s_DialogueOptionIDsByClassThenType = null;
	
	//................................................................................
	public static void Init()
	{
		// Built once and not cleared by any cache reset shown here.
		s_DialogueOptionIDsByClassThenType = new Dictionary<int, Dictionary<DialogueType, List<string>>>(100);
		
		foreach(GSDialogue instance in data.Values)
		{	if(!s_DialogueOptionIDsByClassThenType.ContainsKey(instance.m_ClassID))
				s_DialogueOptionIDsByClassThenType.Add(instance.m_ClassID, new Dictionary<DialogueType, List<string>>());
			
			if(!s_DialogueOptionIDsByClassThenType[instance.m_ClassID].ContainsKey(instance.m_Type))
				s_DialogueOptionIDsByClassThenType[instance.m_ClassID].Add(instance.m_Type, new List<string>());
			
			s_DialogueOptionIDsByClassThenType[instance.m_ClassID][instance.m_Type].Add(instance.id);
		}
	}

	//................................................................................
	public static List<GSDialogue> GetCharacterDialogueOptions(BattleCharacter speakingCharacter, BattleCharacter associatedCharacter, DialogueType type)
	{	
		// Lazily built; a type with no rows for the speaker's class returns an empty list, never
		// null.
		if(s_DialogueOptionIDsByClassThenType == null) Init();
		
		var resultinList = new List<GSDialogue>();
		
		if(!s_DialogueOptionIDsByClassThenType.ContainsKey(speakingCharacter.character.classID))
			return resultinList;
		
		if(!s_DialogueOptionIDsByClassThenType[speakingCharacter.character.classID].ContainsKey(type))
			return resultinList;
		
		for(int i = 0; i < s_DialogueOptionIDsByClassThenType[speakingCharacter.character.classID][type].Count; ++i)
		{
			GSDialogue dialogueOption = GSDialogue.ByID(s_DialogueOptionIDsByClassThenType[speakingCharacter.character.classID][type][i]);
			
			// Battle cry can be done without an associated character.
			
			if(associatedCharacter == null && !DialogueIsAvailable(dialogueOption, speakingCharacter)) continue;
			
			if(associatedCharacter != null && !DialogueIsAvailable(dialogueOption, speakingCharacter, associatedCharacter)) continue;
			
			resultinList.Add(dialogueOption);
		}
		
		return resultinList;
	}

	//................................................................................
	// This version is used for battle cries and when you don't have an associated character, like idle animations.
	// Requirements have to do with the game, other characters, etc...
	public static bool DialogueIsAvailable(GSDialogue dialogueOption, BattleCharacter speakingCharacter)
	{
		// Level 0 or below means no requirement; the speaker must be at or above the level.
		if(dialogueOption.m_RequiredHeroLevel > 0 && speakingCharacter.character.level < dialogueOption.m_RequiredHeroLevel) 
			return false;
		
		if(dialogueOption.m_RequiredMapID > 0 && BattleInitData.mapID != dialogueOption.m_RequiredMapID) 
			return false;

		// Outside a battle manager, class and race requirements are skipped and do not block the
		// line.
		if(BattleManager.Instance() != null)
		{
			int currentWaveIndex = BattleManager.Instance().currentWave;
			if(dialogueOption.m_RequiredPartyClassID > 0 && !BattleManager.Instance().characterManager.HasAllyWhere(speakingCharacter, currentWaveIndex, x => x.character.classID == dialogueOption.m_RequiredPartyClassID)) 
				return false;
			
			if(dialogueOption.m_RequiredEnemyClassID > 0 && !BattleManager.Instance().characterManager.HasEnemyWhere(speakingCharacter, currentWaveIndex, x => x.character.classID == dialogueOption.m_RequiredEnemyClassID)) 
				return false;

			if(!string.IsNullOrEmpty(dialogueOption.m_RequiredPartyRace) && !BattleManager.Instance().characterManager.HasAllyWhere(speakingCharacter, currentWaveIndex, x => x.character.race == dialogueOption.m_RequiredPartyRace))
				return false;
			
			if(!string.IsNullOrEmpty(dialogueOption.m_RequiredEnemyRace) && !BattleManager.Instance().characterManager.HasEnemyWhere(speakingCharacter, currentWaveIndex, x => x.character.race == dialogueOption.m_RequiredEnemyRace))
				return false;
		}
		
		return true;
	}
	
	//................................................................................
	public static bool DialogueIsAvailable(GSDialogue dialogueOption, BattleCharacter speakingCharacter, BattleCharacter associatedCharacter)
	{
		if(dialogueOption.m_RequiredHeroLevel > 0 && speakingCharacter.character.level < dialogueOption.m_RequiredHeroLevel) 
			return false;
		
		if(dialogueOption.m_RequiredMapID > 0 && BattleInitData.mapID != dialogueOption.m_RequiredMapID) 
			return false;
		
		// With an associated character, only that one character is checked, and only against the
		// requirement for its side; a requirement for the other side passes.
		if(dialogueOption.m_RequiredPartyClassID > 0 && associatedCharacter.isHeroTeam == speakingCharacter.isHeroTeam && associatedCharacter.character.classID != dialogueOption.m_RequiredPartyClassID) 
			return false;
		
		if(dialogueOption.m_RequiredEnemyClassID > 0 && associatedCharacter.isHeroTeam != speakingCharacter.isHeroTeam && associatedCharacter.character.classID != dialogueOption.m_RequiredEnemyClassID) 
			return false;
		
		if(!string.IsNullOrEmpty(dialogueOption.m_RequiredPartyRace) && associatedCharacter.isHeroTeam == speakingCharacter.isHeroTeam && associatedCharacter.character.race != dialogueOption.m_RequiredPartyRace)
			return false;
		
		if(!string.IsNullOrEmpty(dialogueOption.m_RequiredEnemyRace) && associatedCharacter.isHeroTeam != speakingCharacter.isHeroTeam && associatedCharacter.character.race != dialogueOption.m_RequiredEnemyRace)
			return false;

		return true;
	}

	//................................................................................
	public bool Equals(GSDialogue other)
	{
		if(other == null) return false;
		return m_IDHash == other.m_IDHash;
	}

	//................................................................................
	public override void PostRuntimeFill()
	{
		m_LocalizedText = LocUtil.Localize(m_Text);
	}
};
