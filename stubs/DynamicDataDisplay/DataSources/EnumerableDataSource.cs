// Stand-in for DynamicDataDisplay's EnumerableDataSource<T>: a sequence of items with the
// mappings that turn each item into its x, its y and the values of other properties (for a point
// marker), kept for the graphs that read the source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class EnumerableDataSource<T>
    {
        private readonly IEnumerable data;
        private readonly Dictionary<DependencyProperty, Func<T, object>> mappings = new Dictionary<DependencyProperty, Func<T, object>>();
        private Func<T, double> xMapping;
        private Func<T, double> yMapping;

        public EnumerableDataSource(IEnumerable data)
        {
            this.data = data;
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
    }
}
