/*
 * Each LateUpdate, drops this object onto the ground below its parent, or below itself when it has
 * no parent. It does this by raycasting down against the layer mask, then optionally sets a fixed
 * rotation.
 */
using UnityEngine;

public class SnapToGround : MonoBehaviour {
    public LayerMask mask;
    public bool snapRotation;
    public bool matchGroundRotation;
    public Vector3 snapRotationValue;
    public float raycastOffset = 10;

    Transform t;

    void Start ()
    {
        t = transform;
	}
	
	void LateUpdate () {
        snapToGround();
        if (snapRotation)
        {
            // This runs after snapToGround, so a fixed rotation overrides any rotation matched to
            // the ground.
            snapTransformRotation();
        }
	}

    void snapTransformRotation()
    {
        t.eulerAngles = snapRotationValue;
    }

    public void snapToGround()
    {
        Transform p = t.parent ?? t;
        // The ray starts raycastOffset above the reference point so that ground slightly above it
        // is still hit; e.g. a parent at y 2 with offset 10 casts from y 12.
        Ray r = new Ray(new Vector3(p.position.x, p.position.y + raycastOffset, p.position.z), Vector3.down);
        RaycastHit rh;

        if(Physics.Raycast(r, out rh, Mathf.Infinity, mask.value))
        {
            // Keeps the reference x and z and takes only the hit height; with no hit, the position
            // stays unchanged.
            t.position = new Vector3(p.position.x, rh.point.y, p.position.z);
            if (matchGroundRotation)
            {
                // Points the forward axis along the surface normal.
                t.rotation = Quaternion.LookRotation(rh.normal);
            }
        }
    }
}
