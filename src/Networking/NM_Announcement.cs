/*
 * Network message 1001 carries a text announcement with a global flag, colour and position. Read
 * must take the fields in the same order that Write puts them.
 */
using DreamscapeEngine.Networking.Messaging;
using BattleHavoc;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DreamscapeEngine.Networking;

namespace BattleHavoc.Networking
{
    public class NM_Announcement : NetworkMessage
    {
        public bool GlobalAnnouncement;
        public string Announcement;
        public Color Color;
        public Vector2 Position;

        public NM_Announcement()
            : base(1001)
        {

        }

        public override void Read(PacketReader reader)
        {
            GlobalAnnouncement = reader.ReadBoolean();
            Announcement = reader.ReadString();
            // The colour travels as a Vector3, so only RGB is sent and the colour is rebuilt fully
            // opaque.
            Color = new Color(reader.ReadVector3());
            // Position is packed into one 32-bit value by Compression.Pack and unpacked here.
            Position = Compression.UnPackVector2(reader.ReadUInt32());
        }

        public override void Write(PacketWriter writer)
        {
            writer.Write(GlobalAnnouncement);
            writer.Write(Announcement);
            writer.Write(Color.ToVector3());
            writer.Write(Compression.Pack(Position));
        }
    }
}
