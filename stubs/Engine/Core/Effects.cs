// Stand-in for the DreamscapeEngine's effects (the maker's own engine, not in this repository): the
// effect list, particle effects and refraction. Particle-effect definitions are art and not in the
// repository, so their placeholders emit nothing.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Effects.Particles;
using DreamscapeEngine.Game;

namespace DreamscapeEngine.Effects
{
    public interface IEffect
    {
        bool IsAdditive { get; }
        bool IsActive { get; }
        void Update(float elapsed);
        void Draw(SpriteBatch sb);
    }

    /// <summary>Updates and draws the registered effects until they end.</summary>
    public class EffectManager
    {
        private readonly GameModule m_module;
        private readonly List<IEffect> m_effects = new List<IEffect>();
        public ParticleManager ParticleManager { get; private set; }
        public RefractionEffect RefractionEffect { get; private set; }

        public EffectManager(GameModule module)
        {
            m_module = module;
            ParticleManager = new ParticleManager();
            RefractionEffect = new RefractionEffect(module);
        }

        public void RegisterEffect(IEffect effect) { lock (m_effects) if (!m_effects.Contains(effect)) m_effects.Add(effect); }
        public void ClearGenericEffects() { lock (m_effects) m_effects.Clear(); }

        public void Update(float elapsed)
        {
            CameraFramework.Update(elapsed);
            ParticleManager.Update(elapsed);
            lock (m_effects)
                foreach (IEffect e in m_effects.ToArray())
                {
                    e.Update(elapsed);
                    if (!e.IsActive) m_effects.Remove(e);
                }
        }

        /// <summary>Draws the effects in world space, in a sprite batch of its own.</summary>
        public void Draw(Matrix transform)
        {
            SpriteBatch sb = m_module.SpriteBatch;
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transform);
            lock (m_effects) foreach (IEffect e in m_effects) if (!e.IsAdditive) e.Draw(sb);
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, transform);
            lock (m_effects) foreach (IEffect e in m_effects) if (e.IsAdditive) e.Draw(sb);
            sb.End();
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transform);
        }

        /// <summary>Draws what was queued for refraction this frame.</summary>
        public void ExecutePostProcessEffects(Matrix transform) { RefractionEffect.Execute(transform); }
    }

    /// <summary>Distortion sprites; drawn here as faint overlays of their texture.</summary>
    public class RefractionEffect
    {
        private readonly GameModule m_module;
        private readonly List<Action<SpriteBatch>> m_queue = new List<Action<SpriteBatch>>();

        public RefractionEffect(GameModule module) { m_module = module; }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, float strength)
        {
            Draw(texture, position, source, color, rotation, origin, new Vector2(scale), strength);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, float strength)
        {
            m_queue.Add(sb => sb.Draw(texture, position, source, color * 0.25f, rotation, origin, scale, SpriteEffects.None, 0));
        }

        internal void Execute(Matrix transform)
        {
            if (m_queue.Count == 0) return;
            SpriteBatch sb = m_module.SpriteBatch;
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, transform);
            foreach (Action<SpriteBatch> a in m_queue) a(sb);
            sb.End();
            m_queue.Clear();
        }
    }

    /// <summary>A ring that grows from a point and fades (explosions, EMP).</summary>
    public class Shockwave : IEffect
    {
        private readonly GameModule m_module;
        private readonly Texture2D m_texture;
        private Vector2 m_position;
        private float m_radius, m_max_radius, m_duration, m_time;
        public bool IsAdditive { get { return true; } }
        public bool IsActive { get; private set; }

        public Shockwave(GameModule module) : this(module, "Textures\\Effects\\Refraction\\sphere") { }
        public Shockwave(GameModule module, string texture)
        {
            m_module = module;
            m_texture = module.Content.Load<Texture2D>(ResourcePool.Effects, texture);
        }

        public void Initialize(Vector2 position, float startSize, float endSize, float duration, float strength)
        {
            m_position = position; m_radius = startSize * 0.5f; m_max_radius = endSize * 0.5f; m_duration = duration; m_time = 0;
            IsActive = true;
        }

        public void Update(float elapsed)
        {
            m_time += elapsed;
            if (m_time >= m_duration) IsActive = false;
        }

        public void Draw(SpriteBatch sb)
        {
            float t = MathHelper.Clamp(m_time / m_duration, 0, 1);
            float r = MathHelper.Lerp(m_radius, m_max_radius, t);
            sb.Draw(m_texture, new Rectangle((int)(m_position.X - r), (int)(m_position.Y - r), (int)(2 * r), (int)(2 * r)), Color.White * (0.3f * (1 - t)));
        }
    }
}

namespace DreamscapeEngine.Effects.Particles
{
    /// <summary>A particle effect placed in the world. Its definition is art, so it emits nothing.</summary>
    public class ParticleEffectInstance : IDisposable
    {
        public string Name;
        public Vector2 Position;
        public bool IsActive;
        public bool KeepAlive;
        public bool LoopEffect;
        public float Duration = 1.0f;
        internal float Time;
        internal bool Disposed;

        public void Dispose() { Disposed = true; IsActive = false; }
    }

    /// <summary>Hands out particle effects by definition name and updates the running ones.</summary>
    public class ParticleManager
    {
        private readonly List<ParticleEffectInstance> m_effects = new List<ParticleEffectInstance>();
        public DynamicSpriteSheet ParticleSprites { get; private set; }

        public void LoadParticleResources(DynamicSpriteSheet sprites) { ParticleSprites = sprites; }

        public ParticleEffectInstance RequestEffect(string name)
        {
            ParticleEffectInstance e = new ParticleEffectInstance { Name = name };
            lock (m_effects) m_effects.Add(e);
            return e;
        }

        public ParticleEffectInstance CreateParticleEmitter(string name, Vector2 position) { return CreateParticleEmitter(name, position, true); }

        public ParticleEffectInstance CreateParticleEmitter(string name, Vector2 position, bool keepAlive)
        {
            ParticleEffectInstance e = RequestEffect(name);
            e.Position = position; e.KeepAlive = keepAlive; e.IsActive = true;
            return e;
        }

        internal void Update(float elapsed)
        {
            lock (m_effects)
                foreach (ParticleEffectInstance e in m_effects.ToArray())
                {
                    if (e.IsActive) e.Time += elapsed;
                    if (e.IsActive && !e.LoopEffect && e.Time >= e.Duration) { e.IsActive = false; e.Time = 0; }
                    if (e.Disposed || (!e.IsActive && !e.KeepAlive)) m_effects.Remove(e);
                }
        }
    }
}
