using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LaserMan.Example
{
    /// <summary>
    /// Unity's part for the example and the tests: loads the scene and plays the player's input,
    /// one command a line, at 60 frames a second.
    /// </summary>
    public static class Game
    {
        public static void Start()
        {
            PlayerLoop.Launch();
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            SceneManager.Register("Main", Scene.Build);
            SceneManager.LoadScene("Main");
            PlayerLoop.Frame();
        }

        static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
        static KeyCode Key(string name) => name == "left" ? KeyCode.Mouse0 : name == "right" ? KeyCode.Mouse1 : Enum.Parse<KeyCode>(name);

        public static void Run(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            switch (words[0])
            {
                case "mouse": Input.MoveMouse(Number(words[1]), Number(words[2])); break;
                case "press": Input.Press(Key(words[1])); break;
                case "release": Input.Release(Key(words[1])); break;
                case "tap":
                    Input.Press(Key(words[1]));
                    PlayerLoop.Frame();
                    Input.Release(Key(words[1]));
                    break;
                case "click": Click(words[1]); break;
                case "set": Set(words[1], words[2]); break;
                case "wait": PlayerLoop.Run(Number(words[1])); break;
                case "show": Show(); break;
                default: Console.WriteLine($"unknown command: {line}"); break;
            }
        }

        /// <summary>A button hidden, or in a canvas group that lets no click through, can't be clicked.</summary>
        static void Click(string name)
        {
            var button = GameObject.Find(name)?.GetComponent<Button>();
            var group = button?.GetComponentInParent<CanvasGroup>();
            if (button == null || (group != null && (!group.interactable || !group.blocksRaycasts))) Console.WriteLine($"cannot click {name}");
            else button.onClick.Invoke();
        }

        static void Set(string name, string value)
        {
            var control = GameObject.Find(name);
            if (control?.GetComponent<Slider>() is Slider slider) slider.value = Number(value);
            else if (control?.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = bool.Parse(value);
            else Console.WriteLine($"cannot set {name}");
        }

        public static T Private<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>Prints what the player would see, a name: value line each.</summary>
        public static void Show()
        {
            var interactor = Interactor.i;
            var man = interactor.laserMan;
            var icon = new[] { interactor.handPoint, interactor.handOpen, interactor.handClosed, interactor.cameraCursor }.FirstOrDefault(g => g.activeInHierarchy);
            var settings = SettingsScreen.i;
            var camera = interactor.cameraController.transform;
            Console.WriteLine($"time: {Time.time:0.00}");
            Console.WriteLine($"timer: {Regex.Replace(interactor.timer.text, "<[^>]*>", "")}");
            Console.WriteLine($"started: {StartScreen.i.hasStarted}, intro: {interactor.isInIntro}, frozen: {interactor.isFrozen}");
            Console.WriteLine($"hand cursor: {(Vector2)interactor.handCursor.position} {icon?.name ?? "hidden"}");
            Console.WriteLine($"hovered: {Private<DragTarget>(interactor, "hoveredDragTarget")?.name ?? "none"}, held: {Private<DragTarget>(interactor, "activeDragTarget")?.name ?? "none"}");
            foreach (var limb in man.dragTargets) Console.WriteLine($"limb {limb.name}: {limb.currentRotation:0.#} turned {(limb.transform.localEulerAngles.z + 180) % 360 - 180:0.#}");
            Console.WriteLine($"angle indicator: {interactor.angleIndicator.activeSelf}");
            Console.WriteLine($"camera: {camera.position} angles {camera.localEulerAngles}");
            Console.WriteLine($"figure: {man.root.position}, statue carried: {man.hasStatue}, shocked: {man.isElectrocuted}");
            foreach (var laser in UnityEngine.Object.FindObjectsOfType<Laser>())
                Console.WriteLine($"beam {laser.name}: length {laser.beamTransform.localScale.z:0.##}, shown: {laser.beamTransform.gameObject.activeSelf}, armed: {Private<bool>(laser, "isArmed")}");
            Console.WriteLine($"settings open: {settings.isOpen}, sensitivity: {settings.cursorSensitivity}, invert x: {settings.invertCamX}, invert y: {settings.invertCamY}");
            Console.WriteLine($"system cursor: {(Cursor.visible ? "visible" : "hidden")} {Cursor.lockState}");
            Console.WriteLine($"tutorial: {interactor.tutorialPopIns.Count(p => p.gameObject.activeSelf)} shown");
            Console.WriteLine($"fade: {interactor.screenFade.color.a:0.##}, credits: {interactor.creditsRoll.container.anchoredPosition.y:0}");
            Console.WriteLine($"end buttons: alpha {interactor.endButtonsCG.alpha:0.##}, clickable: {interactor.endButtonsCG.interactable}, time text: {interactor.timeText.text}");
        }
    }
}
