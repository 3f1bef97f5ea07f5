/// <summary>
/// Lane movement state: holding the current lane, or changing lane leftward or rightward.
/// </summary>
public enum LaneState
{
    Default,
    ChangingLeft,
    ChangingRight
}
