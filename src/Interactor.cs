/*
 * Drives the player's hand cursor and limb dragging on the man, plus the run clock and the
 * scripted statue pickup and ending sequences. Each frame Update moves a software cursor by raw
 * mouse deltas, raycasts from it to find a DragTarget to hover, and grabs that target on a left
 * click. While a target is held, mouse motion becomes a rotation amount passed to DragTarget.Drag,
 * and the cursor is pinned to the grabbed point. LateUpdate then lays the angle indicator over the
 * held target. isFrozen blocks new hovers and drops any grab, and the two coroutines set it while
 * they fade the screen; endTriggered stops both update methods for good.
 */
using UnityEngine.Playables;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine;
using TastyTools;
using CalreFen;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

namespace LaserMan
{
    public class Interactor : Simpleton<Interactor>
    {
        public Man laserMan;
        public LayerMask interactionMask;
        /// <summary>
        /// Seconds a target stays hovered after the ray stops hitting it, so small gaps between
        /// colliders don't flicker the hover state or make a click miss.
        /// </summary>
        public float hoverBuffer;
        public CameraController cameraController;
        public RectTransform handCursor;
        public GameObject handPoint;
        public GameObject handOpen;
        public GameObject handClosed;
        public GameObject cameraCursor;
        public GameObject angleIndicator;
        public GameObject angleIndicatorSecondary;
        public GameObject angleIndicatorLimitMin;
        public GameObject angleIndicatorLimitMax;
        public AngleIndicatorSegmented angleIndicatorSegmented;

        [Header("Start")]
        public PlayableDirector introDirector;

        public TutorialPopIn[] tutorialPopIns;


        [Header("Turn Around")]
        public Image screenFade;
        public float fadeOutDelay;
        public float fadeOutTime;
        public float blackoutTime;
        public float fadeInTime;
        public Transform turnAroundPoint;
        public GameObject statue;

        [Header("End")]
        public PlayableDirector endDirector;
        public CreditsRoll creditsRoll;
        public float fadeOutDelayEnd;
        public float blackoutTimeEnd;
        public float creditsDelay;
        public bool endTriggered;
        public float endButtonsDelay;
        public CanvasGroup endButtonsCG;
        public Button endRestartButton;
        public Button endQuitButton;
        public TextMeshProUGUI timeText;

        /// <summary>
        /// Point where the grab started, in the held target's local space, so it turns with the
        /// limb.
        /// </summary>
        private Vector3 localGrabPosition;
        private float grabRadius;

        /// <summary>
        /// The last real ray hit, its target and its time, kept for the hover buffer and as the
        /// grab point when the ray misses this frame.
        /// </summary>
        private Vector3 lastHitPoint;
        private DragTarget lastHoveredDragTarget;
        private DragTarget hoveredDragTarget;
        private DragTarget activeDragTarget;
        
        private float lastHoverTime;

        private Vector2 cursorPosition;
        private bool isMovingCamera;

        public bool isFrozen;
        public bool isInIntro;

        private bool escapedOnce;

        private int clickCount;
        private int rightClickCount;

        /// <summary>
        /// Seconds of play, counted only once the start screen has started and the intro is over.
        /// </summary>
        private float gameTimer;
        public TextMeshProUGUI timer;
        private float DragSensitivity => SettingsScreen.i.cursorSensitivity * 2;
        public float CursorSensitivity => SettingsScreen.i.cursorSensitivity * 6;

        private void Start()
        {
            // The hand cursor is drawn by the game: it starts at the OS mouse position and from
            // then on moves only by mouse deltas in Update.
            cursorPosition = Input.mousePosition;
            handCursor.anchoredPosition = ScreenToCanvasPosition(cursorPosition);

            endRestartButton.onClick.AddListener(() => SceneManager.LoadScene(SceneManager.GetActiveScene().name));
            endQuitButton.onClick.AddListener(() => Application.Quit());
            handClosed.SetActive(false);
        }

        private void Update()
        {
            // After EndGame nothing here runs, so EndRoutine clears hover and grab itself.
            if (endTriggered) return;

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // During the intro the first Escape only arms the skip, and a second Escape jumps
                // the intro timeline to its end; outside the intro Escape toggles the settings
                // screen.
                if (isInIntro)
                {
                    if (escapedOnce)
                    {
                        introDirector.time = introDirector.duration;
                    }
                    else escapedOnce = true;
                }
                else
                {
                    if (!SettingsScreen.i.isOpen) SettingsScreen.i.Show(); else SettingsScreen.i.Hide();                    
                }
            }

