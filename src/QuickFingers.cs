/*
 * Runs a timed button-sequence mini-game for players whose tanks are destroyed, kept in step
 * across a network session through shadow messages. The host waits a random delay, then starts a
 * round only if some tank is dead, picks a five-button code and broadcasts it; clients start the
 * same round on receipt. Each machine tracks progress only for its own local players in
 * PlayerStates. A client that completes the code sends a request, and the host resolves the win.
 * The winner's own machine draws random prizes until one can be given. IsActive, CurrentKeyCode,
 * PlayerStates and the two timers are shared by Update, Draw and the network handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using DreamscapeEngine;
using DreamscapeEngine.Game;
using DreamscapeEngine.Game.Entities;
using DreamscapeEngine.Physics;
using DreamscapeEngine.Networking;

using BattleHavoc.Game.Entities.Units;
using BattleHavoc.Game.Entities.Projectiles;

namespace BattleHavoc
{
    class QuickFingers : INetworkShadowSyncObject, IDisposable
    {
        /// <summary>
        /// Each tag is a single distinct bit, so the bit tests in ReadNetworkMessage match exactly
        /// one case per message.
        /// </summary>
        enum QuickFingersMessage
        {
            QuickFingersStart = 0x02,
            QuickFingersEnded = 0x10,
            PlayerFinishedRequest = 0x04,
            PlayerWonResponse = 0x08,
        }

        /// <summary>
        /// Length of the window a round stays open, counted down by elapsed in Update.
        /// </summary>
        const float C_QUICK_FINGERS_ENTER_DURATION = 4.0f;
        /// <summary>
        /// The host waits a random delay in this range between rounds, in the same units as
        /// elapsed.
        /// </summary>
        const float C_QUICK_FINGERS_MIN_DELAY = 30;
        const float C_QUICK_FINGERS_MAX_DELAY = 60;
        const float C_DRAW_POSITION_X = 640;
        const float C_DRAW_POSITION_Y = 650;
        /// <summary>
        /// With x = 640 and spacing 50, the five code buttons sit at x 540, 590, 640, 690 and 740.
        /// </summary>
        const float C_BUTTON_SPACING_X = 50;

        SoundEffect WinnerSound;
        SoundEffect ActivateSound;

        Texture2D ButtonTagTexture;
        Texture2D[] ButtonTextures;

        /// <summary>
        /// The five button indices of the current round, each 0-3, matching GetButtonStates and the
        /// four ButtonTextures.
        /// </summary>
        byte[] CurrentKeyCode;

        BattleHavocModule ParentModule;

        public List<IQuickFingersPrize> QuickFingersPrizes;
        public bool IsActive { get; private set; }

        float QuickFingersStartDelay = DreamRandom.Float(C_QUICK_FINGERS_MIN_DELAY, C_QUICK_FINGERS_MAX_DELAY);
        float QuickFingersEnterTimer = C_QUICK_FINGERS_ENTER_DURATION;
        /// <summary>
        /// One slot per local tank, in ActiveTanks order, holding the index (0-4) of the next code
        /// button that player must press.
        /// </summary>
        byte[] PlayerStates = new byte[4];

        /// <summary>
        /// Sprite origin used for every button and marker draw, so positions refer to the sprite's
        /// centre point rather than its corner.
        /// </summary>
        Vector2 ButtonOrigin = new Vector2(22, 22);

        Vector2 QuickFingersAnnouncePosition = new Vector2(C_DRAW_POSITION_X, C_DRAW_POSITION_Y);

        public QuickFingers(BattleHavocModule module)
        {
            this.ParentModule = module;
            this.ButtonTagTexture = module.Content.Load<Texture2D>(ResourcePool.Global_Content, @"Textures\Interface\button_tag");
            this.ActivateSound = module.Content.Load<SoundEffect>(ResourcePool.Global_Content, @"Sounds\Events\quickfingers_alert");
            this.WinnerSound = module.Content.Load<SoundEffect>(ResourcePool.Global_Content, @"Sounds\Events\quickfingers_win");

            this.ButtonTextures = new Texture2D[]
            {
                module.Content.Load<Texture2D>(ResourcePool.Global_Content, @"Textures\Interface\a_button"),
                module.Content.Load<Texture2D>(ResourcePool.Global_Content, @"Textures\Interface\b_button"),
                module.Content.Load<Texture2D>(ResourcePool.Global_Content, @"Textures\Interface\x_button"),
                module.Content.Load<Texture2D>(ResourcePool.Global_Content, @"Textures\Interface\y_button"),
            };

            // The ID is set before registering, so the shadow manager sees the fixed ID that every
            // peer uses to route these messages.
            SetNetworkShadowID(50001);
            ParentModule.ShadowManager.RegisterLocalSyncObject(this);
            ParentModule.ShadowManager.RegisterShadow(this);

            QuickFingersPrizes = new List<IQuickFingersPrize>();

            // --- ADD PRIZES HERE
            QuickFingersPrizes.Add(new QuickFingerPrizes.Credits25());
            QuickFingersPrizes.Add(new QuickFingerPrizes.GuidedNuke());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Credits25());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Resurrection());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Credits50());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Credits25());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Resurrection());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Credits100());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Credits50());
            QuickFingersPrizes.Add(new QuickFingerPrizes.Resurrection());
        }

        void StartQuickFingers()
        {
            // Each entry must end up in 0-3, because it indexes ButtonTextures and is compared
            // with GetButtonStates results.
            this.CurrentKeyCode = new byte[5]
            {
                (byte)DreamRandom.Integer(0, 4),
                (byte)DreamRandom.Integer(0, 4),
                (byte)DreamRandom.Integer(0, 4),
                (byte)DreamRandom.Integer(0, 4),
                (byte)DreamRandom.Integer(0, 4),
            };

            StartQuickFingers(CurrentKeyCode);
        }

        /// <summary>
        /// Both host and clients enter here; only the host broadcasts, so a client starting from a
        /// received message does not echo it back.
        /// </summary>
        void StartQuickFingers(byte[] buttons)
        {
            CurrentKeyCode = buttons;

            if (IsHost)
            {
                PacketWriter writer = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(NetworkShadowID);
                writer.Write((byte)QuickFingersMessage.QuickFingersStart);
                writer.Write(CurrentKeyCode);
                ParentModule.NetworkManager.MessageManager.SendShadowMessage();
            }

            IsActive = true;
            QuickFingersEnterTimer = C_QUICK_FINGERS_ENTER_DURATION;
            ActivateSound.Play();

            // Clearing progress for all four slots makes leftover presses from an earlier round
            // count for nothing.
            for (int i = 0; i < 4; i++)
                PlayerStates[i] = 0;
        }

        public void Update(float elapsed)
        {
            if (IsActive)
            {
                QuickFingersEnterTimer -= elapsed;

                if (QuickFingersEnterTimer <= 0)
                    EndQuickFingers();
                else
                {
                    // tanks counts every local tank, dead or alive, so each player keeps the same
                    // PlayerStates slot that Draw reads through localDrawIndex.
                    byte tanks = 0;
                    for (int i = 0; i < Tank.ActiveTanks.Count; i++)
                    {
                        Player tankPlayer = Tank.ActiveTanks[i].ControllingPlayer;

                        if (!tankPlayer.IsLocal)
                            continue;

                        if (Tank.ActiveTanks[i].IsDestroyed)
                        {
                            byte buttonState = GetButtonStates(tankPlayer.Input);

                            // 4 means no new press this frame and leaves progress untouched. A
                            // matching press advances and a wrong one resets to 0. With code
                            // {1,0,3,3,2}, pressing B then A reaches 2, and a following X resets
                            // to 0.
                            if (buttonState != 4)
                            {
                                if (CurrentKeyCode[PlayerStates[tanks]] == buttonState)
                                {
                                    // Reaching the last button finishes: a client asks the host to
                                    // confirm, while the host resolves the win directly.
                                    if (PlayerStates[tanks] + 1 == CurrentKeyCode.Length)
                                    {
                                        if (!IsHost)
                                        {
                                            PacketWriter writer = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(NetworkShadowID);
                                            writer.Write((byte)QuickFingersMessage.PlayerFinishedRequest);
                                            writer.Write(tankPlayer.NetGamer.Id);
                                            ParentModule.NetworkManager.MessageManager.SendShadowMessage();
                                        }
                                        else
                                            ExecuteWinCode(tankPlayer.NetGamer.Id);
                                    }
                                    else
                                        PlayerStates[tanks]++;
                                }
                                else
                                    PlayerStates[tanks] = 0;
                            }
                        }
                        else
                            PlayerStates[tanks] = 0;

                        tanks++;
                    }
                }
            }
            else if (IsHost)
            {
                // Only the host counts down; if nobody is dead when the delay runs out, it rerolls
                // the delay instead of starting an empty round.
                QuickFingersStartDelay -= elapsed;

                if (QuickFingersStartDelay <= 0)
                {
                    if (Tank.ActiveTanks.CountDeadTanks() > 0)
                        StartQuickFingers();
                    else
                        QuickFingersStartDelay = DreamRandom.Float(C_QUICK_FINGERS_MIN_DELAY, C_QUICK_FINGERS_MAX_DELAY);
                }
            }
        }

        public void Draw()
        {
            if (!IsActive)
                return;

            Vector2 drawerPosition;

            // draw for existing tanks that are in a quick fingers game
            int localDrawIndex = 0;
            for (int i = 0; i < Tank.ActiveTanks.Count; i++)
            {
                Player tankPlayer = Tank.ActiveTanks[i].ControllingPlayer;

                if (!tankPlayer.IsLocal)
                    continue;

                if (Tank.ActiveTanks[i].IsDestroyed)
                {
                    // Draw player above index
                    drawerPosition = new Vector2(C_DRAW_POSITION_X + C_BUTTON_SPACING_X * (PlayerStates[localDrawIndex] - 2), C_DRAW_POSITION_Y);
                    // A rotation of 3.14 × index turns the second local player's marker roughly
                    // half a turn, so markers of players on one screen differ.
                    ParentModule.SpriteBatch.Draw(ButtonTagTexture, drawerPosition, null, tankPlayer.Color.Color, (3.14f * localDrawIndex), ButtonOrigin, 1.0f, SpriteEffects.None, 1.0f);
                }
                localDrawIndex++;
            }

            // draw key sequence
            for (int i = -2; i <= 2; i++)
            {
                // Maps the screen offset −2..2 to code index 0-4, so the sequence is centred on x
                // = 640.
                int q = i + 2; // ranges from 0-4 for array indexes

                drawerPosition = new Vector2(C_DRAW_POSITION_X + C_BUTTON_SPACING_X * i, C_DRAW_POSITION_Y);
                ParentModule.SpriteBatch.Draw(ButtonTextures[CurrentKeyCode[q]], drawerPosition, null, Color.White, 0, ButtonOrigin, 1.0f, SpriteEffects.None, 1.0f);
            }
        }

        private void ExecuteWinCode(byte gamerid)
        {
            // The IsActive guard drops a second finish for the same round, because the first one
            // ends the round.
            if (IsActive)
            {
                Player winner = ParentModule.Players.GetPlayer(gamerid);

                // Prizes are awarded only on the winner's own machine. A host that does not own
                // the winner forwards the ID, and that machine then runs this branch on receiving
                // PlayerWonResponse.
                if (winner.IsLocal)
                {
                    bool success = false;
                    // Draws again whenever GivePrize returns false, so the weights from the
                    // constructor apply only among prizes that can currently be given.
                    while (!success)
                    {
                        int random = DreamRandom.Integer(0, QuickFingersPrizes.Count);
                        success = QuickFingersPrizes[random].GivePrize(winner);

                        if (success)
                        {
                            if (!QuickFingersPrizes[random].OverrideAnnouncement)
                            {
                                ParentModule.Announce(String.Format("{0} won quick fingers!", winner.Name),
                                    winner.Color.Color, true, new Vector2(QuickFingersAnnouncePosition.X, QuickFingersAnnouncePosition.Y - 15), true);

                                // Schedule Prize Presentation
                                ParentModule.TaskScheduler.ScheduleTask(3.0f, delegate()
                                    {
                                        ParentModule.Announce(String.Format("Awarded {0}", QuickFingersPrizes[random].Description), winner.Color.Color, true, QuickFingersAnnouncePosition, true);
                                    }, false);
                            }
                            else
                            {
                                // Prizes that override the announcement supply their own format
                                // string, with the winner's name filled in as {0}.
                                ParentModule.Announce(String.Format(QuickFingersPrizes[random].Description, winner.Name), winner.Color.Color, true);
                            }
                        }
                    }
                }
                else if (IsHost)
                {
                    // Tell winner they won
                    PacketWriter writer = ParentModule.NetworkManager.MessageManager.BeginShadowMessage(NetworkShadowID);
                    writer.Write((byte)QuickFingersMessage.PlayerWonResponse);
                    writer.Write(gamerid);
                    ParentModule.NetworkManager.MessageManager.SendShadowMessage();
                }

                // Sound and round end happen on every machine that reaches this method with a
                // round active, whether or not it awarded the prize.
                WinnerSound.Play();
                EndQuickFingers();
            }
        }

        public void Reset()
        {
            // Only rerolls the start delay; a round already running is left to its own timer.
            QuickFingersStartDelay = DreamRandom.Float(C_QUICK_FINGERS_MIN_DELAY, C_QUICK_FINGERS_MAX_DELAY);
        }

        public void EndQuickFingers()
        {
            // The guard stops repeated calls from rerolling the delay again once the round is
            // over.
            if (IsActive)
            {
                IsActive = false;
                QuickFingersStartDelay = DreamRandom.Float(C_QUICK_FINGERS_MIN_DELAY, C_QUICK_FINGERS_MAX_DELAY);
            }
        }

        byte GetButtonStates(PlayerInput input)
        {
            // Only newly pressed buttons count, so holding one does not advance several steps. A
            // beats B, X and Y when several are pressed in one frame, and 4 means nothing was
            // pressed.
            if (input.ButtonA.IsNewlyPressed) return 0;
            else if (input.ButtonB.IsNewlyPressed) return 1;
            else if (input.ButtonX.IsNewlyPressed) return 2;
            else if (input.ButtonY.IsNewlyPressed) return 3;
            else return 4;
        }

        public virtual void ReadNetworkMessage(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            // The first byte is the tag; a start carries the five code bytes, and both win
            // messages carry a one-byte gamer ID.
            QuickFingersMessage messageType = (QuickFingersMessage)reader.ReadByte();

            if ((messageType & QuickFingersMessage.QuickFingersStart) == QuickFingersMessage.QuickFingersStart)
                StartQuickFingers(reader.ReadBytes(5));
            else if ((messageType & QuickFingersMessage.PlayerWonResponse) == QuickFingersMessage.PlayerWonResponse)
                ExecuteWinCode(reader.ReadByte());
            else if ((messageType & QuickFingersMessage.PlayerFinishedRequest) == QuickFingersMessage.PlayerFinishedRequest)
                ExecuteWinCode(reader.ReadByte());
        }

        public void Dispose()
        {
            // Clearing IsActive stops Update's round logic and Draw before the object is
            // unregistered from both shadow lists.
            this.IsActive = false;
            ParentModule.ShadowManager.UnRegisterLocalSyncObject(this);
            ParentModule.ShadowManager.UnRegisterShadow(this);
        }

        bool IsHost
        {
            get
            {
                // Reads the session on every call, so an active session must exist whenever
                // Update, StartQuickFingers or ExecuteWinCode run.
                return ParentModule.NetworkManager.ActiveSession.IsHost;
            }
        }

        #region INetworkShadowSyncObject Members

        ushort networkShadowID;
        public ushort NetworkShadowID
        {
            get { return networkShadowID; }
            protected set { networkShadowID = value; }
        }

        public void SetNetworkShadowID(ushort id)
        {
            NetworkShadowID = id;
        }

        bool requiresNetworkSync;
        public bool RequiresNetworkSync
        {
            get { return requiresNetworkSync; }
            protected set { requiresNetworkSync = value; }
        }

        bool isSyncImportant;
        public bool IsSyncImportant
        {
            get { return isSyncImportant; }
            protected set { isSyncImportant = value; }
        }

        /// <summary>
        /// All game state travels through shadow messages in ReadNetworkMessage, so the periodic
        /// sync methods carry nothing.
        /// </summary>
        public void WriteNetworkSync(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
        }

        public void ReadNetworkSync(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
        }

        #endregion
    }
}
