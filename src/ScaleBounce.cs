/*
 * Pulses the scale between one and scaleSize, either on this object or on each listed target
 * transform. The pulse restarts from scale one whenever the component is enabled.
 */
using UnityEngine;

public class ScaleBounce : MonoBehaviour {
	
	float timer = 0f;
	public float scaleSize = 1.5f;
	public float speed = 1f;
	
	public Transform[] m_TargetTransforms = new Transform[0];
	// Use this for initialization
	void OnEnable ()
	{
		timer = 0f;
		SetScale();
	}
	
	// Update is called once per frame
	void Update ()
	{
		timer += Time.deltaTime;
		SetScale();
	}
	
	void SetScale()
	{
		if (m_TargetTransforms.Length == 0)
		{
			float length = 1f / speed;
			
			timer = timer%(length*2f);
			
			// length is half a period, and timer wraps at two lengths, so lerp rises from 0 to 1
			// and then falls back. Example: speed 1 gives length 1, so timer 0.5 gives lerp 0.5
			// and timer 1 gives full scaleSize.
			float lerp = 1f - Mathf.Abs(timer - length)/length;
			
			transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * scaleSize, lerp);
		}
		else
		{
			for (int i = 0; i < m_TargetTransforms.Length; i++)
			{
				Transform transform = m_TargetTransforms[i];
 			
				float length = 1f / speed;
			
				// Wrapping an already wrapped timer changes nothing, so every target gets the same
				// scale in a frame.
				timer = timer%(length*2f);
			
				float lerp = 1f - Mathf.Abs(timer - length)/length;
			
				transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * scaleSize, lerp);
			}
		}
	}
}
