/*
 * A debug panel that registers itself as D.dcm on init and starts pushed right by its own width.
 * dButtonPressed slides it in or out over half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DebugCanvasManager : MonoBehaviour,IDebugCanvas {

	public Text versionText;
	public InputField inputField;

	bool hidden;

	public Transform panel;

	public void init() {
		D.dcm=this;
		versionText.text=BlitzHelper.internalVersion;
		DontDestroyOnLoad(this.gameObject);
		panel.DOLocalMoveX(panel.GetComponent<RectTransform>().rect.width,0.5f,true);
		hidden=true;
	}

	public void dButtonPressed() {
		if(hidden) {
			panel.DOLocalMoveX(0,0.5f,true);
		} else {
			panel.DOLocalMoveX(panel.GetComponent<RectTransform>().rect.width,0.5f,true);
		}
		hidden=!hidden;
	}

	public void addText(string text) {
		// New text is prepended, so the newest line shows first.
		inputField.text=text+"\n"+inputField.text;
	}

}
