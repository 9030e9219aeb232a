/*
 * Shows the singleplayer stage-complete panel: stage name, the player's time against the stored
 * best time, the medal earned and the button choices. Activate fills the display from the stage
 * data, the stats and the player's time, then turns it on. Update polls the master player's
 * buttons and hands the choice to the module, after which the panel turns itself off. DrawPanel
 * lays everything out at fixed offsets from a top-left corner, and Draw anchors that corner at a
 * fixed screen position. Next Stage is offered and accepted only when Activate was told the player
 * may continue.
 */
#region Using Statements
using System;
using System.Collections.Generic;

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
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Drawing;
#endregion

namespace BattleHavoc.Game.Module.Singleplayer
{
    class ExitDisplay
    {
        BattleHavocModule ParentModule;

        /// <summary>
        /// Set by Activate. It gates both the A button in Update and the drawing of the Continue
        /// button.
        /// </summary>
        bool CanContinue;

        SpriteFont MediumText;
        
        Texture2D ExitPanelBackground;
        Texture2D MedalGold;
        Texture2D MedalSilver;
        Texture2D MedalBronze;

        SingleplayerMedal.MedalType MedalType;
        string StageName;
        Vector2 StageNameOrigin;

        string YourTimeString;
        string BestTimeString;

        public List<TankDevice> RelativeDevices = new List<TankDevice>();

        TextElement StageSelectButton;
        TextElement ContinueButton;
        TextElement RetryButton;

        public bool IsActive { get; private set; }

        public ExitDisplay(BattleHavocModule parent)
        {
            ParentModule = parent;            
            MediumText = ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\Bionic_18");

            ExitPanelBackground = ParentModule.Content.Load<Texture2D>(ResourcePool.Interface, @"Textures\Interface\Singleplayer\level_end_succeed");

            MedalGold = parent.Content.Load<Texture2D>(ResourcePool.Interface, @"Textures\Interface\Singleplayer\gold_icon");
            MedalSilver = parent.Content.Load<Texture2D>(ResourcePool.Interface, @"Textures\Interface\Singleplayer\silver_icon");
            MedalBronze = parent.Content.Load<Texture2D>(ResourcePool.Interface, @"Textures\Interface\Singleplayer\bronze_icon");

            StageSelectButton = new TextElement();
            StageSelectButton.ButtonScale = 0.8f;
            // All three buttons take the same two fonts and a 0.8 button scale. Their positions
            // are set on every draw in DrawPanel.
            StageSelectButton.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\Bionic_18"),ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\havok_button_font"));
            StageSelectButton.Text = "[Y] Stage Select";

