// Stand-in for the DreamscapeEngine (the maker's own engine, not in this repository): projectiles
// (launch, flight, explosion with direct and radius damage).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Effects.Particles;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Entities.Objects.Emitters;
using DreamscapeEngine.Physics.Collisions;

namespace DreamscapeEngine.Game.Entities
{
    /// <summary>An entity that is launched by another one and counted while it flies.</summary>
    public class Projectile : PhysicsEntity
    {
        /// <summary>Projectiles currently implemented (in flight).</summary>
        public static int LiveProjectiles { get; private set; }

        /// <summary>The entity that launched this projectile.</summary>
        public Entity SourceEntity { get; protected set; }
        /// <summary>The entity whose shield last sent this projectile back.</summary>
        public Entity ReflectedBy { get; set; }

        public Projectile(GameModule gm, Player p, ushort type) : base(gm, p, type) { IsTemporary = true; Flags |= EntityFlags.RemoveOnHorizontalLevelAdvance; }

        public virtual void Launch(Entity source, Vector2 position, Vector2 velocity)
        {
            SourceEntity = source;
            ReflectedBy = null;
            SetPosition(position);
            LinearVelocity = velocity;
        }

        public override void Implement()
        {
            if (!IsImplemented) LiveProjectiles++;
            base.Implement();
        }

        public override void DeImplement()
        {
            if (IsImplemented) LiveProjectiles--;
            base.DeImplement();
        }
    }

    /// <summary>
    /// A projectile that flies under the physics, turns along its velocity and explodes on contact:
    /// direct damage to the entity it hits and radius damage around the explosion.
    /// </summary>
    public class SimpleProjectile : Projectile
    {
        public float Damage { get; set; }
        public float DamageRadius { get; set; }
        public string ExplosionParticleEffect { get; set; }
        public bool LockOrientationToVelocity { get; set; } = true;
        public bool HasReachedApex { get; private set; }
        public ParticleEmitter ExplosionEffectEmitter { get; private set; }

        private SoundEffect ExplosionSound, LaunchSound;
        private ParticleEffectInstance Trail;
        private Shockwave ExplosionShockwave;
        private float ShockwaveStrength, ShockwaveDuration;
        private ushort ShockwaveRadius;

        public SimpleProjectile(GameModule gm, Player p, ushort type) : base(gm, p, type) { Damage = 25; }

        protected void LoadExplosionSoundEffect(string path) { ExplosionSound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, path); }
        protected void LoadLaunchSoundEffect(string path) { LaunchSound = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, path); }

        protected void LoadParticleTrail(string path)
        {
            Trail = ParentModule.EffectManager.ParticleManager.RequestEffect(path);
            Trail.KeepAlive = true;
            Trail.LoopEffect = true;
            Trail.IsActive = false;
        }

        protected void InitializeShockwave(float strength, float duration, ushort radius)
        {
            ExplosionShockwave = new Shockwave(ParentModule);
            ShockwaveStrength = strength;
            ShockwaveDuration = duration;
            ShockwaveRadius = radius;
        }

        /// <summary>The damage this projectile deals, with the launcher's damage modifier.</summary>
        public float GetDamage()
        {
            Entity s = ReflectedBy ?? SourceEntity;
            return s != null && s.DamageModule != null ? Damage * s.DamageModule.DamageModifier : Damage;
        }

        public override void Launch(Entity source, Vector2 position, Vector2 velocity)
        {
            base.Launch(source, position, velocity);
            HasReachedApex = false;
            if (LockOrientationToVelocity) FaceVelocity();
            if (LaunchSound != null) ParentModule.SoundManager.PlayPositionalSound(LaunchSound, position, 1.0f, false);
            if (Trail != null) { Trail.Position = position; Trail.IsActive = true; }
        }

        private void FaceVelocity()
        {
            Vector2 v = LinearVelocity;
            if (v.LengthSquared() > 0.0001f) SetRotation((float)Math.Atan2(v.Y, v.X) + MathHelper.PiOver2);
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            if (LinearVelocity.Y >= 0.0f) HasReachedApex = true;
            if (LockOrientationToVelocity) FaceVelocity();
            if (Trail != null) Trail.Position = Position;
        }

        public override void DeImplement()
        {
            if (Trail != null) Trail.IsActive = false;
            base.DeImplement();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Trail != null) Trail.Dispose();
        }

        public override void Draw() { DrawProjectile(); }
        protected virtual void DrawProjectile() { }

        protected override bool OnCollision(Geom g1, Geom g2, ContactList cList)
        {
            Geom other = g1.Body == CollisionBody ? g2 : g1;
            if (other.IsSensor) return false;
            if (other.Body.SourceEntity != null) return OnEntityCollision(other, cList);
            return OnWorldCollision(other, cList);
        }

        /// <summary>Contact with another entity's geometry; explodes on it by default.</summary>
        public virtual bool OnEntityCollision(Geom eGeom, ContactList cList)
        {
            if (IsNetworkMaster) ExplodeOnEntityContact(cList.Count > 0 ? cList[0].Position : Position, eGeom.Body.SourceEntity);
            return false;
        }

        /// <summary>Contact with level geometry; explodes by default.</summary>
        public virtual bool OnWorldCollision(Geom wGeom, ContactList cList)
        {
            if (IsNetworkMaster) ExplodeOnWorldContact(cList.Count > 0 ? cList[0].Position : Position, cList.Count > 0 ? cList[0].Normal : Vector2.Zero);
            return false;
        }

        /// <summary>Full damage to the entity hit, radius damage to the others around, then the explosion.</summary>
        protected void ExplodeOnEntityContact(Vector2 position, Entity entity)
        {
            if (IsFlaggedForRemoval || !IsImplemented) return;
            float damage = GetDamage();
            if (entity != null && entity.IsDestroyable && !entity.IsDestroyed) entity.DamageModule.ApplyDamage(damage, this);
            if (DamageRadius > 0.0f) DamageFramework.ApplyRadiusDamage(damage, position, DamageRadius, true, this, entity);
            Explode(position);
        }

        protected void ExplodeOnWorldContact(Vector2 position, Vector2 normal)
        {
            if (IsFlaggedForRemoval || !IsImplemented) return;
            if (DamageRadius > 0.0f) DamageFramework.ApplyRadiusDamage(GetDamage(), position, DamageRadius, true, this);
            Explode(position);
        }

        private void Explode(Vector2 position)
        {
            ExecuteExplosionEffect(position);
            OnExplosion();
            Remove();
        }

        /// <summary>Sound, particles and shockwave of the explosion, without damage.</summary>
        protected void ExecuteExplosionEffect(Vector2 position)
        {
            if (ExplosionSound != null) ParentModule.SoundManager.PlayPositionalSound(ExplosionSound, position, 1.0f, false);
            if (ExplosionParticleEffect != null)
            {
                ExplosionEffectEmitter = new ParticleEmitter(ParentModule, ControllingPlayer, 0);
                ExplosionEffectEmitter.EffectPath = ExplosionParticleEffect;
                ExplosionEffectEmitter.IsTemporary = true;
                ExplosionEffectEmitter.Initialize();
                ExplosionEffectEmitter.SetPosition(position);
                ExplosionEffectEmitter.Implement();
                ParentModule.EntityManager.RegisterEntity(ExplosionEffectEmitter);
            }
            if (ExplosionShockwave != null)
            {
                ExplosionShockwave.Initialize(position, 5, ShockwaveRadius, ShockwaveDuration, ShockwaveStrength);
                ParentModule.EffectManager.RegisterEffect(ExplosionShockwave);
            }
        }

        protected virtual void OnExplosion() { }
    }
}
