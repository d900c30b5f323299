/*
 * Stores two editor colors, for the tilemap collider and the grid, in PlayerPrefs by packing each
 * one into a single int. When a key is missing, a packed default is read back instead, and the two
 * helpers convert in both directions.
 */
using UnityEngine;

namespace CreativeSpore.SuperTilemapEditor
{
    public static class EditorColorPrefs
    {
        public static Color TilemapColliderColor
        {
            get { return IntToColor(PlayerPrefs.GetInt("STE_TilemapColliderColor", ColorToInt(new Color32(0, 255, 0, 160)))); }
            set { PlayerPrefs.SetInt("STE_TilemapColliderColor", ColorToInt(value)); }
        }

        public static Color TilemapGridColor
        {
            get { return IntToColor(PlayerPrefs.GetInt("STE_TilemapGridColor", ColorToInt(new Color32(255, 255, 255, 60)))); }
            set { PlayerPrefs.SetInt("STE_TilemapGridColor", ColorToInt(value)); }
        }

        /// <summary>
        /// Puts r, g, b and a into the int's bytes from high to low, so (0,255,0,160) becomes
        /// 0x00FF00A0; a red value of 128 or more makes the int negative.
        /// </summary>
        public static int ColorToInt(Color32 color)
        {
            return (color.r << 24 | color.g << 16 | color.b << 8 | color.a);
        }

        /// <summary>
        /// The mask after each shift drops the sign bits that the right shift copies in for
        /// negative values, so a packed color unpacks to the same bytes.
        /// </summary>
        public static Color32 IntToColor(int color)
        {
            return new Color32
            (
                (byte)((color >> 24) & 255),
                (byte)((color >> 16) & 255),
                (byte)((color >> 8) & 255),
                (byte)(color & 255)
            );
        }
    }
}
