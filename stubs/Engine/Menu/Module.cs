// Stand-in for the DreamscapeEngine's module (the maker's own engine, not in this repository): the
// players, the master player and the per-frame input of a module.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace DreamscapeEngine.Game
{
    public abstract partial class GameModule
    {
        /// <summary>The player whose pad drives the menus.</summary>
        public static Player MasterPlayer { get; set; }
        /// <summary>The master player's input, or pad One's before there is a master player.</summary>
        public static PlayerInput MasterPlayerInput { get { return MasterPlayer != null ? MasterPlayer.Input : PlayerInput.Get(PlayerIndex.One); } }

        private Players m_players;
        private bool m_signed_out_hooked;
        /// <summary>One Player per local pad (keyboard sets count as pads One and Two), in pad order.</summary>
        public Players Players { get { return m_players ?? (m_players = new Players()); } }

        /// <summary>
        /// Reads the pads, adds a Player for each newly connected pad (when CanAddGamers), loads the
        /// awards and settings of players whose gamer signed in, and lets message boxes take their answer.
        /// The game loop calls this once a frame before Update.
        /// </summary>
        public void UpdateInput(float elapsed)
        {
            if (!m_signed_out_hooked)
            {
                SignedInGamer.SignedOut += SignedInGamer_SignedOut;
                m_signed_out_hooked = true;
            }
            PlayerInput.UpdateAll();
            if (CanAddGamers)
            {
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    if (!PlayerInput.Get(i).IsConnected || Players.GetPlayer(i) != null) continue;
                    Player p = new Player(this);
                    p.SetPlayerIndex(i);
                    p.Color = Player.PlayerColors[(int)i];
                    int at = Players.FindIndex(o => o.IsLocal && o.LocalPlayerIndex > i);
                    Players.Insert(at < 0 ? Players.Count : at, p);
                }
            }
            foreach (Player p in Players.ToArray()) p.Update(elapsed);
            MessageBox.Update();
        }

        /// <summary>A local gamer signed out: the player of that pad leaves.</summary>
        protected internal virtual void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            Player p = Players.GetPlayer(e.Gamer.PlayerIndex);
            if (p != null) Players.Remove(p);
        }

        /// <summary>Pauses the game for a player's menu.</summary>
        public void PauseGame(Player p) { IsGamePaused = true; }
        /// <summary>Resumes the game the player paused.</summary>
        public void ResumeGame(Player p) { IsGamePaused = false; }

        /// <summary>Called when a player unlocks an award.</summary>
        protected internal virtual void OnAwardUnlocked(Player p, Award award) { }
        internal void AwardUnlocked(Player p, Award award) { OnAwardUnlocked(p, award); }
    }
}
