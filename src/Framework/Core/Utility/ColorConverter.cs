using System.Drawing;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Color conversion utility
    /// </summary>
    public static class ColorConverter
    {
        /// <summary>
        /// Converts integer to known color enumeration 
        /// </summary>
        /// <param name="color">Number that represents color value (uint)</param>
        /// <returns></returns>
        public static Color ConvertToColor(uint color)
        {
            uint alpha = color & 0xFF000000;
            // A zero alpha byte is read as fully opaque, so a fully transparent colour cannot be
            // passed in.
            if (alpha == 0)
            {
                alpha = 0xFF000000;
            }
            uint blue = color & 0x000000FF;
            uint green = color & 0x0000FF00;
            uint red = color & 0x00FF0000;

            // Moves the low byte to bits 16-23 and the high colour byte to bits 0-7, swapping the
            // red and blue positions. Example: 0x000000FF becomes 0xFFFF0000, which Color.FromArgb
            // reads as opaque red.
            uint conversionResult = alpha | (blue << 16) | green | (red >> 16);
            return Color.FromArgb((int)conversionResult);
        }
        /// <summary>
        /// Converts <see cref="Color"/> to uint color
        /// </summary>
        /// <param name="color"><see cref="Color"/>color</param>
        /// <returns>color/</returns>
        public static uint ConvertFromColor(Color color)
        {
            uint blue = (uint)color.B;
            uint green = (uint)color.G;
            uint red = (uint)color.R;

            // Alpha is dropped, so the top byte is always zero; ConvertToColor reads that back as
            // opaque.
            uint conversionResult = (blue << 16) | (green << 8) | (red);
            return conversionResult;
        }

        /// <summary>
        /// Converts integer to known color enumeration 
        /// </summary>
        /// <param name="color">Number that represents color value (int)</param>
        /// <returns></returns>
        public static Color ConvertToColor(int color)
        {
            return ColorConverter.ConvertToColor((uint)color);
        }
    }
}
