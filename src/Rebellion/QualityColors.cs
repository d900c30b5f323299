/*
 * Extension methods that map ItemQuality to one of four fixed hex colors, either as a Unity Color
 * or as the hex string itself; any other quality gets the white entry.
 */
using UnityEngine;

namespace Rebellion
{  
    public static class QualityColors
    {
        private const string WhiteHex = "#F8FAFF";//白色
        private const string GreenHex = "#8CD790";//绿色
        private const string BlueHex = "#84B1ED";//蓝色
        private const string PurpleHex = "#9055A2";//紫色

        /// <summary>
        /// The hex string is parsed with ColorUtility.TryParseHtmlString on every call, and its
        /// success result is ignored.
        /// </summary>
        public static Color ToColor(this ItemQuality quality)
        {
            Color color;
            switch (quality)
            {
                case ItemQuality.white:
                    ColorUtility.TryParseHtmlString(WhiteHex, out color);
                    return color;
                case ItemQuality.green:
                    ColorUtility.TryParseHtmlString(GreenHex, out color);
                    return color;
                case ItemQuality.blue:
                    ColorUtility.TryParseHtmlString(BlueHex, out color);
                    return color;
                case ItemQuality.purple:
                    ColorUtility.TryParseHtmlString(PurpleHex, out color);
                    return color;
                // Unlisted qualities fall back to white, so a color is always returned.
                default:
                    ColorUtility.TryParseHtmlString(WhiteHex, out color);
                    return color;
            }
        }

        /// <summary>
        /// Returns the same constants that ToColor parses, so the string and the Color form always
        /// agree.
        /// </summary>
        public static string ToHexCode(this ItemQuality quality)
        {
            switch (quality)
            {
                case ItemQuality.white:
                    return WhiteHex;
                case ItemQuality.green:
                    return GreenHex;
                case ItemQuality.blue:
                    return BlueHex;
                case ItemQuality.purple:
                    return PurpleHex;
                default:
                    return WhiteHex;
            }
        }
    }
}
