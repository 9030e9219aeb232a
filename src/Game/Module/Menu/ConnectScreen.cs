/*
 * Shows a searching screen with a rotating radar while it looks for a network session to join,
 * over either System Link or Xbox LIVE player match. JoinSystemLinkGame or JoinLiveGame starts an
 * asynchronous search and records its kind in RetryType. The matching End callback hands the
 * results to JoinBestSession, which applies the public filters and joins the passing session with
 * the lowest average round-trip time. When no session passes, it sets RetryDelay, which Update
 * counts down before calling the same Join method again, until the failure limit brings up a
 * message box. Pressing B during the wait between attempts returns to the previous screen.
 */
using System;
using System.Linq;
using DreamscapeEngine;
using DreamscapeEngine.Drawing;
using DreamscapeEngine.Game;
using DreamscapeEngine.Menu;
using BattleHavoc.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace BattleHavoc.Game.Module.Menu
{
    public class ConnectScreen : Screen
    {
        /// <summary>
        /// Number of empty searches allowed before giving up. The check runs before the increment,
        /// so the message box appears on the 101st empty search.
        /// </summary>
        private const int C_MAX_FAIL_ATTEMPS = 100;
        /// <summary>
        /// Pause between an empty search and the next one, in the same units as Update's elapsed.
        /// </summary>
        private const float C_RETRY_DELAY = 1.0f;

        protected Texture2D BackgroundTexture;
        protected Texture2D RadarArmTexture;

        protected Vector2 RadarArmOrigin;
        protected float RadarRotation; 

        private SpriteFont MediumText;
        private TextElement BackText;

        /// <summary>
        /// Optional filters read by JoinBestSession. A null value disables that filter, and
        /// ClearFilters resets all three.
        /// </summary>
        public MultiplayerMapType? FilterMapType;
        public MultiplayerGameTypeEnum? FilterGameType;
        public int? FilterPlayerCount;

        /// <summary>
        /// Counts empty searches since the last Reset.
        /// </summary>
        private int FailAttemps;
        /// <summary>
        /// Above zero only while a retry is pending. Update uses it both as the countdown and as
        /// the condition that lets B cancel.
        /// </summary>
        private float RetryDelay = 0.0f;
        /// <summary>
        /// Records which kind of search ran last. It selects the retry method in Update and the
        /// heading drawn in Draw.
        /// </summary>
        private NetworkSessionType RetryType;
        private bool CancelSearch;

        private SoundEffect JoinSoundEffect;

        public ConnectScreen(GameModule module, ScreenSet set)
            : base(module, set) { Locked = true; }
        
        public override void Initialize()
        {
            MediumText = ParentModule.Content.Load<SpriteFont>(ResourcePool.Client, "Fonts\\Bionic_24");
            BackgroundTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, "Textures\\Interface\\Menu\\connect_background");
            JoinSoundEffect = ParentModule.Content.Load<SoundEffect>(ResourcePool.Client, "Sounds\\GUI\\join");
            RadarArmTexture = ParentModule.Content.Load<Texture2D>(ResourcePool.Global, "Textures\\Interface\\Menu\\connect_radar");

            // The origin is the texture's bottom-right corner, so the arm turns around that
            // corner, which Draw places at (640, 371).
            RadarArmOrigin = new Vector2(RadarArmTexture.Width, RadarArmTexture.Height);

            BackText = new TextElement();
            BackText.ButtonScale = 0.8f;
            BackText.Initialize(
                ParentModule.Content.Load<SpriteFont>(ResourcePool.Client, "Fonts\\Bionic_18"),
                ParentModule.Content.Load<SpriteFont>(ResourcePool.Client, "Fonts\\havok_button_font"));
            BackText.Position = new Vector2(993, 618);
            BackText.Text = "[B] Back";
        }

        /// <summary>
        /// Clears the retry state; RetryType and the filters keep their values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            FailAttemps = 0;
            RetryDelay = 0.0f;
            CancelSearch = false;
        }

        public void ClearFilters()
        {
            FilterMapType = null;
            FilterGameType = null;
            FilterPlayerCount = null;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            
            // Adds elapsed to the angle in radians and wraps the result into the range -π to π, so
            // the arm keeps turning without the value growing.
            RadarRotation = MathHelper.WrapAngle(RadarRotation + elapsed);

            // The press is only remembered here and takes effect in the check below, so a B
            // pressed during a running search is acted on once a retry wait begins.
            if (GameModule.MasterPlayerInput.ButtonB.IsNewlyPressed)
                CancelSearch = true;

            if (RetryDelay > 0.0f)
            {
                if (CancelSearch)
                {
                    // Returns to the previous screen instead of starting another search.
                    Set.ChangeScreen(PreviousScreen.GetType(), false);
                }
                else
                {
                    RetryDelay -= elapsed;

                    // Once the countdown passes zero, for example 1.0 reduced by steps that end at
                    // -0.01, it is set back to 0 so the retry fires only once.
                    if (RetryDelay <= 0.0f)
                    {
                        RetryDelay = 0.0f;

                        if (RetryType == NetworkSessionType.PlayerMatch)
                            JoinLiveGame();
                        else if (RetryType == NetworkSessionType.SystemLink)
                            JoinSystemLinkGame();
                    }
                }
            }
        }

        public override void Draw()
        {
            ParentModule.SpriteBatch.Draw(BackgroundTexture, new Rectangle(0, 0, 1280, 720), Color.White);
            ParentModule.SpriteBatch.Draw(RadarArmTexture, new Vector2(640, 371), null, Color.White, RadarRotation, RadarArmOrigin, 1, SpriteEffects.None, 1);

            if (RetryType == NetworkSessionType.SystemLink)
            {
                // Each heading is drawn twice, first in black 2 pixels down and right, then in
                // white on top, which gives a drop shadow.
                ParentModule.SpriteBatch.DrawString(MediumText,
                    "Looking for System Link Games", new Vector2(382, 102), Color.Black);
                ParentModule.SpriteBatch.DrawString(MediumText,
                    "Looking for System Link Games", new Vector2(380, 100), Color.White);
            }
            else if (RetryType == NetworkSessionType.PlayerMatch)
            {
                ParentModule.SpriteBatch.DrawString(MediumText,
                    "Looking for Xbox LIVE Games", new Vector2(402, 102), Color.Black);
                ParentModule.SpriteBatch.DrawString(MediumText,
                    "Looking for Xbox LIVE Games", new Vector2(400, 100), Color.White);
            }            

            BackText.Draw(ParentModule.SpriteBatch, Color.White);
        }

        public void JoinSystemLinkGame()
        {
            RetryType = NetworkSessionType.SystemLink;

            // Searches for sessions with room for every signed-in local gamer and passes no search
            // properties; EndFindSystemLinkGames receives the results.
            NetworkSession.BeginFind(NetworkSessionType.SystemLink, Gamer.SignedInGamers.Count, null, new AsyncCallback(EndFindSystemLinkGames), null);
        }

        public void EndFindSystemLinkGames(IAsyncResult result)
        {
            JoinBestSession(NetworkSession.EndFind(result));
        }
        
        public void JoinLiveGame()
        {
            RetryType = NetworkSessionType.PlayerMatch;

            NetworkSession.BeginFind(NetworkSessionType.PlayerMatch, Gamer.SignedInGamers.Count, null, new AsyncCallback(EndFindLiveGames), null);
        }

        public void EndFindLiveGames(IAsyncResult result)
        {
            JoinBestSession(NetworkSession.EndFind(result));
        }

        /// <summary>
        /// Skips sessions that lack MissionID or GameType, rejects those that fail a filter, and
        /// keeps the one with the smallest average round-trip time. For example, if two passing
        /// sessions have times of 0.08 s and 0.05 s, best_index ends on the second.
        /// </summary>
        public void JoinBestSession(AvailableNetworkSessionCollection sessions)
        {
            // The mission table is loaded on each call, and each session is matched against it by
            // MissionID.
            MultiplayerMissionInformation[] multiplayerMissions =
                ParentModule.Content.Load<MultiplayerMissionInformation[]>(
                    ResourcePool.Global, "Levels\\MultiplayerLevels");

            float best_val = float.MaxValue;
            // Stays -1 when no session passes, which selects the retry branch below.
            int best_index = -1;
            for (int s = 0; s < sessions.Count; s++)
            {
                // init all filter flags to true
                bool _filter = true;

                // if this session we're looking at lacks enough properties to begin with we will not show it at all!
                if (sessions[s].SessionProperties[(int)MultiplayerKeys.MissionID] == null
                    || sessions[s].SessionProperties[(int)MultiplayerKeys.GameType] == null) continue;

                // Stays null when no mission has the session's MissionID. In that case the
                // local-gamer and map-type checks are skipped, but the game-type and player-count
                // checks below still apply.
                MultiplayerMissionInformation current_information = null;

                // Retrieve the corresponding multiplayer information for this session
                foreach (MultiplayerMissionInformation multiplayerMission in multiplayerMissions)
                {
                    if (multiplayerMission.MissionID == sessions[s].SessionProperties[(int)MultiplayerKeys.MissionID].Value)
                    {
                        current_information = multiplayerMission;
                        break;
                    }
                }

                // Filter the network sessions before joining
                if (current_information != null)
                {
                    // If more than one local gamer is signed in, we only connect to games with maps for up to 4 players
                    if (current_information.MaxPlayers > 4 && Gamer.SignedInGamers.Count > 1) _filter = false;

                    // If we are looking for a specific map type
                    if (FilterMapType != null && FilterMapType.Value != current_information.MapType) _filter = false;
                }

                // If we are looking for a specific game type
                if (FilterGameType != null && (int)FilterGameType.Value != sessions[s].SessionProperties[(int)MultiplayerKeys.GameType].Value) _filter = false;

                // If we are looking for a specific player count
                if (FilterPlayerCount != null && FilterPlayerCount.Value != sessions[s].CurrentGamerCount + sessions[s].OpenPrivateGamerSlots + sessions[s].OpenPublicGamerSlots) _filter = false;

                // Compute the fitness of this session
                if (_filter && sessions[s].QualityOfService.AverageRoundtripTime.TotalSeconds < best_val)
                {
                    // The comparison is strict, so when round-trip times are equal, the earliest
                    // session in the collection wins.
                    best_val = (float)sessions[s].QualityOfService.AverageRoundtripTime.TotalSeconds;
                    best_index = s;
                }
            }

            if (best_index == -1)
            {
                // The results are released before the wait for the retry.
                sessions.Dispose();
                if (FailAttemps >= C_MAX_FAIL_ATTEMPS)
                    MessageBox.Show(null,
                        "Could not find a valid network session to join.",
                        MessageBoxButtonLayout.OK, CouldNotJoinSessionCallback);
                else
                {
                    FailAttemps++;
                    // Update counts this down and then calls JoinLiveGame or JoinSystemLinkGame
                    // again, according to RetryType.
                    RetryDelay = C_RETRY_DELAY;
                }
            }
            else
            {
                // Join the game that best matches our requirements
                ((BattleHavocModule)ParentModule).JoinGame(sessions[best_index]);
                JoinSoundEffect.Play();
            }
        }

        /// <summary>
        /// Runs when the message box closes; any response returns to the previous screen.
        /// </summary>
        public void CouldNotJoinSessionCallback(MessageBoxResponse response)
        {
            Set.ChangeScreen(PreviousScreen.GetType(), false);
        }
    }
}
