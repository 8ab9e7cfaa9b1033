using UnityEngine;

namespace BelroRel
{
    public static class Colors
    {
        /// <summary>
        /// "RRGGBB", as a rich-text color tag takes it.
        /// </summary>
        public static string RGBToHex(Color color)
        {
            return Byte(color.r) + Byte(color.g) + Byte(color.b);
        }

        static string Byte(float value)
        {
            return ((int)System.Math.Round(value * 255)).ToString("X2");
        }
    }
}
