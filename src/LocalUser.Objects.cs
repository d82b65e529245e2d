global using ActiveQuest = LocalUser.ActiveQuest;

using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerObjects;

/// <summary>
/// The part of LocalUser that holds the game's own objects: the daily quests, the heroes (units),
/// pets, guild, the event progress and the server's daily objects, read from the login answer's
/// "user" object and kept up to date by the managers and ServerManager. UserHasResources checks
/// the currencies and PvE stamina and, when asked, opens the menu that sells what is short.
/// ActiveQuest (LocalUser.ActiveQuest.cs) is named without its qualifier by the game's other files,
/// hence the global alias above.
/// </summary>
public partial class LocalUser
{
	public ActiveQuest[] activeQuests = new ActiveQuest[0];

	[JsonIgnore]
	public Dictionary<int, Character> units = new Dictionary<int, Character>();

	[JsonIgnore]
	public Dictionary<int, Pet> pets = new Dictionary<int, Pet>();

	[JsonIgnore]
	public Guild guild;

	[JsonProperty("stats")]
	public profileStatsObj Stats = new profileStatsObj();

	public DailyShopHero dailyShopHero = new DailyShopHero();
	public DailyHeroPieceNew[] dailyHeroPiecesNew;

	[JsonProperty("guildGifts")]
	private List<GuildGift> m_GuildGifts = new List<GuildGift>();

	private Dictionary<string, ProgressionEventProgress> m_ProgressionEventProgress = new Dictionary<string, ProgressionEventProgress>();
	private Dictionary<string, ProgressionEventProgress> m_PreviousProgressionEventProgress = new Dictionary<string, ProgressionEventProgress>();
	private List<ChallengeEventProgress> m_ChallengeEventProgress = new List<ChallengeEventProgress>();

	/// <summary>
	/// "units": unitID -> unitDataObj, built into heroes from their GSCharacter; "pets": petID ->
	/// the server's pet; "guildInfo": the user's guild; "allProgressionEventProgress" as a message
	/// answer carries it ("eventProgress" once the schedule runs: ServerManager.OnLoggedIn).
	/// </summary>
	partial void ReadServerObjects(JObject user)
	{
		JObject unitData = user["units"] as JObject;
		if (unitData != null)
		{
			foreach (unitDataObj data in unitData.ToObject<Dictionary<int, unitDataObj>>().Values)
			{
				Character unit = Character.FromCharacter(GSCharacter.ByClassID(data.classID), data.exp, data.rank, data.unitID, data.unitKeys);
				unit.rank = data.rank;
				units[data.unitID] = unit;
			}
		}
		JObject petData = user["pets"] as JObject;
		if (petData != null)
		{
			foreach (Pet data in petData.ToObject<Dictionary<int, Pet>>().Values)
			{
				Pet pet = Pet.FromServer(data);
				if (pet != null)
				{
					pets[pet.petID] = pet;
				}
			}
		}
		JObject guildInfo = user["guildInfo"] as JObject;
		if (guildInfo != null)
		{
			guild = new Guild();
			guild.PopulateFromGuildInfo(guildInfo.ToObject<GuildInfo>());
			guildId = guild.guildInfo.guildID;
		}
		JObject progress = user["allProgressionEventProgress"] as JObject;
		if (progress != null)
		{
			foreach (ProgressionEventProgress p in progress.ToObject<Dictionary<string, ProgressionEventProgress>>().Values)
			{
				SetProgressionEventProgress(p);
			}
		}
	}

	/// <summary>
	/// The first hero of that class, or null.
	/// </summary>
	public Character GetUnitByClassID(int classID)
	{
		return units.Values.FirstOrDefault(unit => unit.classID == classID);
	}

	public bool UserHasResources(int type, int amount, bool openMenuIfShort = false)
	{
		return UserHasResources((UserResoureType)type, amount, openMenuIfShort);
	}

