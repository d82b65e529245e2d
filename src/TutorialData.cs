/*
 * Holds the tutorial script: step definitions and named step sequences loaded from JSON into a
 * single static TutorialData. init replaces that instance, either at once from a given JSON string
 * or later from JSONManager's "tutorial" asset suffixed with the user's GetABTutorialGroup value.
 * It then names every step after its dictionary key. The other classes are plain data that
 * tutorial code reads, and TutorialStep can build a full Character from its TutorialCharacter.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using ServerObjects;
using DB;

// tutorial classes

public class TutorialUnit
{
    public int classID;
    public int level;
    public bool ascended;
}

public class TutorialStep
{
    public string name;
    public string id;
    public string type;
    public int storyGroup;
    public int storySpawnOn;
    public List<DB.StoryDB.BattleStoryEntry> story;
    public List<string> texts;
    /// <summary>
    /// Initial values survive when the JSON omits a key, since Json.NET only overwrites the fields
    /// it finds. These three flags default to true, and forceMissionIndex defaults to -1.
    /// </summary>
    public bool showGlow = true;
    public bool showVillageHud = true;
    public bool hideBattleUI = true;
    public float duration;
    public float nonSkipableDuration;
    public List<string> playerCharacters;
    public string prefab;
    public float prefabScale;
    public float prefabTimescale = 1.0f;
    public int mapID;
    public int battleID;
    public string specialAction;
    public string glowFocus;
    public Vector3 position;
    public Vector3 targetPosition;
    public int forceMissionIndex = -1;

    public TutorialCharacter tutorialCharacter;

    public Character character
    {
        get
        {
            // Built anew on every read rather than cached, and needs tutorialCharacter to be set.
            return characterFromTutorialCharacter(this.tutorialCharacter);
        }
    }

    public int heroPieceQuantity;
    public Dictionary<int, int> loot;

    //tutorial 2.0
    public List<TutorialLabelData> labels;

    //UI
    public bool useHeroPicker;

    public int stepNumber;

    public bool blackoutAfter;

    //Tutorial 3.0 UITutorialRequired data
    //Buttons that are allowed to be pressed, e.g. allow map button, back button
    public UITutorialType[] allowedUIButtons;

    //All UI Buttons in this array will be enabled pending remainer of RequiredInputType... eg If is enabled and theres a required button - all buttons will be disabled barring the required button, if buttonEnabled is not set, game may not completely resume
    public UITutorialType[] enabledUITypes;

    //Standard tip arrows, to point out relevant places
    public TipArrowData tipArrowData;

    public bool useSafeZone;

    Character characterFromTutorialCharacter(TutorialCharacter tutorialCharacter)
    {
        // Turns the level into the total experience for that level and rarity, because
        // FromCharacter takes experience rather than a level; rank is passed through unchanged.
        GSCharacter gsCharacter = GSStaticData<GSCharacter>.ByID(tutorialCharacter.characterId);
        int exp = GSLevelExperience.total(tutorialCharacter.level, gsCharacter.rarity);
        Character asCharacter = Character.FromCharacter(gsCharacter, exp, tutorialCharacter.rank, -1, null, -1, BattleInitChar.BossType.NotBoss);
        return asCharacter;
    }
}

public class TutorialLabelData
{
    public string text = Core.Str.EMPTY;

    public Vector2 anchor = Vector2.zero;
    public Vector2 position = Vector2.zero;
    /// <summary>
    /// Timing values for the label, kept as plain floats; all of them start at 0 when absent.
    /// </summary>
    public float delay;
    public float fadeIn;
    public float linger;
    public float fadeOut;
}

public class TipArrowData
{
    public string arrowText;
    public Vector2 arrowAnchorMin;
    public Vector2 arrowAnchorMax;
    public Vector2 arrowAnchorPivot;
    public Vector2 arrowAnchorPos;
    public Vector2 arrowTextAnchoredPos;
    /// <summary>
    /// Not a constructor parameter, so scale stays Vector2.one unless it is set after construction.
    /// </summary>
    public Vector2 scale = Vector2.one;

    /// <summary>
    /// With only this constructor, Json.NET fills these parameters from JSON keys of the same
    /// names; a missing arrowText is null.
    /// </summary>
    public TipArrowData(Vector2 arrowAnchorMin, Vector2 arrowAnchorMax, Vector2 arrowAnchorPivot, Vector2 arrowAnchorPos, Vector2 arrowTextAnchoredPos, string arrowText = null)
    {
        this.arrowAnchorMin = arrowAnchorMin;
        this.arrowAnchorMax = arrowAnchorMax;
        this.arrowAnchorPivot = arrowAnchorPivot;
        this.arrowAnchorPos = arrowAnchorPos;
        this.arrowTextAnchoredPos = arrowTextAnchoredPos;
        this.arrowText = arrowText;
    }
}

public class TutorialCharacter
{
    public string characterId;
    /// <summary>
    /// Rank and level default to 1 when the JSON leaves them out.
    /// </summary>
    public int rank = 1;
    public int level = 1;
}

public class TutorialData
{
    public float timescale;
    public string firstBattleStep;
    public Dictionary<string, TutorialStep> steps;
    public List<string> introSequence;
    public List<string> rankupSequence;
    public List<string> petSequence;
    public List<string> firstDefeatSequence;
    public List<string> arenaFirstBattleSequence;
    public List<string> arenaFirstWinSequence;
    public List<string> arenaEndSequence;
    public List<string> arenaPostFirstBattle;
    public List<string> skillGemSequence;
    public List<string> preCaerProperties;
    public List<string> hardmode;
    public List<string> slot4unlock;
    public List<string> summonerReview;
    public List<string> sideQuest_Part1Start;
    public List<string> sideQuest_Part1SpeedUp;
    public List<string> sideQuest_Part1Collect;
    public List<string> sideQuest_Part1End;
    public List<string> sideQuest_Part2Start;
    public List<string> sideQuest_Part2End;
    public List<string> sideQuest_FirstLoss;
    public List<string> draftDungeon_Part1Start;
    public List<string> lootToken;
    public List<string> quickLoot;
    public List<string> speed;
    public List<string> autoPlay;

    public bool initialized;

    /// <summary>
    /// Starts as an empty, uninitialized object, so Instance is never null; init swaps in a new
    /// one.
    /// </summary>
    static TutorialData m_Instance = new TutorialData();
    public static TutorialData Instance { get { return TutorialData.m_Instance; } }

    /// <summary>
    /// Callers must reread Instance after init, because the object init is called on is replaced
    /// rather than filled. On the async path, initialized turns true only when the JSON arrives.
    /// </summary>
    public void init(string remoteJson = null) {
        if (remoteJson != null)
        {
            TutorialData.m_Instance = JsonConvert.DeserializeObject<TutorialData>(remoteJson);
            TutorialData.m_Instance.initialized = true;
            OnInit();
            Debug.Log("remote tutorial data used");
            return;
        }
        // Async load: until the callback runs, Instance is still the previous object.
        Singleton<JSONManager>.Instance.getJSONAsync("tutorial"+BlitzHelper.currentUser.GetABTutorialGroup(), delegate(string json)
        {
            TutorialData.m_Instance = JsonConvert.DeserializeObject<TutorialData>(json);
            TutorialData.m_Instance.initialized = true;
            OnInit();
            Debug.Log("local tutorial data used");
        });
    }

    private void OnInit()
    {
        // Null step entries are skipped. Every other step's name is overwritten with its key, so
        // step.name matches its lookup key after init.
        foreach (string stepKey in TutorialData.m_Instance.steps.Keys)
            if(TutorialData.m_Instance.steps[stepKey] != null)
                TutorialData.m_Instance.steps[stepKey].name = stepKey;
    }
}
