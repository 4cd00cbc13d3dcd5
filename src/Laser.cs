/*
 * A security laser that watches a target collider on each physics step and, once its line of sight
 * stays blocked long enough, electrocutes the man reached through Interactor's shared instance.
 * FixedUpdate raycasts from origin, sizes the beam visual to the hit distance and runs the alert
 * timer. TriggerAlarm disarms the laser, waits, hides the beam, shocks the man, waits out the
 * cooldown and rearms. Update shows lightning bolts reaching the man's root while the laser is
 * disarmed and he is electrocuted.
 */
using System.Collections;
using UnityEngine;

namespace LaserMan
{
    public class Laser : MonoBehaviour
    {
        public Transform origin;
        public Collider target;
        public LayerMask mask;
        public float radius;
        /// <summary>
        /// triggerTime is the blocked time needed to raise the alarm, alarmTime the delay from
        /// alarm to shock, and cooldown how long the beam stays off before rearming.
        /// </summary>
        public float triggerTime;
        public float alarmTime;
        public float cooldown;

        public Transform beamTransform;
        public Transform beamHitTransform;

        public GameObject[] lightnings;
        public Transform[] lightningEnds;

        private bool isArmed = true;
        private float alertTimer;

        private GameObject hitObject;
        private float hitTime;

        private float currentTime;

        private void Update()
        {
            // lightnings and lightningEnds are paired by index, so lightningEnds needs at least as
            // many entries as lightnings.
            for (int i = 0; i < lightnings.Length; i++)
            {
                lightnings[i].SetActive(!isArmed && Interactor.i.laserMan.isElectrocuted);
                lightningEnds[i].position = Interactor.i.laserMan.root.position;
            }
        }

        void FixedUpdate()
        {
            // Only a first hit on the target collider counts as clear; a miss within 20 units, or
            // any other collider hit first, counts as blocked.
            bool isTargetOccluded = true;
            GameObject hitObject = null;
            float hitDistance = 0;
            
            if (Physics.Raycast(origin.position, origin.forward, out RaycastHit hit, 20, mask))
            {
                Debug.DrawLine(origin.position, hit.point, Color.blue);
                if (hit.collider == target)
                {
                    isTargetOccluded = false;
                }

                this.hitObject = hit.collider.gameObject;
                hitTime = Time.time;

                hitObject = hit.collider.gameObject;
                hitDistance = hit.distance;
            }
            else
            {
                Debug.DrawLine(origin.position, target.transform.position, Color.red);
            }

            currentTime = Time.time;

            if (isArmed)
            {
                // While the count is rising the beam is not resized, so it keeps its last length
                // until the alarm fires.
                if (isTargetOccluded)
                {
                    // Inside FixedUpdate, Time.deltaTime is the fixed step. Example: with
                    // triggerTime 0.5 and 0.02 s steps the alarm fires on about the 25th blocked
                    // step in a row, and one clear step resets the count.
                    alertTimer += Time.deltaTime;

                    if (alertTimer >= triggerTime)
                    {
                        Debug.Log("BEEP! BEEP! BEEP! " + hitObject, hitObject);

                        SetBeamDistance(hitDistance);
                        // TriggerAlarm clears isArmed before its first yield, so the alarm starts
                        // only once.
                        StartCoroutine(TriggerAlarm());
                    }
                }
                else
                {
                    SetBeamDistance(hitDistance);
                    alertTimer = 0;
                }
            }
            else
            {
                SetBeamDistance(hitDistance);
                alertTimer = 0;
            }
        }

        private void SetBeamDistance(float distance)
        {
            // Stretches the beam along its local z to the distance and puts the hit marker at that
            // point; with no hit the distance is 0.
            beamTransform.localScale = new Vector3(beamTransform.localScale.x, beamTransform.localScale.y, distance);
            beamHitTransform.position = origin.position + (origin.forward * distance);
        }

        private IEnumerator TriggerAlarm()
        {
            alertTimer = 0;
            isArmed = false;

            yield return new WaitForSeconds(alarmTime);

            beamTransform.gameObject.SetActive(false);
            beamHitTransform.gameObject.SetActive(false);

            Interactor.i.laserMan.Electrocute();

            yield return new WaitForSeconds(cooldown);

            beamTransform.gameObject.SetActive(true);
            beamHitTransform.gameObject.SetActive(true);

            isArmed = true;
        }
    }
}
