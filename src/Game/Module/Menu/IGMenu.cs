/*
 * An in-game menu that pauses the game for one player. Activate records that player and pauses the
 * game. Update passes only that player's input to the screens, and Close resumes the game and
 * releases control.
 */
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;

namespace BattleHavoc.Game.Module.Menu
{
    public class IGMenu : ScreenSet
    {
        protected Player ControllingPlayer;

        //For dynamic info updates
        public bool IsActive { get; set; }

        public void Activate(Player p)
        {
            // A second Activate while the menu is open is ignored, so the first player keeps
            // control.
            if (IsActive)
                return;

            IsActive = true;

            ControllingPlayer = p;
            ParentModule.PauseGame(p);
        }

        public void Close()
        {
            // This needs a prior Activate, because ControllingPlayer is used without a null check.
            // The A and B presses are voided so the press that closed the menu is not read again
            // after the game resumes.
            ControllingPlayer.Input.ButtonA.VoidLastPress();
            ControllingPlayer.Input.ButtonB.VoidLastPress();
            ParentModule.ResumeGame(ControllingPlayer);

            ControllingPlayer = null;
            IsActive = false;
        }

        public IGMenu(GameModule module) : base(module)
        {
        }

        public override void SetupScreens()
        {
            TransitionEffect = TransitionEffectEnum.NoEffect;

            IGRootScreen root = new IGRootScreen(ParentModule, this);
            AddScreen(root);

            IGOptionsScreen options = new IGOptionsScreen(ParentModule, this);
            AddScreen(options);

            ActiveScreens.Add(root);
            LoadBackSound(@"Sounds\GUI\back");
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            if (ControllingPlayer != null)
                this.HandleInput(ControllingPlayer.Input);
        }
    }
}
