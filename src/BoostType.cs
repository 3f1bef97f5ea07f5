/// <summary>
/// Three boost kinds, numbered 0 to 2 in declaration order.
/// </summary>
public enum BoostType
{
    Magnet,
    PickupMultiplier,
    FullBoost
}
