/// <summary>
/// Five gacha zones; Level is the default value, zero.
/// </summary>
public enum GachaZoneType
{
    Level,
    Gems,
    Store,
    EOR,
    Bundle
}
