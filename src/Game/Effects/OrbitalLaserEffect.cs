/*
 * Plays an orbital strike: a vertical laser sprite animation over a full-height column of the
 * mission, a camera shake, and a brief white flash over the whole mission. Activate sets up both
 * rectangles and starts the strip animation and the flash. The module's Animator drives the flash
 * colour under the field name ScreenOverlayColor, in two chained stages that fade in and then out.
 * The laser frames advance only when Update is called. IsActive turns false when the strip
 * finishes or when Cancel is called.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BattleHavoc.Game;
using BattleHavoc.Game.Entities;
using BattleHavoc.Game.Objects;
using BattleHavoc.Game.Objects.Devices;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Drawing.Sprites;
using DreamscapeEngine.Effects;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Physics.Collisions;
using DreamscapeEngine.Physics.Dynamics;
using DreamscapeEngine.Networking;

#endregion

namespace BattleHavoc.Game.Effects
{
    class OrbitalLaserEffect : IEffect, IAnimatable
    {
        private BattleHavocModule ParentModule;

        private Rectangle LaserRectangle;

        private DynamicSpriteSheet OrbitalLaserSpriteSheet;

        private DynamicSpriteSheetAnimator LaserAnimator;

        private Texture2D ScreenOverlayTexture;
        /// <summary>
        /// Public so the flash colour can be read and set from outside. A value of exactly
        /// TransparentWhite means Draw skips the overlay.
        /// </summary>
        public Color ScreenOverlayColor;

        public Rectangle ScreenOverlayRectangle;

        public bool IsAdditive { get { return false; } }
        public bool IsActive { get; private set; }

        public string[] AnimatableFields { get { return m_animatable_fields; } }
        public void Animate(string property, float value) { throw new NotImplementedException("This property has not been implemented for animation!"); }
        public void Animate(string property, Vector2 value) { throw new NotImplementedException("This property has not been implemented for animation!"); }
        public void Animate(string property, Vector3 value) { throw new NotImplementedException("This property has not been implemented for animation!"); }
        /// <summary>
        /// This is the only animatable case: a Vector4 addressed to ScreenOverlayColor becomes the
        /// overlay colour, and every other name or value type throws. A new animatable field needs
        /// both an entry in m_animatable_fields and a branch here.
        /// </summary>
        public void Animate(string property, Vector4 value) { if (property == m_animatable_fields[0]) ScreenOverlayColor = new Color(value); else throw new NotImplementedException("This property has not been implemented for animation!"); }
        private string[] m_animatable_fields = new string[] { "ScreenOverlayColor" };

        public OrbitalLaserEffect(GameModule module)
        {
            ParentModule = module as BattleHavocModule;
            ScreenOverlayTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Interface, @"Textures\Interface\white_1px");
            //The laser effect sprite sheet
            OrbitalLaserSpriteSheet = ParentModule.Content.Load<DynamicSpriteSheet>(ResourcePool.Interface, @"Textures\Effects\OrbitalLaser\SpriteSheet");
            LaserAnimator = new DynamicSpriteSheetAnimator(OrbitalLaserSpriteSheet);
            LaserAnimator.SetFPS(0.033333335f); //Change the framerate of the laser effect
        }

        public void Activate(Vector2 position)
        {
            CameraFramework.ShakeCamera(1.0f, 50f, 25f);
            // The beam is 190 pixels wide, centred on the target X, and runs from the top to the
            // mission's full height. For position.X = 400 it covers X 305 to 495. The target Y is
            // not used.
            LaserRectangle = new Rectangle((int)position.X - 95, 0, 190, (int)ParentModule.ActiveMission.MissionSize.Y);

            IsActive = true;

            // The overlay starts invisible and covers the whole mission, so the flash begins from
            // clear.
            ScreenOverlayColor = Color.TransparentWhite;
            ScreenOverlayRectangle = new Rectangle(0, 0, (int)ParentModule.ActiveMission.MissionSize.X, (int)ParentModule.ActiveMission.MissionSize.Y);

            BeginBackgroundFlash();

            // Plays frames orbitallaser01 to orbitallaser70 once without looping.
            // LaserAnimationFinished then marks the effect inactive.
            LaserAnimator.Play(@"orbitallaser01", @"orbitallaser70", false, LaserAnimationFinished);//Play the animation as applies to the specced strip
        }

        public void Cancel()
        {
            // Stops any running flash fade for this effect. The laser animator itself is not
            // touched here.
            ParentModule.Animator.CancelAnimationsFor(this);
            IsActive = false;
        }

        private void BeginBackgroundFlash()
        {
            // First stage of the flash: clear to white over 0.1. FadeOutBackgroundFlash then fades
            // back to clear over 0.3, leaving the colour at TransparentWhite so Draw skips the
            // overlay again.
            ParentModule.Animator.Animate(this, "ScreenOverlayColor", Color.TransparentWhite, Color.White, 0.1f, FadeOutBackgroundFlash);
        }

        private void FadeOutBackgroundFlash()
        {
            ParentModule.Animator.Animate(this, "ScreenOverlayColor", Color.White, Color.TransparentWhite, 0.3f, null);
        }

        private void LaserAnimationFinished()
        {
            IsActive = false;
        }

        public void Draw(SpriteBatch sb)
        {
            if (ScreenOverlayColor != Color.TransparentWhite)
            {
                sb.Draw(ScreenOverlayTexture, ScreenOverlayRectangle, ScreenOverlayColor);
            }

            sb.Draw(LaserAnimator.Texture, LaserRectangle, LaserAnimator.FrameRectangle, Color.White); //Draw the laser
        }

        public void Update(float elapsed)
        {
            LaserAnimator.Update(elapsed);
        }
    }
}
