/*
 * A thrown canister that flies nose-first and bounces with a sound. On a slow contact it becomes a
 * stationary cloud that deals radius damage every half second for seven seconds, then removes
 * itself. The collision handlers choose between deploying and bouncing. Only the network master
 * deploys from a collision, and Deploy then repeats itself on the shadows by name. Update runs the
 * deployed timers, Remove stops the cloud sound, and ReCondition resets all deployment state so
 * the instance can be fired again.
 */
using System;
using System.Collections.Generic;
using DreamscapeEngine;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Animation;
using Microsoft.Xna.Framework.Audio;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Networking;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class BioCloudProjectile : HavocProjectile
    {
        private const float C_DAMAGE_FREQUENCY = 0.5f;
        private const float C_TOTAL_DURATION = 7.0f;

        private DynamicSpriteSheetAnimator Animator;
        private Vector2 TextureOrigin;

        SoundEffect BiocloudActiveSoundEffect;
        SoundEffectInstance BiocloudActiveSoundEffectInstance;
        SoundEffect BounceSoundEffect;
        SoundEffectInstance BounceSoundEffectInstance;
        /// <summary>
        /// Each projectile keeps one bounce sound instance. The first call creates it; later calls
        /// stop it if it is still playing and restart that same instance, so rapid bounces never
        /// stack sounds.
        /// </summary>
        public void PlayBounceSoundEffect()
        {
            if (BounceSoundEffectInstance == null)
                BounceSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(BounceSoundEffect, this, 0.75f, false);
            else
            {
                if (BounceSoundEffectInstance.State == SoundState.Playing)
                    BounceSoundEffectInstance.Stop(true);

                ParentModule.SoundManager.PlayPositionalSound(BounceSoundEffectInstance, this, 0.75f, false);
            }
        }
        #region Initialization
        public BioCloudProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            Damage = 15;
            DamageRadius = 200;
            Animator = new DynamicSpriteSheetAnimator(ParentModule.Content.Load<DreamscapeEngine.Drawing.Sprites.DynamicSpriteSheet>(DreamscapeEngine.ResourcePool.C_DYNAMIC_RESOURCES, "Textures\\Projectiles\\ProjectilesSpriteSheet"));
            Animator.Play("biocloud_0001", "biocloud_0015", false);
            // The origin is half the current frame size using integer division; for example, a 25
            // by 40 frame gives (12, 20). It is computed once here and reused for every frame
            // drawn.
            TextureOrigin = new Vector2(Animator.FrameRectangle.Width / 2, Animator.FrameRectangle.Height / 2);

            BounceSoundEffect = ParentModule.Content.Load<SoundEffect>(DreamscapeEngine.ResourcePool.C_DYNAMIC_RESOURCES,"Sounds\\Weapons\\bouncingbomb_bounce");
            BiocloudActiveSoundEffect = ParentModule.Content.Load<SoundEffect>(DreamscapeEngine.ResourcePool.C_DYNAMIC_RESOURCES, "Sounds\\Weapons\\biocloud");

            LoadExplosionSoundEffect("Sounds\\Weapons\\biocloud_deploy");
            LoadLaunchSoundEffect("Sounds\\Weapons\\bouncingbomb_fire");

            ExplosionParticleEffect = "Effects\\Particles\\biocloud";
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(12, 23, 1);
            CollisionBody.SourceEntity = this;

            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 12, 23, 5);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = 5;
            CollisionGeometry.FrictionCoefficient = 0.9f;
        }
        #endregion

        bool IsDeployed = false;
        float Life = 0;
        float DamageDuration = 0;

        public override void ReCondition(Player p)
        {
            base.ReCondition(p);

            // Stopping on the first cloud frame makes a re-fired canister show the undeployed
            // image until Deploy restarts playback.
            Animator.IsStopped = true;
            Animator.GoToFrame("biocloud_0001");
            IsDeployed = false;
            Life = 0;
            DamageDuration = 0;

            // The collision handlers clear this flag on first contact, so it has to be restored
            // for the next flight.
            LockOrientationToVelocity = true;
        }

        public override void Update(float elapsed)
        {
            Animator.Update(elapsed);
            base.Update(elapsed);

            if (IsDeployed)
            {
                 if(ExplosionEffectEmitter.IsImplemented)
                    ExplosionEffectEmitter.SetPosition(Position);

                // Removal is checked before the damage tick, so the frame that reaches 7 seconds
                // removes the cloud without a final tick. DamageDuration resets to 0 instead of
                // subtracting 0.5, which drops any overshoot: with an elapsed of 0.2 per frame,
                // ticks land 0.6 seconds apart.
                Life += elapsed;
                DamageDuration += elapsed;

                if (Life >= C_TOTAL_DURATION)
                    Remove();
                else if (DamageDuration >= C_DAMAGE_FREQUENCY)
                {
                    DamageDuration = 0;
                    ApplyDamage();
                }
            }
        }

        public override void Remove()
        {
            base.Remove();

            if (BiocloudActiveSoundEffectInstance != null)
            {
                if (BiocloudActiveSoundEffectInstance.State != SoundState.Stopped)
                    BiocloudActiveSoundEffectInstance.Stop(true);

                BiocloudActiveSoundEffectInstance = null;
            }
        }

        protected override void DrawProjectile()
        {
            ParentModule.SpriteBatch.Draw(
                Animator.Texture,
                Position,
                Animator.FrameRectangle,
                Color.White,
                Rotation,
                TextureOrigin,
                1,
                SpriteEffects.None,
                0);
        }

        public override bool OnEntityCollision(Geom eGeom, ContactList cList)
        {
            // Non-static bodies go to the else branch, which returns IsStatic and therefore false.
            if (eGeom.Body.IsStatic)
            {
                LockOrientationToVelocity = false;

                // The canister deploys only when it is slow (speed at most 15), not yet deployed,
                // and the master. Otherwise a bounce sound plays when the velocity component along
                // the contact normal exceeds 25. For example, speed 40 hitting 60° off the normal
                // gives 40 × 0.5 = 20, so no sound.
                if (!IsDeployed && IsNetworkMaster && LinearVelocity.Length() <= 15)
                    Deploy();
                else if (LinearVelocity.Length() * Math.Abs(Vector2.Dot(Vector2.Normalize(LinearVelocity), cList[0].Normal)) > 25)
                    PlayBounceSoundEffect();

                return true;
            }
            else
                return eGeom.Body.IsStatic;
        }

        public override bool OnWorldCollision(Geom wGeom, ContactList cList)
        {
            LockOrientationToVelocity = false;

            // World contacts use the same deploy-or-bounce rule as static entities, and every
            // world contact is accepted.
            if (!IsDeployed && IsNetworkMaster && LinearVelocity.Length() <= 15)
                Deploy();
            else if (LinearVelocity.Length() * Math.Abs(Vector2.Dot(Vector2.Normalize(LinearVelocity), cList[0].Normal)) > 25)
                PlayBounceSoundEffect();

            return true;
        }


        public void Deploy()
        {   
            IsDeployed = true;
            Animator.IsStopped = false;
            // The animator is unstopped and the cloud frames play from the first one, because
            // ReCondition left it stopped.
            Animator.Play("biocloud_0001", "biocloud_0015", false);

            ExecuteExplosionEffect(Position);

            BiocloudActiveSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(BiocloudActiveSoundEffect, this, 0.75f, true);

            // The master forwards this call by method name, so renaming Deploy breaks the shadow
            // copies. Shadows run it with IsNetworkMaster false and do not forward it again.
            if(IsNetworkMaster)
                InvokeMethodOnNetworkShadows("Deploy");
        }


        private void ApplyDamage()
        {
            DamageFramework.ApplyRadiusDamage(GetDamage(),Position,DamageRadius,true,this);
        }

        
    }
}        
