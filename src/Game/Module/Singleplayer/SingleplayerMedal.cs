/*
 * Maps a stage time to a medal using the stage's three time limits.
 */
namespace BattleHavoc.Game.Module.Singleplayer
{
    public static class SingleplayerMedal
    {
        public enum MedalType
        {
            None = 0,
            Bronze = 1,
            Silver = 2,
            Gold = 3
        }

        public static MedalType GetMedalType(SingleplayerStageInformation info, float time)
        {
            // Gold is checked first and each test is strictly less-than. With limits 30, 45 and
            // 60, a time of 30 gets Silver and a time of 60 gets None.
            if (time < info.TimeForGold)
                return MedalType.Gold;
            else if (time < info.TimeForSilver)
                return MedalType.Silver;
            else if (time < info.TimeForBronze)
                return MedalType.Bronze;
            else
                return MedalType.None;
        }
    }
}
