/*
 * Implements a static, destructible target that draws as a plain sprite until its damage module
 * destroys it. It then plays a one-shot break animation and sound and drops its collision.
 * OnDestroyed informs the BattleHavocModule and calls DestroyTarget, while Refresh repairs the
 * damage and restores collision so the same target can be hit again. Update advances the break
 * animation every frame, and Draw picks the sprite by IsDestroyed.
 */
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Animation;
using Microsoft.Xna.Framework.Audio;

namespace BattleHavoc.Game.Entities
{
    public class SinglePlayerTarget : Entity
    {
        #region Variables
        /// <summary>
        /// This draw origin is shared by all targets. At 25,25 it matches the 25 radius of the
        /// collision circle, so the sprite is centred on the body.
        /// </summary>
        static Vector2 TargetOrigin = new Vector2(25, 25);

        Texture2D TargetTexture;

        DynamicSpriteSheet DestroyedSheet;
        DynamicSpriteSheetAnimator DestroyedAnimationPlayer;
        Vector2 DestroyedAnimationOrigin;

        SoundEffect TargetDestroyedSoundEffect;
        /// <summary>
        /// Kept so that later destructions reuse the same sound instance instead of playing a new
        /// one.
        /// </summary>
        SoundEffectInstance TargetDestroyedSoundEffectInstance;
        #endregion

        #region Properties
        [EntityFieldSave(LocalOnly = false)]
        public bool RegisterDestruction { get; set; }

        [EntityFieldSave(LocalOnly = false)]
        public byte TriggerStep { get; set; }
        #endregion

        #region Constructors
        public SinglePlayerTarget(GameModule game, Player p, ushort type)
            : base(game, p, type)
        {
            
        }
        #endregion

        #region Methods
        public override void Initialize()
        {
            TargetTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.GLOBAL, "Textures\\Objects\\Tutorial\\target");

            InitializeDamageModule(20);

            DestroyedSheet = (DynamicSpriteSheet)ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.GLOBAL, "Textures\\Objects\\Tutorial\\DestroyTargetSheet");
            DestroyedAnimationPlayer = new DynamicSpriteSheetAnimator(DestroyedSheet);
            DestroyedAnimationPlayer.SetFPS(1 / 30.0f);
            // The origin is the centre of the first frame, so each break frame is drawn centred on
            // Position, like the intact sprite.
            DestroyedAnimationOrigin = new Vector2(DestroyedSheet.SourceRectangle(0).Width * 0.5f, DestroyedSheet.SourceRectangle(0).Height * 0.5f);

            TargetDestroyedSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.GLOBAL, "Sounds\\Objects\\target_break");

            base.Initialize();
        }

        private void PlayDestroyedSound()
        {
            // The first destruction plays the effect and keeps the returned instance. Later ones
            // stop that instance if it is not already stopped, then call Resume on it.
            if (TargetDestroyedSoundEffectInstance == null)
                TargetDestroyedSoundEffectInstance = TargetDestroyedSoundEffect.Play(1.0f);
            else
            {
                if (!(TargetDestroyedSoundEffectInstance.State == SoundState.Stopped))
                    TargetDestroyedSoundEffectInstance.Stop();

                TargetDestroyedSoundEffectInstance.Resume();
            }
        }

        protected override void InitializePhysicsAndCollision()
        {
            CollisionBody = BodyFactory.Instance.CreateCircleBody(25, 1);
            CollisionBody.SourceEntity = this;
            // The body is static, so shots hit the target without moving it.
            CollisionBody.IsStatic = true;

            CollisionGeometry = GeomFactory.Instance.CreateCircleGeom(CollisionBody, 25, 12);
        }

        public override void Update(float elapsed)
        {
            DestroyedAnimationPlayer.Update(elapsed);

            base.Update(elapsed);
        }

        public override void Draw()
        {
            // IsDestroyed chooses between the current break-animation frame and the intact
            // texture, using the matching origin for each.
            if (IsDestroyed)
            {
                ParentModule.SpriteBatch.Draw(DestroyedSheet.Texture, Position, DestroyedAnimationPlayer.FrameRectangle, Color.White, Rotation, DestroyedAnimationOrigin, 1.0f, SpriteEffects.None, 1.0f);
            }
            else
            {
                ParentModule.SpriteBatch.Draw(TargetTexture, Position, null, Color.White, Rotation, TargetOrigin, 1.0f, SpriteEffects.None, 1);
            }
        }

        protected override void OnDestroyed(DamageModule module, float damage_delta, Entity source)
        {
            (ParentModule as BattleHavocModule).OnSinglePlayerTargetDestroyed();

            DestroyTarget();
        }

        private void DestroyTarget()
        {
            // Plays the frames from target_01 to target_19, passing false as the third argument.
            // Collision is then removed, so further shots pass through the broken target.
            DestroyedAnimationPlayer.Play("target_01", "target_19", false);
            PlayDestroyedSound();

            DeImplementCollision();
        }

        public override void Refresh()
        {
            // The target is repaired only when it is destroyable, but collision is restored in
            // either case, which undoes DestroyTarget.
            if (IsDestroyable)
                DamageModule.Repair();

            ImplementCollision();
        }
        #endregion
    }
}
