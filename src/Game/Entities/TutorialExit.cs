/*
 * Marks a tutorial checkpoint as a sensor area with a particle effect. When a tank's hull overlaps
 * it while it is enabled, it reports TriggerStep to the module's OnTutorialWaypointReached. If the
 * module accepts, the exit disables itself, which also stops its effect, and plays a checkpoint
 * sound. Every collision returns false.
 */
using System;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Objects.Emitters;
using DreamscapeEngine.Animation;

using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Factories;

using BattleHavoc.Game.Entities.Units;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace BattleHavoc.Game.Entities
{
    public class TutorialExit : ParticleEmitter
    {
        private byte m_trigger_step;

        /// <summary>
        /// TriggerStep is saved with the entity and identifies which tutorial waypoint this exit
        /// reports.
        /// </summary>
        [EntityFieldSave(LocalOnly = false)]
        public byte TriggerStep
        {
            get { return m_trigger_step; }
            set { m_trigger_step = value; }
        }

        private bool m_enabled;

        private bool Enabled
        {
            get { return m_enabled; }
            set 
            {
                m_enabled = value;
                // Also toggles the running effect, so ActiveEffectInstance must already exist
                // whenever Enabled is set, including in the constructor.
                ActiveEffectInstance.IsActive = value;
            }
        }

        private SoundEffect CheckpointSoundEffect;
        private SoundEffectInstance CheckpointSoundEffectInstance;

        private void PlayCheckpointSound()
        {
            // The first call plays the sound and keeps the returned instance; later calls stop
            // that instance if it is not stopped and resume it.
            if (CheckpointSoundEffectInstance == null) { CheckpointSoundEffectInstance = CheckpointSoundEffect.Play(1.0f); return; }
            if (CheckpointSoundEffectInstance.State != SoundState.Stopped) { CheckpointSoundEffectInstance.Stop(); }
            CheckpointSoundEffectInstance.Resume();
        }

        public TutorialExit(GameModule game, Player p, ushort type) : base(game, p, type)
        {
            Flags |= EntityFlags.PickUp;

            EffectPath = "Effects\\Particles\\exit_checkpoint";
            Enabled = true;
            // AutoRemove is false, so the emitter stays as an entity after it is disabled.
            AutoRemove = false;

            CheckpointSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.GLOBAL, "Sounds\\Objects\\checkpoint");
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateRectangleBody(75.0F, 50.0F, 1.0F);
            CollisionBody.SourceEntity = this;

            CollisionGeometry = GeomFactory.Instance.CreateRectangleGeom(CollisionBody, 75.0F, 50.0F);
            // As a sensor, the area reports overlaps to OnCollision for checking.
            CollisionGeometry.IsSensor = true;
        }

        protected override bool OnCollision(Geom g1, Geom g2, ContactList cList)
        {
            if (Enabled == false)
            {
                return false;
            }

            if (g1.Body.SourceEntity is Tank || g2.Body.SourceEntity is Tank)
            {
                // Whichever geometry belongs to the tank is chosen; if both do, g1's tank wins.
                Tank tank = g1.Body.SourceEntity is Tank ? g1.Body.SourceEntity as Tank : g2.Body.SourceEntity as Tank;

                // Touching only the tank's shield geometry is ignored, so only the tank's other
                // geometry can trigger the checkpoint.
                if (g1 == tank.ShieldGeometry || g2 == tank.ShieldGeometry)
                {
                    return false;
                }

                // Disabling only on acceptance lets a rejected step fire again on a later contact;
                // once accepted, later contacts hit the check at the top and exit.
                if ((ParentModule as BattleHavocModule).OnTutorialWaypointReached(TriggerStep))
                {
                    Enabled = false;
                    PlayCheckpointSound();
                }
                
            }

            return false;
        }
        public override RectangleF CreateBoundsRectangleF()
        {
            RectangleF result = new RectangleF();

            // With no geometry, an all-zero rectangle is returned; otherwise it mirrors the
            // geometry's axis-aligned bounds.
            if (CollisionGeometry != null)
            {
                result.X = CollisionGeometry.AABB.Min.X;
                result.Y = CollisionGeometry.AABB.Min.Y;
                result.Width = CollisionGeometry.AABB.Width;
                result.Height = CollisionGeometry.AABB.Height;
            }

            return result;
        }
    }
}
