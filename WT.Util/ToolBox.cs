using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace WT.Util
{
    /// <summary>
    /// Walks the visual tree for the windows' click handlers.
    /// </summary>
    public static class ToolBox
    {
        /// <summary>
        /// The nearest ancestor of the given type, starting with the element itself; null when there
        /// is none.
        /// </summary>
        public static DependencyObject GetVisualParentByType(this DependencyObject element, Type type)
        {
            while (element != null && !type.IsInstanceOfType(element))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element;
        }

        /// <summary>
        /// The first descendant of type T, depth first; null when there is none.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The first descendant of type T with the given name; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : FrameworkElement
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child is T element && element.Name == childName ? element : FindChild<T>(child, childName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The cell of the row in the given column, or null while the row's cells are not generated.
        /// </summary>
        public static DataGridCell GetCell(this DataGrid grid, DataGridRow row, int column)
        {
            DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
            return presenter?.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
        }
    }
}
