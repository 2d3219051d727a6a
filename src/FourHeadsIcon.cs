using UnityEngine;
using UnityEngine.UI;

namespace Dorberel.FourTeams
{
    /// <summary>An original four-head/users glyph drawn in Unity's UI mesh. No game,
    /// vanilla, or third-party Steam art is embedded.</summary>
    public sealed class FourHeadsIcon : MaskableGraphic
    {
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            mesh.Clear();
            Rect r = GetPixelAdjustedRect();
            float size = Mathf.Min(r.width, r.height) * 0.48f;
            for (int i = 0; i < 4; i++)
            {
                // Bit tricks place the pawns: i % 2 picks left or right and i / 2 picks bottom or
                // top, each 26% of the rect away from the center.
                float x = r.center.x + (i % 2 == 0 ? -0.26f : 0.26f) * r.width;
                float y = r.center.y + (i / 2 == 0 ? -0.26f : 0.26f) * r.height;
                NativeSymbol.Pawn(mesh, new Vector2(x, y), size, color);
            }
        }
    }
}
