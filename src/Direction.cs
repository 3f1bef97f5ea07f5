/// <summary>
/// The side given with a hit; Crate passes Default.
/// </summary>
public enum Direction
{
    Left,
    Right,
    Default
}
