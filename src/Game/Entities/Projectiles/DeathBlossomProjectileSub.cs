/*
 * Defines a small explosive projectile that deals 100 damage in a 35-unit radius and uses a small
 * explosion sound and particle effect. The constructor loads the "deathsblossom_sub" region of the
 * shared projectile sprite sheet and centres its origin. InitializePhysicsAndCollision builds a
 * circular body and geometry of radius 8 with collisions enabled. DrawProjectile draws the sprite
 * at the projectile's position and rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Objects;


using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;


using BattleHavoc.Game.Entities.Projectiles;
using BattleHavoc.Game.Entities.Units;



using HavocProjectile = BattleHavoc.Game.Entities.Projectiles.HavocProjectile;


namespace BattleHavoc.Game.Entities.Projectiles
{
    class DeathBlossomProjectileSub : HavocProjectile
    {
        private DynamicSpriteSheet ProjectileSprites;
        private Rectangle TextureSource;        // Source Rectangle
        private Vector2 TextureOrigin;          // Origin of texture


        public DeathBlossomProjectileSub(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            Damage = 100;
            DamageRadius = 35;
            ProjectileSprites = base.ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.UIContent, @"Textures\Projectiles\ProjectilesSpriteSheet");
            TextureSource = ProjectileSprites.SourceRectangle("deathsblossom_sub");
            // The origin is the centre of the source region, so Position marks the sprite's middle
            // and rotation turns it about that point.
            TextureOrigin = new Vector2(TextureSource.Width * 0.5f, TextureSource.Height * 0.5f);


            LoadExplosionSoundEffect(@"Sounds\Weapons\explosion_small");
            ExplosionParticleEffect = @"Effects\Particles\small_explosion";

        }

        protected override void InitializePhysicsAndCollision()
        {

            CollisionBody = BodyFactory.Instance.CreateCircleBody(8f, 1f);
            // The body is linked back to this projectile through SourceEntity.
            CollisionBody.SourceEntity = this;
            // The circle is outlined with 12 edges, as the grenade's of the same radius.
            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, 8f, 12);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = 5;
        }

        protected override void DrawProjectile()
        {
            // The sprite is drawn at scale 1, untinted, with the rotation and centred origin set
            // in the constructor.
            base.ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture, Position, TextureSource, Color.White, Rotation, TextureOrigin, 1f, SpriteEffects.None, 0);
        }
    }
}
