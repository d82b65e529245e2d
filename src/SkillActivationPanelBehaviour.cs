/*
 * Briefly shows a skill's name and icon. The panel fades in over 0.25 s, holds for 0.75 s, fades
 * out over 0.25 s and then deactivates itself.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class SkillActivationPanelBehaviour : MonoBehaviour
{
    public Image                skillIcon               = null;
    public Text                 skillName               = null;

    private CanvasGroup         canvasGroup             = null;


    public void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }


    public void ShowSkill(GSSkill skill)
    {
        // Battle applies heal and damage with slight time between them (slight delay between player input and damage)
        if (skill.staticEffects.Exists(x => x.doesDirectDamage && x.statSource == StatType.attackPower) )
        {
            // A skill with any static effect that deals direct damage from attack power shows no
            // panel.
            return;
        }

        gameObject.SetActive(true);
        // Resets to transparent so that a repeated call starts fading in from zero.
        canvasGroup.alpha = 0.0f;

        skillName.text = skill.localizedDisplayName;
        skillIcon.GetComponent<SpriteSwapper>().SetSprite(skill.img);

        Sequence fade       = DOTween.Sequence();

        fade.Append(canvasGroup.DOFade(1.0f, 0.25f));
        fade.AppendInterval(0.75f);
        fade.Append(canvasGroup.DOFade(0.0f, 0.25f));
        fade.OnComplete(() => gameObject.SetActive(false));
    }
}
