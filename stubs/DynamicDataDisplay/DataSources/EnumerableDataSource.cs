// Stand-in for DynamicDataDisplay's EnumerableDataSource<T>: a sequence of items and the mappings
// that turn each item into its x, its y and the values of other properties (for a point marker).
// No graph of the stand-in reads a source, so the items and mappings are not kept.
using System;
using System.Collections;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class EnumerableDataSource<T>
    {
        public EnumerableDataSource(IEnumerable data)
        {
        }

        public void SetXMapping(Func<T, double> mapping)
        {
        }

        public void SetYMapping(Func<T, double> mapping)
        {
        }

        public void AddMapping(DependencyProperty property, Func<T, object> mapping)
        {
        }
    }
}
