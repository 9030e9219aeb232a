// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): engine entity
// types (destructable decorations, powerup containers and powerups, particle emitters, spawn points).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Effects.Particles;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;

namespace DreamscapeEngine.Game.Entities.Objects
{
    /// <summary>
    /// A static object whose shape is the polygon CollisionVertices (built when it is implemented),
    /// drawn with one texture per damage stage and destroyed, with sound and particles, when its
    /// hit points run out. A refresh rebuilds it.
    /// </summary>
    public class DestructableRigidDecoration : Entity
    {
        public string[] DestructableTexturePaths { get; set; }
        public string DestroyedSoundEffectPatch { get; set; }
        public string DestroyedParticleEffectPath { get; set; }
        public List<Vector2> CollisionVertices { get; set; }

        public ushort Hitpoints
        {
            get { return DamageModule != null ? DamageModule.MaxHitpoints : (ushort)0; }
            set { InitializeDamageModule(value); }
        }

        private Texture2D[] m_textures;

        public DestructableRigidDecoration(GameModule parentModule, Player p, ushort type) : base(parentModule, p, type) { }

        protected override void InitializePhysicsAndCollision()
        {
            if (CollisionVertices == null || CollisionVertices.Count < 3) return;
            Vertices v = new Vertices(CollisionVertices);
            Vector2 position = Position;
            CollisionBody = BodyFactory.Instance.CreatePolygonBody(v, 1.0f);
            CollisionBody.IsStatic = true;
            CollisionBody.SourceEntity = this;
            CollisionGeometry = GeomFactory.Instance.CreatePolygonGeom(CollisionBody, v, 0.0f);
            CollisionBody.Position = position;
            HookCollision();
        }

        public override void Implement()
        {
            if (CollisionBody == null) InitializePhysicsAndCollision();
            base.Implement();
        }

        public override void Draw()
        {
            if (IsDestroyed || DestructableTexturePaths == null || DestructableTexturePaths.Length == 0) return;
            if (m_textures == null)
            {
                m_textures = new Texture2D[DestructableTexturePaths.Length];
                for (int i = 0; i < m_textures.Length; i++) m_textures[i] = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, DestructableTexturePaths[i]);
            }
            int stage = 0;
            if (DamageModule != null) stage = Math.Min(m_textures.Length - 1, (int)((1.0f - DamageModule.LifePercentage) * m_textures.Length));
            Texture2D t = m_textures[stage];
            ParentModule.SpriteBatch.Draw(t, Position, null, Color.White, Rotation, new Vector2(t.Width * 0.5f, t.Height * 0.5f), 1.0f, SpriteEffects.None, 1.0f);
        }

        protected override void OnDestroyed(DamageModule module, float damage_delta, Entity source)
        {
            base.OnDestroyed(module, damage_delta, source);
            if (DestroyedSoundEffectPatch != null)
                ParentModule.SoundManager.PlayPositionalSound(ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, DestroyedSoundEffectPatch), Position, 1.0f, false);
            if (DestroyedParticleEffectPath != null)
                ParentModule.EffectManager.ParticleManager.CreateParticleEmitter(DestroyedParticleEffectPath, Position, false);
            DeImplementCollision();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (DamageModule != null) DamageModule.Repair();
            if (IsImplemented) ImplementCollision();
        }
    }
}

namespace DreamscapeEngine.Game.Entities
{
    /// <summary>
    /// A falling crate that gives its powerup (GivePowerup) to the entity that touches it, then
    /// disappears. Crates are temporary: they go when a round is reset.
    /// </summary>
    public class PowerupContainer : Entity
    {
        public string EmitterPath { get; set; }
        private Texture2D m_icon;
        private Vector2 m_icon_origin;
        private SoundEffect m_world_sound, m_given_sound;
        private ParticleEffectInstance m_emitter;
        private bool m_landed;

        /// <summary>Containers currently in the world.</summary>
        public static int LivePowerups { get; private set; }

        public PowerupContainer(GameModule game, Player p, ushort type) : base(game, p, type)
        {
            IsTemporary = true;
            Flags |= EntityFlags.BounceLeftRightAtBorders;
        }

        protected void InitializeIcon(string path)
        {
            m_icon = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, path);
            m_icon_origin = new Vector2(m_icon.Width * 0.5f, m_icon.Height * 0.5f);
        }

