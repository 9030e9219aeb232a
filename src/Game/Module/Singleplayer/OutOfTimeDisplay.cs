/*
 * Shows a blocking failure panel for a singleplayer stage with the stage name, the targets left
 * out of the total, and the bronze time limit. Activate formats these strings and sets IsActive,
 * and Draw and DrawPanel render them, so Activate must run before any drawing. Update reads the
 * master player's B, Y and A buttons in that order. The first newly pressed button voids its press
 * and closes the panel: B unfreezes the first active tank and refreshes the stage, Y returns to
 * stage select, and A only closes. Update does not check IsActive itself.
 */
using System;
using System.Collections.Generic;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Objects.Devices;

namespace BattleHavoc.Game.Module.Singleplayer
{
    class OutOfTimeDisplay
    {
        /// <summary>
        /// True, if the panel is active and is blocking the game.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// A list containing devices this class will refer to when doing a retry.
        /// </summary>
        public List<TankDevice> RelativeDevices = new List<TankDevice>();

        private BattleHavocModule ParentModule;

        private SpriteFont MediumText;
        private Texture2D FailPanelBackground;
        private string StageName;
        private Vector2 StageNameOrigin;

        private string TimeRequiredString;
        private string TargetsRemainingString;
        /// <summary>
        /// Creates a panel to allow the user to retry in a mission they have failed.
        /// </summary>
        /// <param name="parent">The game module that controls the game.</param>
        public OutOfTimeDisplay(BattleHavocModule parent)
        {
            ParentModule = parent;

            MediumText = ParentModule.Content.Load<SpriteFont>(ResourcePool.Global, @"Fonts\Bionic_18");
            FailPanelBackground = ParentModule.Content.Load<Texture2D>(ResourcePool.Level, @"Textures\Interface\Singleplayer\level_end_fail");
        }

        public void Update(float elapsed)
        {
            // The else-if chain means at most one button acts per frame, with B taking priority
            // over Y and Y over A.
            if (GameModule.MasterPlayerInput.ButtonB.IsNewlyPressed)
            {
                GameModule.MasterPlayerInput.ButtonB.VoidLastPress();
                Tank.ActiveTanks[0].FreezeInput = false;

                //Reset all the device positions, and continue
                ParentModule.RefreshStage();
                DeActivate();

            }
            else if (GameModule.MasterPlayerInput.ButtonY.IsNewlyPressed)
            {
                GameModule.MasterPlayerInput.ButtonY.VoidLastPress();
                ParentModule.BeginStageSelect(true);
                DeActivate();
            }
            else if (GameModule.MasterPlayerInput.ButtonA.IsNewlyPressed)
            {
                GameModule.MasterPlayerInput.ButtonA.VoidLastPress();

                DeActivate();
            }

        }

        public void Draw()
        {
            // Draws at a fixed top-left; DrawPanel takes any position so the same layout can be
            // drawn elsewhere.
            DrawPanel(new Vector2(353, 206));
        }

        public void DrawPanel(Vector2 topLeft)
        {
            ParentModule.SpriteBatch.Draw(FailPanelBackground, topLeft, null, Color.White);
            // The half-size origin set in Activate centres the stage name on the point 290, 34
            // from the panel corner.
            ParentModule.SpriteBatch.DrawString(MediumText, StageName, new Vector2(topLeft.X + 290, topLeft.Y + 34), Color.Black, 0, StageNameOrigin, 1, 0, 1);

            ParentModule.SpriteBatch.DrawString(MediumText, TargetsRemainingString, new Vector2(topLeft.X + 201, topLeft.Y + 131), Color.White);
            ParentModule.SpriteBatch.DrawString(MediumText, TimeRequiredString, new Vector2(topLeft.X + 470, topLeft.Y + 131), Color.White);
        }

        public void Activate(SingleplayerStageInformation stage, byte targetsLeft)
        {
            StageName = stage.Name;
            StageNameOrigin = MediumText.MeasureString(stage.Name) * 0.5f;

            // The limit shown is the stage's bronze time in m:ss, so 95 seconds becomes 1:35.
            var requiredTime = TimeSpan.FromSeconds(stage.TimeForBronze);

            TimeRequiredString = string.Format("{0}:{1:00}", requiredTime.Minutes, requiredTime.Seconds);
            // For example, 3 targets left out of 10 reads 3/10.
            TargetsRemainingString = string.Format("{0}/{1}", targetsLeft, stage.NumberOfTargets);

            IsActive = true;
        }

        public void DeActivate()
        {
            IsActive = false;
        }
    }
}
