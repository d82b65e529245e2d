using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's pieces (tokens) won: the hero's token icon and how many, and the rarity frame. Made
/// from the prefab under Resources. Animate pops an item in along a curve over ANIMATION_WAIT_TIME.
/// </summary>
public class listItem_HeroPiece : MonoBehaviour
{
	public static readonly float ANIMATION_WAIT_TIME = 0.5f;

	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_HeroPiece";

	[SerializeField] private SpriteSwapper m_HeroImage;
	[SerializeField] private SpriteSwapper m_RarityImage;
	[SerializeField] private Text m_QuantityText;

	public static listItem_HeroPiece Instantiate(GSCharacter character, int quantity, bool showQuantity = true, bool showRarity = true)
	{
		listItem_HeroPiece item = Object.Instantiate(Resources.Load<listItem_HeroPiece>(PREFAB_PATH));
		item.m_HeroImage.SetSprite(character.image);
		item.m_RarityImage.gameObject.SetActive(showRarity);
		item.m_RarityImage.SetSprite(character.rarityIcon);
		item.m_QuantityText.gameObject.SetActive(showQuantity);
		item.m_QuantityText.text = "x" + quantity;
		return item;
	}

	/// <summary>
	/// The item's scale follows the curve from time 0 to 1 over ANIMATION_WAIT_TIME seconds.
	/// </summary>
	public static void Animate(RectTransform item, AnimationCurve curve)
	{
		listItem_HeroPiece heroPiece = item.GetComponent<listItem_HeroPiece>();
		heroPiece.StartCoroutine(heroPiece.AnimateRoutine(curve));
	}

	private IEnumerator AnimateRoutine(AnimationCurve curve)
	{
		for (float t = 0f; t < ANIMATION_WAIT_TIME; t += Time.deltaTime)
		{
			transform.localScale = Vector3.one * curve.Evaluate(t / ANIMATION_WAIT_TIME);
			yield return null;
		}
		transform.localScale = Vector3.one * curve.Evaluate(1f);
	}
}
