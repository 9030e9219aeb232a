/*
 * Implements a player-steered missile that holds a tank's camera and input for a fixed time after
 * launch. BindTank hands the tank's camera to the missile and freezes the tank's controls.
 * ReleaseTank undoes that, and it runs when steering time runs out or shortly after the missile is
 * removed. While PowerDuration is above zero, Update reads the controlling player's input on the
 * network master and rotates the missile's velocity, flying without gravity or drag. When the time
 * ends, gravity and a little drag return and the missile falls as normal.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Dynamics;
using DreamscapeEngine.Physics.Factories;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class GuidedMissileProjectile : HavocProjectile
    {
        /// <summary>
        /// Seconds of steering the missile gets after each ReCondition.
        /// </summary>
        public const float C_POWER_DURATION = 4;

        /// <summary>
        /// Seconds of steering left. Update counts it down, and DeImplement checks it to see
        /// whether the tank was never released.
        /// </summary>
        protected float PowerDuration;
        DynamicSpriteSheetAnimator Animator;
        Vector2 TextureOrigin;

        /// <summary>
        /// Tank whose camera and input this missile holds. It is null when no tank is bound or
        /// after ReleaseTank.
        /// </summary>
        Tank ControllingTank = null;
        public void BindTank(Tank ct)
        {
            ControllingTank = ct;
            // Camera flex is turned off and snapped before the missile becomes the temporary
            // target. ReleaseTank restores these steps in reverse.
            ControllingTank.Camera.FlexEnabled = false;
            ControllingTank.Camera.SnapFlex();
            ControllingTank.Camera.RegisterTemporaryTarget(this);
            // Freezing the tank's own input stops the same controls from driving both the tank and
            // the missile.
            ControllingTank.FreezeInput = true;
        }

        void ReleaseTank()
        {
            // The null check lets ReleaseTank be called more than once, from Update and from
            // DeImplement, without touching a released tank.
            if (ControllingTank == null) return;
            ControllingTank.FreezeInput = false;
            ControllingTank.Camera.ReleaseTemporaryTarget();
            ControllingTank.Camera.FlexEnabled = true;
            ControllingTank = null;
        }



        public GuidedMissileProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            // The network sync delay is set to 0.010.
            SetSyncDelay(0.010f);

            Damage = 35;
            DamageRadius = 30;

            Animator = new DynamicSpriteSheetAnimator(ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Sprites, @"Textures\Projectiles\ProjectilesSpriteSheet"));
            Animator.Play("missile_0001", "missile_0005", true);
            // Integer halves of the frame size centre the sprite on Position. For example, a 9 by
            // 37 frame gives an origin of (4, 18).
            TextureOrigin = new Vector2(Animator.FrameRectangle.Width / 2, Animator.FrameRectangle.Height / 2);

            LoadExplosionSoundEffect(@"Sounds\Weapons\explosion_small");
            LoadLaunchSoundEffect(@"Sounds\Weapons\guidedmissile_fire");
            ExplosionParticleEffect = @"Effects\Particles\small_explosion";
            LoadParticleTrail(@"Effects\Particles\trail_smoke");
        }


        public override void ReCondition(Player p)
        {
            // Each reuse starts with the full steering time, no gravity and no drag, so the
            // missile keeps its launch speed while steered.
            PowerDuration = C_POWER_DURATION;
            CollisionBody.IgnoreGravity = true;
            CollisionBody.LinearDragCoefficient = 0;
            base.ReCondition(p);
        }


        public override void DeImplement()
        {
            // Steering time is still left, so Update never released the tank. The release is
            // scheduled 0.2 seconds later so the tank still gets its camera and input back.
            if (IsNetworkMaster && PowerDuration > 0)
                ParentModule.TaskScheduler.ScheduleTask(.2f, ReleaseTank);

            base.DeImplement();
        }



        protected override void InitializePhysicsAndCollision()
        {
            // 8 by 36 rectangle body and geometry, set in the Entities collision group.
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(8, 36, 1);
            CollisionBody.SourceEntity = this;
            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 8, 36);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = (ushort)CollisionGroup.Entities;
        }



        public override void Update(float elapsed)
        {
            // Only the network master reads input and changes the flight path. Animation and base
            // updates run on every machine.
            if (IsNetworkMaster)
            {
                if (PowerDuration > 0)
                {
                    // Trigger input wins. If it is zero, the left stick X is used, then the D-pad
                    // left (-1) or right (1).
                    float spin = ControllingPlayer.Input.Triggers.TriggerSpanValue;

                    if (spin == 0)
                    {
                        if (ControllingPlayer.Input.StickLeft.StickOrientation.X != 0)
                            spin = ControllingPlayer.Input.StickLeft.StickOrientation.X;
                        else if (ControllingPlayer.Input.DPad.Left.IsPressed) spin = -1;
                        else if (ControllingPlayer.Input.DPad.Right.IsPressed) spin = 1;
                    }

                    // The velocity turns at spin times 5 per second. At full right (1) and 1/60 s
                    // per frame, that is about 0.083 per frame.
                    DreamMath.RotateVector(ref CollisionBody.linearVelocity, spin * elapsed * 5);

                    PowerDuration -= elapsed;

                    // When steering ends, the missile returns to normal ballistic flight with
                    // gravity and 0.001 drag, and control goes back to the tank.
                    if (PowerDuration <= 0)
                    {
                        CollisionBody.IgnoreGravity = false;
                        CollisionBody.LinearDragCoefficient = 0.001f;

                        ReleaseTank();
                    }
                }
            }

            Animator.Update(elapsed);
            base.Update(elapsed);
        }



        protected override void DrawProjectile()
        {
            ParentModule.SpriteBatch.Draw(Animator.Texture, Position, Animator.FrameRectangle, Color.White, Rotation, TextureOrigin, 1, SpriteEffects.None, 0);
        }

    }
}
