/*
 * Draws one of three stylized faces as a UI mesh made of flat-colored ellipses, triangles, quads
 * and thick lines, with no texture. SetCharacter turns the name into "Alex", "Alfredo" or "T" and
 * marks the vertices dirty. Unity then calls OnPopulateMesh, which stores the VertexHelper and the
 * square drawing area in fields that the shape helpers share, so the helpers only work during that
 * call. Coordinates are fractions of a square fitted inside the rect, and shapes are added back to
 * front so later ones cover earlier ones.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaTix.Voyage
{
    /// <summary>Simple illustrated face generated with Canvas graphics.</summary>
    [AddComponentMenu("UI/Adventure Portrait")]
    public sealed class AdventurePortrait : MaskableGraphic
    {
        /// <summary>
        /// A value typed in the Inspector is not normalized; OnPopulateMesh draws "T" for anything
        /// that is not exactly "Alex" or "Alfredo".
        /// </summary>
        [SerializeField] private string character = "T";
        /// <summary>
        /// These three fields are only valid inside OnPopulateMesh; the helpers below read them.
        /// </summary>
        private VertexHelper mesh;
        private Vector2 origin;
        private float size;

        public string Character { get => character; set => SetCharacter(value); }

        public void SetCharacter(string value)
        {
            // "alex" becomes "Alex", while "Sam" or null becomes "T"; static string.Equals accepts
            // null.
            string next = string.Equals(value, "Alex", System.StringComparison.OrdinalIgnoreCase) ? "Alex"
                : string.Equals(value, "Alfredo", System.StringComparison.OrdinalIgnoreCase) ? "Alfredo" : "T";
            // The mesh is only rebuilt when the normalized name really changes.
            if (character == next) return;
            character = next;
            SetVerticesDirty();
        }

        /// <summary>
        /// Setting raycastTarget to false in both Awake and OnEnable means the portrait never
        /// catches pointer events, even if the flag was changed while it was disabled.
        /// </summary>
        protected override void Awake() { base.Awake(); raycastTarget = false; }
        protected override void OnEnable() { base.OnEnable(); raycastTarget = false; }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            // The face fills a square the size of the rect's shorter edge; a collapsed rect leaves
            // the mesh empty.
            size = Mathf.Min(r.width, r.height);
            if (size <= 0f) return;
            // origin is the lower-left corner of that square, centered in the rect: for a 200×100
            // rect centered at (0,0), size is 100 and origin is (-50,-50).
            origin = r.center - Vector2.one * size * 0.5f;
            mesh = vh;
            bool alex = character == "Alex", alfredo = character == "Alfredo";
            Color skin = Hex(alex ? 0xAF7B58 : alfredo ? 0xCA956D : 0x946546);
            Color skinShade = Hex(alex ? 0x956247 : alfredo ? 0xAA7755 : 0x795038);
            Color hair = Hex(alex ? 0x9183A2 : alfredo ? 0xD9B36A : 0xC66F53);
            Color hairShade = Hex(alex ? 0x756783 : alfredo ? 0xB18D4D : 0xA65542);
            Color outline = Hex(alex ? 0x403F34 : alfredo ? 0x534735 : 0x343B32), eyeColor = Hex(0x34493D);

            // Backdrop disc with radius 0.49, drawn first so every other shape sits on top.
            Ellipse(.5f, .5f, .49f, .49f, Hex(alex ? 0xE8E2EB : alfredo ? 0xF0E7CD : 0xF1DED0), 48);
            Ellipse(.5f, .29f, .31f, .17f, hairShade, 32);
            Ellipse(.5f, .28f, .305f, .17f, hair, 32);
            Rect(.205f, .07f, .59f, .21f, hair);
            Ellipse(.215f, .19f, .06f, .15f, hairShade, 20);
            Ellipse(.785f, .19f, .06f, .15f, hairShade, 20);
            Ellipse(.5f, .704f, alex ? .235f : .22f, .255f, outline, 32);
            Rect(.435f, .35f, .13f, .16f, skinShade);
            Ellipse(.5f, .37f, .069f, .049f, skin, 20);
            Ellipse(.299f, .63f, .036f, .055f, skin, 20);
            Ellipse(.701f, .63f, .036f, .055f, skinShade, 20);
            Ellipse(.5f, .647f, .197f, .232f, skin, 40);
            Ellipse(.638f, .605f, .05f, .1f, skinShade, 22);
            Ellipse(.366f, .65f, .043f, .095f, Lighten(skin, .1f), 22);

            if (alfredo)
            {
                Ellipse(.5f, .844f, .224f, .125f, Hex(0x6F7952), 32);
                Rect(.283f, .789f, .434f, .065f, Hex(0x879163));
                Ellipse(.288f, .82f, .025f, .034f, Hex(0x879163), 16); Ellipse(.712f, .82f, .025f, .034f, Hex(0x879163), 16);
                // Eight thin vertical lines at x = 0.323, 0.373 … 0.673.
                for (int i = 0; i < 8; i++) Line(.323f + i * .05f, .8f, .323f + i * .05f, .845f, .006f, Hex(0xA0A679));
                Triangle(.38f, .377f, .5f, .29f, .5f, .37f, Hex(0xF4E7C8));
                Triangle(.62f, .377f, .5f, .29f, .5f, .37f, Hex(0xE1CEA5));
                Triangle(.48f, .3f, .55f, .29f, .53f, .17f, Hex(0xEFE0BC));
            }
            else if (alex)
            {
                Ellipse(.485f, .846f, .204f, .102f, outline, 28);
                Triangle(.295f, .837f, .52f, .914f, .675f, .786f, outline);
                Triangle(.29f, .821f, .405f, .856f, .324f, .71f, outline);
                Triangle(.585f, .869f, .7f, .815f, .687f, .725f, outline);
                Quad(.392f, .375f, .404f, .316f, .62f, .31f, .608f, .377f, Hex(0x4D7771));
                Triangle(.55f, .32f, .62f, .31f, .61f, .19f, Hex(0x3D6560));
                Line(.5f, .3f, .5f, .07f, .011f, Hex(0xDAD2DB));
            }
            else
            {
                Ellipse(.5f, .847f, .204f, .1f, outline, 30);
                // Six overlapping bumps whose height alternates: odd i sit 0.021 higher, giving a
                // wavy edge.
                for (int i = 0; i < 6; i++) Ellipse(.337f + i * .064f, .857f + (i % 2) * .021f, .047f, .05f, outline, 16);
                Triangle(.39f, .37f, .5f, .31f, .427f, .27f, Hex(0xEEDCC1));
                Triangle(.61f, .37f, .5f, .31f, .573f, .27f, Hex(0xDCC4A5));
                Line(.5f, .305f, .5f, .07f, .012f, Hex(0xE2C6A7));
                Rect(.62f, .16f, .095f, .066f, hairShade);
                Line(.62f, .221f, .715f, .221f, .008f, Hex(0xE2C6A7));
            }

            Line(.377f, .704f, .45f, .716f, .017f, outline);
            Line(.551f, .716f, .626f, .704f, .017f, outline);
            Ellipse(.419f, .668f, .019f, .021f, eyeColor, 16); Ellipse(.582f, .668f, .019f, .021f, eyeColor, 16);
            Ellipse(.425f, .676f, .0055f, .0065f, Hex(0xF4E9D1), 10); Ellipse(.588f, .676f, .0055f, .0065f, Hex(0xF4E9D1), 10);
            Line(.506f, .636f, .491f, .577f, .012f, skinShade); Line(.491f, .577f, .521f, .574f, .012f, skinShade);
            // Mouth arc of 12 segments from 202° to 338°; sine is negative there, so the arc dips
            // below its center to (0.5, 0.502) at 270°.
            for (int i = 0; i < 12; i++)
            {
                float a = (202f + i * 11.333333f) * Mathf.Deg2Rad, b = (202f + (i + 1) * 11.333333f) * Mathf.Deg2Rad;
                Line(.5f + Mathf.Cos(a) * .078f, .552f + Mathf.Sin(a) * .05f, .5f + Mathf.Cos(b) * .078f, .552f + Mathf.Sin(b) * .05f, .012f, Hex(0x634C3C));
            }
        }

        /// <summary>
        /// (x, y) is the lower-left corner, and the corners are passed in order around the
        /// rectangle.
        /// </summary>
        void Rect(float x, float y, float w, float h, Color tint) { Quad(x, y, x, y + h, x + w, y + h, x + w, y, tint); }
        void Ellipse(float x, float y, float rx, float ry, Color tint, int segments)
        {
            // Triangle fan: one center vertex plus segments+1 rim vertices whose first and last
            // coincide; 48 segments add 50 vertices and 48 triangles.
            int center = mesh.currentVertCount; Vertex(x, y, tint);
            for (int i = 0; i <= segments; i++)
            {
                // The negative angle walks the rim clockwise.
                float angle = -i * Mathf.PI * 2f / segments;
                Vertex(x + Mathf.Cos(angle) * rx, y + Mathf.Sin(angle) * ry, tint);
            }
            for (int i = 0; i < segments; i++) mesh.AddTriangle(center, center + i + 1, center + i + 2);
        }
        void Quad(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy, Color tint)
        { Triangle(ax, ay, bx, by, cx, cy, tint); Triangle(ax, ay, cx, cy, dx, dy, tint); }
        void Triangle(float ax, float ay, float bx, float by, float cx, float cy, Color tint)
        {
            int start = mesh.currentVertCount; Vertex(ax, ay, tint); Vertex(bx, by, tint); Vertex(cx, cy, tint);
            // The cross product's sign picks the index order so every triangle comes out with the
            // same winding; (0,0),(1,0),(0,1) gives +1, so it is emitted as 0, 2, 1.
            float cross = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
            if (cross <= 0f) mesh.AddTriangle(start, start + 1, start + 2);
            else mesh.AddTriangle(start, start + 2, start + 1);
        }
        void Line(float ax, float ay, float bx, float by, float width, Color tint)
        {
            Vector2 a = new Vector2(ax, ay), b = new Vector2(bx, by), d = b - a;
            // Lines of near-zero length are skipped, since they have no direction to normalize.
            if (d.sqrMagnitude < .00001f) return;
            // n is the perpendicular at half the width, so the line becomes a quad with square
            // ends.
            Vector2 n = new Vector2(-d.y, d.x).normalized * width * .5f;
            Quad(a.x - n.x, a.y - n.y, a.x + n.x, a.y + n.y, b.x + n.x, b.y + n.y, b.x - n.x, b.y - n.y, tint);
        }
        void Vertex(float x, float y, Color tint)
        {
            UIVertex v = UIVertex.simpleVert;
            // Clamping squashes any point outside the 0–1 square onto its edge instead of clipping
            // it.
            v.position = origin + new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y)) * size;
            // Multiplying by Graphic.color lets the component's color tint or fade the whole face;
            // the UV points at the center of the default white texture.
            v.color = tint * color; v.uv0 = new Vector2(.5f, .5f);
            mesh.AddVert(v);
        }
        /// <summary>
        /// Splits a 0xRRGGBB integer into channels; 0x336699 gives (51, 102, 153) / 255 with alpha
        /// 1.
        /// </summary>
        static Color Hex(int rgb) => new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f);
        /// <summary>
        /// Adds the same amount to each RGB channel, capped at 1, and keeps alpha.
        /// </summary>
        static Color Lighten(Color tint, float amount) => new Color(Mathf.Min(1f, tint.r + amount), Mathf.Min(1f, tint.g + amount), Mathf.Min(1f, tint.b + amount), tint.a);
    }
}
