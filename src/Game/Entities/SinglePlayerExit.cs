/*
 * Defines the level exit for single player play: a static 75 by 50 sensor area that also runs a
 * particle effect. When a tank body touches the exit while it is enabled, the exit asks the game
 * module whether reaching it counts. If the module accepts, the exit disables itself and plays a
 * checkpoint sound. Refresh re-enables it, and the bounds reported to the engine come from the
 * sensor's bounding box.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Entities.Objects;
using DreamscapeEngine.Game.Entities.Objects.Emitters;

namespace BattleHavoc.Game.Entities
{
    public class SinglePlayerExit : ParticleEmitter
    {
        private SoundEffect CheckpointSoundEffect;
        /// <summary>
        /// Kept after the first play, so later plays reuse this one instance.
        /// </summary>
        private SoundEffectInstance CheckpointSoundEffectInstance;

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
            }
        }

        private void PlayCheckpointSound()
        {
            // The first call creates the instance by playing the sound; later calls stop the
            // instance if it is still playing and then call Resume on that same instance.
            if (this.CheckpointSoundEffectInstance == null)
                this.CheckpointSoundEffectInstance = this.CheckpointSoundEffect.Play(1.0f);
            else
            {
                if (this.CheckpointSoundEffectInstance.State != SoundState.Stopped)
                    this.CheckpointSoundEffectInstance.Stop();

                this.CheckpointSoundEffectInstance.Resume();
            }
        }

        public SinglePlayerExit(DreamscapeEngine.Game.GameModule game, DreamscapeEngine.Game.Player p, ushort type)
            : base(game, p, type)
        {
            this.Flags |= EntityFlags.PartialSync;
            this.EffectPath = "Effects\\Particles\\exit_checkpoint";
            this.Enabled = true;
            // AutoRemove is turned off, and Enabled starts true so the exit can trigger as soon as
            // it exists.
            this.AutoRemove = false;

            this.CheckpointSoundEffect = this.ParentModule.Content.Load<SoundEffect>(DreamscapeEngine.ResourcePool.NoPool, "Sounds\\Objects\\checkpoint");
        }

        protected override void InitializePhysicsAndCollision()
        {
            this.CollisionBody = DreamscapeEngine.Physics.Factories.BodyFactory.Instance.CreateRectangleBody(75, 50, 1.0f);
            this.CollisionBody.SourceEntity = this;
            // The body is static, and its geometry below is marked as a sensor.
            this.CollisionBody.IsStatic = true;

            this.CollisionGeometry = DreamscapeEngine.Physics.Factories.GeomFactory.Instance.CreateRectangleGeom(this.CollisionBody, 75, 50);
            this.CollisionGeometry.IsSensor = true;
        }

        protected override bool OnCollision(DreamscapeEngine.Physics.Collisions.Geom g1, DreamscapeEngine.Physics.Collisions.Geom g2, DreamscapeEngine.Physics.Collisions.ContactList cList)
        {
            if (this.Enabled)
            {
                // Either geometry of the colliding pair may belong to the tank, so both are
                // checked and the tank is taken from whichever one matches.
                if (g1.Body.SourceEntity is BattleHavoc.Game.Entities.Units.Tank || g2.Body.SourceEntity is BattleHavoc.Game.Entities.Units.Tank)
                {
                    BattleHavoc.Game.Entities.Units.Tank t = (g1.Body.SourceEntity is BattleHavoc.Game.Entities.Units.Tank ? g1.Body.SourceEntity as BattleHavoc.Game.Entities.Units.Tank : g2.Body.SourceEntity as BattleHavoc.Game.Entities.Units.Tank);

                    // Contact through the tank's shield geometry does not count; only the tank's
                    // other geometry can trigger the exit.
                    if (g1 == t.ShieldGeometry || g2 == t.ShieldGeometry)
                        return false;

                    // The module decides whether reaching the exit counts. Only when it returns
                    // true does the exit disable itself, so a refused contact can trigger again on
                    // a later collision.
                    if ((this.ParentModule as BattleHavocModule).OnSinglePlayerReachedExit())
                    {
                        this.Enabled = false;
                        this.PlayCheckpointSound();
                    }
                }
            }

            // Returns false on every path, including after a successful trigger.
            return false;
        }

        public override void Refresh()
        {
            base.Refresh();
            // Re-enables the exit after the base refresh, so it can fire again.
            this.Enabled = true;
        }

        public override DreamscapeEngine.RectangleF CreateBoundsRectangleF()
        {
            // The rectangle is left at its default values when there is no collision geometry yet.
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
