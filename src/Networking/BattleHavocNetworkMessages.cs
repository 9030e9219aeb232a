
/*
 * Game message identifiers numbered upward from 1001 (EMPAction is 1002, RespawnTank 1004).
 */
namespace BattleHavoc.Networking {
    public enum BattleHavocNetworkMessages : int {
        Announcement = 1001,
        EMPAction,
        ShareFastestTimes,
        RespawnTank,
    }
}
