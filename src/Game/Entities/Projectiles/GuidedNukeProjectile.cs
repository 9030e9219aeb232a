/*
 * A projectile the firing player steers for a limited time. BindTank points the tank's camera at
 * the projectile and freezes the tank's input. ReCondition starts a 4-second steering window with
 * gravity and drag switched off. While that window runs, Update on the network master rotates the
 * velocity from trigger, stick or D-pad input. When the window ends, Update restores gravity and
 * drag and releases the tank. If the projectile is removed before then, DeImplement schedules the
 * release 0.2 seconds later.
 */
using BattleHavoc.Game.Entities.Units;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Animation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class GuidedNukeProjectile : HavocProjectile
    {
        /// <summary>
        /// Seconds of steering left; Update counts it down, and a value above zero means the tank
        /// is still held.
        /// </summary>
        protected float PowerDuration;
        public const float C_POWER_DURATION = 4f;
        DynamicSpriteSheetAnimator Animator;
        Vector2 TextureOrigin;
        /// <summary>
        /// Tank whose camera and input are taken over; null when none is bound or after release.
        /// </summary>
        Tank ControllingTank;

        #region Tank Control Controls

        /// <summary>
        /// Call this after the projectile is set up; ReleaseTank undoes each of these steps in
        /// reverse.
        /// </summary>
        public void BindTank(Tank ct)
        {
            ControllingTank = ct;
            ControllingTank.Camera.FlexEnabled = false;
            ControllingTank.Camera.SnapFlex();
            ControllingTank.Camera.RegisterTemporaryTarget(this);
            ControllingTank.FreezeInput = true;
        }

        void ReleaseTank()
        {
            // The null guard lets the scheduled release from DeImplement run harmlessly when no
            // tank was bound or it was already released.
            if (ControllingTank == null)
                return;

            ControllingTank.FreezeInput = false;
            ControllingTank.Camera.ReleaseTemporaryTarget();
            ControllingTank.Camera.FlexEnabled = true;
            ControllingTank = null;
        }

        #endregion


        public GuidedNukeProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            SetSyncDelay(0.01f);
            Damage = 90;
            DamageRadius = 150;

            Animator = new DynamicSpriteSheetAnimator(ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.MainResources, @"Textures\Projectiles\ProjectilesSpriteSheet"));
            Animator.Play("nuke_0001", "nuke_0014", true);
            // Integer halves of the frame size, so a 15-pixel-wide frame gives an origin X of 7.
            TextureOrigin = new Vector2(Animator.FrameRectangle.Width / 2, Animator.FrameRectangle.Height / 2);
            
            LoadExplosionSoundEffect(@"Sounds\Weapons\explosion_large");
            LoadLaunchSoundEffect(@"Sounds\Weapons\generic_fire");

            ExplosionParticleEffect = @"Effects\Particles\nuke_explosion";
            LoadParticleTrail(@"Effects\Particles\trail_smoke");

            // The shockwave radius is six times DamageRadius, 150 * 6 = 900, cast to ushort.
            InitializeShockwave(0.08f, 0.75f, (ushort)(DamageRadius * 6));
        }

        public override void ReCondition(Player p)
        {
            // Reset on every ReCondition, so a reused projectile gets a fresh 4-second steering
            // window.
            PowerDuration = C_POWER_DURATION;
            CollisionBody.IgnoreGravity = true;
            CollisionBody.LinearDragCoefficient = 0.0f;
            base.ReCondition(p);
        }

        public override void DeImplement()
        {
            // Only when steering was still active; if the timer had already expired, Update has
            // already released the tank.
            if (IsNetworkMaster && PowerDuration > 0)
                ParentModule.TaskScheduler.ScheduleTask(0.2f, ReleaseTank, false);
            base.DeImplement();
        }

        #region HavocProjectile Specific Overrides

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(3, 14, 1);
            CollisionBody.SourceEntity = this;
            CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 3, 14);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = 5;
        }

        public override void Update(float elapsed)
        {
            if (IsNetworkMaster)
            {
                if (PowerDuration > 0)
                {
                    // Triggers take priority; when they read 0, the stick's X is used, then D-pad
                    // left (-1) or right (+1).
                    float rotateAccel = ControllingPlayer.Input.Triggers.TriggerSpanValue;
                    if (rotateAccel == 0f)
                    {
                        if (ControllingPlayer.Input.StickLeft.StickOrientation.X != 0f)
                            rotateAccel = ControllingPlayer.Input.StickLeft.StickOrientation.X;
                        else if (ControllingPlayer.Input.DPad.Left.IsPressed)
                            rotateAccel = -1f;
                        else if (ControllingPlayer.Input.DPad.Right.IsPressed)
                            rotateAccel = 1f;
                    }
                    // The turn angle is input * elapsed * 5; full input at elapsed 0.016 rotates
                    // the velocity by 0.08.
                    DreamscapeEngine.DreamMath.RotateVector(ref CollisionBody.linearVelocity, rotateAccel * (elapsed) * 5f);
                    PowerDuration -= elapsed;
                    // Once the window is used up, the projectile falls under gravity with a little
                    // drag and control returns to the tank.
                    if (PowerDuration <= 0)
                    {
                        CollisionBody.IgnoreGravity = false;
                        CollisionBody.LinearDragCoefficient = 0.001f;
                        ReleaseTank();
                    }
                }
            }
            // The animation and base update run on every instance, not only on the network master.
            Animator.Update(elapsed);
            base.Update(elapsed);
        }

        protected override void DrawProjectile()
        {
            ParentModule.SpriteBatch.Draw(Animator.Texture, Position, Animator.FrameRectangle, Color.White, Rotation, TextureOrigin, 1f, SpriteEffects.None, 0);
        }

        #endregion
    }
}