	/// <summary>
	/// Whether the user holds the amount. When short and asked to, opens the menu that offers more:
	/// the kitsune chip exchange for coins, the stamina refill for PvE stamina, the shop for gold.
	/// </summary>
	public bool UserHasResources(UserResoureType type, int amount, bool openMenuIfShort = false)
	{
		long held;
		if (type == UserResoureType.staminaPVE)
		{
			held = (long)Singleton<StaminaManager>.Instance.GetStamina();
		}
		else if (currency == null || !currency.TryGetValue((int)type, out held))
		{
			held = 0;
		}
		if (held >= amount)
		{
			return true;
		}
		if (openMenuIfShort)
		{
			int missing = (int)(amount - held);
			switch (type)
			{
				case UserResoureType.coins:
					VillageManager.Instance.OpenMenu<menu_OutOfKitsuneChips>(VillageManager.MenuType.Menu_OutOfKitsuneChips, menu => menu.Setup(missing));
					break;
				case UserResoureType.staminaPVE:
					VillageManager.Instance.OpenMenu<menu_OutOfPVEStamina>(VillageManager.MenuType.Menu_OutOfPVEStamina, menu => menu.Setup());
					break;
				default:
					VillageManager.Instance.OpenMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop, menu => menu.Setup(menu_Shop.StoreCategory.currencies, false));
					break;
			}
		}
		return false;
	}

	public int GuildGiftsCount()
	{
		return m_GuildGifts == null ? 0 : m_GuildGifts.Count;
	}

	public void SetGuildGifts(List<GuildGift> gifts)
	{
		m_GuildGifts = gifts ?? new List<GuildGift>();
	}

	/// <summary>
	/// The latest progress the server sent for that progression event, or null.
	/// </summary>
	public ProgressionEventProgress GetProgressionEventProgress(string eventID)
	{
		ProgressionEventProgress progress;
		return eventID != null && m_ProgressionEventProgress.TryGetValue(eventID, out progress) ? progress : null;
	}

	/// <summary>
	/// The progress of that event before the latest answer replaced it, or null.
	/// </summary>
	public ProgressionEventProgress GetPreviousProgressionEventProgress(string eventID)
	{
		ProgressionEventProgress progress;
		return eventID != null && m_PreviousProgressionEventProgress.TryGetValue(eventID, out progress) ? progress : null;
	}

	public void SetProgressionEventProgress(ProgressionEventProgress progress)
	{
		if (progress == null)
		{
			return;
		}
		ProgressionEventProgress previous;
		if (m_ProgressionEventProgress.TryGetValue(progress.EventID, out previous))
		{
			m_PreviousProgressionEventProgress[progress.EventID] = previous;
		}
		m_ProgressionEventProgress[progress.EventID] = progress;
	}

	public ChallengeEventProgress GetChallengeEventProgress(string eventID)
	{
		return m_ChallengeEventProgress.FirstOrDefault(progress => progress.eventID == eventID);
	}

	/// <summary>
	/// Takes the challenge progress of an answer's eventProgress, event by event, and gives each
	/// running invasion its progress.
	/// </summary>
	public void SetEventProgress(EventProgress eventProgress)
	{
		foreach (InvasionEventProgress progress in (eventProgress == null ? null : eventProgress.invasionEventProgress) ?? new List<InvasionEventProgress>())
		{
			InvasionEvent invasion = GSSchedule.GetSchedulableByItem<InvasionEvent>(progress.event_id);
			if (invasion != null)
			{
				invasion.SetProgress(progress);
			}
		}
		if (eventProgress == null || eventProgress.challengeEventProgress == null)
		{
			return;
		}
		foreach (ChallengeEventProgress progress in eventProgress.challengeEventProgress)
		{
			m_ChallengeEventProgress.RemoveAll(p => p.eventID == progress.eventID);
			m_ChallengeEventProgress.Add(progress);
		}
	}

	/// <summary>
	/// How many items the user holds of the given GSItem category.
	/// </summary>
	public int GetItemCategoryCount(int category)
	{
		int count = 0;
		if (items == null)
		{
			return count;
		}
		foreach (KeyValuePair<int, int> item in items)
		{
			GSItem data = GSItem.ByID(item.Key.ToString());
			if (data != null && data.category == category)
			{
				count += item.Value;
			}
		}
		return count;
	}
}
