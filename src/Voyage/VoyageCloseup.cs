/*
 * Procedurally builds a single UI mesh showing an illustrated closeup of a character at sea, built
 * entirely from primitive shapes supplied by the VoyageSceneGraphic base class. OnPopulateMesh
 * paints layers back to front: sky and sea, then a deck or beach, an optional island, the speaking
 * character, and finally the prop chosen by the current shot. The serialized shot, chapter, food,
 * turtle and speaker fields are the only state, and every property setter marks the vertices dirty
 * so the mesh is rebuilt. FocusAnchor is shared between the public API and DrawCharacter, so the
 * character's reaching hand always follows the same point that outside code reads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LordaTix.Voyage
{
    [AddComponentMenu("UI/Voyage Closeup")]
    public sealed class VoyageCloseup : VoyageSceneGraphic
    {
        /// <summary>
        /// Selects both the ground layer and the prop drawn in front of the character.
        /// </summary>
        [SerializeField] private VoyageShot shot;
        /// <summary>
        /// Only compared against 3 when the sky gradient is picked, so values 3 and 4 give the
        /// alternate top colour.
        /// </summary>
        [SerializeField, Range(0, 4)] private int chapter;
        [SerializeField] private bool spoiledFood;
        [SerializeField] private bool turtleVisible;
        /// <summary>
        /// DrawCharacter recognises "Alex" and "Alfredo" exactly, and any other serialized string
        /// falls through to the third look. The Speaker setter only ever stores one of three
        /// spellings.
        /// </summary>
        [SerializeField] private string speaker = "Alfredo";

        /// <summary>
        /// An unchanged value returns early so no rebuild is triggered, unlike the other setters,
        /// which always mark the mesh dirty.
        /// </summary>
        public VoyageShot Shot { get => shot; set { if (shot == value) return; shot = value; SetVerticesDirty(); } }
        public int Chapter { get => chapter; set { chapter = Mathf.Clamp(value, 0, 4); SetVerticesDirty(); } }
        public bool SpoiledFood { get => spoiledFood; set { spoiledFood = value; SetVerticesDirty(); } }
        public bool TurtleVisible { get => turtleVisible; set { turtleVisible = value; SetVerticesDirty(); } }
        /// <summary>
        /// Matching ignores case, so "alex" becomes "Alex" and "t" becomes "T". Any other input,
        /// null included, falls back to "Alfredo".
        /// </summary>
        public string Speaker { get => speaker; set { speaker = string.Equals(value, "Alex", System.StringComparison.OrdinalIgnoreCase) ? "Alex" : string.Equals(value, "T", System.StringComparison.OrdinalIgnoreCase) ? "T" : "Alfredo"; SetVerticesDirty(); } }
        /// <summary>
        /// Fixed because DrawCharacter always centres the head at x = .22, with the head ellipse
        /// near y = .61.
        /// </summary>
        public Vector2 SpeakerHeadAnchor => new Vector2(0.22f, 0.61f);
        public Vector2 BubbleAnchor => new Vector2(0.53f, 0.81f);

        /// <summary>
        /// A visible turtle on Lookout or Shore overrides the per-shot point with (.72, .42), which
        /// is where OnPopulateMesh draws the turtle. Otherwise Food and any unlisted shot use the
        /// default arm, where spoiled food moves x from .72 to .64 to match the smaller left crate.
        /// </summary>
        public Vector2 FocusAnchor => turtleVisible && (shot == VoyageShot.Lookout || shot == VoyageShot.Shore)
            ? new Vector2(0.72f, 0.42f)
            : shot switch
            {
                VoyageShot.Water => new Vector2(0.73f, 0.42f),
                VoyageShot.Lookout => new Vector2(0.77f, 0.51f),
                VoyageShot.Shore => new Vector2(0.8f, 0.46f),
                _ => new Vector2(spoiledFood ? 0.64f : 0.72f, 0.39f)
            };

        protected override void Awake()
        {
            base.Awake();
            // Forced off in both Awake and OnEnable, so this decorative graphic never takes
            // pointer raycasts, whatever value was serialized.
            raycastTarget = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            raycastTarget = false;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // If the base class's Begin reports false, the mesh is left without any of the shapes
            // below.
            if (!Begin(vh)) return;
            DrawBackground();
            // Shore swaps the deck for a beach. Lookout still draws the deck, but lower, so more
            // sea and the island stay visible.
            if (shot == VoyageShot.Shore) DrawBeach();
            else DrawDeck(shot == VoyageShot.Lookout);
            if (shot == VoyageShot.Lookout) DrawLookoutIsland();
            // The character is drawn after the ground but before the props, so props such as the
            // crate or turtle overlap the figure's reach.
            DrawCharacter();
            switch (shot)
            {
                case VoyageShot.Food: DrawFood(); break;
                case VoyageShot.Water: DrawWaterBarrel(); break;
                case VoyageShot.Lookout:
                    // These turtle coordinates must stay equal to the turtle branch of
                    // FocusAnchor, or the hand will point elsewhere.
                    if (turtleVisible) DrawTurtle(0.72f, 0.42f); else DrawCompass(0.83f, 0.21f);
                    break;
                case VoyageShot.Shore:
                    if (turtleVisible) DrawTurtle(0.72f, 0.42f); else DrawShoreLanding();
                    break;
            }
        }

        private void DrawBackground()
        {
            // Only the top colour of the sky gradient depends on chapter.
            GradientBox(0, 0, 1, 1, C(chapter >= 3 ? 0x00EBC5A0 : 0x00ECDCC3, 1f), C(0x00F8EEDB, 1f));
            Circle(0.89f, 0.77f, 0.063f, C(0x00F5D49E, .48f));
            Circle(0.89f, 0.77f, 0.046f, C(0x00FFF0C4, 1f));
            // Three overlapping hill triangles sit on the horizon at y = .59, and the sea box
            // drawn next covers everything below them.
            Triangle(0f, .59f, .14f, .72f, .34f, .59f, C(0x00BAC9BD, 1f));
            Triangle(.1f, .59f, .33f, .69f, .48f, .59f, C(0x00A1B9AE, 1f));
            Triangle(.75f, .59f, .88f, .69f, 1.1f, .59f, C(0x00ADC2B5, 1f));
            GradientBox(0, 0, 1, .6f, C(0x00225E62, 1f), C(0x0076A49A, 1f));
            Box(0, .59f, 1, .007f, C(0x00D5DFCB, .58f));
            for (int i = 0; i < 14; i++)
            {
                // Mathf.Repeat scatters the 14 streaks without randomness. For i = 4, 4 × .283 =
                // 1.132 wraps to .222, giving x ≈ .247, and y = .32 + 4 × .047 = .508. The width
                // cycles through three sizes by i % 3.
                float x = .025f + Mathf.Repeat(i * .283f, .91f), y = .32f + (i % 5) * .047f;
                Box(x, y, .035f + (i % 3) * .022f, .002f, C(0x00CEE0C7, .25f));
            }
        }

        private void DrawDeck(bool lookout)
        {
            // y is the top of the deck floor and the height of the rail. It sits lower on Lookout
            // so the island shows above it.
            float y = lookout ? .27f : .44f;
            GradientBox(0, 0, 1, y, C(0x009D744F, 1f), C(0x00C39B6B, 1f));
            // Fourteen plank seams run from evenly spaced bottom points to tops pulled toward x =
            // .5 by the factor .62, which makes a perspective fan. For i = 0 the seam goes from 0
            // up to .19.
            for (int i = 0; i <= 13; i++)
            { float x = i / 13f; Line(x, 0, .5f + (x - .5f) * .62f, y, .0025f, C(0x00775B42, .5f)); }
            // Cross seams fall at .055, .145, .235 and .325, and the check drops any above the
            // floor. At the Lookout height of .27 only the first three appear.
            for (int i = 0; i < 4; i++) { float yy = .055f + i * .09f; if (yy < y) Line(0, yy, 1, yy + .014f, .0014f, C(0x00DEBC87, .45f)); }
            Box(0, y, 1, .057f, C(0x00704F38, 1f));
            Box(0, y + .044f, 1, .019f, C(0x00E1BC83, 1f));
            Box(0, y + .04f, 1, .006f, C(0x00BB8E5D, 1f));
            // Seven rail posts are spaced .15 apart from x = .05, each with a small round cap.
            for (int i = 0; i < 7; i++) { float x = .05f + i * .15f; Box(x, y + .007f, .006f, .034f, C(0x0096734E, 1f)); Circle(x + .003f, y + .03f, .003f, C(0x00D8B985, 1f)); }
            // Side fittings are only drawn at the normal deck height, because at the Lookout
            // height they would overlap the sea.
            if (!lookout)
            {
                Quad(.015f, .16f, .035f, .34f, .13f, .34f, .10f, .16f, C(0x00806041, 1f));
                Quad(.015f, .34f, .035f, .37f, .13f, .37f, .13f, .34f, C(0x00CFAB79, 1f));
                Box(.942f, .43f, .015f, .2f, C(0x008C6948, 1f));
                for (int i = 0; i < 5; i++) Ellipse(.945f, .13f + i * .008f, .028f, .012f, C(0x00D6BA87, 1f), 24);
            }
        }

        private void DrawBeach()
        {
            // The sand wedge fills the lower left. The ellipses and triangles that follow form an
            // island with grass tufts, trees and a small hut on the right.
            Quad(0, 0, 0, .35f, .28f, .32f, .62f, 0, C(0x00A6AC83, 1f));
            Ellipse(.81f, .395f, .245f, .045f, C(0x00C6BB8B, 1f), 34);
            Ellipse(.825f, .436f, .24f, .07f, C(0x008EA075, 1f), 34);
            Triangle(.625f, .425f, .76f, .57f, .94f, .425f, C(0x0088A17C, 1f));
            Triangle(.76f, .57f, .81f, .425f, .94f, .425f, C(0x00728F6C, 1f));
            for (int i = 0; i < 10; i++) { float x = .62f + i * .038f, y = .412f + (i % 3) * .015f; Line(x, y, x - .008f, y + .035f, .004f, C(0x00698B57, 1f)); Line(x, y, x + .013f, y + .046f, .004f, C(0x00829A60, 1f)); }
            // Each of the five trees stacks two triangles, with the height varied by i % 3.
            for (int i = 0; i < 5; i++) { float x = .77f + i * .031f, h = .067f + (i % 3) * .013f; Triangle(x - .013f, .475f, x, .475f + h, x + .013f, .475f, C(0x003F7054, 1f)); Triangle(x - .01f, .505f, x, .49f + h, x + .01f, .505f, C(0x004F7C59, 1f)); }
            Box(.91f, .43f, .045f, .046f, C(0x00BE9364, 1f));
            Triangle(.9f, .475f, .933f, .525f, .966f, .475f, C(0x005C6550, 1f));
            Box(.928f, .43f, .012f, .031f, C(0x00645B42, 1f));
        }

        private void DrawCharacter()
        {
            // The two flags select one of three palettes in every three-way colour choice below.
            // The third palette covers any other speaker value.
            bool alex = speaker == "Alex", alfredo = speaker == "Alfredo";
            Color shirt = C(alex ? 0x009183A2 : alfredo ? 0x00D9B36A : 0x00C66F53, 1f), shirtShade = C(alex ? 0x00756783 : alfredo ? 0x00B18D4D : 0x00A65542, 1f);
            Color skin = C(alex ? 0x00AF7B58 : alfredo ? 0x00CA956D : 0x00946546, 1f), skinShade = C(alex ? 0x00956247 : alfredo ? 0x00AA7755 : 0x00795038, 1f);
            Color hair = C(0x00364137, 1f);
            // Horizontal offsets are multiplied by Aspect and vertical ones are not, so the figure
            // is drawn around the fixed head column x = .22.
            float x = .22f, a = Aspect;
            Quad(x - .12f * a, -.15f, x - .15f * a, .30f, x + .14f * a, .30f, x + .13f * a, -.15f, C(0x00425A50, 1f));
            Line(x + .01f * a, -.15f, x, .26f, .009f, C(0x0032483F, 1f));
            Ellipse(x, .369f, .177f * a, .093f, shirtShade, 32);
            Quad(x - .16f * a, .17f, x - .16f * a, .38f, x + .16f * a, .38f, x + .14f * a, .17f, shirt);
            Ellipse(x, .38f, .16f * a, .075f, shirt, 30);
            Capsule(x - .143f * a, .377f, x - .170f * a, .235f, .059f, shirtShade); Capsule(x - .170f * a, .236f, x - .125f * a, .200f, .038f, skin);
            Ellipse(x - .116f * a, .202f, .027f * a, .026f, skin, 20);
            Vector2 focus = FocusAnchor;
            // The hand is aimed .12 left of the focus but capped at .58. For the spoiled-food
            // focus x = .64 this gives .52 and y = .39 + .018 = .408. For every other focus, the x
            // minus .12 is at least .58, so the cap applies.
            float lx = Mathf.Min(.58f, focus.x - .12f), ly = focus.y + .018f;
            // The elbow is raised only in the Lookout shot without a turtle, where the focus point
            // sits higher.
            float elbowY = shot == VoyageShot.Lookout && !turtleVisible ? .42f : .345f;
            // The upper arm runs from the shoulder to the elbow, then the forearm runs to just
            // short of the hand. The capsules after that form the hand and fingers around (lx,
            // ly).
            Capsule(x + .135f * a, .405f, .365f, elbowY, .067f, shirtShade);
            Capsule(.365f, elbowY, lx - .079f, ly - .015f, .041f, skin);
            Ellipse(lx - .061f, ly - .012f, .031f * a, .025f, skin, 22);
            Capsule(lx - .064f, ly + .002f, lx, ly, .014f, skin);
            Capsule(lx - .056f, ly - .016f, lx - .036f, ly - .025f, .014f, skinShade);
            Capsule(lx - .072f, ly - .006f, lx - .048f, ly - .015f, .014f, skin);
            Box(x - .031f * a, .431f, .062f * a, .073f, skinShade);
            Ellipse(x, .446f, .037f * a, .023f, skin, 20);
            // The hair ellipse is drawn before the face so only its top edge shows, with the ears
            // and face layered over it.
            Ellipse(x, .636f, .109f * a, .140f, hair, 34);
            Ellipse(x - .100f * a, .609f, .017f * a, .030f, skin, 20);
            Ellipse(x + .100f * a, .609f, .017f * a, .030f, skinShade, 20);
            Ellipse(x, .608f, .095f * a, .126f, skin, 40);
            Ellipse(x + .067f * a, .586f, .023f * a, .053f, skinShade, 20);
            Ellipse(x - .066f * a, .614f, .02f * a, .05f, C(alex ? 0x00BB8962 : alfredo ? 0x00D9A57A : 0x00A57551, 1f), 20);
            // Only Alfredo gets a banded hat and a collar. The other two get a hair cap, then
            // either a fringe and collar (Alex) or five round curls and collar points.
            if (alfredo)
            {
                Ellipse(x, .715f, .109f * a, .065f, C(0x006F7952, 1f), 30); Box(x - .106f * a, .689f, .212f * a, .034f, C(0x00879163, 1f));
                for (int i = 0; i < 8; i++) { float xx = x + (-.086f + i * .024f) * a; Line(xx, .696f, xx, .719f, .003f, C(0x00A5AC7B, 1f)); }
                Triangle(x - .064f * a, .439f, x, .395f, x + .064f * a, .439f, C(0x00F3E5C6, 1f));
                Triangle(x - .012f * a, .401f, x + .026f * a, .398f, x + .014f * a, .332f, C(0x00E9D7B0, 1f));
            }
            else
            {
                Ellipse(x - .005f * a, .721f, .101f * a, .055f, hair, 28);
                if (alex)
                {
                    Triangle(x - .1f * a, .715f, x + .01f * a, .752f, x + .09f * a, .687f, hair);
                    Box(x - .054f * a, .423f, .116f * a, .027f, C(0x004D7771, 1f));
                    Triangle(x + .022f * a, .427f, x + .064f * a, .425f, x + .058f * a, .358f, C(0x003D6560, 1f));
                }
                else
                {
                    for (int i = 0; i < 5; i++) Circle(x + (-.071f + i * .036f) * a, .731f, .025f, hair);
                    Triangle(x - .057f * a, .438f, x, .406f, x - .034f * a, .384f, C(0x00F0DEC1, 1f));
                    Triangle(x + .057f * a, .438f, x, .406f, x + .034f * a, .384f, C(0x00DAC4A5, 1f));
                }
                // This shirt-front line is shared by Alex and the third speaker.
                Line(x, .397f, x, .173f, .006f, C(0x00E7D1B1, 1f));
            }
            Line(x - .058f * a, .647f, x - .024f * a, .654f, .008f, hair); Line(x + .024f * a, .654f, x + .058f * a, .647f, .008f, hair);
            Circle(x - .039f * a, .626f, .009f, C(0x0031463B, 1f)); Circle(x + .039f * a, .626f, .009f, C(0x0031463B, 1f));
            Circle(x - .036f * a, .630f, .0026f, C(0x00F6E8CB, 1f)); Circle(x + .042f * a, .630f, .0026f, C(0x00F6E8CB, 1f));
            Line(x + .003f * a, .610f, x - .004f * a, .578f, .006f, skinShade); Line(x - .004f * a, .578f, x + .012f * a, .575f, .006f, skinShade);
            // Eight segments trace an elliptical arc from 202° to 338° in 17° steps, around a
            // centre at height .565. Because those angles lie below the centre, the curve forms
            // the mouth.
            for (int i = 0; i < 8; i++)
            {
                float p1 = (202f + i * 17f) * Mathf.Deg2Rad, p2 = (219f + i * 17f) * Mathf.Deg2Rad;
                Line(x + Mathf.Cos(p1) * .038f * a, .565f + Mathf.Sin(p1) * .024f, x + Mathf.Cos(p2) * .038f * a, .565f + Mathf.Sin(p2) * .024f, .006f, C(0x006B4C39, 1f));
            }
        }

        private void DrawFood()
        {
            // Spoiled food splits the single centred crate into a smaller spoiled crate on the
            // left and a fresh crate on the right. FocusAnchor shifts to match.
            if (spoiledFood) { FoodCrate(.64f, .24f, .22f, true); FoodCrate(.86f, .29f, .18f, false); }
            else FoodCrate(.73f, .25f, .29f, false);
            Ellipse(.57f, .197f, .072f, .022f, C(0x00705840, .3f), 26);
            Ellipse(.57f, .211f, .067f, .025f, C(0x00D7BA82, 1f), 28);
            // The fish lies on the plate drawn just before it, and its spoiled flag follows the
            // same setting as the crate.
            Fish(.57f, .224f, .077f, spoiledFood);
            Bowl(.865f, .15f, .092f, C(0x00547A66, 1f)); Apple(.85f, .188f, .026f, C(0x00C87F50, 1f)); Apple(.885f, .195f, .031f, C(0x00E1B05D, 1f));
        }

        private void FoodCrate(float x, float y, float width, bool spoiled)
        {
            // The crate is centred on x with its base at y. For x = .73 and width .29, left = .585
            // and top = .37.
            float left = x - width * .5f, top = y + .12f;
            Ellipse(x, y - .01f, width * .57f, .027f, C(0x003F4D3C, .24f), 28);
            // The front face is slightly skewed, with the right edge raised, and the next quad is
            // the dark open top seen in perspective.
            Quad(left, y, left, top, left + width, top + .025f, left + width, y + .018f, C(0x00A47747, 1f));
            Quad(left, top, left + .028f, top + .055f, left + width + .018f, top + .070f, left + width, top + .025f, C(0x00665C3F, 1f));
            Box(left + .024f, top + .055f, width * .97f, .012f, C(0x00CDA26B, 1f));
            // Each fruit colour has a fresh and a spoiled variant, chosen by the same flag.
            Color appleA = spoiled ? C(0x0092916C, 1f) : C(0x00C87950, 1f); Color appleB = spoiled ? C(0x00747F65, 1f) : C(0x00E5B25C, 1f); Color appleC = spoiled ? C(0x009B9B78, 1f) : C(0x00BE6E46, 1f);
            Apple(left + width * .25f, top + .055f, .036f, appleA); Apple(left + width * .48f, top + .071f, .041f, appleB); Apple(left + width * .71f, top + .067f, .036f, appleC);
            Circle(left + width * .85f, top + .074f, .043f, spoiled ? C(0x006B785E, 1f) : C(0x00729957, 1f));
            Circle(left + width * .86f, top + .089f, .027f, spoiled ? C(0x00969D7A, 1f) : C(0x0097B46A, 1f));
            Triangle(left + width * .57f, top + .045f, left + width * .62f, top + .115f, left + width * .68f, top + .103f, spoiled ? C(0x00A28A60, 1f) : C(0x00D79346, 1f));
            for (int i = 0; i < 3; i++) Capsule(left + width * .64f, top + .107f, left + width * (.58f + i * .045f), top + .143f, .008f, C(spoiled ? 0x007D8768 : 0x00638F4D, 1f));
            // Spoiled crates gain seven pale spots, spread at intervals of a tenth of the width
            // and alternating between two heights.
            if (spoiled) for (int i = 0; i < 7; i++) { float xx = left + width * (.2f + i * .1f), yy = top + .064f + (i % 2) * .018f; Circle(xx, yy, .012f, C(0x00C7CCAC, 1f)); Circle(xx + .004f, yy + .004f, .005f, C(0x00DFDFC8, 1f)); }
            // Slats and uprights are drawn last so they overlap the fruit at the crate's rim.
            Box(left - .002f, top - .004f, width + .006f, .017f, C(0x00DCB17B, 1f)); Box(left + .017f, y, .009f, .12f, C(0x00D2A671, 1f)); Box(left + width - .028f, y + .01f, .009f, .12f, C(0x00D2A671, 1f));
            Line(left + .008f, y + .055f, left + width - .008f, y + .075f, .006f, C(0x00795E3E, 1f)); Line(left + .01f, y + .023f, left + width - .008f, y + .042f, .004f, C(0x00D7B17D, .6f));
        }

        private void DrawWaterBarrel()
        {
            // The barrel is centred at x = .73, which matches the Water focus point.
            float x = .73f;
            Ellipse(x, .164f, .11f, .03f, C(0x00364E43, .25f), 28);
            Quad(x - .084f, .185f, x - .091f, .44f, x + .091f, .44f, x + .084f, .185f, C(0x00AA814E, 1f));
            Ellipse(x, .185f, .084f, .027f, C(0x00936D44, 1f), 30);
            // Each stave's top end is the bottom offset times 1.08, so the barrel widens slightly
            // toward the rim.
            for (int i = 0; i < 7; i++) { float dx = -.073f + i * .024f; Line(x + dx, .202f, x + dx * 1.08f, .437f, .003f, C(0x006F5D41, 1f)); }
            Box(x - .087f, .232f, .174f, .018f, C(0x00606F5E, 1f)); Box(x - .091f, .384f, .182f, .019f, C(0x00606F5E, 1f));
            Ellipse(x, .440f, .091f, .041f, C(0x00E3C38D, 1f), 34); Ellipse(x, .444f, .078f, .030f, C(0x00477C7B, 1f), 30);
            Ellipse(x, .452f, .066f, .014f, C(0x009ECDC0, 1f), 28); Ellipse(x - .021f, .459f, .025f, .005f, C(0x00DDE9CF, 1f), 20);
            // A cup to the left has a ladle handle rising to the barrel rim, and a second cup sits
            // on a cloth at the right.
            Cup(.54f, .309f); Capsule(.56f, .321f, .635f, .445f, .009f, C(0x00D1AE77, 1f)); Ellipse(.635f, .445f, .018f, .008f, C(0x00D1AE77, 1f), 20);
            Quad(.86f, .21f, .874f, .28f, .941f, .269f, .93f, .2f, C(0x00DCD9B7, 1f));
            Cup(.895f, .235f);
        }

        private void DrawLookoutIsland()
        {
            // Only drawn for Lookout, after the lowered deck, so it sits on the horizon above the
            // rail.
            Ellipse(.78f, .453f, .18f, .028f, C(0x00376A5D, 1f), 34);
            Triangle(.6f, .46f, .743f, .646f, .91f, .46f, C(0x00729486, 1f));
            Triangle(.743f, .646f, .78f, .46f, .91f, .46f, C(0x00527D6D, 1f));
            Triangle(.707f, .601f, .743f, .646f, .787f, .594f, C(0x00E3E5CF, 1f));
            Triangle(.79f, .46f, .888f, .57f, .98f, .46f, C(0x00638876, 1f));
            // Eleven tree triangles are spaced .027 apart along the shoreline, with the height
            // cycling by i % 3.
            for (int i = 0; i < 11; i++) { float x = .655f + i * .027f, h = .046f + (i % 3) * .010f; Triangle(x - .009f, .467f, x, .467f + h, x + .009f, .467f, C(0x00315F4C, 1f)); }
            Box(.63f, .445f, .29f, .003f, C(0x00C2D2B3, .55f));
        }

        private void DrawShoreLanding()
        {
            // The jetty is a sloped quad with six plank lines and two posts. The left post's top
            // at (.802, .332) is where the mooring line from the boat ends.
            Quad(.79f, .315f, .838f, .395f, .868f, .392f, .824f, .315f, C(0x00B69B6E, 1f));
            for (int i = 0; i < 6; i++) { float yy = .323f + i * .012f, xx = .795f + i * .007f; Line(xx, yy, xx + .03f, yy, .003f, C(0x00867552, 1f)); }
            Box(.802f, .280f, .005f, .052f, C(0x00756344, 1f)); Box(.845f, .355f, .005f, .047f, C(0x00756344, 1f));
            // The boat and sail use Aspect on horizontal offsets, but the jetty above uses plain
            // coordinates.
            float x = .72f, y = .285f, a = Aspect;
            Ellipse(x, y - .026f, .15f * a, .019f, C(0x00315D55, .35f), 30);
            Quad(x - .14f * a, y + .018f, x - .105f * a, y - .026f, x + .100f * a, y - .026f, x + .16f * a, y + .018f, C(0x0080543B, 1f));
            Quad(x - .123f * a, y + .009f, x - .098f * a, y - .014f, x + .101f * a, y - .014f, x + .14f * a, y + .009f, C(0x00BA8657, 1f));
            Box(x - .14f * a, y + .017f, .30f * a, .009f, C(0x00E3C28C, 1f));
            Box(x + .008f * a, y + .024f, .006f * a, .184f, C(0x00765D41, 1f));
            Triangle(x + .005f * a, y + .200f, x - .108f * a, y + .060f, x + .005f * a, y + .047f, C(0x00F4E8C8, 1f));
            Triangle(x + .019f * a, y + .180f, x + .019f * a, y + .047f, x + .120f * a, y + .058f, C(0x00DEC99D, 1f));
            Line(x + .153f * a, y + .020f, .804f, .332f, .003f, C(0x00E0CAA0, 1f));
            Box(x - .17f * a, y - .040f, .15f * a, .002f, C(0x00BDD6C0, .5f)); Box(.86f, .36f, .10f, .002f, C(0x00D5DFC5, .5f));
        }

        /// <summary>
        /// All parts are placed relative to (x, y), with the head on the right at x + .112·Aspect.
        /// The two water-line boxes at the end ignore Aspect.
        /// </summary>
        private void DrawTurtle(float x, float y)
        {
            float a = Aspect;
            Ellipse(x, y - .035f, .14f * a, .022f, C(0x00C4DAC4, .35f), 30);
            Capsule(x - .065f * a, y + .027f, x - .108f * a, y + .065f, .027f, C(0x00739360, 1f)); Capsule(x + .052f * a, y + .025f, x + .075f * a, y + .067f, .027f, C(0x0072955F, 1f));
            Capsule(x - .062f * a, y - .025f, x - .100f * a, y - .065f, .031f, C(0x00668756, 1f)); Capsule(x + .047f * a, y - .025f, x + .076f * a, y - .061f, .031f, C(0x00668756, 1f));
            Triangle(x - .09f * a, y - .012f, x - .14f * a, y + .005f, x - .09f * a, y + .018f, C(0x00789364, 1f));
            Ellipse(x + .112f * a, y + .013f, .043f * a, .034f, C(0x0094AF73, 1f), 28);
            // The shell is three nested ellipses, and the following lines divide it into plates.
            Ellipse(x, y, .10f * a, .073f, C(0x00355F4A, 1f), 36); Ellipse(x - .004f * a, y + .006f, .087f * a, .063f, C(0x00638B55, 1f), 32); Ellipse(x - .021f * a, y + .026f, .049f * a, .033f, C(0x008AA266, 1f), 26);
            Line(x - .040f * a, y + .052f, x - .052f * a, y - .030f, .004f, C(0x00486F4A, 1f)); Line(x + .022f * a, y + .057f, x + .040f * a, y - .034f, .004f, C(0x00486F4A, 1f)); Line(x - .077f * a, y + .011f, x + .074f * a, y + .013f, .004f, C(0x00486F4A, 1f)); Line(x - .063f * a, y - .025f, x + .066f * a, y - .024f, .004f, C(0x00486F4A, 1f));
            Circle(x + .127f * a, y + .028f, .006f, C(0x00274438, 1f)); Circle(x + .130f * a, y + .030f, .0018f, C(0x00F3EFD1, 1f));
            Box(x - .085f, y - .052f, .17f, .002f, C(0x00B3D8C8, .65f)); Box(x - .062f, y - .069f, .11f, .002f, C(0x00B3D8C8, .4f));
        }

        private void DrawCompass(float x, float y)
        {
            Ellipse(x, y - .018f, .066f, .021f, C(0x00304D42, .25f), 26);
            // The needle is two triangles sharing the pivot at (x, y), with a cap circle on top.
            Circle(x, y, .074f, C(0x007D6747, 1f)); Circle(x, y + .008f, .065f, C(0x00D3B87C, 1f)); Circle(x, y + .008f, .053f, C(0x00F0E7C4, 1f));
            Triangle(x - .009f, y, x + .004f, y + .058f, x + .012f, y + .006f, C(0x00AC654B, 1f)); Triangle(x - .009f, y, x - .004f, y - .043f, x + .012f, y + .006f, C(0x005E8273, 1f)); Circle(x, y + .008f, .007f, C(0x00836E4C, 1f));
        }

        private void Bowl(float x, float y, float radiusX, Color tint)
        {
            // Shapes are layered upward from a soft shadow: body, rim, then inner hollow.
            Ellipse(x, y, radiusX * .92f, .019f, C(0x003D5140, .24f), 24);
            Ellipse(x, y + .025f, radiusX, .054f, tint, 30);
            Ellipse(x, y + .055f, radiusX, .023f, C(0x00D4BE86, 1f), 30);
            Ellipse(x, y + .058f, radiusX * .87f, .017f, C(0x00776F47, 1f), 26);
        }

        private void Cup(float x, float y)
        {
            // The handle is drawn first, as a ring on the right, so the cup body covers its inner
            // edge.
            Ellipse(x + .026f, y + .031f, .019f, .027f, C(0x00C7D5C4, 1f), 24); Ellipse(x + .026f, y + .031f, .012f, .018f, C(0x00628C80, 1f), 20);
            Quad(x - .026f, y, x - .031f, y + .067f, x + .031f, y + .067f, x + .026f, y, C(0x00B3CABA, 1f));
            Ellipse(x, y + .066f, .031f, .012f, C(0x00DCE4CD, 1f), 26); Ellipse(x, y + .068f, .024f, .007f, C(0x005D938A, 1f), 22);
            Line(x - .017f, y + .012f, x - .020f, y + .052f, .003f, C(0x00E0E7D0, .65f));
        }

        private void Apple(float x, float y, float radius, Color tint)
        {
            // Every offset scales with radius, and horizontal ones also with Aspect, so apples of
            // any size keep the same highlight, stem and leaf layout.
            Circle(x, y, radius, tint); Ellipse(x - radius * .19f * Aspect, y + radius * .22f, radius * .28f * Aspect, radius * .36f, C(0x00F0C887, .35f), 18);
            Line(x, y + radius * .73f, x + radius * .15f * Aspect, y + radius * 1.16f, .004f, C(0x005C6543, 1f)); Ellipse(x + radius * .4f * Aspect, y + radius * 1.02f, radius * .4f * Aspect, radius * .15f, C(0x00648951, 1f), 18);
        }

        private void Fish(float x, float y, float radiusX, bool spoiled)
        {
            Color color = C(spoiled ? 0x008D9787 : 0x0091B1A7, 1f);
            // The tail triangle extends left of the body, and every fin and eye offset is a
            // multiple of radiusX.
            Triangle(x - radiusX * .75f, y, x - radiusX * 1.16f, y + .032f, x - radiusX * 1.12f, y - .027f, C(spoiled ? 0x00747E6B : 0x00628C84, 1f));
            Ellipse(x, y, radiusX, .031f, color, 30); Ellipse(x + radiusX * .05f, y + .010f, radiusX * .72f, .015f, C(spoiled ? 0x00BDC2A7 : 0x00CBD9BC, 1f), 26);
            Triangle(x - radiusX * .25f, y + .026f, x + radiusX * .1f, y + .054f, x + radiusX * .4f, y + .024f, C(spoiled ? 0x00747E6B : 0x00628C84, 1f));
            Circle(x + radiusX * .71f, y + .006f, .006f, C(0x0036564A, 1f)); Line(x + radiusX * .45f, y + .021f, x + radiusX * .43f, y - .018f, .0025f, C(0x00557A69, 1f));
            // Spoiled fish gain two pale blotches on the body.
            if (spoiled) { Circle(x - radiusX * .2f, y + .01f, .011f, C(0x00CED0B7, 1f)); Circle(x + radiusX * .14f, y - .01f, .008f, C(0x00C1C7A7, 1f)); }
        }
    }
}
