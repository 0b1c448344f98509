// Stand-in for OxyPlot.Wpf's LineSeries: one line of a Plot, read from ItemsSource with the
// property paths DataFieldX and DataFieldY (OxyPlot.Core's ReflectionPath). A collection that
// reports its changes redraws the plot when it changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace OxyPlot.Wpf
{
    public class LineSeries : FrameworkElement, IPlotPart
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(LineSeries), new PropertyMetadata(null, OnItemsSourceChanged));

        private double strokeThickness = 2;

        Plot IPlotPart.Owner { get; set; }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string DataFieldX { get; set; }

        public string DataFieldY { get; set; }

        public string Title { get; set; }

        public double StrokeThickness
        {
            get { return strokeThickness; }
            set { strokeThickness = value; Redraw(); }
        }

        internal IEnumerable<Point> Points()
        {
            // With either data field unset, this stub draws nothing, whereas OxyPlot then reads
            // each item as a DataPoint or IDataPointProvider.
            if (ItemsSource == null || DataFieldX == null || DataFieldY == null)
            {
                yield break;
            }

            var x = new ReflectionPath(DataFieldX);
            var y = new ReflectionPath(DataFieldY);
            foreach (var item in ItemsSource)
            {
                yield return new Point(Convert.ToDouble(x.GetValue(item)), Convert.ToDouble(y.GetValue(item)));
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var series = (LineSeries)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= series.Items_CollectionChanged;
            }

            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += series.Items_CollectionChanged;
            }

            series.Redraw();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            ((IPlotPart)this).Owner?.InvalidateVisual();
        }
    }
}