        protected void LoadCollisionWithWorldSound(string path) { m_world_sound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, path); }
        protected void LoadPowerupGivenSound(string path) { m_given_sound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, path); }
        protected void UnloadPowerupGivenSound() { m_given_sound = null; }

        /// <summary>Gives the powerup to the entity; true when it was taken.</summary>
        public virtual bool GivePowerup(Entity e) { return false; }

        public override void ReCondition(Player p)
        {
            base.ReCondition(p);
            m_landed = false;
        }

        public override void Implement()
        {
            if (!IsImplemented) LivePowerups++;
            base.Implement();
            if (EmitterPath != null)
            {
                if (m_emitter == null) { m_emitter = ParentModule.EffectManager.ParticleManager.RequestEffect(EmitterPath); m_emitter.KeepAlive = true; m_emitter.LoopEffect = true; }
                m_emitter.Position = Position;
                m_emitter.IsActive = true;
            }
        }

        public override void DeImplement()
        {
            if (IsImplemented) LivePowerups--;
            base.DeImplement();
            if (m_emitter != null) m_emitter.IsActive = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (m_emitter != null) m_emitter.Dispose();
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            if (m_emitter != null) m_emitter.Position = Position;
        }

        public override void Draw()
        {
            if (m_icon != null) ParentModule.SpriteBatch.Draw(m_icon, Position, null, Color.White, Rotation, m_icon_origin, 1.0f, SpriteEffects.None, 1.0f);
        }

        protected override bool OnCollision(Geom g1, Geom g2, ContactList cList)
        {
            Geom other = g1.Body == CollisionBody ? g2 : g1;
            Entity e = other.Body.SourceEntity;

            if (e != null && !other.Body.IsStatic && !(e is PowerupContainer))
            {
                if (e.IsFlaggedForRemoval || !GivePowerup(e)) return !other.IsSensor;
                if (m_given_sound != null) ParentModule.SoundManager.PlayPositionalSound(m_given_sound, Position, 1.0f, false);
                Remove();
                return false;
            }

            if (!m_landed && !other.IsSensor)
            {
                m_landed = true;
                if (m_world_sound != null) ParentModule.SoundManager.PlayPositionalSound(m_world_sound, Position, 1.0f, false);
            }
            return !other.IsSensor;
        }
    }

    /// <summary>A place a player's tank may start from (Player.GetSpawnPoint searches them).</summary>
    public class PlayerSpawnPoint : Entity
    {
        public PlayerSpawnPoint(GameModule gm, Player p, ushort type) : base(gm, p, type) { OrientationObject = new StaticEntitiyOrientation(); Flags = EntityFlags.None; }
    }
}

namespace DreamscapeEngine.Game.Entities.Objects.Emitters
{
    /// <summary>An entity that plays a particle effect (EffectPath) where it stands; with AutoRemove it goes when the effect ends.</summary>
    public class ParticleEmitter : Entity
    {
        public ParticleEffectInstance ActiveEffectInstance { get; private set; }
        public bool AutoRemove { get; set; } = true;
        private string m_path;

        public ParticleEmitter(GameModule game, Player p, ushort type) : base(game, p, type) { }

        public string EffectPath
        {
            get { return m_path; }
            set
            {
                m_path = value;
                if (ActiveEffectInstance != null) ActiveEffectInstance.Dispose();
                ActiveEffectInstance = ParentModule.EffectManager.ParticleManager.RequestEffect(value);
                ActiveEffectInstance.KeepAlive = true;
                ActiveEffectInstance.LoopEffect = !AutoRemove;
                ActiveEffectInstance.IsActive = true;
            }
        }

        public override void Implement()
        {
            base.Implement();
            if (ActiveEffectInstance != null) { ActiveEffectInstance.Position = Position; ActiveEffectInstance.LoopEffect = !AutoRemove; ActiveEffectInstance.IsActive = true; }
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            if (ActiveEffectInstance == null) return;
            ActiveEffectInstance.Position = Position;
            if (AutoRemove && !ActiveEffectInstance.IsActive) Remove();
        }

        public override void Refresh()
        {
            base.Refresh();
            if (ActiveEffectInstance != null) ActiveEffectInstance.IsActive = true;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (ActiveEffectInstance != null) ActiveEffectInstance.Dispose();
        }
    }
}

namespace DreamscapeEngine.Game.Objects
{
    /// <summary>A timed power given to an entity: Activate when added, DeActivate when its Duration runs out.</summary>
    public class Powerup
    {
        public string Name { get; set; }
        public float Duration { get; set; }
        public Entity SourceEntity { get; private set; }
        private Type[] m_not_stackable = new Type[0];

        /// <summary>The powerup types this one may not be added beside.</summary>
        public void SetNotStackable(params Type[] types) { m_not_stackable = types; }

        public bool IsNotStackableWith(Type t)
        {
            foreach (Type n in m_not_stackable) if (n.IsAssignableFrom(t)) return true;
            return false;
        }

        public virtual void Activate(Entity e) { SourceEntity = e; }
        public virtual void DeActivate() { }
    }
}
