// Stand-in for the game engine's transforms and the UI's rect transforms.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each transform's parent link and its parent's child list in step, and works out world
    /// position, rotation and scale by walking up the parents, each applying its scale, then its
    /// rotation, then its own offset. A RectTransform sizes its rect from sizeDelta plus the
    /// anchors' share of a RectTransform parent's rect. SetParent also calls Engine.Activation,
    /// passing the new state, when a move changes whether the object is active in the hierarchy.
    /// </summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform up;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => up; set => SetParent(value); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 position = this.position, scale = lossyScale;
            Quaternion rotation = this.rotation;
            bool was = gameObject.activeInHierarchy;
            Detach();
            up = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays)
            {
                this.position = position;
                this.rotation = rotation;
                Vector3 outer = parent != null ? parent.lossyScale : Vector3.one;
                localScale = new Vector3(scale.x / outer.x, scale.y / outer.y, scale.z / outer.z);
            }
            if (was != gameObject.activeInHierarchy) Engine.Activation(gameObject, !was);
        }

        internal void Detach()
        {
            if (up != null) up.children.Remove(this);
            up = null;
        }

        public Vector3 position
        {
            get => up != null ? up.TransformPoint(localPosition) : localPosition;
            set => localPosition = up != null ? up.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => up != null ? up.rotation * localRotation : localRotation;
            set => localRotation = up != null ? Quaternion.Inverse(up.rotation) * value : value;
        }

        public Vector3 lossyScale => up != null ? Vector3.Scale(up.lossyScale, localScale) : localScale;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return up != null ? up.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (up != null) point = up.InverseTransformPoint(point);
            point = Quaternion.Inverse(localRotation) * (point - localPosition);
            return new Vector3(point.x / localScale.x, point.y / localScale.y, point.z / localScale.z);
        }

        /// <summary>True for the transform itself too.</summary>
        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.parent) if (t == ancestor) return true;
            return false;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(.5f, .5f), anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), sizeDelta;

        /// <summary>Size is sizeDelta plus the anchors' share of the parent's size; the origin sits at -pivot × size.</summary>
        public Rect rect
        {
            get
            {
                Vector2 outer = parent is RectTransform p ? p.rect.size : Vector2.zero;
                Vector2 size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, outer);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }
}
