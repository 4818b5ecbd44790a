// Stand-in for Unity's BaseMeshEffect and Shadow: components that change their Graphic's mesh after it is built.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>Re-dirties its Graphic when enabled, disabled or changed, so the effect is applied on the next rebuild.</summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        Graphic cached;
        protected Graphic graphic => cached != null ? cached : (cached = GetComponent<Graphic>());

        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Draws a copy of the mesh behind it, offset by effectDistance and tinted effectColor.</summary>
    [AddComponentMenu("UI/Effects/Shadow", 80)]
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; if (graphic != null) graphic.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; if (graphic != null) graphic.SetVerticesDirty(); } }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var stream = new List<UIVertex>();
            vh.GetUIVertexStream(stream);
            var output = new List<UIVertex>(stream.Count * 2);
            foreach (UIVertex v in stream)
            {
                UIVertex s = v;
                s.position = new Vector3(v.position.x + m_EffectDistance.x, v.position.y + m_EffectDistance.y, v.position.z);
                Color32 c = m_EffectColor;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * v.color.a / 255);
                s.color = c;
                output.Add(s);
            }
            output.AddRange(stream);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }
}
