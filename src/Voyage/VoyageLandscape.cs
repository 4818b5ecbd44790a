/*
 * Draws a painted river landscape with a sailing boat as a UI graphic, built entirely from
 * flat-colored triangles placed in 0..1 coordinates of the RectTransform's rect. The public
 * setters clamp their input and mark the vertices dirty. SailTo starts an eased move that Update
 * advances every frame using unscaled time. Update also requests a redraw at most every 0.05
 * seconds for the ripple and bob animation. OnPopulateMesh stores the VertexHelper and rect in
 * fields, then calls the drawing helpers back to front, so later shapes cover earlier ones. Every
 * primitive ends in PixelVertex, which clamps the vertex to the rect and tints it by the graphic's
 * color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaTix.Voyage
{
    [AddComponentMenu("UI/Voyage Landscape")]
    public sealed class VoyageLandscape : MaskableGraphic
    {
        /// <summary>
        /// Chosen scene, 0..4; chapters 3 and 4 switch to the northern palette and ridge, and each
        /// value picks its own props in DrawResources.
        /// </summary>
        [SerializeField, Range(0, 4)] private int chapter;
        /// <summary>
        /// Boat center in normalized rect coordinates; every write goes through SafePosition, so it
        /// stays within 0..1 on both axes.
        /// </summary>
        [SerializeField] private Vector2 boatPosition = new Vector2(.35f, 0.4f);
        [SerializeField] private bool boatVisible = true;
        /// <summary>
        /// Gates only the timed redraws and the bobbing; sailing still advances when this is false,
        /// because Update moves the boat before checking it.
        /// </summary>
        public bool animate = true;

        public Vector2 BoatPosition
        {
            get { return boatPosition; }
            set
            {
                // A non-finite component keeps its current value, e.g. (1.5, NaN) with a current
                // (.35, .4) becomes (1, .4); assigning a position also cancels any sail in
                // progress.
                boatPosition = SafePosition(value, boatPosition);
                IsSailing = false;
                SetVerticesDirty();
            }
        }

        public bool BoatVisible
        {
            get { return boatVisible; }
            set
            {
                // Returning early on an unchanged value avoids rebuilding the mesh for nothing.
                if (boatVisible == value) return;
                boatVisible = value;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// Progress of the current sail, 0..1; DrawWater uses it to shift the ripples. Setting it
        /// does not move the boat, and AdvanceSailing overwrites it on the next frame while
        /// sailing. NaN or infinity becomes 0.
        /// </summary>
        public float TravelAmount
        {
            get { return travelAmount; }
            set
            {
                travelAmount = IsFinite(value) ? Mathf.Clamp01(value) : 0f;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// True from a SailTo that has both a nonzero duration and a nonzero distance until
        /// arrival, or until the BoatPosition setter cancels it.
        /// </summary>
        public bool IsSailing { get; private set; }

        public int Chapter
        {
            get { return chapter; }
            set { SetChapter(value); }
        }

        /// <summary>
        /// Out-of-range values are clamped rather than rejected, e.g. 7 becomes 4 and -1 becomes 0.
        /// </summary>
        public void SetChapter(int value)
        {
            value = Mathf.Clamp(value, 0, 4);
            if (chapter == value) return;
            chapter = value;
            SetVerticesDirty();
        }

        /// <summary>
        /// The origin is wherever the boat is right now, so calling this mid-voyage restarts
        /// smoothly from the current point. A negative or non-finite duration becomes 0, which
        /// means an instant move.
        /// </summary>
        public void SailTo(Vector2 destination, float seconds = 2f)
        {
            sailOrigin = boatPosition;
            sailDestination = SafePosition(destination, boatPosition);
            sailDuration = IsFinite(seconds) ? Mathf.Max(0f, seconds) : 0f;
            sailElapsed = 0f;
            travelAmount = 0f;
            // A squared distance of 1e-6 is a distance of 0.001, so smaller moves, or a zero
            // duration, snap straight to the destination with travelAmount at 1.
            IsSailing = sailDuration > 0f && (sailDestination - sailOrigin).sqrMagnitude > 1e-6f;
            if (!IsSailing)
            {
                boatPosition = sailDestination;
                travelAmount = 1f;
            }
            SetVerticesDirty();
        }

        /// <summary>
        /// Called once per frame from Update with the unscaled delta. A zero, negative or
        /// non-finite step changes nothing.
        /// </summary>
        private void AdvanceSailing(float seconds)
        {
            if (!IsSailing || !IsFinite(seconds) || seconds <= 0f) return;
            // Capping elapsed time keeps the ratio at or below 1. sailDuration is known to be
            // above 0 here because IsSailing requires it.
            sailElapsed = Mathf.Min(sailDuration, sailElapsed + seconds);
            travelAmount = Mathf.Clamp01(sailElapsed / sailDuration);
            // Smoothstep easing: progress .25 gives .0625 * 2.5 = .15625 of the distance, .5 gives
            // exactly half, so the boat starts and stops gently.
            float eased = travelAmount * travelAmount * (3f - 2f * travelAmount);
            boatPosition = Vector2.LerpUnclamped(sailOrigin, sailDestination, eased);
            if (travelAmount >= 1f)
            {
                // Snapping to the exact destination removes any rounding left by the interpolation
                // before the sail is marked finished.
                boatPosition = sailDestination;
                IsSailing = false;
            }
            SetVerticesDirty();
        }

        private static bool IsFinite(float value) { return !float.IsNaN(value) && !float.IsInfinity(value); }
        /// <summary>
        /// Clamps each finite component to 0..1 and replaces a NaN or infinite component with the
        /// matching fallback component.
        /// </summary>
        private static Vector2 SafePosition(Vector2 value, Vector2 fallback)
        {
            return new Vector2(
                IsFinite(value.x) ? Mathf.Clamp01(value.x) : fallback.x,
                IsFinite(value.y) ? Mathf.Clamp01(value.y) : fallback.y);
        }

        /// <summary>
        /// Ridge outlines as (x, height) points in normalized coordinates with x rising from 0 to
        /// 1; Terrain fills each span between neighbors down to a base height.
        /// </summary>
        private static readonly Vector2[] DistantRidge = {
            new Vector2(0f, .57f), new Vector2(.08f, .66f), new Vector2(.16f, .61f), new Vector2(.25f, .75f), new Vector2(.32f, .68f),
            new Vector2(.43f, .79f), new Vector2(.54f, .67f), new Vector2(.62f, .73f), new Vector2(.72f, .6f), new Vector2(.84f, .7f),
            new Vector2(.91f, .64f), new Vector2(1f, .74f)
        };
        private static readonly Vector2[] PikesRidge = {
            new Vector2(0f, .51f), new Vector2(.08f, .58f), new Vector2(.16f, .65f), new Vector2(.235f, .77f), new Vector2(.29f, .84f),
            new Vector2(.335f, .82f), new Vector2(.4f, .68f), new Vector2(.48f, .58f), new Vector2(.56f, .54f), new Vector2(.66f, .6f),
            new Vector2(.74f, .56f), new Vector2(.85f, .65f), new Vector2(.94f, .6f), new Vector2(1f, .65f)
        };
        private static readonly Vector2[] NorthernRidge = {
            new Vector2(0f, .58f), new Vector2(.09f, .64f), new Vector2(.17f, .77f), new Vector2(.25f, .64f), new Vector2(.34f, .82f),
            new Vector2(.41f, .7f), new Vector2(.49f, .67f), new Vector2(.59f, .76f), new Vector2(.68f, .61f), new Vector2(.79f, .69f),
            new Vector2(.89f, .76f), new Vector2(1f, .59f)
        };
        private static readonly Vector2[] Foothills = {
            new Vector2(0f, .45f), new Vector2(.1f, .54f), new Vector2(.2f, .57f), new Vector2(.31f, .5f), new Vector2(.42f, .48f),
            new Vector2(.53f, .52f), new Vector2(.66f, .49f), new Vector2(.77f, .57f), new Vector2(.88f, .59f), new Vector2(1f, .52f)
        };
        private static readonly Vector2[] FarShore = {
            new Vector2(0f, .39f), new Vector2(.07f, .46f), new Vector2(.14f, .47f), new Vector2(.22f, .43f), new Vector2(.3f, .42f),
            new Vector2(.39f, .41f), new Vector2(.48f, .4f), new Vector2(.61f, .41f), new Vector2(.72f, .45f), new Vector2(.81f, .48f),
            new Vector2(.92f, .47f), new Vector2(1f, .44f)
        };
        /// <summary>
        /// Foreground bank that falls to y = 0 at x = .4; it is filled down to the very bottom of
        /// the rect.
        /// </summary>
        private static readonly Vector2[] LeftBank = {
            new Vector2(0f, .3f), new Vector2(.055f, .29f), new Vector2(.105f, .23f), new Vector2(.155f, .205f), new Vector2(.205f, .14f),
            new Vector2(.255f, .12f), new Vector2(.3f, .075f), new Vector2(.35f, .052f), new Vector2(.4f, 0f)
        };
        /// <summary>
        /// Far-right shore and its lighter rim share their first point, so the rim drawn on top
        /// starts flush with the bank.
        /// </summary>
        private static readonly Vector2[] RightBank = {
            new Vector2(.75f, .347f), new Vector2(.81f, .36f), new Vector2(.86f, .385f), new Vector2(.94f, .405f), new Vector2(1f, .39f)
        };
        private static readonly Vector2[] RightBankEdge = {
            new Vector2(.75f, .347f), new Vector2(.85f, .349f), new Vector2(.93f, .365f), new Vector2(1f, .357f)
        };
        /// <summary>
        /// Set at the start of each OnPopulateMesh; every drawing helper appends vertices and
        /// triangles to it.
        /// </summary>
        private VertexHelper mesh;
        /// <summary>
        /// Copy of rectTransform.rect for the current rebuild; it maps normalized coordinates to
        /// local positions and supplies the height/width ratio used to keep shapes from stretching.
        /// </summary>
        private Rect drawingRect;
        /// <summary>
        /// animationTime is the phase for the ripples and the bob; nextAnimationFrame is the
        /// earliest unscaled time at which the next animation redraw may be requested.
        /// </summary>
        private float animationTime, nextAnimationFrame;
        private Vector2 sailOrigin, sailDestination;
        private float sailDuration, sailElapsed, travelAmount;
        /// <summary>
        /// The landscape is decorative, so it is excluded from UI raycasts and does not take
        /// pointer hits.
        /// </summary>
        protected override void Awake() { base.Awake(); raycastTarget = false; }
        /// <summary>
        /// Resetting the throttle lets the first Update after enabling request a redraw at once.
        /// </summary>
        protected override void OnEnable() { base.OnEnable(); raycastTarget = false; nextAnimationFrame = 0f; }
        private void Update()
        {
            // Sailing is advanced before the animate and cull checks, so a voyage completes even
            // while animation is off or the renderer is culled.
            AdvanceSailing(Time.unscaledDeltaTime);
            if (!animate || canvasRenderer.cull || Time.unscaledTime < nextAnimationFrame) return;
            animationTime = Time.unscaledTime;
            // The 0.05 second gap caps animation rebuilds at about 20 per second. An active sail
            // still dirties the mesh every frame through AdvanceSailing.
            nextAnimationFrame = animationTime + 0.05f;
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            drawingRect = rectTransform.rect;
            // A zero-size rect produces an empty mesh, and this also avoids dividing by a zero
            // width in the helpers that correct for aspect ratio.
            if (drawingRect.width <= 0f || drawingRect.height <= 0f) return;
            mesh = vh;
            // Chapters 3 and 4 use the northern look.
            bool northern = chapter >= 3;
            Color top = Hex(northern ? 0xF5D7B9 : 0xF8EBD6), bottom = Hex(northern ? 0xEDB890 : 0xECD7BB);
            // The sky gradient is drawn first and covers the whole rect, so it sits behind
            // everything.
            GradientRect(0, 0, 1, 1, bottom, top);
            // Three concentric discs make the sun: a faint wide halo, a half-transparent middle
            // and an opaque core.
            Circle(.77f, .79f, .106f, Alpha(Hex(0xF5BA80), .18f)); Circle(.77f, .79f, .082f, Alpha(Hex(0xF7CB94), .55f)); Circle(.77f, .79f, .061f, Hex(0xFFF0BD));
            Cloud(.13f, .88f, .17f, Alpha(Hex(0xFFFAE9), .58f)); Cloud(.48f, .92f, .12f, Alpha(Hex(0xFFFAE9), .5f)); Cloud(.87f, .65f, .14f, Alpha(Hex(0xFFFAE9), .24f));
            Terrain(DistantRidge, .37f, Hex(northern ? 0x9AB5AD : 0xB4C3BA));
            Terrain(northern ? NorthernRidge : PikesRidge, .37f, Hex(northern ? 0x718F8B : 0x8BA8A0));
            DrawSnow(northern);
            if (!northern)
            {
                // Extra facets for the southern peak; the northern branch draws its own facets on
                // three peaks instead.
                Triangle(.335f, .82f, .33f, .5f, .48f, .49f, Hex(0x77968F));
                Triangle(.335f, .82f, .347f, .754f, .376f, .734f, Hex(0xD7DDD0));
            }
            else
            {
                Triangle(.34f, .82f, .41f, .7f, .49f, .43f, Hex(0x5D817A));
                Triangle(.59f, .76f, .68f, .61f, .75f, .43f, Hex(0x63887D));
                Triangle(.89f, .76f, 1f, .59f, 1f, .43f, Hex(0x5F8075));
                Triangle(.34f, .82f, .359f, .752f, .384f, .745f, Hex(0xD6E0D2));
            }
            Terrain(Foothills, .37f, Hex(northern ? 0x496F67 : 0x648C80));
            // The .07 offset lifts only the top edge of the far shore; its base stays at .42.
            Terrain(FarShore, .42f, Hex(northern ? 0x345E54 : 0x477769), .07f);
            // Treeline of 31 trees spaced .033 apart, from x = .01 to .01 + 30 * .033 = 1.0. The
            // heights follow a sine, trees between x .29 and .69 sit .014 lower, and the tree
            // height cycles through .034, .040, .046 and .052.
            for (int i = 0; i < 31; i++)
            {
                float x = .01f + i * .033f;
                float y = .479f + .025f * Mathf.Sin(i * .39f + .4f);
                if (x > .29f && x < .69f) y -= .014f;
                Tree(x, y, .034f + (i % 4) * .006f, Hex(0x3A685D));
            }
            // The water gradient covers the bottom .465 of the rect and paints over the lower
            // parts of the terrain and trees drawn before it.
            GradientRect(0, 0, 1, .465f, Hex(0x145B62), Hex(northern ? 0x4A8D87 : 0x5D9B91));
            Rect(0, .456f, 1, .008f, Alpha(Hex(0xBED8BF), .42f)); DrawWater();
            Terrain(RightBank, .325f, Hex(0x315C50));
            Terrain(RightBankEdge, .33f, Hex(0x64816A));
            // Eight tall trees on the right bank, from x .81 to .81 + 7 * .027 = .999; the height
            // and shade alternate with i.
            for (int i = 0; i < 8; i++) Tree(.81f + i * .027f, .36f + (i % 3) * .009f, .085f + (i % 3) * .025f, Hex(i % 2 == 0 ? 0x295547 : 0x376651));
            // Props come before the boat so the boat overlaps them. The left bank and foreground
            // trees come after it, so the boat passes behind the near shore.
            DrawResources();
            if (boatVisible) DrawBoat();
            Terrain(LeftBank, 0, Hex(0x244E45));
            Triangle(0, .18f, .21f, .135f, .32f, 0, Hex(0x365E4C));
            Tree(.025f, .205f, .33f, Hex(0x173F39)); Tree(.09f, .15f, .25f, Hex(0x1F4A3F)); Tree(.161f, .088f, .18f, Hex(0x2C5545)); Tree(.052f, .02f, .27f, Hex(0x1B453A));
            Reeds(.23f, .052f); Reeds(.315f, .012f); Bird(.57f, .79f, .017f, Hex(0x52756E)); Bird(.61f, .82f, .012f, Hex(0x52756E)); Bird(.65f, .78f, .010f, Hex(0x52756E));
        }

        /// <summary>
        /// Snow caps are laid over the peak points of whichever ridge is active, with
        /// shadow-colored triangles for the shaded faces.
        /// </summary>
        private void DrawSnow(bool north)
        {
            Color snow = Hex(0xF0EDD9), shadow = Hex(0xD6E0D2);
            if (!north)
            {
                Triangle(.235f, .77f, .29f, .84f, .335f, .82f, snow); Triangle(.235f, .77f, .335f, .82f, .359f, .769f, snow);
                Triangle(.235f, .77f, .266f, .754f, .29f, .798f, snow); Triangle(.29f, .798f, .309f, .755f, .335f, .82f, shadow);
                Triangle(.335f, .82f, .359f, .769f, .349f, .734f, shadow);
            }
            else
            {
                Triangle(.134f, .712f, .17f, .77f, .206f, .712f, snow); Triangle(.297f, .75f, .34f, .82f, .384f, .745f, snow);
                Triangle(.34f, .82f, .359f, .752f, .384f, .745f, shadow); Triangle(.559f, .721f, .59f, .76f, .626f, .7f, snow);
                Triangle(.859f, .738f, .89f, .76f, .919f, .715f, shadow);
            }
        }

        /// <summary>
        /// Draws the moving ripples, the sun's reflection streaks and two fixed glints on the
        /// water.
        /// </summary>
        private void DrawWater()
        {
            Color ripple = Alpha(Hex(0xBCD3BC), .25f);
            for (int i = 0; i < 27; i++)
            {
                // Repeat spreads the ripples out: i = 1 gives .035 + .317 = .352, and i = 3 wraps
                // .951 to .041, giving .076. Rows cycle every 7 ripples and widths every 5.
                float x = .035f + Mathf.Repeat(i * .317f, .91f);
                float y = .105f + (i % 7) * .046f;
                float width = .023f + (i % 5) * .009f;
                // Each ripple sways up to ±.006 with the animation time, and all ripples shift
                // left by up to .008 as travelAmount goes from 0 to 1.
                x += Mathf.Sin(animationTime * .35f + i * 2.1f) * .006f - travelAmount * .008f;
                // Limiting the width to 1 - x keeps the ripple from running past the right edge.
                Rect(x, y, Mathf.Min(width, 1f - x), .0021f, ripple);
            }
            // Nine reflection streaks under the sun step down by .024, widen by .008 and fade in
            // alpha from .25 to .25 - 8 * .015 = .13.
            for (int i = 0; i < 9; i++)
            {
                float y = .429f - i * .024f, width = .044f + i * .008f;
                float x = .76f - width * .5f + Mathf.Sin(i * 2.7f) * .017f;
                Rect(x, y, width, .003f, Alpha(Hex(0xF4D99E), .25f - i * .015f));
            }
            Rect(.34f, .421f, .24f, .002f, Alpha(Hex(0xDDE4CC), .26f));
            Rect(.43f, .405f, .11f, .002f, Alpha(Hex(0xDDE4CC), .2f));
        }

        private void DrawBoat()
        {
            // s is the boat's pixel scale, the smaller of the width and 1.5 × the height. sx and
            // sy turn boat units into normalized units, e.g. a 300×100 rect gives s = 150, sx =
            // .5, sy = 1.5, and a 100×300 rect gives s = 100, sx = 1, sy = 1/3.
            float s = Mathf.Min(drawingRect.width, drawingRect.height * 1.5f);
            float sx = s / drawingRect.width, sy = s / drawingRect.height;
            // animationTime only advances while animate is true, so the bob is switched off
            // explicitly to keep a still frame level.
            float bob = animate ? Mathf.Sin(animationTime * .9f) * .0028f : 0;
            float cx = boatPosition.x, cy = boatPosition.y + bob;
            Ellipse(cx + .004f, cy - .020f, sx * .125f, sy * .012f, Alpha(Hex(0x0C4049), .3f), 32);
            Rect(cx - sx * .16f, cy - .025f, sx * .07f, .0025f, Alpha(Hex(0xD5E2CA), .4f));
            if (IsSailing)
            {
                // The wake trails opposite the direction of travel: sailing right (or straight up
                // or down) puts it on the left, that is -1.
                float wake = sailDestination.x >= sailOrigin.x ? -1f : 1f;
                for (int i = 0; i < 5; i++)
                {
                    float x = cx + wake * sx * (.12f + i * .032f);
                    Ellipse(x, cy - sy * .021f, sx * (.018f + i * .006f), sy * .003f, Alpha(Hex(0xD5E2CA), .32f - i * .045f), 12);
                }
            }
            // BoatQuad offsets are in boat units and are scaled by sx and sy around the center, so
            // the three hull layers keep their proportions in any rect.
            BoatQuad(cx, cy, sx, sy, -.13f, .015f, -.095f, -.025f, .09f, -.025f, .14f, .015f, Hex(0x764B37));
            BoatQuad(cx, cy, sx, sy, -.118f, .007f, -.092f, -.014f, .091f, -.014f, .121f, .007f, Hex(0xB97D51));
            BoatQuad(cx, cy, sx, sy, -.130f, .020f, -.130f, .011f, .14f, .011f, .14f, .020f, Hex(0xE8C592));
            Rect(cx + sx * .015f, cy + sy * .020f, sx * .005f, sy * .255f, Hex(0x6D513D));
            Triangle(cx + sx * .013f, cy + sy * .267f, cx - sx * .082f, cy + sy * .085f, cx + sx * .013f, cy + sy * .070f, Hex(0xF7EDD1));
            Triangle(cx + sx * .024f, cy + sy * .245f, cx + sx * .024f, cy + sy * .075f, cx + sx * .107f, cy + sy * .080f, Hex(0xEBD6AF));
            Line(cx + sx * .013f, cy + sy * .267f, cx - sx * .082f, cy + sy * .085f, 1, Alpha(Hex(0xAA8C65), .52f));
            Triangle(cx + sx * .020f, cy + sy * .275f, cx + sx * .020f, cy + sy * .250f, cx + sx * .061f, cy + sy * .264f, Hex(0xBF6F52));
            // Three crew members share one figure; the identity argument picks the head detail.
            Crew(cx - sx * .078f, cy + sy * .020f, sx, sy, Hex(0xC66F53), Hex(0x946546), 0);
            Crew(cx - sx * .025f, cy + sy * .020f, sx, sy, Hex(0xD9B36A), Hex(0xCA956D), 1);
            Crew(cx + sx * .073f, cy + sy * .020f, sx, sy, Hex(0x9183A2), Hex(0xAF7B58), 2);
            Line(cx + sx * .087f, cy + sy * .040f, cx + sx * .145f, cy - sy * .037f, 1.5f, Hex(0xD8BC87));
            Ellipse(cx + sx * .145f, cy - sy * .037f, sx * .011f, sy * .006f, Hex(0xD8BC87), 10);
        }

        /// <summary>
        /// x is the figure's center and y its base. Identity 1 gets a two-part hat and a light
        /// collar, every other value gets dark hair, and identity 2 also gets a band at the neck.
        /// Eyes are drawn last for all of them.
        /// </summary>
        private void Crew(float x, float y, float sx, float sy, Color shirt, Color skin, int identity)
        {
            Quad(x - sx * .014f, y, x - sx * .012f, y + sy * .032f, x + sx * .011f, y + sy * .032f, x + sx * .015f, y, shirt);
            Ellipse(x, y + sy * .044f, sx * .0097f, sy * .0115f, skin, 14);
            if (identity == 1)
            {
                Ellipse(x, y + sy * .054f, sx * .010f, sy * .006f, Hex(0x6F7952), 14);
                Rect(x - sx * .010f, y + sy * .050f, sx * .020f, sy * .004f, Hex(0x879163));
                Triangle(x - sx * .008f, y + sy * .031f, x + sx * .008f, y + sy * .031f, x, y + sy * .018f, Hex(0xF4E7C8));
            }
            else
            {
                Ellipse(x - sx * .002f, y + sy * .052f, sx * .010f, sy * .006f, Hex(0x3B3D33), 12);
                if (identity == 2) Rect(x - sx * .008f, y + sy * .027f, sx * .017f, sy * .005f, Hex(0x4D7771));
            }
            Ellipse(x - sx * .0035f, y + sy * .044f, sx * .0011f, sy * .0015f, Hex(0x34493D), 8);
            Ellipse(x + sx * .0035f, y + sy * .044f, sx * .0011f, sy * .0015f, Hex(0x34493D), 8);
        }

        /// <summary>
        /// Only chapter 4 reaches this; it lays three cabins of decreasing size on a ground patch
        /// and adds the dock.
        /// </summary>
        private void DrawSettlement()
        {
            Ellipse(.82f, .39f, .17f, .045f, Hex(0x728565), 24);
            Cabin(.735f, .4f, .105f, Hex(0xBE8760));
            Cabin(.845f, .404f, .082f, Hex(0xCF9A66));
            Cabin(.933f, .409f, .065f, Hex(0xA97752));
            DrawDock();
        }

        /// <summary>
        /// One prop set per chapter; chapter 4 takes the final branch, and the Chapter setters keep
        /// larger values from reaching it.
        /// </summary>
        private void DrawResources()
        {
            if (chapter == 0)
            {
                Ellipse(.150f, .393f, .095f, .029f, Hex(0x6D8267), 28);
                Triangle(.084f, .415f, .118f, .53f, .154f, .415f, Hex(0xD0AA74));
                Triangle(.118f, .53f, .154f, .415f, .188f, .424f, Hex(0xA07B53));
                Triangle(.103f, .415f, .118f, .494f, .139f, .415f, Hex(0x4D5847));
                Crate(.158f, .403f, .062f); Crate(.191f, .403f, .046f);
            }
            else if (chapter == 1)
            {
                Quad(.772f, .428f, .794f, .52f, .82f, .56f, .802f, .436f, Hex(0x91B9AF));
                Quad(.783f, .433f, .803f, .527f, .809f, .540f, .794f, .431f, Hex(0xC4DAD0));
                Ellipse(.780f, .422f, .045f, .021f, Hex(0x8A9D86), 20);
                Ellipse(.780f, .431f, .032f, .014f, Hex(0x90C8BD), 24);
                Ellipse(.780f, .435f, .021f, .004f, Hex(0xDCE9CB), 20);
                Circle(.751f, .429f, .014f, Hex(0xA4AD93));
                Circle(.812f, .426f, .012f, Hex(0x6F8B78));
            }
            else if (chapter == 2)
            {
                Ellipse(.835f, .348f, .072f, .017f, Hex(0x315D55), 20);
                Triangle(.800f, .352f, .821f, .405f, .850f, .351f, Hex(0x82998A));
                Triangle(.821f, .405f, .850f, .351f, .866f, .358f, Hex(0x657D72));
                Rect(.802f, .340f, .071f, .002f, Alpha(Hex(0xDDE7CA), .55f));
            }
            else if (chapter == 3)
            {
                DrawFruitTree(.82f, .430f); DrawDock();
            }
            else
            {
                DrawSettlement(); DrawFruitTree(.910f, .430f);
                for (int i = 0; i < 5; i++)
                {
                    float x = .690f + i * .017f;
                    Line(x, .395f, x, .418f, 1.6f, Hex(0x54804E));
                    Ellipse(x - .004f, .414f, .005f, .006f, Hex(0x7CA060), 10);
                    Ellipse(x + .004f, .419f, .005f, .006f, Hex(0x8BAC67), 10);
                }
            }
        }

        /// <summary>
        /// x is the crate's center and y its base. The width is the height × rect height / rect
        /// width, so the crate is square in pixels, e.g. in a 400×200 rect a .062 height gives a
        /// .031 width.
        /// </summary>
        private void Crate(float x, float y, float height)
        {
            float width = height * drawingRect.height / drawingRect.width;
            Rect(x - width * .5f, y, width, height, Hex(0xB98E5B));
            Rect(x - width * .45f, y + height * .42f, width * .9f, height * .08f, Hex(0x8F683E));
            Rect(x - width * .38f, y, width * .1f, height, Hex(0xE0B780));
            Rect(x + width * .28f, y, width * .1f, height, Hex(0xE0B780));
            Ellipse(x, y + height * .73f, width * .15f, height * .15f, Hex(0xD6B061), 14);
            Line(x, y + height * .84f, x + width * .06f, y + height * .92f, 1.4f, Hex(0x5E7F50));
        }

        /// <summary>
        /// Used by chapters 3 and 4; a plank, two posts and eight small marks along the deck.
        /// </summary>
        private void DrawDock()
        {
            Rect(.73f, .347f, .15f, .009f, Hex(0xB9A17A)); Rect(.755f, .31f, .004f, .037f, Hex(0x7B7053)); Rect(.824f, .318f, .004f, .030f, Hex(0x7B7053));
            for (int i = 0; i < 8; i++) Rect(.735f + i * .018f, .349f, .0015f, .006f, Hex(0x8C7858));
        }

        private void DrawFruitTree(float x, float y)
        {
            // Horizontal sizes are multiplied by the height/width ratio so the trunk, shadow and
            // crown keep their shape when the rect is stretched.
            float aspect = drawingRect.height / drawingRect.width;
            Ellipse(x, y - .015f, .069f * aspect, .014f, Hex(0x698567), 22);
            Rect(x - .007f * aspect, y, .014f * aspect, .115f, Hex(0x725D40));
            Line(x, y + .080f, x - .026f * aspect, y + .120f, 3f, Hex(0x725D40));
            Circle(x - .032f * aspect, y + .115f, .048f, Hex(0x6B985F)); Circle(x + .031f * aspect, y + .111f, .045f, Hex(0x537E51));
            Circle(x, y + .145f, .051f, Hex(0x82A568));
            for (int i = 0; i < 7; i++)
            {
                // Each fruit steps 2.399 radians around the crown, so the seven fruits spread out
                // instead of lining up; the colors alternate.
                float angle = i * 2.399f;
                float fx = x + Mathf.Cos(angle) * .044f * aspect, fy = y + .127f + Mathf.Sin(angle) * .043f;
                Circle(fx, fy, .009f, Hex(i % 2 == 0 ? 0xE2AA58 : 0xBF754A));
            }
        }

        /// <summary>
        /// Unlike Crate and Tree, x here is the left edge. The width comes from the height
        /// corrected for aspect, and the roof overhangs 12% of the width on each side.
        /// </summary>
        private void Cabin(float x, float y, float height, Color wall)
        {
            float width = height * drawingRect.height / drawingRect.width;
            Rect(x, y, width, height * .52f, wall);
            Triangle(x - width * .12f, y + height * .49f, x + width * .50f, y + height, x + width * 1.12f, y + height * .49f, Hex(0x544D3D));
            Rect(x + width * .39f, y, width * .20f, height * .34f, Hex(0x655C46));
            Rect(x + width * .12f, y + height * .22f, width * .16f, height * .16f, Hex(0xF0D79B));
            Rect(x + width * .70f, y + height * .22f, width * .16f, height * .16f, Hex(0xF0D79B));
        }

        /// <summary>
        /// x is the trunk center and y the base. The crown half-width is .24 × height corrected for
        /// aspect, and three stacked triangles reach up to 1.12 × height.
        /// </summary>
        private void Tree(float x, float y, float height, Color treeColor)
        {
            float width = height * .24f * drawingRect.height / drawingRect.width;
            Rect(x - width * .09f, y, width * .18f, height * .68f, treeColor);
            Triangle(x - width, y + height * .18f, x, y + height * .8f, x + width, y + height * .18f, treeColor);
            Triangle(x - width * .8f, y + height * .42f, x, y + height, x + width * .8f, y + height * .42f, treeColor);
            Triangle(x - width * .49f, y + height * .68f, x, y + height * 1.12f, x + width * .49f, y + height * .68f, treeColor);
        }

        /// <summary>
        /// Three one-pixel strokes rising from (x, y) at different slants.
        /// </summary>
        private void Reeds(float x, float y)
        {
            Color green = Hex(0x7D946B);
            Line(x, y, x - .012f, y + .039f, 1, green); Line(x + .008f, y, x + .011f, y + .047f, 1, green); Line(x + .014f, y, x + .029f, y + .030f, 1, green);
        }

        /// <summary>
        /// A V made of two strokes meeting below the tips; the wing span is corrected for aspect so
        /// the bird looks the same in wide and tall rects.
        /// </summary>
        private void Bird(float x, float y, float size, Color tint)
        {
            float width = size * drawingRect.height / drawingRect.width;
            Line(x - width, y + size * .25f, x, y - size * .13f, 1.1f, tint);
            Line(x, y - size * .13f, x + width, y + size * .25f, 1.1f, tint);
        }

        /// <summary>
        /// Two flat ellipses of fixed height .009; the smaller one sits higher and to the left to
        /// give the cloud a bump.
        /// </summary>
        private void Cloud(float x, float y, float width, Color tint)
        {
            float height = .009f;
            Ellipse(x, y, width * .5f, height, tint, 24);
            Ellipse(x - width * .12f, y + .008f, width * .23f, height * 1.5f, tint, 20);
        }

        /// <summary>
        /// Each pair of neighboring points becomes a quad from baseY up to the outline, so n points
        /// give n - 1 columns and fewer than two points draw nothing. offsetY raises only the
        /// outline, not the base.
        /// </summary>
        private void Terrain(Vector2[] ridge, float baseY, Color tint, float offsetY = 0f)
        {
            for (int i = 1; i < ridge.Length; i++)
            {
                Vector2 a = ridge[i - 1], b = ridge[i];
                Quad(a.x, baseY, a.x, a.y + offsetY, b.x, b.y + offsetY, b.x, baseY, tint);
            }
        }

        /// <summary>
        /// The horizontal radius is scaled by height/width so the circle is round in pixels rather
        /// than in normalized units.
        /// </summary>
        private void Circle(float x, float y, float radius, Color tint) { Ellipse(x, y, radius * drawingRect.height / drawingRect.width, radius, tint, 40); }

        /// <summary>
        /// Triangle fan around a center vertex. The rim gets segments + 1 vertices because the last
        /// one repeats the first to close the loop. The angle decreases, so the fan runs clockwise,
        /// which is the same winding Triangle produces.
        /// </summary>
        private void Ellipse(float x, float y, float rx, float ry, Color tint, int segments)
        {
            int center = mesh.currentVertCount; Vertex(x, y, tint);
            for (int i = 0; i <= segments; i++)
            {
                float angle = -i * Mathf.PI * 2f / segments;
                Vertex(x + Mathf.Cos(angle) * rx, y + Mathf.Sin(angle) * ry, tint);
            }
            for (int i = 0; i < segments; i++) mesh.AddTriangle(center, center + i + 1, center + i + 2);
        }

        private void Rect(float x, float y, float width, float height, Color tint) { Quad(x, y, x, y + height, x + width, y + height, x + width, y, tint); }
        /// <summary>
        /// The bottom corners take the bottom color and the top corners take the top color, so the
        /// color blends vertically across the two triangles.
        /// </summary>
        private void GradientRect(float x, float y, float width, float height, Color bottom, Color top)
        {
            int i = mesh.currentVertCount;
            Vertex(x, y, bottom); Vertex(x, y + height, top); Vertex(x + width, y + height, top); Vertex(x + width, y, bottom);
            mesh.AddTriangle(i, i + 1, i + 2); mesh.AddTriangle(i, i + 2, i + 3);
        }
        /// <summary>
        /// Shifts and scales four boat-unit corners by the boat center and by sx and sy, then fills
        /// them as a quad.
        /// </summary>
        private void BoatQuad(float cx, float cy, float sx, float sy, float ax, float ay, float bx, float by, float dx, float dy, float ex, float ey, Color tint)
        { Quad(cx + ax * sx, cy + ay * sy, cx + bx * sx, cy + by * sy, cx + dx * sx, cy + dy * sy, cx + ex * sx, cy + ey * sy, tint); }
        /// <summary>
        /// Split along the a–c diagonal into a-b-c and a-c-d, so a and c must be opposite corners
        /// of the quad.
        /// </summary>
        private void Quad(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy, Color tint)
        { Triangle(ax, ay, bx, by, cx, cy, tint); Triangle(ax, ay, cx, cy, dx, dy, tint); }
        /// <summary>
        /// The sign of the cross product tells the corner order: positive means counterclockwise,
        /// and then the last two indices are swapped, so every triangle ends up clockwise whatever
        /// order the caller passes.
        /// </summary>
        private void Triangle(float ax, float ay, float bx, float by, float cx, float cy, Color tint)
        {
            int i = mesh.currentVertCount; Vertex(ax, ay, tint); Vertex(bx, by, tint); Vertex(cx, cy, tint);
            float signedArea = (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
            if (signedArea <= 0f) mesh.AddTriangle(i, i + 1, i + 2);
            else mesh.AddTriangle(i, i + 2, i + 1);
        }
        /// <summary>
        /// Built in pixel space so pixelWidth stays in pixels at any rect size; the offset is half
        /// the width along the segment's perpendicular. Segments shorter than .01 pixels (squared
        /// length below .0001) are skipped, because normalizing them would be unreliable.
        /// </summary>
        private void Line(float ax, float ay, float bx, float by, float pixelWidth, Color tint)
        {
            Vector2 a = Position(ax, ay), b = Position(bx, by), delta = b - a;
            if (delta.sqrMagnitude < .0001f) return;
            Vector2 normal = new Vector2(-delta.y, delta.x).normalized * pixelWidth * .5f;
            int i = mesh.currentVertCount;
            PixelVertex(a - normal, tint); PixelVertex(a + normal, tint); PixelVertex(b + normal, tint); PixelVertex(b - normal, tint);
            mesh.AddTriangle(i, i + 1, i + 2); mesh.AddTriangle(i, i + 2, i + 3);
        }
        /// <summary>
        /// Maps normalized (0, 0) to the rect's bottom-left corner and (1, 1) to its top-right
        /// corner, in local coordinates.
        /// </summary>
        private Vector2 Position(float x, float y) { return new Vector2(drawingRect.xMin + x * drawingRect.width, drawingRect.yMin + y * drawingRect.height); }
        private void Vertex(float x, float y, Color tint) { PixelVertex(Position(x, y), tint); }
        /// <summary>
        /// Every vertex passes through here. Positions are clamped to the rect, so shapes that
        /// spill over the edge are flattened onto it rather than drawn outside.
        /// </summary>
        private void PixelVertex(Vector2 position, Color tint)
        {
            UIVertex vertex = UIVertex.simpleVert;
            vertex.position = new Vector2(
                Mathf.Clamp(position.x, drawingRect.xMin, drawingRect.xMax),
                Mathf.Clamp(position.y, drawingRect.yMin, drawingRect.yMax));
            // Multiplying by the graphic's color lets the component's tint and alpha apply to the
            // whole landscape.
            vertex.color = tint * color;
            // A single fixed UV makes every vertex sample the same texel, so each shape's color
            // comes only from its vertex color.
            vertex.uv0 = new Vector2(.5f, .5f);
            mesh.AddVert(vertex);
        }
        /// <summary>
        /// Unpacks 0xRRGGBB into an opaque Color, e.g. 0xFF8000 gives (1, 128/255 ≈ .502, 0, 1).
        /// </summary>
        private static Color Hex(int rgb) { return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1); }
        /// <summary>
        /// Color is a struct, so only the returned copy has the new alpha.
        /// </summary>
        private static Color Alpha(Color tint, float alpha) { tint.a = alpha; return tint; }
    }
}
