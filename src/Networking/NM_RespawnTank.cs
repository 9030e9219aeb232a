/*
 * Network message 1004 carrying a gamer id byte and a respawn position.
 */
#region Using Statements

using DreamscapeEngine.Networking;
using DreamscapeEngine.Networking.Messaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
#endregion

namespace BattleHavoc.Networking
{
    public class NM_RespawnTank : NetworkMessage
    {
        public byte GamerID;
        public Vector2 Position;

        public NM_RespawnTank() : base((ushort)1004) { }

        public override void Read(PacketReader reader)
        {
            GamerID = reader.ReadByte();
            // The position travels as one 32-bit value made by Compression.Pack and restored with
            // UnPackVector2. Read must consume fields in the order Write emits them.
            Position = Compression.UnPackVector2(reader.ReadUInt32());
        }
        public override void Write(PacketWriter writer)
        {
            writer.Write(GamerID);
            writer.Write(Compression.Pack(Position));
        }
    }
}
