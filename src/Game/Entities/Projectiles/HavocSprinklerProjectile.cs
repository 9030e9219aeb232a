/*
 * Implements a bomb that scatters submunitions when it first hits the world or a non-tank entity.
 * Deploy runs once per use on the network master. It schedules one child projectile per angle
 * step, sweeping across a fan, then schedules the bomb's own explosion. CreateProjectile builds
 * each child from the entity factory, and each child is launched from the bomb's previous position
 * with an ejection velocity rotated from straight up. ReCondition clears IsDeployed so a reused
 * bomb can deploy again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using BattleHavoc;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Dynamics;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class HavocSprinklerProjectile : HavocProjectile
    {
        #region Constants

        /// <summary>
        /// Base ejection velocity, 500 straight up. Each child rotates it by its own angle.
        /// </summary>
        private static Vector2 C_BASE_EJECTION = new Vector2(0, -500);

        const byte C_EXPLOSION_DELAY = 4;
        const float C_EJECTION_DELAY = 0.1f;

        #endregion

        private SoundEffect DeploySoundEffect;

        DynamicSpriteSheet Sheet;
        Rectangle ProjectileSheetRectangle;
        Vector2 TextureOrigin;

        /// <summary>
        /// Set by Deploy so repeated contacts during the deploy window do not schedule more
        /// children.
        /// </summary>
        bool IsDeployed = false;



        public HavocSprinklerProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            Damage = 90;
            DamageRadius = 150;

            Sheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Sprites, @"Textures\Projectiles\ProjectilesSpriteSheet");
            ProjectileSheetRectangle = Sheet.SourceRectangle("havocsprinkler_body");
            TextureOrigin = new Vector2(ProjectileSheetRectangle.Width / 2, ProjectileSheetRectangle.Height / 2);

            DeploySoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Sprites, @"Sounds\Weapons\deathsblossom_detonate");

            LoadLaunchSoundEffect(@"Sounds\Weapons\bouncingbomb_fire");
            LoadExplosionSoundEffect(@"Sounds\Weapons\explosion_large");
            ExplosionParticleEffect = @"Effects\Particles\nuke_explosion";

            LockOrientationToVelocity = false;
            PrecisionNetworking = false;
        }



        protected override void InitializePhysicsAndCollision()
        {
            // Circle body and geometry of radius 11, with collision rotation off and friction 5.
            CollisionBody = BodyFactory.Instance.CreateCircleBody(11, 1);
            CollisionBody.SourceEntity = this;
            CollisionBody.EnableCollisionRotation = false;
            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, 11, 10);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = (ushort)CollisionGroup.Entities;
            CollisionGeometry.FrictionCoefficient = 5;
            
        }



        public override void ReCondition(Player p)
        {
            // IsDeployed is cleared after the base reset, so the bomb can deploy again once
            // reused.
            base.ReCondition(p);

            IsDeployed = false;
        }



        protected void CreateProjectile(float rotation)
        {
            // Tasks run later from the scheduler, so the bomb may no longer be implemented by
            // then. In that case no child is spawned.
            if (IsImplemented)
            {
                // For example, rotation 0 gives (0, -500), and larger angles tilt the ejection to
                // either side.
                Vector2 eject = DreamMath.Rotate(C_BASE_EJECTION, rotation); 

                Projectile newProj = (Projectile)ParentModule.EntityFactory.Request(61, ControllingPlayer, 0, true, true);
                
                // The child starts from the previous orientation position, not Position, and takes
                // the bomb as its launcher.
                newProj.Launch(this, OrientationObject.PreviousPosition, eject);
            }
        }



        protected override void DrawProjectile()
        {
            ParentModule.SpriteBatch.Draw(Sheet.Texture, Position, ProjectileSheetRectangle, Color.White, Rotation, TextureOrigin, 1, SpriteEffects.None, 0);
        }



        public override bool OnEntityCollision(Geom eGeom, ContactList cList)
        {
            // Contact with a tank returns false and does not deploy. Every other entity contact
            // deploys on the master and returns true.
            if (eGeom.Body.SourceEntity != null && eGeom.Body.SourceEntity is Units.Tank)
            {
                return false;
            }
            else
            {
                if (IsNetworkMaster && !IsDeployed) Deploy();
                return true;
            }
        }



        public override bool OnWorldCollision(Geom wGeom, ContactList cList)
        {
            if (IsNetworkMaster && !IsDeployed) Deploy();
            return true;
        }



        #region Helpers

        private void Deploy()
        {
            IsDeployed = true;

            ParentModule.SoundManager.PlayPositionalSound(DeploySoundEffect, Position, .75f, false);

            // The angles run from -0.5 to 0.5 in steps of 0.05. Floating-point sums mean the last
            // step may land just above or below 0.5.
            for (float angle = -.5f; angle <= .5f; angle += .05f)
            {
                // The copy is needed because the C# for variable is shared across iterations.
                // Without it, every lambda would see the final angle.
                float localAngle = angle;
                // The delay maps the angle onto 0.25 to 0.75 seconds. Angle -0.5 fires at 0.25 s,
                // 0 at 0.5 s and 0.5 at 0.75 s, so the spray sweeps from one side to the other.
                float myLocal = (localAngle + 1) * .5f;
                ParentModule.TaskScheduler.ScheduleTask(myLocal, () =>
                {
                    CreateProjectile(localAngle);
                }); 

            }

            // The bomb explodes at 0.75 s, the same time as the last child is scheduled.
            ParentModule.TaskScheduler.ScheduleTask(.75f, ()=>
                {
                    base.ExplodeOnWorldContact(Position, Vector2.One);
                });
        }

        #endregion

    }
}
