/*
 * Runs the multiplayer lobby: entering it, joining or creating a network session, loading the
 * chosen mission on a background thread, tracking readiness, starting the game and drawing the
 * lobby screen. InitializeLobby sets SystemState to Lobby, then either joins a session or creates
 * one, writes the game settings into the session properties and calls LoadMission. LoadMission
 * starts a loader thread, and that thread ends by calling LoadMissionFinished, which requests
 * tanks for local players and sets IsMissionLoaded. UpdateLobby and DrawLobby run each frame and
 * read those flags. ForceReturnToMenu is the shared signal used when the session fails or ends.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Game.Entities.Management;
using DreamscapeEngine.Game.Level;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Animation;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Game.Damage;
using DreamscapeEngine.Game.Objects;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using BattleHavoc.Game;
using BattleHavoc.Game.HUD;
using BattleHavoc.Game.Effects;
using BattleHavoc.Game.Objects;
using BattleHavoc.Game.Objects.Devices.Types;
using BattleHavoc.Game.Entities.Units;

namespace BattleHavoc
{
    partial class BattleHavocModule : GameModule, IAnimatable
    {
        enum IntroductionState
        {
            Introduction,
            StartScreen
        }

        /// <summary>
        /// Settings that InitializeLobby reads when IsCreating is set. ServerType chooses the
        /// create call, and MissionInfo, NumberOfRounds, RoundDuration and GameType are copied into
        /// session property slots 0 to 3.
        /// </summary>
        public struct CreateGameInformation
        {
            public NetworkSessionType ServerType;
            public Byte MaxPlayers;
            public Byte NumberOfRounds;
            public Byte RoundDuration;
            public MultiplayerGameTypeEnum GameType;
            public MultiplayerMissionInformation MissionInfo;
        }

        /// <summary>
        /// SystemState is set to Lobby before any join or create call. LoadMissionFinished and
        /// NetworkManager_OnGameStarted act only while it is still Lobby.
        /// </summary>
        public enum BattleHavocSystemStates
        {
            None,
            Intro,
            Menu,
            SaveLoad,
            Lobby,
            MultiPlayer,
            Tutorial,
            SinglePlayer
        }

        public enum MultiPlayerStateEnum
        {
            Playing,
            FinalizeRound,
            EndRound,
            ShowingScore,
            BuyRound
        }

        public enum MultiplayerEvents
        {
            StartRound,
            BeginRound,
            FinalizeRound,
            EndRound,
            ShowScoreScreen,
            StartBuyRound,
            EndGame,
            EnabledQuickCooldown
        }

        /// <summary>
        /// Must run on entry to the lobby with either IsJoining or IsCreating set. If neither is
        /// set, it only prepares the screen and starts no session or mission load.
        /// </summary>
        private void InitializeLobby()
        {
            Players.SetPresenceMode(GamerPresenceMode.WaitingInLobby);
            AnnounceJoinSounds = false;
            // Join announcements stay silent for the first second after entering the lobby, and
            // this scheduled task then turns them back on.
            TaskScheduler.ScheduleTask(1f, delegate()
            {
                AnnounceJoinSounds = true;
            }, false);
            // The sound is cleared here and reloaded only by the mission loader thread, so
            // PlayerJoinedLobby plays nothing until loading has reached that point.
            JoinSoundEffect = null;

            // The two prompt elements are built once and reused on later visits, while the lobby
            // textures below are loaded on every entry.
            if (LobbyBackText == null)
            {
                LobbyBackText = new TextElement();
                LobbyBackText.ButtonScale = 0.8f;
                LobbyBackText.Initialize(Content.Load<SpriteFont>(ResourcePool.EngineAssets, "Fonts\\Bionic_18"), Content.Load<SpriteFont>(ResourcePool.EngineAssets, "Fonts\\havok_button_font"));
                LobbyBackText.Position = new Vector2(950, 630);
                LobbyBackText.Text = "[B] Leave Game";
            }

            if(LobbyStartText == null)
            {
                LobbyStartText = new TextElement();
                LobbyStartText.ButtonScale = 0.8f;
                LobbyStartText.Initialize(Content.Load<SpriteFont>(ResourcePool.EngineAssets, "Fonts\\Bionic_18"), Content.Load<SpriteFont>(ResourcePool.EngineAssets, "Fonts\\havok_button_font"));
                LobbyStartText.Position = new Vector2(700, 630);
                LobbyStartText.Text = "[A] Start Game";
            }

            m_lobby_background = Content.Load<Texture2D>(ResourcePool.GameAssets, "Textures\\Interface\\Menu\\lobby_background");
            m_lobby_loading_icon = Content.Load<Texture2D>(ResourcePool.GameAssets, "Textures\\Interface\\Menu\\lobby_loading");
            m_lobby_ready_icon = Content.Load<Texture2D>(ResourcePool.GameAssets, "Textures\\Interface\\Menu\\lobby_ready");
            m_lobby_player_swatch = Content.Load<Texture2D>(ResourcePool.GameAssets, "Textures\\Interface\\Menu\\player_color");
            m_lobby_voice_chat = Content.Load<Texture2D>(ResourcePool.GameAssets, "Textures\\Interface\\Menu\\voice_chat_icon");

            SystemState = BattleHavocSystemStates.Lobby;

            // A join hands the session to NetworkManager and consumes JoiningSession. The outcome
            // arrives in JoinFinishedCallback, and no mission load starts from this branch.
            if(IsJoining)
            {
                NetworkManager.JoinSession(JoiningSession, JoinFinishedCallback);
                JoiningSession = null;
                IsJoining = false;
            }
            else if(IsCreating)
            {
                switch (CurrentGameInformation.ServerType)
                {
                    case NetworkSessionType.PlayerMatch:
                        // The first argument is Math.Min(MaxPlayers, 4) when the mission allows at
                        // most 4 players, and 1 otherwise. For example, a mission limit of 4 with
                        // MaxPlayers 3 gives 3, while a mission limit of 8 gives 1. The same rule
                        // is used for every session type.
                        NetworkManager.CreatePlayerMatchGame(CurrentGameInformation.MissionInfo.MaxPlayers <= 4 ? Math.Min((int)CurrentGameInformation.MaxPlayers, 4) : 1, CurrentGameInformation.MaxPlayers);
                        break;
                    case NetworkSessionType.SystemLink:
                        NetworkManager.CreateSystemLinkGame(CurrentGameInformation.MissionInfo.MaxPlayers <= 4 ? Math.Min((int)CurrentGameInformation.MaxPlayers, 4) : 1, CurrentGameInformation.MaxPlayers);
                        break;
                    default:
                        NetworkManager.CreateSinglePlayerGame(CurrentGameInformation.MissionInfo.MaxPlayers <= 4 ? Math.Min((int)CurrentGameInformation.MaxPlayers, 4) : 1, CurrentGameInformation.MaxPlayers);
                        break;
                }

                // Slot 0 holds the mission ID, slot 1 the round count, slot 2 the round duration
                // and slot 3 the game type as an Int32. The casts below read back exactly these
                // types.
                NetworkManager.ActiveSession.SessionProperties[0] = CurrentGameInformation.MissionInfo.MissionID;
                NetworkManager.ActiveSession.SessionProperties[1] = CurrentGameInformation.NumberOfRounds;
                NetworkManager.ActiveSession.SessionProperties[2] = CurrentGameInformation.RoundDuration;
                NetworkManager.ActiveSession.SessionProperties[3] = (Int32)CurrentGameInformation.GameType;

                // The host reads its round settings back from the session properties, so it uses
                // the same stored values as the session.
                CurrentRound = 0;
                MaxRounds = (Byte)NetworkManager.ActiveSession.SessionProperties[1];
                RoundDuration = (Single)NetworkManager.ActiveSession.SessionProperties[2];
                MultiplayerGameType = (MultiplayerGameTypeEnum)NetworkManager.ActiveSession.SessionProperties[3];

                // Must come after the fields above are set, because LoadMission formats
                // MultiplayerGameType, MaxRounds and RoundDuration into the lobby info string at
                // once.
                LoadMission(CurrentGameInformation.MissionInfo);
                IsCreating = false;
            }
        }

        public void JoinFinishedCallback()
        {
            // A null ActiveSession after the join completes means the join failed. The user is
            // told, and ForceReturnToMenu is raised.
            if(NetworkManager.ActiveSession == null)
            {
                MessageBox.Show(null, "Failed to join active session.");
                ForceReturnToMenu = true;
            }
        }

        /// <summary>
        /// Begin mission loading for multiplayer mode.
        /// </summary>
        public void LoadMission(MultiplayerMissionInformation mi)
        {
            // Only one load may be in flight or completed at a time, so a second call while either
            // flag is set throws.
            if(IsMissionLoading || IsMissionLoaded)
                throw new Exception("Mission is loading or already loaded.");
 
            IsMissionLoading = true;
            CurrentMissionInformation = mi;
            // Built on the calling thread before the loader starts. A RoundDuration of 0 is shown
            // as "Unlimited".
            m_mission_info_string = String.Format("Map Type: {0}\nGame Type: {1}\nRound Count: {2}\nRound Duration: {3}", 
                CurrentMissionInformation.MapType, MultiplayerGameType, MaxRounds, RoundDuration == 0 ? "Unlimited" : RoundDuration.ToString());

            // Everything in this delegate runs on t_mission_loader, not on the update thread. The
            // fields it assigns become visible to DrawLobby and UpdateLobby as they are set.
            ThreadStart tmis = delegate
            {
                // The XNA Xbox API pins the loader to hardware thread 3.
                Thread.CurrentThread.SetProcessorAffinity(3);

                // The thumbnail is named after the mission file without its directory. DrawLobby
                // skips it while it is still null.
                m_mission_thumb_texture = Content.Load<Texture2D>(ResourcePool.MissionAssets, String.Format("Textures\\Level\\Thumbs\\{0}", Path.GetFileName(mi.MissionFile)));

                JoinSoundEffect = Content.Load<SoundEffect>(ResourcePool.EngineAssets, "Sounds\\GUI\\join");

                ActiveMission = ParentGame.ResourceManager.Load<Mission>(ResourcePool.Game, mi.MissionFile);
                ActiveMission.Load(this);

                // Platforms are created only by the server, and only on Platform map types.
                if (CurrentMapType == MultiplayerMapType.Platform)
                    if (NetworkManager.IsServer)
                    {
                        CreatePlatforms();
                    }
                    
                HUD = new GameHUD(this);
                QuickFingers = new QuickFingers(this);
                ScoreBoard = new ScoreBoard(this);
                BuyScreen = new BuyScreen(this);
                // OnBuyFinished gets a new handler on every mission load.
                BuyScreen.OnBuyFinished += new BuyScreen.BuyScreenFinishedCallBack(BuyScreen_OnBuyFinished);
                StartRoundCountDown = new StartCountDown(this);

                QuickCooldownAlertSound = Content.Load<SoundEffect>(ResourcePool.MissionAssets, "Sounds\\Events\\cooldown_alert");
                EndMatchSoundEffect = Content.Load<SoundEffect>(ResourcePool.MissionAssets, "Sounds\\Events\\winner_applause");
                // The out-of-time buzzer is loaded only for Deathmatch games.
                if(MultiplayerGameType == MultiplayerGameTypeEnum.Deathmatch)
                    OutOfTimeBuzzer = Content.Load<SoundEffect>(ResourcePool.MissionAssets, "Sounds\\Events\\endround_buzzer");

                FastTrackSong = Content.Load<Song>(ResourcePool.MissionAssets, "Sounds\\Music\\FastTrack");

                PreloadGameResources();
                PreloadGameEntities();
                PreloadWeaponEffects();
                PreloadSoundEffects();

                ScreenBoundsTexture = Content.Load<Texture2D>(ResourcePool.MissionAssets, "Textures\\Interface\\screen_bounds");

                // Called on the loader thread as its last step, so LoadMissionFinished also runs
                // off the update thread.
                LoadMissionFinished();
            };

            t_mission_loader = new Thread(tmis);
            t_mission_loader.Start();
        }

        public void LoadMissionFinished()
        {
            // If the session is gone or has ended, it raises ForceReturnToMenu and returns before
            // clearing t_mission_loader or IsMissionLoading and before creating any tanks.
            if (NetworkManager.ActiveSession == null || NetworkManager.ActiveSession.SessionState == NetworkSessionState.Ended)
            {
                ForceReturnToMenu = true;
                return;
            }
            t_mission_loader = null;
            IsMissionLoading = false;

            // Players is locked while it is iterated because this code runs on the loader thread.
            // One tank is requested for each local player, with OnMultiplayerTankDestroyed
            // attached to its destruction event.
            lock (Players)
            {
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsLocal)
                    {
                        Tank immediateLocalTank = EntityFactory.Request(EntityTypeLibrary.GetType("Tank"), Players[i], 0, false, true) as Tank;
                        immediateLocalTank.DamageModule.OnDestroyed += OnMultiplayerTankDestroyed;
                    }
                }
            }

            // If the user left the lobby during loading, IsMissionLoaded stays false even though
            // loading completed.
            if(SystemState == BattleHavocSystemStates.Lobby)
                IsMissionLoaded = true;
        }

        public void PlayerJoinedLobby(Player p, Boolean syncEntities)
        {
            // A sound plays only after the one-second grace period and after the loader has set
            // JoinSoundEffect.
            if (AnnounceJoinSounds && JoinSoundEffect != null)
                JoinSoundEffect.Play();
        }

        public void PlayerLeftLobby(Player p)
        {
            // Colors are reassigned by each gamer's current index in AllGamers. For example, when
            // the gamer at index 2 leaves, the one formerly at index 3 moves to index 2 and gets
            // PlayerColors[2]. Any existing tank for a recolored player is refreshed through
            // GetTankBodyRectangle and FixTankCannonIndex.
            if (NetworkManager.ActiveSession != null)
            {
                for (int i = 0; i < NetworkManager.ActiveSession.AllGamers.Count; i++)
                {
                    Player refreshPlayer = Players.GetPlayer(NetworkManager.ActiveSession.AllGamers[i].Id);
                    refreshPlayer.Color = Player.PlayerColors[i];
                    Tank refreshTank = Tank.ActiveTanks.GetTank(refreshPlayer);
                    if (refreshTank != null)
                    {
                        refreshTank.GetTankBodyRectangle();
                        refreshTank.FixTankCannonIndex();
                    }
                }
            }
        }

        public void EndLobbyState()
        {
            FinalizeGameplay();
        }

        void NetworkManager_OnGameStarted()
        {
            // A game-start event is ignored unless the lobby is the current system state.
            if (SystemState == BattleHavocSystemStates.Lobby)
                StartGame();
        }

        private void UpdateLobby(Single elapsed)
        {
            // While paused, nothing updates, including the ready flags and button handling.
            if (IsGamePaused)
                return;

            if (NetworkManager.ActiveSession != null)
            {
                // An ended session sends the user back to the menu through ForceReturnToMenu.
                if (NetworkManager.ActiveSession.SessionState == NetworkSessionState.Ended)
                {
                    ForceReturnToMenu = true;
                    return;
                }

                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i].IsLocal && Players[i].NetGamer != null)
                    {
                        // A local gamer is ready only when every condition holds. The mission must
                        // be loaded, the connection accepted and no entity sync or request may be
                        // pending. There must also be one active tank per gamer in the session, so
                        // 3 gamers with only 2 tanks means not ready.
                        Boolean r = IsMissionLoaded && HasConnectionBeenAccepted && !NetworkManager.IsSendingEntitySyncs && !Players[i].HasPendingSyncRequests && !NetworkManager.EntityRequestManager.AreRequestsPending && !EntityManager.AreEntitiesWaitingForSync && Tank.ActiveTanks.Count == NetworkManager.ActiveSession.AllGamers.Count;
                        // IsReady is written only when the computed value differs from the current
                        // one.
                        if (Players[i].NetGamer.IsReady != r)
                            Players[i].NetGamer.IsReady = r;
                    }
                }
            }
            
            // Only the server handles the start button. It needs at least 2 players, then
            // LobbyCanStartGame. A non-local session that is not full asks for confirmation
            // through OnConfirmStart, for example with 3 of 4 gamers. A local or full session
            // starts at once.
            if (NetworkManager.IsServer)
            {
                if (MasterPlayerInput.ButtonA.IsNewlyPressed)
                {
                    if (Players.Count >= 2)
                    {
                        if (LobbyCanStartGame)
                        {
                            if (NetworkManager.ActiveSession.SessionType != NetworkSessionType.Local && NetworkManager.ActiveSession.MaxGamers != NetworkManager.ActiveSession.AllGamers.Count)
                            {
                                MessageBox.Show(MasterPlayer, String.Format("There are currently only {0} players in your {1} player game. Are you sure you would like to start the game?", NetworkManager.ActiveSession.AllGamers.Count, NetworkManager.ActiveSession.MaxGamers), MessageBoxButtonLayout.YesNo, OnConfirmStart);
                            }
                            else
                                NetworkManager.ActiveSession.StartGame();
                        }
                        else
                            MessageBox.Show(null, "Currently waiting on one or more players to become ready. Please wait before attempting to begin the game.");
                    }
                    else
                        MessageBox.Show(null, "More players must join before you can start the game!");
                }
            }

            // Any local player's B press returns to the menu, but only after the mission load has
            // finished, since the loader thread would otherwise still be running.
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].IsLocal)
                {
                    if (Players[i].Input.ButtonB.IsNewlyPressed)
                    {
                        if (IsMissionLoaded)
                        {
                            GoToState(BattleHavocSystemStates.Menu);
                        }
                        else
                            MessageBox.Show(null, "Cannot return to menu until loading has finished. Please wait for current loading to complete before trying again.");
                    }
                }
            }

        }

        /// <summary>
        /// Readiness is checked again when the answer arrives because it may have changed while the
        /// dialog was open. A Yes answer when not everyone is ready starts nothing and shows no
        /// message.
        /// </summary>
        void OnConfirmStart(MessageBoxResponse response)
        {
            if (response == MessageBoxResponse.Yes)
                if (NetworkManager.ActiveSession.IsEveryoneReady)
                {
                    NetworkManager.ActiveSession.StartGame();
                }
        }

        private void DrawLobby()
        {
            // Nothing is drawn while there is no active session.
            if (NetworkManager.ActiveSession != null)
            {
                SpriteBatch.Begin();

                // The thumbnail is drawn first, so the lobby background is drawn over it.
                if(m_mission_thumb_texture != null)
                {
                    SpriteBatch.Draw(m_mission_thumb_texture, m_mission_thumb_position, Color.White);
                }
                
                SpriteBatch.Draw(m_lobby_background, Vector2.Zero, Color.White);
                SpriteBatch.DrawString(ScreenFont, String.Format("{0}/{1} Players", Players.Count, NetworkManager.ActiveSession.MaxGamers), new Vector2(127, 88), Color.Black);

                // Only one status line is shown, in this priority: players still loading, then
                // room for more players, then ready on the host or waiting for the host on other
                // consoles.
                if (!NetworkManager.ActiveSession.IsEveryoneReady)
                    SpriteBatch.DrawString(ScreenFont, "Players are loading...", new Vector2(640, 88), Color.Black);
                else
                {
                    if(NetworkManager.ActiveSession.MaxGamers > Players.Count)
                        SpriteBatch.DrawString(ScreenFont, "Waiting for more players...", new Vector2(640, 88), Color.Black);
                    else
                    {
                        if (NetworkManager.ActiveSession.Host.IsLocal)
                            SpriteBatch.DrawString(ScreenFont, "All players are ready!", new Vector2(640, 88), Color.Black);
                        else
                            SpriteBatch.DrawString(ScreenFont, "Waiting for host to begin the game.", new Vector2(640, 88), Color.Black);
                    }
                }

                if (m_mission_info_string != null)
                {
                    // A black copy offset by one pixel, under a white copy, gives the text a drop
                    // shadow.
                    SpriteBatch.DrawString(ScreenFont, m_mission_info_string, m_mission_info_position + Vector2.One, Color.Black);
                    SpriteBatch.DrawString(ScreenFont, m_mission_info_string, m_mission_info_position, Color.White);
                }               

                if (HasConnectionBeenAccepted)
                {
                    // Using half the measured string size as the origin centers the mission name
                    // on (900, 425). The black shadow is drawn one pixel lower and to the right.
                    Vector2 centerPoint = ScreenFont.MeasureString(CurrentMissionInformation.MissionName);
                    centerPoint.X = centerPoint.X * 0.5f;
                    centerPoint.Y = centerPoint.Y * 0.5f;
                    SpriteBatch.DrawString(ScreenFont, CurrentMissionInformation.MissionName, new Vector2(901, 426), Color.Black, 0, centerPoint, 1, SpriteEffects.None, 1);
                    SpriteBatch.DrawString(ScreenFont, CurrentMissionInformation.MissionName, new Vector2(900, 425), Color.White, 0, centerPoint, 1, SpriteEffects.None, 1);
                }

                if (NetworkManager.IsServer)
                {
                    // The start prompt is greyed unless the same conditions UpdateLobby checks
                    // before starting hold. The back prompt stays grey until the mission has
                    // loaded, matching the B-button rule.
                    Color c = LobbyCanStartGame && Players.Count >= 2 ? Color.White : Color.DimGray;
                    LobbyStartText.Draw(SpriteBatch, c);
                }

                Color c2 = IsMissionLoaded ? Color.White : Color.DimGray;
                LobbyBackText.Draw(SpriteBatch, c2);

                // Rows are 64 pixels apart starting at y = 140, so player 0 is drawn at 140 and
                // player 2 at 268.
                for(Int32 i = 0; i < Players.Count; i++)
                {
                    DrawPlayerInformation(SpriteBatch, new Vector2(120, 140 + i*64), Players[i]);
                }

                SpriteBatch.End();
            }
        }

        /// <summary>
        /// Draws one lobby row relative to start: a 50 by 50 gamer picture, a voice icon over it
        /// while the gamer talks, the gamertag, a color swatch tinted with the player's color, and
        /// a loading or ready icon. Everything after the picture needs a NetGamer.
        /// </summary>
        private void DrawPlayerInformation(SpriteBatch sb, Vector2 start, Player p)
        {
            if(p.Profile != null)
            {
                Rectangle r = new Rectangle((Int32)(Math.Round(start.X + 10)), (Int32)(Math.Round(start.Y)), 50, 50);
                sb.Draw(p.Profile.GamerPicture, r, Color.White);
            }

            if (p.NetGamer != null)
            {
                if(p.NetGamer.IsTalking)
                    sb.Draw(m_lobby_voice_chat, new Vector2(start.X + 19, start.Y + 9), null, Color.White);

                sb.DrawString(ScreenFont, p.NetGamer.Gamertag, new Vector2(start.X + 75, start.Y + 10), Color.White);

                //Draw player colors
                sb.Draw(m_lobby_player_swatch, new Vector2(start.X + 370, start.Y + 25), null, p.Color.Color, 0, new Vector2(m_lobby_player_swatch.Width * 0.5f, m_lobby_player_swatch.Height * 0.5f), 1, SpriteEffects.None, 1);

                //Draw ready status
                if (!p.NetGamer.IsReady)
                {
                    // The rotation angle is the total elapsed game time, so the loading icon keeps
                    // spinning while the gamer is not ready.
                    Single rotation = ParentGame.TotalElapsedGameTime; 
                    Vector2 position = new Vector2(start.X + 430, start.Y + 25);
                    Vector2 origin = new Vector2(m_lobby_loading_icon.Width * 0.5f, m_lobby_loading_icon.Height * 0.5f);

                    sb.Draw(m_lobby_loading_icon, position, null, Color.White, rotation, origin, 1, SpriteEffects.None, 1);
                }
                else
                {
                    // The ready icon sits two pixels higher than the loading icon and is not
                    // rotated.
                    Vector2 position = new Vector2(start.X + 430, start.Y + 23);
                    Vector2 origin = new Vector2(m_lobby_ready_icon.Width * 0.5f, m_lobby_ready_icon.Height * 0.5f);

                    sb.Draw(m_lobby_ready_icon, position, null, Color.White, 0, origin, 1, SpriteEffects.None, 1);
                }
            }
        }

        #region Tutorial Mode

        private class TutorialStep
        {
            public Texture2D Instructions;
        }

        enum TutorialStepEnum
        {
            Driving,
            Shooting,
            Flying,
            FlyingMeter,
            UseCamera,
            SelectChainGun,
            DestroyTargets,
            Complete
        }

        #endregion

    }
}
