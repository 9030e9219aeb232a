/*
 * A projectile that lands, raises an antenna and then fires a laser effect, damaging everything in
 * a horizontal band around where it stopped. It flies until its first contact with terrain or a
 * non-tank entity, and that contact calls Deploy; tanks are passed through. Deploy animates
 * AntennaOffset through the module animator, which writes values back via Animate. After 0.8
 * seconds it activates the laser and starts a damage loop that repeats every 0.25 seconds, and
 * after 3 seconds it removes the projectile. Every scheduled callback checks IsDeployed, so once
 * Remove or ReCondition clears it, callbacks still pending do nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using DreamscapeEngine;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;

using BattleHavoc.Game.Effects;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Entities.Projectiles
{
    internal class OrbitalLaserProjectile : HavocProjectile
    {
        private const byte C_EXPLOSION_DELAY = 4;

        /// <summary>
        /// True from the first contact until Remove or ReCondition; it gates antenna drawing, the
        /// damage loop and both scheduled callbacks.
        /// </summary>
        protected bool IsDeployed;
        /// <summary>
        /// Created once in the constructor and reused across deployments; Activate and Cancel
        /// switch it on and off.
        /// </summary>
        protected OrbitalLaserEffect LaserEffect;

        private DynamicSpriteSheet Sheet;
        private DynamicSpriteSheetAnimator Animator;
        private Vector2 TextureOrigin;

        /// <summary>
        /// Subtracted from Position when drawing the antenna; on deploy it animates to (0,5), which
        /// raises the antenna up to 5 pixels on screen.
        /// </summary>
        public Vector2 AntennaOffset;
        private Rectangle AntennaRectangle;
        private Vector2 AntennaOrigin;

        private SoundEffect LaserSoundEffect;
        /// <summary>
        /// Kept so that later deployments resume this instance instead of starting another copy of
        /// the sound.
        /// </summary>
        private SoundEffectInstance LaserSoundEffectInstance;

        // BEGIN ANIMATABLE INTERFACE IMPLEMENTATION _________________

        private string[] m_orbital_fields = new string[] { "AntennaOffset" };
        public override string[] AnimatableFields 
        {  
            get 
            {
                // Builds a new array on every read with this class's fields after the base list;
                // e.g. a base list of 2 names gives 3 entries, with AntennaOffset last.
                string[] fields = new string[base.AnimatableFields.Length + m_orbital_fields.Length];
                base.AnimatableFields.CopyTo(fields, 0);
                m_orbital_fields.CopyTo(fields, base.AnimatableFields.Length);
                return fields;
            } 
        }

        public override void Animate(string property, Vector2 value)
        {
            // Handles only AntennaOffset and passes every other name to the base class.
            if (property == m_orbital_fields[0]) AntennaOffset = value;
            else base.Animate(property, value);
        }

        // END ANIMATABLE INTERFACE IMPLEMENTATION ___________________
      

        public OrbitalLaserProjectile(GameModule gm, Player p, ushort type) : base(gm, p, type)
        {
            Damage = 25;
            Sheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Global, @"Textures\Projectiles\ProjectilesSpriteSheet");
            Animator = new DynamicSpriteSheetAnimator(Sheet);
            Animator.Play("orbitallaser_locator_1", "orbitallaser_locator_2", true);
            // At 0.5 frames per second, each of the two locator frames stays on screen for two
            // seconds.
            Animator.SetFPS(0.5f);
            // Centre of the animation frame; this uses integer division, so odd sizes round down.
            TextureOrigin = new Vector2(Animator.FrameRectangle.Width / 2, Animator.FrameRectangle.Height / 2);
            AntennaRectangle = Sheet.SourceRectangle("orbitallaser_locator_antenna");
            // A bottom-centre origin makes the antenna stand on the point it is drawn at.
            AntennaOrigin = new Vector2(AntennaRectangle.Width * 0.5f, AntennaRectangle.Height);

            LoadLaunchSoundEffect(@"Sounds\Weapons\bouncingbomb_fire");
            LockOrientationToVelocity = false;

            LaserEffect = new OrbitalLaserEffect(ParentModule);

            PrecisionNetworking = false;

            LaserSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, @"Sounds\Weapons\orbitallaser");
        }

        protected override void InitializePhysicsAndCollision()
        {
            // A circle of radius 9 and mass 1; collision rotation is off, so contacts do not spin
            // the body.
            CollisionBody = BodyFactory.Instance.CreateCircleBody(9, 1f);
            CollisionBody.SourceEntity = this;
            CollisionBody.EnableCollisionRotation = false;

            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, 9, 10);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = (ushort)CollisionGroups.Projectiles;
            CollisionGeometry.FrictionCoefficient = 5;
        }

        public override void Remove()
        {
            // Cancels the effect and any running AntennaOffset animation before base removal, so
            // neither keeps running on a removed projectile.
            if (IsDeployed)
            {
                LaserEffect.Cancel();
                ParentModule.Animator.CancelAnimationsFor(this);
                IsDeployed = false;
            }

            base.Remove();
        }

        public override void ReCondition(Player p)
        {
            base.ReCondition(p);
            // Clears deploy state so the instance can fly and deploy again with no antenna offset;
            // pending Deploy callbacks then see false and do nothing.
            IsDeployed = false;
            AntennaOffset = Vector2.Zero;
        }

        public override void Update(float elapsed)
        {         
            Animator.Update(elapsed);
            base.Update(elapsed);
        }

        protected void ApplyDamage()
        {
            // Each call deals damage once and reschedules itself 0.25 seconds later, and the loop
            // ends once deployment or the effect stops. Between activation at 0.8 s and removal at
            // 3 s that gives up to nine ticks.
            if (IsImplemented && IsDeployed && LaserEffect.IsActive)
            {
                // The band runs from 80 units left to 85 units right of the projectile; e.g. at
                // x=400 it covers 320 to 485.
                DamageFramework.ApplyDamageBetweenX(Position.X - 80,
                    Position.X + 85, Damage, this);

                ParentModule.TaskScheduler.ScheduleTask(0.25f, ApplyDamage);
            }
        }

        protected override void DrawProjectile() 
        {
            // The antenna appears only once the projectile is deployed.
            if (IsDeployed)
            {
                ParentModule.SpriteBatch.Draw(Animator.Texture, Position - AntennaOffset, AntennaRectangle, Color.White, 
                    0, AntennaOrigin, 1, SpriteEffects.None, 0);
            }

            ParentModule.SpriteBatch.Draw(Animator.Texture, Position, Animator.FrameRectangle, Color.White,
                Rotation, TextureOrigin, 1, SpriteEffects.None, 0);
        }

        public override bool OnEntityCollision(Geom eGeom, ContactList cList)
        {
            // Fly through other tanks
            if (eGeom.Body.SourceEntity != null && eGeom.Body.SourceEntity is Tank) return false;

            // Only the first contact deploys, but returning true means every non-tank contact
            // still collides.
            if (!IsDeployed) Deploy();
            return true;
        }

        public override bool OnWorldCollision(Geom wGeom, ContactList cList) 
        {
            if (!IsDeployed) Deploy();
            return true;
        }

        private void Deploy()
        {
            IsDeployed = true;

            // Moves AntennaOffset to (0,5) over 0.3 seconds.
            ParentModule.Animator.Animate(this, "AntennaOffset", new Vector2(0, 5), 0.3f);

            // IsDeployed is checked again when the task runs, because the projectile may have been
            // removed or reconditioned during the wait.
            ParentModule.TaskScheduler.ScheduleTask(0.8f, delegate {
                if (IsDeployed)
                {
                    LaserEffect.Activate(Position);
                    ParentModule.EffectManager.RegisterEffect(LaserEffect);
                    // Starts the self-rescheduling damage loop.
                    ApplyDamage();
                }
            });

            // Ends the strike three seconds after contact, whatever the state of the laser effect.
            ParentModule.TaskScheduler.ScheduleTask(3, delegate
            {
                if (IsDeployed)
                {
                    Remove();
                    IsDeployed = false;
                }
            });

            // The first deployment starts the sound; later ones resume the stored instance.
            if (LaserSoundEffectInstance == null) LaserSoundEffectInstance = LaserSoundEffect.Play(1.0f);
            else LaserSoundEffectInstance.Resume();
        }
    }
}
