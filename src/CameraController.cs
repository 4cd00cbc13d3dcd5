/*
 * Turns the camera with the mouse while the right button is held. Once play has started and
 * outside the intro and ending, it eases the camera toward the target's horizontal position. Its
 * height is kept at a fixed offset above a smoothed floor height, found by a downward raycast.
 * Start records the pose and height that ResetCamera later restores. The smoothed values and
 * velocities carry over between frames.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace LaserMan
{
    public class CameraController : MonoBehaviour
    {
        public PostProcessLayer postProcessLayer;
        public PostProcessVolume postProcessVolume;
        /// <summary>
        /// Read on each access from the settings screen's cursor sensitivity and scaled by 0.8.
        /// </summary>
        public float MoveSpeed => SettingsScreen.i.cursorSensitivity * 0.8f;
        public float moveSmoothTime;
        public float heightSmoothTime;

        public float minPitch;
        public float maxPitch;

        public Transform target;

        /// <summary>
        /// Pitch is accumulated here instead of being read from localEulerAngles, whose 0..360
        /// range would break the clamp for upward pitches.
        /// </summary>
        private float currentPitch;

        private Vector3 moveVelocity;

        [Header("Floor Cast")]
        public float floorCastHeight;
        public LayerMask floorMask;

        Vector3 startPosition;
        Quaternion startRotation;

        /// <summary>
        /// Starting y, used as the camera's offset above the floor; floorHeight starts at 0, so the
        /// camera eases toward the real floor over the first frames.
        /// </summary>
        float height;
        float floorHeight;
        float floorHeightSmoothVelocity;

        // Start is called before the first frame update
        void Start()
        {
            startPosition = transform.position;
            startRotation = transform.rotation;
            height = transform.position.y;
        }

        // Update is called once per frame
        void Update()
        {
            //First person rotation
            if(Input.GetMouseButton(1) && !Interactor.i.isFrozen && !SettingsScreen.i.isOpen)
            {
                // Mouse Y is negated by default, so pushing the mouse up lowers the pitch and the
                // view looks up; invertCamY removes the negation.
                currentPitch += Input.GetAxisRaw("Mouse Y") * MoveSpeed * (SettingsScreen.i.invertCamY ? 1 : -1);
                currentPitch = Mathf.Clamp(currentPitch, minPitch, maxPitch);
                // Yaw is added to the current local y angle, and roll is always forced to 0.
                transform.localEulerAngles = new Vector3(currentPitch, transform.localEulerAngles.y + (Input.GetAxisRaw("Mouse X") * MoveSpeed * (SettingsScreen.i.invertCamX ? -1: 1)), 0);
            }

            if(StartScreen.i.hasStarted && !Interactor.i.isInIntro && !Interactor.i.endTriggered)
            {
                Vector3 floorCastOrigin = target.position;
                // The ray starts at a fixed world height over the target; if nothing on floorMask
                // is hit, floorHeight keeps its last value.
                floorCastOrigin.y = floorCastHeight;
                if(Physics.Raycast(floorCastOrigin, Vector3.down, out var hit, Mathf.Infinity, floorMask))
                {
                    floorHeight = Mathf.SmoothDamp(floorHeight, hit.point.y, ref floorHeightSmoothVelocity, heightSmoothTime);
                }

                Vector3 targetPosition = target.position;
                // With a starting height of 2 over a floor hit at 1, the target y settles at 3.
                targetPosition.y = floorHeight + height;
                transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref moveVelocity, moveSmoothTime);
            }
        }

        public void ResetCamera()
        {
            transform.position = startPosition;
            transform.rotation = startRotation;

            // Zeroing moveVelocity stops SmoothDamp from carrying motion from before the reset.
            currentPitch = 0;
            moveVelocity = Vector3.zero;
        }
    }
}
