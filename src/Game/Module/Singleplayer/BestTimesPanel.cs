/*
 * Shows a modal leaderboard for a singleplayer stage: a darkening full-screen overlay and a panel
 * that slides down from above the screen, listing up to 15 recorded times with medals plus the
 * player's own best. Activate fills a fixed pool of line records and starts two 0.25-second
 * animations on the parent module's Animator, naming fields from AnimatableFields that the Animate
 * overloads map onto PanelPosition and OverlayColor. DeActivate runs the reverse animations and
 * clears IsActive only when the slide-out completes. IsAnimating gates both calls, so an open or
 * close cannot start while another is in progress. Update keeps the back prompt attached to the
 * panel and closes on B, and Draw positions everything relative to PanelPosition.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Drawing;
using Microsoft.Xna.Framework.Input;

namespace BattleHavoc.Game.Module.Singleplayer
{
    class BestTimesPanel : IAnimatable
    {
        /// <summary>
        /// Determines whether the best times panel is active.
        /// </summary>
        public bool IsActive { get; private set; }

        private BattleHavocModule ParentModule;

        /// <summary>
        /// X stays 378 throughout; Activate replaces Y with the off-screen start, and the animation
        /// moves it from there.
        /// </summary>
        private Vector2 PanelPosition = new Vector2(378, 50);
        private Color OverlayColor = new Color(0, 0, 0, 200);
        /// <summary>
        /// True from the start of Activate or DeActivate until the position animation's completion
        /// callback runs; while true, both calls return at once.
        /// </summary>
        private bool IsAnimating = false;

        private string YourBestTimeString;
        private string BestTimesTitleString;
        private Vector2 BestTimesTitleOrigin;

        private BestTimePanelLine[] BestTimeLines;

        /// <summary>
        /// Order matters: the Vector2 overload matches index 0 (position) and the Vector4 overload
        /// matches index 1 (overlay colour).
        /// </summary>
        private string[] m_animatable_fields = { "PanelPosition", "OverlayColor" };

        private Texture2D PanelTexture, OverlayTexture, MedalGold, MedalSilver, MedalBronze;

        private SpriteFont TitleFont, TimesFont;

        private TextElement BackText;

        public string[] AnimatableFields
        {
            get { return m_animatable_fields; }
        }
        /// <summary>
        /// Only the Vector2 and Vector4 overloads accept a property; the float and Vector3
        /// overloads throw for any name.
        /// </summary>
        public void Animate(string property, float value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector2 value)
        {
            if (property == m_animatable_fields[0]) PanelPosition = value;
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector3 value)
        {
            throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public void Animate(string property, Vector4 value)
        {
            // Converts the animated RGBA vector back to a Color, so an alpha of 0.75 becomes about
            // 191 of 255.
            if (property == m_animatable_fields[1]) OverlayColor = new Color(value);
            else throw new NotImplementedException("This property has not been implemented for animation!");
        }

        public BestTimesPanel(BattleHavocModule parentModule)
        {
            ParentModule = parentModule;

            // The pool size of 15 matches the loops in Activate and Draw; the records are reused
            // on each Activate rather than reallocated.
            BestTimeLines = new BestTimePanelLine[15];

            for (int i = 0; i < 15; i++){
                BestTimeLines[i] = new BestTimePanelLine();
            }

            // A one-pixel texture that Draw stretches over the whole screen and tints with
            // OverlayColor.
            OverlayTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, @"Textures\Interface\white_1px");
            PanelTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Level, @"Textures\Interface\Singleplayer\leaderboard");

            MedalGold = ParentModule.Content.Load<Texture2D>(ResourcePool.Level, @"Textures\Interface\Singleplayer\gold_icon");
            MedalSilver = ParentModule.Content.Load<Texture2D>(ResourcePool.Level, @"Textures\Interface\Singleplayer\silver_icon");
            MedalBronze = ParentModule.Content.Load<Texture2D>(ResourcePool.Level, @"Textures\Interface\Singleplayer\bronze_icon");

            TitleFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, @"Fonts\Bionic_24");
            TimesFont = ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, @"Fonts\Bionic_18");

            BackText = new TextElement();
            BackText.ButtonScale = 0.8f;
            // Parked off-screen until the first Update places it relative to the panel.
            BackText.Position = new Vector2(-200);
            BackText.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, @"Fonts\Bionic_18"),
                ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, @"Fonts\havok_button_font"));
            BackText.Text = "[B] Back";
        }

        public void Activate(FastestTimeRecord[] times, SingleplayerStageInformation stageInfo, SingleplayerStageStatistics stats)
        {
            // Repeat calls while shown or mid-animation are ignored and keep the previously filled
            // data.
            if (IsActive || IsAnimating) return;

            OverlayColor = Color.TransparentBlack;
            // Places the panel just above the top edge: with Y at minus the texture height, its
            // bottom edge sits at screen Y 0.
            PanelPosition = new Vector2(PanelPosition.X, -PanelTexture.Height);
            IsActive = true;
            IsAnimating = true;

            BestTimesTitleString = string.Format("{0} Best Times", stageInfo.Name);
            // Half the measured size is used as the draw origin, so Draw centres the title on its
            // anchor point.
            BestTimesTitleOrigin = TitleFont.MeasureString(BestTimesTitleString) * 0.5f;

            var timeSpan = TimeSpan.FromSeconds(stats.BestTime);
            // Example: 83.456 seconds gives Minutes 1, Seconds 23 and Milliseconds 456, so
            // hundredths is 45 and the text reads 1:23:45.
            int hundreths = timeSpan.Milliseconds / 10;

            if (stats.IsComplete)
                YourBestTimeString = string.Format("Your Best Time: {0}:{1:00}:{2:00}", timeSpan.Minutes, timeSpan.Seconds, hundreths);
            else
                YourBestTimeString = "Your Best Time: -";

            // Rows past times.Length are marked invalid, and entries beyond the 15th are never
            // read.
            for (int i = 0; i < 15; i++)
            {
                if (i >= times.Length)
                {
                    BestTimeLines[i].IsValid = false;
                    continue;
                }

                BestTimeLines[i].GamerTag = times[i].GamerTag;

                timeSpan = TimeSpan.FromSeconds(times[i].Time);
                hundreths = timeSpan.Milliseconds / 10;

                BestTimeLines[i].TimeString = string.Format("{0}:{1:00}:{2:00}", timeSpan.Minutes, timeSpan.Seconds, hundreths);
                // The medal comes from the stage's thresholds applied to this entry's time.
                BestTimeLines[i].MedalType = SingleplayerMedal.GetMedalType(stageInfo, times[i].Time);
                BestTimeLines[i].XboxLive = times[i].Live;

                BestTimeLines[i].IsValid = true;
            }

            // Both animations last 0.25 seconds, but only the position animation has a completion
            // callback, so it alone clears IsAnimating.
            ParentModule.Animator.Animate(this, "OverlayColor", Color.TransparentBlack.ToVector4(), new Vector4(0, 0, 0, 0.75f),
                0.25f);
            ParentModule.Animator.Animate(this, "PanelPosition", PanelPosition, new Vector2(PanelPosition.X, 80), 0.25f, () =>
            {
                IsAnimating = false;
            }, ParentModule.Curve_EaseIn);
        }

        /// <summary>
        /// Only IsAnimating is checked, so a call while the panel is hidden still plays the
        /// slide-out and ends with IsActive false.
        /// </summary>
        public void DeActivate()
        {
            if (IsAnimating) return;
            IsAnimating = true;

            // The overlay fade starts from a fixed alpha of 0.75, not from the current colour.
            ParentModule.Animator.Animate(this, "OverlayColor", new Vector4(0, 0, 0, 0.75f), Color.TransparentBlack.ToVector4(),
                0.25f);
            // IsActive is cleared only in the callback, so the panel keeps drawing while it slides
            // away.
            ParentModule.Animator.Animate(this, "PanelPosition", PanelPosition, new Vector2(PanelPosition.X, -PanelTexture.Height), 0.25f, () =>
            {
                IsAnimating = false;
                IsActive = false;
            }, ParentModule.Curve_EaseIn);
        }

        /// <summary>
        /// Returns null for None or any unlisted value; Draw checks for None before calling.
        /// </summary>
        private Texture2D GetTextureForMedal(SingleplayerMedal.MedalType type)
        {
            switch (type)
            {
                case SingleplayerMedal.MedalType.Gold:
                    return MedalGold;
                case SingleplayerMedal.MedalType.Silver:
                    return MedalSilver;
                case SingleplayerMedal.MedalType.Bronze:
                    return MedalBronze;
            }

            return null;
        }

        public void Update(float elapsed)
        {
            // While the game is paused, the prompt does not follow the panel and B is ignored.
            if (ParentModule.IsGamePaused) return;

            BackText.Position = new Vector2(PanelPosition.X + 380, PanelPosition.Y + 500);

            if (GameModule.MasterPlayerInput.ButtonB.IsNewlyPressed) DeActivate();
        }

        public void Draw()
        {
            ParentModule.SpriteBatch.Draw(OverlayTexture, new Rectangle(0, 0, 1280, 720), OverlayColor);

            ParentModule.SpriteBatch.Draw(PanelTexture, PanelPosition, Color.White);
            ParentModule.SpriteBatch.DrawString(TitleFont, BestTimesTitleString, new Vector2(PanelPosition.X + 262,
                PanelPosition.Y + 39), Color.Black, 0, BestTimesTitleOrigin, 1, 0, 1);
            // The text is drawn twice, first in black offset one pixel right and down and then in
            // white, which gives a drop shadow.
            ParentModule.SpriteBatch.DrawString(TimesFont, YourBestTimeString, new Vector2(PanelPosition.X + 41,
                PanelPosition.Y + 501), Color.Black);
            ParentModule.SpriteBatch.DrawString(TimesFont, YourBestTimeString, new Vector2(PanelPosition.X + 40,
                PanelPosition.Y + 500), Color.White);

            BackText.Draw(ParentModule.SpriteBatch, Color.White);

            for (int i = 0; i < 15; i++)
            {
                if (!BestTimeLines[i].IsValid) break; //Stop rendering any further, since all the lines after that
                                                      //will also be invalid.

                ParentModule.SpriteBatch.DrawString(TimesFont, BestTimeLines[i].GamerTag,
                    new Vector2(PanelPosition.X + C_FIRSTLINE_LEFT + 10, PanelPosition.Y + C_FIRSTLINE_TOP + 3 + (C_LINE_HEIGHT * i)),
                    Color.White);

                // Row positions are offset from the panel: y = PanelPosition.Y + 72 + 28·i, so row
                // 2 with the panel at Y 80 sits at 208. The medal is drawn at X offset 363 and the
                // time at 393.
                if (BestTimeLines[i].MedalType != SingleplayerMedal.MedalType.None)
                {
                    ParentModule.SpriteBatch.Draw(GetTextureForMedal(BestTimeLines[i].MedalType),
                        new Rectangle((int)PanelPosition.X + C_FIRSTLINE_LEFT + 330, (int)PanelPosition.Y + C_FIRSTLINE_TOP + 3 + (C_LINE_HEIGHT * i),
                        24, 24),
                        Color.White);
                }

                ParentModule.SpriteBatch.DrawString(TimesFont, BestTimeLines[i].TimeString,
                    new Vector2(PanelPosition.X + C_FIRSTLINE_LEFT + 360, PanelPosition.Y + C_FIRSTLINE_TOP + 3 + (C_LINE_HEIGHT * i)),
                    Color.White);
            }
        }

        /// <summary>
        /// Per-row cache that Activate writes and Draw reads; IsValid marks the rows that hold a
        /// time.
        /// </summary>
        class BestTimePanelLine
        {
            public string GamerTag;
            public SingleplayerMedal.MedalType MedalType;
            public string TimeString;
            public bool XboxLive;

            public bool IsValid;
        }

        private const int C_FIRSTLINE_LEFT = 33;

        private const int C_FIRSTLINE_TOP = 69;

        /// <summary>
        /// Row spacing; all 15 rows span 420 pixels, starting 72 pixels below the panel top.
        /// </summary>
        private const int C_LINE_HEIGHT = 28;
    }
}
