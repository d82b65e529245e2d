/*
 * Picks and shows short in-battle character lines: battle cries, thank-yous, insults, wounded
 * remarks, idle chatter and transition comments, each optionally followed by another character's
 * reply. Battle code calls the public event methods, and Update fires idle and transition lines on
 * timers set by TurnStarting and TransitionStarting. Each event finds an eligible speaker and
 * possibly a responder, then RollDialogue uses configured chances to choose comment only, a reply
 * type or nothing. StartDialogue then picks a weighted line that avoids recent history and shows
 * it on the comment or response panel. Get returns the instance set in Awake until OnDestroy
 * clears it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogueManager : MonoBehaviour
{
	/// <summary>
	/// Pairs a speaker with the lines it could say. FindResponse and the history filter can trim
	/// the option list in place before one line is chosen.
	/// </summary>
	class Dialogue
	{
		/////////////////////////////////////////////////////////////////
		public Dialogue(BattleCharacter battleCharacter, List<GSDialogue> dialogueOptions)
		{
			m_BattleCharacter = battleCharacter;
			m_DialogueOptions = dialogueOptions;
		}

		////////////////////////////////////////////////////////////////
		public BattleCharacter m_BattleCharacter;

		/////////////////////////////////////////////////////////////////
		public List<GSDialogue> m_DialogueOptions;
	}

	static DialogueManager s_Singleton;

	[SerializeField]	
	DialoguePanel m_CommentDialoguePanel;

	[SerializeField]	
	DialoguePanel m_ResponseDialoguePanel;

	/// <summary>
	/// Per unit ID, the most recent lines are stored first, capped by SelectDialogueOption at
	/// MAX_HISTORY_COUNT entries.
	/// </summary>
	Dictionary<int, List<GSDialogue>> m_DialogueHistory = new Dictionary<int, List<GSDialogue>>();

	/// <summary>
	/// m_InTransition limits speakers to the hero team. m_ActionFinished lets the active character
	/// speak once its action ends. m_IsIdle drives idle chatter in Update.
	/// </summary>
	bool m_InTransition = false;
	bool m_ActionFinished = false;
	bool m_IsIdle = false;

	/// <summary>
	/// Seconds. Each comment time is a threshold that the matching timer counts up toward in
	/// Update.
	/// </summary>
	float m_TransitionCommentTime = 0.0f;
	float m_TransitionTimer = 0.0f;
	float m_IdleCommentTime = 0.0f;
	float m_IdleTimer = 0.0f;

	/// <summary>
	/// When false, StartDialogue returns before selecting a line, so chance rolls still run but
	/// history is not updated.
	/// </summary>
	public static bool s_Enabled = true;

	/// <summary>
	/// Chance property IDs are the lowercased type name plus this suffix, so the global one is
	/// "global dialogue chance".
	/// </summary>
	static readonly string CHANCE_ID_SUFFIX = " dialogue chance";
	static readonly string GLOBAL_ID_PREFIX = "global";
	static readonly int MAX_HISTORY_COUNT = 6; // If it's possible, we don't want to repeat a dialogue before going through all
	/// <summary>
	/// The first idle line may come 20 s into a turn, and later attempts follow every 5 to 20 s.
	/// </summary>
	static readonly float MIN_IDLE_COMMENT_TIME = 5.0f;
	static readonly float MAX_IDLE_COMMENT_TIME = 20.0f;
	/// <summary>
	/// A response appears 2 s after its comment starts, and each line stays up for 2.5 s.
	/// </summary>
	static readonly float COMMENT_DURATION = 2.5f;
	static readonly float RESPONSE_DELAY = 2.0f;
	static readonly float RESPONSE_DURATION = 2.5f;

//------------------------------------------------------------------------------------------------------------------------
public static DialogueManager Get()
{
	return s_Singleton;
}

//------------------------------------------------------------------------------------------------------------------------
void OnDestroy()
{
	s_Singleton = null;
}

//------------------------------------------------------------------------------------------------------------------------
public void Hide()
{
	m_CommentDialoguePanel.gameObject.SetActive(false);
	m_ResponseDialoguePanel.gameObject.SetActive(false);
}

//------------------------------------------------------------------------------------------------------------------------
public void UnHide()
{
	m_CommentDialoguePanel.gameObject.SetActive(true);
	m_ResponseDialoguePanel.gameObject.SetActive(true);
}

//------------------------------------------------------------------------------------------------------------------------
public void BattleStarting()
{
	// Clears any transition so speaker checks use normal turn rules rather than the hero-only
	// rule.
	m_InTransition = false;
	Dialogue comment = FindComment(null, GSDialogue.DialogueType.BattleCry);
	if(comment == null)
		return;

	List<GSDialogue.DialogueType> responseTypes = new List<GSDialogue.DialogueType>();
	Dialogue response = FindResponse(comment, GSDialogue.DialogueType.BattleCryComeback);
	if(response != null)
		responseTypes.Add(GSDialogue.DialogueType.BattleCryComeback);

	GSDialogue.DialogueType finalType = RollDialogue(GSDialogue.DialogueType.BattleCry, responseTypes);
	// A None roll matches neither branch, so nothing is said.
	if(finalType == GSDialogue.DialogueType.BattleCryComeback)
	{
		StartDialogue(comment, response);
	}
	else if(finalType == GSDialogue.DialogueType.BattleCry)
	{
		StartDialogue(comment);
	}
}

//------------------------------------------------------------------------------------------------------------------------
public void TurnStarting()
{
	// m_ActionFinished false keeps the active character silent until its action ends.
	m_ActionFinished = false;
	m_IsIdle = true;
	m_IdleCommentTime = MAX_IDLE_COMMENT_TIME;
	m_IdleTimer = 0.0f;
}

//------------------------------------------------------------------------------------------------------------------------
public void ActionStarting()
{
	// Idle timing stops until the next TurnStarting.
	m_IsIdle = false;
}

//------------------------------------------------------------------------------------------------------------------------
public void DefensiveActionFinished(BattleCharacter giver, BattleCharacter recipient)
{
	// Set before the checks below, so the active character becomes eligible to speak even when no
	// thank-you follows.
	m_ActionFinished = true;
	Dialogue thankYou = new Dialogue(recipient, null);
	// A character that helps itself gets no thank-you.
	if(recipient.character.unitID == giver.character.unitID)
		return;

	if(!IsAvailableForDialogue(thankYou.m_BattleCharacter, giver, GSDialogue.DialogueType.ThankYou, out thankYou.m_DialogueOptions))
		return;

	List<GSDialogue.DialogueType> responseTypes = new List<GSDialogue.DialogueType>();
    Dialogue youreWelcome = new Dialogue(giver, null);
    // The helper may answer the character it helped, with that character as the associated one.
    if(IsAvailableForDialogue(youreWelcome.m_BattleCharacter, thankYou.m_BattleCharacter, GSDialogue.DialogueType.YoureWelcome, out youreWelcome.m_DialogueOptions))
    	responseTypes.Add(GSDialogue.DialogueType.YoureWelcome);

	GSDialogue.DialogueType finalType = RollDialogue(GSDialogue.DialogueType.ThankYou, responseTypes);
	if(finalType == GSDialogue.DialogueType.YoureWelcome)
	{
		StartDialogue(thankYou, youreWelcome);
	}
	else if(finalType == GSDialogue.DialogueType.ThankYou)
	{
		StartDialogue(thankYou);
	}
}

//------------------------------------------------------------------------------------------------------------------------
public void OffensiveActionFinished(BattleCharacter giver, BattleCharacter recipient)
{
	// Nothing is said to a dead target, and m_ActionFinished is left unchanged in that case.
	if(recipient.character.isDead)
		return;

	m_ActionFinished = true;
	Dialogue insult = new Dialogue(giver, null);
	if(!IsAvailableForDialogue(insult.m_BattleCharacter, recipient, GSDialogue.DialogueType.Insult, out insult.m_DialogueOptions))
		return;

	List<GSDialogue.DialogueType> responseTypes = new List<GSDialogue.DialogueType>();
	// FindResponse searches allies or enemies of the insulter, depending on whether the type is
	// listed in GSDialogue.NEGATIVE_RESPONSES.
	Dialogue joinInsult = FindResponse(insult, GSDialogue.DialogueType.JoinInsult);
	if(joinInsult != null)
		responseTypes.Add(GSDialogue.DialogueType.JoinInsult);
    Dialogue comebackInsult = new Dialogue(recipient, null);
    if(IsAvailableForDialogue(comebackInsult.m_BattleCharacter, insult.m_BattleCharacter, GSDialogue.DialogueType.Comeback, out comebackInsult.m_DialogueOptions))
    	responseTypes.Add(GSDialogue.DialogueType.Comeback);

	// JoinInsult, then Comeback, share the reply range in RollDialogue's split. The insulted
	// target speaks the Comeback.
	GSDialogue.DialogueType finalType = RollDialogue(GSDialogue.DialogueType.Insult, responseTypes);
	if(finalType == GSDialogue.DialogueType.Comeback)
	{
		StartDialogue(insult, comebackInsult);
	}
	else if(finalType == GSDialogue.DialogueType.JoinInsult)
	{
		StartDialogue(insult, joinInsult);
	}
	else if(finalType == GSDialogue.DialogueType.Insult)
	{
		StartDialogue(insult);
	}
}

//------------------------------------------------------------------------------------------------------------------------
public void CharacterWounded(BattleCharacter battleCharacter)
{
	Dialogue wounded = new Dialogue(battleCharacter, null);
	if(!IsAvailableForDialogue(battleCharacter, null, GSDialogue.DialogueType.Wounded, out wounded.m_DialogueOptions))
		return;

	// No reply types are passed, so the roll returns either Wounded or None.
	GSDialogue.DialogueType finalType = RollDialogue(GSDialogue.DialogueType.Wounded);
	if(finalType == GSDialogue.DialogueType.Wounded)
	{
		StartDialogue(wounded);
	}
}

//------------------------------------------------------------------------------------------------------------------------
public void TransitionStarting(float commentWindow)
{
	// Time left for starting the comment: commentWindow - 2.5 + 2.0 - 2.5. A window of 6 gives 3,
	// so the comment starts at a random 0 to 3 s. Windows of about 3 s or less get no transition
	// line.
	float fudge = commentWindow - COMMENT_DURATION + RESPONSE_DELAY - RESPONSE_DURATION;
	if(fudge <= (Core.Util.SUPER_LOW_PRECISION_EPSILON))
		return;

	m_InTransition = true;
	m_TransitionCommentTime = Random.Range(0.0f, fudge);	
	m_TransitionTimer = 0.0f;
}

//------------------------------------------------------------------------------------------------------------------------
void IdleDialogueAvailable()
{
	// The active character is passed as the associated character. It cannot speak itself, because
	// TurnStarting left its action unfinished.
	Dialogue idle = FindComment(BattleManager.Instance().characterTurnManager.activeCharacter, GSDialogue.DialogueType.Idle);
	if(idle == null)
		return;

	GSDialogue.DialogueType finalType = RollDialogue(GSDialogue.DialogueType.Idle);
	if(finalType == GSDialogue.DialogueType.Idle)
		StartDialogue(idle);
}

//------------------------------------------------------------------------------------------------------------------------
void TransitionDialogueAvailable()
{
	Dialogue comment = FindComment(null, GSDialogue.DialogueType.TransitionComment);
	if(comment == null)
		return;

	List<GSDialogue.DialogueType> responseTypes = new List<GSDialogue.DialogueType>();
	Dialogue response = FindResponse(comment, GSDialogue.DialogueType.TransitionResponse);
	if(response != null)
		responseTypes.Add(GSDialogue.DialogueType.TransitionResponse);

	GSDialogue.DialogueType finalType = RollDialogue(GSDialogue.DialogueType.TransitionComment, responseTypes);
	if(finalType == GSDialogue.DialogueType.TransitionResponse)
	{
		StartDialogue(comment, response);
	}
	else if(finalType == GSDialogue.DialogueType.TransitionComment)
	{
		StartDialogue(comment);
	}
}

//------------------------------------------------------------------------------------------------------------------------
void Awake()
{
	s_Singleton = this;
}

//------------------------------------------------------------------------------------------------------------------------
void Update()
{
	if(m_IsIdle)
	{
		m_IdleTimer += Time.deltaTime;
		if(m_IdleTimer > m_IdleCommentTime)
		{
			// The threshold grows after every attempt, for example from 20 to 31, even when the
			// roll yields no line.
			m_IdleCommentTime += Random.Range(MIN_IDLE_COMMENT_TIME, MAX_IDLE_COMMENT_TIME);
			IdleDialogueAvailable();
		}
	}

	// The timer stops once it passes the comment time, so each TransitionStarting gives at most
	// one transition attempt.
	if(m_InTransition && m_TransitionTimer <= m_TransitionCommentTime)
	{
		m_TransitionTimer += Time.deltaTime;
		if(m_TransitionTimer > m_TransitionCommentTime)
			TransitionDialogueAvailable();
	}		
}

//------------------------------------------------------------------------------------------------------------------------
bool IsNegativeResponse(GSDialogue.DialogueType responseType)
{
	for(int i = 0; i < GSDialogue.NEGATIVE_RESPONSES.Length; ++i)
	{
		if(responseType == GSDialogue.NEGATIVE_RESPONSES[i])
			return true;
	}
	return false;
}

//------------------------------------------------------------------------------------------------------------------------
bool IsAvailableForDialogue(BattleCharacter speakingCharacter, BattleCharacter associatedCharacter, GSDialogue.DialogueType dialogueType, out List<GSDialogue> dialogueOptions)
{
	dialogueOptions = null;
	// Raid events get no dialogue, and no new speaker is found while either panel reports active.
	if(BattleInitData.isRaidEvent || m_CommentDialoguePanel.IsActive() || m_ResponseDialoguePanel.IsActive() || speakingCharacter.character.isDead) return false;
	
	// During transitions only hero-team characters speak. Otherwise the active character waits
	// until its action finishes, and the next character in turn order stays silent.
	if(m_InTransition)
	{
		if(!speakingCharacter.isHeroTeam) return false;
	}
	else
	{
		if(BattleManager.Instance().characterTurnManager.activeCharacter != null)
  		 	if(BattleManager.Instance().characterTurnManager.activeCharacter.character.unitID == speakingCharacter.character.unitID && !m_ActionFinished) return false;
		if(BattleManager.Instance().characterTurnManager.nextCharacter != null)
  		 	if(BattleManager.Instance().characterTurnManager.nextCharacter.character.unitID == speakingCharacter.character.unitID) return false;
	}

	// An empty option list makes this return false, while dialogueOptions still holds that empty
	// list.
	dialogueOptions = GSDialogue.GetCharacterDialogueOptions(speakingCharacter, associatedCharacter, dialogueType);
	return dialogueOptions.Count > 0;
}

//------------------------------------------------------------------------------------------------------------------------
Dialogue FindComment(BattleCharacter associatedCharacter, GSDialogue.DialogueType commentType)
{
	// Candidates are the characters available in the current wave. One eligible speaker is picked
	// uniformly with its own option list.
	List<BattleCharacter> availableChars = BattleManager.Instance().characterManager.getAvailableChars(BattleManager.Instance().currentWave);
	List<Dialogue> availableComments = new List<Dialogue>();
	foreach(BattleCharacter currentChar in availableChars)
	{
		List<GSDialogue> dialogueOptions;
		if(!IsAvailableForDialogue(currentChar, associatedCharacter, commentType, out dialogueOptions))
			continue;

		availableComments.Add(new Dialogue(currentChar, dialogueOptions));
	}

	if(availableComments.Count > 0)
	{
		Dialogue finalDialogue = availableComments[Random.Range(0, availableComments.Count)];
		return finalDialogue;
	}	
	return null;
}

//------------------------------------------------------------------------------------------------------------------------
Dialogue FindResponse(Dialogue comment, GSDialogue.DialogueType responseType)
{
	// Responders are the commenter's allies, or its enemies for negative reply types.
	Dictionary<int, BattleCharacter> characters = BattleManager.Instance().characterManager.getAllies(comment.m_BattleCharacter, BattleManager.Instance().currentWave);
	if(IsNegativeResponse(responseType))
		characters = BattleManager.Instance().characterManager.getEnemies(comment.m_BattleCharacter, BattleManager.Instance().currentWave);
	
	List<Dialogue> availableResponses = new List<Dialogue>();
	foreach(BattleCharacter currentChar in characters.Values)
	{
		// The comment needs at least one dialogue option compatible with the speaking character
		bool canBeTargeted = false;
		for(int i = 0; i < comment.m_DialogueOptions.Count; ++i)
		{
			if(GSDialogue.DialogueIsAvailable(comment.m_DialogueOptions[i], comment.m_BattleCharacter, currentChar))
			{
				canBeTargeted = true;
				break;
			}
		}

		if(!canBeTargeted)
			continue;

		// A character can't respond to itself
		if(currentChar.character.unitID == comment.m_BattleCharacter.character.unitID)
			continue;

		List<GSDialogue> dialogueOptions;
		if(!IsAvailableForDialogue(currentChar, comment.m_BattleCharacter, responseType, out dialogueOptions))
			continue;

		availableResponses.Add(new Dialogue(currentChar, dialogueOptions));
	}

	if(availableResponses.Count > 0)
	{
		// Uniform pick among eligible responders. The comment keeps at least one option, because
		// this responder passed the canBeTargeted check.
		Dialogue finalDialogue = availableResponses[Random.Range(0, availableResponses.Count)];

		// Remove dialogue options that don't have a compatible response
		for(int i = 0; i < comment.m_DialogueOptions.Count; ++i)
		{
			if(!GSDialogue.DialogueIsAvailable(comment.m_DialogueOptions[i], comment.m_BattleCharacter, finalDialogue.m_BattleCharacter))
			{
				// The index steps back so the element that shifted into slot i is still checked.
				comment.m_DialogueOptions.RemoveAt(i);
				--i;
			}
		}

		return finalDialogue;
	}
	return null;
}

//------------------------------------------------------------------------------------------------------------------------
GSDialogue.DialogueType RollDialogue(GSDialogue.DialogueType requiredType, List<GSDialogue.DialogueType> dialogueTypeOptions = null)
{
	// One roll in 0..1 is tested against nested thresholds. For example, a global chance of 0.5
	// and an insult chance of 0.6 give finalChance 0.3. A roll of 0.7 returns None at the global
	// check, and 0.4 returns None at the type check.
	float val = Random.Range(0.0f, 1.0f);
	string chanceID = GLOBAL_ID_PREFIX + CHANCE_ID_SUFFIX;
	float globalChance = GSProperties.ByIdAsFloat(chanceID);
	if(val > globalChance)
		return GSDialogue.DialogueType.None;

	string conditionID = requiredType.ToString().ToLower() + CHANCE_ID_SUFFIX;
	float finalChance = 1.0f;
	if(requiredType != GSDialogue.DialogueType.None)
		finalChance = GSProperties.ByIdAsFloat(conditionID) * globalChance;

	if(val > finalChance)
		return GSDialogue.DialogueType.None;

	// A null or empty option list skips the split and returns the comment type.
	if(dialogueTypeOptions != null)
	{		
		float baseSum = 0.0f;
		foreach(GSDialogue.DialogueType possibleType in dialogueTypeOptions)
		{
			string possibleTypeID = possibleType.ToString().ToLower() + CHANCE_ID_SUFFIX;
			float possibleTypeChance = GSProperties.ByIdAsFloat(possibleTypeID);
			baseSum += possibleTypeChance;
		}

		float sum = 0.0f;
		foreach(GSDialogue.DialogueType possibleType in dialogueTypeOptions)
		{
			string possibleTypeID = possibleType.ToString().ToLower() + CHANCE_ID_SUFFIX;
			// Reply chances are scaled so their total is at most finalChance. For example, with
			// finalChance 0.3 and replies of 0.4 and 0.2, the scale is 0.5, giving ranges up to
			// 0.2 and 0.3, so every passing roll gets a reply. With replies of 0.1 and 0.05, the
			// scale is 1, so rolls above 0.15 fall through to the comment alone.
			float possibleTypeChance = GSProperties.ByIdAsFloat(possibleTypeID) * Mathf.Min((finalChance / baseSum), 1.0f);
			sum += possibleTypeChance;
			if(val <= sum + Core.Util.EPSILON)
				return possibleType;
		} 
	}
	return requiredType;
}

//------------------------------------------------------------------------------------------------------------------------
void FilterOutRecentlyUsedDialogueOptions(List<GSDialogue> dialogueOptions, int unitID)
{
	// This loop peeks at the history to find the first index where there is an option we can use
	int validHistoricalBoundary = 0;
	// Scans newest-first history prefixes from full length down and stops at the longest one that
	// leaves some option unused. For options A and B with history A, B, C, prefixes 3 and 2
	// contain both, while prefix 1 leaves B, so only A is removed. If even the newest entry covers
	// every option, the boundary stays 0 and nothing is removed.
	for(int i = m_DialogueHistory[unitID].Count; i > 0; --i)
	{
		bool everythingHappened = true;
		for(int j = 0; j < dialogueOptions.Count; ++j)
		{
			bool happened = false;
			for(int k = 0; k < i; ++k)
			{
				if(dialogueOptions[j].m_IDHash == m_DialogueHistory[unitID][k].m_IDHash)
				{
					happened = true;
				}
			}
			if(!happened)
				everythingHappened = false;
		}
		if(!everythingHappened)
		{
			validHistoricalBoundary = i;
			break;
		}
	}

	// This loop removes options we want to avoid using
	for(int j = 0; j < dialogueOptions.Count; ++j)
	{
		for(int k = 0; k < validHistoricalBoundary; ++k)
		{
			if(dialogueOptions[j].m_IDHash == m_DialogueHistory[unitID][k].m_IDHash)
			{
				// j steps back so the shifted element is checked, and break ends the history scan
				// for the removed option.
				dialogueOptions.RemoveAt(j);
				j--;
				break;
			}
		}
	}
}

//------------------------------------------------------------------------------------------------------------------------
GSDialogue SelectDialogueOption(List<GSDialogue> dialogueOptions, int unitID)
{
	// A unit seen for the first time gets an empty history, so there is nothing to filter.
	if(m_DialogueHistory.ContainsKey(unitID))
		FilterOutRecentlyUsedDialogueOptions(dialogueOptions, unitID);
	else
		m_DialogueHistory.Add(unitID, new List<GSDialogue>());

	float weightSum = 0.0f;
	foreach(GSDialogue dialogue in dialogueOptions)
		weightSum += dialogue.m_Weight;

	// Weighted pick: weights 1 and 3 sum to 4, so a roll of 0.5 picks the first and 2.0 the
	// second. A roll equal to the sum matches nothing and keeps the first option.
	float rollVal = Random.Range(0.0f, weightSum);
	float dialogueSum = 0.0f;
	GSDialogue finalDialogue = dialogueOptions[0];
	foreach(GSDialogue dialogue in dialogueOptions)
	{
		dialogueSum += dialogue.m_Weight;
		if(rollVal < dialogueSum)
		{
			finalDialogue = dialogue;
			break;
		}
	}

	// The newest line goes to index 0, which the filter's prefix scan relies on. Entries past the
	// sixth are dropped.
	m_DialogueHistory[unitID].Insert(0, finalDialogue);
	int unnecessaryHistoryRange = m_DialogueHistory[unitID].Count - MAX_HISTORY_COUNT;
	if(unnecessaryHistoryRange > 0)
		m_DialogueHistory[unitID].RemoveRange(MAX_HISTORY_COUNT, unnecessaryHistoryRange);
	return finalDialogue;
}

//------------------------------------------------------------------------------------------------------------------------
void StartDialogue(Dialogue dialogue, bool isResponse = false)
{
	if(!s_Enabled)
		return;

	GSDialogue finalDialogue = SelectDialogueOption(dialogue.m_DialogueOptions, dialogue.m_BattleCharacter.character.unitID);
	// History was already updated above, so a line with empty text still counts as recently used.
	if(finalDialogue == null || Core.Str.IsEmpty(finalDialogue.m_LocalizedText))
		return;

	// Responses use the second panel with a 2 s delay so they follow the comment.
	if(isResponse)
	{
		m_ResponseDialoguePanel.DisplayDialogue(dialogue.m_BattleCharacter, finalDialogue.m_LocalizedText, RESPONSE_DURATION, RESPONSE_DELAY);
	}
	else
	{
		m_CommentDialoguePanel.DisplayDialogue(dialogue.m_BattleCharacter, finalDialogue.m_LocalizedText, COMMENT_DURATION, 0.0f);
	}
}

//------------------------------------------------------------------------------------------------------------------------
void StartDialogue(Dialogue comment, Dialogue response)
{
	// Panel-activity checks ran only while candidates were being found, so showing the comment
	// here does not block the response already chosen.
	StartDialogue(comment);
	StartDialogue(response, true);
}

}
