/*
 * Builds a translucent mesh that follows the ground, tinting each of four zones and drawing
 * coloured borders between them. Request ignores a layout within small tolerances of the last one;
 * otherwise it stops any running build and starts Build, a coroutine that samples ground heights
 * with downward raycasts over several frames and then swaps in a new child object holding the
 * mesh. Clear drops that object and mesh, and OnDestroy also releases the material.
 * MeasureStripeHalfWidth separately fits a stripe width to the main camera's view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using UnityEngine;

namespace Dorberel.FourTeams
{
    /// <summary>A territory surface draped over the terrain, shown in place of the native
    /// world edge renderer while Four Teams zones show.</summary>
    public sealed class TerrainZones : MonoBehaviour
    {
        /// <summary>
        /// Indexed by zone as At numbers it; borders mirror their side's index when reversed.
        /// </summary>
        private readonly Color[] colors = { new Color(.83f, .22f, .23f), new Color(.20f, .43f, .83f),
                                             new Color(.60f, .24f, .80f), new Color(1f, .84f, .18f) };
        /// <summary>
        /// Reused raycast buffer; when a ray hits more than 32 colliders, the extra hits are not
        /// reported.
        /// </summary>
        private readonly RaycastHit[] hits = new RaycastHit[32];
        private GameObject surface;
        private Material[] materials;
        private Mesh mesh;
        private Coroutine build;
        private ZoneLayout previous;
        private bool haveLayout;
        public bool Ready { get; private set; }
        public void Show(bool visible) { if (surface != null) surface.SetActive(visible); }

        public void Request(ZoneLayout layout)
        {
            // For example, with everything else unchanged, a centre moved by 0.02 is ignored but
            // one moved by 0.04 triggers a rebuild; changing Circle or Reversed always rebuilds.
            if (haveLayout &&
                Math.Abs(previous.CenterX - layout.CenterX) < .03 &&
                Math.Abs(previous.CenterZ - layout.CenterZ) < .03 &&
                Math.Abs(previous.Rotation - layout.Rotation) < .1 &&
                Math.Abs(previous.Extent - layout.Extent) < .05 &&
                Math.Abs(previous.StripeHalfWidth - layout.StripeHalfWidth) < .05 &&
                Math.Abs(previous.CircleRadius - layout.CircleRadius) < .05 &&
                previous.Circle == layout.Circle && previous.Reversed == layout.Reversed) return;
            previous = layout; haveLayout = true;
            if (build != null) StopCoroutine(build);
            build = StartCoroutine(Build(layout));
        }

        public void Clear()
        {
            if (build != null) StopCoroutine(build);
            // Resetting haveLayout makes the next Request rebuild even for an identical layout;
            // the materials survive for reuse.
            build = null; Ready = false; haveLayout = false;
            if (surface != null) Destroy(surface);
            surface = null;
            if (mesh != null) Destroy(mesh);
            mesh = null;
        }

        /// <summary>
        /// x and z are layout-local and are converted to world coordinates before casting.
        /// </summary>
        private bool Ground(ZoneLayout layout, double x, double z, out Vector3 point)
        {
            double wx, wz;
            layout.World(x, z, out wx, out wz);
            // The ray starts 600 above the map-centre height, or at 600 without MapSettings, and
            // reaches 1200 down, covering ground within 600 either side of that height.
            float yMap = MapSettings.Instance != null ? MapSettings.Instance.m_mapCenter.y + 600f : 600f;
            return RayGround(new Ray(new Vector3((float)wx, yMap, (float)wz), Vector3.down), 1200f, out point);
        }

        private bool RayGround(Ray ray, float distance, out Vector3 point)
        {
            // The mask leaves out layer 2, Unity's Ignore Raycast layer, and trigger colliders are
            // skipped.
            int count = Physics.RaycastNonAlloc(ray, hits, distance, ~(1 << 2),
                QueryTriggerInteraction.Ignore);
            float nearest = float.MaxValue; point = Vector3.zero; bool found = false;
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = hits[i];
                Collider c = hit.collider;
                // Skips faces steeper than about 75° (normal.y below 0.25), anything under a Unit,
                // and colliders on non-kinematic rigidbodies.
                if (c == null || hit.normal.y < .25f ||
                    c.GetComponentInParent<Unit>() != null ||
                    (c.attachedRigidbody != null && !c.attachedRigidbody.isKinematic)) continue;
                // Hits arrive unordered, so the nearest valid one is kept, lifted 0.075 along its
                // normal so the overlay sits just above the surface.
                if (hit.distance < nearest)
                { nearest = hit.distance; point = hit.point + hit.normal * .075f; found = true; }
            }
            return found;
        }

        /// <summary>
        /// Casts four viewport rays at x 0.12 or 0.88 and y 0.35 or 0.65, taking the ground point
        /// or else the horizontal plane at map-centre height within 2000. The spread of their first
        /// layout-local coordinate goes to FitHalfWidth; with no camera or no usable point the
        /// spread is 0.
        /// </summary>
        public double MeasureStripeHalfWidth(ZoneLayout layout)
        {
            Camera camera = Camera.main;
            double minimum = double.PositiveInfinity;
            double maximum = double.NegativeInfinity;
            if (camera != null)
            {
                Plane mapPlane = new Plane(Vector3.up, new Vector3(0,
                    MapSettings.Instance != null ? MapSettings.Instance.m_mapCenter.y : 0, 0));
                foreach (float x in new float[] { .12f, .88f })
                    foreach (float y in new float[] { .35f, .65f })
                    {
                        Ray ray = camera.ViewportPointToRay(new Vector3(x, y, 0));
                        Vector3 world;
                        if (!RayGround(ray, 2000f, out world))
                        {
                            float enter;
                            if (!mapPlane.Raycast(ray, out enter) || enter < 0 || enter > 2000f) continue;
                            world = ray.GetPoint(enter);
                        }
                        double local, ignored;
                        layout.Local(world.x, world.z, out local, out ignored);
                        minimum = Math.Min(minimum, local);
                        maximum = Math.Max(maximum, local);
                    }
            }
            return ZoneLayout.FitHalfWidth(double.IsInfinity(minimum) ? 0d
                                                                      : maximum - minimum, layout.Extent);
        }

        /// <summary>
        /// Vertices are never shared: each triangle gets three of its own with one colour, so zone
        /// colours do not blend across edges.
        /// </summary>
        private class Geometry
        {
            public readonly List<Vector3> V = new List<Vector3>();
            public readonly List<Color> C = new List<Color>();
            public readonly List<int> T = new List<int>();
            public void Triangle(Vector3 a, Vector3 b, Vector3 c, Color color)
            {
                int i = V.Count; V.Add(a); V.Add(b); V.Add(c); C.Add(color); C.Add(color); C.Add(color);
                T.Add(i); T.Add(i + 1); T.Add(i + 2);
            }
            // Skip quads whose corners span a terrain fold steeper than maxStep.
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color, float maxStep)
            {
                // Only corner a is compared with the others, so a quad is kept when b, c and d
                // each lie within maxStep of a in height.
                if (Math.Abs(a.y - b.y) > maxStep || Math.Abs(a.y - d.y) > maxStep ||
                    Math.Abs(a.y - c.y) > maxStep) return;
                Triangle(a, b, c, color); Triangle(a, c, d, color);
            }
        }

        /// <summary>
        /// Each zone's bounds from ZoneBounds are sampled on a grid of nx × nz cells; a stripe zone
        /// takes 25 × 49 = 1225 ground rays, and yielding after every 96 samples spreads that over
        /// about 13 frames.
        /// </summary>
        private IEnumerator Build(ZoneLayout layout)
        {
            Geometry g = new Geometry();
            int work = 0;
            int nx = layout.Circle ? 32 : 24, nz = 48;
            for (int zone = 0; zone < 4; zone++)
            {
                double x0, x1, z0, z1;
                layout.ZoneBounds(zone, out x0, out x1, out z0, out z1);
                Vector3[,] points = new Vector3[nx + 1, nz + 1];
                bool[,] ok = new bool[nx + 1, nz + 1];
                for (int i = 0; i <= nx; i++)
                    for (int j = 0; j <= nz; j++)
                    {
                        ok[i, j] = Ground(layout, x0 + (x1 - x0) * i / nx,
                                          z0 + (z1 - z0) * j / nz, out points[i, j]);
                        if (++work % 96 == 0) yield return null;
                    }
                Color c = colors[zone]; c.a = .11f;
                // The fold limit is 1.5 times the larger cell side: a zone 10 wide and 20 long
                // gives cells of about 0.417 either way and a limit of about 0.625.
                float maxStep = (float)Math.Max((x1 - x0) / nx, (z1 - z0) / nz) * 1.5f;
                // A cell becomes a quad only if all four of its corners found ground.
                for (int i = 0; i < nx; i++)
                    for (int j = 0; j < nz; j++)
                        if (ok[i, j] && ok[i + 1, j] && ok[i + 1, j + 1] && ok[i, j + 1])
                            g.Quad(points[i, j], points[i + 1, j], points[i + 1, j + 1],
                                   points[i, j + 1], c, maxStep);
            }
            // Stripe layouts have three boundaries at local x = −HalfWidth, 0 and +HalfWidth, each
            // drawn as 128 segments along z from −Extent to Extent.
            if (!layout.Circle)
                for (int boundary = 1; boundary < 4; boundary++)
                {
                    double x = (boundary - 2) * layout.HalfWidth;
                    for (int j = 0; j < 128; j++)
                    {
                        double z0 = -layout.Extent + 2 * layout.Extent * j / 128.0;
                        double z1 = -layout.Extent + 2 * layout.Extent * (j + 1) / 128.0;
                        // Each side gets a 0.235-wide strip tinted with its neighbouring zone,
                        // leaving a 0.05 gap on the line; unreversed, boundary 1 uses colours 0
                        // then 1, reversed it uses 3 then 2.
                        Border(g, layout, x - .26, z0, x - .025, z1, colors[layout.Reversed ? 4 - boundary : boundary - 1]);
                        Border(g, layout, x + .025, z0, x + .26, z1, colors[layout.Reversed ? 3 - boundary : boundary]);
                        if (++work % 64 == 0) yield return null;
                    }
                }
            else
            {
                // Circle layouts draw the ring as four quarter-turns of 96 segments each, quarter
                // q starting at angle −π + q·π/2 and tinted colours[q], or colours[3 − q] when
                // reversed.
                for (int q = 0; q < 4; q++)
                    for (int j = 0; j < 96; j++)
                    {
                        double a = -Math.PI + q * Math.PI * .5 + j * Math.PI * .5 / 96.0;
                        Arc(g, layout, a, a + Math.PI * .5 / 96.0, colors[layout.Reversed ? 3 - q : q]);
                        if (++work % 64 == 0) yield return null;
                    }
                // Two cross lines through the centre follow: axis 0 runs along z at x = 0 and axis
                // 1 along x at z = 0, each split into 128 segments.
                for (int axis = 0; axis < 2; axis++)
                    for (int j = 0; j < 128; j++)
                    {
                        double a = -layout.Extent + 2 * layout.Extent * j / 128.0;
                        double b = -layout.Extent + 2 * layout.Extent * (j + 1) / 128.0;
                        int negative = axis == 0 ? 0 : 1;
                        int positive = axis == 0 ? 1 : 2;
                        // a + b is twice the segment midpoint, so its sign picks the half: on axis
                        // 0 the negative half separates zones 0 and 1 and the positive half zones
                        // 3 and 2.
                        if (axis == 0 && a + b > 0) { negative = 3; positive = 2; }
                        if (axis == 1 && a + b < 0) { negative = 0; positive = 3; }
                        if (axis == 0)
                        {
                            Border(g, layout, -.26, a, -.025, b, colors[layout.Reversed ? 3 - negative : negative]);
                            Border(g, layout, .025, a, .26, b, colors[layout.Reversed ? 3 - positive : positive]);
                        }
                        else
                        {
                            Border(g, layout, a, -.26, b, -.025, colors[layout.Reversed ? 3 - negative : negative]);
                            Border(g, layout, a, .025, b, .26, colors[layout.Reversed ? 3 - positive : positive]);
                        }
                        if (++work % 64 == 0) yield return null;
                    }
            }
            // The material is made once and reused by later builds; queue 3001 renders just after
            // the default Transparent queue of 3000. Without a shader the build stops before
            // touching the current surface.
            if (materials == null)
            {
                Shader shader = Shader.Find("Sprites/Default") ?? Shader.Find("UI/Default");
                if (shader == null) { Debug.LogError("FourTeams: no overlay shader available"); build = null; yield break; }
                materials = new[] { new Material(shader) { renderQueue = 3001 } };
            }
            // The old surface is destroyed only now, so it stays visible while the new one is
            // being sampled.
            if (surface != null) Destroy(surface);
            if (mesh != null) Destroy(mesh);
            surface = new GameObject("FourTeamsTerrainZones", typeof(MeshFilter), typeof(MeshRenderer));
            surface.transform.SetParent(transform, false);
            // Vertices are world-space ground points, so the surface sits at the world origin with
            // no rotation.
            surface.transform.position = Vector3.zero;
            surface.transform.rotation = Quaternion.identity;
            surface.transform.localScale = Vector3.one;
            mesh = new Mesh { name = "Four team territories", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            mesh.SetVertices(g.V); mesh.SetColors(g.C); mesh.SetTriangles(g.T, 0);
            mesh.RecalculateBounds();
            surface.GetComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = surface.GetComponent<MeshRenderer>();
            renderer.sharedMaterials = materials;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // A build where no ray found ground leaves Ready false.
            Ready = g.V.Count > 0; build = null;
            surface.SetActive(Plugin.ZonesActive);
        }

        /// <summary>
        /// Border corners are raised a further 0.035 so borders draw above the fill, with alpha 0.9
        /// and a fixed fold limit of 3.
        /// </summary>
        private void Border(Geometry g, ZoneLayout l, double x0, double z0, double x1, double z1, Color color)
        {
            Vector3 a, b, c, d;
            if (!Ground(l, x0, z0, out a) || !Ground(l, x1, z0, out b) ||
                !Ground(l, x1, z1, out c) || !Ground(l, x0, z1, out d)) return;
            a.y += .035f; b.y += .035f; c.y += .035f; d.y += .035f;
            color.a = .9f;
            // The border quad follows its own hills, so do not span an unrelated terrain fold.
            g.Quad(a, b, c, d, color, 3f);
        }

        /// <summary>
        /// Builds one ring segment between radii r − 0.12 and r + 0.12 from angle a to angle b in
        /// layout-local coordinates; if any corner misses ground the segment is skipped.
        /// </summary>
        private void Arc(Geometry g, ZoneLayout l, double a, double b, Color color)
        {
            double r = l.CircleRadius;
            Vector3 o, op, n, np;
            if (!Ground(l, Math.Cos(a) * (r - .12), Math.Sin(a) * (r - .12), out o) ||
                !Ground(l, Math.Cos(a) * (r + .12), Math.Sin(a) * (r + .12), out op) ||
                !Ground(l, Math.Cos(b) * (r + .12), Math.Sin(b) * (r + .12), out n) ||
                !Ground(l, Math.Cos(b) * (r - .12), Math.Sin(b) * (r - .12), out np)) return;
            color.a = .9f;
            g.Quad(o, op, n, np, color, 3f);
        }
        /// <summary>
        /// Clear leaves the materials in place, so they are destroyed here.
        /// </summary>
        private void OnDestroy() { Clear(); if (materials != null) foreach (Material m in materials) if (m != null) Destroy(m); }
    }
}
