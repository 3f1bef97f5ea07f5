/// <summary>
/// Declares no members, so only its default value, zero, exists.
/// </summary>
public enum ForceDirection
{
}
