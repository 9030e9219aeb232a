/*
 * Lets the player pick optional filters for map type, game mode and maximum players, then search
 * for a match over system link or Xbox LIVE, depending on SessionType. Using "Find Match" does not
 * connect straight away. FindMatch stores a JoinCommand closure, and Update runs it once on the
 * next unpaused update, then clears it. The closure switches to ConnectScreen, copies the selected
 * filters onto it with SetupFilters, and starts the matching join. For LIVE, it first requires a
 * non-trial game and checks every signed-in gamer's LIVE membership and online privileges.
 * SessionType must be set before use, because the default Local matches neither branch, so
 * FindMatch queues nothing.
 */
using System;
using DreamscapeEngine.Menu;
using DreamscapeEngine.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using DreamscapeEngine;

namespace BattleHavoc.Game.Module.Menu
{
    class CustomMatchScreen : BaseScreen
    {

        #region Delegates

        private delegate void JoinCommandDelegate();

        #endregion


        #region Members

        /// <summary>
        /// The pending join action; null when nothing is queued.
        /// </summary>
        private JoinCommandDelegate JoinCommand;
        private SimpleSelectItem m_map_type;
        private SimpleSelectItem m_game_mode;
        private SimpleSelectItem m_max_players;

        #endregion

        #region Properties

        public NetworkSessionType SessionType
        {
            get { return m_session_type; }
            set
            {
                m_session_type = value;
            }
        }
        /// <summary>
        /// Local is the default, and FindMatch ignores it.
        /// </summary>
        NetworkSessionType m_session_type = NetworkSessionType.Local;

        #endregion

        #region Constructor

        public CustomMatchScreen(GameModule module, ScreenSet set)
            : base(module, set)
        {
        }
        #endregion

        #region Public Methods

        public override void Initialize()
        {

            base.Initialize();
            // Moves the panel up after base.Initialize has set the default position.
            PanelTop = 345;

            m_map_type = new SimpleSelectItem("Map Type");
            m_map_type.Center = new Vector2(640, 390);
            // Each "Any" entry stores null, which SetupFilters turns into "no filter". The other
            // entries store the typed value that SetupFilters later casts back.
            m_map_type.AddItem("Any", null);
            m_map_type.AddItem("Landscape", MultiplayerMapType.Landscape);
            m_map_type.AddItem("Platforms", MultiplayerMapType.Platform);
            Items.Add(m_map_type);

            m_game_mode = new SimpleSelectItem("Game Mode");
            m_game_mode.Center = new Vector2(640, 445);
            m_game_mode.AddItem("Any", null);
            m_game_mode.AddItem("Elimination", MultiplayerGameTypeEnum.Elimination);
            m_game_mode.AddItem("Deathmatch", MultiplayerGameTypeEnum.Deathmatch);
            Items.Add(m_game_mode);

            m_max_players = new SimpleSelectItem("Max Players");
            m_max_players.Center = new Vector2(640, 500);
            m_max_players.AddItem("Any", null);
            m_max_players.AddItem("2", 2);
            m_max_players.AddItem("4", 4);
            m_max_players.AddItem("6", 6);
            m_max_players.AddItem("8", 8);
            Items.Add(m_max_players);


            SimpleTextItem itCustomMatch = new SimpleTextItem("Find Match");
            itCustomMatch.Center = new Vector2(640, 610);
            itCustomMatch.OnUse = FindMatch;
            Items.Add(itCustomMatch);


        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // The action waits while the module is paused. It is cleared after one run, so one
            // "Find Match" press triggers at most one join.
            if (JoinCommand != null && !ParentModule.IsGamePaused )
            {
                JoinCommand();
                JoinCommand = null;
            }
        }


        void SetupFilters(ConnectScreen cs)
        {

            // Each filter is copied as null or as its stored value cast to the filter's type. For
            // example, choosing "4" sets FilterPlayerCount to 4.
            if (m_map_type.SelectedObject == null)
                cs.FilterMapType = null;
            else
                cs.FilterMapType = (MultiplayerMapType)m_map_type.SelectedObject;


            if (m_game_mode.SelectedObject == null)
                cs.FilterGameType = null;
            else
                cs.FilterGameType = (MultiplayerGameTypeEnum)m_game_mode.SelectedObject;


            if (m_max_players.SelectedObject == null)
                cs.FilterPlayerCount = null;
            else
                cs.FilterPlayerCount = (int)m_max_players.SelectedObject;
        }

        void FindMatch()
        {

            if (m_session_type == NetworkSessionType.SystemLink)
			{
				// Controller check for system link, with false as the second argument; the LIVE
				// branch passes true instead.
				PlayerInput.CheckForNewControllers(4, false);

				JoinCommand = () =>
				{
					// The screen switch happens before GetScreen, and the filters and join call go
					// to that ConnectScreen instance.
					Set.ChangeScreen(typeof(ConnectScreen));
					var cs = Set.GetScreen(typeof(ConnectScreen)) as ConnectScreen;
					SetupFilters(cs);
					cs.JoinSystemLinkGame();
				};

            }
            else if (m_session_type == NetworkSessionType.PlayerMatch)
            {

                PlayerInput.CheckForNewControllers(4, true);

                JoinCommand = () =>
                {
                    // In trial mode, a message explains that LIVE play is blocked, and the closure
                    // exits before any screen change.
                    if (Guide.IsTrialMode)
                    {
                        MessageBox.Show(null, "You cannot play over Xbox LIVE while in Trial Mode. Please purchase the game to unlock this feature.");
                        return;
                    }

                    // Every signed-in gamer must be signed in to LIVE and allowed online sessions.
                    // The first one that fails produces a message naming them and stops the join.
                    foreach (SignedInGamer sig in Gamer.SignedInGamers)
                    {

                        Player player = ParentModule.Players.GetPlayer(sig.PlayerIndex);
                        if (player == null)
                            player = ParentModule.Players[0];

                        if (!sig.IsSignedInToLive || !sig.Privileges.AllowOnlineSessions)
                        {
                            MessageBox.Show(null, string.Format("{0} does not have a valid Xbox LIVE membership or is not allowed to play in online sessions.", sig.Gamertag));
                            return;
                        }
                    }


                    Set.ChangeScreen(typeof(ConnectScreen));
                    var cs = Set.GetScreen(typeof(ConnectScreen)) as ConnectScreen;
                    SetupFilters(cs);
                    cs.JoinLiveGame();
                };

            }

        }
       

        #endregion

    }
}
