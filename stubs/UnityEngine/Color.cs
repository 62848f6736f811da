// Stand-in for UnityEngine.Color (Unity engine): RGBA float colour with Unity's operators, presets and HSV conversion.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>, IFormattable
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
        public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
        public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
        public static Color gray { get { return new Color(.5f, .5f, .5f, 1f); } }
        public static Color grey { get { return new Color(.5f, .5f, .5f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        public Color linear { get { return new Color(ToLinear(r), ToLinear(g), ToLinear(b), a); } }
        static float ToLinear(float c) { return c <= 0.04045f ? c / 12.92f : Mathf.Pow((c + 0.055f) / 1.055f, 2.4f); }
        /// <summary>
        /// Nothing here calls ToGamma, because Unity's Color.gamma property, the reverse of linear,
        /// is not part of this stub.
        /// </summary>
        static float ToGamma(float c) { return c <= 0.0031308f ? c * 12.92f : 1.055f * Mathf.Pow(c, 1f / 2.4f) - 0.055f; }

        public float this[int index]
        {
            get
            {
                switch (index) { case 0: return r; case 1: return g; case 2: return b; case 3: return a; default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!"); }
            }
            set
            {
                switch (index) { case 0: r = value; break; case 1: g = value; break; case 2: b = value; break; case 3: a = value; break; default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!"); }
            }
        }

        public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
        public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
        public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
        public static Color operator *(float b, Color a) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
        public static Color operator /(Color a, float b) { return new Color(a.r / b, a.g / b, a.b / b, a.a / b); }
        public static bool operator ==(Color lhs, Color rhs) { return (Vector4)lhs == (Vector4)rhs; }
        public static bool operator !=(Color lhs, Color rhs) { return !(lhs == rhs); }
        public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
        public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return LerpUnclamped(a, b, t);
        }
        public static Color LerpUnclamped(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        /// <summary>
        /// Unity's public RGBToHSV picks the largest channel and passes it, with an offset, to this
        /// helper. That method has no counterpart in this stub, so nothing here calls the helper.
        /// </summary>
        static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H, out float S, out float V)
        {
            V = dominantcolor;
            if (V != 0f)
            {
                float small = colorone > colortwo ? colortwo : colorone;
                float diff = V - small;
                if (diff != 0f)
                {
                    S = diff / V;
                    H = offset + ((colorone - colortwo) / diff);
                }
                else
                {
                    S = 0f;
                    H = offset + (colorone - colortwo);
                }
                H /= 6f;
                if (H < 0f) H += 1.0f;
            }
            else
            {
                S = 0f;
                H = 0f;
            }
        }
        public static Color HSVToRGB(float H, float S, float V) { return HSVToRGB(H, S, V, true); }
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color retval = white;
            if (S == 0f)
            {
                retval.r = V; retval.g = V; retval.b = V;
            }
            else if (V == 0f)
            {
                retval.r = 0f; retval.g = 0f; retval.b = 0f;
            }
            else
            {
                float t_S = S, t_V = V;
                float h_to_floor = H * 6.0f;
                int temp = (int)Math.Floor(h_to_floor);
                float t = h_to_floor - temp;
                float var_1 = t_V * (1f - t_S);
                float var_2 = t_V * (1f - t_S * t);
                float var_3 = t_V * (1f - t_S * (1f - t));
                switch (temp)
                {
                    case 0: retval.r = t_V; retval.g = var_3; retval.b = var_1; break;
                    case 1: retval.r = var_2; retval.g = t_V; retval.b = var_1; break;
                    case 2: retval.r = var_1; retval.g = t_V; retval.b = var_3; break;
                    case 3: retval.r = var_1; retval.g = var_2; retval.b = t_V; break;
                    case 4: retval.r = var_3; retval.g = var_1; retval.b = t_V; break;
                    case 5: retval.r = t_V; retval.g = var_1; retval.b = var_2; break;
                    case 6: retval.r = t_V; retval.g = var_3; retval.b = var_1; break;
                    case -1: retval.r = t_V; retval.g = var_1; retval.b = var_2; break;
                }
                if (!hdr)
                {
                    retval.r = Mathf.Clamp01(retval.r); retval.g = Mathf.Clamp01(retval.g); retval.b = Mathf.Clamp01(retval.b);
                }
            }
            return retval;
        }

        public override bool Equals(object other) { return other is Color && Equals((Color)other); }
        public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
        public override int GetHashCode() { return ((Vector4)this).GetHashCode(); }
        public override string ToString() { return ToString(null, null); }
        public string ToString(string format) { return ToString(format, null); }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format)) format = "F3";
            if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            return string.Format("RGBA({0}, {1}, {2}, {3})", r.ToString(format, formatProvider), g.ToString(format, formatProvider), b.ToString(format, formatProvider), a.ToString(format, formatProvider));
        }
    }
}
