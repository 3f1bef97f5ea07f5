/// <summary>
/// The stat a DialFill shows; a None dial is left unfilled.
/// </summary>
public enum DialType
{
    None,
    Speed,
    Accel,
    Special
}
