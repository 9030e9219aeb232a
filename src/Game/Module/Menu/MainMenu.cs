/*
 * Builds the main menu's screen set. Each menu screen is created against the same module and the
 * same set, and the screens are added in a fixed order. The root screen is then made the only
 * active screen, and the back sound is loaded. The purchase screen is added only while the game
 * runs in trial mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Objects.Emitters;
using DreamscapeEngine.Menu;
using DreamscapeEngine.Physics.Factories;

namespace BattleHavoc.Game.Module.Menu
{
    public class MainMenu : ScreenSet
    {
        public MainMenu(GameModule module)
            : base(module)
        {
        }

        public override void SetupScreens()
        {
            RootScreen root = new RootScreen(this.ParentModule, this);
            this.AddScreen(root);

            ConnectScreen conn = new ConnectScreen(this.ParentModule, this);
            this.AddScreen(conn);

            MultiplayerScreen multi = new MultiplayerScreen(this.ParentModule, this);
            this.AddScreen(multi);

            CreateScreen create = new CreateScreen(this.ParentModule, this);
            this.AddScreen(create);

            CustomMatchScreen custom = new CustomMatchScreen(this.ParentModule, this);
            this.AddScreen(custom);

            OptionsScreen options = new OptionsScreen(this.ParentModule, this);
            this.AddScreen(options);

            AwardsScreen awards = new AwardsScreen(this.ParentModule, this);
            this.AddScreen(awards);

            CreditsScreen credits = new CreditsScreen(this.ParentModule, this);
            this.AddScreen(credits);

            // Trial mode is checked only here, when the screens are set up.
            if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
            {
                PurchaseScreen purchase = new PurchaseScreen(this.ParentModule, this);
                this.AddScreen(purchase);
            }

            // All screens are registered, but only the root screen starts out in ActiveScreens.
            this.ActiveScreens.Add(root);

            this.LoadBackSound("Sounds\\GUI\\back");
        }
    }
}
