/*
 * Explode hands the shard to physics and pushes it away from its parent's origin with a random
 * impulse.
 */
using UnityEngine;

namespace LaserMan
{
    public class GlassShard : MonoBehaviour
    {
        public Rigidbody body;
        public float explodeForceMin;
        public float explodeForceMax;

        private void Reset()
        {
            // Called by the editor when the component is added or reset, to fill in the Rigidbody.
            body = GetComponent<Rigidbody>();
        }

        public void Explode()
        {
            body.isKinematic = false;
            // A shard sitting exactly at the parent's origin normalizes to a zero vector and gets
            // no force.
            body.AddForce(transform.localPosition.normalized * Random.Range(explodeForceMin, explodeForceMax), ForceMode.Impulse);
        }
    }
}
