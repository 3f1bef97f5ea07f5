/// <summary>
/// Five FTUE trigger kinds, from LeftRight through BoostSmashSpecial.
/// </summary>
public enum FTUETriggerType
{
    LeftRight,
    Objective,
    SmashCrates,
    BoostSmash,
    BoostSmashSpecial
}
