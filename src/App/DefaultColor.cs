/*
 * Holds a fixed palette as static Color fields, each built with FromArgb from red, green and blue
 * bytes, so alpha is always 255. The fields are public and not readonly, so any code can replace
 * an entry for the rest of the run, and every reader then sees the new color.
 */
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;

namespace App
{
    class DefaultColor
    {
        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public DefaultColor() { }
        /// <summary>
        /// color01 to color24 give 24 entries, the count stored in CommDefine.COLOR_DEFAULT_NUM.
        /// </summary>
        public static Color color01 = System.Drawing.Color.FromArgb(0x8C, 0x00, 0x00);
        public static Color color02 = System.Drawing.Color.FromArgb(0xC6, 0x01, 0x0B);
        public static Color color03 = System.Drawing.Color.FromArgb(0xFE, 0x00, 0x00);
        public static Color color04 = System.Drawing.Color.FromArgb(0xF8, 0x56, 0x01);
        public static Color color05 = System.Drawing.Color.FromArgb(0xFC, 0x87, 0x20);
        public static Color color06 = System.Drawing.Color.FromArgb(0xFA, 0xD5, 0x2E);
        public static Color color07 = System.Drawing.Color.FromArgb(0xFF, 0xFF, 0x01);
        public static Color color08 = System.Drawing.Color.FromArgb(0x98, 0xFF, 0x02);
        public static Color color09 = System.Drawing.Color.FromArgb(0x00, 0xFB, 0x30);
        public static Color color10 = System.Drawing.Color.FromArgb(0x10, 0x82, 0x10);
        public static Color color11 = System.Drawing.Color.FromArgb(0x8C, 0x8C, 0x8C);
        public static Color color12 = System.Drawing.Color.FromArgb(0x45, 0x45, 0x51);
        public static Color color13 = System.Drawing.Color.FromArgb(0x3F, 0x2D, 0x90);
        public static Color color14 = System.Drawing.Color.FromArgb(0x80, 0x31, 0x8D);
        public static Color color15 = System.Drawing.Color.FromArgb(0x96, 0x00, 0xFF);
        public static Color color16 = System.Drawing.Color.FromArgb(0xFF, 0x00, 0xFF);
        public static Color color17 = System.Drawing.Color.FromArgb(0xFF, 0x31, 0x93);
        public static Color color18 = System.Drawing.Color.FromArgb(0xFA, 0xC9, 0xF8);
        public static Color color19 = System.Drawing.Color.FromArgb(0x09, 0x00, 0x94);
        public static Color color20 = System.Drawing.Color.FromArgb(0x00, 0x01, 0xFC);
        public static Color color21 = System.Drawing.Color.FromArgb(0x1C, 0x90, 0xFF);
        public static Color color22 = System.Drawing.Color.FromArgb(0x01, 0xFF, 0xFF);
        public static Color color23 = System.Drawing.Color.FromArgb(0xD1, 0xD1, 0xD3);
        public static Color color24 = System.Drawing.Color.FromArgb(0xFF, 0xFF, 0xFF);
        /// <summary>
        /// color25 has the same red, green and blue bytes as color02 and lies past the 24 counted
        /// entries.
        /// </summary>
        public static Color color25 = System.Drawing.Color.FromArgb(0xC6, 0x01, 0x0B);
        /// <summary>
        /// Kept apart from the numbered entries, with every channel at 0.
        /// </summary>
        public static Color colorDisable = System.Drawing.Color.FromArgb(0x00, 0x00, 0x00);
    }
}
