/*
 * A trial-mode purchase screen. X opens the marketplace for the master player when that player is
 * allowed to buy content, and B exits the game. Once the game leaves trial mode, the screen
 * returns to the previous screen, or exits the game if there is none.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using DreamscapeEngine;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;

namespace BattleHavoc.Game.Module.Menu
{
    internal class PurchaseScreen : Screen
    {
        private Texture2D Background;

        public PurchaseScreen(GameModule module, ScreenSet set) : base(module, set) { }

        public override void Initialize()
        {

        }

        public override void LoadResources()
        {
            Background = ParentModule.Content.Load<Texture2D>(ResourcePool.Level, @"Textures\Interface\Menu\purchase_screen");
        }

        public override void HandleInput(PlayerInput inputState)
        {
            if (inputState.ButtonX.IsNewlyPressed)
            {
                SignedInGamer sg = Gamer.SignedInGamers[GameModule.MasterPlayer.LocalPlayerIndex];
                // A purchase needs a signed-in profile that is on Xbox LIVE and has the purchase
                // privilege; if any of these is missing, the message is shown instead.
                if (sg == null || !sg.IsSignedInToLive || !sg.Privileges.AllowPurchaseContent)
                {
                    MessageBox.Show(null, "You are not able to purchase games. Please ensure you are signed into Xbox LIVE and you do not " +
                        "have parental controls limiting your purchase.");
                }
                else Guide.ShowMarketplace(GameModule.MasterPlayer.LocalPlayerIndex);
            }

            if (inputState.ButtonB.IsNewlyPressed) ParentModule.ParentGame.Exit();
            
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Checked every frame, so once the game is no longer a trial the screen leaves without
            // further input.
            if (!Guide.IsTrialMode)
            {
                if (PreviousScreen == null) ParentModule.ParentGame.Exit();
                else Set.ChangeScreen(PreviousScreen.GetType(), false, false);
            }
        }

        public override void Draw() 
        { 
            ParentModule.SpriteBatch.Draw(Background, Vector2.Zero, null, Color.White);
        }
    }
}
