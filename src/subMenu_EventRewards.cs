/*
 * Shows the rewards of a leaderboard event for either the guild or the personal ranking: a
 * scrolling list of rank brackets with the player's bracket highlighted, and a showcase of the top
 * prize. ShowEventRewards reads the state stored by SetCurrentRanks and SetRewardType, so those
 * need to run before Setup; Button_SwitchRewardType flips the type and redraws. The top prize, the
 * reward with the lowest start rank, is unpacked with CraftingDB.FlattenItemQC. A unit appears as
 * a 3D hero model on VillageManager's right hero anchor, and a pet as an instantiated prefab.
 * OnDisable clears the list and destroys the models under both hero anchors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using DB;
using ServerObjects;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Core;

public class subMenu_EventRewards : GameMenu, IGameMenu
{
    [SerializeField] private RarityBanner m_RarityBanner;
    [SerializeField, FormerlySerializedAs("listRewards")] private ScrollBox m_ListRewards;
    
    [SerializeField, FormerlySerializedAs("txtTournyName")] private Text m_TextTourneyName;
    [SerializeField, FormerlySerializedAs("txtTrophyRange")] private Text m_TextTrophyRange;
    [SerializeField, FormerlySerializedAs("buttArrowUp")] private Button m_ButtonArrowUp;
    [SerializeField, FormerlySerializedAs("buttArrowDown")] private Button m_ButtonArrowDown;
    [SerializeField] private SpriteSwapper m_LeagueHeader;
    
    [SerializeField, FormerlySerializedAs("characterName")] private Text m_CharacterName;
    [SerializeField] private Text m_CharacterRarity;
    [SerializeField, FormerlySerializedAs("star1")] private GameObject m_Star1;
    [SerializeField, FormerlySerializedAs("star2")] private GameObject m_Star2;
    [SerializeField, FormerlySerializedAs("star3")] private GameObject m_Star3;
    [SerializeField, FormerlySerializedAs("star4")] private GameObject m_Star4;
    [SerializeField, FormerlySerializedAs("star5")] private GameObject m_Star5;
    [SerializeField] private SpriteSwapper m_RarityGem;
    [SerializeField] private RectTransform m_RewardsBox;
    [SerializeField] private GameObject m_PetInfoContainer;
    [SerializeField] private SpriteSwapper m_PetImage;
    [SerializeField] private Transform m_PetAnimationParent;
    [SerializeField] private Animator m_PetAnimator;
    
    private bool m_Loading = false;
    /// <summary>
    /// Compared against each reward's inclusive startRank..endRank to choose the highlighted rows.
    /// </summary>
    private int m_GuildRank;
    private int m_PersonalRank;
    /// <summary>
    /// Class of the hero most recently requested; the async model callback compares against it to
    /// drop models that arrive after another hero was requested.
    /// </summary>
    private int m_DisplayedClassID;
    private int m_DisplayedTier;
    private TournamentType m_DisplayedType;

	private List<GameObject> m_Stars;

	private ISchedulable m_EventData;

    /// <summary>
    /// Clears the list and both village hero anchors so the models do not outlive the menu.
    /// </summary>
    protected override void OnDisable()
    {
        m_ListRewards.Clear();
        foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        foreach (Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        base.OnDisable();
    }

	public void Setup(ISchedulable eventData)
    {
        gameObject.SetActive(true);

		m_EventData = eventData;

        ShowEventRewards();
    }

    private void ShowEventRewards()
    {       
        gameObject.SetActive(true);
        // Stars are gathered in order, so index i can be shown exactly when i is below the rarity.
        m_Stars = new List<GameObject>(new[] { m_Star1, m_Star2, m_Star3, m_Star4, m_Star5 });
        m_ListRewards.Clear();

		// A direct cast: a null eventData stays null and is handled below, while an object that is
		// not a LeaderboardEvent throws.
		LeaderboardEvent theEvent = (LeaderboardEvent)m_EventData;

		if (theEvent != null)
		{
			// If either hide flag is 1, both arrows are hidden and the displayed type stays fixed.
			if (theEvent.hideGuild == 1 || theEvent.hidePersonal == 1)
			{
				m_ButtonArrowDown.gameObject.SetActive(false);
				m_ButtonArrowUp.gameObject.SetActive(false);
			}
			else
			{
				m_ButtonArrowDown.gameObject.SetActive(true);
				m_ButtonArrowUp.gameObject.SetActive(true);
			}
		}
		else
		{
			// Without an event, only interactable is set and the arrows' active state stays as it
			// was.
			m_ButtonArrowDown.interactable = true;
			m_ButtonArrowUp.interactable = true;
		}

		// Only guild and personal set headers; any other type leaves the earlier text.
		if (m_DisplayedType == TournamentType.guild)
        {
            LocUtil.LocalizeAndAssignText(m_TextTourneyName, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_Rewards_GuildRewards");
            LocUtil.LocalizeAndAssignText(m_TextTrophyRange, "TXT_SCRIPTS_Rewards_GuildRank", m_GuildRank.ToString());
        }
        else if (m_DisplayedType == TournamentType.personal)
        {
            LocUtil.LocalizeAndAssignText(m_TextTourneyName, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_Rewards_PersonalRewards");
            LocUtil.LocalizeAndAssignText(m_TextTrophyRange, "TXT_SCRIPTS_Rewards_YourRank", m_PersonalRank.ToString());
        }

		bool odd = false;
		if (theEvent != null)
		{
			foreach (GSLeaderboardEventReward reward in theEvent.rewards)
			{
				// Rewards are matched by the enum's name, so TournamentType.guild matches type
				// "guild".
				if (reward.type == m_DisplayedType.ToString())
				{
					bool highlight = false;
					if (m_DisplayedType == TournamentType.guild)
					{
						// Inclusive on both ends: a rank of 7 highlights a 5–10 bracket.
						highlight = m_GuildRank >= reward.startRank && m_GuildRank <= reward.endRank;
					}
					else
					{
						highlight = m_PersonalRank >= reward.startRank && m_PersonalRank <= reward.endRank;
					}

					m_ListRewards.AddItem(listItem_EventRewards.Instantiate(reward.startRank, reward.endRank, reward, highlight, odd).gameObject.GetComponent<RectTransform>());
					// Rows alternate: the first matching row gets odd false, the second true, the
					// third false.
					odd = !odd;
				}
			}
		}

		// The anchor's world position is saved so that only its x changes below.
		Vector3 currentPosition = VillageManager.Instance.m_HeroModelAnchorRight.transform.position;

		// Parenting under m_RewardsBox without keeping the world position moves the anchor
		// relative to the box; moving it back under the hero anchor's parent keeps that new world
		// spot.
		VillageManager.Instance.m_HeroModelAnchorRight.SetParent(m_RewardsBox.transform, false);
        VillageManager.Instance.m_HeroModelAnchorRight.SetParent(VillageManager.Instance.m_HeroModelAnchor.parent.transform, true);
        VillageManager.Instance.m_HeroModelAnchorRight.localScale = Vector3.one;
        
        // Only the box-relative x is kept and y and z return to the saved values, so the model
        // lines up horizontally with the rewards box.
        currentPosition.x = VillageManager.Instance.m_HeroModelAnchorRight.transform.position.x;
        VillageManager.Instance.m_HeroModelAnchorRight.transform.position = currentPosition;

		if (theEvent != null)
		{
			List<GSLeaderboardEventReward> reward = theEvent.rewards.FindAll(x => x.type == m_DisplayedType.ToString());
			// With no rewards of the displayed type there is no top prize, so pet info is hidden,
			// the right anchor is emptied and the method returns.
			if (reward.Count == 0)
			{
				m_PetInfoContainer.SetActive(false);
				foreach (Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform)
				{
					GameObject.Destroy(child.gameObject);
				}
				return;
			}
			// Picks the reward with the lowest startRank, meaning the top prize. Aggregate needs
			// at least one reward matching the type.
			GSLeaderboardEventReward rewardfiltered = reward.Aggregate((x, y) => x.startRank < y.startRank ? x : y);
			// Hidden by default; only the pet branch shows it again.
			m_PetInfoContainer.SetActive(false);
            
            // The loop stops at the first unit item, but pet items do not stop it, so a later pet
            // or unit in the list replaces an earlier pet's display.
            var rewards = DB.CraftingDB.FlattenItemQC(rewardfiltered.itemID);
			foreach (var chestItemRarity in rewards)
			{
				var item = chestItemRarity.item;
				if (item.category == (int)ItemCategory.unit)
				{
					// The class id is read from val1 of the item's first attribute.
					int classID = ItemDB.GetItemAttributes(item.ID)[0].val1;
					GSCharacter hero = GSCharacter.ByClassID(classID);

					if (hero != null)
					{
						Vector3 heroPosition = new Vector3(0f, .8f, 0f);
                        float heroScale = 0.8f;

						m_CharacterName.text = hero.localizedDisplayName.ToUpper() + " " + hero.localizedName.ToUpper();
						m_CharacterRarity.text = hero.rarityName.ToUpper();
                        m_CharacterRarity.color = ColorConstants.RarityColor(hero.rarity);
						// Rarity 3, for example, gives the sprite "Gem_Big_03".
						m_RarityGem.SetSprite("Gem_Big_0" + hero.rarity);
                        if (m_RarityBanner != null)
                        {
                            m_RarityBanner.Initialize(hero);
                        }
                        // With rarity 3, stars 0 to 2 are active and stars 3 and 4 are hidden.
                        for (int i = 0; i < m_Stars.Count; i++)
						{
							m_Stars[i].SetActive(i < hero.rarity);
						}

						foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform)
						{
							GameObject.Destroy(child.gameObject);
						}
						foreach (Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform)
						{
							GameObject.Destroy(child.gameObject);
						}

						// Recorded before the async load so the callback can tell whether this
						// hero is still the one wanted.
						m_DisplayedClassID = classID;
						MenuModelLoader.Load3DModel(classID, VillageManager.Instance.m_HeroModelAnchorRight.transform, heroPosition, Quaternion.Euler(0f, -30f, 0f), heroScale, GetComponentInParent<Canvas>().worldCamera, gameObject, go => {
							// The callback may run after another hero was requested; then classID
							// no longer equals m_DisplayedClassID and the loaded model is
							// destroyed.
							if (go != null && this.gameObject != null)
							{
								go.name = "PVPTourny hero";

								if (classID != m_DisplayedClassID)
								{
									GameObject.Destroy(go);
								}
								else
								{
									MenuModelLoader.ClampHeight(go, heroScale);
								}
							}
						});
					}
					// Breaks even when the hero lookup fails, so later items are not tried.
					break;
				}
				else if (item.category == (int)ItemCategory.pet)
				{
					// Pets are shown under m_PetAnimationParent, so any hero models on both
					// anchors are removed first.
					foreach (Transform child in VillageManager.Instance.m_HeroModelAnchor.transform) {
						GameObject.Destroy (child.gameObject);
					}
					foreach (Transform child in VillageManager.Instance.m_HeroModelAnchorRight.transform) {
						GameObject.Destroy (child.gameObject);
					}

					GSPet Pet = GSPet.ByItemID(item.ID);

					if (Pet != null)
					{
						m_PetInfoContainer.SetActive(true);

						m_CharacterName.text = Pet.localizedName.ToUpper();
						m_CharacterRarity.text = Pet.localizedRarity.ToUpper();
						m_CharacterRarity.color = Pet.rarityColor;
						// Pet rarity is a name and is converted to the number used in the gem
						// sprite name.
						m_RarityGem.SetSprite("Gem_Big_0" + GSCharacter.rarityNumberForName(Pet.rarity));
						m_PetImage.SetSprite(Pet.image);

						m_PetImage.gameObject.SetActive(true);

						GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(Pet.prefab);

						// Earlier pet prefabs are removed so only one stays.
						foreach (Transform child in m_PetAnimationParent)
						{
							GameObject.Destroy(child.gameObject);
						}
						GameObject prefabObject = GameObject.Instantiate(prefab);
						prefabObject.transform.SetParent(m_PetAnimationParent);
						prefabObject.transform.localScale = Vector3.one;
						// Placed at the pet's own y offset, unscaled and unrotated.
						prefabObject.transform.localPosition = new Vector3(0, Pet.prefabYOffset, 0);
						prefabObject.transform.rotation = Quaternion.identity;

						// The static image ends hidden, leaving the instantiated prefab visible.
						m_PetImage.gameObject.SetActive(false);
					}
				}
                else
                {
                    // Items of other categories are only logged and the loop moves on.
                    Debug.LogWarningFormat("Unexpected ItemCategory for leaderboard main reward: {0}", (ItemCategory)item.category);
                }
			}
		}
	}

    /// <summary>
    /// Only stores the ranks; they appear on the next Setup or type switch.
    /// </summary>
    public void SetCurrentRanks(int guildRank, int personalRank)
    {
        m_GuildRank = guildRank;
        m_PersonalRank = personalRank;
    }

    /// <summary>
    /// Any type other than guild switches to guild.
    /// </summary>
    public void Button_SwitchRewardType()
    {
        if (m_DisplayedType == TournamentType.guild)
        {
            m_DisplayedType = TournamentType.personal;
        }
        else
        {
            m_DisplayedType = TournamentType.guild;
        }
        ShowEventRewards();
    }
    //for on start
    public void SetRewardType(TournamentType type)
    {
        // Does not redraw; the type takes effect on the next Setup.
        m_DisplayedType = type;
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // All ten top-bar flags are false.
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false);
        }
    }
}
