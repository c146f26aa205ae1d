/*
 * Adds a Grid extension that collects the children placed in one cell.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;

namespace SeltaVo.Utils
{
    public static class GridExtensions
    {
        /// <summary>
        /// x is matched to the column and y to the row; only a child's start cell counts, so a
        /// spanning child is found only at its origin, and no match gives an empty list.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetXYChild(this Grid instance, int x, int y)
        {
            if (null == instance) throw new ArgumentNullException("instance");
            var list = new List<FrameworkElement>();
            foreach (FrameworkElement child in instance.Children)
            {
                if (Grid.GetRow(child) == y && Grid.GetColumn(child) == x)
                {
                    list.Add(child);
                }
            }
            return list;
        }
    }
}
