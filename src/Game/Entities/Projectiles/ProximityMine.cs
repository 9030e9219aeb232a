using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Entities.Projectiles
{
    /// <summary>
    /// A timed mine that detonates when an entity comes within range.
    /// </summary>
    public class ProximityMine : Entity
    {
        /// <summary>
        /// The mine stays inert for this many seconds, then the deploy animation runs; collision
        /// only turns on after the sensor fade sequence in DeployFinished completes.
        /// </summary>
        private const float C_DEPLOY_DELAY = 1f;    // Length of time after creation before the mine is ready
        /// <summary>
        /// Used both as the collision circle radius and as the damage radius in Detonate, so the
        /// trigger range and the blast range always match.
        /// </summary>
        private const float C_PROXIMITY = 85f;      // Radius around mine that it detonates
        /// <summary>
        /// Order matters: Animate looks these names up by index, 0 for the float scale and 1 for
        /// the Vector4 colour.
        /// </summary>
        private string[] m_mine_fields = new string[]
        {
            // Animation properties
            "SensorScale",
            "SensorDrawColor"
        };

        #region Graphics & Sound
        DynamicSpriteSheet Sheet;
        DynamicSpriteSheetAnimator Animator;
        Vector2 TextureOrigin;

        /// <summary>
        /// Sound that is played when deployed.
        /// </summary>
        protected SoundEffect DeploySoundEffect;

        /// <summary>
        /// Instance of the deploy sound.
        /// </summary>
        protected SoundEffectInstance DeploySoundEffectInstance;

        /// <summary>
        /// Sound that is played when detonated.
        /// </summary>
        protected SoundEffect ExplosionSoundEffect;

        /// <summary>
        /// Instance of the explosion sound.
        /// </summary>
        protected SoundEffectInstance ExplosionSoundEffectInstance;

        /// <summary>
        /// Color that the sensor is drawn.
        /// </summary>
        public Color SensorDrawColor;

        /// <summary>
        /// Scale of the sensor.
        /// </summary>
        public float SensorScale;

        Rectangle SensorRectangle;
        Vector2 SensorOrigin;

        Texture2D RefractionTexture;
        Vector2 RefractionOrigin;

        /// <summary>
        /// Plays the deploy sound.
        /// </summary>
        public void PlayDeploySoundEffect()
        {
            // The first play creates the positional instance and keeps it, so later calls reuse it
            // instead of creating another.
            if (DeploySoundEffectInstance == null)
                DeploySoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(DeploySoundEffect, this);
            else
                ParentModule.SoundManager.PlayPositionalSound(DeploySoundEffectInstance, this);
        }

        /// <summary>
        /// Plays the explosion sound.
        /// </summary>
        protected void PlayExplosionSoundEffect()
        {
            if (ExplosionSoundEffectInstance == null)
                ExplosionSoundEffectInstance = ParentModule.SoundManager.PlayPositionalSound(ExplosionSoundEffect, this);
            else
                ParentModule.SoundManager.PlayPositionalSound(ExplosionSoundEffectInstance, this);
        }

        /// <summary>
        /// ID of deploy animation.
        /// </summary>
        uint DeployAnimationID = 0;
        #endregion

        #region Initialization
        /// <summary>
        /// Creates an instance of this entity.
        /// </summary>
        /// <param name="gm">Game module where this entity is created.</param>
        /// <param name="p">Player that created this entity.</param>
        /// <param name="type">Type of the entity.</param>
        public ProximityMine(GameModule gm, Player p, ushort type)
            : base(gm, p, type)
        {
            // Load the sounds.
            DeploySoundEffect = gm.Content.Load<SoundEffect>(ResourcePool.Level, "Sounds\\Weapons\\proximitymine");
            ExplosionSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Level, "Sounds\\Weapons\\explosion_small");

            // Load the textures.
            Sheet = gm.Content.Load<DynamicSpriteSheet>(ResourcePool.Level, "Textures\\Projectiles\\ProjectilesSpriteSheet");
            // Each mine gets its own animator over the shared sheet, so mines deploy and animate
            // independently.
            Animator = new DynamicSpriteSheetAnimator(Sheet);
            Rectangle mine_rect = Sheet.SourceRectangle("proximitymine_0001");
            TextureOrigin = new Vector2(mine_rect.Width * 0.5f, mine_rect.Height * 0.5f);
            SensorRectangle = Sheet.SourceRectangle("proximitymine_forcefield");
            SensorOrigin = new Vector2(SensorRectangle.Width * 0.5f, SensorRectangle.Height * 0.5f);

            RefractionTexture = gm.Content.Load<Texture2D>(ResourcePool.Level, "Textures\\Effects\\Refraction\\proximity_mine");
            RefractionOrigin = new Vector2(RefractionTexture.Width * 0.5f, RefractionTexture.Height * 0.5f);

            // Detonation is sent as a shadow message by the network master, so every peer's copy
            // must be a network object to receive it.
            Flags |= EntityFlags.IsNetworkObject;
            IsTemporary = true;
            // A delay of 0.5 seconds between syncs, so the mine resyncs more often than the
            // default the inline note implies.
            SetSyncDelay(0.5f);     // Proximity mines need a higher resync 
        }

        /// <summary>
        /// Sets up physics and collision.
        /// </summary>
        protected override void InitializePhysicsAndCollision()
        {
            // The body radius is the trigger range rather than the mine's visible size; the sprite
            // is drawn separately at its own size.
            CollisionBody = BodyFactory.Instance.CreateCircleBody(C_PROXIMITY, 1f);
            CollisionBody.SourceEntity = this;
            CollisionBody.IgnoreGravity = true;
            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, C_PROXIMITY, 10);

            // As a sensor the geometry reports overlaps without pushing tanks, and OnCollision
            // returns false to skip contact calculation.
            CollisionGeometry.IsSensor = true;
        }

        /// <summary>
        /// Implements this entity. This should only be called once.
        /// </summary>
        public override void Implement()
        {
            base.Implement();
            Animator.IsStopped = true;
            Animator.GoToFrame("proximitymine_0001");
            // Until Activate runs, tanks can sit inside the radius without triggering a
            // detonation.
            CollisionGeometry.CollisionEnabled = false; // Active status requires deploy animation to finish
            SensorDrawColor = Color.TransparentWhite;
            SensorScale = 0.5f; // Slightly larger then the actual mine

            // A nonzero ID marks a pending deploy. Remove cancels it, and Draw hides the
            // refraction while it is pending.
            DeployAnimationID = ParentModule.TaskScheduler.ScheduleTask(C_DEPLOY_DELAY, Deploy, false);
        }

        /// <summary>
        /// Deploys the proximity mine.
        /// </summary>
        private void Deploy()
        {
            // The frames run from 0001 to 0028 without looping; DeployFinished then starts the
            // sensor fade chain.
            Animator.Play("proximitymine_0001", "proximitymine_0028", false, DeployFinished);
            PlayDeploySoundEffect();
            // Clearing the ID means a later Remove does not cancel a task that has already run.
            DeployAnimationID = 0;
        }

        /// <summary>
        /// Callback when deploy animation has finished.
        /// </summary>
        private void DeployFinished()
        {
            // Finish the sensor animation
            ParentModule.Animator.Animate(this, "SensorScale", 0.5f,
                1f, 0.1f);
            // Chain: fade in over 0.1s, dip to alpha 100 over 0.2s, return to white over 0.1s,
            // then Activate. The mine arms about 0.4s after the animation ends.
            ParentModule.Animator.Animate(this, "SensorDrawColor", Color.TransparentWhite,
                Color.White, 0.1f, () =>
            {
                ParentModule.Animator.Animate(this, "SensorDrawColor", Color.White,
                    new Color(255, 255, 255, 100), 0.2f, () =>
                    {
                        ParentModule.Animator.Animate(this, "SensorDrawColor", Color.White,
                            0.1f, Activate);
                    });
            });            
        }

        /// <summary>
        /// Activates the durability and damage of the proximity mine.
        /// </summary>
        private void Activate()
        {
            CollisionGeometry.CollisionEnabled = true;
        }
        #endregion

        #region Updating and Drawing
        /// <summary>
        /// Updates this entity.
        /// </summary>
        /// <param name="elapsed">Amount of time in seconds since the last update.</param>
        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            Animator.Update(elapsed);
        }

        /// <summary>
        /// Draws this entity.
        /// </summary>
        public override void Draw()
        {
            Color newClr = ControllingPlayer.Color.Color;
            // While the sensor is fully opaque it uses the owner's colour directly. Otherwise the
            // owner's RGB is combined with the animated alpha, so fades keep the team tint.
            ParentModule.SpriteBatch.Draw(Sheet.Texture, Position, SensorRectangle,
                SensorDrawColor.A == 255 ? ControllingPlayer.Color.Color : new Color(newClr.R, newClr.G, newClr.B, SensorDrawColor.A), 0f,
                SensorOrigin, SensorScale,
                SpriteEffects.None, 0f);

            // Draw the mine
            ParentModule.SpriteBatch.Draw(Animator.Texture, Position, Animator.FrameRectangle,
                Color.White, 0f,
                TextureOrigin, 1f,
                SpriteEffects.None, 0f);

            // Draw the refraction
            if (DeployAnimationID == 0 && SensorScale > 0.25f && SensorDrawColor.A > 100)
                ParentModule.EffectManager.RefractionEffect.Draw(RefractionTexture, Position, null,
                    Color.White, 0f,
                    RefractionOrigin, new Vector2(SensorScale * 0.7f),
                    DreamMath.Pulsate(ParentModule.ParentGame.TotalElapsedGameTime, 5f, 0.01f, 0.03f));
        }
        #endregion

        #region Collision & Damage
        /// <summary>
        /// Handles mine collision.
        /// </summary>
        /// <param name="g1">First geometry.</param>
        /// <param name="g2">Second geometry.</param>
        /// <param name="cList">Contact list of collision.</param>
        /// <returns>Whether to calculate contacts.</returns>
        protected override bool OnCollision(Geom g1, Geom g2, ContactList cList)
        {
            // Only the master decides to detonate. Other peers detonate when they receive the
            // shadow message in ReadNetworkMessage.
            if (IsNetworkMaster)
            {
                // Get other entity
                Entity entity = g1.Body.SourceEntity == this ? g2.Body.SourceEntity : g1.Body.SourceEntity;

                // Check if the mine collided with a player of a different faction
                if (entity is Units.Tank && !entity.IsDestroyed &&
                    entity.ControllingPlayer != ControllingPlayer)
                {
                    Detonate(Position);
                }
            }

            // Returning false lets tanks pass through the sensor without a physical response.
            return false;
        }

        /// <summary>
        /// Sends a message that the mine is detonating.
        /// </summary>
        /// <param name="position">Position of the detonation.</param>
        private void SendDetonateMessage(Vector2 position)
        {
            // Action byte 1 must match the case in ReadNetworkMessage; the position is packed into
            // one uint32.
            PacketWriter writer = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(ID);
            writer.Write((byte)1);  // Detonate action
            writer.Write(Compression.Pack(position));   // Write position
            ParentModule.NetworkManager.MessageManager.SendShadowMessage();
        }

        /// <summary>
        /// Reads a proximity mine network message.
        /// </summary>
        /// <param name="reader">Packet reader with the network data.</param>
        public override void ReadNetworkMessage(PacketReader reader)
        {
            byte action = reader.ReadByte();

            // Unknown action bytes are ignored, and their remaining payload is not read.
            switch (action)
            {
                // Detonating
                case 1:

                    // Read position and detonate
                    Vector2 position = Compression.UnPackVector2(reader.ReadUInt32());
                    Detonate(position);
                    break;
            }
        }

        /// <summary>
        /// Detonates the proximity mine and sends the network message if applicable.
        /// </summary>
        /// <param name="position">Position of the projectile.</param>
        private void Detonate(Vector2 position)
        {
            // Peers reach this method from the network message, where IsNetworkMaster is false, so
            // they do not send the message again.
            if (IsNetworkMaster)
                SendDetonateMessage(position);

            // Dish out some pain
            DamageFramework.ApplyRadiusDamage(35, position, C_PROXIMITY, false, this);

            // Boom!
            PlayExplosionSoundEffect();
            // The particles use the local Position, while the damage uses the passed position.
            ParentModule.EffectManager.ParticleManager.CreateParticleEmitter("Effects\\Particles\\proximitymine_explosion",
                Position, false);
            Remove();
        }

        /// <summary>
        /// Removes this entity and cancels a pending deploy.
        /// </summary>
        public override void Remove()
        {
            // This stops the scheduled Deploy from firing on an entity that has already been
            // removed.
            if (DeployAnimationID != 0)
            {
                ParentModule.TaskScheduler.CancelTask(DeployAnimationID);
                DeployAnimationID = 0;
            }

            base.Remove();
        }
        #endregion

        #region Animation IAnimatable
        #region Animatable Properties
        /// <summary>
        /// Gets a list of the fields that can be animated.
        /// </summary>
        public override string[] AnimatableFields
        {
            // A new array is built on every access. The base fields come first, so the base
            // indices stay valid.
            get
            {
                // Combine animatable fields of base class
                string[] combinedFields = new string[base.AnimatableFields.Length + m_mine_fields.Length];
                base.AnimatableFields.CopyTo(combinedFields, 0);
                m_mine_fields.CopyTo(combinedFields, base.AnimatableFields.Length);
                return combinedFields;
            }
        }
        #endregion

        #region Animate
        /// <summary>
        /// Animates a specific property of this object.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        /// <param name="value">New value of the property.</param>
        public override void Animate(string property, float value)
        {
            // Sensor scale
            if (property == m_mine_fields[0])
                SensorScale = value;
            else
                base.Animate(property, value);
        }

        /// <summary>
        /// Animates a specific property of this object.
        /// </summary>
        /// <param name="property">Name of the property.</param>
        /// <param name="value">New value of the property.</param>
        public override void Animate(string property, Vector4 value)
        {
            // Sensor draw color
            if (property == m_mine_fields[1])
                SensorDrawColor = new Color(value);
            else
                base.Animate(property, value);
        }
        #endregion
        #endregion
    }
}
