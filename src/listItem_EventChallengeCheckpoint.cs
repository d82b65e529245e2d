using System;
using System.Linq;
using UnityEngine;

public class listItem_EventChallengeCheckpoint : MonoBehaviour {
    /// <summary>
    /// Item category ids that mark a hero reward and a hero piece reward.
    /// </summary>
    private const int CATEGORY_HERO = 3;
    private const int CATEGORY_HERO_PIECE = 11;

    public SpriteSwapper reward;
    public GameObject checkmark;
    public GameObject collectReadyBackground;
    public RectTransform tooltipPosition;
    public Transform box;

    [NonSerialized]
    public GSChallengeEventBattle challengeBattle;

    [NonSerialized]
    public GSItem rewardItem;

    [NonSerialized]
    public GSCharacter staticCharacter;

    [NonSerialized]
    public bool beaten;
    [NonSerialized]
    public bool collected;

    private Action<listItem_EventChallengeCheckpoint> onTapped;

    public void Setup(ChallengeEventProgress progress, GSChallengeEventBattle challengeBattle, Action<listItem_EventChallengeCheckpoint> onTapped) {
        // Set variables we'll need during callbacks
        this.challengeBattle = challengeBattle;
        this.onTapped = onTapped;

        // Check the battle DB has our battle
        var battles = DB.BattleDB.GetAllBattles();

        // Challenge is missing battle
        if(!battles.ContainsKey(challengeBattle.battleID)) {
            Debug.LogWarning("The challenge battle is trying to use battleID " + challengeBattle.battleID + ", but no battle with that id was found");
            // Returns early and leaves the item in its prefab state, with no reward, checkmark or
            // state set.
            return;
        }            
        
        // Get character from the itemID we have
        var item = DB.CraftingDB.FlattenItem(challengeBattle.rewardItemID);
        // Will either be a character ("Hero" category) or a character with traits ("HeroPiece" category)
        rewardItem = item.FirstOrDefault(x => x.category == CATEGORY_HERO || x.category == CATEGORY_HERO_PIECE);

        // Couldn't find a valid reward
        if(rewardItem == null) {
            Debug.LogWarning("Couldn't find a hero (piece) reward for challenge event battle \"" + challengeBattle.id + "\", itemID " + challengeBattle.rewardItemID);
            return;
        }

        // Depending on type, find staticCharacter
        if (rewardItem.category == CATEGORY_HERO) {
            // For a hero, the class id comes from the first attribute's val1, so an item with no
            // attributes throws here.
            staticCharacter = GSCharacter.ByClassID(DB.ItemDB.GetItemAttributes(rewardItem.ID).FirstOrDefault().val1);
        } else {
            staticCharacter = GSCharacter.ByTokenID(rewardItem.ID);
        }

        // Invalid reward - couldn't get the static character for hero
        if(staticCharacter == null) {
            Debug.LogWarning("Couldn't find the character information related to itemID " + rewardItem.ID);
            return;
        }

        // Get reward states based on data
        beaten = progress.IsCompleted(challengeBattle.id);
        collected = progress.IsCollected(challengeBattle.id);

        // Setup states, will update visibility of Images or icon reward
        checkmark.SetActive(beaten && collected);
        collectReadyBackground.SetActive(beaten && !collected);

        // Visibility handled above - no need for sprite swapper stuff
        if(!collected) {
            // The sprite name follows the pattern Ico_Hero_ or Ico_Token_ followed by the
            // character's rarity.
            reward.SetSprite("Ico_" + (rewardItem.category == CATEGORY_HERO ? "Hero" : "Token" ) + "_" + staticCharacter.rarity,false);
        }

        // Set reward to not be turned on if collected all
        reward.gameObject.SetActive(!collected);
    }

    public void Tapped() {
        // Passes itself as a parameter to the function param "onTapped" (Listener). OnTapped has to match the parameter in Event Challenge
        // in order to get the correct information from the button
        if(onTapped != null) {
            // Passes this item so the listener can read its battle, reward and state fields.
            onTapped(this);
        }
    }
}
