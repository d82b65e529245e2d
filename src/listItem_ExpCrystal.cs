/*
 * Shows one experience crystal for a unit and feeds it to that unit on tap or while held. Setup
 * sums the item's attribute val1 values into the XP each use grants, and shows the quantity. Each
 * use passes the item ID and XP amount to the supplied callback and lowers the local count. While
 * held, Update calls ButtonHeld again each time its timer passes 0.1 s. CheckUsable ends the hold
 * once the unit reaches the max level for its rank or the count hits zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DB;
using Core.UI;

public class listItem_ExpCrystal : MonoBehaviour {
	
	[SerializeField] private ButtonBehaviour m_Button;

	[SerializeField] private Text					m_TxtQuantity;
	[SerializeField] private Text					m_TxtName;
	[SerializeField] private Text					m_TxtDesc;
	[SerializeField] private Image					m_ImgExp;
	[SerializeField] private SpriteSwapper			m_ImgSwapper;
	[SerializeField] private UIDesaturater m_ZeroCountDesaturator;

	private const float POTIONS_PER_SECOND = 10;
	private Action<int, int> m_UsePotionAction;

	private int m_UnitID;
	private int m_ItemID;
	/// <summary>
	/// Starts at -1 so the first SetQuantity call always updates the label and greyscale state.
	/// </summary>
	private int m_Quantity = -1;
	private int m_ExpAmount;
	private bool m_Hold;
	private float m_Timer;

	public static listItem_ExpCrystal Instantiate(int unitID, int itemID, int q, Action<int, int> usePotionAction) {
		listItem_ExpCrystal instance = Instantiate(Resources.Load<listItem_ExpCrystal>(ResourcePaths.LISTITEM_EXPCRYSTAL_RESOURCES_PATH));
		instance.Setup(unitID, itemID, q, usePotionAction);
		return instance;
	}

	#region INIT
	public void Setup(int unitID, int itemID, int q, Action<int, int> usePotionAction) {
		m_UsePotionAction = usePotionAction;

		GSItem itemInfo = ItemDB.GetItem(itemID);

		m_ExpAmount = 0;
		List<GSItemAttributes> itemAttributes = ItemDB.GetItemAttributes(itemID);
		foreach (GSItemAttributes iter in itemAttributes) {
			// XP per crystal is the sum over all attribute rows; rows with val1 50 and 100 give
			// "+150 XP".
			m_ExpAmount += iter.val1;
		}

		m_TxtName.text = itemInfo.localizedDisplayName;
		LocUtil.AssignText(m_TxtDesc, "+" + m_ExpAmount +" "+I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_XP.ToUpper());
		m_UnitID = unitID;
		m_ItemID = itemID;

		if (!string.IsNullOrEmpty(itemInfo.img)){
			m_ImgSwapper.SetSprite(itemInfo.img);
		}

		SetQuantity(q);
		CheckUsable();
	}

	#endregion

	#region INPUT
	public void ButtonPressed() {
		//attempt to use if quantity > 0, otherwise show a tooltip
		if (m_Quantity == 0) {
			Tooltip.Get().OpenTooltip("OutOfPotions");
		}
		else {
			// Level comes from the unit's rarity and displayed XP. At or above the rank's cap, the
			// hold ends and the button is disabled instead of a crystal being used.
			int level = GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].displayExp);
			int maxLevel = Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);
			
			if (level >= maxLevel) {
				ButtonReleased();
				m_Button.interactable = false;
				return;
			}

			m_UsePotionAction(m_ItemID, m_ExpAmount);
			SetQuantity(m_Quantity - 1);

			CheckUsable();
		}
	}

	/// <summary>
	/// Resets the repeat timer and marks the hold; a crystal is used at once if any remain.
	/// </summary>
	public void ButtonHeld() {
		m_Timer = 0;
		m_Hold = true;
		if (m_Quantity > 0) {
			ButtonPressed();
		}
	}

	public void ButtonReleased() {
		m_Hold = false;
	}
	#endregion

	/// <summary>
	/// Returns false and clears any hold when the unit is capped or no crystals remain; Update
	/// depends on this to stop repeating.
	/// </summary>
	private bool CheckUsable() {
		int level = GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].displayExp);
		int maxLevel = Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);
		
		if (level >= maxLevel || m_Quantity <= 0) {
			ButtonReleased();
			return false;
		}
		return true;
	}
	
	private void SetQuantity(int quantity) {
		if (m_Quantity == quantity) {
			return;
		}
		
		// Negative input clamps to 0; zero greys the icon and label and desaturates the item,
		// while any positive count restores the colours.
		m_Quantity = Mathf.Max(quantity, 0);
		m_TxtQuantity.text = "x" + m_Quantity;
		if (m_Quantity == 0) {
			m_ImgExp.color = Color.grey;
			m_TxtQuantity.color = Color.grey;
			m_ZeroCountDesaturator.SetGreyscaled(true);
		}
		else {
			m_ImgExp.color = Color.white;
			m_TxtQuantity.color = ColorConstants.potionQtyBlue;
			m_ZeroCountDesaturator.SetGreyscaled(false);
		}
	}

	private void Update()
	{
		if (!CheckUsable()) {
			return;
		}

		if (m_Hold) {
			m_Timer += Time.deltaTime;
			// Because ButtonHeld resets the timer, a held button uses about one crystal per 0.1 s,
			// limited by frame rate.
			if (m_Timer > 0.1f) {
				ButtonHeld();
			}
		}
	}
}
