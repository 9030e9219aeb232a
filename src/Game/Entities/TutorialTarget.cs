/*
 * Implements a static circular tutorial target that can be damaged and then plays a break
 * animation and sound before removing itself. Initialize loads the textures, animation and sound
 * and sets up damage before calling the base. When the engine reports destruction, OnDestroyed
 * checks with the module about tutorial progress. It then either destroys the target or repairs
 * it, depending on RegisterDestruction and the result for TriggerStep.
 */
using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Factories;
using DreamscapeEngine.Game.Damage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BattleHavoc.Game.Entities
{
    public class TutorialTarget : Entity
    {
        private Texture2D TargetTexture;
        private DynamicSpriteSheet DestroyedSheet;
        private DynamicSpriteSheetAnimator DestroyedAnimationPlayer;
        private Vector2 DestroyedAnimationOrigin;
        private SoundEffect TargetDestroyedSoundEffect;
        private SoundEffectInstance TargetDestroyedSoundEffectInstance;
        /// <summary>
        /// Centre of the intact target sprite, matching the 25-unit collision radius.
        /// </summary>
        private static Vector2 TargetOrigin = new Vector2(25, 25);

        // Indicate whether destroying the target should effect advancement in the tutorial
        [EntityFieldSave(LocalOnly = false)]
        public bool RegisterDestruction { get; set; }

        /// <summary>
        /// Defines when in the tutorial this target will fire off.
        /// </summary>
        [EntityFieldSave(LocalOnly = false)]
        public byte TriggerStep { get; set; }

        /// <summary>
        /// Play target destroyed sound effect
        /// </summary>
        private void PlayDestroyedSound()
        {
            if (TargetDestroyedSoundEffectInstance == null)
            {
                TargetDestroyedSoundEffectInstance = TargetDestroyedSoundEffect.Play(1.0f);
                return;
            }

            // Later hits stop the existing instance if it is playing or paused, then call Resume
            // on that same instance.
            if (TargetDestroyedSoundEffectInstance.State != SoundState.Stopped)
                TargetDestroyedSoundEffectInstance.Stop();
            
            TargetDestroyedSoundEffectInstance.Resume();
        }

        public TutorialTarget(GameModule game, Player p, ushort type)
            : base(game, p, type)
        {
            
        }

        public override void Initialize()
        {
            TargetTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.GameData, "Textures\\Objects\\Tutorial\\target");

            // Damage is set up before base.Initialize runs.
            InitializeDamageModule(20);

            DestroyedSheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.GameData, "Textures\\Objects\\Tutorial\\DestroyTargetSheet");
            DestroyedAnimationPlayer = new DynamicSpriteSheetAnimator(DestroyedSheet);
            DestroyedAnimationPlayer.SetFPS(1 / 30.0f);
            // Frame 0 sets the origin for every frame, so the break animation stays centred on
            // Position.
            DestroyedAnimationOrigin = new Vector2(DestroyedSheet.SourceRectangle(0).Width * 0.5f, DestroyedSheet.SourceRectangle(0).Height * 0.5f);

            TargetDestroyedSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.GameData, @"Sounds\Objects\target_break");

            base.Initialize();
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateCircleBody(25f, 1f);

            CollisionBody.SourceEntity = this;
            CollisionBody.IsStatic = true; // No need to calculate movement every frame on something that doesn't move.
            // The circle geometry has radius 25 and 12 segments, the same radius as the body.
            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, 25f, 12);            
        }

        public override void Update(float elapsed)
        {
            // The animator is advanced every frame; it only shows on screen once IsDestroyed is
            // true.
            DestroyedAnimationPlayer.Update(elapsed);

            base.Update(elapsed);
        }

        public override void Draw()
        {
            if (IsDestroyed)
            {
                ParentModule.SpriteBatch.Draw(DestroyedSheet.Texture, Position, DestroyedAnimationPlayer.FrameRectangle, Color.White, Rotation, DestroyedAnimationOrigin, 1.0f, SpriteEffects.None, 1.0f);
            }
            else
            {
                ParentModule.SpriteBatch.Draw(TargetTexture, Position, null, Color.White, Rotation, TargetOrigin, 1.0f, SpriteEffects.None, 1.0f);
            }
        }

        protected override void OnDestroyed(DamageModule module, float damage_delta, Entity source)
        {
            if (RegisterDestruction)
            {
                // Destruction counts only if the module accepts TriggerStep. Otherwise the target
                // is repaired and stays in play, so hitting it at the wrong step has no lasting
                // effect.
                if ((ParentModule as BattleHavocModule).OnTutorialWaypointReached(TriggerStep))
                {
                    DestroyTarget();
                }
                else
                {
                    DamageModule.Repair();
                }
            }
            else
            {
                (ParentModule as BattleHavocModule).OnTutorialTargetDestroyed();

                DestroyTarget();
            }
        }

        private void DestroyTarget()
        {
            // Frames target_01 to target_19 play once, and the entity is removed only when the
            // last frame finishes.
            DestroyedAnimationPlayer.Play("target_01", "target_19", false, delegate { Remove(); });
            PlayDestroyedSound();

            // Collision is removed at once so the breaking target no longer blocks or takes hits
            // while it animates.
            DeImplementCollision();
        }
    }
}
