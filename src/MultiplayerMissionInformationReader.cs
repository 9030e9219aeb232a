/*
 * Reads a MultiplayerMissionInformation from content in a fixed field order: two bytes, two
 * strings, a map-type byte and a bool. The writer must use the same order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BattleHavoc
{
    public class MultiplayerMissionInformationReader : ContentTypeReader<MultiplayerMissionInformation>
    {
        protected override MultiplayerMissionInformation Read(ContentReader input, MultiplayerMissionInformation existingInstance)
        {
            // Fills the caller's instance when one is given; otherwise it creates a new one.
            if (existingInstance == null)
                existingInstance = new MultiplayerMissionInformation();

            existingInstance.MissionID = input.ReadByte();
            existingInstance.MaxPlayers = input.ReadByte();
            existingInstance.MissionFile = input.ReadString();
            existingInstance.MissionName = input.ReadString();
            existingInstance.MapType = (MultiplayerMapType)input.ReadByte();
            existingInstance.CanPlayInTrial = input.ReadBoolean();

            return existingInstance;
        }
    }
}
