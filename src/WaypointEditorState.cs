/// <summary>
/// Declares an enum with no named values; its default value is 0.
/// </summary>
public enum WaypointEditorState
{
}
