/*
 * The single-player in-game menu. Activate pauses the game for one player and routes that player's
 * input into the screens; Close voids that player's A and B presses and resumes the game.
 */
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using BattleHavoc.Game.Module;

namespace BattleHavoc.Game.Module.Menu
{
    public class SPMenu : ScreenSet
    {
        protected Player ControllingPlayer;
        public bool IsActive { get; set; }

        /// <summary>
        /// Ignored while already open, so a second call cannot replace the controlling player.
        /// </summary>
        public void Activate(Player p)
        {
            if (this.IsActive)
                return;

            this.IsActive = true;
            this.ControllingPlayer = p;

            base.ParentModule.PauseGame(p);
        }

        /// <summary>
        /// Needs a prior Activate, because it uses ControllingPlayer before clearing it.
        /// </summary>
        public void Close()
        {
            this.ControllingPlayer.Input.ButtonA.VoidLastPress();
            this.ControllingPlayer.Input.ButtonB.VoidLastPress();

            base.ParentModule.ResumeGame(this.ControllingPlayer);

            this.ControllingPlayer = null;
            this.IsActive = false;
        }


        public SPMenu(DreamscapeEngine.Game.GameModule module)
            : base(module)
        {
        }

        public override void SetupScreens()
        {
            this.TransitionEffect = TransitionEffectEnum.None;            

            SPRootScreen spRootScreen = new SPRootScreen(this.ParentModule, this);
            base.AddScreen(spRootScreen);            

            IGOptionsScreen igOptions = new IGOptionsScreen(this.ParentModule, this);
            base.AddScreen(igOptions);            

            // Both screens are added, but only the root screen starts active.
            this.ActiveScreens.Add(spRootScreen);

            base.LoadBackSound("Sounds\\GUI\\back");
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Input is read only while a player holds the menu.
            if (this.ControllingPlayer != null)
                base.HandleInput(this.ControllingPlayer.Input);
        }
    }
}
