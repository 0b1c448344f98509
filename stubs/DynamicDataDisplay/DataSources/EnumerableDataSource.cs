// Stand-in for DynamicDataDisplay's EnumerableDataSource<T> and the IPointDataSource that graphs
// read: a sequence of items and the mappings that turn each item into its x, its y and the values
// of other properties (for a point marker).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
        /// <summary>Each item as its point, its other mapped values set on target first (if any).</summary>
        IEnumerable<Point> GetPoints(DependencyObject target);
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly List<T> items;
        private readonly Dictionary<DependencyProperty, Func<T, object>> mappings = new Dictionary<DependencyProperty, Func<T, object>>();
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        /// <summary>The items are copied, so a graph drawing them is not disturbed by the list growing afterwards.</summary>
        public EnumerableDataSource(IEnumerable data)
        {
            items = data.Cast<T>().ToList();
        }

        public void SetXMapping(Func<T, double> mapping)
        {
            xMapping = mapping;
        }

        public void SetYMapping(Func<T, double> mapping)
        {
            yMapping = mapping;
        }

        public void AddMapping(DependencyProperty property, Func<T, object> mapping)
        {
            mappings[property] = mapping;
        }

        public IEnumerable<Point> GetPoints(DependencyObject target)
        {
            foreach (T item in items)
            {
                if (target != null)
                {
                    foreach (var mapping in mappings)
                    {
                        target.SetValue(mapping.Key, mapping.Value(item));
                    }
                }

                yield return new Point(xMapping(item), yMapping(item));
            }
        }
    }
}
