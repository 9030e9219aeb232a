/*
 * Builds a menu for configuring a multiplayer match, then runs sign-in and validation before
 * asking the module to create the game. Initialize adds select items for map type, game mode, max
 * players, round count, round duration and level. Changing the map type, game mode, max players or
 * session type rebuilds the dependent lists and reselects the previous choice by name. Choosing
 * Create Game copies the selections into a CreateGameInformation and sets CreationState to
 * GetPlayers. The next unpaused Update shows the sign-in guide and moves to ValidatePlayers; the
 * one after that either reports a problem and returns to Setup or calls CreateGame. A level
 * thumbnail is reloaded whenever the level list or selection changes, and Draw draws it before the
 * base menu.
 */
#region Using Directives

using System;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;

#endregion

namespace BattleHavoc.Game.Module.Menu
{
	/// <summary>
	/// Create server in-game menu
	/// </summary>
	class CreateScreen : BaseScreen
	{
		#region Members

		SimpleSelectItem m_map_type;
		SimpleSelectItem m_game_mode;
		SimpleSelectItem m_max_players;
		SimpleSelectItem m_round_count;
		SimpleSelectItem m_round_duration;
		SimpleSelectItem m_level;

		/// <summary>
		/// Set by ReloadLevels and by the level item's selection handler; Draw skips it while it is
		/// null.
		/// </summary>
		Texture2D m_level_thumbnail = null;

		#endregion

		#region Properties

        public NetworkSessionType SessionType 
        {
            get { return m_session_type; }
            // Setting the type rebuilds the player-count and level lists from the select items
            // created in Initialize, so it must not be set before Initialize has run.
            set
            {
                m_session_type = value;
                ServerTypeChanged();
            }
        }
        NetworkSessionType m_session_type = NetworkSessionType.Local;

        /// <summary>
        /// The trial state seen at Initialize; Update compares it with the live Guide value and
        /// rebuilds the level list once after the game leaves trial mode.
        /// </summary>
        bool IsInTrialMode;
		#endregion

        #region Initialization

        /// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="module"></param>
		/// <param name="set"></param>
		public CreateScreen(GameModule module, ScreenSet set)
            : base(module, set)
		{}

		/// <summary>
		/// <see cref="Screen.Initialize()"/>
		/// </summary>
		public override void Initialize()
		{
			// Call base
			base.Initialize();

			IsInTrialMode = Guide.IsTrialMode;

			PanelTop = 195;
			ShowDoors = false;

			m_map_type = new SimpleSelectItem("Map Type");
			m_map_type.Center = new Vector2(640, 240);
			m_map_type.AddItem("Landscape", MultiplayerMapType.Landscape);
			m_map_type.AddItem("Platforms", MultiplayerMapType.Platform);
			m_map_type.OnSelectionChanged += MapTypeChanged;
			Items.Add(m_map_type);

			m_game_mode = new SimpleSelectItem("Game Mode");
			m_game_mode.Center = new Vector2(640, 295);
			m_game_mode.AddItem("Elimination", MultiplayerGameTypeEnum.Elimination);
			m_game_mode.AddItem("Deathmatch", MultiplayerGameTypeEnum.Deathmatch);
			m_game_mode.OnSelectionChanged += GameModeChanged;
			Items.Add(m_game_mode);

			m_max_players = new SimpleSelectItem("Max Players");
			m_max_players.Center = new Vector2(640, 350);
			// Starts with no items; ReloadPlayerCountOptions fills it when MapTypeChanged runs at
			// the end of Initialize.
			m_max_players.OnSelectionChanged += ReloadLevels;
			Items.Add(m_max_players);

			m_round_count = new SimpleSelectItem("Round Count");
			m_round_count.Center = new Vector2(640, 405);
			m_round_count.AddItem("5", 5);
			m_round_count.AddItem("10", 10);
			m_round_count.AddItem("15", 15);
			Items.Add(m_round_count);

			m_round_duration = new SimpleSelectItem("Round Duration");
			m_round_duration.Center = new Vector2(640, 460);
			// This starting list matches the one GameModeChanged builds for every mode except
			// Deathmatch, and it is replaced whenever the mode changes.
			m_round_duration.AddItem("Unlimited", 0);
			m_round_duration.AddItem("1 Minute", 1);
			m_round_duration.AddItem("2 Minutes", 2);
			m_round_duration.AddItem("3 Minutes", 3);
			m_round_duration.AddItem("4 Minutes", 4);
			m_round_duration.AddItem("5 Minutes", 5);
			Items.Add(m_round_duration);

			m_level = new SimpleSelectItem("Level");
			m_level.Center = new Vector2(640, 515);
			m_level.OnSelectionChanged += delegate()
			{
				// The thumbnail path uses only the file-name part of the selected mission's
				// MissionFile, so this assumes a level is selected.
				m_level_thumbnail = ParentModule.Content.Load<Texture2D>(ResourcePool.Textures, String.Format("Textures\\Level\\Thumbs\\{0}", Path.GetFileName((m_level.SelectedObject as MultiplayerMissionInformation).MissionFile)));
			};
			Items.Add(m_level);

			SimpleTextItem ti_create = new SimpleTextItem("Create Game");
			ti_create.Center = new Vector2(640, 630);
			ti_create.OnUse += CreateNewGame;
			Items.Add(ti_create);

			// Fills the player-count and level lists for the initial session type and map type,
			// and loads the first thumbnail.
			MapTypeChanged();
		}
		#endregion

