/*
 * Sets the current language by name, with shortcuts for English, French and Spanish; names
 * LocalizationManager does not report as available are ignored.
 */
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
	public class tk2dChangeLanguage : MonoBehaviour
	{
		public void SetLanguage_English () {	SetLanguage ("English");	}
		public void SetLanguage_French () {	SetLanguage ("French");	}
		public void SetLanguage_Spanish () {	SetLanguage ("Spanish");	}

		public void SetLanguage (string LangName)
		{
			if (LocalizationManager.HasLanguage(LangName, true, true, true))
				LocalizationManager.CurrentLanguage = LangName;
		}
	}
}
