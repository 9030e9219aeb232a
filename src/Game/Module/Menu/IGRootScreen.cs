/*
 * Root in-game menu with three vertically stacked items. Resume closes the menu. Options switches
 * the set to IGOptionsScreen. Leave closes the menu and moves the module to its Menu state. The B
 * button also closes the menu, so it acts as back from this top-level screen.
 */
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game.Module.Menu
{
    class IGRootScreen : IGBaseScreen
    {
        public IGRootScreen(GameModule module, ScreenSet set)
            : base(module, set)
        {
        }



        public override void Initialize()
        {
            // The base Initialize must run first, because it creates the highlight and subscribes
            // to selection changes.
            base.Initialize();

            SimpleTextItem item = new SimpleTextItem("Resume Game");
            // Items sit at x 640, at y 300, 340 and 380, 40 pixels apart.
            item.Center = new Microsoft.Xna.Framework.Vector2(640, 300);
            item.OnUse = new Item.ItemEventDelegate(() =>
                {
                    ((IGMenu)Set).Close();
                });
            Items.Add(item);

            item = new SimpleTextItem("Options");
            item.Center = new Microsoft.Xna.Framework.Vector2(640, 340);
            item.OnUse = new Item.ItemEventDelegate(() =>
            {
                Set.ChangeScreen(typeof(IGOptionsScreen));
            });
            Items.Add(item);

            item = new SimpleTextItem("Leave Game");
            item.Center = new Microsoft.Xna.Framework.Vector2(640, 380);
            // The menu closes before the module changes state.
            item.OnUse = new Item.ItemEventDelegate(() =>
                {
                    ((IGMenu)Set).Close();
                    ((BattleHavocModule)ParentModule).GoToState(BattleHavocModule.BattleHavocSystemStates.Menu);
                });
            Items.Add(item);
        }



        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }



        public override void HandleInput(PlayerInput inputState)
        {
            base.HandleInput(inputState);
            // Base input handling runs first. Then a fresh B press closes the whole menu, because
            // there is no parent screen to go back to.
            if (inputState.ButtonB.IsNewlyPressed) ((IGMenu)Set).Close();
        }



        public override void Draw()
        {
            base.Draw();
        }
    }
}
