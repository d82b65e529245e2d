/*
 * A list entry for one language. It shows a flag and highlights itself when it matches the current
 * localization language, and clicking moves the single highlight through a shared static
 * reference.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class LanguageItem : MonoBehaviour 
{
	public SpriteSwapper flagImage;
	public Text languageText;
	public int ID;
	public Image highlight;
	
	public static LanguageItem currentLanguageSelected = null;

	#region Public Methods
	public void Initialize(int id)
	{
		flagImage.SetSprite(VillageManager.Instance.GetLanguageFlag(id));
		
		//Set highlight based on matching the CurrentLanguage
		if (I2.Loc.LocalizationManager.CurrentLanguage != Core.Str.EMPTY)
		{
			// id indexes LocalizationManager.GetAllLanguages(true). ID and the highlight are set
			// only when CurrentLanguage differs from Core.Str.EMPTY.
			if (I2.Loc.LocalizationManager.GetAllLanguages(true)[id] == I2.Loc.LocalizationManager.CurrentLanguage)
			{
				ID = id;
				SetHighlight(true);
				currentLanguageSelected = this;
			}
			else
			{
				ID = id;
				SetHighlight(false);
			}
		}
	}
	
	private void SetHighlight(bool enable)
	{
		highlight.enabled = enable;
	}
	
	public void Click()
	{
		if (LanguageItem.currentLanguageSelected != null)
		{
			LanguageItem.currentLanguageSelected.SetHighlight(false);
		}
		
		LanguageItem.currentLanguageSelected = this;
		LanguageItem.currentLanguageSelected.SetHighlight(true);
	}
	#endregion
}
