// Stand-in for the DreamscapeEngine's positional sound (the maker's own engine, not in this
// repository): sounds are louder near the closest listener and panned to its side; a sound played at
// an entity follows it while it plays and stops when the entity is disposed.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using DreamscapeEngine.Game.Entities;

namespace DreamscapeEngine
{
    public class SoundManager
    {
        private const float C_HEARING_DISTANCE = 1500.0f;
        private readonly List<Entity> m_listeners = new List<Entity>();
        private class Following { public SoundEffectInstance Instance; public Entity Source; public float Volume; }
        private readonly List<Following> m_following = new List<Following>();

        public void RegisterListener(Entity e) { if (!m_listeners.Contains(e)) m_listeners.Add(e); }
        public void UnRegisterListener(Entity e) { m_listeners.Remove(e); }

        public SoundEffectInstance PlayPositionalSound(SoundEffect sound, Vector2 position, float volume = 1.0f, bool loop = false)
        {
            return PlayPositionalSound(sound.CreateInstance(), position, volume, loop);
        }

        public SoundEffectInstance PlayPositionalSound(SoundEffect sound, Entity source, float volume = 1.0f, bool loop = false)
        {
            return PlayPositionalSound(sound.CreateInstance(), source, volume, loop);
        }

        /// <summary>Plays the instance where the entity is, and keeps it following the entity while it plays.</summary>
        public SoundEffectInstance PlayPositionalSound(SoundEffectInstance instance, Entity source, float volume = 1.0f, bool loop = false)
        {
            lock (m_following) m_following.Add(new Following { Instance = instance, Source = source, Volume = volume });
            return PlayPositionalSound(instance, source.Position, volume, loop);
        }

        public SoundEffectInstance PlayPositionalSound(SoundEffectInstance instance, Vector2 position, float volume = 1.0f, bool loop = false)
        {
            if (instance.State == SoundState.Playing) instance.Stop();
            instance.IsLooped = loop;
            Place(instance, position, volume);
            instance.Play();
            return instance;
        }

        private void Place(SoundEffectInstance instance, Vector2 position, float volume)
        {
            Entity nearest = null;
            foreach (Entity l in m_listeners)
                if (nearest == null || Vector2.Distance(l.Position, position) < Vector2.Distance(nearest.Position, position)) nearest = l;
            if (nearest == null) { instance.Volume = volume; instance.Pan = 0; return; }
            Vector2 d = position - nearest.Position;
            instance.Volume = volume * MathHelper.Clamp(1.0f - d.Length() / C_HEARING_DISTANCE, 0, 1);
            instance.Pan = MathHelper.Clamp(d.X / (C_HEARING_DISTANCE * 0.5f), -1, 1);
        }

        public void Update()
        {
            lock (m_following)
                foreach (Following f in m_following.ToArray())
                {
                    if (!f.Instance.IsDisposed && f.Instance.State != SoundState.Stopped && f.Source.IsDisposed) f.Instance.Stop();
                    if (f.Instance.IsDisposed || f.Instance.State == SoundState.Stopped) m_following.Remove(f);
                    else Place(f.Instance, f.Source.Position, f.Volume);
                }
        }

        /// <summary>Stops every sound it placed and forgets the listeners.</summary>
        public void Clear()
        {
            lock (m_following)
            {
                foreach (Following f in m_following) if (!f.Instance.IsDisposed) f.Instance.Stop();
                m_following.Clear();
            }
            m_listeners.Clear();
        }
    }
}
