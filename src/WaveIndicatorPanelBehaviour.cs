/*
 * Drives the battle banner that announces a round, a wave or an invasion event. Each Show method
 * sets the banner texts, resizes the boxes to fit them, places them either side of their anchor,
 * then plays the animation sequence. The object starts hidden, and FightSoundEvent plays the fight
 * sound only when an audio manager exists.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class WaveIndicatorPanelBehaviour : MonoBehaviour {

  public Core.UI.UISizeFromText area;
  public Text areaText;
  public Text fightText;
  public Text eventText;

  public GameObject icon;
  public Core.UI.UISizeFromText wave;
  public Text waveText;
  public GameObject waveIconContainer;
  public SpriteSwapper waveIcon;

  public UIAnimationSequence sequence;

  public Color fightColor;
  public Color waveColor;

  public void Awake() {
    this.gameObject.SetActive(false);
  }

  public void ShowRoundMessage(string areaName, string levelName, int roundNumber, int roundLimit) {
    waveText.text = areaName;

    // Here waveText gets the area name and areaText the round label. With a limit of 5, round 3
    // shows 3 rounds left (3, 4 and 5) and round 5 shows the final-round text.
    if (roundNumber == roundLimit) {
      LocUtil.LocalizeAndAssignText(areaText, "TXT_SCRIPTS_BattleUI_FinalRound");
    }
    else {
      LocUtil.LocalizeAndAssignText(areaText, "TXT_SCRIPTS_BattleUI_RoundsLeft", roundLimit + 1 - roundNumber);
    }

    area.SetSizeFromText();
    RectTransform areaLayout = area.GetComponent<RectTransform>();
    // Area x becomes minus half its width and wave x plus half its width, so a 200-wide area sits
    // at -100 and the two boxes mirror each other about the anchor.
    areaLayout.anchoredPosition = new Vector2(-areaLayout.rect.width / 2, areaLayout.anchoredPosition.y);

    wave.SetSizeFromText();
    RectTransform waveLayout = wave.GetComponent<RectTransform>();
    waveLayout.anchoredPosition = new Vector2(waveLayout.rect.width / 2, waveLayout.anchoredPosition.y);
  
    sequence.Play();
  }

  public void ShowWaveMessage(string areaName, string levelName, int waveNumber, int maxWaves)
  {
    areaText.text = areaName;
    if(BattleInitData.isDraftDungeon)
    {
      // Shows the battle index plus one, so an index of 0 reads as battle 1.
      int draftBattleIndex = DraftDungeonManager.Instance.GetBattleIndex() + 1;
      LocUtil.AssignText(waveText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber(draftBattleIndex)));
    }
    // Battles outside draft dungeons show the generic wave count instead.
    else
    {
      LocUtil.LocalizeAndAssignText(waveText, "TXT_SCRIPTS_BattleUI_Wave", waveNumber, maxWaves);
    }

    area.SetSizeFromText();
    RectTransform areaLayout = area.GetComponent<RectTransform>();
    areaLayout.anchoredPosition = new Vector2(-areaLayout.rect.width / 2, areaLayout.anchoredPosition.y);

    wave.SetSizeFromText();
    RectTransform waveLayout = wave.GetComponent<RectTransform>();
    waveLayout.anchoredPosition = new Vector2(waveLayout.rect.width / 2, waveLayout.anchoredPosition.y);

   sequence.Play();

  }

  public void ShowEventBanner(string eventID) {
    GSInvasionEvent data = GSStaticData<GSInvasionEvent>.ByID(eventID);
  
    // An unknown event ID leaves the previous event text and icon in place, yet the banner is
    // still laid out and played.
    if (data != null) {
      LocUtil.LocalizeAndAssignText(eventText, data.waveStartTitle);

      if (waveIcon != null)
      {
        // The icon container is shown only when the event names an image.
        if (!string.IsNullOrEmpty(data.waveStartImage))
        {
          waveIcon.SetSprite(data.waveStartImage, false);

          if (waveIconContainer != null)
          {
            waveIconContainer.SetActive(true);
          }
        }
        else
        {
          if (waveIconContainer != null)
          {
            waveIconContainer.SetActive(false);
          }
        }
      }
    }

    area.SetSizeFromText();
    RectTransform areaLayout = area.GetComponent<RectTransform>();
    areaLayout.anchoredPosition = new Vector2(-areaLayout.rect.width / 2, areaLayout.anchoredPosition.y);

    sequence.Play();
  }

  public void FightSoundEvent() {
    if (AudioManager.Instance != null) {
      AudioManager.Instance.PlaySoundAndForget("ui_badge_fight", false);
    }
  }

}
