using System.Drawing;

namespace OBRETIX.WPFApp.Util
{
    public static class ScreenCapture
    {
        /// <summary>
        /// A copy of what the screen shows inside the rectangle, in screen coordinates.
        /// </summary>
        public static Bitmap CaptureScreen(Rectangle area)
        {
            Bitmap bitmap = new Bitmap(area.Width, area.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(area.Location, Point.Empty, area.Size);
            }
            return bitmap;
        }
    }
}
