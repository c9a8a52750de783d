/*
 * Declares a hatch record holding an integer style, a spacing, one outer boundary and any number
 * of hole outlines.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelvoVex.App.Controls
{
    public sealed partial class DxfView : FrameworkElement
    {
        // Computed-surface statistics.
        public readonly partial record struct SurfaceStats;

        private sealed class HatchRec
        {
            public int Style;
            public double Spacing;
            /// <summary>
            /// Both lists start empty, so points can be added at once without a null check.
            /// </summary>
            public List<Point> Boundary = new List<Point>();
            public List<List<Point>> Holes = new List<List<Point>>();
        }
    }
}
