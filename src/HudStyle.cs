/*
 * Copies existing HUD graphics and TextMeshPro text into new objects under another parent,
 * reproducing each source's on-screen size, centre, rotation and scale as measured in a chosen
 * space transform. For team symbols, image copies get a sprite that is rendered, recoloured
 * through HudPalette and cached per sprite, native team and colour. Each graphic copy, and each
 * FollowRect call, records a Link. Refresh replays the layout, and for graphic copies also the
 * tint, so copies follow their sources later. Clear destroys only the sprites and textures made
 * here and forgets links and cache entries, leaving copied GameObjects in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorberel.FourTeams
{
    // Any symbol or text the game has already designed for a team is carried to the derived teams, tinted with the
    // new team's colour.
    internal sealed class HudStyle
    {
        /// <summary>
        /// textures and sprites hold the assets TeamSprite creates, so that Clear can destroy them.
        /// </summary>
        readonly List<Texture2D> textures = new List<Texture2D>();
        readonly List<Sprite> sprites = new List<Sprite>();
        /// <summary>
        /// Maps a key built from sprite instance id, native team and colour to a recoloured sprite,
        /// or to the original sprite when nothing needed recolouring. Originals cached here are
        /// never in sprites, so Clear does not destroy them.
        /// </summary>
        readonly Dictionary<string, Sprite> palette = new Dictionary<string, Sprite>();
        readonly List<Link> links = new List<Link>();

        /// <summary>
        /// Registers a layout-only link: with no Copy or Original set, Refresh repositions the
        /// target but never tints it.
        /// </summary>
        internal void FollowRect(RectTransform target, RectTransform source, Transform space)
        {
            links.Add(new Link { Target = target, Source = source, Space = space });
        }

        /// <summary>
        /// Starts from the source colour. Only when the source colour itself is a native-team pixel
        /// does the copy take the team colour, keeping the source alpha. If the copy shows a
        /// different sprite than the source, that sprite was already recoloured by TeamSprite, so
        /// the colour drops back to white with the source alpha to avoid tinting it a second time.
        /// </summary>
        static void Tint(Graphic copy, Graphic source, int nativeTeam, Color teamColor, bool teamSymbol)
        {
            copy.color = source.color;
            Color32 pixel = source.color;
            if (teamSymbol && HudPalette.TeamPixel(pixel.r, pixel.g, pixel.b, nativeTeam))
            {
                Color packed = teamColor;
                packed.a = source.color.a;
                copy.color = packed;
                if (copy is Image symbol && source is Image original &&
                    symbol.sprite != (original.overrideSprite != null ? original.overrideSprite : original.sprite))
                    copy.color = new Color(1f, 1f, 1f, source.color.a);
            }
        }

        internal void Refresh(Transform root, Transform header, Vector2 origin)
        {
            foreach (Link link in links)
            {
                // Links whose target or source has been destroyed, or whose target no longer sits
                // under root, are skipped but kept in the list.
                if (link.Target == null || link.Source == null || !link.Target.IsChildOf(root)) continue;
                RectTransform baseRect = link.Space as RectTransform;
                // The header space uses the caller's origin, any other RectTransform space uses
                // its own rect centre, and a plain Transform space uses zero.
                Vector2 offset = link.Space == header ? origin : baseRect != null ? baseRect.rect.center : Vector2.zero;
                ApplyRect(link.Target, link.Source, link.Space, offset);
                if (link.Copy != null && link.Original != null) Tint(link.Copy, link.Original, link.NativeTeam, link.TeamColor, link.TeamSymbol);
            }
        }

        /// <summary>
        /// Builds an axis-aligned box in parent's local space around the rect's four world corners.
        /// Seeding it with a zero-size box at the first corner keeps parent's origin out of the
        /// result.
        /// </summary>
        internal static Bounds BoundsIn(Transform parent, RectTransform rect)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Bounds bounds = new Bounds(parent.InverseTransformPoint(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) bounds.Encapsulate(parent.InverseTransformPoint(corners[i]));
            return bounds;
        }

        internal static Vector2 CenterIn(Transform parent, RectTransform rect)
        {
            // Uses the rect's own centre, which differs from its pivot when the pivot is not
            // centred, taken through world space into parent's local space.
            return parent.InverseTransformPoint(rect.TransformPoint(rect.rect.center));
        }

        static float Ratio(float value, float parent)
        {
            // Falls back to 1 when the parent scale is near zero. For example, a source lossy
            // scale of 2 inside a space of 0.5 gives a local scale of 4.
            return Mathf.Abs(parent) > 0.0001f ? value / parent : 1f;
        }

        internal static RectTransform Rect(Transform parent, string name, RectTransform source, Transform space, Vector2 origin)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform));
            // Created inactive so callers can add components before the object first enables. Text
            // and Graphic activate it afterwards.
            gameObject.SetActive(false);
            gameObject.transform.SetParent(parent, false);
            RectTransform rect = gameObject.GetComponent<RectTransform>();
            // With anchors and pivot collapsed to the centre, sizeDelta equals the full size and
            // localPosition places the rect's centre.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
            ApplyRect(rect, source, space, origin);
            return rect;
        }

        internal static void ApplyRect(RectTransform rect, RectTransform source, Transform space, Vector2 origin)
        {
            rect.sizeDelta = source.rect.size;
            // Example: a source centred at (120, 40) in space with origin (100, 0) lands at local
            // position (20, 40).
            Vector2 center = CenterIn(space, source) - origin;
            rect.localPosition = new Vector3(center.x, center.y, 0f);
            // Gives the source's rotation relative to space.
            rect.localRotation = Quaternion.Inverse(space.rotation) * source.rotation;
            Vector3 scale = source.lossyScale;
            Vector3 parent = space.lossyScale;
            rect.localScale = new Vector3(Ratio(scale.x, parent.x), Ratio(scale.y, parent.y), Ratio(scale.z, parent.z));
        }

        internal static void CopyTextStyle(TextMeshProUGUI text, TextMeshProUGUI source)
        {
            text.font = source.font;
            text.fontSharedMaterial = source.fontSharedMaterial;
            text.fontSize = source.fontSize;
            text.fontStyle = source.fontStyle;
            text.fontWeight = source.fontWeight;
            text.alignment = source.alignment;
            text.color = source.color;
            text.margin = source.margin;
            text.enableAutoSizing = source.enableAutoSizing;
            text.fontSizeMin = source.fontSizeMin;
            text.fontSizeMax = source.fontSizeMax;
            text.enableWordWrapping = source.enableWordWrapping;
            text.overflowMode = source.overflowMode;
            text.characterSpacing = source.characterSpacing;
            text.wordSpacing = source.wordSpacing;
            text.lineSpacing = source.lineSpacing;
            text.paragraphSpacing = source.paragraphSpacing;
            text.richText = source.richText;
            text.isRightToLeftText = source.isRightToLeftText;
            text.enableVertexGradient = source.enableVertexGradient;
            text.colorGradient = source.colorGradient;
            text.spriteAsset = source.spriteAsset;
            // The copy never catches pointer events, whatever the source does.
            text.raycastTarget = false;
        }

        /// <summary>
        /// Fills the copy with a placeholder "0" for the caller to replace. Text copies are not
        /// registered as links, so Refresh never moves them.
        /// </summary>
        internal static TextMeshProUGUI Text(Transform parent, string name, TextMeshProUGUI source, Transform space, Vector2 origin)
        {
            RectTransform rect = Rect(parent, name, source.rectTransform, space, origin);
            TextMeshProUGUI copy = rect.gameObject.AddComponent<TextMeshProUGUI>();
            CopyTextStyle(copy, source);
            copy.text = "0";
            rect.gameObject.SetActive(true);
            return copy;
        }

        internal Graphic Graphic(Transform parent, Graphic source, Transform space, Vector2 origin, int nativeTeam, Color teamColor, bool teamSymbol)
        {
            RectTransform rect = Rect(parent, source.name, source.rectTransform, space, origin);
            Graphic copy;
            // Only Image and RawImage are copied. For any other Graphic, the new object is
            // destroyed and null is returned.
            if (source is Image sourceImage)
            {
                Image image = rect.gameObject.AddComponent<Image>();
                copy = image;
                // overrideSprite, when set, is what the source actually displays, so it takes
                // priority here and in Tint.
                image.sprite = teamSymbol ? TeamSprite(sourceImage.overrideSprite != null ? sourceImage.overrideSprite : sourceImage.sprite, nativeTeam, teamColor) :
                    sourceImage.overrideSprite != null ? sourceImage.overrideSprite : sourceImage.sprite;
                image.type = sourceImage.type;
                image.preserveAspect = sourceImage.preserveAspect;
                image.fillCenter = sourceImage.fillCenter;
                image.fillMethod = sourceImage.fillMethod;
                image.fillAmount = sourceImage.fillAmount;
                image.fillClockwise = sourceImage.fillClockwise;
                image.fillOrigin = sourceImage.fillOrigin;
                image.useSpriteMesh = sourceImage.useSpriteMesh;
                image.pixelsPerUnitMultiplier = sourceImage.pixelsPerUnitMultiplier;
            }
            else if (source is RawImage sourceRaw)
            {
                RawImage raw = rect.gameObject.AddComponent<RawImage>();
                copy = raw;
                raw.texture = sourceRaw.texture;
                raw.uvRect = sourceRaw.uvRect;
            }
            else
            {
                UnityEngine.Object.Destroy(rect.gameObject);
                return null;
            }

            copy.material = source.material;
            copy.raycastTarget = false;
            Tint(copy, source, nativeTeam, teamColor, teamSymbol);
            // Stores everything Refresh needs to redo both the layout and the tint later.
            links.Add(new Link { Target = rect, Source = source.rectTransform, Space = space, Copy = copy, Original = source, NativeTeam = nativeTeam, TeamColor = teamColor, TeamSymbol = teamSymbol });
            rect.gameObject.SetActive(true);
            return copy;
        }

        /// <summary>
        /// Draws the sprite's mesh into a temporary render texture at its pixel size, reads it
        /// back, undoes premultiplied alpha, and recolours the pixels HudPalette maps for the
        /// native team.
        /// </summary>
        Sprite TeamSprite(Sprite original, int nativeTeam, Color color)
        {
            if (original == null) return null;
            // The colour components are written into the key as floats, so only an exactly
            // matching colour hits the cache.
            string key = original.GetInstanceID() + "/" + nativeTeam + "/" + color.r + "/" + color.g + "/" + color.b;
            if (palette.TryGetValue(key, out Sprite existing)) return existing;

            // Size comes from the sprite's rect, not its texture, so an atlas sprite renders only
            // its own region.
            int width = Mathf.RoundToInt(original.rect.width), height = Mathf.RoundToInt(original.rect.height);
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            RenderTexture previous = RenderTexture.active;
            bool sRGB = GL.sRGBWrite;
            bool linear = QualitySettings.activeColorSpace == ColorSpace.Linear;
            RenderTexture target = null; Mesh mesh = null; Material material = null;
            bool pushed = false;
            try
            {
                target = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
                RenderTexture.active = target;
                // sRGB writing is matched to the target while drawing; the previous state is
                // restored in finally.
                GL.sRGBWrite = target.sRGB;
                GL.Clear(true, true, Color.clear);
                mesh = new Mesh();
                // Sprite vertices are in units around the pivot. Multiplying by pixelsPerUnit and
                // adding the pivot (in pixels) maps them onto the 0..width by 0..height pixel
                // matrix. Example: ppu 100, pivot (32, 32), vertex (-0.32, -0.32) becomes (0, 0).
                mesh.vertices = original.vertices.Select(v => new Vector3(v.x * original.pixelsPerUnit + original.pivot.x, v.y * original.pixelsPerUnit + original.pivot.y, 0f)).ToArray();
                mesh.uv = original.uv;
                mesh.triangles = original.triangles.Select(i => (int)i).ToArray();
                mesh.colors = original.vertices.Select(v => Color.white).ToArray();
                material = new Material(Shader.Find("Sprites/Default"));
                material.mainTexture = original.texture;
                // pushed lets finally pop the matrix if drawing throws between push and pop.
                GL.PushMatrix(); pushed = true; GL.LoadPixelMatrix(0f, width, 0f, height); material.SetPass(0); Graphics.DrawMeshNow(mesh, Matrix4x4.identity); GL.PopMatrix();
                pushed = false;
                // ReadPixels copies from the active render texture, which is still the temporary
                // target here.
                result.ReadPixels(new Rect(0f, 0f, width, height), 0, 0, false);
                result.Apply(false, false);
                Color32[] pixels = result.GetPixels32();
                bool any = false;
                for (int i = 0; i < pixels.Length; i++)
                {
                    // Fully transparent pixels are left untouched.
                    if (pixels[i].a == 0) continue;
                    pixels[i] = new Color32(HudPalette.Unpremultiply(pixels[i].r, pixels[i].a, linear), HudPalette.Unpremultiply(pixels[i].g, pixels[i].a, linear), HudPalette.Unpremultiply(pixels[i].b, pixels[i].a, linear), pixels[i].a);
                    if (HudPalette.Recolor(pixels[i].r, pixels[i].g, pixels[i].b, nativeTeam, color.r, color.g, color.b, out byte r, out byte g, out byte b))
                    {
                        pixels[i] = new Color32(r, g, b, pixels[i].a);
                        any = true;
                    }
                }
                // When no pixel changed, the new texture is dropped and the original is cached, so
                // later calls skip rendering.
                if (!any) { UnityEngine.Object.Destroy(result); palette[key] = original; return original; }
                result.SetPixels32(pixels); result.Apply(false, false);
                result.filterMode = original.texture.filterMode; result.wrapMode = TextureWrapMode.Clamp;
                // Sprite.Create takes a normalised pivot; the original border is kept so sliced
                // images still slice.
                Vector2 pivot = new Vector2(original.pivot.x / width, original.pivot.y / height);
                Sprite sprite = Sprite.Create(result, new Rect(0f, 0f, width, height), pivot, original.pixelsPerUnit, 0, SpriteMeshType.FullRect, original.border);
                sprite.name = original.name + "_FourTeams";
                textures.Add(result); sprites.Add(sprite); palette[key] = sprite;
                return sprite;
            }
            catch { UnityEngine.Object.Destroy(result); throw; }
            finally
            {
                // Always restores the render target and sRGB state and releases temporaries, on
                // success, early return or exception.
                if (pushed) GL.PopMatrix();
                RenderTexture.active = previous; GL.sRGBWrite = sRGB;
                if (target != null) RenderTexture.ReleaseTemporary(target);
                if (mesh != null) UnityEngine.Object.Destroy(mesh);
                if (material != null) UnityEngine.Object.Destroy(material);
            }
        }

        /// <summary>
        /// Copies made by Graphic or Text stay in the hierarchy, but after this their sprites may
        /// be destroyed and Refresh no longer updates them.
        /// </summary>
        internal void Clear()
        {
            foreach (Sprite sprite in sprites) if (sprite != null) UnityEngine.Object.Destroy(sprite);
            foreach (Texture2D texture in textures) if (texture != null) UnityEngine.Object.Destroy(texture);
            sprites.Clear(); textures.Clear(); palette.Clear(); links.Clear();
        }

        /// <summary>
        /// Copy and Original are null for FollowRect links, and Refresh uses that to skip tinting.
        /// </summary>
        private sealed class Link
        {
            internal RectTransform Target;
            internal RectTransform Source;
            internal Transform Space;
            internal Graphic Copy;
            internal Graphic Original;
            internal bool TeamSymbol;
            internal int NativeTeam;
            internal Color TeamColor;
        }
    }
}
