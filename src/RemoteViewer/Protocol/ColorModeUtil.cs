using System;

namespace RemoteViewer.Protocol
{
    public class ColorModeUtil
    {

        /// <summary>
        /// Returns the string value for ColorMode enum.
        /// </summary>
        /// <returns>String value for ColorMode enum.</returns>
        /// <param name="mode">ColorMode type to be converted to string.</param>
        public static string EnumToString(ColorMode mode)
        {
            switch (mode)
            {
                case ColorMode.GrayScale8Bit: return "8-bit: Grayscale";
                case ColorMode.RGB565: return "16-bit: RGB (5-6-5)";
                case ColorMode.RGB888: return "24-bit: RGB";
                case ColorMode.JPEG: return "JPEG";
            }
            // A mode with no label gets "Unknown" here rather than an exception, unlike
            // BytesPerPixel.
            return "Unknown";
        }


        /// <summary>
        /// Convert an int to ColorMode enum.
        /// </summary>
        /// <returns>ColorMode enum.</returns>
        /// <param name="intMode">Int to be converted to ColorMode.</param>
        public static ColorMode ColorModeFromInt(int intMode)
        {
            switch (intMode)
            {
                case 1: return ColorMode.GrayScale8Bit;
                case 2: return ColorMode.RGB565;
                case 3: return ColorMode.RGB888;
                case 4: return ColorMode.JPEG;
                // Codes outside 1..4, including 0 and negatives, fall back to greyscale instead of
                // failing, so a bad code from the link is read as 1 byte per pixel.
                default: return ColorMode.GrayScale8Bit;
            }
    
        }

        /// <summary>
        /// Used to calculate ImageData.Length
        /// </summary>
        /// <returns>The number of bytes used per pixel.</returns>
        /// <param name="mode">Color mode.</param>
        public static int BytesPerPixel(ColorMode mode)
        {
            switch (mode)
            {
                case ColorMode.GrayScale8Bit: return 1;
                case ColorMode.RGB565: return 2;
                case ColorMode.RGB888: return 3;
                // JPEG counts 3 bytes per pixel, the same as RGB888, so for a 10x10 picture
                // ImageData.Length comes to 300.
                case ColorMode.JPEG: return 3;
                // Only a value outside the four named modes reaches here; ColorModeFromInt never
                // returns one.
                default: throw new ProtocolException(ProtocolError.ProtocolError);
            }
        }
    }
}
