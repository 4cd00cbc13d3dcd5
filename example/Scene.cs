using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace LaserMan.Example
{
    /// <summary>
    /// Builds the game's one scene, "Main", in code, in place of Unity's scene file: the figure
    /// drifts with the wind along +x under a laser beam to the case, and back to the end.
    /// </summary>
    public static class Scene
    {
        public const int LimbLayer = 8, FloorLayer = 9, LaserTargetLayer = 10;

        static GameObject Make(string name, Transform parent, Vector3 localPosition = default, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localPosition = localPosition;
            return gameObject;
        }

        static T Make<T>(string name, Transform parent, Vector3 localPosition = default) where T : Component =>
            Make(name, parent, localPosition, typeof(T)).GetComponent<T>();

        static GameObject Hidden(GameObject gameObject)
        {
            gameObject.SetActive(false);
            return gameObject;
        }

        static Rigidbody Body(string name, Transform parent, Vector3 localPosition, Vector3 center, float radius)
        {
            var collider = Make<SphereCollider>(name, parent, localPosition);
            collider.center = center;
            collider.radius = radius;
            collider.gameObject.layer = LimbLayer;
            collider.gameObject.AddComponent<BodyHitSound>();
            return collider.gameObject.AddComponent<Rigidbody>();
        }

        /// <summary>A limb turns about its forward axis on a joint to the body it hangs from.</summary>
        static DragTarget Limb(string name, Rigidbody connected, Vector3 localPosition, Vector3 center, float radius, float min, float max, bool flip = false, bool unlimited = false)
        {
            var body = Body(name, connected.transform, localPosition, center, radius);
            var joint = body.gameObject.AddComponent<ConfigurableJoint>();
            joint.connectedBody = connected;
            joint.axis = Vector3.forward;
            joint.secondaryAxis = Vector3.up;
            var target = body.gameObject.AddComponent<DragTarget>();
            target.boneMesh = Make("Bone", body.transform, center);
            (target.minRotation, target.maxRotation, target.flipOffset, target.unlimited) = (min, max, flip, unlimited);
            return target;
        }

        static BoxCollider Box(string name, Vector3 position, Vector3 size, int layer, bool isTrigger)
        {
            var box = Make<BoxCollider>(name, null, position);
            (box.size, box.gameObject.layer, box.isTrigger) = (size, layer, isTrigger);
            return box;
        }

        static RectTransform Rect(string name, Transform parent, Vector3 localPosition = default) => (RectTransform)Make(name, parent, localPosition, typeof(RectTransform)).transform;

        public static void Build()
        {
            Make<EventSystem>("EventSystem", null);
            Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 10), FloorLayer, false);

            // The figure, facing the camera, with its root in the middle and its limbs on joints.
            var man = Make<Man>("LaserMan", null);
            var root = Body("Root", man.transform, new Vector3(0, 1.1f, 0), Vector3.zero, 0.3f);
            root.drag = 1;
            var head = Limb("Head", root, new Vector3(0, 0.3f, 0), new Vector3(0, 0.2f, 0), 0.15f, -45, 45);
            var upperArmR = Limb("UpperArmR", root, new Vector3(0.3f, 0.25f, 0), new Vector3(0.175f, 0, 0), 0.1f, 0, 0, unlimited: true);
            Limb("LowerArmR", upperArmR.GetComponent<Rigidbody>(), new Vector3(0.35f, 0, 0), new Vector3(0.175f, 0, 0), 0.1f, -140, 0);
            var upperArmL = Limb("UpperArmL", root, new Vector3(-0.3f, 0.25f, 0), new Vector3(-0.175f, 0, 0), 0.1f, 0, 0, true, true);
            Limb("LowerArmL", upperArmL.GetComponent<Rigidbody>(), new Vector3(-0.35f, 0, 0), new Vector3(-0.175f, 0, 0), 0.1f, 0, 140, true);
            var thighR = Limb("ThighR", root, new Vector3(0.15f, -0.3f, 0), new Vector3(0, -0.2f, 0), 0.12f, -90, 90);
            Limb("ShinR", thighR.GetComponent<Rigidbody>(), new Vector3(0, -0.4f, 0), new Vector3(0, -0.2f, 0), 0.12f, 0, 140);
            var thighL = Limb("ThighL", root, new Vector3(-0.15f, -0.3f, 0), new Vector3(0, -0.2f, 0), 0.12f, -90, 90, true);
            Limb("ShinL", thighL.GetComponent<Rigidbody>(), new Vector3(0, -0.4f, 0), new Vector3(0, -0.2f, 0), 0.12f, -140, 0, true);
            foreach (float x in new[] { -0.06f, 0.06f })
            {
                var eye = Make<Eyeball>(x < 0 ? "EyeL" : "EyeR", head.transform, new Vector3(x, 0.22f, -0.14f));
                (eye.minAngle, eye.maxAngle) = (-30, 30);
            }
            man.root = root.transform;
            man.headTarget = head;
            (man.windForce, man.isWindy, man.electricDragMin, man.electricDrag, man.electrocutedTime) = (1, true, 5, 15, 1.5f);
            man.statueObject = Hidden(Make("CarriedStatue", root.transform, new Vector3(0, 0.1f, -0.35f)));
            man.statueTarget = Make("StatueTarget", null, new Vector3(8, 1.2f, 0)).transform;
            man.endTarget = Make("EndTarget", null, new Vector3(-4, 1.2f, 0)).transform;
            man.gameObject.SendMessage("Setup");

            // The laser's beam runs along +x above the figure's head; a raised arm blocks it.
            var laser = Make<Laser>("Laser", null, new Vector3(-6, 1.9f, 0));
            laser.transform.localRotation = Quaternion.Euler(0, 90, 0);
            laser.origin = laser.transform;
            laser.target = Box("LaserTarget", new Vector3(12, 1.9f, 0), new Vector3(0.2f, 0.5f, 0.5f), LaserTargetLayer, false);
            laser.mask = 1 << LimbLayer | 1 << LaserTargetLayer;
            (laser.triggerTime, laser.alarmTime, laser.cooldown) = (0.3f, 0.5f, 2);
            laser.beamTransform = Make("Beam", laser.transform).transform;
            laser.beamHitTransform = Make("BeamHit", null).transform;
            laser.lightnings = new[] { Hidden(Make("Lightning", laser.transform)) };
            laser.lightningEnds = new[] { Make("LightningEnd", laser.lightnings[0].transform).transform };

            // The case with the statue, and the broken case that replaces it.
            var brokenCase = Hidden(Make("BrokenCase", null, new Vector3(8, 1, 0)));
            for (int i = 0; i < 6; i++)
            {
                var shard = Make("Shard", brokenCase.transform, Quaternion.Euler(0, 0, i * 60) * new Vector3(0.4f, 0, 0.3f), typeof(Rigidbody), typeof(GlassShard));
                shard.GetComponent<Rigidbody>().isKinematic = true;
                shard.SendMessage("Reset");
                (shard.GetComponent<GlassShard>().explodeForceMin, shard.GetComponent<GlassShard>().explodeForceMax) = (2, 5);
            }
            Box("Case", new Vector3(8, 1, 0), new Vector3(1, 2, 1), 0, true).gameObject.AddComponent<Case>().brokenCase = brokenCase;
            var statue = Make("Statue", null, new Vector3(8, 1, 0));
            var turnAroundPoint = Make("TurnAroundPoint", null, new Vector3(8.5f, 0, 0)).transform;
            turnAroundPoint.localRotation = Quaternion.Euler(0, 180, 0);
            Box("End", new Vector3(-4, 1, 0), new Vector3(1, 3, 2), 0, true).gameObject.AddComponent<EndTrigger>();

            for (int i = 0; i < 3; i++)
            {
                var particle = Make("WindParticle", null, Vector3.zero, typeof(TrailRenderer), typeof(WindParticle)).GetComponent<WindParticle>();
                particle.trail = particle.GetComponent<TrailRenderer>();
                particle.trail.time = 0.5f;
                (particle.speed, particle.width, particle.distance, particle.waitVariance) = (10, 0.05f, 20, 1);
                (particle.minY, particle.maxY, particle.minZ, particle.maxZ) = (0.2f, 3, 1, 4);
            }

            // The camera sits behind a rig that follows the figure and turns to look.
            var cameraController = Make<CameraController>("CameraRig", null, new Vector3(0, 1.2f, 0));
            var camera = Make("Main Camera", cameraController.transform, new Vector3(0, 0, -6), typeof(Camera), typeof(PostProcessLayer), typeof(PostProcessVolume));
            camera.tag = "MainCamera";
            cameraController.postProcessLayer = camera.GetComponent<PostProcessLayer>();
            cameraController.postProcessVolume = camera.GetComponent<PostProcessVolume>();
            cameraController.target = root.transform;
            (cameraController.moveSmoothTime, cameraController.heightSmoothTime, cameraController.minPitch, cameraController.maxPitch) = (0.3f, 0.3f, -20, 40);
            (cameraController.floorCastHeight, cameraController.floorMask) = (10, 1 << FloorLayer);

            var sounds = Make<SoundManager>("SoundManager", null);
            sounds.audioSource = sounds.gameObject.AddComponent<AudioSource>();
            sounds.sounds = new[] { ("BodyHit", 0.5f), ("CaseSmash", 1f), ("Shock", 0.8f), ("Shock Mouth", 0.6f) }.Select(s => new Sound { name = s.Item1, volume = s.Item2, clip = new AudioClip { name = s.Item1 } }).ToArray();

            // The angle indicator stands at the held limb: its ring of 36 ticks shows the limb's arc.
            var angleIndicator = Make("AngleIndicator", null);
            var segmented = Make<AngleIndicatorSegmented>("Segmented", angleIndicator.transform);
            segmented.parent = Make("Ring", segmented.transform).transform;
            for (int i = 0; i < 36; i++) Make("Tick", segmented.parent);

            // The overlay canvas, in screen pixels around its centre.
            var canvas = Rect("Canvas", null, new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
            var interactor = Make<Interactor>("Interactor", null);
            interactor.laserMan = man;
            (interactor.interactionMask, interactor.hoverBuffer, interactor.cameraController) = (1 << LimbLayer, 0.2f, cameraController);
            interactor.handCursor = Rect("HandCursor", canvas);
            (interactor.handPoint, interactor.handOpen, interactor.handClosed, interactor.cameraCursor) = (Make<Image>("Point", interactor.handCursor).gameObject,
                Make<Image>("Open", interactor.handCursor).gameObject, Make<Image>("Closed", interactor.handCursor).gameObject, Make<Image>("CameraIcon", interactor.handCursor).gameObject);
            interactor.angleIndicator = angleIndicator;
            interactor.angleIndicatorSecondary = Make("Secondary", angleIndicator.transform);
            interactor.angleIndicatorLimitMin = Make("LimitMin", angleIndicator.transform);
            interactor.angleIndicatorLimitMax = Make("LimitMax", angleIndicator.transform);
            interactor.angleIndicatorSegmented = segmented;
            interactor.introDirector = Make<PlayableDirector>("IntroTimeline", null);
            interactor.introDirector.duration = 3;
            interactor.endDirector = Make<PlayableDirector>("EndTimeline", null);
            interactor.endDirector.duration = 4;
            interactor.tutorialPopIns = new[] { "TutorialDrag", "TutorialCamera" }.Select(n => Hidden(Make<TutorialPopIn>(n, canvas).gameObject).GetComponent<TutorialPopIn>()).ToArray();
            interactor.timer = Make<TextMeshProUGUI>("Timer", canvas);
            interactor.screenFade = Make<Image>("ScreenFade", canvas);
            interactor.screenFade.color = new Color(0, 0, 0, 0);
            (interactor.fadeOutDelay, interactor.fadeOutTime, interactor.blackoutTime, interactor.fadeInTime) = (0.5f, 1, 1, 1);
            interactor.turnAroundPoint = turnAroundPoint;
            interactor.statue = statue;
            interactor.creditsRoll = Make<CreditsRoll>("Credits", canvas);
            interactor.creditsRoll.container = Rect("CreditsContainer", interactor.creditsRoll.transform);
            interactor.creditsRoll.rollSpeed = 400;
            (interactor.fadeOutDelayEnd, interactor.blackoutTimeEnd, interactor.creditsDelay, interactor.endButtonsDelay) = (1, 1, 1, 1);
            interactor.endButtonsCG = Make<CanvasGroup>("EndButtons", canvas);
            (interactor.endButtonsCG.alpha, interactor.endButtonsCG.interactable, interactor.endButtonsCG.blocksRaycasts) = (0, false, false);
            interactor.endRestartButton = Make<Button>("Restart", interactor.endButtonsCG.transform);
            interactor.endQuitButton = Make<Button>("Quit", interactor.endButtonsCG.transform);
            interactor.timeText = Make<TextMeshProUGUI>("TimeText", interactor.endButtonsCG.transform);
            // Input stays frozen until the start screen is left.
            interactor.isFrozen = true;

            var startScreen = Make<StartScreen>("StartScreen", canvas);
            startScreen.panel = Make("StartPanel", startScreen.transform);
            startScreen.startButton = Make<Button>("Start", startScreen.panel.transform);

            var settings = Make<SettingsScreen>("SettingsScreen", canvas);
            settings.panel = Make("SettingsPanel", settings.transform);
            settings.sensitivitySlider = Make<Slider>("Sensitivity", settings.panel.transform);
            settings.invertCamXToggle = Make<Toggle>("InvertX", settings.panel.transform);
            settings.invertCamYToggle = Make<Toggle>("InvertY", settings.panel.transform);
        }
    }
}
