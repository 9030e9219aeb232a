/*
 * A fast straight-flying projectile. Its body ignores gravity, and it draws one named frame from
 * the shared projectile sheet at half scale. After each base update it removes itself once its Y
 * position passes -200.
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
    class SniperProjectile : HavocProjectile
    {
        DynamicSpriteSheet ProjectileSprites;
        int TextureIndex;
        Vector2 TextureOrigin;

        public SniperProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            Damage = 90;


            ProjectileSprites = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.MainResources, @"Textures\Projectiles\ProjectilesSpriteSheet");
            TextureIndex = ProjectileSprites.GetIndex("sniper_bullet");
            // The origin is the frame's full width and height, so the sprite pivots on the
            // bottom-right corner of its source rectangle rather than its centre.
            TextureOrigin = new Vector2(ProjectileSprites.SourceRectangle(TextureIndex).Width, ProjectileSprites.SourceRectangle(TextureIndex).Height);

            SetSyncDelay(0.5f);

            ExplosionParticleEffect = @"Effects\Particles\machinegun_hit";
            LoadLaunchSoundEffect(@"Sounds\Weapons\sniperrifle");
        }


        #region HavocProjectile Specific Overrides

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(4, 30, 1);
            CollisionBody.SourceEntity = this;
            // With gravity off, the bullet keeps the direction it was launched with.
            CollisionBody.IgnoreGravity = true;
            CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 4, 30);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = 5;
        }

        public override void Update(float elapsed)
        {
            // The base update runs first, so the position checked below is the one after this
            // frame's movement.
            base.Update(elapsed);

            // Removal is by Y alone, so a shot that only leaves sideways is not removed here.
            if (Position.Y < -200)
                Remove();
        }

        protected override void DrawProjectile()
        {
            ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, Position, ProjectileSprites.SourceRectangle(TextureIndex), Color.White, Rotation,
                                TextureOrigin, 0.5f, SpriteEffects.None, 0);
        }

        #endregion
    }
}
