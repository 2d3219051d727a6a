// Stand-in for the game engine's UI: events, graphics and their meshes, images, buttons, layout markers
// and the text component.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    /// <summary>
    /// Stands in for the UI classes mostly as plain data, with a few behaviours: a listener list
    /// for events, a quad mesh built on Rebuild, and a click gate on Button. There is no layout or
    /// text meshing.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class PointerEventData { }
}

namespace UnityEngine.UI
{
    public sealed class VertexHelper
    {
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();
        private readonly List<int> indices = new List<int>();
        public int currentVertCount => positions.Count;
        public void Clear() { positions.Clear(); colors.Clear(); indices.Clear(); }
        /// <summary>
        /// uv0 is dropped, unlike Unity's VertexHelper, which stores it with the vertex.
        /// </summary>
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { positions.Add(position); colors.Add(color); }
        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }
    }

    public class Graphic : MonoBehaviour
    {
        private Color tint = Color.white;
        internal bool dirty;
        public Material material;
        public bool raycastTarget = true;
        /// <summary>The mesh of the last rebuild.</summary>
        public VertexHelper vertices { get; } = new VertexHelper();
        public Color color { get => tint; set { tint = value; SetVerticesDirty(); } }
        public RectTransform rectTransform => transform as RectTransform;
        public void SetVerticesDirty() { dirty = true; }
        protected virtual void OnEnable() { SetVerticesDirty(); }
        /// <summary>
        /// Always the raw rect; Unity snaps it to pixels on a pixel-perfect screen-space canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }
        internal void Rebuild() { dirty = false; OnPopulateMesh(vertices); }

        /// <summary>A quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);
        }
    }

    public class MaskableGraphic : Graphic { }

    public sealed class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite, overrideSprite;
        public Type type;
        public bool preserveAspect, fillCenter = true, fillClockwise = true, useSpriteMesh;
        public FillMethod fillMethod = FillMethod.Radial360;
        public float fillAmount = 1f, pixelsPerUnitMultiplier = 1f;
        public int fillOrigin;
    }

    public sealed class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite, pressedSprite, disabledSprite;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors;
        public SpriteState spriteState;
        public Graphic targetGraphic;
        public bool interactable = true;
        public Navigation navigation;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A click reaches the listeners only while the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored, so any button counts; Unity's Button accepts only the left
            // button.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public abstract class LayoutGroup : MonoBehaviour { }
    public class VerticalLayoutGroup : LayoutGroup { }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
        public float minHeight = -1f, preferredWidth = -1f, preferredHeight = -1f;
    }

    /// <summary>There is no layout engine: a request is only recorded.</summary>
    public static class LayoutRebuilder
    {
        internal static readonly List<RectTransform> Requests = new List<RectTransform>();
        public static void MarkLayoutForRebuild(RectTransform rect) { Requests.Add(rect); }
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public enum TextAlignmentOptions { Center, MidlineLeft, Left, Right }
    public enum FontStyles { Normal, Bold }
    public enum FontWeight { Regular = 400, Bold = 700 }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }
    public struct VertexGradient { public Color topLeft, topRight, bottomLeft, bottomRight; }
    public sealed class TMP_FontAsset : Object { }
    public sealed class TMP_SpriteAsset : Object { }

    public sealed class TextMeshProUGUI : MaskableGraphic
    {
        /// <summary>
        /// A plain field: setting it marks nothing dirty, unlike TextMeshPro's text property.
        /// </summary>
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36f, fontSizeMin = 18f, fontSizeMax = 72f, characterSpacing, wordSpacing, lineSpacing, paragraphSpacing;
        public FontStyles fontStyle;
        public FontWeight fontWeight = FontWeight.Regular;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public bool enableAutoSizing, enableWordWrapping = true, richText = true, isRightToLeftText, enableVertexGradient;
        public Vector4 margin;
        public VertexGradient colorGradient;
        public TMP_SpriteAsset spriteAsset;
    }
}
