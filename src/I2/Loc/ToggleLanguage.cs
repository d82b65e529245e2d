/*
 * Starting three seconds after Start and repeating every three seconds, switches to the next
 * language in LocalizationManager's list, wrapping to the first; an unlisted current language
 * restarts at the first.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
	public class ToggleLanguage : MonoBehaviour
	{
		void Start()
		{
			Invoke("test", 3);
		}

		void test()
		{
			List<string> Languages = LocalizationManager.GetAllLanguages(true);
			int index = Languages.IndexOf ( LocalizationManager.CurrentLanguage );
			if (index<0) 
				index = 0;
			else
				index = (index+1)%Languages.Count;

			LocalizationManager.CurrentLanguage = Languages[index];

			Invoke("test", 3);
		}        
	}
}