            if (StartScreen.i.hasStarted && !isInIntro) gameTimer += Time.deltaTime;

            // The clock text is rebuilt every frame, even while settings are open. Example:
            // gameTimer 75.25 gives 1 minute, 15 seconds and fraction 250, shown as 1:15.250; the
            // mspace tags give each digit group a fixed width so the text doesn't jitter.
            int elapsedMinutes = Mathf.FloorToInt(gameTimer / 60);
            int elapsedSeconds = Mathf.FloorToInt(gameTimer % 60);
            int elapsedFraction = (int)((gameTimer - Mathf.Floor(gameTimer)) * 1000);
            float digitWidth = 0.5f;
            timer.text = $"<mspace={digitWidth}em>{elapsedMinutes}</mspace>:<mspace={digitWidth}em>{elapsedSeconds.ToString("00")}</mspace>.<mspace={digitWidth}em>{elapsedFraction.ToString("000")}</mspace>";

            // Input below is skipped while settings are open or before the game starts, but the
            // clock above still redraws.
            if (SettingsScreen.i.isOpen || !StartScreen.i.hasStarted) return;

            // Holding the right button is camera mode; each new press counts toward the tutorial
            // check.
            if (!isMovingCamera && Input.GetMouseButton(1))
            {
                isMovingCamera = true;
                rightClickCount++;
            }

            if (isMovingCamera && !Input.GetMouseButton(1))
            {
                isMovingCamera = false;
            }
            
            // Hover and grab are looked up only while nothing is held and the game is not frozen.
            if (activeDragTarget == null && !isFrozen)
            {
                Ray ray = Camera.main.ScreenPointToRay(cursorPosition);

                DragTarget previousHovered = hoveredDragTarget;
                hoveredDragTarget = null;

                // The ray goes out up to 100 units from the software cursor against
                // interactionMask; only colliders carrying a DragTarget count.
                if (Physics.Raycast(ray, out RaycastHit hit, 100, interactionMask))
                {
                    DragTarget dragTarget = hit.collider.GetComponent<DragTarget>();
                    if (dragTarget != null)
                    {
                        hoveredDragTarget = dragTarget;
                    }
                }

                bool usingBuffer = false;

                // On a miss, the last target stays hovered for hoverBuffer seconds after its last
                // real hit, and a real hit refreshes the stored target, point and time. Example:
                // with hoverBuffer 0.2 and the last hit at 10.0 s, a miss at 10.15 s keeps the old
                // target, while a miss at 10.25 s clears it.
                if (hoveredDragTarget == null && lastHoveredDragTarget != null && Time.time - lastHoverTime < hoverBuffer)
                {
                    hoveredDragTarget = lastHoveredDragTarget;
                    usingBuffer = true;
                }
                else if (hoveredDragTarget != null)
                {
                    lastHoveredDragTarget = hoveredDragTarget;
                    lastHitPoint = hit.point;
                    lastHoverTime = Time.time;
                }

                // StopHover and StartHover run only when the hovered target changes, so each hover
                // gets one of each.
                if (hoveredDragTarget != previousHovered)
                {
                    if (previousHovered != null) previousHovered.StopHover();
                    if (hoveredDragTarget != null) hoveredDragTarget.StartHover();
                }

                // Clicks during camera movement are ignored; clickCount counts only clicks that
                // start a grab.
                if (Input.GetMouseButtonDown(0) && !isMovingCamera)
                {
                    if (hoveredDragTarget != null)
                    {
                        clickCount++;
                        activeDragTarget = hoveredDragTarget;
                        hoveredDragTarget.StartGrab();

                        // The segmented arc shows the target's allowed range, or a full circle
                        // from -180 to 180 when the target is unlimited.
                        if (!activeDragTarget.unlimited)
                        {
                            angleIndicatorSegmented.SetArc(activeDragTarget.minRotation, activeDragTarget.maxRotation, activeDragTarget.flipOffset);
                        }
                        else angleIndicatorSegmented.SetArc(-180, 180, false);

                        // A hover kept by the buffer has no hit this frame, so the stored last hit
                        // point becomes the grab point.
                        localGrabPosition = hoveredDragTarget.transform.InverseTransformPoint(usingBuffer ? lastHitPoint : hit.point);
                        grabRadius = localGrabPosition.magnitude;
                    }
                }
            }

            // Releasing the button, starting a camera move or a freeze all drop the grab, so
            // TurnAround never leaves a limb held.
            if (!Input.GetMouseButton(0) || isMovingCamera || isFrozen)
            {
                if (activeDragTarget != null)
                {
                    activeDragTarget.StopGrab();
                    activeDragTarget = null;
                }
            }
            
