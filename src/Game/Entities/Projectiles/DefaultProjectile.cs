/*
 * A basic shell drawn from one frame of the shared projectile sprite sheet, with a small
 * explosion, a generic firing sound and a smoke trail. Its physics is an 8 by 17 box of mass 1 in
 * the projectile collision group. DrawProjectile renders the frame centred on Position and turned
 * by Rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Entities.Projectiles {
    /// <summary>
    /// Provides a default projectile.
    /// </summary>
    class DefaultProjectile : HavocProjectile {
        // Data members
        DynamicSpriteSheet ProjectileSprites;
        Rectangle TextureSource;
        Vector2 TextureOrigin;

        // Constructors
        public DefaultProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type) {
            ProjectileSprites = base.ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.InGame, @"Textures\Projectiles\ProjectilesSpriteSheet");
            TextureSource = ProjectileSprites.SourceRectangle("default_bullet");
            // Half the frame size, so the sprite pivots about its middle; a 10 by 20 frame gives
            // an origin of (5, 10).
            TextureOrigin = new Vector2(TextureSource.Width * 0.5f, TextureSource.Height * 0.5f);
            LoadExplosionSoundEffect(@"Sounds\Weapons\explosion_small");
            LoadLaunchSoundEffect(@"Sounds\Weapons\generic_fire");
            ExplosionParticleEffect = "Effects\\Particles\\default_explosion";
            LoadParticleTrail(@"Effects\Particles\trail_smoke");
        }

        // Methods
        protected override void InitializePhysicsAndCollision() {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(8, 17, 1);
            CollisionBody.SourceEntity = this;
            // The geometry matches the body's 8 by 17 size.
            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 8, 17);
            CollisionGeometry.CollisionEnabled = true;
            // In Farseer, geometries that share a nonzero collision group do not collide with each
            // other.
            CollisionGeometry.CollisionGroup = (ushort)EntityCollisionGroup.Projectile;
        }

        protected override void DrawProjectile() {
            ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, base.Position, TextureSource, Color.White, Rotation, TextureOrigin, 1, SpriteEffects.None, 0);
        }
    }
}