		#region Helpers

		void ServerTypeChanged()
		{
			ReloadPlayerCountOptions();
			ReloadLevels();
		}

		void GameModeChanged()
		{
			// The current duration name is saved so it can be reselected after the rebuild;
			// switching to Deathmatch while Unlimited is chosen leaves no entry with that name to
			// match.
			string temp = m_round_duration.SelectedName;
			m_round_duration.ClearItems();

			MultiplayerGameTypeEnum type = (MultiplayerGameTypeEnum)m_game_mode.SelectedObject;

			switch (type)
			{
				// Deathmatch offers only timed rounds, so a round duration of 0 is never available
				// for it.
				case MultiplayerGameTypeEnum.Deathmatch:
				{
					m_round_duration.AddItem("1 Minute", 1);
					m_round_duration.AddItem("2 Minutes", 2);
					m_round_duration.AddItem("3 Minutes", 3);
					m_round_duration.AddItem("4 Minutes", 4);
					m_round_duration.AddItem("5 Minutes", 5);
					break;
				}
				default:
				{
					m_round_duration.AddItem("Unlimited", 0);
					m_round_duration.AddItem("1 Minute", 1);
					m_round_duration.AddItem("2 Minutes", 2);
					m_round_duration.AddItem("3 Minutes", 3);
					m_round_duration.AddItem("4 Minutes", 4);
					m_round_duration.AddItem("5 Minutes", 5);
					break;
				}
			}

			m_round_duration.SelectItemByName(temp);
		}

		void MapTypeChanged()
		{
			ReloadPlayerCountOptions();
			ReloadLevels();
		}

		/// <summary>
		/// Local sessions offer only 4 players, and other session types offer 2, 4, 6 or 8.
		/// Choosing 6 and then switching to Local leaves no "6" entry for the saved name to match.
		/// </summary>
		void ReloadPlayerCountOptions()
		{
			NetworkSessionType type = m_session_type;
			string temp = m_max_players.SelectedName;
			m_max_players.ClearItems();

            switch (type)
            {
                case NetworkSessionType.Local:
			    {
				    m_max_players.AddItem("4", 4);
				    break;
			    }
			    default:
			    {
				    m_max_players.AddItem("2", 2);
				    m_max_players.AddItem("4", 4);
				    m_max_players.AddItem("6", 6);
				    m_max_players.AddItem("8", 8);
				    break;
			    }
			}
			m_max_players.SelectItemByName(temp);
		}

