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
}
