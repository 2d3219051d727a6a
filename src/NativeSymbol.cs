/*
 * Draws one of three small glyphs as flat coloured triangles into a UI mesh, with zero UVs.
 * OnPopulateMesh clears the mesh, sizes the glyph from the rect and builds it from Circle and
 * Quad; Pawn is internal static so other graphics can add pawns to their own meshes. Each helper
 * reads currentVertCount first, so its triangle indices stay valid whatever the mesh already
 * holds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorberel.FourTeams
{
    /// <summary>Original fallback glyphs drawn in Unity's UI mesh.</summary>
    public sealed class NativeSymbol : MaskableGraphic
    {
        public enum Kind { Pawn, Coin, Trash }
        /// <summary>
        /// Any value other than Pawn or Coin falls through to the Trash shape.
        /// </summary>
        public Kind Symbol = Kind.Pawn;

        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            Rect r = GetPixelAdjustedRect();
            // The smaller side sets the scale so the glyph stays square; a 100 × 60 rect gives
            // size 60.
            float size = Mathf.Min(r.width, r.height);
            if (Symbol == Kind.Pawn)
                Pawn(mesh, r.center, size, color);
            else if (Symbol == Kind.Coin)
            {
                Circle(mesh, r.center, size * 0.40f, color);
                // The dark translucent slot, 0.1 × 0.5 of size, is added after the circle so it
                // lies over the coin face.
                Quad(mesh, r.center + new Vector2(-size * 0.05f, -size * 0.25f),
                     r.center + new Vector2(size * 0.05f, size * 0.25f),
                     new Color(0, 0, 0, 0.45f));
            }
            else
            {
                // Three stacked bars: a body from −0.40 to 0.20 of size, a wider lid, then a
                // narrow handle on top.
                Quad(mesh, r.center + new Vector2(-size * 0.30f, -size * 0.40f),
                     r.center + new Vector2(size * 0.30f, size * 0.20f), color);
                Quad(mesh, r.center + new Vector2(-size * 0.38f, size * 0.27f),
                     r.center + new Vector2(size * 0.38f, size * 0.36f), color);
                Quad(mesh, r.center + new Vector2(-size * 0.13f, size * 0.36f),
                     r.center + new Vector2(size * 0.13f, size * 0.45f), color);
            }
        }

        /// <summary>
        /// The head is a circle of radius 0.24·size centred 0.18·size above p; the body is a
        /// trapezoid 0.70·size wide at its base, narrowing to 0.36·size at its top.
        /// </summary>
        internal static void Pawn(VertexHelper mesh, Vector2 p, float size, Color color)
        {
            Circle(mesh, p + Vector2.up * size * 0.18f, size * 0.24f, color);
            int v = mesh.currentVertCount;
            mesh.AddVert(p + new Vector2(-size * 0.35f, -size * 0.40f), color, Vector2.zero);
            mesh.AddVert(p + new Vector2(-size * 0.18f, -size * 0.04f), color, Vector2.zero);
            mesh.AddVert(p + new Vector2(size * 0.18f, -size * 0.04f), color, Vector2.zero);
            mesh.AddVert(p + new Vector2(size * 0.35f, -size * 0.40f), color, Vector2.zero);
            mesh.AddTriangle(v, v + 1, v + 2);
            mesh.AddTriangle(v, v + 2, v + 3);
        }

        /// <summary>
        /// One centre vertex plus 16 rim vertices 22.5° apart, joined as a fan; the modulo closes
        /// the last triangle back onto the first rim vertex.
        /// </summary>
        private static void Circle(VertexHelper mesh, Vector2 p, float radius, Color color)
        {
            int v = mesh.currentVertCount;
            mesh.AddVert(p, color, Vector2.zero);
            for (int i = 0; i < 16; i++)
            {
                float angle = i * Mathf.PI / 8f;
                mesh.AddVert(p + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius, color, Vector2.zero);
            }
            for (int i = 0; i < 16; i++)
                mesh.AddTriangle(v, v + 1 + i, v + 1 + (i + 1) % 16);
        }

        /// <summary>
        /// Corners go min, top-left, max, bottom-right, so both triangles share the min–max
        /// diagonal.
        /// </summary>
        private static void Quad(VertexHelper mesh, Vector2 min, Vector2 max, Color color)
        {
            int v = mesh.currentVertCount;
            mesh.AddVert(new Vector2(min.x, min.y), color, Vector2.zero);
            mesh.AddVert(new Vector2(min.x, max.y), color, Vector2.zero);
            mesh.AddVert(new Vector2(max.x, max.y), color, Vector2.zero);
            mesh.AddVert(new Vector2(max.x, min.y), color, Vector2.zero);
            mesh.AddTriangle(v, v + 1, v + 2);
            mesh.AddTriangle(v, v + 2, v + 3);
        }
    }
}
