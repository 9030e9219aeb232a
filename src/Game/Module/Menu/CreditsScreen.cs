/*
 * Plays the credits as a series of title and name pairs read from a string array. After 0.5 of
 * elapsed time has built up, Update takes the next two strings and starts two Animator tweens. The
 * title crosses right to left at y 250 while the name crosses left to right at y 325, both over 4
 * along the loaded curve. The Animator writes the positions back through Animate(string, Vector2),
 * and the name tween's completion clears IsTextAnimationActive, which lets Update take the next
 * pair. Once the array is used up the screen changes to the previous screen's type; Reset cancels
 * running tweens and rewinds.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;

namespace BattleHavoc.Game.Module.Menu {
    class CreditsScreen : Screen, IAnimatable {
        // Data members
        SpriteFont TitleFont;
        SpriteFont NameFont;
        Curve TextMovementCurve;
        int CreditsIndex = 0;
        string[] CreditsStrings;

        string CurrentTitleString;
        uint CurrentTitleAnimation;
        string CurrentNameString;
        uint CurrentNameAnimation;

        float StartDelay = 0;

        bool IsTextAnimationActive = false;
        Vector2 CurrentTitlePosition = new Vector2(-200);
        Vector2 CurrentNamePosition = new Vector2(-200);
        /// <summary>
        /// These names must match the property strings passed to Animator.Animate in Update;
        /// Animate compares against them to pick the field to set.
        /// </summary>
        string[] m_animatable_fields = { "CurrentTitlePosition", "CurrentNamePosition" };
        public string[] AnimatableFields {
            get { return m_animatable_fields; }
        }
        /// <summary>
        /// Only the Vector2 overload is supported; the float, Vector3 and Vector4 overloads throw
        /// for any property.
        /// </summary>
        public void Animate(string property, float value) {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }
        public void Animate(string property, Vector2 value) {
            if(property == m_animatable_fields[0]) CurrentTitlePosition = value;
            else if(property == m_animatable_fields[1]) CurrentNamePosition = value;
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }
        public void Animate(string property, Vector3 value) {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }
        public void Animate(string property, Vector4 value) {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        // Constructors
        public CreditsScreen(GameModule module, ScreenSet set)
            : base(module, set) {
        }

        // Methods
        #region Overridden Methods
        public override void Initialize() {
        }

        public override void Reset() {
            base.Reset();

            IsTextAnimationActive = false;
            // A handle of 0 means no tween is running, since each completion delegate zeroes its
            // handle.
            if(CurrentTitleAnimation != 0) ParentModule.Animator.CancelAnimation(CurrentTitleAnimation);
            if(CurrentNameAnimation != 0) ParentModule.Animator.CancelAnimation(CurrentNameAnimation);
            CurrentTitlePosition.Y = -200;
            CurrentNamePosition.Y = -200;
            CreditsIndex = 0;
            StartDelay = 0;
        }

        public override void LoadResources() {
            TitleFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.All, @"Fonts\Bionic_72");
            NameFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.All, @"Fonts\Bionic_54");
            TextMovementCurve = ParentModule.Content.Load<Curve>(ResourcePool.Menu, @"Curves\center_pause");
            CreditsStrings = ParentModule.Content.Load<string[]>(ResourcePool.All, @"Data\Credits");
            for(int x=0;x<CreditsStrings.Length;x++) {
                // Turns literal backslash-n pairs in the data into real line breaks so an entry
                // can span lines.
                CreditsStrings[x] = CreditsStrings[x].Replace("\\n", "\n");
            }
        }

        public override void Update(float elapsed) {
            if(StartDelay < 0.5f) {
                StartDelay += elapsed;
            }
            else if(!IsTextAnimationActive) {
                // Strings are consumed two at a time, title then name; with 6 strings the index
                // goes 0, 2, 4, 6 and the screen exits at 6.
                if(CreditsIndex == CreditsStrings.Length) {
                    Set.ChangeScreen(this.PreviousScreen.GetType(), false);
                }
                else {
                    CurrentTitleString = CreditsStrings[CreditsIndex];
                    CurrentNameString = CreditsStrings[CreditsIndex + 1];
                    CreditsIndex += 2;

                    CurrentTitlePosition = new Vector2(1280, 250);
                    CurrentTitleAnimation = ParentModule.Animator.Animate(this, "CurrentTitlePosition", CurrentTitlePosition,
                        new Vector2(-TitleFont.MeasureString(CurrentTitleString).X, 250), 4, delegate {
                            CurrentTitleAnimation = 0;
                        }, TextMovementCurve, false);

                    CurrentNamePosition = new Vector2(-NameFont.MeasureString(CurrentNameString).X, 325);
                    CurrentNameAnimation = ParentModule.Animator.Animate(this, "CurrentNamePosition", CurrentNamePosition,
                        new Vector2(1280, 325), 4, delegate {
                            CurrentNameAnimation = 0;
                            // Only the name tween clears the flag; both tweens share the duration
                            // and curve, so they run in step.
                            IsTextAnimationActive = false;
                        }, TextMovementCurve, false);
                }
                // Set in both branches, so after the final ChangeScreen call Update does nothing
                // more until Reset clears the flag.
                IsTextAnimationActive = true;
            }
        }

        public override void Draw() {
            if(IsTextAnimationActive) {
                ParentModule.SpriteBatch.DrawString(TitleFont, CurrentTitleString, CurrentTitlePosition, Color.Gray);
                ParentModule.SpriteBatch.DrawString(NameFont, CurrentNameString, CurrentNamePosition, Color.White);
            }
        }
        #endregion
    }
}
