/*
 * Loads, updates and draws the main menu. InitializeMenu builds MainMenu on a background thread
 * and clears IsLoadingActive once it is built. That thread is kept in t_mission_loader, the field
 * FinalizeGameplay joins. The two properties report whether single-player overlays are showing.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Networking.Messaging;

namespace BattleHavoc
{
    using Game.Module.Menu;

    partial class BattleHavocModule : GameModule, IAnimatable
    {
        /// <summary>
        /// Method that triggers the main menu to load in the background.
        /// </summary>
        public void InitializeMenu()
        {
            IsLoadingActive = true;
            Players.SetPresenceMode(GamerPresenceMode.AtMenu);

            Player.CanPromptForStorage = true;
            GlobalStorageManager.CanPromptForStorage = true;

            // Load the menu in the background
            ThreadStart job = delegate()
            {
                Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });//use core #4 (zero based)                

                MainMenu = new MainMenu(this);
                PlayMenuSong();
                // Cleared only after MainMenu is built and its song started, so code that waits on
                // this flag sees a complete menu.
                IsLoadingActive = false;
            };

            // Reuses the t_mission_loader field, so FinalizeGameplay's join also covers this menu
            // load.
            t_mission_loader = new Thread(job);
            t_mission_loader.Start();
        }

        public void DisposeMenu()
        {
            // Screens are cleared before the main menu content pool is unloaded.
            MainMenu.ActiveScreens.Clear();

            Content.Unload(ResourcePool.MainMenu);
        }

        public void UpdateMenu(float elapsed)
        {
            if (!IsGamePaused)
            {
                MainMenu.Update(elapsed);
                MainMenu.HandleInput(MasterPlayerInput);
            }
        }

        public void DrawMenu()
        {
            if (MainMenu != null)
            {
                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                MainMenu.Draw();
                SpriteBatch.End();
            }
        }



        /// <summary>
        /// True while the out-of-time display or the exit display is active; a null display counts
        /// as inactive.
        /// </summary>
        public bool IsSinglePlayerPaused
        {
            get { return (SinglePlayerOutOfTimeDisplay != null && SinglePlayerOutOfTimeDisplay.IsActive) || (SingleplayerExitDisplay != null && SingleplayerExitDisplay.IsActive); }
        }
        public bool IsSinglePlayerOverlayActive
        {
            get { return SinglePlayerObjectiveDisplay != null && SinglePlayerObjectiveDisplay.IsActive; }
        }
    }
}
