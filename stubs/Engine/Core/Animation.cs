// Stand-in for the DreamscapeEngine's timing and animation (the maker's own engine, not in this
// repository): the task scheduler, the field animator and sprite-sheet animation.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;

namespace DreamscapeEngine.Game
{
    public interface IAnimatable
    {
        string[] AnimatableFields { get; }
        void Animate(string property, float value);
        void Animate(string property, Vector2 value);
        void Animate(string property, Vector3 value);
        void Animate(string property, Vector4 value);
    }
}

namespace DreamscapeEngine
{
    /// <summary>Runs delegates after a delay. A task scheduled as persistent survives CancelAllTasks(false), which a state change calls.</summary>
    public class TaskScheduler
    {
        public delegate void ScheduledTaskDelegate();

        private class ScheduledTask { public uint ID; public float TimeLeft; public ScheduledTaskDelegate Task; public bool Persistent; }

        private readonly List<ScheduledTask> m_tasks = new List<ScheduledTask>();
        private uint m_next_id = 1;

        public uint ScheduleTask(float seconds, ScheduledTaskDelegate task) { return ScheduleTask(seconds, task, false); }

        public uint ScheduleTask(float seconds, ScheduledTaskDelegate task, bool persistent)
        {
            lock (m_tasks)
            {
                ScheduledTask t = new ScheduledTask { ID = m_next_id++, TimeLeft = seconds, Task = task, Persistent = persistent };
                m_tasks.Add(t);
                return t.ID;
            }
        }

        public void CancelTask(uint id) { lock (m_tasks) m_tasks.RemoveAll(t => t.ID == id); }

        public void CancelAllTasks(bool includePersistent) { lock (m_tasks) m_tasks.RemoveAll(t => includePersistent || !t.Persistent); }

        /// <summary>Runs the tasks that are due. The game's loader threads schedule tasks too, hence the lock.</summary>
        public void Update(float elapsed)
        {
            ScheduledTask[] tasks;
            lock (m_tasks) tasks = m_tasks.ToArray();
            foreach (ScheduledTask t in tasks)
            {
                lock (m_tasks)
                {
                    if (!m_tasks.Contains(t)) continue;
                    t.TimeLeft -= elapsed;
                    if (t.TimeLeft > 0) continue;
                    m_tasks.Remove(t);
                }
                t.Task();
            }
        }
    }
}

namespace DreamscapeEngine.Animation
{
    /// <summary>One running animation of a named field of an IAnimatable.</summary>
    public class AnimationInstance
    {
        public delegate void AnimationFinishedDelegate();

        public uint ID;
        public IAnimatable Target;
        public string Field;
        public Vector4 From, To;
        public int Components;
        public float Duration, Time;
        public Curve Curve;
        public AnimationFinishedDelegate OnFinished;
        public bool Persistent;

        internal void Apply(float amount)
        {
            Vector4 v = Vector4.Lerp(From, To, amount);
            switch (Components)
            {
                case 1: Target.Animate(Field, v.X); break;
                case 2: Target.Animate(Field, new Vector2(v.X, v.Y)); break;
                case 3: Target.Animate(Field, new Vector3(v.X, v.Y, v.Z)); break;
                default: Target.Animate(Field, v); break;
            }
        }
    }

    /// <summary>
    /// Drives IAnimatable fields from one value to another over time, optionally along a curve. An
    /// animation started as persistent survives CancelAllAnimations(false), which a state change calls.
    /// </summary>
    public class Animator
    {
        private readonly List<AnimationInstance> m_animations = new List<AnimationInstance>();
        private uint m_next_id = 1;

        public uint Animate(IAnimatable target, string field, float from, float to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, new Vector4(from, 0, 0, 0), new Vector4(to, 0, 0, 0), 1, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Vector2 from, Vector2 to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, new Vector4(from, 0, 0), new Vector4(to, 0, 0), 2, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Vector3 from, Vector3 to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, new Vector4(from, 0), new Vector4(to, 0), 3, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Vector4 from, Vector4 to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, from, to, 4, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Color from, Color to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, from.ToVector4(), to.ToVector4(), 4, seconds, finished, curve, persistent); }

