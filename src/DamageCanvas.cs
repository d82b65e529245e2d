/*
 * Floating damage text that copies the main camera's rotation every frame, waits two seconds and
 * then destroys itself. In test mode it restores its starting transform and plays once more
 * instead.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using I2.Loc;

public class DamageCanvas : MonoBehaviour
{
	public UnityEngine.UI.Text textMesh;
	public bool testMode = false;
	Vector3 origScale;
	Vector3 origPosition;
	Vector3 origEulerAngles;

	IEnumerator Start()
	{
		origScale = transform.localScale;
		origPosition = this.transform.position;
		origEulerAngles = this.transform.eulerAngles;
		yield return StartCoroutine(playAnimation());
		if (testMode)
		{
			this.transform.localScale = origScale;
			this.transform.position = origPosition;
			this.transform.eulerAngles = origEulerAngles;
			// A zero-length tween brings the text back to full opacity before the replay.
			this.transform.GetComponentInChildren<UnityEngine.UI.Text>().DOFade(1f, 0f);
			yield return StartCoroutine(playAnimation());
		}
		else
		{
			Destroy(gameObject);
		}

	}

	IEnumerator playAnimation()
	{
		yield return new WaitForSeconds(2);
	}

	void Update()
	{
		transform.rotation = Camera.main.transform.rotation;
	}

	public void setText(string txt, bool isCrit)
	{
		if (isCrit)
		{
			// Critical hits get a localized bonus-damage label above the number, yellow text and
			// font size 4. Other hits keep the prefab's color and size.
			this.textMesh.text = ScriptLocalization.TXT_SCRIPTS_Damage_BonusDamage + "\n" + txt;
			this.textMesh.color = Color.yellow;
			this.textMesh.fontSize = 4;
		}
		else
		{
			this.textMesh.text = txt;
		}
	}

}