            if (activeDragTarget != null)
            {
                // While a target is held, the grab point is carried by the target's transform back
                // to world space and then to the screen, and the cursor snaps to it, so the hand
                // stays on the limb as it turns.
                Vector3 pointerPosition = activeDragTarget.transform.TransformPoint(localGrabPosition);
                Vector2 pointerPositionOnScreen = WorldToScreenPoint(pointerPosition);
                cursorPosition = pointerPositionOnScreen;

                Vector2 currentPosition = WorldToScreenPoint(activeDragTarget.transform.position);
                Vector2 vectorToCurrentPosition = pointerPositionOnScreen - currentPosition;

                // Rotating the pivot-to-grab vector by -90 degrees gives the screen direction
                // whose mouse motion becomes deltaRotation. Example: with the grab point straight
                // right of the pivot, the vector is (1,0) and the perpendicular is (0,-1), so
                // dragging down gives a positive amount and dragging sideways gives none.
                Vector2 perpendicular = Quaternion.AngleAxis(-90, Vector3.forward) * vectorToCurrentPosition.normalized;

               
                // A target that faces away from the camera turns the other way on screen, so the
                // direction is flipped.
                if (Vector3.Dot(Camera.main.transform.forward, activeDragTarget.transform.forward) < 0)
                {
                    perpendicular = -perpendicular;
                }

                float deltaRotation = Vector2.Dot(new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y")) * DragSensitivity, perpendicular);

                activeDragTarget.Drag(deltaRotation);
            }
            else
            {
                if (!isMovingCamera)
                {
                    // With nothing held, the cursor moves by raw mouse deltas and is clamped to
                    // the screen; in camera mode it stays put.
                    cursorPosition += Vector2.right * Input.GetAxisRaw("Mouse X") * CursorSensitivity;
                    cursorPosition += Vector2.up * Input.GetAxisRaw("Mouse Y") * CursorSensitivity;

                    cursorPosition.x = Mathf.Clamp(cursorPosition.x, 0, Screen.width);
                    cursorPosition.y = Mathf.Clamp(cursorPosition.y, 0, Screen.height);
                }
            }

            handCursor.anchoredPosition = ScreenToCanvasPosition(cursorPosition);
            // Exactly one cursor image shows: the camera cursor while moving the camera, otherwise
            // the closed hand while holding, the open hand while hovering, and the pointer when
            // neither.
            handPoint.SetActive(!isMovingCamera && activeDragTarget == null && hoveredDragTarget == null);
            handOpen.SetActive(!isMovingCamera && activeDragTarget == null && hoveredDragTarget != null);
            handClosed.SetActive(!isMovingCamera && activeDragTarget != null);
            cameraCursor.SetActive(isMovingCamera);
            
            // All tutorial pop-ins hide once the first one is showing, more than three grabs and
            // more than three right presses have been made, and Time.time exceeds 40.
            if (tutorialPopIns[0].gameObject.activeSelf && clickCount > 3 && rightClickCount > 3 && Time.time > 40)
            {
                foreach (var item in tutorialPopIns)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        private void LateUpdate()
        {
            if (endTriggered) return;
            // This runs in LateUpdate, after Update's drag, so the indicator matches the limb's
            // pose this frame.
            angleIndicator.SetActive(activeDragTarget != null);
            if (activeDragTarget != null)
            {
                angleIndicator.transform.position = activeDragTarget.transform.position;
                angleIndicator.transform.rotation = activeDragTarget.transform.rotation;
                angleIndicator.transform.rotation = Quaternion.AngleAxis(activeDragTarget.GetDeltaRotation(), -activeDragTarget.transform.forward) * angleIndicator.transform.rotation;

                // The ±90 offset follows flipOffset, and the limit markers sit 10 degrees beyond
                // minRotation and maxRotation; they are hidden for unlimited targets.
                float offset = activeDragTarget.flipOffset ? 90 : -90;
                angleIndicatorSecondary.transform.localRotation = Quaternion.AngleAxis(activeDragTarget.currentRotation + offset, -Vector3.forward);

                angleIndicatorLimitMin.SetActive(!activeDragTarget.unlimited);
                angleIndicatorLimitMin.transform.localRotation = Quaternion.AngleAxis(activeDragTarget.minRotation + offset - 10, -Vector3.forward);

                angleIndicatorLimitMax.SetActive(!activeDragTarget.unlimited);
                angleIndicatorLimitMax.transform.localRotation = Quaternion.AngleAxis(activeDragTarget.maxRotation + offset + 10, -Vector3.forward);
            }
        }
        
        private Vector2 ScreenToCanvasPosition(Vector2 screenPosition)
        {
            // Converts a screen point into the local space of the cursor's parent; passing null as
            // the camera treats that parent as a screen-space overlay.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(handCursor.parent as RectTransform, screenPosition, null, out Vector2 localPoint);
            return localPoint;
        }

        private Vector2 WorldToScreenPoint(Vector3 worldPosition)
        {
            return Camera.main.WorldToScreenPoint(worldPosition);
        }

        public void GetStatue()
        {
            StartCoroutine(TurnAround());
        }

        IEnumerator TurnAround()
        {
            // Freezing makes Update drop any grab, but frozen Update no longer touches the hover,
            // so the hover is cleared here.
            isFrozen = true;
            
            if (hoveredDragTarget != null)
            {
                hoveredDragTarget.StopHover();
                hoveredDragTarget = null;
            }
            
            yield return new WaitForSeconds(fadeOutDelay);

            yield return screenFade.DOFade(1, fadeOutTime).WaitForCompletion();

            // While the screen is black, the man is reset to his start pose, moved to
            // turnAroundPoint and given the statue, and the scene's statue is hidden.
            laserMan.ResetMan();
            laserMan.SetPositionRotation(turnAroundPoint.position, turnAroundPoint.rotation);
            laserMan.GetStatue();

            statue.SetActive(false);
            yield return new WaitForSeconds(blackoutTime);

            // Control comes back before the fade-in finishes.
            isFrozen = false;
            yield return screenFade.DOFade(0, fadeInTime).WaitForCompletion();
        }

        public void EndGame()
        {
            StartCoroutine(EndRoutine());
        }

        IEnumerator EndRoutine()
        {
            // endTriggered halts Update and LateUpdate, so the angle indicator and hover are
            // cleared here directly.
            endTriggered = true;
            isFrozen = true;

            HideCursor();

            angleIndicator.SetActive(false);
            if (hoveredDragTarget != null)
            {
                hoveredDragTarget.StopHover();
                hoveredDragTarget = null;
            }
            // Update stops before it can drop the grab, so it is dropped here.
            if (activeDragTarget != null)
            {
                activeDragTarget.StopGrab();
                activeDragTarget = null;
            }
            // The final time drops the fraction; 75.25 seconds reads "1 minutes and 15 seconds."
            int elapsedMinutes = Mathf.FloorToInt(gameTimer / 60);
            int elapsedSeconds = Mathf.FloorToInt(gameTimer % 60);
            timeText.text = $"{elapsedMinutes} minutes and {elapsedSeconds} seconds.";
            
            yield return new WaitForSeconds(fadeOutDelayEnd);

            // Every fade here uses fadeOutTime. During the blackout the man is reset, made
            // kinematic so he holds his pose, and given the statue; the end timeline starts before
            // the screen fades back in.
            yield return screenFade.DOFade(1, fadeOutTime).WaitForCompletion();

            laserMan.ResetMan();
            laserMan.MakeKinematic();
            laserMan.GetStatue();
           
            foreach (var item in tutorialPopIns)
            {
                item.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(blackoutTimeEnd);

            endDirector.Play();

            yield return screenFade.DOFade(0, fadeOutTime).WaitForCompletion();
            yield return new WaitForSeconds(creditsDelay);

            creditsRoll.StartRolling();            
            // The end buttons appear only after the credits leave the screen, and the OS cursor is
            // then unlocked and shown because the hand cursor was hidden.
            yield return new WaitUntil(() => !creditsRoll.IsOnScreen);

            
            endButtonsCG.interactable = true;
            endButtonsCG.blocksRaycasts = true;
            endButtonsCG.DOFade(1, 0.5f);

            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Setting isFrozen makes the next Update drop any held limb and stop looking for hovers.
        /// </summary>
        public void Freeze()
        {
            isFrozen = true;
        }

        public void UnFreeze()
        {
            isFrozen = false;
        }

        /// <summary>
        /// The clock is zeroed here, so the reported time counts from the end of the intro whatever
        /// had built up before.
        /// </summary>
        public void IntroEnded()
        {
            UnFreeze();
            isInIntro = false;
            
            foreach (var item in tutorialPopIns)
            {
                item.Appear();
            }
            ShowCursor();
            gameTimer = 0;
        }

        public void HideCursor()
        {
            handCursor.gameObject.SetActive(false);
        }

        public void ShowCursor()
        {
            handCursor.gameObject.SetActive(true);
        }

    }
}
