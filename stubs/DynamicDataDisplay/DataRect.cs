// Stand-in for DynamicDataDisplay's DataRect: a rectangle in data units, from its lower-left
// corner.
namespace Microsoft.Research.DynamicDataDisplay
{
    public struct DataRect
    {
        public DataRect(double xMin, double yMin, double width, double height)
        {
            XMin = xMin;
            YMin = yMin;
            Width = width;
            Height = height;
        }

        internal double XMin { get; }

        internal double YMin { get; }

        internal double Width { get; }

        internal double Height { get; }
    }
}
