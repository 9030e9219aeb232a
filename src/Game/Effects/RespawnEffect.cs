/*
 * Shows a full-height respawn column. Activate places a 60-pixel-wide strip centred on a
 * horizontal position and fades its tint in from transparent. When that fade completes,
 * EndResurrectionEffect fades the tint back out and then clears IsActive. The module's animator
 * drives the tint through the IAnimatable members, which accept only the one Vector4 property
 * listed in AnimatableFields. Update advances the sprite-sheet frames, and Draw stretches the
 * current frame into the strip.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game.Effects
{
    class RespawnEffect : IEffect, IAnimatable
    {
        #region Members
        private BattleHavocModule ParentModule;

        //Drawing
        Rectangle ResurrectionRectangle;
        DynamicSpriteSheet ResurrectionSpriteSheet;
        DynamicSpriteSheetAnimator ResurrectionAnimator;
        public Color ResurrectionSpriteDrawColor;
        #endregion

        #region IEffect
        public bool IsAdditive
        {
            get { return false; }
        }

        public bool IsActive
        {
            get;
            private set;
        }
        #endregion

        #region IAnimatable
        /// <summary>
        /// These are the names the animator may drive. The Vector4 overload compares against entry
        /// 0, so reordering this array changes which property it accepts.
        /// </summary>
        private string[] m_animatable_fields = 
        {
            "ResurrectionSpriteDrawColor"
        };

        public string[] AnimatableFields
        {
            get { return m_animatable_fields; }
        }

        public void Animate(string property, float value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector2 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector3 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        /// <summary>
        /// This is the only overload that accepts a property: a matching name turns the vector into
        /// the draw colour, and any other name throws.
        /// </summary>
        public void Animate(string property, Vector4 value)
        {
            if (property == m_animatable_fields[0])
                ResurrectionSpriteDrawColor = new Color(value);
            else
                throw new NotImplementedException("This property has not been implemented for animation!");
        }
        #endregion

        public RespawnEffect(GameModule module)
        {
            ParentModule = module as BattleHavocModule;

            ResurrectionSpriteSheet = ParentModule.Content.Load<DynamicSpriteSheet>(DreamscapeEngine.ResourcePool.C_DYNAMIC_RESOURCES, "Textures\\Effects\\DM_Resurrection\\SpriteSheet");
            ResurrectionAnimator = new DynamicSpriteSheetAnimator(ResurrectionSpriteSheet);
            ResurrectionAnimator.SetFPS(1.0f/30.0f);
        }

        #region Methodss

        public void Activate(Color c, Vector2 position)
        {
            // The strip runs the whole mission height from y = 0. For position.X = 500 it covers x
            // 470 to 530.
            ResurrectionRectangle = new Rectangle((int)position.X - 30, 0, 60, (int)ParentModule.ActiveMission.MissionSize.Y);
            IsActive = true;

            // Resetting the tint makes a reactivation start from transparent rather than from
            // whatever colour an earlier fade left behind.
            ResurrectionSpriteDrawColor = Color.TransparentWhite;

            // This fades in to c over 0.2 and chains EndResurrectionEffect as the completion
            // callback, so one full cycle is 0.2 in and 1.5 out.
            ParentModule.Animator.Animate(this, "ResurrectionSpriteDrawColor", Color.TransparentWhite, c, 0.2f, EndResurrectionEffect);
            ResurrectionAnimator.Play("resurection01", "resurection30", true);
        }

        public void EndResurrectionEffect()
        {
            // The fade-out starts from the tint current at the time of the call. IsActive is
            // cleared only in the completion callback, so the effect counts as active until the
            // fade-out ends.
            ParentModule.Animator.Animate(this, "ResurrectionSpriteDrawColor", ResurrectionSpriteDrawColor, Color.TransparentWhite, 1.5f, () => { IsActive = false; });
        }

        public void Draw(SpriteBatch sb)
        {
            sb.Draw(
                ResurrectionAnimator.Texture,
                ResurrectionRectangle,
                ResurrectionAnimator.FrameRectangle,
                ResurrectionSpriteDrawColor);
        }

        public void Update(float elapsed)
        {
            ResurrectionAnimator.Update(elapsed);
        }
        #endregion
    }
}
