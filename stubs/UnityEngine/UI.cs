// Stand-in for the Unity engine: the UI components (UnityEngine.UI) and canvas groups, as state.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    // Nothing is drawn here: no mesh is built.
    public class VertexHelper
    {
        public void Clear() { }
    }

    [RequireComponent(typeof(RectTransform))]

    public class Graphic : MonoBehaviour
    {
        Color colorValue = Color.white;
        public bool raycastTarget = true;

        public virtual Color color { get { return colorValue; } set { if (colorValue != value) { colorValue = value; SetVerticesDirty(); } } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        /// <summary>
        /// Unlike Unity, where this marks the graphic for a mesh rebuild on the next canvas update,
        /// the body is empty here, so a changed color, text, sprite, fill or texture only updates
        /// the stored value.
        /// </summary>
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string textValue = "";
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize = 14;
        public Font font { get; set; }
        public HorizontalWrapMode horizontalOverflow = HorizontalWrapMode.Wrap;

        public virtual string text
        {
            get { return textValue; }
            set
            {
                string v = value ?? "";
                if (textValue == v) return;
                textValue = v;
                SetVerticesDirty();
            }
        }
    }

    public class Image : MaskableGraphic
    {
        Sprite spriteValue, overrideSpriteValue;
        float fillAmountValue = 1f;
        public Sprite sprite { get { return spriteValue; } set { if (spriteValue != value) { spriteValue = value; SetVerticesDirty(); } } }
        public Sprite overrideSprite
        {
            get { return overrideSpriteValue != null ? overrideSpriteValue : spriteValue; }
            set { if (overrideSpriteValue != value) { overrideSpriteValue = value; SetVerticesDirty(); } }
        }
        public float fillAmount { get { return fillAmountValue; } set { float v = Mathf.Clamp01(value); if (fillAmountValue != v) { fillAmountValue = v; SetVerticesDirty(); } } }
    }

    public class RawImage : MaskableGraphic
    {
        Texture textureValue;
        public Texture texture { get { return textureValue; } set { if (textureValue != value) { textureValue = value; SetVerticesDirty(); } } }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color pressedColor;
        public static ColorBlock defaultColorBlock
        {
            get { return new ColorBlock { normalColor = Color.white, pressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f) }; }
        }
    }

    [RequireComponent(typeof(RectTransform))]

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        // As the engine: a group above that is not interactable turns the selectable off too.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Unity's CanvasGroup has ignoreParentGroups, which stops this walk at that group; the
            // CanvasGroup here has no such field, so every enabled group up to the root counts.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        float minValueField, maxValueField = 1f, valueField;
        bool wholeNumbersField;

        public float minValue { get { return minValueField; } set { minValueField = value; Set(valueField); } }
        public float maxValue { get { return maxValueField; } set { maxValueField = value; Set(valueField); } }
        public bool wholeNumbers { get { return wholeNumbersField; } set { wholeNumbersField = value; Set(valueField); } }
        public virtual float value { get { return wholeNumbersField ? Mathf.Round(valueField) : valueField; } set { Set(value); } }

        /// <summary>
        /// Unity's Slider also updates its fill and handle and raises onValueChanged when the value
        /// changes; there is no such event here, so only the stored value moves.
        /// </summary>
        void Set(float input)
        {
            float v = Mathf.Clamp(input, minValueField, maxValueField);
            if (wholeNumbersField) v = Mathf.Round(v);
            valueField = v;
        }

        // The event system's drag (OnDrag): it reaches a slider whose own graphics take rays; with no layout here a
        // slider spans the screen's width, so a press that moves sets the value from the pointer's x. A press that
        // does not move (a tap) leaves it.
        bool pressed;
        Vector3 pressPosition;
        void Update()
        {
            bool hit = false;
            foreach (Graphic g in GetComponentsInChildren<Graphic>()) hit |= g.enabled && g.raycastTarget;
            if (!hit || !IsInteractable()) { pressed = false; return; }
            if (Input.GetMouseButtonDown(0)) { pressed = true; pressPosition = Input.mousePosition; }
            if (!pressed) return;
            if (Input.mousePosition != pressPosition) Set(Mathf.Lerp(minValueField, maxValueField, Input.mousePosition.x / Screen.width));
            if (!Input.GetMouseButton(0)) pressed = false;
        }
    }

    [RequireComponent(typeof(RectTransform))]

    public class ScrollRect : MonoBehaviour
    {
        /// <summary>
        /// A plain field here: unlike Unity's ScrollRect, where setting it moves the content,
        /// writing it changes nothing else.
        /// </summary>
        public float verticalNormalizedPosition;
    }

    public class GraphicRaycaster : MonoBehaviour { }

    // Helpers for whoever builds scenes and drives the finger.
    public static class UIObjects
    {
        // A GameObject whose transform is a RectTransform, as the engine makes for UI objects.
        public static GameObject New(string name, Transform parent, params Type[] components)
        {
            GameObject go = new GameObject(name);
            RectTransform rt = Engine.ToRectTransform(go);
            if (parent != null) rt.SetParent(parent, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        // The event system's click: it reaches a button that is active, enabled and interactable, under no
        // switched-off raycaster; then onClick runs.
        public static bool Press(Button button)
        {
            if (button == null || !button.isActiveAndEnabled || !button.IsInteractable()) return false;
            for (Transform t = button.transform; t != null; t = t.parent)
            {
                foreach (GraphicRaycaster r in t.GetComponents<GraphicRaycaster>()) if (!r.enabled) return false;
            }
            button.onClick.Invoke();
            return true;
        }
    }
}
