// Stand-in for DynamicDataDisplay's Viewport2D: the data rectangle a ChartPlotter shows.
namespace Microsoft.Research.DynamicDataDisplay
{
    public class Viewport2D
    {
        private readonly ChartPlotter plotter;
        private DataRect visible = new DataRect(0, 0, 1, 1);

        internal Viewport2D(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        public DataRect Visible
        {
            get { return visible; }
            set { visible = value; plotter.Refresh(); }
        }
    }
}
