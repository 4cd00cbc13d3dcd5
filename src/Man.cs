/*
 * Holds the ragdoll man: his rigidbodies, drag targets, hit sounds and eyeballs, plus the state
 * other scripts switch on him. Start records each rigidbody's pose so that ResetMan can put him
 * back. FixedUpdate pushes him with wind and, while he is electrocuted, with random drags on every
 * limb. Laser and Interactor call Electrocute, GetStatue and the reset and move helpers. Holding
 * the statue reverses the wind and turns the eyes toward endTarget.
 */
using System.Collections;
using UnityEngine;
using TastyTools;

namespace LaserMan
{
    public class Man : MonoBehaviour
    {
        public Transform root;
        public DragTarget[] dragTargets;
        public Rigidbody[] rigidbodies;

        public BodyHitSound[] bodyHitSounds;
        public Eyeball[] eyeballs;
        public DragTarget headTarget;

        private Vector3[] startPositions;
        private Quaternion[] startRotations;

        public float windForce;
        public bool isWindy;

        public float electricDragMin;
        public float electricDrag;
        public float electrocutedTime;
        public bool isElectrocuted;

        public GameObject statueObject;
        public bool hasStatue;
        public Transform statueTarget;
        public Transform endTarget;

        private void Start()
        {
            // The pose arrays are indexed like rigidbodies.
            startPositions = new Vector3[rigidbodies.Length];
            startRotations = new Quaternion[rigidbodies.Length];

            for (int i = 0; i < rigidbodies.Length; i++)
            {
                startPositions[i] = rigidbodies[i].transform.position;
                startRotations[i] = rigidbodies[i].transform.rotation;
                // A sleepThreshold of 0 keeps the bodies from sleeping, so small wind forces keep
                // acting on them.
                rigidbodies[i].sleepThreshold = 0;
            }
            
            foreach (var item in eyeballs)
            {
                item.target = statueTarget;
            }
        }

        private void Update()
        {
         
        }

        private void FixedUpdate()
        {
         
            // Wind pushes every body along world x on each step, reversed while he holds the
            // statue; electrocution applies it too, even when isWindy is off.
            if (isWindy || isElectrocuted)
            {
                foreach (var rigidbody in rigidbodies)
                {
                    rigidbody.AddForce(Vector3.right * windForce * (hasStatue ? -1 : 1));
                }
            }

            if (isElectrocuted)
            {
                foreach (var dragTarget in dragTargets)
                {
                    // Each limb gets a random turn between electricDragMin and electricDrag with a
                    // random sign; with 3 and 8, for example, any amount from 3 to 8 either way.
                    float drag = Random.Range(electricDragMin, electricDrag) * (Random.value > 0.5f ? 1 : -1);
                    dragTarget.Drag(drag);
                }
            }
        }

        void Setup()
        {
            dragTargets = GetComponentsInChildren<DragTarget>();
            rigidbodies = GetComponentsInChildren<Rigidbody>();
            bodyHitSounds = GetComponentsInChildren<BodyHitSound>();
            eyeballs = GetComponentsInChildren<Eyeball>();

            EditorSafeUtils.SetDirty(this);
        }

        public void SetBodySoundsMuted(bool muted)
        {
            foreach (var sound in bodyHitSounds)
            {
                sound.isMuted = muted;
            }
        }

        public void ResetMan()
        {
            // The bodies go kinematic before being put back at their recorded start poses, so
            // physics doesn't act on the jump; the drag targets are then reset and physics
            // resumes. This relies on Start having recorded the poses.
            for (int i = 0; i < rigidbodies.Length; i++)
            {
                var rigidbody = rigidbodies[i];
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
                rigidbody.isKinematic = true;
                rigidbody.transform.position = startPositions[i];
                rigidbody.transform.rotation = startRotations[i];
            }

            foreach (var dragTarget in dragTargets)
            {
                dragTarget.ResetDragTarget();
            }

            foreach (var rigidbody in rigidbodies)
            {
                rigidbody.isKinematic = false;
            }
            
            // The statue is removed and the eyes look back at statueTarget.
            statueObject.SetActive(false);
            hasStatue = false;

            foreach (var item in eyeballs)
            {
                item.target = statueTarget;
            }
        }

        public void MakeKinematic()
        {
            foreach (var rigidbody in rigidbodies)
            {
                rigidbody.isKinematic = true;
            }
        }

        /// <summary>
        /// Moves the whole man with every body kinematic, so the bodies follow the root instead of
        /// being driven by physics, then turns physics back on.
        /// </summary>
        public void SetPositionRotation(Vector3 position, Quaternion rotation)
        {
            foreach (var rigidbody in rigidbodies)
            {
                rigidbody.isKinematic = true;
            }

            transform.position = position;
            transform.rotation = rotation;

            foreach (var rigidbody in rigidbodies)
            {
                rigidbody.isKinematic = false;
            }
        }

        public void Electrocute()
        {
            // Stopping earlier coroutines restarts the shock, so a second hit gets the full
            // electrocutedTime instead of being cut short when the first shock ends.
            StopAllCoroutines();
            StartCoroutine(DoElectrocute());
        }

        IEnumerator DoElectrocute()
        {
            SoundManager.i.PlaySound("Shock");
            SoundManager.i.PlaySound("Shock Mouth");
            isElectrocuted = true;
            yield return new WaitForSeconds(electrocutedTime);
            isElectrocuted = false;
            headTarget.ResetDragTarget();
        }

        public void GetStatue()
        {
            // While the statue is held, the eyes track endTarget.
            statueObject.SetActive(true);
            hasStatue = true;

            foreach (var item in eyeballs)
            {
                item.target = endTarget;
            }
        }

    }
}
