// Stand-in for DynamicDataDisplay's MarkerPointsGraph: its Marker drawn at each point of its
// source, from the values the source maps onto the marker.
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class MarkerPointsGraph : PointsGraphBase
    {
        public CandleStickPointMarker Marker { get; set; }

        private protected override void Draw(DrawingContext drawingContext, Func<Point, Point> toScreen)
        {
            foreach (Point point in DataSource.GetPoints(Marker))
            {
                Marker.Render(drawingContext, point, toScreen);
            }
        }
    }
}
