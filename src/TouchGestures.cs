using UnityEngine;

/// <summary>
/// Turns the mouse button (a finger on a device) into gestures: a press and release that moved
/// further than a fraction of the screen width is a swipe along its larger axis, a short press
/// that did not move that far is a tap.
/// </summary>
public class TouchGestures : MonoBehaviour
{
    [Tooltip("A drag longer than this fraction of the screen width is a swipe")]
    public float swipeScreenFraction = 0.08f;
    [Tooltip("A press released within this many seconds without a swipe is a tap")]
    public float maxTapTime = 0.4f;

    private bool isTouching;
    private Vector3 touchStartPosition;
    private float touchStartTime;

    /// <summary>
    /// Call once a frame. The gesture is reported on the frame the button is released, and None
    /// on every other frame. Unscaled time is used so gestures work while a tutorial stops time.
    /// </summary>
    public GestureTypes UpdateGestures()
    {
        if (Input.GetMouseButtonDown(0))
        {
            isTouching = true;
            touchStartPosition = Input.mousePosition;
            touchStartTime = Time.unscaledTime;
        }

        if (!isTouching || !Input.GetMouseButtonUp(0))
        {
            return GestureTypes.None;
        }

        isTouching = false;
        Vector3 drag = Input.mousePosition - touchStartPosition;

        if (drag.magnitude > Screen.width * swipeScreenFraction)
        {
            if (Mathf.Abs(drag.x) >= Mathf.Abs(drag.y))
            {
                return drag.x < 0f ? GestureTypes.SwipeLeft : GestureTypes.SwipeRight;
            }

            return drag.y < 0f ? GestureTypes.SwipeDown : GestureTypes.SwipeUp;
        }

        if (Time.unscaledTime - touchStartTime <= maxTapTime)
        {
            return GestureTypes.Tap;
        }

        return GestureTypes.None;
    }

    /// <summary>
    /// Forgets a press in progress, so its release gives no gesture.
    /// </summary>
    public void ResetGestures()
    {
        isTouching = false;
    }
}
