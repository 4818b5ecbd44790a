/*
 * Builds a bubble mesh in normalized 0..1 coordinates. The bubble is a cloud made of boxes and
 * ellipses plus a tail that is either a single triangle or three circles leading to the tip. Each
 * shape is drawn twice: first as a faint dark copy shifted down, which acts as a shadow, then as
 * the light fill on top. Changing the tip or the tail style marks the vertices dirty so the mesh
 * is rebuilt.
 */
using UnityEngine; using UnityEngine.UI;
namespace LordaTix.Voyage {
  [AddComponentMenu("UI/Voyage Bubble")]
  public sealed class VoyageBubbleGraphic : VoyageSceneGraphic {
    [SerializeField] Vector2 tailTip = new Vector2(0.1f, 0.06f); [SerializeField] bool thoughtTail = true;
    /// <summary>
    /// Tip values pass through Safe, and a move shorter than 0.0001 (squared length below 1e-8) is
    /// ignored so that no rebuild is triggered.
    /// </summary>
    public Vector2 TailTip { get { return tailTip; } set { var next = new Vector2(Safe(value.x, 0.10f), Safe(value.y, 0.06f)); if ((next - tailTip).sqrMagnitude < 0.00000001f) return; tailTip = next; SetVerticesDirty(); } }
    public Vector2 TailTarget { get { return TailTip; } set { TailTip = value; } }
    public bool ThoughtTail { get { return thoughtTail; } set { if (thoughtTail == value) return; thoughtTail = value; SetVerticesDirty(); } }
    /// <summary>
    /// A fixed rectangle set slightly inside the first box that DrawCloud draws.
    /// </summary>
    public Rect BodyBoundsNormalized { get { return new Rect(0.08f, 0.38f, 0.84f, 0.49f); } }
    protected override void Awake() { base.Awake(); raycastTarget = true; }
    protected override void OnEnable() { base.OnEnable(); raycastTarget = true; }
    protected override void OnPopulateMesh(VertexHelper vh) {
      if (!Begin(vh)) return;
      // Drawing the shadow first lets the fill cover it, and the offset of -0.02 lowers every y
      // value.
      DrawCloud(-0.020f, C(0x244F4B, 0.16f)); DrawTail(-0.020f, C(0x244F4B, 0.16f));
      DrawCloud(0f, C(0xFFFDF3, 1f)); DrawTail(0f, C(0xFFFDF3, 1f));
    }
    void DrawCloud(float offset, Color tint) {
      Box(0.07f,0.37f + offset,0.86f,0.49f,tint); Box(0.12f,0.30f + offset,0.76f,0.62f,tint);
      Ellipse(0.12f,0.60f + offset,0.095f,0.28f,tint,28); Ellipse(0.88f,0.60f + offset,0.095f,0.28f,tint,28);
      for (int index = 0; index < 5; index++) { float x = 0.19f + index * 0.155f; Ellipse(x,0.824f + offset,0.105f,0.151f,tint,24); Ellipse(x + 0.015f,0.390f + offset,0.102f,0.115f,tint,24); }
    }
    void DrawTail(float offset, Color tint) {
      // Clamping keeps the tail base under the cloud; for example, a tip with x 0.95 gets an
      // anchor x of 0.82.
      var anchor = new Vector2(Mathf.Clamp(tailTip.x,0.18f,0.82f),0.29f);
      if (!thoughtTail) { Triangle(anchor.x - 0.035f,anchor.y + 0.030f + offset,anchor.x + 0.035f,anchor.y + 0.030f + offset,tailTip.x,tailTip.y + offset,tint); return; }
      // The circles sit 76% and 40% of the way from the tip to the anchor and shrink toward the
      // tip.
      var middle = Vector2.LerpUnclamped(tailTip, anchor, 0.76f); var nearby = Vector2.LerpUnclamped(tailTip, anchor, 0.40f);
      Circle(middle.x,middle.y + offset,0.049f,tint); Circle(nearby.x,nearby.y + offset,0.034f,tint); Circle(tailTip.x,tailTip.y + offset,0.022f,tint);
    }
    /// <summary>
    /// NaN or infinite input falls back to the default value, and any other input is clamped to
    /// 0..1.
    /// </summary>
    static float Safe(float value, float fallback) { return float.IsNaN(value) || float.IsInfinity(value) ? fallback : Mathf.Clamp01(value); }
  }
}
