// Plain stand-in for the packages the game's scripts use (Unity UI, TextMeshPro, Timeline's
// PlayableDirector, Post Processing, EventSystems and DOTween), so they can run without Unity.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }

    public class UnityEvent<T>
    {
        event Action<T> listeners;
        public void AddListener(Action<T> call) => listeners += call;
        public void Invoke(T value) => listeners?.Invoke(value);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>A control whose value, when set, tells its listeners.</summary>
    public class Selectable<T> : Behaviour
    {
        T current;
        public UnityEvent<T> onValueChanged = new UnityEvent<T>();

        protected T Value
        {
            get => current;
            // Listeners hear every set, even of the value already held, and Slider applies no
            // range. Unity's Slider clamps to its range, and both it and Toggle skip the event
            // when the value is unchanged.
            set
            {
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable<float>
    {
        public float value { get => Value; set => Value = value; }
    }

    public class Toggle : Selectable<bool>
    {
        public bool isOn { get => Value; set => Value = value; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>Empty: there is no renderer.</summary>
    public class PostProcessLayer : Behaviour { }

    public class PostProcessVolume : Behaviour { }
}

namespace UnityEngine.Playables
{
    /// <summary>Plays a timeline of the given duration; it has no tracks here.</summary>
    public class PlayableDirector : Behaviour
    {
        public double time, duration;
        bool playing;
        public event Action<PlayableDirector> stopped;

        public void Play()
        {
            time = 0;
            playing = true;
        }

        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (time < duration) return;
            time = duration;
            playing = false;
            stopped?.Invoke(this);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
    }
}

namespace DG.Tweening
{
    using UnityEngine.UI;

    /// <summary>Moves a value linearly to its end over its duration, a step each frame.</summary>
    public class Tween
    {
        static List<Tween> running = new List<Tween>();
        float from, to, duration, elapsed;
        Action<float> setter;
        bool complete;

        internal Tween(float from, float to, float duration, Action<float> setter)
        {
            (this.from, this.to, this.duration, this.setter) = (from, to, duration, setter);
            running.Add(this);
        }

        public YieldInstruction WaitForCompletion() => new WaitUntil(() => complete);

        internal static void StepAll(float deltaTime)
        {
            foreach (var tween in running.ToArray())
            {
                tween.elapsed += deltaTime;
                // Progress here is linear, while DOTween eases with OutQuad by default, so real
                // fades move faster at first.
                tween.setter(Mathf.Lerp(tween.from, tween.to, tween.duration > 0 ? tween.elapsed / tween.duration : 1));
                tween.complete = tween.elapsed >= tween.duration;
                if (tween.complete) running.Remove(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOFade(this Image target, float endValue, float duration) =>
            new Tween(target.color.a, endValue, duration, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a));

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tween(target.alpha, endValue, duration, a => target.alpha = a);
    }
}
