/// <summary>
/// The level table stores these numbers in column 2.
/// </summary>
public enum GameMode
{
    RegularRace = 0,
    BossRace = 1,
    Endless = 2,
    Drift = 3
}
