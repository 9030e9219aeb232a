/*
 * A projectile that flies as a body wrapped in two shells until its controlling player presses A.
 * Deploying sends the shells spinning off to either side and, on the network master, launches a
 * ring of rockets from the projectile's position. Update watches for the press and then moves the
 * shells. Deploy does the one-time split and is also run by name on network shadows.
 * DrawProjectile draws the shells either attached to the body or at their own positions, and
 * ReCondition clears the deployed state so the projectile can be reused.
 */
using System;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Physics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class DeathBlossomProjectile : HavocProjectile
    {
        /// <summary>
        /// Speed each shell gets away from the body; the projectile's own velocity is added on top
        /// each frame.
        /// </summary>
        private const float C_COVER_EJECT_VELOCITY = 25f;
        /// <summary>
        /// Spin of each shell in radians per second, with opposite signs for the two shells.
        /// </summary>
        private const float C_COVER_EJECT_TORQUE = 1f;
        /// <summary>
        /// The rocket ring runs from 0 to 6.28 radians, about one full turn, in steps of 0.314;
        /// float accumulation makes that 20 or 21 rockets.
        /// </summary>
        private const float C_ANGLE_OFFSET_LEFT = 0f;
        private const float C_ANGLE_OFFSET_RIGHT = 6.28f;
        private const float C_ANGLE_OFFSET_STEP = 0.314f;

        /// <summary>
        /// Set once by Deploy. It switches Update and DrawProjectile from the attached shells to
        /// the flying ones.
        /// </summary>
        private bool IsDeployed;

        private DynamicSpriteSheet ProjectileSprites;
        
        private Rectangle TextureSource;
        private Vector2 TextureOrigin;
        
        private Rectangle RightShellSource;
        private Vector2 RightShellOrigin;
        private Vector2 RightShellPosition;
        private float RightShellRotation;
        private Vector2 RightShellVelocity;
        
        private Rectangle LeftShellSource;
        private Vector2 LeftShellOrigin;
        private Vector2 LeftShellPosition;
        private float LeftShellRotation;
        private Vector2 LeftShellVelocity;
        
        private SoundEffect DeploySoundEffect;

        public DeathBlossomProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            this.Damage = 90;
            this.DamageRadius = 150;

            this.ProjectileSprites = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.ModuleResources, "Textures\\Projectiles\\ProjectilesSpriteSheet");
            this.TextureSource = ProjectileSprites.SourceRectangle("deathsblossom_body");
            this.TextureOrigin = new Vector2(this.TextureSource.Width * 0.5f, this.TextureSource.Height * 0.5f);
            this.RightShellSource = ProjectileSprites.SourceRectangle("deathsblossom_rightshell");
            // The right shell pivots at its left edge, 8 pixels above its bottom, and the left
            // shell mirrors this at its right edge. Drawn at Position, the two shells meet there.
            this.RightShellOrigin = new Vector2(0, this.RightShellSource.Height - 8);
            this.LeftShellSource = ProjectileSprites.SourceRectangle("deathsblossom_leftshell");
            this.LeftShellOrigin = new Vector2(this.LeftShellSource.Width, this.LeftShellSource.Height - 8);

            this.LoadExplosionSoundEffect("Sounds\\Weapons\\explosion_large");
            this.LoadLaunchSoundEffect("Sounds\\Weapons\\generic_fire");
            this.ExplosionParticleEffect = "Effects\\Particles\\nuke_explosion";
            this.DeploySoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.ModuleResources, "Sounds\\Weapons\\deathsblossom_detonate");
            this.LoadParticleTrail("Effects\\Particles\\trail_smoke");
        }

        protected override void InitializePhysicsAndCollision()
        {
            // Only the body has a physics shape, 8 by 17; Update moves the shells by hand.
            this.CollisionBody = BodyFactory.Instance.CreateRectangleBody(8, 17, 1f);
            this.CollisionBody.SourceEntity = this;

            this.CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(this.CollisionBody, 8, 17);
            this.CollisionGeometry.CollisionEnabled = true;
            this.CollisionGeometry.CollisionGroup = 5;
        }

        /// <summary>
        /// A reused projectile starts closed again; the next Deploy sets the shell positions and
        /// velocities afresh.
        /// </summary>
        public override void ReCondition(Player p)
        {
            base.ReCondition(p);

            this.IsDeployed = false;
            this.LeftShellRotation = 0;
            this.RightShellRotation = 0;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Only a new A press deploys, and only while the shells are closed. The press is
            // voided before deploying.
            if (!IsDeployed && this.ControllingPlayer.Input.ButtonA.IsNewlyPressed)
            {
                this.ControllingPlayer.Input.ButtonA.VoidLastPress();
                this.Deploy();
            }
            else if (IsDeployed)
            {
                //move shells
                this.RightShellPosition.X += (RightShellVelocity.X * elapsed) + (base.LinearVelocity.X * elapsed);
                // Each shell moves with its ejection velocity plus the body's velocity, so it
                // drifts with the body while separating at C_COVER_EJECT_VELOCITY.
                this.RightShellPosition.Y += (RightShellVelocity.Y * elapsed) + (base.LinearVelocity.Y * elapsed);

                this.LeftShellPosition.X += (LeftShellVelocity.X * elapsed) + (base.LinearVelocity.X * elapsed);
                this.LeftShellPosition.Y += (LeftShellVelocity.Y * elapsed) + (base.LinearVelocity.Y * elapsed);

                // At 1 radian per second, one second adds about 57 degrees of spin to each shell,
                // in opposite directions.
                this.RightShellRotation += C_COVER_EJECT_TORQUE * elapsed;
                this.LeftShellRotation -= C_COVER_EJECT_TORQUE * elapsed;
            }
        }

        /// <summary>
        /// The IsDeployed guard makes any second call, including one forwarded to a shadow, do
        /// nothing.
        /// </summary>
        public void Deploy()
        {
            //check if deployed once to prevent multiple deployments
            if (!IsDeployed)
            {
                RightShellPosition = this.Position;
                LeftShellPosition = this.Position;

                // The 25-unit vector along the direction of travel is turned by +1.57 and -1.57
                // radians, about a quarter turn each way, so the shells leave at right angles to
                // the flight path.
                Vector2 launchDir = Vector2.Normalize(this.LinearVelocity) * C_COVER_EJECT_VELOCITY;
                this.RightShellVelocity = DreamMath.Rotate(launchDir, 1.57f);
                this.LeftShellVelocity = DreamMath.Rotate(launchDir, -1.57f);

                this.IsDeployed = true;
                this.ParentModule.SoundManager.PlayPositionalSound(DeploySoundEffect, this.Position, 0.75f, false);

                // Only the network master forwards the call and spawns rockets, so shadows open
                // their shells without creating extra rockets.
                if (IsNetworkMaster)
                {
                    this.InvokeMethodOnNetworkShadows("Deploy");

                    // Each rocket is launched from the projectile's position with (0, 200) turned
                    // by theta, so all rockets share length 200 and fan evenly around the circle.
                    Vector2 Offset = new Vector2(0, 200);
                    //create rockets
                    for (float theta = C_ANGLE_OFFSET_LEFT; theta <= C_ANGLE_OFFSET_RIGHT; theta += C_ANGLE_OFFSET_STEP)
                    {
                        Projectile rocket = ParentModule.EntityFactory.Request(61, ControllingPlayer, 0, true, true) as Projectile;
                        rocket.Launch(this.SourceEntity, this.Position, DreamMath.Rotate(Offset, theta));
                    }
                }
            }
        }

        /// <summary>
        /// The body is drawn first. The shells then follow the body's rotation, or after deploying
        /// they use their own positions with their spin added to it.
        /// </summary>
        protected override void DrawProjectile()
        {
            //draw texture
            this.ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, this.Position, this.TextureSource, Color.White, this.Rotation, TextureOrigin, 1f, SpriteEffects.None, 0);

            //draw shells
            if (!IsDeployed)
            {
                this.ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, this.Position, this.RightShellSource, Color.White, this.Rotation, RightShellOrigin, 1f, SpriteEffects.None, 0);
                this.ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, this.Position, this.LeftShellSource, Color.White, this.Rotation, LeftShellOrigin, 1f, SpriteEffects.None, 0);
            }
            else
            {
                this.ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, this.RightShellPosition, this.RightShellSource, Color.White, this.RightShellRotation + this.Rotation, RightShellOrigin, 1f, SpriteEffects.None, 0);
                this.ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, this.LeftShellPosition, this.LeftShellSource, Color.White, this.LeftShellRotation + this.Rotation, LeftShellOrigin, 1f, SpriteEffects.None, 0);
            }
        }
    }
}
