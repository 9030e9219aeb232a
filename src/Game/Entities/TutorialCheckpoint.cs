/*
 * Defines a tutorial checkpoint: a static, trapezoid-shaped physics object drawn as a marker with
 * a caption, which runs a particle effect while it is enabled. When a tank body touches an enabled
 * checkpoint, the checkpoint reports its TriggerStep to the game module. If the module accepts
 * that step, the checkpoint disables itself, which switches it to its disabled texture and stops
 * its effect, and it plays a sound. TriggerStep and CheckpointString carry the save attribute, and
 * setting the caption also recomputes where the caption is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Entities.Objects.Emitters;

namespace BattleHavoc.Game.Entities
{
    public class TutorialCheckpoint : ParticleEmitter
    {
        private byte m_trigger_step = 0;
        /// <summary>
        /// The step number that is handed to OnTutorialWaypointReached; the module's answer decides
        /// whether this checkpoint completes.
        /// </summary>
        [DreamscapeEngine.Game.Entities.EntityFieldSave(LocalOnly=false)]
        public byte TriggerStep
        {
            get
            {
                return this.m_trigger_step;
            }
            set
            {
                this.m_trigger_step = value;
            }
        }

        private bool m_enabled = false;
        private bool Enabled
        {
            get
            {
                return this.m_enabled;
            }
            set
            {
                this.m_enabled = value;
                // Also switches the particle effect on or off, so ActiveEffectInstance must exist
                // whenever Enabled is set, including in the constructor.
                this.ActiveEffectInstance.IsActive = value;
            }
        }

        private string m_checkpoint_string = String.Empty;
        [DreamscapeEngine.Game.Entities.EntityFieldSave(LocalOnly = false)]
        public string CheckpointString
        {
            get
            {
                return this.m_checkpoint_string;
            }
            set
            {
                this.m_checkpoint_string = value;
                // Centres the caption on the position and then lowers it, using CheckpointFont,
                // which the constructor loads. For text measuring 200 by 40, the origin becomes
                // (100, 20) and then (100, -27), so the text is drawn from 27 to 67 below the
                // position, with its middle 47 below.
                this.CheckpointStringOrigin = this.CheckpointFont.MeasureString(this.m_checkpoint_string) * 0.5f;
                this.CheckpointStringOrigin.Y -= 47;
            }
        }

        private SpriteFont CheckpointFont;
        private Texture2D TextureEnabled;
        private Texture2D TextureDisabled;

        private Vector2 TextureOrigin;
        private Vector2 CheckpointStringOrigin;

        private SoundEffect CheckpointSoundEffect;
        private SoundEffectInstance CheckpointSoundEffectInstance;

        /// <summary>
        /// The first call creates the instance by playing the sound; later calls stop the instance
        /// if it is still playing and then call Resume on that same instance.
        /// </summary>
        private void PlayCheckpointSound()
        {
            if (this.CheckpointSoundEffectInstance == null)
                this.CheckpointSoundEffectInstance = this.CheckpointSoundEffect.Play(1.0f);
            else
            {
                if (this.CheckpointSoundEffectInstance.State != SoundState.Stopped)
                    this.CheckpointSoundEffectInstance.Stop();

                this.CheckpointSoundEffectInstance.Resume();
            }
        }

        public TutorialCheckpoint(DreamscapeEngine.Game.GameModule game, DreamscapeEngine.Game.Player p, ushort type)
            : base(game, p, type)
        {
            this.Flags |= EntityFlags.PartialSync;
            this.EffectPath = "Effects\\Particles\\checkpoint";
            this.Enabled = true;
            this.AutoRemove = false;
            this.TextureEnabled = game.Content.Load <Texture2D> (DreamscapeEngine.ResourcePool.NoPool, "Textures\\Objects\\Tutorial\\checkpoint_red");
            this.TextureDisabled = game.Content.Load<Texture2D>(DreamscapeEngine.ResourcePool.NoPool, "Textures\\Objects\\Tutorial\\checkpoint_green");

            // The origin is centred horizontally on the enabled texture and sits 7 pixels down
            // from its top; the same origin is also used for the disabled texture.
            this.TextureOrigin = new Vector2(this.TextureEnabled.Width * 0.5f, 7);
            // The font is loaded from the global pool, while every other asset here uses NoPool.
            this.CheckpointFont = game.Content.Load<SpriteFont>(DreamscapeEngine.ResourcePool.Global, "Fonts\\Bionic_32");
            this.CheckpointSoundEffect = this.ParentModule.Content.Load<SoundEffect>(DreamscapeEngine.ResourcePool.NoPool, "Sounds\\Objects\\checkpoint");
        }

        protected override void InitializePhysicsAndCollision()
        {
            // Five points run from (-45, 10) through three points at y = -7 to (45, 10). Closing
            // the shape gives a trapezoid that is 90 wide at y = 10, 44 wide at y = -7, and 17
            // tall.
            Vertices insides = new Vertices(new Vector2[] { new Vector2(-45, 10), new Vector2(-21, -7), new Vector2(0, -7), new Vector2(23, -7), new Vector2(45, 10) });
            // The edges are split into shorter pieces before the body and the geometry are both
            // built from this same vertex list.
            insides.SubDivideEdges(5.0f);

            this.CollisionBody = DreamscapeEngine.Physics.Factories.BodyFactory.Instance.CreatePolygonBody(insides, 1.0f);
            this.CollisionBody.SourceEntity = this;
            // The body is static, and unlike the exit, this geometry is not marked as a sensor.
            this.CollisionBody.IsStatic = true;

            this.CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreatePolygonGeom(this.CollisionBody, insides, 5.0f);
        }

        public override void Draw()
        {
            // Enabled picks the texture: the enabled texture before the step is reached, and the
            // disabled texture after.
            if(this.Enabled)
                this.ParentModule.SpriteBatch.Draw(this.TextureEnabled, this.SimulationPosition, null, Color.White, 0.0f, this.TextureOrigin, 1.0f, SpriteEffects.None, 0.0f);
            else
                this.ParentModule.SpriteBatch.Draw(this.TextureDisabled, this.SimulationPosition, null, Color.White, 0.0f, this.TextureOrigin, 1.0f, SpriteEffects.None, 0.0f);

            // The caption is drawn at layer depth 1.0 while the marker uses 0.0, and it is always
            // black, whether or not the checkpoint is enabled.
            this.ParentModule.SpriteBatch.DrawString(this.CheckpointFont, this.m_checkpoint_string, this.SimulationPosition, Color.Black, 0.0f, this.CheckpointStringOrigin, 1.0f, SpriteEffects.None, 1.0f);
        }

        protected override bool OnCollision(DreamscapeEngine.Physics.Collisions.Geom g1, DreamscapeEngine.Physics.Collisions.Geom g2, DreamscapeEngine.Physics.Collisions.ContactList cList)
        {
            if (this.Enabled)
            {
                if (g1.Body.SourceEntity is BattleHavoc.Game.Entities.Units.Tank || g2.Body.SourceEntity is BattleHavoc.Game.Entities.Units.Tank)
                {
                    BattleHavoc.Game.Entities.Units.Tank t = (g1.Body.SourceEntity is BattleHavoc.Game.Entities.Units.Tank ? g1.Body.SourceEntity as BattleHavoc.Game.Entities.Units.Tank : g2.Body.SourceEntity as BattleHavoc.Game.Entities.Units.Tank);

                    // Contact through the tank's shield geometry is ignored, and this path returns
                    // false.
                    if (g1 == t.ShieldGeometry || g2 == t.ShieldGeometry)
                        return false;

                    // Only when the module accepts this step does the checkpoint disable itself;
                    // if the module refuses, a later contact tries again.
                    if ((this.ParentModule as BattleHavocModule).OnTutorialWaypointReached(this.TriggerStep))
                    {
                        this.Enabled = false;
                        this.PlayCheckpointSound();
                    }
                }
            }

            // Every path except a shield contact returns true, including when the checkpoint is
            // disabled or when neither body is a tank.
            return true;
        }

        public override DreamscapeEngine.RectangleF CreateBoundsRectangleF()
        {
            // Default values are returned if the geometry has not been created yet.
            DreamscapeEngine.RectangleF r = new DreamscapeEngine.RectangleF();

            if (this.CollisionGeometry != null)
            {
                r.X = this.CollisionGeometry.AABB.Min.X;
                r.Y = this.CollisionGeometry.AABB.Min.Y;
                r.Width = this.CollisionGeometry.AABB.Width;
                r.Height = this.CollisionGeometry.AABB.Height;
            }

            return r;
        }
    }
}