		void ReloadLevels()
		{
			// The mission list is read from content on every rebuild and then filtered. Levels not
			// allowed in trial are skipped while Guide reports trial mode, local sessions skip
			// levels for more than 4 players, and only levels of the selected map type are added.
			MultiplayerMissionInformation[] infos = ParentModule.Content.Load<MultiplayerMissionInformation[]>(ResourcePool.Textures, "Levels\\MultiplayerLevels");

			NetworkSessionType type = m_session_type;
			MultiplayerMapType maptype = (MultiplayerMapType)m_map_type.SelectedObject;
			string temp = m_level.SelectedName;
			m_level.ClearItems();

			foreach (MultiplayerMissionInformation info in infos)
			{
                if (Guide.IsTrialMode && !info.CanPlayInTrial)
                    continue;

                if (type == NetworkSessionType.Local && info.MaxPlayers > 4)
                    continue;

				if (info.MapType == maptype)
					m_level.AddItem(info.MissionName, info);
			}
			m_level.SelectItemByName(temp);

			// The thumbnail is reloaded for whichever level ends up selected, which requires the
			// filtered list to contain at least one level.
			m_level_thumbnail = ParentModule.Content.Load<Texture2D>(ResourcePool.Textures, String.Format("Textures\\Level\\Thumbs\\{0}", Path.GetFileName((m_level.SelectedObject as MultiplayerMissionInformation).MissionFile)));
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

            // Reload in case player is newly in Full mode

            if (IsInTrialMode && !Guide.IsTrialMode)
            {
                // Cleared before the rebuild so it happens only once; after that the trial filter
                // in ReloadLevels no longer hides any level.
                IsInTrialMode = false;
                ReloadLevels();
            }

            // Only PlayerMatch sessions require LIVE accounts, both for the sign-in guide and for
            // the privilege check below.
            bool RequireLiveAccount = CreateGameInformation.ServerType == NetworkSessionType.PlayerMatch;

			// While paused the creation state machine does not advance; the trial check above
			// still runs.
			if (ParentModule.IsGamePaused)
				return;

			if (CreationState == GameCreationStates.GetPlayers)
			{
                if (CreateGameInformation.ServerType == NetworkSessionType.Local)
                {
                    // Local games pass the max player count as the number of sign-in panes, with 3
                    // raised to 4.
                    Guide.ShowSignIn((CreateGameInformation.MaxPlayers == 3 ? 4 : CreateGameInformation.MaxPlayers), RequireLiveAccount);
                }
                else
                {
                    // Network games only prompt when a connected controller has no signed-in
                    // gamer, and they cap the pane count at 4, so 8 max players still gives 4.
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                    {
                        if (GamePad.GetState(i).IsConnected && Gamer.SignedInGamers[i] == null)
                        {
                            Guide.ShowSignIn(Math.Min((CreateGameInformation.MaxPlayers == 3 ? 4 : CreateGameInformation.MaxPlayers), 4), RequireLiveAccount);
                            break;
                        }
                    }
                }

				// Validation happens on the following update, after the sign-in guide has been
				// requested.
				CreationState = GameCreationStates.ValidatePlayers;
			}
			else if (CreationState == GameCreationStates.ValidatePlayers)
			{
                // Each check below reports a problem and returns to Setup, and only the first that
                // matches applies. Local matches need at least two signed-in gamers.
                if (CreateGameInformation.ServerType == NetworkSessionType.Local && Gamer.SignedInGamers.Count <= 1)
                {
                    MessageBox.Show(GameModule.MasterPlayer, "You do not have enough gamers signed in to create this local match.");
                    CreationState = GameCreationStates.Setup;
                }
                else if (Gamer.SignedInGamers.Count > 1 && CreateGameInformation.MissionInfo.MaxPlayers > 4)
                {
                    // With more than one local gamer signed in, the chosen level must allow at
                    // most 4 players.
                    MessageBox.Show(null, "You may only play small maps with multiple local gamers signed in. Please sign out other gamers or select a smaller level");
                    CreationState = GameCreationStates.Setup;
                }
                else if (CreateGameInformation.ServerType != NetworkSessionType.Local && Gamer.SignedInGamers.Count >= CreateGameInformation.MaxPlayers)
                {
                    // Network games need at least one slot free for a remote player: 2 max players
                    // with 2 gamers signed in is rejected.
                    MessageBox.Show(null, "When creating a network game you must have more slots than local players so atleast one network player can join.");
                    CreationState = GameCreationStates.Setup;
                }
                else if (CreateGameInformation.ServerType == NetworkSessionType.PlayerMatch && Guide.IsTrialMode)
                {
                    MessageBox.Show(null, "You cannot play over Xbox LIVE while in Trial Mode. Please purchase the game to unlock this feature.");
                    CreationState = GameCreationStates.Setup;
                }
                else
                {
                    // Assert we are not trying to join live with a silver member
                    // First make sure they are P1-P4 gamers
                    for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i)
                    {
                        // Each of the four controller slots is checked for a gamer who cannot use
                        // LIVE sessions when they are required; the first one found ends the loop.
                        SignedInGamer g = Gamer.SignedInGamers[i];

                        if (g == null)
                            continue;

                        if (RequireLiveAccount && (!g.IsSignedInToLive || !g.Privileges.AllowOnlineSessions))
                        {
                            // Before the message is shown, a Player is made to exist for that
                            // controller index, adding one to the module's list if none was there.
                            Player p = ParentModule.Players.GetPlayer(i);

                            if (p == null)
                            {
                                p = new Player(ParentModule);
                                p.SetPlayerIndex(i);
                                ParentModule.Players.Add(p);
                            }

                            MessageBox.Show(null, string.Format("{0} is not allowed to play in online sessions. Please ensure you have an Xbox LIVE Gold account.", g.Gamertag));
                            CreationState = GameCreationStates.Setup;
                            break;
                        }
                    }
                }

                // The state is still ValidatePlayers only if no check above reset it, so the game
                // is created and the flow returns to Setup.
                if (CreationState == GameCreationStates.ValidatePlayers)
                {
                    // Create the game
                    (ParentModule as BattleHavocModule).CreateGame(CreateGameInformation);
                    
                    // Reset the game flow to setup
				    CreationState = GameCreationStates.Setup;
                }
			}
		}

