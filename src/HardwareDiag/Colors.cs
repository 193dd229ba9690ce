/*
 * Defines a fixed set of shared colors as static readonly fields, each built from red, green and
 * blue components once, when the class is first used.
 */
using System.Drawing;

namespace HardwareDiag
{
    internal static class Palette
    {
        /// <summary>
        /// The three-argument FromArgb makes every color fully opaque; these first three are dark,
        /// near-equal tones, and the later ones are brighter.
        /// </summary>
        public static readonly Color BG      = Color.FromArgb(18, 18, 28);
        public static readonly Color Panel   = Color.FromArgb(26, 26, 40);
        public static readonly Color Border  = Color.FromArgb(42, 42, 58);
        public static readonly Color Cyan    = Color.FromArgb(40, 215, 240);
        public static readonly Color Green   = Color.FromArgb(80, 205, 100);
        public static readonly Color Yellow  = Color.FromArgb(255, 195, 50);
        public static readonly Color Red     = Color.FromArgb(255, 79, 75);
        public static readonly Color Blue    = Color.FromArgb(100, 170, 240);
        public static readonly Color Gray    = Color.FromArgb(135, 135, 151);
        public static readonly Color White   = Color.FromArgb(232, 232, 240);
    }
}
