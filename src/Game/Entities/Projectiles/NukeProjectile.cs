/*
 * Defines a heavy projectile that deals 90 damage over a 150 radius and plays a looping animation
 * from the shared projectile sprite sheet. It trails smoke and, when it explodes, uses a large
 * explosion sound and particle effect, a shockwave and a camera shake. Update advances the
 * animation before running the base projectile logic. DrawProjectile draws the current frame,
 * rotated about its centre.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class NukeProjectile : HavocProjectile
    {
        #region Declarations
        private DreamscapeEngine.Animation.DynamicSpriteSheetAnimator Animator;
        private Vector2 TextureOrigin;
        #endregion

        public NukeProjectile(DreamscapeEngine.Game.GameModule gm, DreamscapeEngine.Game.Player p, ushort type)
            : base(gm, p, type)
        {
            this.Damage = 90;
            this.DamageRadius = 150;
            this.Animator = new DreamscapeEngine.Animation.DynamicSpriteSheetAnimator(ParentModule.Content.Load<DreamscapeEngine.Drawing.Sprites.DynamicSpriteSheet>(DreamscapeEngine.ResourcePool.NoPool, "Textures\\Projectiles\\ProjectilesSpriteSheet"));
            this.Animator.Play("nuke_0001", "nuke_0014", true);
            // The origin is the frame centre, computed once here with integer division, so
            // rotation pivots on the middle of the frame; an odd width or height rounds down.
            this.TextureOrigin = new Vector2(Animator.FrameRectangle.Width / 2, Animator.FrameRectangle.Height / 2);
            this.LoadExplosionSoundEffect("Sounds\\Weapons\\explosion_large");
            this.LoadLaunchSoundEffect("Sounds\\Weapons\\generic_fire");
            this.ExplosionParticleEffect = "Effects\\Particles\\nuke_explosion";
            this.LoadParticleTrail("Effects\\Particles\\trail_smoke");
            // The shockwave size is six times the damage radius: 150 times 6 gives 900, which is
            // cast to ushort.
            this.InitializeShockwave(0.08f, 0.75f, (ushort)(this.DamageRadius * 6));
        }

        protected override void InitializePhysicsAndCollision()
        {
            // A thin 3 by 14 box; the geometry below uses the same size, and collision group 5 is
            // also used by the stinger projectile.
            this.CollisionBody = BodyFactory.Instance.CreateRectangleBody(3, 14, 1.0f);
            this.CollisionBody.SourceEntity = this;

            this.CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(this.CollisionBody, 3, 14);
            this.CollisionGeometry.CollisionEnabled = true;
            this.CollisionGeometry.CollisionGroup = 5;
        }

        protected override void OnExplosion()
        {
            // Shakes the camera with the three values given; the explosion sound and particles are
            // configured in the constructor.
            DreamscapeEngine.CameraFramework.ShakeCamera(0.25f, 25.0f, 25.0f);
        }

        public override void Update(float elapsed)
        {
            this.Animator.Update(elapsed);
            base.Update(elapsed);
        }

        protected override void DrawProjectile()
        {
            this.ParentModule.SpriteBatch.Draw(this.Animator.Texture, this.Position, this.Animator.FrameRectangle, Color.White, this.Rotation, this.TextureOrigin, 1.0f,
                SpriteEffects.None, 0.0f);
        }
    }
}
