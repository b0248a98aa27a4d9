// Stand-in for Godot 3.5's own C# API: Timer, Tween, SceneTreeTween, AnimationPlayer.
// Written from its callers and Godot's documented behaviour; no engine source. They run on the frame clock: when an
// entry's time is up its property takes the final value and its callback runs; there are no in-between values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public class Timer : Node
    {
        [NonSerialized] private float timeLeft = -1;

        public float WaitTime { get; set; } = 1;

        public bool OneShot { get; set; }

        public bool Autostart { get; set; }

        public void Start(float timeSec = -1)
        {
            if (timeSec > 0)
                WaitTime = timeSec;
            timeLeft = WaitTime;
        }

        public void Stop() => timeLeft = -1;

        public bool IsStopped() => timeLeft < 0;

        internal override void ReadyInternal()
        {
            if (Autostart)
                Start();
        }

        internal override void ProcessInternal(float delta)
        {
            if (IsStopped())
                return;
            timeLeft -= delta;
            if (timeLeft <= 0)
            {
                timeLeft = OneShot ? -1 : WaitTime;
                EmitSignal("timeout");
            }
        }
    }

    internal static class Properties
    {
        // A Godot property path such as "rect_position:y" names RectPosition.y.
        internal static void Set(Object target, string path, object value)
        {
            var parts = path.Split(':');
            string name = string.Concat(parts[0].Split('_').Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));
            var property = target.GetType().GetProperty(name);
            if (parts.Length == 1)
            {
                property.SetValue(target, Object.ConvertTo(value, property.PropertyType));
                return;
            }
            object boxed = property.GetValue(target);
            var field = property.PropertyType.GetField(parts[1]);
            field.SetValue(boxed, Object.ConvertTo(value, field.FieldType));
            property.SetValue(target, boxed);
        }
    }

    public class Tween : Node
    {
        public enum TransitionType
        {
            Linear = 0,
        }

        public enum EaseType
        {
            InOut = 2,
        }

        private class Entry
        {
            public float TimeLeft;
            public Action Finish;
        }

        [NonSerialized] private readonly List<Entry> entries = new List<Entry>();
        [NonSerialized] private bool active;

        public bool InterpolateProperty(Object @object, NodePath property, object initialVal, object finalVal, float duration,
            TransitionType transType = TransitionType.Linear, EaseType easeType = EaseType.InOut, float delay = 0)
        {
            // This stub ignores initialVal, and the property keeps its own value until the end.
            // Godot would set it to initialVal once the delay has passed.
            entries.Add(new Entry { TimeLeft = delay + duration, Finish = () => Properties.Set(@object, property, finalVal) });
            return true;
        }

        public bool InterpolateDeferredCallback(Object @object, float duration, string callback)
        {
            entries.Add(new Entry { TimeLeft = duration, Finish = () => @object.CallDeferred(callback) });
            return true;
        }

        public bool Start()
        {
            active = true;
            return true;
        }

        public bool IsActive() => active;

        internal override void ProcessInternal(float delta)
        {
            if (!active)
                return;
            foreach (var entry in entries.ToArray())
            {
                entry.TimeLeft -= delta;
                if (entry.TimeLeft <= 0)
                {
                    entries.Remove(entry);
                    entry.Finish();
                }
            }
            active = entries.Count > 0;
        }
    }

    public class PropertyTweener : Reference
    {
        internal float Duration;
        internal Action Finish;
    }

    public class SceneTreeTween : Reference
    {
        private readonly Node boundNode;
        private readonly Queue<PropertyTweener> steps = new Queue<PropertyTweener>();
        private bool stopped;
        private float elapsed;

        internal SceneTreeTween(Node boundNode)
        {
            this.boundNode = boundNode;
        }

        public PropertyTweener TweenProperty(Object @object, NodePath property, object finalVal, float duration)
        {
            var step = new PropertyTweener { Duration = duration, Finish = () => Properties.Set(@object, property, finalVal) };
            steps.Enqueue(step);
            return step;
        }

        public void Stop() => stopped = true;

        // Steps run one after another; false once the tween is done or its node is gone.
        internal bool Step(float delta)
        {
            if (stopped || !IsInstanceValid(boundNode))
                return false;
            elapsed += delta;
            while (steps.Count > 0 && elapsed >= steps.Peek().Duration)
            {
                var step = steps.Dequeue();
                elapsed -= step.Duration;
                step.Finish();
            }
            return steps.Count > 0;
        }
    }

    public class AnimationPlayer : Node
    {
        [NonSerialized] private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
        [NonSerialized] private float position;
        private string assigned = "";

        public float PlaybackSpeed { get; set; } = 1;

        public string CurrentAnimation { get; private set; } = "";

        public Animation GetAnimation(string name)
        {
            // An unknown name gets a new empty Animation in this stub. Godot reports an error and
            // returns null.
            if (!animations.TryGetValue(name, out var animation))
                animations[name] = animation = new Animation();
            return animation;
        }

        // Playing the clip that is already playing carries on with it, as in Godot.
        public void Play(string name = "", float customBlend = -1, float customSpeed = 1, bool fromEnd = false)
        {
            // This stub ignores customBlend, customSpeed and fromEnd. Godot scales the clip's
            // speed by customSpeed, and with fromEnd it starts the clip at its end.
            if (name == "")
                name = assigned;
            if (name == CurrentAnimation)
                return;
            assigned = CurrentAnimation = name;
            position = 0;
        }

        internal override void ProcessInternal(float delta)
        {
            if (CurrentAnimation == "")
                return;
            var animation = GetAnimation(CurrentAnimation);
            position += delta * PlaybackSpeed;
            if (position < animation.Length)
                return;
            if (animation.Loop)
            {
                position %= animation.Length;
                return;
            }
            string finished = CurrentAnimation;
            CurrentAnimation = "";
            EmitSignal("animation_finished", finished);
        }
    }
}
