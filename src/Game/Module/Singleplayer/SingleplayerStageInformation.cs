/*
 * Plain data for one singleplayer stage: its name, target count, medal times in seconds, mission
 * file, thumbnail and trial flag.
 */
namespace BattleHavoc.Game.Module.Singleplayer
{
    public class SingleplayerStageInformation
    {
        public string Name;
        public byte NumberOfTargets;
        public float TimeForGold;
        public float TimeForSilver;
        public float TimeForBronze;
        public string MissionFile;
        public string MissionThumb;
        public bool CanPlayInTrial;
    }
}