		/// <summary>
		/// Setup waits for Create Game; GetPlayers and ValidatePlayers are each handled in a single
		/// update.
		/// </summary>
		GameCreationStates CreationState = GameCreationStates.Setup;
        BattleHavocModule.CreateGameInformation CreateGameInformation = new BattleHavocModule.CreateGameInformation();

		enum GameCreationStates
		{
			Setup,
			GetPlayers,
			ValidatePlayers
		}

		/// <summary>
		/// A fresh info object is built on every use, and the boxed int selections are narrowed to
		/// bytes with Convert.ToByte.
		/// </summary>
		void CreateNewGame()
		{
            CreateGameInformation = new BattleHavocModule.CreateGameInformation();
            CreateGameInformation.ServerType = m_session_type;
            CreateGameInformation.MissionInfo = (MultiplayerMissionInformation)m_level.SelectedObject;
            CreateGameInformation.MaxPlayers = Convert.ToByte(m_max_players.SelectedObject);
            CreateGameInformation.NumberOfRounds = Convert.ToByte(m_round_count.SelectedObject);
            CreateGameInformation.RoundDuration = Convert.ToByte(m_round_duration.SelectedObject);
            CreateGameInformation.GameType = (MultiplayerGameTypeEnum)m_game_mode.SelectedObject;

			// Prompt user to sign into gamer profiles for multiplayer
			CreationState = GameCreationStates.GetPlayers;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// <see cref="Screen.Draw()"/>
		/// </summary>
		public override void Draw()
		{
			if (m_level_thumbnail != null)
			{
				ParentModule.SpriteBatch.Draw(m_level_thumbnail, new Vector2(89, 51), Color.White);
			}

			base.Draw();
		}

		#endregion
	}
}
