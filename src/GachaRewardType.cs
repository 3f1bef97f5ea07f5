/// <summary>
/// The six kinds of reward a gacha hands out.
/// </summary>
public enum GachaRewardType
{
    Coin,
    Gem,
    MagnetBoost,
    Blueprint,
    PickupMultiplier,
    Booster
}
