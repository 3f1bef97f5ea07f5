/// <summary>
/// Why a level ends: time ran out, objective done, boss race won or lost.
/// </summary>
public enum LevelEndReason
{
    OutOfTime,
    CompletedObjective,
    WonBossRace,
    LostBossRace
}
