/// <summary>
/// Kinds of touch input: no gesture, a swipe in four directions, or a tap.
/// </summary>
public enum GestureTypes
{
    None,
    SwipeLeft,
    SwipeRight,
    SwipeUp,
    SwipeDown,
    Tap
}
