// Stand-in for Unity's Color: an RGBA float colour with Unity's operators, Lerp and HSV conversion.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color gray => new Color(.5f, .5f, .5f, 1f);

        /// <summary>Blend a→b with t clamped to [0,1], all four channels.</summary>
        public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));

        /// <summary>
        /// This is internal here, whereas Unity's Color.LerpUnclamped is public.
        /// </summary>
        internal static Color LerpUnclamped(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        /// <summary>Hue, saturation and value, each in [0,1].</summary>
        public static void RGBToHSV(Color rgb, out float H, out float S, out float V)
        {
            float max = Math.Max(rgb.r, Math.Max(rgb.g, rgb.b));
            float min = Math.Min(rgb.r, Math.Min(rgb.g, rgb.b));
            float delta = max - min;
            V = max;
            if (delta <= 0f || max <= 0f)
            {
                H = 0f;
                S = 0f;
                return;
            }
            S = delta / max;
            float h;
            if (rgb.r >= max) h = (rgb.g - rgb.b) / delta;
            else if (rgb.g >= max) h = 2f + (rgb.b - rgb.r) / delta;
            else h = 4f + (rgb.r - rgb.g) / delta;
            h /= 6f;
            if (h < 0f) h += 1f;
            H = h;
        }

        /// <summary>Opaque colour from hue/saturation/value.</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            Color c = white;
            if (S == 0f)
            {
                c.r = c.g = c.b = V;
            }
            else if (V == 0f)
            {
                c.r = c.g = c.b = 0f;
            }
            else
            {
                float h = (H - (float)Math.Floor(H)) * 6f;
                int sector = (int)Math.Floor(h);
                float f = h - sector;
                float p = V * (1f - S);
                float q = V * (1f - S * f);
                float t = V * (1f - S * (1f - f));
                switch (sector)
                {
                    case 0: c.r = V; c.g = t; c.b = p; break;
                    case 1: c.r = q; c.g = V; c.b = p; break;
                    case 2: c.r = p; c.g = V; c.b = t; break;
                    case 3: c.r = p; c.g = q; c.b = V; break;
                    case 4: c.r = t; c.g = p; c.b = V; break;
                    default: c.r = V; c.g = p; c.b = q; break;
                }
            }
            return c;
        }

        /// <summary>
        /// This is the only arithmetic operator here; Unity's Color also has addition, subtraction,
        /// and multiplication and division by a float.
        /// </summary>
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);

        /// <summary>Exact channel-by-channel equality.</summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        /// <summary>
        /// Both equality operators compare every channel exactly here, unlike Unity, which compares
        /// the colours as Vector4 values and treats nearly equal channels as equal.
        /// </summary>
        public static bool operator !=(Color x, Color y) => !(x == y);

        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
        }
    }
}
