/*
 * Plays the game through xUnit facts, each on a freshly started game. The helpers turn intents
 * such as pointing at a limb or grabbing it into text commands for Game.Run, such as "mouse 10 -5"
 * or "wait 0.1". The tests then read state from Interactor.i, its figure and other singletons, and
 * some private fields through Game.Private or reflection. Console output is captured to check the
 * sounds and messages the game prints. Console.SetOut and these singletons are process-wide, so
 * tests running at the same time would mix each other's state, and parallel runs are turned off
 * for the assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LaserMan.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LaserMan.Tests
{
    /// <summary>Each test launches the game afresh and plays it with the example's commands.</summary>
    public class GameTests
    {
        /// <summary>
        /// xUnit builds a new GameTests for every fact, so this constructor gives each test its own
        /// launch of the game.
        /// </summary>
        public GameTests() => Game.Start();

        static Interactor I => Interactor.i;
        static Man Man => Interactor.i.laserMan;
        static Transform Root => Man.root;
        static Transform Rig => I.cameraController.transform;
        static Vector2 HandCursor => I.handCursor.position;
        /// <summary>
        /// Single throws unless exactly one drag target has the name, so a renamed or duplicated
        /// limb fails here.
        /// </summary>
        static DragTarget Limb(string name) => Man.dragTargets.Single(t => t.name == name);
        /// <summary>
        /// The world point of the limb's sphere collider centre, which Point aims the cursor at so
        /// the ray falls on that collider.
        /// </summary>
        static Vector3 Centre(Component limb) => limb.transform.TransformPoint(limb.GetComponent<SphereCollider>().center);
        /// <summary>
        /// The name of the single active cursor icon: "Point", "Open", "Closed" or "CameraIcon" in
        /// the tests below. It is null when none is active, and SingleOrDefault throws if two are.
        /// </summary>
        static string Icon => new[] { I.handPoint, I.handOpen, I.handClosed, I.cameraCursor }.SingleOrDefault(g => g.activeSelf)?.name;
        /// <summary>
        /// Strips anything in angle brackets, so the tests compare only the shown time, such as
        /// "1:15.432".
        /// </summary>
        static string Timer => Regex.Replace(I.timer.text, "<[^>]*>", "");
        /// <summary>
        /// Private fields are named as strings here, so renaming gameTimer or activeDragTarget
        /// breaks these only when the tests run.
        /// </summary>
        static float GameTimer => Game.Private<float>(I, "gameTimer");
        static DragTarget Held => Game.Private<DragTarget>(I, "activeDragTarget");
        /// <summary>
        /// If the field is renamed, GetField returns null and SetValue throws
        /// NullReferenceException.
        /// </summary>
        static void SetTimer(float seconds) => typeof(Interactor).GetField("gameTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(I, seconds);

        static void Play(params string[] lines)
        {
            foreach (var line in lines) Game.Run(line);
        }

        static string Output(Action act)
        {
            // Console.SetOut swaps the process-wide writer, so everything printed while act runs
            // lands in this StringWriter.
            var output = new StringWriter();
            Console.SetOut(output);
            act();
            // A new auto-flushing writer on standard output replaces the capture, so later prints
            // show at once.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            return output.ToString();
        }

        /// <summary>Past the start screen and the intro, with or without the wind.</summary>
        static void Begin(bool windy = true)
        {
            // The first Escape leaves the intro running and the second ends it, as the intro test
            // below shows. The 0.1 s wait lets that end take effect before isWindy is set.
            Play("click Start", "tap Escape", "tap Escape", "wait 0.1");
            Man.isWindy = windy;
        }

        /// <summary>Moves the hand cursor over a point in the world; the ray is cast the next frame.</summary>
        static void Point(Vector3 world)
        {
            // Takes the screen-pixel gap from the cursor to the point and divides it by the
            // sensitivity, so the mouse command lands the cursor on the point. With 6 pixels per
            // unit, a gap of (60, -30) becomes "mouse 10 -5"; the test below shows mouse 10 -5
            // moving the cursor by that much.
            Vector2 delta = ((Vector2)Camera.main.WorldToScreenPoint(world) - HandCursor) / I.CursorSensitivity;
            // Invariant formatting keeps a dot as the decimal point in any culture. The wait gives
            // the ray the next frame.
            Play(FormattableString.Invariant($"mouse {delta.x} {delta.y}"), "wait 0.04");
        }

        static void Grab(DragTarget limb)
        {
            Point(Centre(limb));
            Play("press left", "wait 0.02");
        }

        [Fact]
        public void StartScreenHoldsTheGameUntilStartIsClicked()
        {
            // Before Start is clicked, moving, right-dragging and waiting change nothing. The
            // timer stays at zero, the cursor stays at (960, 540) and the rig stays unturned.
            Play("wait 1", "mouse 20 20", "press right", "mouse 20 20", "wait 0.1", "release right");
            Assert.Equal("0:00.000", Timer);
            Assert.Equal(new Vector2(960, 540), HandCursor);
            Assert.Equal(Vector3.zero, Rig.localEulerAngles);

            // After half a second of intro, the game is frozen, the cursor hidden and locked and
            // the hand cursor off. The director's time has counted the same 0.5 s.
            Play("click Start", "wait 0.5");
            Assert.True(StartScreen.i.hasStarted && !StartScreen.i.panel.activeSelf);
            Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked);
            Assert.True(I.isInIntro && I.isFrozen && !I.handCursor.gameObject.activeSelf);
            Assert.Equal(0.5, I.introDirector.time, 2);
        }

        [Fact]
        public void IntroEndsAtItsDirectorsEndOrOnTheSecondEscape()
        {
            // One second in, the first Escape doesn't end the intro; only the second does. The
            // game then unfreezes and shows every tutorial pop-in.
            Play("click Start", "wait 1", "tap Escape", "wait 0.1");
            Assert.True(I.isInIntro);
            Play("tap Escape", "wait 0.1");
            Assert.False(I.isInIntro || I.isFrozen);
            Assert.All(I.tutorialPopIns, popIn => Assert.True(popIn.gameObject.activeSelf));
            Assert.True(I.handCursor.gameObject.activeSelf);
            // About 0.1 s: only the wait after the intro counts, not the second spent in it.
            Assert.InRange(GameTimer, 0.09f, 0.11f);
        }

        [Fact]
        public void TimerCountsAfterTheIntroAlsoWithTheSettingsOpen()
        {
            Play("click Start", "wait 1");
            Assert.Equal(0, GameTimer);
            // Two Escapes end the intro and the third opens the settings. The timer keeps counting
            // through the 1 s wait anyway.
            Play("tap Escape", "tap Escape", "tap Escape", "wait 1");
            Assert.True(SettingsScreen.i.isOpen);
            Assert.InRange(GameTimer, 1, 1.05f);

            // The timer is set one frame short of 75.4321 s, so the single Frame brings it there.
            // That is 1 minute 15, shown with three decimals as 1:15.432.
            SetTimer(75.4321f - PlayerLoop.FrameTime);
            PlayerLoop.Frame();
            Assert.Equal("1:15.432", Timer);
        }

        [Fact]
        public void SettingsOpenOnEscapeAndSetWhatTheCursorAndCameraUse()
        {
            Begin();
            // While the settings are open, the system cursor is shown and free, and neither the
            // mouse nor a right drag moves the hand cursor or the camera.
            Play("tap Escape");
            Assert.True(SettingsScreen.i.isOpen && Cursor.visible && Cursor.lockState == CursorLockMode.None);
            Vector2 before = HandCursor;
            Play("mouse 30 30", "press right", "mouse 30 30", "wait 0.1", "release right");
            Assert.Equal(before, HandCursor);
            Assert.Equal(Vector3.zero, Rig.localEulerAngles);

            Play("set Sensitivity 2", "set InvertX true", "set InvertY true", "tap Escape", "mouse 10 0", "wait 0.02");
            Assert.False(SettingsScreen.i.isOpen || Cursor.visible || Cursor.lockState != CursorLockMode.Locked);
            Assert.True(SettingsScreen.i.invertCamX && SettingsScreen.i.invertCamY);
            // With Sensitivity 2, mouse 10 moves the cursor 120 pixels, twice the 60 seen at the
            // default. Inverting X flips only the camera, so the cursor still goes right.
            Assert.Equal(before.x + 120, HandCursor.x, 2);
        }

        [Fact]
        public void SoundsPlayAtTheGivenVolumeOrTheirOwn()
        {
            var output = Output(() =>
            {
                // A given volume is used as is and no volume gives 1. For Shock Mouth, -1 gives
                // 0.6 rather than -1.
                SoundManager.i.PlaySound("Shock", 0.25f);
                SoundManager.i.PlaySound("CaseSmash");
                SoundManager.i.PlaySound("Shock Mouth", -1);
            });
            Assert.Equal(new[] { "sound: Shock at 0.25", "sound: CaseSmash at 1", "sound: Shock Mouth at 0.6" }, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void HandCursorMovesWithTheMouseInsideTheScreenAndShowsWhatItDoes()
        {
            Begin(false);
            // Starting from the centre at 6 pixels per unit: (960 + 60, 540 - 30) = (1020, 510).
            Play("mouse 10 -5", "wait 0.02");
            Assert.Equal(new Vector2(1020, 510), HandCursor);
            Assert.Equal("Point", Icon);
            // A large move clamps at the screen's corner, (0, 1080).
            Play("mouse -1000 1000", "wait 0.02");
            Assert.Equal(new Vector2(0, 1080), HandCursor);

            // Over a limb the icon opens, pressing left closes it, and pressing right as well
            // switches to the camera icon.
            Point(Centre(Limb("ThighR")));
            Assert.Equal("Open", Icon);
            Play("press left", "wait 0.02");
            Assert.Equal("Closed", Icon);
            Play("press right", "wait 0.02");
            Assert.Equal("CameraIcon", Icon);
        }

        [Fact]
        public void HoverShowsTheBoneUntilTheBufferRunsOut()
        {
            Begin(false);
            // After the cursor moves 360 pixels off the arm, its bone is still shown 0.1 s later
            // and hidden 0.2 s after that.
            var arm = Limb("UpperArmR");
            Point(Centre(arm));
            Assert.True(arm.boneMesh.activeSelf);
            Play("mouse 0 -60", "wait 0.1");
            Assert.True(arm.boneMesh.activeSelf);
            Play("wait 0.2");
            Assert.False(arm.boneMesh.activeSelf);
        }

        [Fact]
        public void DragTurnsTheHeldLimbWithinItsLimits()
        {
            Begin(false);
            var arm = Limb("LowerArmR");
            Grab(arm);
            Assert.True(Held == arm && !arm.boneMesh.activeSelf);

            // The lower arm starts at 0, one end of its range, so pulling this way leaves it
            // there.
            Play("mouse 0 -100", "wait 0.02");
            Assert.Equal(0, arm.currentRotation);
            // For this limb each unit turns it two degrees the other way: +20 gives -40, a change
            // of 40.
            Play("mouse 0 20", "wait 0.1");
            Assert.Equal(-40, arm.currentRotation, 2);
            Assert.Equal(40, arm.GetDeltaRotation(), 1);
            // Another +100 would reach -240, but the limb stops at its limit, -140.
            Play("mouse 0 100", "wait 0.02");
            Assert.Equal(-140, arm.currentRotation);

            // Released while still hovered, the limb shows its bone again. After left and then
            // right are pressed, nothing is held.
            Play("release left", "wait 0.02");
            Assert.True(Held == null && arm.boneMesh.activeSelf);
            Play("press left", "wait 0.02", "press right", "wait 0.02");
            Assert.Null(Held);
        }

        [Fact]
        public void AngleIndicatorShowsTheHeldLimbsArc()
        {
            Begin(false);
            var arm = Limb("LowerArmR");
            Grab(arm);
            Play("mouse 0 20", "wait 0.1");
            // The indicator sits on the held limb's pivot. At -40, 16 of the first 36 ticks are
            // on, the secondary arc is at 130, and both limit markers show.
            Assert.True(I.angleIndicator.activeSelf && (I.angleIndicator.transform.position - arm.transform.position).magnitude < 1e-4f);
            int Ticks() => Enumerable.Range(0, 36).Count(i => I.angleIndicatorSegmented.parent.GetChild(i).gameObject.activeSelf);
            Assert.Equal(16, Ticks());
            Assert.Equal(130, I.angleIndicatorSecondary.transform.localEulerAngles.z, 1);
            Assert.True(I.angleIndicatorLimitMin.activeSelf && I.angleIndicatorLimitMax.activeSelf);

            Play("release left", "wait 0.02");
            Assert.False(I.angleIndicator.activeSelf);
            var upperArm = Limb("UpperArmL");
            Grab(upperArm);
            Play("mouse 0 -200", "wait 0.02");
            // Here -200 gives -400, past a full turn. This arm has no limits, so all 36 ticks show
            // and neither limit marker does.
            Assert.Equal(-400, upperArm.currentRotation, 1);
            Assert.Equal(36, Ticks());
            Assert.False(I.angleIndicatorLimitMin.activeSelf || I.angleIndicatorLimitMax.activeSelf);
        }

        [Fact]
        public void CameraLooksWithTheRightButton()
        {
            Begin();
            // Each unit turns the rig 0.8 degrees, so mouse 10 gives yaw 8. A vertical 100 would
            // give 80, but pitch stops at 340, which is -20. Then 500 and -200 give yaw 408, shown
            // as 48, and pitch is clamped at 40.
            Play("press right", "mouse 10 0", "wait 0.02");
            Assert.Equal(8, Rig.localEulerAngles.y, 2);
            Play("mouse 0 100", "wait 0.02");
            Assert.Equal(340, Rig.localEulerAngles.x, 2);
            Play("mouse 500 -200", "wait 0.02");
            Assert.Equal(40, Rig.localEulerAngles.x, 2);
            Assert.Equal(48, Rig.localEulerAngles.y, 2);

            // Inverted, mouse 10 10 takes yaw back 8 to 40 and pushes pitch against its 40 clamp.
            // Once frozen, the rig doesn't turn at all.
            SettingsScreen.i.invertCamX = SettingsScreen.i.invertCamY = true;
            Play("mouse 10 10", "wait 0.02");
            Assert.Equal(40, Rig.localEulerAngles.y, 2);
            Assert.Equal(40, Rig.localEulerAngles.x, 2);
            I.Freeze();
            Play("mouse 10 0", "wait 0.02");
            Assert.Equal(40, Rig.localEulerAngles.y, 2);
        }

        [Fact]
        public void CameraFollowsTheFigureAfterTheIntro()
        {
            // During the intro the rig waits at (0, 1.2, 0). Afterwards it trails the root by 0.05
            // to 0.6 along x at height 1.2, until ResetCamera snaps it back.
            Play("click Start", "wait 1");
            Assert.Equal(new Vector3(0, 1.2f, 0), Rig.position);
            Play("tap Escape", "tap Escape", "wait 2");
            Assert.InRange(Root.position.x - Rig.position.x, 0.05f, 0.6f);
            Assert.Equal(1.2f, Rig.position.y, 3);

            I.cameraController.ResetCamera();
            Assert.Equal(new Vector3(0, 1.2f, 0), Rig.position);
        }

        [Fact]
        public void TutorialHidesAfterMoreThanThreeClicksOfEachAndFortySeconds()
        {
            Begin(false);
            // Four right taps and three left taps, even after 40 s, leave the pop-ins up. The
            // fourth left tap hides them all.
            Point(Centre(Limb("ThighR")));
            for (int i = 0; i < 4; i++) Play("tap right", "wait 0.02");
            for (int i = 0; i < 3; i++) Play("tap left", "wait 0.02");
            Play("wait 40");
            Assert.True(I.tutorialPopIns[0].gameObject.activeSelf);
            Play("tap left", "wait 0.02");
            Assert.All(I.tutorialPopIns, popIn => Assert.False(popIn.gameObject.activeSelf));
        }

        [Fact]
        public void LaserShocksTheFigureWhenALimbBlocksItsBeam()
        {
            Begin(false);
            // With nothing blocking it, the beam stretches 17.9 units along local z.
            var laser = UnityEngine.Object.FindObjectsOfType<Laser>().Single();
            Assert.Equal(17.9f, laser.beamTransform.localScale.z, 3);
            var forearm = Limb("LowerArmR");
            Grab(Limb("UpperArmR"));
            // The first two moves keep the forearm out of the beam and the third puts it in. The
            // beam then hits the forearm one sphere radius from its centre.
            Assert.DoesNotContain("BEEP", Output(() => Play("mouse 0 45", "wait 0.2", "mouse 45 0", "wait 0.2")));
            Play("mouse 0 45", "wait 0.02");
            Assert.Contains("BEEP! BEEP! BEEP! LowerArmR", Output(() => Play("wait 0.4")));
            Assert.Equal(forearm.GetComponent<SphereCollider>().radius, (laser.beamHitTransform.position - Centre(forearm)).magnitude, 2);

            // Half a second later the figure is shocked: the beam is off and the lightning ends at
            // the root. Two seconds later the beam is back and the laser is armed.
            Play("wait 0.5");
            Assert.True(Man.isElectrocuted && laser.lightnings[0].activeSelf);
            Assert.False(laser.beamTransform.gameObject.activeSelf || laser.beamHitTransform.gameObject.activeSelf);
            Assert.True((Root.position - laser.lightningEnds[0].position).magnitude < 1e-4f);
            Play("wait 2");
            Assert.True(laser.beamTransform.gameObject.activeSelf && laser.beamHitTransform.gameObject.activeSelf && Game.Private<bool>(laser, "isArmed"));
        }

        [Fact]
        public void ShockKicksEveryLimbThenResetsOnlyTheHead()
        {
            Begin(false);
            // The laser is off, so only the direct Electrocute calls shock the figure.
            GameObject.Find("Laser").SetActive(false);
            float x = Root.position.x;
            var sounds = Output(Man.Electrocute);
            Assert.Contains("sound: Shock at 0.8", sounds);
            Assert.Contains("sound: Shock Mouth at 0.6", sounds);
            Play("wait 1");
            Man.Electrocute();
            Play("wait 1");
            // One second after the second shock, every limb sits off zero yet within its limits,
            // with ±1e4 as a loose bound for unlimited ones. The root has moved over 0.5 along x.
            Assert.True(Man.isElectrocuted);
            Assert.All(Man.dragTargets, limb => Assert.NotEqual(0, limb.currentRotation));
            Assert.All(Man.dragTargets, limb => Assert.InRange(limb.currentRotation, limb.unlimited ? -1e4f : limb.minRotation, limb.unlimited ? 1e4f : limb.maxRotation));
            Assert.True(Root.position.x > x + 0.5f);
            // 0.6 s later the shock is over: the head is back at 0, but the thigh keeps its angle.
            Play("wait 0.6");
            Assert.False(Man.isElectrocuted);
            Assert.Equal(0, Man.headTarget.currentRotation);
            Assert.NotEqual(0, Limb("ThighR").currentRotation);
        }

        [Fact]
        public void WindPushesTheFigureAlongXAndBackWithTheStatue()
        {
            Begin(false);
            var body = Root.GetComponent<Rigidbody>();
            // Zeroing the velocity lets the root hold its x without wind. With wind it speeds
            // toward +x, and after GetStatue toward -x.
            body.velocity = Vector3.zero;
            float x = Root.position.x;
            Play("wait 0.5");
            Assert.Equal(x, Root.position.x, 3);
            Man.isWindy = true;
            Play("wait 1");
            Assert.True(body.velocity.x > 0.5f && Root.position.x > x);
            Man.GetStatue();
            Play("wait 2");
            Assert.True(body.velocity.x < -0.5f);
        }

        [Fact]
        public void LimbsHittingSomethingPlayBodyHitLouderWithSpeedUnlessMuted()
        {
            Begin(false);
            var body = Root.GetComponent<Rigidbody>();
            // While muted, a fall at 5 units per second plays no BodyHit.
            Man.SetBodySoundsMuted(true);
            body.velocity = new Vector3(0, -5, 0);
            Assert.DoesNotContain("BodyHit", Output(() => Play("wait 0.1")));

            Root.position = new Vector3(Root.position.x, 1.5f, 0);
            Man.SetBodySoundsMuted(false);
            body.velocity = new Vector3(0, -5, 0);
            // Volumes are parsed with the invariant culture to match the printed dot.
            var hits = Regex.Matches(Output(() => Play("wait 0.2")), @"sound: BodyHit at ([\d.]+)");
            float[] volumes = hits.Select(hit => float.Parse(hit.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // The shins hit first, faster than the thighs after the root's drag has slowed it.
            Assert.Equal(4, volumes.Length);
            Assert.InRange(volumes[0], 0.2f, 0.22f);
            Assert.True(volumes[0] > volumes[3]);
        }

        [Fact]
        public void WindParticlesStreakPastTheFigureWhileTheWindBlows()
        {
            Begin();
            var particle = UnityEngine.Object.FindObjectsOfType<WindParticle>().First();
            // The particle starts within its y and z bounds. With wind it moves 1 unit in 0.1 s,
            // 10 per second, and stays within ±10 in x; without wind it stops.
            Assert.InRange(particle.transform.position.y, particle.minY, particle.maxY);
            Assert.InRange(particle.transform.position.z, particle.minZ, particle.maxZ);
            Assert.Equal(particle.width, particle.trail.widthMultiplier);
            Play("wait 1.6");
            float x = particle.transform.position.x;
            Play("wait 0.1");
            Assert.InRange(particle.transform.position.x, -10, 10);
            Assert.Equal(x + 1, particle.transform.position.x, 3);

            Man.isWindy = false;
            Play("wait 0.1");
            x = particle.transform.position.x;
            Play("wait 1");
            Assert.Equal(x, particle.transform.position.x);
        }

        [Fact]
        public void EyesLookAtTheStatueThenAtTheEnd()
        {
            Begin(false);
            // Before the statue the eyes sit at z 30, and after GetStatue at 330, that is -30.
            Assert.All(Man.eyeballs, eye => Assert.Equal(30, eye.transform.localEulerAngles.z, 2));
            Man.GetStatue();
            Play("wait 0.1");
            Assert.All(Man.eyeballs, eye => Assert.Equal(330, eye.transform.localEulerAngles.z, 2));

            // A target within the clamp range is looked at steadily, not every other frame.
            Man.endTarget.position = Man.headTarget.transform.TransformPoint(new Vector3(0, -50, 0));
            Play("wait 0.1");
            // Adding 180 maps angles near 0 and near 360 both to about 180. This checks the eyes
            // stay within a degree of z 0, and again on the next frame.
            Assert.All(Man.eyeballs, eye => Assert.InRange((eye.transform.localEulerAngles.z + 180) % 360, 179, 181));
            Play("wait 0.02");
            Assert.All(Man.eyeballs, eye => Assert.InRange((eye.transform.localEulerAngles.z + 180) % 360, 179, 181));
        }

        [Fact]
        public void CaseSmashesAndTheFigureTurnsAroundWithTheStatue()
        {
            Begin(false);
            var brokenCase = GameObject.Find("Case").GetComponent<Case>().brokenCase;
            // At x 7.2 the root reaches the case within one frame. The case goes off, so the later
            // Find may give null, which ?. turns into false.
            Root.position = new Vector3(7.2f, 1.1f, 0);
            Assert.Contains("sound: CaseSmash at 1", Output(() => Play("wait 0.02")));
            Assert.False(GameObject.Find("Case")?.activeSelf ?? false);
            Assert.True(brokenCase.activeSelf && I.isFrozen);

            // After 1.6 s each shard is loose and flies away from its parent's origin. The root is
            // at x 8.5 and turned 180 degrees. The freeze ends 1.1 s later, and the fade clears a
            // second after that.
            Play("wait 1.6");
            foreach (var shard in brokenCase.transform.GetComponentsInChildren<GlassShard>())
                Assert.True(!shard.body.isKinematic && Vector3.Dot(shard.body.velocity, shard.transform.localPosition) > 0);
            Assert.Equal(1, I.screenFade.color.a);
            Assert.True(Man.hasStatue && Man.statueObject.activeSelf);
            Assert.False(I.statue.activeSelf);
            Assert.True((Root.position - new Vector3(8.5f, 1.1f, 0)).magnitude < 1e-4f);
            Assert.Equal(180, Root.rotation.eulerAngles.y, 2);
            Play("wait 1.1");
            Assert.False(I.isFrozen);
            Play("wait 1");
            Assert.Equal(0, I.screenFade.color.a);
        }

        [Fact]
        public void EndRollsTheCreditsOnceTheFigureBringsTheStatue()
        {
            Begin(false);
            // Reaching x -3.2 without the statue doesn't end the game.
            Root.position = new Vector3(-3.2f, 1.1f, 0);
            Play("wait 0.1");
            Assert.False(I.endTriggered);

            // The root is moved back to 0 first because the physics step sends OnTriggerEnter only
            // for pairs that weren't touching on the step before. Without that, the later move to
            // -3.2 wouldn't count as a new contact.
            Root.position = new Vector3(0, 1.1f, 0);
            Man.GetStatue();
            // 75.4321 s is shown as 1 minute and 15 seconds, without the fraction.
            SetTimer(75.4321f);
            Play("wait 0.1");
            Root.position = new Vector3(-3.2f, 1.1f, 0);
            Play("wait 0.02");
            Assert.True(I.endTriggered);
            Assert.False(I.handCursor.gameObject.activeSelf);
            Assert.Equal("1 minutes and 15 seconds.", I.timeText.text);
            // 2.1 s after the end the screen is faded and every body is kinematic with the root at
            // height 1.1. Two seconds later the fade has cleared and the end director has begun.
            Play("wait 2.1");
            Assert.Equal(1, I.screenFade.color.a);
            Assert.True(Man.hasStatue && Man.rigidbodies.All(body => body.isKinematic));
            Assert.Equal(1.1f, Root.position.y, 3);
            Assert.All(I.tutorialPopIns, popIn => Assert.False(popIn.gameObject.activeSelf));
            Play("wait 2");
            Assert.Equal(0, I.screenFade.color.a);
            Assert.True(I.endDirector.time > 0);

            Play("wait 1.1");
            float y = I.creditsRoll.container.anchoredPosition.y;
            // With Escape held for 0.25 s of the 0.75 s, the credits rise about 700 units. The end
            // buttons stay inert and the cursor hidden until 2 s later.
            Play("wait 0.5", "press Escape", "wait 0.25", "release Escape");
            Assert.InRange(I.creditsRoll.container.anchoredPosition.y - y, 690, 710);
            Assert.False(I.endButtonsCG.interactable || Cursor.visible);
            Play("wait 2");
            Assert.True(I.endButtonsCG.interactable && I.endButtonsCG.blocksRaycasts && Cursor.visible);
            Assert.Equal(1, I.endButtonsCG.alpha);
        }

        [Fact]
        public void RestartLoadsTheSceneAfreshAndQuitEndsTheProgram()
        {
            Begin();
            var before = I;
            // Restart before the end is refused with a printed message.
            Assert.Contains("cannot click Restart", Output(() => Play("click Restart")));
            I.EndGame();
            Play("wait 12", "click Restart", "wait 0.1");
            Assert.NotSame(before, I);
            Assert.False(StartScreen.i.hasStarted || I.endTriggered);
            Assert.True(StartScreen.i.panel.activeSelf);

            I.EndGame();
            Play("wait 12", "click Quit");
            Assert.True(Application.hasQuit);
        }
    }
}
