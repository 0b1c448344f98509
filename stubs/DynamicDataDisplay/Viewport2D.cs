// Stand-in for DynamicDataDisplay's Viewport2D: the data rectangle a ChartPlotter shows, the
// bounds of its graphs' points until one is set.
namespace Microsoft.Research.DynamicDataDisplay
{
    public class Viewport2D
    {
        private readonly ChartPlotter plotter;
        private DataRect? visible;

        internal Viewport2D(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        public DataRect Visible
        {
            get { return visible ?? plotter.DataBounds(); }
            set { visible = value; plotter.Refresh(); }
        }
    }
}
