using Microsoft.Xna.Framework;

namespace SequencerAndroid
{
    /// <summary>
    /// Screen size and the conversions between the 800 × 480 reference layout and screen pixels.
    /// Layout space is the screen turned a quarter turn: layout X = (height - y) * 480 / height,
    /// layout Y = x * 800 / width.
    /// </summary>
    public static class Tools
    {
        #region Properties

        public static int DisplayWidth { get; set; }

        public static int DisplayHeight { get; set; }

        public static float WidthScale
        {
            get { return DisplayWidth / 800f; }
        }

        #endregion

        public static int RelToAbsW(double fraction)
        {
            return (int)(fraction * DisplayWidth);
        }

        public static int RelToAbsH(double fraction)
        {
            return (int)(fraction * DisplayHeight);
        }

        /// <summary>
        /// Maps a layout rectangle back to screen pixels: its layout Y run becomes the screen X run,
        /// and its layout X run, flipped, the screen Y run.
        /// </summary>
        public static Rectangle TranslateRectangle(Rectangle layout)
        {
            int x = RelToAbsW(layout.Y / 800.0);
            int y = DisplayHeight - RelToAbsH((layout.X + layout.Width) / 480.0);
            return new Rectangle(x, y, RelToAbsW(layout.Height / 800.0), RelToAbsH(layout.Width / 480.0));
        }
    }
}
