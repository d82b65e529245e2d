/*
 * Component that only holds a LanguageSource reference in Source.
 */
namespace I2.Loc
{
	public class LanguagePopup : UnityEngine.MonoBehaviour
	{
		public LanguageSource Source;
	}
}
