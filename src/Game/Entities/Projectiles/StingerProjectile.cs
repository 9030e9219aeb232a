/*
 * Defines a missile that flies unarmed at first and then arms itself. While unarmed it deals 10
 * damage over a 35 radius and shows the plain sprite; after Activate it deals 35 damage and shows
 * the armed sprite. Only the network master times the flight, and when it arms, Activate is
 * invoked on the network shadows as well, so all copies switch together. ReCondition puts the
 * projectile back into the unarmed state.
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
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Entities.Objects.Emitters;

namespace BattleHavoc.Game.Entities.Projectiles
{
    class StingerProjectile : HavocProjectile
    {
        #region Declarations
        private DreamscapeEngine.Drawing.Sprites.DynamicSpriteSheet ProjectileSprites;
        private Rectangle TextureSource;
        private Rectangle TextureSource2;
        private Vector2 TextureOrigin;
        private bool IsActive;
        private float FlightDuration;
        /// <summary>
        /// The flight time, in the same units as the elapsed value passed to Update, that must pass
        /// before the missile arms.
        /// </summary>
        private const float C_ACTIVATION_DURATION = 1.0f;
        #endregion

        #region Constructors
        public StingerProjectile(DreamscapeEngine.Game.GameModule gm, DreamscapeEngine.Game.Player p, ushort type)
            : base(gm, p, type)
        {
            this.Damage = 10;
            this.DamageRadius = 35;
            this.ProjectileSprites = ParentModule.Content.Load<DreamscapeEngine.Drawing.Sprites.DynamicSpriteSheet>(DreamscapeEngine.ResourcePool.NoPool, "Textures\\Projectiles\\ProjectilesSpriteSheet");
            this.TextureSource = this.ProjectileSprites.SourceRectangle("stinger_missile");
            this.TextureSource2 = this.ProjectileSprites.SourceRectangle("stinger_missile_armed");
            // The origin comes from the unarmed frame and is used for both frames when drawing.
            this.TextureOrigin = new Vector2(this.TextureSource.Width * 0.5f, this.TextureSource.Height * 0.5f);
            this.LoadExplosionSoundEffect("Sounds\\Weapons\\explosion_small");
            this.LoadLaunchSoundEffect("Sounds\\Weapons\\stinger_fire");
            this.ExplosionParticleEffect = "Effects\\Particles\\default_explosion";
        }
        #endregion

        #region Initializers
        protected override void InitializePhysicsAndCollision()
        {
            this.CollisionBody = BodyFactory.Instance.CreateRectangleBody(8, 17, 1.0f);
            this.CollisionBody.SourceEntity = this;

            this.CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(this.CollisionBody, 8, 17);
            this.CollisionGeometry.CollisionEnabled = true;
            this.CollisionGeometry.CollisionGroup = 5;
        }
        #endregion

        #region Methods
        public override void ReCondition(DreamscapeEngine.Game.Player p)
        {
            base.ReCondition(p);
            // Clears the armed state and the timer and restores the unarmed damage, so the
            // projectile starts over unarmed after ReCondition.
            this.IsActive = false;
            this.FlightDuration = 0.0f;
            this.Damage = 10;
        }
        #endregion

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Shadows never advance the timer; they arm only through the Activate call that the
            // master invokes on them.
            if (this.IsNetworkMaster)
            {
                if (!this.IsActive)
                {
                    this.FlightDuration += elapsed;

                    // At a steady 0.016 per update, the sum first reaches 1.0 on the 63rd update
                    // (1.008), so the missile arms then.
                    if (this.FlightDuration >= StingerProjectile.C_ACTIVATION_DURATION)
                        this.Activate();
                }
            }
        }

        public void Activate()
        {
            this.IsActive = true;
            // Raises the damage from 10 to 35; the damage radius set in the constructor stays the
            // same.
            this.Damage = 35;

            // The master forwards this call by name to its shadows; on a shadow IsNetworkMaster is
            // false, so the call is not forwarded again.
            if (this.IsNetworkMaster)
                this.InvokeMethodOnNetworkShadows("Activate");
        }

        protected override void DrawProjectile()
        {
            // IsActive picks the armed or the unarmed frame from the same sprite sheet.
            this.ParentModule.SpriteBatch.Draw(this.ProjectileSprites.Texture, this.Position, this.IsActive ? this.TextureSource2 : this.TextureSource, Color.White, this.Rotation, this.TextureOrigin, 1.0f,
                SpriteEffects.None, 0.0f);
        }
    }
}
