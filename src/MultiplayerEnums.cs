namespace BattleHavoc {
    /// <summary>
    /// Int values run implicitly from 0, so reordering changes them.
    /// </summary>
    public enum MultiplayerGameTypeEnum : int {
        Elimination,
        Deathmatch,
    }

    public enum MultiplayerMapType : int {
        Landscape,
        Platform
    }

    /// <summary>
    /// Session property slots the host writes: mission ID, round count, round duration, game type.
    /// </summary>
    public enum MultiplayerKeys : int {
        MissionID,
        RoundCount,
        RoundDuration,
        GameType
    }
}