            ContinueButton = new TextElement();
            ContinueButton.ButtonScale = 0.8f;
            ContinueButton.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\Bionic_18"), ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\havok_button_font"));
            ContinueButton.Text = "[A] Next Stage";

            RetryButton = new TextElement();
            RetryButton.ButtonScale = 0.8f;
            RetryButton.Initialize(ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\Bionic_18"), ParentModule.Content.Load<SpriteFont>(ResourcePool.Fonts, @"Fonts\havok_button_font"));
            RetryButton.Text = "[B] Retry Stage";
        }

        public void Update(float elapsed)
        {
            // The branches are checked in the order A, B, Y, so at most one choice is acted on per
            // update. Each branch voids its press, then asks the module to go to the next stage,
            // replay the stage, or exit to stage select, and finally hides the panel.
            if (GameModule.MasterPlayerInput.ButtonA.IsNewlyPressed && CanContinue)
            {
                GameModule.MasterPlayerInput.ButtonA.VoidLastPress();
                ParentModule.ExitStage(true);
                DeActivate();
            }
            else if (GameModule.MasterPlayerInput.ButtonB.IsNewlyPressed)
            {
                GameModule.MasterPlayerInput.ButtonB.VoidLastPress();
                ParentModule.RefreshStage();
                DeActivate();
            }
            else if (GameModule.MasterPlayerInput.ButtonY.IsNewlyPressed)
            {
                GameModule.MasterPlayerInput.ButtonY.VoidLastPress();
                ParentModule.ExitStage(false);
                DeActivate();
            }
        }

        public void Draw()
        {
            // The panel's top-left corner is fixed in screen coordinates. Every other position in
            // DrawPanel is an offset from it.
            DrawPanel(new Vector2(353, 181));
        }

        public void DrawPanel(Vector2 topLeft)
        {
            ParentModule.SpriteBatch.Draw(ExitPanelBackground, topLeft, null, Color.White);

            // StageNameOrigin is half the measured text size, so the name is centred on the point
            // 290 right and 30 down from the corner.
            ParentModule.SpriteBatch.DrawString(MediumText, StageName, new Vector2(topLeft.X + 290, topLeft.Y + 30), Color.Black, 0f, StageNameOrigin, 1f, SpriteEffects.None, 1f);

            ParentModule.SpriteBatch.DrawString(MediumText, YourTimeString, new Vector2(topLeft.X + 118, topLeft.Y + 128), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, BestTimeString, new Vector2(topLeft.X + 448, topLeft.Y + 128), Color.White);

            // With no medal a failure line is shown. Otherwise "You earned a" is followed by the
            // matching medal icon, drawn at the same spot for each of the three medals.
            if (MedalType == SingleplayerMedal.MedalType.None)
            {
                ParentModule.SpriteBatch.DrawString(MediumText, "You failed to earn a medal", new Vector2(topLeft.X + 115, topLeft.Y + 210), Color.White);
            }
            else
            {
                ParentModule.SpriteBatch.DrawString(MediumText, "You earned a", new Vector2(topLeft.X + 175, topLeft.Y + 213), Color.White);
                if (MedalType == SingleplayerMedal.MedalType.Gold)
                {
                    ParentModule.SpriteBatch.Draw(MedalGold, new Vector2(topLeft.X + 353, topLeft.Y + 194), Color.White);
                }
                else if (MedalType == SingleplayerMedal.MedalType.Silver)
                {
                    ParentModule.SpriteBatch.Draw(MedalSilver, new Vector2(topLeft.X + 353, topLeft.Y + 194), Color.White);
                }
                else if (MedalType == SingleplayerMedal.MedalType.Bronze)
                {
                    ParentModule.SpriteBatch.Draw(MedalBronze, new Vector2(topLeft.X + 353, topLeft.Y + 194), Color.White);
                }
            }

            StageSelectButton.Position = new Vector2(topLeft.X + 64, topLeft.Y + 290);
            StageSelectButton.Draw(ParentModule.SpriteBatch, Color.White);

            RetryButton.Position = new Vector2(topLeft.X + 325, topLeft.Y + 311);
            RetryButton.Draw(ParentModule.SpriteBatch, Color.White);

            // Next Stage sits above Retry in the right column and is drawn only when continuing is
            // allowed.
            if (CanContinue)
            {
                ContinueButton.Position = new Vector2(topLeft.X + 325, topLeft.Y + 274);
                ContinueButton.Draw(ParentModule.SpriteBatch, Color.White);
            }
        }

        string GenerateTimeString(float seconds)
        {
            // Only the Minutes and Seconds components are printed, so whole hours are dropped.
            // 75.4 seconds gives "1:15", while 3725 seconds (1 h 2 min 5 s) gives "2:05".
            TimeSpan time = TimeSpan.FromSeconds(seconds);
            return string.Format("{0}:{1:00}", time.Minutes, time.Seconds);           
        }

        public void Activate(SingleplayerStageInformation stage, SingleplayerStageStatistics stats, float userTime, bool canContinue)
        {
            StageName = stage.Name;
            StageNameOrigin = (MediumText.MeasureString(stage.Name) * 0.5f);

            CanContinue = canContinue;

            YourTimeString = GenerateTimeString(userTime);
            BestTimeString = GenerateTimeString(stats.BestTime);

            // The medal comes from this run's time, not the stored best. A gold unlocks award 7 on
            // the master player on every activation that earns it.
            MedalType = SingleplayerMedal.GetMedalType(stage, userTime);

            if (MedalType == SingleplayerMedal.MedalType.Gold)
                GameModule.MasterPlayer.UnlockAward((ushort)7);

            IsActive = true;
        }

        public void DeActivate()
        {
            IsActive = false;
        }
    }
}
