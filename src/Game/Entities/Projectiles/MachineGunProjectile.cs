/*
 * A small bullet projectile that deals 3 damage, collides through a gravity-free 3 by 9 rectangle,
 * and draws one frame from the shared projectile sprite sheet at half scale. It removes itself
 * once it has travelled above Y = -200.
 */
using DreamscapeEngine;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DreamscapeEngine.Drawing.Sprites;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class MachineGunProjectile :  HavocProjectile
    {


        DynamicSpriteSheet ProjectileSprites;
        Rectangle TextureSource;
        Vector2 TextureOrigin;

        public MachineGunProjectile(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {

            Damage = 3;

            ProjectileSprites = this.ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Effects, @"Textures\Projectiles\ProjectilesSpriteSheet");
            TextureSource = this.ProjectileSprites.SourceRectangle("default_bullet");
            // Centring the origin on the source rectangle makes the sprite rotate about its
            // midpoint and makes Position mark the bullet's centre. For example, an 8 by 4 frame
            // gets origin (4, 2).
            TextureOrigin = new Vector2(TextureSource.Width * 0.5f, TextureSource.Height * 0.5f);

            SetSyncDelay(0.5f);

            ExplosionParticleEffect = @"Effects\Particles\machinegun_hit";

        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = DreamscapeEngine.Physics.Factories.BodyFactory.Instance.CreateRectangleBody(3, 9, 1);
            CollisionBody.SourceEntity = this;
            CollisionBody.IgnoreGravity = true;
            // The geometry uses the same 3 by 9 size as the body, so collisions match the body's
            // shape.
            CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 3, 9);
            CollisionGeometry.CollisionEnabled = true;
            CollisionGeometry.CollisionGroup = 5;
        }
        

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            // Projectiles that fly off the top of the world are discarded here rather than waiting
            // to hit something.
            if (Position.Y < -200)
                Remove();

        }

        protected override void DrawProjectile()
        {


            // A scale of 0.5 draws the bullet at half the size of its source rectangle.
            ParentModule.SpriteBatch.Draw(ProjectileSprites.Texture,
                Position, TextureSource, Color.White, Rotation, TextureOrigin, 0.5f, SpriteEffects.None, 0);
        }
    }
}
