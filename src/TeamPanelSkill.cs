/*
 * Fills one skill row from a Skill: icon, localized name and description, and the panel that marks
 * the skill unusable.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;

public class TeamPanelSkill : MonoBehaviour {

  #region Ugui references
  public Image icon;
  public Text displayName;
  public Text description;

  public SkillUnuseablePanel skillUnuseablePanel;

  #endregion

  #region public
  public void Setup(Skill skill) {

    // Without an icon field or image path the prefab's sprite stays.
    if (icon != null && !Str.IsEmpty(skill.img)) {
      icon.sprite = DMBundleUtil.LoadAsset<Sprite>(skill.img);
    }
    displayName.text = skill.localizedDisplayName;
    description.text = skill.localizedDescription;

    skillUnuseablePanel.Initialize(skill);
  }
  #endregion
}
