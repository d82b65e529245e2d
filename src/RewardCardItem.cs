/*
 * Holds inspector-assigned references and settings for a reward card: animator, texts, sprite
 * swappers, glow, canvases, particles and pulse. It has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardCardItem : MonoBehaviour {
    public Animator anim;
    public Text zoopText;
    public SpriteSwapper currentItem;
    public Image glowImage;  // For animation use
    public Color cardGlowColor;

    public GameObject HeroGO;
    public SpriteSwapper HeroImage;
    public Canvas canvasGlow;
    public Canvas canvasUI;

    public GameObject particles;
    public UIPulse pulse;
    public bool showParticles;
    public SpriteSwapper rarityImage;
    public int rarityId;
    public Text titleText;
    public Text typeText;
    public Text descriptionText;
    public bool showSkipToken;
}