        // The forms without a start value begin at the field's current value.
        public uint Animate(IAnimatable target, string field, float to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, Current(target, field), new Vector4(to, 0, 0, 0), 1, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Vector2 to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, Current(target, field), new Vector4(to, 0, 0), 2, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Vector3 to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, Current(target, field), new Vector4(to, 0), 3, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Vector4 to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, Current(target, field), to, 4, seconds, finished, curve, persistent); }
        public uint Animate(IAnimatable target, string field, Color to, float seconds, AnimationInstance.AnimationFinishedDelegate finished = null, Curve curve = null, bool persistent = false)
        { return Start(target, field, Current(target, field), to.ToVector4(), 4, seconds, finished, curve, persistent); }

        /// <summary>The current value of a public field or property, as a Vector4.</summary>
        private static Vector4 Current(IAnimatable target, string field)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            FieldInfo f = target.GetType().GetField(field, flags);
            PropertyInfo p = f == null ? target.GetType().GetProperty(field, flags) : null;
            object value = f != null ? f.GetValue(target) : p != null ? p.GetValue(target) : null;
            switch (value)
            {
                case float x: return new Vector4(x, 0, 0, 0);
                case Vector2 v2: return new Vector4(v2, 0, 0);
                case Vector3 v3: return new Vector4(v3, 0);
                case Vector4 v4: return v4;
                case Color c: return c.ToVector4();
                default: return Vector4.Zero;
            }
        }

        private uint Start(IAnimatable target, string field, Vector4 from, Vector4 to, int components, float seconds, AnimationInstance.AnimationFinishedDelegate finished, Curve curve, bool persistent)
        {
            AnimationInstance a;
            lock (m_animations)
            {
                a = new AnimationInstance { ID = m_next_id++, Target = target, Field = field, From = from, To = to, Components = components, Duration = seconds, Curve = curve, OnFinished = finished, Persistent = persistent };
                m_animations.Add(a);
            }
            a.Apply(0);
            return a.ID;
        }

        public void CancelAnimation(uint id) { lock (m_animations) m_animations.RemoveAll(a => a.ID == id); }
        public void CancelAnimationsFor(IAnimatable target) { lock (m_animations) m_animations.RemoveAll(a => a.Target == target); }
        public void CancelAllAnimations(bool includePersistent) { lock (m_animations) m_animations.RemoveAll(a => includePersistent || !a.Persistent); }

        /// <summary>Moves every animation on. The game's loader threads start animations too, hence the lock.</summary>
        public void Update(float elapsed)
        {
            AnimationInstance[] animations;
            lock (m_animations) animations = m_animations.ToArray();
            foreach (AnimationInstance a in animations)
            {
                float t;
                lock (m_animations)
                {
                    if (!m_animations.Contains(a)) continue;
                    a.Time += elapsed;
                    t = a.Duration <= 0 ? 1 : MathHelper.Clamp(a.Time / a.Duration, 0, 1);
                    if (t >= 1) m_animations.Remove(a);
                }
                a.Apply(a.Curve != null ? a.Curve.Evaluate(t) : t);
                if (t >= 1 && a.OnFinished != null) a.OnFinished();
            }
        }
    }

    /// <summary>Plays a range of a sprite sheet's frames; the value given to SetFPS is the seconds each frame shows.</summary>
    public class DynamicSpriteSheetAnimator
    {
        private readonly DynamicSpriteSheet m_sheet;
        private int m_first, m_last, m_frame;
        private bool m_loop;
        private float m_frame_time = 1.0f / 15.0f, m_time;
        public bool IsStopped;

        public DynamicSpriteSheetAnimator(DynamicSpriteSheet sheet) { m_sheet = sheet; }

        public Texture2D Texture { get { return m_sheet.Texture; } }
        public Rectangle FrameRectangle { get { return m_sheet.SourceRectangle(m_frame); } }

        public delegate void AnimationFinishedDelegate();
        private AnimationFinishedDelegate m_finished;

        public void Play(string first, string last, bool loop) { Play(m_sheet.GetIndex(first), m_sheet.GetIndex(last), loop, null); }
        public void Play(string first, string last, bool loop, AnimationFinishedDelegate finished) { Play(m_sheet.GetIndex(first), m_sheet.GetIndex(last), loop, finished); }
        public void Play(int first, int last, bool loop) { Play(first, last, loop, null); }

        public void Play(int first, int last, bool loop, AnimationFinishedDelegate finished)
        {
            m_first = m_frame = first;
            m_last = last;
            m_loop = loop;
            m_finished = finished;
            m_time = 0;
            IsStopped = false;
        }

        public void SetFPS(float secondsPerFrame) { m_frame_time = secondsPerFrame; }
        public void GoToFrame(string frame) { m_frame = m_sheet.GetIndex(frame); m_time = 0; }
        public Rectangle GetOffsetFrame(int offset) { return m_sheet.SourceRectangle(m_first + (m_frame - m_first + offset) % (m_last - m_first + 1)); }

        public void Update(float elapsed)
        {
            if (IsStopped) return;
            m_time += elapsed;
            while (m_time >= m_frame_time && m_frame_time > 0)
            {
                m_time -= m_frame_time;
                if (m_frame < m_last) m_frame++;
                else if (m_loop) m_frame = m_first;
                else { IsStopped = true; if (m_finished != null) m_finished(); break; }
            }
        }
    }
}

namespace DreamscapeEngine.Drawing.Sprites
{
    /// <summary>
    /// A texture with named frames. The game's sprite sheets are art and not in the repository: the
    /// placeholder sheet answers every frame name, each name with its own index, all on the blank texture.
    /// </summary>
    public class DynamicSpriteSheet
    {
        private readonly List<string> m_names = new List<string>();
        public Texture2D Texture { get; private set; }

        public DynamicSpriteSheet(Texture2D texture) { Texture = texture; }

        public int GetIndex(string name)
        {
            lock (m_names)
            {
                // A numbered frame "x_07" is frame 7 of a block of its own, so a strip "x_01" to "x_70" spans 70 frames.
                int digits = 0;
                while (digits < name.Length && digits < 5 && char.IsDigit(name[name.Length - 1 - digits])) digits++;
                string key = name.Substring(0, name.Length - digits);
                int i = m_names.IndexOf(key);
                if (i < 0) { m_names.Add(key); i = m_names.Count - 1; }
                return digits == 0 ? i : 100000 * (i + 1) + int.Parse(name.Substring(key.Length));
            }
        }

        public Rectangle SourceRectangle(int index) { return Texture.Bounds; }
        public Rectangle SourceRectangle(string name) { GetIndex(name); return Texture.Bounds; }
    }
}
