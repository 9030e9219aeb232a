using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;

namespace BattleHavoc
{
    /// <summary>
    /// The announcer that pops up on-screen when a player gets an award.
    /// </summary>
    class AwardAnnouncer : IAnimatable
    {
        private string[] m_animatable_fields = new string[]
        {
            // Animation properties
            "PanelStretchSize",
            "PanelDrawColor",
            "PanelPosition"
        };

        #region Fields
        /// <summary>
        /// The panel stays fully open for 4 seconds before it fades out.
        /// </summary>
        const float C_PANEL_POP_DELAY = 4f;             // How long the panel pops onto the screen for

        BattleHavocModule ParentModule;                 // The parent module
        /// <summary>
        /// Players and awards are kept in two parallel queues. They are always enqueued and
        /// dequeued together so that each pair stays matched.
        /// </summary>
        Queue<Player> PendingAwardPlayers = new Queue<Player>();  // The queue of award's to announce
        Queue<Award> PendingAwards = new Queue<Award>();
        /// <summary>
        /// Only one award is shown at a time. This flag clears only after the fade-out callback
        /// finishes, and Update starts the next queued award only when it is false.
        /// </summary>
        bool DisplayInUse = false;          // Whether the display is in use
        bool DrawText = false;              // Whether to draw the text

        SpriteFont TitleFont;               // The font used for the title
        SpriteFont RegularFont;             // The font used for the body text and such
        string PlayerString;
        Vector2 PlayerStringOrigin;        
        Award ActiveAward;                  // The current award being announced
        float EndPanelSize;

        #region Animatable fields
        /// <summary>
        /// Animatable. The panel's stretch size.
        /// </summary>
        public float PanelStretchSize;

        /// <summary>
        /// Animatable. The color patch of the panel and its contents.
        /// </summary>
        public Color PanelDrawColor = Color.White;

        /// <summary>
        /// Animatable. THe position of the panel.
        /// </summary>
        public Vector2 PanelPosition;
        #endregion

        #region Assets
        SoundEffect AwardSoundEffect;
        SoundEffectInstance AwardSoundEffectInstance;

        Texture2D PanelEndTexture;
        Vector2 PanelEndLeftOrigin;
        Vector2 PanelEndRightOrigin;

        Texture2D PanelFillTexture;
        Vector2 PanelFillOrigin;

        Texture2D MedalTexture;
        Vector2 MedalOrigin;
        #endregion
        #endregion

        #region Construction
        /// <summary>
        /// Creates an award announcer.
        /// </summary>
        /// <param name="parentModule">The parent game module.</param>
        public AwardAnnouncer(BattleHavocModule parentModule)
        {
            ParentModule = parentModule;

            AwardSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Global, "Sounds\\GUI\\achievement");

            PanelEndTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, "Textures\\Interface\\achievement_panel_side");
            // Both origins use Y 49 so the end pieces line up vertically with the fill. The left
            // end is anchored at its right edge and the right end at its left edge, so both touch
            // the stretched fill.
            PanelEndLeftOrigin = new Vector2(PanelEndTexture.Width, 49);
            PanelEndRightOrigin = new Vector2(0, 49);

            PanelFillTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, "Textures\\Interface\\achievement_panel_middle");
            // The fill is drawn with its X scale set to PanelStretchSize, so that value acts as
            // the half-width in pixels on each side of PanelPosition.
            PanelFillOrigin = new Vector2(1, 49);

            MedalTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, "Textures\\Interface\\achievement_medal");
            MedalOrigin = new Vector2(MedalTexture.Width * 0.5f, MedalTexture.Height * 0.5f);

            TitleFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, "Fonts\\Bionic_18");
            RegularFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, "Fonts\\Bionic_14");
        }
        #endregion

        #region IAnimatable
        /// <summary>
        /// Gets a list of fields that can be animated.
        /// </summary>
        public string[] AnimatableFields { get { return m_animatable_fields; } }

        /// <summary>
        /// Animates a specific property.
        /// </summary>
        /// <param name="property">The field name of the property.</param>
        /// <param name="value">The new value of the property.</param>
        public void Animate(string property, float value)
        {
            // Panel stretch size
            if (property == m_animatable_fields[0])
                PanelStretchSize = value;
            else
                throw new NotImplementedException("This property has not been implemented for animation!");
        }

        /// <summary>
        /// Animates a specific property.
        /// </summary>
        /// <param name="property">The field name of the property.</param>
        /// <param name="value">The new value of the property.</param>
        public void Animate(string property, Vector2 value)
        {
            // Panel position
            if (property == m_animatable_fields[2])
                PanelPosition = value;
            else
                throw new NotImplementedException("This property has not been implemented for animation!");
        }

        /// <summary>
        /// Animates a specific property.
        /// </summary>
        /// <param name="property">The field name of the property.</param>
        /// <param name="value">The new value of the property.</param>
        public void Animate(string property, Vector3 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        /// <summary>
        /// Animates a specific property.
        /// </summary>
        /// <param name="property">The field name of the property.</param>
        /// <param name="value">The new value of the property.</param>
        public void Animate(string property, Vector4 value)
        {
            // Panel draw color
            if (property == m_animatable_fields[1])
                PanelDrawColor = new Color(value);
            else
                throw new NotImplementedException("This property has not been implemented for animation!");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Announces an award.
        /// </summary>
        /// <param name="p">The player to announce the award for.</param>
        /// <param name="a">The award to announce.</param>
        public void Announce(Player p, Award a)
        {
            PendingAwardPlayers.Enqueue(p);
            PendingAwards.Enqueue(a);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Plays the award sound.
        /// </summary>
        private void PlayAwardSound()
        {
            // The first call plays the sound and keeps the instance. Later calls only resume it if
            // it is not already playing.
            if (AwardSoundEffectInstance == null)
                AwardSoundEffectInstance = AwardSoundEffect.Play(1.0f);
            else
            {
                if (AwardSoundEffectInstance.State != SoundState.Playing)
                    AwardSoundEffectInstance.Resume();
            }
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Updates this award announcer.
        /// </summary>
        /// <param name="elapsed">The amount of elapsed time since the last frame.</param>
        public void Update(float elapsed)
        {
            if (!DisplayInUse && PendingAwards.Count > 0)
            {
                // Set the starting fields of the panel
                PanelPosition = new Vector2(640, 760);
                PanelStretchSize = 1;
                PanelDrawColor = Color.White;
                DrawText = false;
                DisplayInUse = true;

                // Set the texts
                Player p = PendingAwardPlayers.Dequeue();
                PlayerString = string.Format("{0} gained an award!", p.Name);
                // This holds the full text size for now. It is used at 0.75 scale in the width
                // calculation and then halved below to become the centring origin.
                PlayerStringOrigin = RegularFont.MeasureString(PlayerString);
                ActiveAward = PendingAwards.Dequeue();

                // Get the size of the panel
                EndPanelSize = Math.Max(Math.Max(RegularFont.MeasureString(ActiveAward.Description).X,
                    TitleFont.MeasureString(ActiveAward.Title).X), PlayerStringOrigin.X * 0.75f) * 0.5f + 30;
                PlayerStringOrigin.X *= 0.5f;
                PlayerStringOrigin.Y *= 0.5f;
                // Shifting left by the half-width puts the start of the slide up at the panel's
                // final left edge.
                PanelPosition.X -= EndPanelSize;

                ParentModule.Animator.Animate(this, "PanelPosition", PanelPosition,
                    new Vector2(PanelPosition.X, 580), 0.25f, () =>
                    {
                        // Expand the panel once up
                        ParentModule.Animator.Animate(this, "PanelPosition", PanelPosition,
                            new Vector2(640f, 580f), 0.25f, null, null, true);
                        // The panel widens from a half-width of 1 to the final half-width while it
                        // moves back to centre X. The text appears only once this finishes.
                        ParentModule.Animator.Animate(this, "PanelStretchSize", PanelStretchSize,
                            EndPanelSize, 0.25f, () =>
                            {
                                DrawText = true;

                                // Schedule when to turn off the panel
                                ParentModule.TaskScheduler.ScheduleTask(C_PANEL_POP_DELAY, () =>
                                {
                                    // Fade the panel out
                                    ParentModule.Animator.Animate(this, "PanelDrawColor", PanelDrawColor, Color.TransparentWhite, 0.25f,
                                        () =>
                                        {
                                            // Clearing this flag lets the next Update take the
                                            // next queued award.
                                            DisplayInUse = false;
                                        }, null, true);
                                }, true);
                            }, null, true);
                    }, null, true);
                

                PlayAwardSound();
            }
        }

        /// <summary>
        /// Draws this award announcer.
        /// </summary>
        public void Draw()
        {
            if (DisplayInUse)
            {
                // Draw main panel
                ParentModule.SpriteBatch.Draw(PanelFillTexture, PanelPosition, null, PanelDrawColor, 0f,
                    PanelFillOrigin, new Vector2(PanelStretchSize, 1), SpriteEffects.None, 1f);
                // Each end cap is drawn at the fill's current edge, so the caps follow the stretch
                // animation.
                ParentModule.SpriteBatch.Draw(PanelEndTexture, new Vector2(PanelPosition.X - PanelStretchSize, PanelPosition.Y), null,
                    PanelDrawColor, 0f, PanelEndLeftOrigin, 1f, SpriteEffects.None, 1f);
                ParentModule.SpriteBatch.Draw(PanelEndTexture, new Vector2(PanelPosition.X + PanelStretchSize, PanelPosition.Y), null,
                    PanelDrawColor, 0f, PanelEndRightOrigin, 1f, SpriteEffects.FlipHorizontally, 1f);

                // Draw medal
                ParentModule.SpriteBatch.Draw(MedalTexture, new Vector2(PanelPosition.X - PanelStretchSize, PanelPosition.Y), null,
                    PanelDrawColor, 0f, MedalOrigin, 1f, SpriteEffects.None, 1f);

                // Draw texts
                if (DrawText)
                {
                    // The shadow takes the panel's alpha so it fades out together with the text.
                    Color textShadow = new Color(0, 0, 0, (int)PanelDrawColor.A);
                    Vector2 TitleTextPos = new Vector2(PanelPosition.X - PanelStretchSize + 40, PanelPosition.Y - 38f);
                    Vector2 shadow = new Vector2(TitleTextPos.X + 1, TitleTextPos.Y + 1);
                    ParentModule.SpriteBatch.DrawString(TitleFont, ActiveAward.Title, shadow, textShadow);
                    ParentModule.SpriteBatch.DrawString(TitleFont, ActiveAward.Title, TitleTextPos, PanelDrawColor);

                    // Draw description
                    TitleTextPos.Y += TitleFont.LineSpacing + 5;
                    shadow.X = TitleTextPos.X + 1;
                    shadow.Y = TitleTextPos.Y + 1;
                    ParentModule.SpriteBatch.DrawString(RegularFont, ActiveAward.Description, shadow, textShadow);
                    ParentModule.SpriteBatch.DrawString(RegularFont, ActiveAward.Description, TitleTextPos, PanelDrawColor);

                    // Draw player string
                    TitleTextPos.X = PanelPosition.X + 10f;
                    TitleTextPos.Y += RegularFont.LineSpacing + 24;
                    shadow.X = TitleTextPos.X + 1;
                    shadow.Y = TitleTextPos.Y + 1;
                    ParentModule.SpriteBatch.DrawString(RegularFont, PlayerString, shadow, textShadow, 0f,
                        PlayerStringOrigin, 0.75f, SpriteEffects.None, 1f);
                    ParentModule.SpriteBatch.DrawString(RegularFont, PlayerString, TitleTextPos, PanelDrawColor, 0f,
                        PlayerStringOrigin, 0.75f, SpriteEffects.None, 1f);
                }
            }
        }
        #endregion
    }
}
