// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GamerServices, which MonoGame lacks: local sign-in
// only, no LIVE; the game always runs as unpaid (trial) unless a test sets it.
using System;
using System.Collections;
using System.Collections.Generic;
using DreamscapeEngine.Game;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>Rich presence modes the game shows for its players.</summary>
    public enum GamerPresenceMode
    {
        AtMenu, Multiplayer, WaitingInLobby, TutorialMode,
        TankWithPendingScore, TankWithPendingScoreALeader, TankWithTotalScore, TankWithTotalScoreALeader,
    }

    public class GamerPrivileges
    {
        public bool AllowOnlineSessions { get; internal set; }
        public bool AllowPurchaseContent { get; internal set; }
    }

    /// <summary>A gamer's profile; local profiles here have none, so it is never handed out.</summary>
    public class GamerProfile
    {
        public Microsoft.Xna.Framework.Graphics.Texture2D GamerPicture { get { return null; } }
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }

        private static readonly SignedInGamerCollection s_signed_in = new SignedInGamerCollection();
        /// <summary>The local gamers signed in, by pad.</summary>
        public static SignedInGamerCollection SignedInGamers { get { return s_signed_in; } }
    }

    /// <summary>A local gamer signed in on a pad; local profiles are never signed in to LIVE.</summary>
    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges { get; private set; }

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal SignedInGamer(PlayerIndex index)
        {
            PlayerIndex = index;
            Gamertag = "Player " + ((int)index + 1);
            Privileges = new GamerPrivileges();
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
    }

    /// <summary>The signed-in gamers in pad order; indexing by a pad with no gamer gives null.</summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly SignedInGamer[] m_by_pad = new SignedInGamer[4];
        private readonly List<SignedInGamer> m_list = new List<SignedInGamer>();

        public int Count { get { return m_list.Count; } }
        public SignedInGamer this[PlayerIndex index] { get { return m_by_pad[(int)index]; } }

        internal void Add(SignedInGamer g)
        {
            m_by_pad[(int)g.PlayerIndex] = g;
            m_list.Add(g);
            m_list.Sort((a, b) => a.PlayerIndex.CompareTo(b.PlayerIndex));
        }

        public IEnumerator<SignedInGamer> GetEnumerator() { return m_list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class Guide
    {
        private static bool s_trial = true;
        /// <summary>True: the purchase stand-in answers unpaid. Only a test's own call changes it.</summary>
        public static bool IsTrialMode { get { return s_trial; } internal set { s_trial = value; } }

        /// <summary>
        /// Signs in one local (not LIVE) gamer for each connected pad (keyboard sets count as pads One
        /// and Two) that has none, up to the pane count. A LIVE-only sign-in signs in nobody.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly) return;
            for (int i = 0; i < 4 && Gamer.SignedInGamers.Count < paneCount; i++)
            {
                PlayerIndex index = (PlayerIndex)i;
                if (!PlayerInput.Get(index).IsConnected || Gamer.SignedInGamers[index] != null) continue;
                Gamer.SignedInGamers.Add(new SignedInGamer(index));
            }
        }

        /// <summary>There is no marketplace here: nothing changes.</summary>
        public static void ShowMarketplace(PlayerIndex player) { }
    }
}
