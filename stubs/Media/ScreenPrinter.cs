// Stand-in for Unity's renderer: the screen printed as text lines (UI canvases, world sprites and labels, OnGUI draws).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// What the screen shows, one line per thing drawn, in draw order. Rects and points are screen pixels,
        /// origin bottom-left (as Input.mousePosition and `tap X Y`), rounded:
        ///   text "Play" at (x, y, w, h)                 a visible UI text
        ///   button Play "Play" at (x, y, w, h) [disabled] a button, its label from a text under it
        ///   image Background at (x, y, w, h)            any other visible UI graphic
        ///   sprite Tile at (x, y) / label "3" at (x, y) world sprites and TextMeshPro labels (Camera.main)
        ///   gui texture Logo at (x, y, w, h) alpha 0.50 what OnGUI drew this frame
        /// Canvases go by sorting order, then world objects by sorting order, then the OnGUI draws.
        /// Things that are inactive, disabled, fully transparent, or outside the screen or their masks are left out.
        /// </summary>
        public static string ScreenText() => ScreenPrinter.Text();
    }

    /// <summary>Builds the lines of Host.ScreenText.</summary>
    internal static class ScreenPrinter
    {
        internal static string Text()
        {
            var lines = new List<string>();
            var screen = new Rect(0f, 0f, Screen.width, Screen.height);

            var canvases = Canvas.RootCanvases;
            var labels = new HashSet<TMP_Text>();
            foreach (Canvas c in canvases) PrintTree(c.transform, 1f, screen, lines, labels);

            Camera cam = Camera.main;
            if (cam != null)
            {
                var world = new List<(int order, string line)>();
                foreach (GameObject go in Host.Objects)
                {
                    if (!go.activeInHierarchy) continue;
                    foreach (Component comp in go.components)
                    {
                        if (comp is SpriteRenderer sr && sr.IsAlive && sr.enabled && sr.sprite != null && sr.color.a > 0f)
                        {
                            Bounds b = sr.bounds;
                            if (!OnScreen(cam, b.min, b.max, screen)) continue;
                            world.Add((sr.sortingOrder, $"sprite {go.name} at {Point(cam, go.transform.position)}"));
                        }
                        else if (comp is TextMeshPro tmp && tmp.IsAlive && tmp.enabled && tmp.color.a > 0f && Canvas.Nearest(go.transform) == null)
                        {
                            string s = Shown(tmp);
                            if (s.Length == 0 || !OnScreen(cam, go.transform.position, go.transform.position, screen)) continue;
                            world.Add((tmp.sortingOrder, $"label \"{s}\" at {Point(cam, go.transform.position)}"));
                        }
                    }
                }
                lines.AddRange(world.OrderBy(w => w.order).Select(w => w.line));
            }

            foreach (GUI.Draw d in GUI.draws.OrderByDescending(d => d.depth))
            {
                Rect r = d.rect;
                string n = d.texture == null ? "(destroyed)" : d.texture.name == "" ? "(unnamed)" : d.texture.name;
                var bottomUp = new Rect(r.x, Screen.height - r.y - r.height, r.width, r.height);
                lines.Add($"gui texture {n} at {RectText(bottomUp)} alpha {d.alpha.ToString("0.00", CultureInfo.InvariantCulture)}");
            }
            return string.Join("\n", lines);
        }

        /// <summary>Depth-first over a canvas's hierarchy, with CanvasGroup alpha and mask clipping carried down.</summary>
        static void PrintTree(Transform t, float alpha, Rect clip, List<string> lines, HashSet<TMP_Text> labels)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            Canvas own = go.GetComponent<Canvas>();
            if (own != null && !own.enabled) return;
            foreach (CanvasGroup g in go.components.OfType<CanvasGroup>())
                if (g.IsAlive && g.enabled) alpha *= g.alpha;
            if (alpha <= 0f) return;

            Rect? area = ScreenRect(t);
            bool inside = area != null && Overlaps(area.Value, clip);
            Graphic graphic = go.GetComponent<Graphic>();
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                TMP_Text label = go.GetComponentsInChildren<TMP_Text>().FirstOrDefault(x => x.enabled && !(x is TextMeshPro));
                if (label != null) labels.Add(label);
                if (inside)
                {
                    string text = label != null && Shown(label).Length > 0 ? $" \"{Shown(label)}\"" : "";
                    lines.Add($"button {go.name}{text} at {RectText(area.Value)}{(button.IsInteractable() ? "" : " [disabled]")}");
                }
            }
            else if (graphic != null && graphic.enabled && inside && graphic.color.a * alpha > 0f && !HiddenMask(go))
            {
                if (graphic is TMP_Text tmp)
                {
                    string s = Shown(tmp);
                    if (s.Length > 0 && !(tmp is TextMeshPro) && !labels.Contains(tmp)) lines.Add($"text \"{s}\" at {RectText(area.Value)}");
                }
                else lines.Add($"image {go.name} at {RectText(area.Value)}");
            }

            if (area != null && Clips(go))
            {
                Rect a = area.Value;
                if (!Overlaps(a, clip)) return;
                clip = Rect.MinMaxRect(Mathf.Max(a.xMin, clip.xMin), Mathf.Max(a.yMin, clip.yMin), Mathf.Min(a.xMax, clip.xMax), Mathf.Min(a.yMax, clip.yMax));
            }
            foreach (Transform child in t.children.ToList()) PrintTree(child, alpha, clip, lines, labels);
        }

        /// <summary>A Mask that hides its own graphic (showMaskGraphic off) draws nothing itself.</summary>
        static bool HiddenMask(GameObject go)
        {
            Mask m = go.GetComponent<Mask>();
            return m != null && m.enabled && !m.showMaskGraphic;
        }

        static bool Clips(GameObject go)
        {
            RectMask2D r = go.GetComponent<RectMask2D>();
            Mask m = go.GetComponent<Mask>();
            return (r != null && r.enabled) || (m != null && m.enabled);
        }

        /// <summary>Screen rect of a RectTransform: its world corners (overlay canvases: world units are screen pixels).</summary>
        static Rect? ScreenRect(Transform t)
        {
            if (!(t is RectTransform rt)) return null;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (Vector3 p in corners)
            {
                xMin = Mathf.Min(xMin, p.x); yMin = Mathf.Min(yMin, p.y);
                xMax = Mathf.Max(xMax, p.x); yMax = Mathf.Max(yMax, p.y);
            }
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        static bool OnScreen(Camera cam, Vector3 min, Vector3 max, Rect screen)
        {
            Vector3 a = cam.WorldToScreenPoint(min), b = cam.WorldToScreenPoint(max);
            return Overlaps(Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)), screen);
        }

        /// <summary>Some of a overlaps b (a zero-size a counts when it lies inside b).</summary>
        static bool Overlaps(Rect a, Rect b) => a.xMax > b.xMin && a.xMin < b.xMax && a.yMax > b.yMin && a.yMin < b.yMax
            || (a.width == 0f || a.height == 0f) && a.xMax >= b.xMin && a.xMin <= b.xMax && a.yMax >= b.yMin && a.yMin <= b.yMax;

        static string Shown(TMP_Text t) => t.GetParsedText().Replace("\r", "").Replace("\n", "\\n");

        static string RectText(Rect r) =>
            $"({Mathf.RoundToInt(r.x)}, {Mathf.RoundToInt(r.y)}, {Mathf.RoundToInt(r.width)}, {Mathf.RoundToInt(r.height)})";

        static string Point(Camera cam, Vector3 world)
        {
            Vector3 p = cam.WorldToScreenPoint(world);
            return $"({Mathf.RoundToInt(p.x)}, {Mathf.RoundToInt(p.y)})";
        }
    }
}
