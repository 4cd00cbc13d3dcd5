/*
 * Plays a named collision sound when not muted and the impact speed exceeds minHit, louder for
 * harder hits.
 */
using UnityEngine;

namespace LaserMan
{
    public class BodyHitSound : MonoBehaviour
    {
        public string soundName = "BodyHit";
        public bool isMuted;
        public float minHit = 0.3f;

        private void OnCollisionEnter(Collision collision)
        {
            if(!isMuted)
            {
                float hitStrength = collision.relativeVelocity.magnitude;
                if(hitStrength > minHit)
                {
                    // Speed maps from minHit..10 onto volume 0..0.5, clamped at both ends; with
                    // minHit 0.3, a hit at 5.15 plays at 0.25.
                    float volume = Mathf.Lerp(0, 0.5f, Mathf.InverseLerp(minHit, 10, hitStrength));
                    SoundManager.i.PlaySound(soundName, volume);
                }
            }
        }
    }
}
