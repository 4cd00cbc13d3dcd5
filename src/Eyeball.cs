using UnityEngine;

namespace LaserMan
{
    public class Eyeball : MonoBehaviour
    {
        public Transform target;
        public float minAngle;
        public float maxAngle;

        // Update is called once per frame
        void Update()
        {
            var targetDelta = transform.position - target.position;

            // targetDelta points from the target to the eye. The angle about the eye's forward axis,
            // from the parent's right axis as localRotation is, is offset by 90 degrees, then clamped.
            float signedAngle = Vector3.SignedAngle(transform.parent.right, targetDelta, transform.forward) - 90;
            signedAngle = Mathf.Clamp(signedAngle, minAngle, maxAngle);
            transform.localRotation = Quaternion.Euler(0, 0, signedAngle);
        }
    }
}
