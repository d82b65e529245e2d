/*
 * Creates one persistent manager at load. Once the village is ready, it listens for battle
 * results, new heroes and shop purchases. Each handler matches its event against the
 * personal-event entries for that trigger and requests the personal-event schedule from the
 * server. The schedules returned are written into GSSchedule static data by key. Only one request
 * runs at a time.
 */
using UnityEngine;
using System.Collections;
using System;

public class PersonalEventManager : MonoBehaviour
{
    /// <summary>
    /// Set when a request starts and cleared only in the server response callback.
    /// </summary>
    bool m_GettingEvents;

    #region Initialization
    /// <summary>
    /// Unity calls this once at load. Creating the GameObject with the component already runs
    /// Awake, which sets Instance. DontDestroyOnLoad keeps it across scene changes.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Initialize()
    {
        if (Instance == null)
        {
            GameObject eventManager = new GameObject("PersonalEventManager", typeof(PersonalEventManager));
            DontDestroyOnLoad(eventManager);
            Instance = eventManager.GetComponent<PersonalEventManager>();
        }
    }
    public static PersonalEventManager Instance { get; private set; }

    /// <summary>
    /// The most recently awakened instance becomes Instance.
    /// </summary>
    void Awake ()
    {
        Instance = this;
	}

    void OnDestroy()
    {
        BattleManager.onBattleOver -= OnBattleOver;
        UnitManager.OnNewUnitsAdded -= OnNewUnitsAdded;
        ShopPurchaseManager.OnPurchase -= OnPurchase;
    }

    /// <summary>
    /// Subscribes only after the village reports ready. Removing each handler before adding it
    /// keeps it from being registered twice.
    /// </summary>
    IEnumerator Start ()
    {
        yield return new WaitUntil(() => VillageManager.Instance != null && VillageManager.Instance.IsReady());

        BattleManager.onBattleOver -= OnBattleOver;
        BattleManager.onBattleOver += OnBattleOver;

        UnitManager.OnNewUnitsAdded -= OnNewUnitsAdded;
        UnitManager.OnNewUnitsAdded += OnNewUnitsAdded;

        ShopPurchaseManager.OnPurchase -= OnPurchase;
        ShopPurchaseManager.OnPurchase += OnPurchase;
    }
    #endregion

    #region Events

    /// <summary>
    /// Matches the finished battle's win key against CompleteBattle entries, taking the first match
    /// whatever playerWin is. The request waits until the battle UI has received its battle-over
    /// response.
    /// </summary>
    void OnBattleOver(bool playerWin, System.Collections.Generic.List<BattleCharacter> usedHeroes, System.Collections.Generic.List<BattleCharacter> defeatedEnemies)
    {
        DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByID(BattleInitData.GetBattleID());
        if(battle == null)
        {
            return;
        }

        GSPersonalEvent[] eventData = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.CompleteBattle);
        for (int i = 0; i < eventData.Length; i++)
        {
            if(battle.winKey == eventData[i].KeyID)
            {
                GetPersonalEvents(eventData[i], () => BattleUIManager.Instance() != null && BattleUIManager.Instance().BattleOverResponseReceived);
                break;
            }
        }
    }

    /// <summary>
    /// Tests every CollectHero entry against the new units' class ids. GetPersonalEvents sets the
    /// busy flag at once, so only the first matching entry in one call sends a request.
    /// </summary>
    void OnNewUnitsAdded(Character[] newUnits, string source)
    {
        if(newUnits == null)
        {
            return;
        }

        GSPersonalEvent[] eventData = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.CollectHero);
        for(int i = 0; i < eventData.Length; i++)
        {
            for(int j = 0; j < newUnits.Length; j++)
            {
                if(eventData[i].ClassID == newUnits[j].classID)
                {
                    GetPersonalEvents(eventData[i], null);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Matches the purchased item's crafting id against PurchasePack entries and uses the first
    /// match.
    /// </summary>
    void OnPurchase(GSStoreItems item)
    {
        if(item == null)
        {
            return;
        }

        GSPersonalEvent[] eventData = GSPersonalEvent.ByCondition(GSPersonalEvent.ConditionTrigger.PurchasePack);
        for (int i = 0; i < eventData.Length; i++)
        {
            if (eventData[i].CraftingID == item.craftingID)
            {
                GetPersonalEvents(eventData[i], null);
                break;
            }
        }
    }

    /// <summary>
    /// A call made while a request is in flight is dropped, not queued.
    /// </summary>
    void GetPersonalEvents(GSPersonalEvent eventData, Func<bool> waitFunction)
    {
        if(m_GettingEvents)
        {
            return;
        }

        m_GettingEvents = true;
        StartCoroutine(GetPersonalEventsCoroutine(eventData, waitFunction));
    }

    /// <summary>
    /// An optional wait comes before sending. Each returned schedule overwrites any GSSchedule
    /// entry with the same key, and keys not returned are left in place.
    /// </summary>
    IEnumerator GetPersonalEventsCoroutine(GSPersonalEvent eventData, Func<bool> waitFunction)
    {
        if(waitFunction != null)
        {
            yield return new WaitUntil(waitFunction);
        }

        ServerManager.Instance.SendMSG_GetPersonalEventSchedule(eventData.id, (response) =>
        {
            m_GettingEvents = false;
            if (response != null && response.success && response.personalEventSchedule != null)
            {
                foreach (var item in response.personalEventSchedule)
                {
                    GSStaticData<GSSchedule>.data[item.Key] = item.Value;
                }
            }
        });
    }
    #endregion
}
