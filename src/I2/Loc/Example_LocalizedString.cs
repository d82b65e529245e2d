/*
 * Demonstrates LocalizedString: Start assigns term names from plain strings, logging the value
 * once directly and once after an explicit string cast.
 */
using UnityEngine;

namespace I2.Loc
{
	public class Example_LocalizedString : MonoBehaviour
	{
		public LocalizedString _MyLocalizedString;
		public string _NormalString;

		[TermsPopup] public string _StringWithTermPopup;


		void Start ()
		{
			// In runtime you can:
			_MyLocalizedString = "Term1";
			Debug.Log(_MyLocalizedString);

			// Alternativele, you could do:
			_MyLocalizedString = "Term2";
			string t2 = (string)_MyLocalizedString;
			Debug.Log(t2);
		}
	}
}
