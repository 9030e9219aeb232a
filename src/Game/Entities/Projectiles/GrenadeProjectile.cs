/*
 * A bouncing grenade projectile with a fuse. Its first contact with the world or with a static
 * non-target body starts a delayed explosion on the network master, while touching a live
 * destroyable entity explodes it at once. FuseTimer holds the scheduled task's id, with 0 meaning
 * no fuse is pending, and is cleared whenever the task runs or is cancelled. Hard enough impacts
 * play a positional bounce sound from a small rotating pool of instances. The sprite animation
 * loops and advances in Update before the base update.
 */
#region Using Statements
using System;
using System.Collections.Generic;

using BattleHavoc.Game;
using BattleHavoc.Game.Entities.Projectiles;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Game;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Networking;
#endregion

namespace BattleHavoc.Game.Entities.Projectiles
{
    class GrenadeProjectile : HavocProjectile
    {
        private const byte C_EXPLOSION_DELAY = 4;

        DynamicSpriteSheetAnimator Animator;

        Vector2 TextureOrigin;

        SoundEffect BounceSoundEffect;
        /// <summary>
        /// Pool of five instances so overlapping bounces can sound together. Slots are filled on
        /// first use and reused afterwards.
        /// </summary>
        SoundEffectInstance[] BounceSoundEffectInstance = new SoundEffectInstance[5];
        int BounceSoundEffectInstanceIndex = 0;
        public void PlayBounceSoundEffect()
        {
            if(BounceSoundEffectInstance[BounceSoundEffectInstanceIndex] == null) BounceSoundEffectInstance[BounceSoundEffectInstanceIndex] = ParentModule.SoundManager.PlayPositionalSound(BounceSoundEffect, (Entity)this, 0.75f, false);
            else ParentModule.SoundManager.PlayPositionalSound(BounceSoundEffectInstance[BounceSoundEffectInstanceIndex], this, 0.75f, false);

            // Advances to the next slot through WrapIndex with the pool length, cycling the five
            // slots in turn.
            BounceSoundEffectInstanceIndex = DreamMath.WrapIndex(BounceSoundEffectInstance.Length, BounceSoundEffectInstanceIndex + 1);
        }

        uint FuseTimer = 0;

        public GrenadeProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            Damage = 25;
            DamageRadius = 50;

            Animator = new DynamicSpriteSheetAnimator(ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Interface, @"Textures\Projectiles\ProjectilesSpriteSheet"));
            Animator.Play(@"bouncingbomb_1", @"bouncingbomb_6", true);

            TextureOrigin = new Vector2(Animator.FrameRectangle.Width / 2, Animator.FrameRectangle.Height / 2);

            BounceSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Interface, @"Sounds\Weapons\bouncingbomb_bounce");
            LoadExplosionSoundEffect(@"Sounds\Weapons\explosion_small");
            LoadLaunchSoundEffect(@"Sounds\Weapons\bouncingbomb_fire");

            ExplosionParticleEffect = @"Effects\Particles\small_explosion";

            LockOrientationToVelocity = false;
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateCircleBody(8, 1.0f);
            CollisionBody.SourceEntity = this;

            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, 8, 12, 0.5f);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = 5;
            // A restitution this close to 1 keeps the bounces almost fully elastic.
            CollisionGeometry.RestitutionCoefficient = 0.99f;
        }

        public override void Update(float elapsed)
        {
            Animator.Update(elapsed);

            base.Update(elapsed);
        }

        protected override void DrawProjectile()
        {
            ParentModule.SpriteBatch.Draw(Animator.Texture, Position, Animator.FrameRectangle, Color.White, Rotation, TextureOrigin, 1f, SpriteEffects.None, 0f);
		}

        public override bool OnEntityCollision(Geom eGeom, ContactList cList)
        {
            // Static bodies other than the two target types are treated like terrain. They start
            // the fuse and may play a bounce, rather than triggering an instant explosion.
            if (eGeom.Body.IsStatic && !(eGeom.Body.SourceEntity is TutorialTarget) && !(eGeom.Body.SourceEntity is SinglePlayerTarget))
            {
                // Only the network master schedules the fuse, and only when none is pending, so
                // repeated bounces neither restart nor stack the delay.
                if (FuseTimer == 0 && IsNetworkMaster)
                {
                    FuseTimer = ParentModule.TaskScheduler.ScheduleTask(C_EXPLOSION_DELAY, delegate {
                        ExplodeOnWorldContact(Position, Vector2.Zero);
                        FuseTimer = 0;
                    }, false);
                }

                // The product is the speed along the contact normal, |v·n|. At speed 40 striking
                // 60 degrees from the normal it is 40 × 0.5 = 20, so no sound plays. A zero
                // velocity normalizes to NaN in XNA, which makes the comparison false.
                if (LinearVelocity.Length() * Math.Abs(Vector2.Dot(Vector2.Normalize(LinearVelocity), cList[0].Normal)) > 25)
                    PlayBounceSoundEffect();

                return true;
            }
            else
            {
                // This branch covers non-static bodies and target bodies. The master detonates on
                // contact with a destroyable entity that is not yet destroyed, cancelling any
                // pending fuse first so it cannot fire a second explosion.
                if (IsNetworkMaster)
                {
                    if (eGeom.Body.SourceEntity.IsDestroyable && !eGeom.Body.SourceEntity.IsDestroyed)
                    {
                        ParentModule.TaskScheduler.CancelTask(FuseTimer);
                        FuseTimer = 0;
                        ExplodeOnEntityContact(cList[0].Position, eGeom.Body.SourceEntity);
                    }
                }
                return false;
            }
        }

        public override bool OnWorldCollision(Geom wGeom, ContactList cList)
        {
            if (FuseTimer == 0 && IsNetworkMaster)
            {
                FuseTimer = ParentModule.TaskScheduler.ScheduleTask(C_EXPLOSION_DELAY, delegate {
                    ExplodeOnWorldContact(Position, Vector2.Zero);
                    FuseTimer = 0;
                }, false);
			}

            if (LinearVelocity.Length() * Math.Abs(Vector2.Dot(Vector2.Normalize(LinearVelocity), cList[0].Normal)) > 25)
                PlayBounceSoundEffect();

			return true;
        }

        public override void Remove()
        {
            // Cancels a pending fuse before removal so its delegate cannot explode a grenade that
            // is already gone.
            if(FuseTimer != 0 && IsNetworkMaster)
            {
                ParentModule.TaskScheduler.CancelTask(FuseTimer);
                FuseTimer = 0;
            }

            base.Remove();
        }
    }
}
