using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DreamscapeEngine.Networking;
using DreamscapeEngine.Networking.Messaging;

namespace BattleHavoc.Networking
{
    /// <summary>
    /// Sent when an EMP action occurs that affects entities.
    /// </summary>
    public class NM_EMPAction : NetworkMessage
    {
        /// <summary>
        /// The position of the action.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// The radius of the action.
        /// </summary>
        public ushort Radius;

        /// <summary>
        /// Whether to have attenuation effects.
        /// </summary>
        public bool Attenuation;

        /// <summary>
        /// Duration of EMP.
        /// </summary>
        public float Duration;

        /// <summary>
        /// Creates an instance of this EMP action message.
        /// </summary>
        public NM_EMPAction() : base((ushort)BattleHavocNetworkMessages.EMPAction) { }

        /// <summary>
        /// Reads the data in the network message from the reader.
        /// </summary>
        /// <param name="reader">The packet reader the message is in.</param>
        public override void Read(PacketReader reader)
        {
            // The field order here must match Write exactly.
            Position = Compression.UnPackVector2(reader.ReadUInt32());
            Radius = reader.ReadUInt16();
            Attenuation = reader.ReadBoolean();
            // The duration is sent as a byte in tenths of a second, so its range is 0 to 25.5
            // seconds. For example, 2.37 is sent as 23 and read back as 2.3.
            Duration = reader.ReadByte() / 10f;
        }

        /// <summary>
        /// Writes the data in the message to the writer.
        /// </summary>
        /// <param name="writer">The packet writer the message is in.</param>
        public override void Write(PacketWriter writer)
        {
            writer.Write(Compression.Pack(Position));
            writer.Write(Radius);
            writer.Write(Attenuation);
            // The cast truncates toward zero, and values above 25.5 seconds do not fit in the
            // byte.
            writer.Write((byte)(Duration * 10));
        }
    }
}
