/*
 * Builds the pause menu for a single-player game with four stacked items: resume, restart the
 * stage, open options, or leave to stage selection. Resume, Restart Stage and Leave Game close the
 * owning SPMenu first, and the last two then ask the BattleHavocModule to refresh the stage or
 * begin stage selection. Options instead switches the set to the options screen. A fresh B press
 * also closes the menu, and Update and Draw only defer to the base screen.
 */
#region Using Directives


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;

#endregion

namespace BattleHavoc.Game.Module.Menu
{
    /// <summary>
    /// Root screen of IG menu.
    /// </summary>
    class SPRootScreen : IGBaseScreen
    {
        #region Screens

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="module"></param>
        /// <param name="set"></param>
        public SPRootScreen(GameModule module, ScreenSet set)
            : base(module, set)
        { }

        #endregion

        #region Initialization

        /// <summary>
        /// <see cref="Screen.Initialize()"/>
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            SimpleTextItem tiRestart = new SimpleTextItem("Resume Game");
            // Items are stacked 40 pixels apart, from y 280 to 400.
            tiRestart.Center = new Vector2(640, 280);
            // Each of these handlers casts Set to SPMenu with `as`, so a set of any other type
            // makes Close throw.
            tiRestart.OnUse += delegate()
            {
                (Set as SPMenu).Close();
            };
            Items.Add(tiRestart);

            SimpleTextItem tiMapReset = new SimpleTextItem("Restart Stage");
            tiMapReset.Center = new Vector2(640, 320);
            tiMapReset.OnUse += delegate()
            {
                (Set as SPMenu).Close();
                (ParentModule as BattleHavocModule).RefreshStage();
            };
            Items.Add(tiMapReset);

            SimpleTextItem tiOptions = new SimpleTextItem("Options");
            tiOptions.Center = new Vector2(640, 360);
            tiOptions.OnUse += delegate()
            {
                Set.ChangeScreen(typeof(IGOptionsScreen));
            };
            Items.Add(tiOptions);

            SimpleTextItem tiLeave = new SimpleTextItem("Leave Game");
            tiLeave.Center = new Vector2(640, 400);
            tiLeave.OnUse += delegate()
            {
                (Set as SPMenu).Close();
                (ParentModule as BattleHavocModule).BeginStageSelect(true);
            };
            Items.Add(tiLeave);
        }

        #endregion

        #region Update

        /// <summary>
        /// <see cref="Screen.Update()"/>
        /// </summary>
        /// <param name="elapsed"></param>
        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }

        #endregion

        #region Input

        /// <summary>
        /// <see cref="Screen.HandleInput()"/>
        /// </summary>
        /// <param name="inputState"></param>
        public override void HandleInput(PlayerInput inputState)
        {
            base.HandleInput(inputState);

            // B closes the whole menu from this root screen, after the base screen has handled the
            // same input.
            if (inputState.ButtonB.IsNewlyPressed) (Set as SPMenu).Close();
        }

        #endregion

        #region Drawing

        /// <summary>
        /// <see cref="Screen.Draw()"/>
        /// </summary>
        public override void Draw()
        {
            base.Draw();
        }

        #endregion 
    }
}
