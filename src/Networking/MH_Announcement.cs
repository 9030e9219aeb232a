/*
 * Handles incoming message 1001 by reading it into one reused NM_Announcement. It then passes the
 * message's text, colour, position and global flag to the module's Announce.
 */
#region Using Statements

using DreamscapeEngine.Networking;
using DreamscapeEngine.Networking.Messaging;
using DreamscapeEngine.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
#endregion

namespace BattleHavoc.Networking
{
    internal class MH_Announcement : NetworkMessageHandler
    {
        BattleHavocModule ParentGame;

        public NM_Announcement Announcement;

        public MH_Announcement(BattleHavocModule pg) : base((ushort)1001) 
        {
            ParentGame = pg;
            Announcement = new NM_Announcement();
        }

        public override void HandleIncomingMessage(PacketReader reader)
        {
            // The single Announcement object is overwritten by each message, so the read and the
            // Announce call happen under one lock on it.
            lock (Announcement)
            {
                Announcement.Read(reader);
                ParentGame.Announce(Announcement.Announcement, Announcement.Color, false, Announcement.Position, Announcement.GlobalAnnouncement);
            }
        }
    }
}
