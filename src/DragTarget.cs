/*
 * Drives a ConfigurableJoint's target rotation from accumulated drag input and shows a bone mesh
 * as hover feedback. Drag adds to currentRotation, clamped unless unlimited. FixedUpdate turns
 * that value into a twist about local x on each physics step. GetDeltaRotation measures how far
 * the secondary axis has turned since Start, in the connected body's space.
 */
using UnityEngine;

namespace LaserMan
{
    public class DragTarget : MonoBehaviour
    {
        public Transform target;
        public GameObject boneMesh;
        ConfigurableJoint joint;

        public float currentRotation;
        public float minRotation;
        public float maxRotation;

        public bool unlimited;
        public bool flipOffset;

        Vector3 secondaryAxisLocal;

        bool isHovered;

        void Start()
        {
            if(target == null)
            {
                target = transform;
            }

            joint = GetComponent<ConfigurableJoint>();

            //Cache secondary axis in spaces of connected body
            secondaryAxisLocal = joint.connectedBody.transform.InverseTransformDirection(transform.TransformDirection(joint.secondaryAxis));

            // The mesh starts hidden and is shown only while hovered and not grabbed.
            boneMesh.SetActive(false);
        }

        public float GetDeltaRotation()
        {
            var twistAxis = joint.connectedBody.transform.InverseTransformDirection(transform.TransformDirection(joint.secondaryAxis));

            // Both axes are expressed in the connected body's space, so moving the whole assembly
            // does not count as twist; the sign follows the joint's primary axis.
            return Vector3.SignedAngle(secondaryAxisLocal, twistAxis, joint.connectedBody.transform.InverseTransformDirection(transform.TransformDirection(joint.axis)));
        }

        public void StartHover()
        {
            boneMesh.SetActive(true);
            isHovered = true;
        }

        public void StopHover()
        {
            boneMesh.SetActive(false);
            isHovered = false;
        }

        public void StartGrab()
        {
            boneMesh.SetActive(false);
        }

        public void StopGrab()
        {
            // Releasing restores the mesh only if the cursor is still over the target.
            boneMesh.SetActive(isHovered);
        }

        public void Drag(float dragInput)
        {
            currentRotation += dragInput;

            if(!unlimited)
            {
                currentRotation = Mathf.Clamp(currentRotation, minRotation, maxRotation);
            }
        }

        void FixedUpdate()
        {
            joint.targetRotation = Quaternion.AngleAxis(currentRotation, Vector3.right);
        }

        public void ResetDragTarget()
        {
            currentRotation = 0;
            // Setting targetRotation here as well makes the reset take effect before the next
            // FixedUpdate.
            joint.targetRotation = Quaternion.identity;
        }
    }
}
