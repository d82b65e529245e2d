/*
 * Shows a details panel for one battle character: portrait, name, race, affinity and rarity icons,
 * stats, status effects and a freshly built list of skill rows, plus a pop-up with more skill
 * info. Select fills the panel through SetupPanel and animates it in. The more-info buttons can
 * swap the panel to another character and remember the previous one, so closing the pop-up
 * switches back. Awake hides the object unless SetupPanel has already run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Core;
using Core.UI;

public class TeamPanel : MonoBehaviour {

  #region statics
  static readonly float ANIMATION_DURATION;
  static readonly float FIRST_FADE_DURATION = 0.25f;
  static readonly float LAST_FADE_DURATION = 0.5f;
  static readonly float SWIPE_DELTA_MINIMUM = 5f;

  enum AnimationState {
    Selected,
    MoreInfo,
    Small
  }
  #endregion

  #region public fields
  public GameObject mainPanel;
  public SpriteSwapper heroImage;
  public SpriteSwapper affinityIcon;
  public SpriteSwapper rarityIcon;
  public Text nameText;
  public Text description;
  public Image raceIcon;
  public DMStrongWeakIndicators strongWeakIndicators;
  public Text hpText;
  public Text attackText;
  public Text powerText;
  public GameObject skillPrefab;
  public GameObject dividerPrefab;
  public Transform skillContainer;

  public GameObject skillInfoPopup;
  public GameObject closeSkillInfoPopup;
  public DMStatusBar m_StatusBar;
  public TooltipButton m_PropertyTooltip;
  #endregion

  #region non-public fields
  [System.NonSerialized]
  public bool isBoss = false;

  [System.NonSerialized]
  public BattleCharacter battleCharacter;//null indicates no one is selected
  List<TeamPanelSkill> teamPanelSkills;

  bool initialized = false;
  /// <summary>
  /// Character to switch back to when the more-info pop-up closes; set only when the pop-up was
  /// opened for a character other than the one shown.
  /// </summary>
  BattleCharacter rememberedBattleCharacter =null;

  AnimationState animationState = AnimationState.Small;
  /// <summary>
  /// Paths of the sprites last loaded, so SetupPanel reloads the hero and affinity images only when
  /// a new character uses a different one.
  /// </summary>
  string currentHeroImagePath;
  string currentAffinityPath;
 
  #endregion

  #region public

  public void ClearPotentialCleanse()
  {
    m_StatusBar.ClearPotentialCleanse();
  }

  public void DisplayPotentialCleanse(List<Effect> potentiallyRemovedEffects)
  {
    m_StatusBar.DisplayPotentialCleanse(potentiallyRemovedEffects);
  }

  public void Select(BattleCharacter battleCharacter) {
    SetupPanel(battleCharacter);
    ZoopAnimation.StartZoop(mainPanel, true, null);
  }

  public void Deselect() {
      ZoopAnimation.StartZoop(mainPanel, false, null);
  }

  public void ButtonShowMoreInfo() {
    // The close button's active state doubles as the pop-up's open flag, so this button toggles
    // it. Opening this way clears any remembered character, so hiding will not switch characters.
    if (closeSkillInfoPopup.activeSelf) {
      ButtonHideMoreInfo();
    } else {
      rememberedBattleCharacter = null;
      closeSkillInfoPopup.SetActive(true);
      ZoopAnimation.StartZoop(skillInfoPopup, true, null);
    }
  }
  
  public void ButtonShowMoreInfo(BattleCharacter battleCharacterToSelect) {
    if (this.battleCharacter != battleCharacterToSelect) {//need to show up after this person
      // Remembered so ButtonHideMoreInfo can switch back; if nobody was shown this is null and no
      // switch back happens.
      rememberedBattleCharacter = this.battleCharacter;
      //animate off, and then change the character to the new person
      ZoopAnimation.StartZoop(mainPanel, false, () => {
        Select(battleCharacterToSelect);
        closeSkillInfoPopup.SetActive(true);
        ZoopAnimation.StartZoop(skillInfoPopup, true, null);
      });
    } else {
      //this is the person in here, just animate on the skill info
      closeSkillInfoPopup.SetActive(true);
      ZoopAnimation.StartZoop(skillInfoPopup, true, null);
    }
  }

  public void ButtonHideMoreInfo() {
    //check to see if we need to transition back to someone
    if (rememberedBattleCharacter != null) {
      //animate off,then change the character, and then animate this panel back on
      if (rememberedBattleCharacter != this.battleCharacter) {//need to show up after this person
        ZoopAnimation.StartZoop(mainPanel, false, () => {
          Select(rememberedBattleCharacter);
          rememberedBattleCharacter = null;
        });
        //NOT animate on skill info, this is a quick backup
      } else {
        //same character was selected - don't schedule any transitions, and clear the field just in case
        rememberedBattleCharacter = null;
      }
    }
    // The pop-up closes in every case, even while a character switch still waits on the zoom-out
    // callback.
    closeSkillInfoPopup.SetActive(false);
    ZoopAnimation.StartZoop(skillInfoPopup, false, null);
  }

  public void SetupPanel(BattleCharacter battleCharacter) {
    // Set before activating the object: activation runs Awake the first time, and Awake would
    // otherwise turn the panel off again.
    initialized = true;

    this.gameObject.SetActive(true);
    // The same character, including null twice, returns here without redrawing, so changed stats
    // or skills are not refreshed until another character is shown.
    if (this.battleCharacter == battleCharacter) {
      return;//nothing to change
    }
    animationState = AnimationState.Small;

    this.battleCharacter = battleCharacter;
    // Clearing resets only the damage indicator and status bar; texts, icons and skill rows keep
    // the last character's content.
    if (battleCharacter == null) {//clearing panel
      strongWeakIndicators.ClearBonusDamageEffects();
      m_StatusBar.ClearBattleCharacter();
      return;
    }

    if (!Str.Equals(currentHeroImagePath, battleCharacter.character.image)) {
      heroImage.SetSprite(battleCharacter.character.image, false);
      currentHeroImagePath = battleCharacter.character.image;
    }
    // Null or empty name parts become empty strings; the text joins display name then name in
    // upper case, so two empty parts leave a single space.
    string localizedName = string.IsNullOrEmpty(battleCharacter.character.localizedDisplayName) ? string.Empty : battleCharacter.character.localizedDisplayName;
    string localizedDisplayName = string.IsNullOrEmpty(battleCharacter.character.localizedName) ? string.Empty : battleCharacter.character.localizedName;

    nameText.text = localizedName.ToUpper() + " " + localizedDisplayName.ToUpper();
    description.text = battleCharacter.character.localizedRace.ToUpper();

    if (!Str.Equals(currentAffinityPath, battleCharacter.character.affinityImage)) {
      affinityIcon.SetSprite(battleCharacter.character.affinityImage, false);
      currentAffinityPath = battleCharacter.character.affinityImage;
    }
    rarityIcon.SetSprite(battleCharacter.character.rarityIcon, false);
    m_PropertyTooltip.SetTooltip(battleCharacter.character.currentAffinity);

    // Guild titans show the unknown-value text for all three stats. Subtracting the epsilon before
    // rounding up keeps a value a hair above a whole number, such as 12 plus a float residue, from
    // showing as 13.
    hpText.text = (!battleCharacter.character.isGuildTitan ? Mathf.CeilToInt(battleCharacter.character.hp - Util.LOW_PRECISION_EPSILON).ToString() : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue);

    attackText.text = (!battleCharacter.character.isGuildTitan ? Mathf.RoundToInt(battleCharacter.character.SimulateAttackDamage()).ToString() : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue);

    powerText.text = (!battleCharacter.character.isGuildTitan ? Mathf.RoundToInt((float)battleCharacter.character.displayPower).ToString() : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownStatValue);

    BattleCharacter curChar = BattleManager.Instance().characterTurnManager.activeCharacter;
    // The strong/weak hint appears only when a hero is acting and the shown character is an enemy,
    // using the acting hero's affinity modifier against it.
    if (curChar.isHeroTeam && battleCharacter != null && !battleCharacter.isHeroTeam) {
      float affinityMod = curChar.character.GetAffinityDamageModifier(battleCharacter.character);
      strongWeakIndicators.ShowBonusDamageEffect(affinityMod);
    } else {//someone null (clearing panel) or 2 ally
      strongWeakIndicators.ClearBonusDamageEffects();
    }
    m_StatusBar.SetBattleCharacter(battleCharacter);

    //populate skills - destroy everything then populate with what we have
    for (int i = 0; i < skillContainer.childCount; i++) {
      // Destroy is deferred to the end of the frame, so childCount does not shrink during this
      // loop and every old row is removed.
      GameObject.Destroy(skillContainer.GetChild(i).gameObject);
    }

    teamPanelSkills = new List<TeamPanelSkill>(battleCharacter.activeSkills.Count);

    foreach (Skill skill in battleCharacter.character.skills) {
      GameObject obj = GameObject.Instantiate(skillPrefab);
      // SetParent keeps world scale by default, which can alter the local scale, so it is reset to
      // one.
      obj.transform.SetParent(skillContainer);
      obj.transform.localScale = Vector3.one;
      TeamPanelSkill skillDisplay = obj.GetComponent<TeamPanelSkill>();
      skillDisplay.Setup(skill);
      teamPanelSkills.Add(skillDisplay);

      ContextualTooltip sTooltip = skillDisplay.description.gameObject.GetComponent<ContextualTooltip>();
      sTooltip.Setup(skill);
      sTooltip.m_ParentRect = skillInfoPopup.GetComponent<RectTransform>();
    }
  }
  #endregion

  #region non-public

  void Awake() {
    if (!initialized) {
      this.gameObject.SetActive(false);//gonna run in awake to make sure we are default off
    }
    // The more-info pop-up always starts hidden, even when the panel was set up earlier.
    skillInfoPopup.SetActive(false);
  }
  #endregion
}
