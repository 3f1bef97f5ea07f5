/// <summary>
/// The level's objective kind; DodgeCars turns traffic on, as endless mode does.
/// </summary>
public enum MileStone
{
    Default,
    ReachFinish,
    CollectLugnuts,
    JumpRamps,
    DodgeCars,
    CompleteDrifts,
    SmashCrates,
    Boosts,
    DodgeObstacles,
    CollectBoosts,
    PerfectShifts
}
