// Stand-in for Unity's Transform: the hierarchy, sibling order and local/world position, scale and Z rotation.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 position3;
        Vector3 scale = Vector3.one;
        Quaternion rotation3 = Quaternion.identity;

        /// <summary>Moves hierarchy and pose over from the plain Transform this one replaces.</summary>
        internal virtual void TakeOver(Transform old)
        {
            position3 = old.position3; scale = old.scale; rotation3 = old.rotation3;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform c in children) c.parentTransform = this;
            old.children.Clear();
        }

        public Transform parent => parentTransform;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public virtual Vector3 localPosition { get => position3; set => position3 = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Quaternion localRotation { get => rotation3; set => rotation3 = value; }
        /// <summary>Only the Z angle is kept (the game turns things about Z alone).</summary>
        public Vector3 localEulerAngles { get => rotation3.eulerAngles; set => rotation3 = Quaternion.EulerZ(value.z); }

        float LocalAngleZ => rotation3.eulerAngles.z;
        float WorldAngleZ => LocalAngleZ + (parentTransform != null ? parentTransform.WorldAngleZ : 0f);

        public Vector3 lossyScale
        {
            get
            {
                if (parentTransform == null) return scale;
                Vector3 p = parentTransform.lossyScale;
                return new Vector3(p.x * scale.x, p.y * scale.y, p.z * scale.z);
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        /// <summary>Local point to world: scale, rotate about Z, offset, then the parent's transform.</summary>
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 s = new Vector3(p.x * scale.x, p.y * scale.y, p.z * scale.z);
            Vector3 r = RotateZ(s, LocalAngleZ);
            Vector3 local = localPosition + r;
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 r = RotateZ(local - localPosition, -LocalAngleZ);
            return new Vector3(Div(r.x, scale.x), Div(r.y, scale.y), Div(r.z, scale.z));
        }

        /// <summary>a / b, or 0 when b is 0 (a zero scale).</summary>
        internal static float Div(float a, float b) => b == 0f ? 0f : a / b;

        static Vector3 RotateZ(Vector3 v, float degrees)
        {
            if (degrees == 0f) return v;
            float rad = degrees * Mathf.Deg2Rad, c = Mathf.Cos(rad), s = Mathf.Sin(rad);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 world = position, worldScale = lossyScale;
            float worldAngle = WorldAngleZ;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Host.Unroot(gameObject);
            parentTransform = p;
            if (p != null) p.children.Add(this);
            else Host.Reroot(gameObject);
            if (worldPositionStays)
            {
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                scale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                localEulerAngles = new Vector3(0f, 0f, worldAngle - (p != null ? p.WorldAngleZ : 0f));
                position = world;
            }
            OnParentChanged();
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) Host.Activate(gameObject);
            else if (wasActive && !nowActive) Host.Deactivate(gameObject);
        }

        /// <summary>Called after the parent changed (RectTransform keeps its anchored values).</summary>
        internal virtual void OnParentChanged() { }

        List<Transform> Siblings => parentTransform != null ? parentTransform.children : null;

        public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? Host.RootIndex(gameObject);
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = Siblings;
            if (list == null) { Host.SetRootIndex(gameObject, index); return; }
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        /// <summary>Finds a child by name, or by a path such as "Panel/Title".</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in current.children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }
    }
}
