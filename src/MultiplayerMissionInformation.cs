/*
 * A plain data record for one multiplayer mission: ID, player cap, map type, name, file and trial
 * availability.
 */
namespace BattleHavoc
{
    public class MultiplayerMissionInformation
    {
        public byte MissionID;
        public byte MaxPlayers;
        public MultiplayerMapType MapType;
        public string MissionName;
        public string MissionFile;
        public bool CanPlayInTrial;
    }
}
