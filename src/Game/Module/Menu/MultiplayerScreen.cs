/*
 * The multiplayer entry screen. A server-type selector turns the join buttons on or off and pushes
 * the chosen session type into the create and custom-match screens. Quick Match stores a join
 * action in JoinCommand instead of connecting at once. Update runs that action on a later frame
 * once the game is not paused and then clears it. So each press makes at most one connection
 * attempt, and a failed check needs a new press.
 */
using System;
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using DreamscapeEngine.Drawing.Sprites;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace BattleHavoc.Game.Module.Menu
{
    class MultiplayerScreen : BaseScreen
    {
        private delegate void JoinCommandDelegate();
        private JoinCommandDelegate JoinCommand;

        //Menu items
        SimpleTextItem m_quickjoin_button, m_customjoin_button;
        SimpleSelectItem m_server_type;

        public MultiplayerScreen(GameModule module, ScreenSet set)
            : base(module, set)
        { }

        public override void Initialize()
        {
            base.Initialize();

            m_server_type = new SimpleSelectItem("Server Type");
            m_server_type.Center = new Vector2(640, 445);
            m_server_type.AddItem("Local", NetworkSessionType.Local);
            m_server_type.AddItem("System Link", NetworkSessionType.SystemLink);
            m_server_type.AddItem("Xbox LIVE", NetworkSessionType.PlayerMatch);

            // Local disables both join buttons, and any other type enables them. The two other
            // screens are fetched and cast without null checks, so both must be registered in the
            // set before the selection changes.
            m_server_type.OnSelectionChanged = () =>
                {
                    NetworkSessionType values = (NetworkSessionType)m_server_type.SelectedObject;

                    m_quickjoin_button.Enabled = !(values == NetworkSessionType.Local);
                    m_customjoin_button.Enabled = !(values == NetworkSessionType.Local);

                    //Update the create screen
                    ((Set.GetScreen(typeof(CreateScreen)) as CreateScreen)).SessionType = values;
                    ((Set.GetScreen(typeof(CustomMatchScreen)) as CustomMatchScreen)).SessionType = values;
                };

            Items.Add(m_server_type);

            m_quickjoin_button = new SimpleTextItem("Quick Match");
            m_quickjoin_button.Center = new Vector2(640, 515);
            m_quickjoin_button.OnUse = () =>
            {
                // Local leaves JoinCommand untouched, so Quick Match does nothing for it.
                if ((NetworkSessionType)m_server_type.SelectedObject == NetworkSessionType.SystemLink)
                    JoinSystemLink();
                else if ((NetworkSessionType)m_server_type.SelectedObject == NetworkSessionType.PlayerMatch)
                    JoinLIVE();
            };

            // Both join buttons start disabled, which is the same state the selector gives for
            // Local, its first entry.
            m_quickjoin_button.Enabled = false;
            Items.Add(m_quickjoin_button);

            m_customjoin_button = new SimpleTextItem("Custom Match");
            m_customjoin_button.Center = new Vector2(640, 545);
            m_customjoin_button.OnUse = () =>
            {
                Set.ChangeScreen(typeof(CustomMatchScreen));
            };
            m_customjoin_button.Enabled = false;
            Items.Add(m_customjoin_button);

            var create = new SimpleTextItem("Create Match");
            create.Center = new Vector2(640, 605);
            // Create Match stays enabled for every session type.
            create.OnUse = () => { Set.ChangeScreen(typeof(CreateScreen)); };
            Items.Add(create);
        }

        private void JoinSystemLink()
        {
            PlayerInput.CheckForNewControllers(4,false);

            //Signal the next frame to start connecting
            JoinCommand = () =>
            {
                // This runs on a later Update. It switches to ConnectScreen first, then clears
                // that screen's filters and starts the system link search.
                Set.ChangeScreen(typeof(ConnectScreen));

                ConnectScreen cs = (Set.GetScreen(typeof(ConnectScreen)) as ConnectScreen);
                cs.ClearFilters();
                cs.JoinSystemLinkGame();
            };
        }

        private void JoinLIVE()
        {
            PlayerInput.CheckForNewControllers(4, true);

            JoinCommand = () =>
            {
                // Trial mode aborts before any screen change, leaving the player on this screen
                // with a message.
                if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                {
                    DreamscapeEngine.MessageBox.Show(null, "You cannot play over Xbox LIVE while in Trial Mode. Please purchase the game to unlock this feature.");
                    return;
                }

                foreach (var gamer in Gamer.SignedInGamers)
                {
                    Player p = ParentModule.Players.GetPlayer(gamer.PlayerIndex);

                    if (p == null)
                        p = ParentModule.Players[0];

                    // The first signed-in gamer who lacks a LIVE sign-in or online privileges
                    // stops the whole join, and the message names that gamer's gamertag.
                    if (!gamer.IsSignedInToLive || !gamer.Privileges.AllowOnlineSessions)
                    {
                        DreamscapeEngine.MessageBox.Show(null, String.Format("{0} does not have a valid Xbox LIVE membership or is not allowed to play in online sessions.", gamer.Gamertag));
                        return;
                    }
                }

                Set.ChangeScreen(typeof(ConnectScreen));

                ConnectScreen cs = (Set.GetScreen(typeof(ConnectScreen)) as ConnectScreen);
                cs.ClearFilters();
                cs.JoinLiveGame();
            };
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            //Execute join codes after last frame, this loads assets post-activation etc
            if (JoinCommand != null && !ParentModule.IsGamePaused)
            {
                JoinCommand();
                // The action is cleared right after it runs, including when it returned early, so
                // a stored action never repeats.
                JoinCommand = null;
            }
        }
    }
}
