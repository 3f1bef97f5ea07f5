/// <summary>
/// A car's two states, Idle as 0 and Driving as 1.
/// </summary>
public enum CarState
{
    Idle,
    Driving
}
