using System.Collections;
using UnityEngine;

/// <summary>
/// One screen of the menu or the HUD. PanelManager turns it on with defaultOnTransition and off
/// with defaultOffTransition; a fade needs a CanvasGroup on the screen and runs in unscaled time,
/// so it also works while the game is paused.
/// </summary>
public class Panel : MonoBehaviour
{
    public enum TransitionType
    {
        On,
        Off,
        FadeIn,
        FadeOut
    }

    [Header("Transitions")]
    public TransitionType defaultOnTransition = TransitionType.On;
    public TransitionType defaultOffTransition = TransitionType.Off;
    public float fadeTime = 0.25f;

    private CanvasGroup canvasGroup;
    private Coroutine fade;

    public void Transition(TransitionType transition)
    {
        if (fade != null)
        {
            StopCoroutine(fade);
            fade = null;
        }

        switch (transition)
        {
            case TransitionType.On:
                gameObject.SetActive(true);
                if (GetCanvasGroup())
                {
                    canvasGroup.alpha = 1f;
                }
                break;

            case TransitionType.Off:
                gameObject.SetActive(false);
                break;

            case TransitionType.FadeIn:
                gameObject.SetActive(true);
                GetCanvasGroup().alpha = 0f;
                fade = StartCoroutine(Fade(1f, false));
                break;

            case TransitionType.FadeOut:
                // A screen that is already off has nothing to fade.
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(false);
                    break;
                }
                GetCanvasGroup();
                fade = StartCoroutine(Fade(0f, true));
                break;
        }
    }

    CanvasGroup GetCanvasGroup()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        return canvasGroup;
    }

    IEnumerator Fade(float targetAlpha, bool deactivateAtEnd)
    {
        float startAlpha = canvasGroup.alpha;
        float t = 0f;
        while (t < fadeTime)
        {
            t += Time.unscaledDeltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, t / fadeTime);
            yield return null;
        }
        canvasGroup.alpha = targetAlpha;
        fade = null;

        if (deactivateAtEnd)
        {
            gameObject.SetActive(false);
        }
    }
}
