using UnityEngine;
using DG.Tweening;
using Core;

//This script is so that we can apply asymetric sclaing to 3d models.
//Because asymetric scaling isn't possible normally, we instead reflect points and rotations across a world space mirror axis.
[ExecuteInEditMode]
public class LocalMirror : MonoBehaviour {
	[SerializeField] private Transform m_Mirror;
	[SerializeField] private Transform m_Origin;

	/// <summary>
	/// Runs in edit mode too, so the mirror set up happens as soon as the component is turned on.
	/// </summary>
	private void OnEnable() {
		Update();
	}

	private void Update() {
		SetupMirror();
		OrganizeHeirarchy();
		ReflectInMirror();
	}

	/// <summary>
	/// Makes the mirror and origin helper objects the first time. The origin takes a snapshot of
	/// this object's starting pose.
	/// </summary>
	private void SetupMirror() {
		if(m_Mirror == null) {
			m_Mirror = new GameObject(gameObject.name + "_Mirror").transform;
			m_Mirror.SetParent(transform.parent);
		}
		
		if(m_Origin == null) {
			m_Origin = new GameObject(gameObject.name + "_Origin").transform;
			m_Origin.position = transform.position;
			m_Origin.rotation = transform.rotation;
		}
	}

	private void OrganizeHeirarchy() {
		//Position on Bone
		//Lock Origin to Mirror
		//Lock Self to Mirror
		//Mirror is always opposite of parent
		m_Mirror.localPosition = Vector3.zero;
		m_Mirror.localRotation = Quaternion.identity;
		if(m_Mirror.parent != null) {
			// The mirror keeps only the sign of its parent's scale, one of -1, 0 or 1 per axis. A
			// negative axis then picks which reflections are applied below.
			m_Mirror.localScale = new Vector3(Mathf.Sign(m_Mirror.parent.localScale.x), Mathf.Sign(m_Mirror.parent.localScale.y), Mathf.Sign(m_Mirror.parent.localScale.z));
		}
		// Origin and this object both hang under the mirror, so the reflected pose is written into
		// the same space as the origin's.
		m_Origin.SetParent(m_Mirror);		
		transform.SetParent(m_Mirror);
	}

	private void ReflectInMirror() {
		SimpleTransform mirrored = new SimpleTransform(m_Origin);

		//Reflect Across World Axiese
		if(m_Mirror.transform.localScale.x < 0) {
			mirrored = SimpleTransform.FudgedReflect3D(mirrored, m_Mirror.position, m_Mirror.right); 
		}

		if(m_Mirror.transform.localScale.y < 0) {
			mirrored = SimpleTransform.FudgedReflect3D(mirrored, m_Mirror.position, m_Mirror.up);
		}

		if(m_Mirror.transform.localScale.z < 0) {
			mirrored = SimpleTransform.FudgedReflect3D(mirrored, m_Mirror.position, m_Mirror.forward);
		}

		mirrored.SetTransform(transform);
	}
}
