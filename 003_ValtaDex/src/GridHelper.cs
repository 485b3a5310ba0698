/*
 * Walks up the WPF visual tree to find the nearest element of a given type.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace ValtaDex
{
    public static class GridHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DependencyObject GetVisualParentByType(DependencyObject startObject, Type type)
        {
            // The start object is tested first, so it is returned when it already matches;
            // reaching the root without a match yields null.
            DependencyObject parent = startObject;
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
    }
}
