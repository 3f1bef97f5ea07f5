/// <summary>
/// A car's drift mode; DriftTrigger hands one to entering cars.
/// </summary>
public enum DriftState
{
    None,
    DriftingLeft,
    DriftingRight,
    DrifingSlalom
}
