/*
 * Stores a window's height, width, top and left as doubles. Each public property reads and writes
 * a private auto-property of the same lowercase name.
 */
using System;
namespace OBRETIX.Core.TO
{
    /// <summary>
    /// Marked serializable. The only constructor takes all four values, so every instance is
    /// created with the full position and size.
    /// </summary>
    [Serializable()]
    public class WindowPosition
    {
        private double height { get; set; }

        public double Height
        {
            get { return height; }
            set { height = value; }
        }

        private double width { get; set; }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

        private double top { get; set; }

        public double Top
        {
            get { return top; }
            set { top = value; }
        }

        private double left { get; set; }

        public double Left
        {
            get { return left; }
            set { left = value; }
        }

        public WindowPosition(double height, double width, double top, double left)
        {
            this.height = height;
            this.width = width;
            this.top = top;
            this.left = left;
        }
    }
}
