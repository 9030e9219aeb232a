/*
 * The main menu, made of six text items. Each item's use action either switches the module's
 * system state, changes to another screen in the set, or leaves the game. Leave Game branches on
 * trial mode: trial players go to the purchase screen, and everyone else exits the game.
 */
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using DreamscapeEngine.Drawing.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace BattleHavoc.Game.Module.Menu
{
    class RootScreen : BaseScreen
    {
        public RootScreen(GameModule module, ScreenSet set)
            : base(module, set)
        { }

        public override void Initialize()
        {
            base.Initialize();

            var tutorial = new SimpleTextItem("Tutorial");
            // The items stack 30 pixels apart from y 445 to 565 at x 640. Leave Game sits 60
            // pixels below at 625, set apart from the rest.
            tutorial.Center = new Vector2(640, 445);
            // Tutorial and Singleplayer change the whole module state rather than the screen, and
            // they cast ParentModule to BattleHavocModule to do it.
            tutorial.OnUse = () => {(ParentModule as BattleHavocModule).GoToState(BattleHavocModule.BattleHavocSystemStates.Tutorial);};
            Items.Add(tutorial);

            var single = new SimpleTextItem("Singleplayer");
            single.Center = new Vector2(640, 475);
            single.OnUse = () => {(ParentModule as BattleHavocModule).GoToState(BattleHavocModule.BattleHavocSystemStates.SinglePlayer); };
            Items.Add(single);

            var multi = new SimpleTextItem("Multiplayer");
            multi.Center = new Vector2(640, 505);
            multi.OnUse = () => { Set.ChangeScreen(typeof(MultiplayerScreen)); };
            Items.Add(multi);

            var awards = new SimpleTextItem("Awards");
            awards.Center = new Vector2(640, 535);
            awards.OnUse = () => { Set.ChangeScreen(typeof(AwardsScreen)); };
            Items.Add(awards);

            var help = new SimpleTextItem("Help & Options");
            help.Center = new Vector2(640, 565);
            help.OnUse = () => { Set.ChangeScreen(typeof(OptionsScreen)); };
            Items.Add(help);

            var quit = new SimpleTextItem("Leave Game");
            quit.Center = new Vector2(640, 625);
            quit.OnUse = () => 
            {
                if(Guide.IsTrialMode)
                    Set.ChangeScreen(typeof(PurchaseScreen), false, true);
                else
                    ParentModule.ParentGame.Exit();
            };
            Items.Add(quit);

            // The back prompt is hidden, since no item on this screen leads back to an earlier
            // one.
            ShowBackText = false;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }

        public override void Draw()
        {
            base.Draw();
        }
    }
}
