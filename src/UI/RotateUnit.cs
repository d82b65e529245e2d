/*
 * Lets the user spin a model by dragging horizontally over this UI element, and eases the model
 * back to its starting rotation once released. The pointer handlers toggle m_Rotating. Update
 * finds the model under the locator, then either applies the mouse's horizontal movement as a
 * rotation about world up or blends back toward the rotation recorded when the model was first
 * found.
 */
using Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class RotateUnit :
        MonoBehaviour,
        IPointerDownHandler,
        IPointerUpHandler
    {
        private Transform m_Locator;
        private Transform m_RotationRoot;
        private bool m_Rotating = false;

        private Vector3 m_LastScreenPos = Vector3.zero;
        private Quaternion m_InitialRotation = Quaternion.identity;

        
        public void SetLocator(Transform locator)
        {
            m_Locator = locator;
        }

        private void Update()
        {
            if (m_Locator == null)
            {
                return;
            }

            // The rotation root is looked up only once: it is the locator's first child, or that
            // child's first child when one exists. Its rotation at that moment becomes the rest
            // pose.
            if(m_RotationRoot == null)
            {
                if (m_Locator.childCount > 0)
                {
                    m_RotationRoot = m_Locator.GetChild(0);
                    if (m_RotationRoot.childCount > 0)
                    {
                        m_RotationRoot = m_RotationRoot.GetChild(0);
                    }
                    m_InitialRotation = m_RotationRoot.rotation;
                }
                else
                {
                    return;
                }
            }

            if (!m_Rotating)
            {
                // Closes 10% of the remaining gap each frame, so the return speed depends on frame
                // rate.
                m_RotationRoot.rotation = Quaternion.Lerp(m_RotationRoot.rotation, m_InitialRotation, 0.1f);
                return;
            }

            Vector3 screenMousePos = Input.mousePosition;
            Quaternion newRotation = m_RotationRoot.rotation;

            // The pixel delta is divided by Util.GetDPMM() and multiplied by 6 to give degrees.
            // Example: a 50 pixel drag with GetDPMM() at 5 rotates by -60 degrees, and the
            // negative sign makes a rightward drag turn the model clockwise seen from above.
            float deltaScreen = screenMousePos.x - m_LastScreenPos.x;
            float deltaPhysical = deltaScreen / Util.GetDPMM();
            float scale = 6f;
            newRotation = Quaternion.AngleAxis(-deltaPhysical * scale, Vector3.up) * newRotation;

            m_RotationRoot.rotation = newRotation;
            m_LastScreenPos = screenMousePos;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            m_Rotating = true;
            // Records the press position so the first rotating frame measures its delta from where
            // the drag began.
            m_LastScreenPos = Input.mousePosition;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            m_Rotating = false;
        }
    }
}
