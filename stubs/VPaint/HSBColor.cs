// Stand-in for VPaint's HSBColor (Valkyrie.VPaint): a colour as hue, saturation, brightness and
// alpha (each 0..1), converted from and back to an RGB Color.
using UnityEngine;

namespace Valkyrie.VPaint
{
    public struct HSBColor
    {
        public float h;
        public float s;
        public float b;
        public float a;

        public HSBColor(Color color)
        {
            float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
            float delta = max - min;

            h = 0f;
            if (delta > 0f)
            {
                if (max == color.r) h = (color.g - color.b) / delta;
                else if (max == color.g) h = 2f + (color.b - color.r) / delta;
                else h = 4f + (color.r - color.g) / delta;
                h /= 6f;
                if (h < 0f) h += 1f;
            }
            s = max > 0f ? delta / max : 0f;
            b = max;
            a = color.a;
        }

        /// The RGB colour; saturation and brightness are clamped to 0..1 first.
        public Color ToColor()
        {
            float value = Mathf.Clamp01(b);
            float chroma = value * Mathf.Clamp01(s);
            float sector = Mathf.Repeat(h, 1f) * 6f;
            float x = chroma * (1f - Mathf.Abs(sector % 2f - 1f));
            float m = value - chroma;

            float r, g, bl;
            if (sector < 1f) { r = chroma; g = x; bl = 0f; }
            else if (sector < 2f) { r = x; g = chroma; bl = 0f; }
            else if (sector < 3f) { r = 0f; g = chroma; bl = x; }
            else if (sector < 4f) { r = 0f; g = x; bl = chroma; }
            else if (sector < 5f) { r = x; g = 0f; bl = chroma; }
            else { r = chroma; g = 0f; bl = x; }

            return new Color(r + m, g + m, bl + m, a);
        }
    }
}
