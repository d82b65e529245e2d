/*
 * Narrows this panel's preferred layout width to 521 on screens narrower than about 4:3.
 */
using UnityEngine;

public class BossOverheadPanel : MonoBehaviour
{
	void Start() 
	{
		float aspectRatio = (float)Screen.width / (float)Screen.height;
		if(aspectRatio < 1.34f) // 1024/768
		{
			UnityEngine.UI.LayoutElement layoutElement = GetComponent<UnityEngine.UI.LayoutElement>();
			layoutElement.preferredWidth = 521f;
		}
	}
}
