/*
 * Fills a Text component from a LocManager row on Start and whenever LocNotifier refreshes it,
 * upper-casing it if asked. On the first refresh it can also shrink the label horizontally for
 * longer translations, after moving the pivot to the aligned edge; hasBeenResized limits this to
 * one pass. With DoNotEvalText set the text is never replaced, and the only effect is a fixed
 * horizontal squeeze for non-English languages.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Control that sets text label for a Text item based on text localisation priorities
/// </summary>
public class UILocTextLabel : UILabelBase
{
    public int CSVLineNo = 1;
    public LocManager.Categories Category;

    int originalTextSize;

    private bool hasBeenResized = false;
    public bool forceUpperCase = false;

    public bool allowScaling = false;
    //If set, Does not edit it's text after inital translation.
    public bool DoNotEvalText = false;
    public float DoNotEvalScale = 0.75f;

    void Start()
    {
        this.RefreshText();
    }

    public void RefreshText()
    {
        if (this.LabelText == null)
        {
            this.LabelText = GetComponent<Text>();
        }

        if (this.LabelText == null)
        {
            return;
        }

        // hasBeenResized is set even when English is current, so a later language switch never
        // applies the squeeze.
        if (DoNotEvalText && !hasBeenResized)
        {
            // English is value 0, so every other language passes; with the default 0.75, French
            // gets three quarters of the original x-scale.
            if (LocManager.Instance.CurrentLanguage > LocManager.Languages.English)
            {
                if (LabelText.alignment == TextAnchor.LowerLeft || LabelText.alignment == TextAnchor.MiddleLeft || LabelText.alignment == TextAnchor.UpperLeft)
                {
                    // Moving the pivot to the aligned edge keeps that edge in place while the
                    // x-scale shrinks.
                    ChangePivotX(0);
                }
                else if (LabelText.alignment == TextAnchor.LowerRight || LabelText.alignment == TextAnchor.MiddleRight || LabelText.alignment == TextAnchor.UpperRight)
                {
                    ChangePivotX(1);
                }


                Vector3 newScale = transform.localScale;
                newScale.x *= DoNotEvalScale;
                transform.localScale = newScale;

            }

            hasBeenResized = true;
            return;
        }




        string output;
        bool useExtraSupportFont;
        float? overrideFontSizePercentage;
        // This fails only when the row number is outside 1 to the row count, and that case throws
        // below.
        if (LocManager.Instance.Get(this.Category, CSVLineNo, out output, out useExtraSupportFont, out overrideFontSizePercentage))
        {
            if (string.IsNullOrEmpty(output))
            {
                output = string.Empty;
            }

            if (LabelText == null)
            {
                Awake();
            }

            if (!hasBeenResized)
            {
                originalTextSize = LabelText.fontSize;
            }

            if (allowScaling && !hasBeenResized)
            {
              
                if (LabelText.alignment == TextAnchor.LowerLeft || LabelText.alignment == TextAnchor.MiddleLeft || LabelText.alignment == TextAnchor.UpperLeft)
                {
                    ChangePivotX(0);
                }
                else if (LabelText.alignment == TextAnchor.LowerRight || LabelText.alignment == TextAnchor.MiddleRight || LabelText.alignment == TextAnchor.UpperRight)
                {
                    ChangePivotX(1);
                }

                // Overflow keeps the string on one line, so the x-scale does the fitting.
                LabelText.horizontalOverflow = HorizontalWrapMode.Overflow;

                Vector3 newScale = transform.localScale;

                
                // English length over translated length: "Play" against "Jouer" gives 0.8, so
                // x-scale is multiplied by 0.8; a ratio of 0.3 is clamped to 0.5, and 1 or more
                // leaves the scale alone.
                float scale = LocManager.Instance.GetNonEnglishScale(CSVLineNo);
                if (scale < 1.0f)
                {
                    if (scale < 0.5f)
                        scale = 0.5f;
                    newScale.x *= scale;
                    transform.localScale = newScale;
                }
                // Scaling happens only once, so a later language change keeps the first language's
                // ratio.
                hasBeenResized = true;
            }


            if (forceUpperCase)
            {
                LabelText.text = output.ToUpper();
            }
            else
            {
                LabelText.text = output;
            }

        }
        else
        {
            // Will throw exception even in editor
            throw new UnityException("Invalid loc text on '" + gameObject.name + "' (Category '" + Category + "', CSV Line No '" + CSVLineNo + "')");
        }
    }

    /// <summary>
    /// Only the pivot's x changes; y is kept.
    /// </summary>
    void ChangePivotX(float newX)
    {
        RectTransform trans = LabelText.GetComponent<RectTransform>();
        var pivot = trans.pivot;
        pivot.x = newX;
        trans.pivot = pivot;
    }
}
