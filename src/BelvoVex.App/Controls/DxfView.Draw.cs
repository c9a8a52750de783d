/*
 * Draws point markers in screen space and turns drawing entities into lists of world-space
 * polylines. Lines, polylines, circles, arcs, dimensions and images all become plain point arrays;
 * other entity types yield nothing. Dimensions are built by DimGeometry, which is used both for
 * display through PolysOf and for saving through ModelToSave, so a saved file shows the same
 * leaders, arrows and text as the screen. Arcs are sampled in steps of about 5°. SampleArc always
 * sweeps counter-clockwise, while ArcPts takes the shorter way round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelvoVex.Core.Io;
using DrawingImage = BelvoVex.Core.Io.DrawingImage;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    // ---------------------------------------------------------------
    // Markers / polygons
    // ---------------------------------------------------------------
    private void DrawPointMarker(DrawingContext dc, Point s, bool selected = false)
    {
        // Screen-sized markers are a fraction of the smaller viewport side; world-sized markers
        // scale with zoom, so they can shrink to nothing.
        double sz = _ptScreen ? _ptSize * Math.Min(ActualWidth, ActualHeight) : _ptSize * _scale;
        // Only world-sized markers are skipped; screen-sized ones are clamped to 1.5 px on the
        // next line instead.
        if (!_ptScreen && sz < 1) return;                             // too small to see: skip
        if (sz < 1.5) sz = 1.5;
        if (selected)
        {
            // The halo is drawn first so the marker sits on top of it, and it is at least 6 px
            // wide even for tiny markers.
            double h = Math.Max(sz + 3, 6);
            dc.DrawEllipse(_selHighlight, _selPen, s, h, h);
        }
        switch (_ptStyle)
        {
            case PtStyle.Dot:
                dc.DrawEllipse(_ptFill, null!, s, Math.Max(1.5, sz * 0.25), Math.Max(1.5, sz * 0.25));
                break;
            case PtStyle.Cross:
                dc.DrawLine(_pointPen, new(s.X - sz, s.Y), new(s.X + sz, s.Y));
                dc.DrawLine(_pointPen, new(s.X, s.Y - sz), new(s.X, s.Y + sz));
                break;
            case PtStyle.X:
                dc.DrawLine(_pointPen, new(s.X - sz, s.Y - sz), new(s.X + sz, s.Y + sz));
                dc.DrawLine(_pointPen, new(s.X - sz, s.Y + sz), new(s.X + sz, s.Y - sz));
                break;
            case PtStyle.Circle:
                dc.DrawEllipse(null!, _pointPen, s, sz, sz);
                break;
            case PtStyle.CircleDot:
                dc.DrawEllipse(null!, _pointPen, s, sz, sz);
                dc.DrawEllipse(_ptFill, null!, s, Math.Max(1.5, sz * 0.2), Math.Max(1.5, sz * 0.2));
                break;
            case PtStyle.CirclePlus:
                dc.DrawEllipse(null!, _pointPen, s, sz, sz);
                dc.DrawLine(_pointPen, new(s.X - sz, s.Y), new(s.X + sz, s.Y));
                dc.DrawLine(_pointPen, new(s.X, s.Y - sz), new(s.X, s.Y + sz));
                break;
            case PtStyle.Square:
                dc.DrawRectangle(null!, _pointPen, new Rect(s.X - sz, s.Y - sz, 2 * sz, 2 * sz));
                break;
        }
    }
    /// <summary>
    /// Each yielded array is one open stroke in world coordinates; a caller connects consecutive
    /// points only.
    /// </summary>
    private static IEnumerable<Point[]> PolysOf(DrawingEntity e)
    {
        switch (e)
        {
            case DrawingLine l:
                yield return new[] { P(l.Start), P(l.End) };
                yield break;
            case DrawingPolyline pl:
                // A polyline with fewer than two vertices has no segment, so it yields nothing at
                // all.
                if (pl.Vertices.Count < 2) yield break;
                var pts = pl.Vertices.Select(P).ToList();
                // Closing is done by repeating the first vertex, and only with at least three
                // points, since a closed two-point polyline would just retrace its one segment.
                if (pl.Closed && pts.Count > 2) pts.Add(pts[0]);
                yield return pts.ToArray();
                yield break;
            case DrawingCircle c:
                yield return SampleArc(c.Center.X, c.Center.Y, c.Radius, 0, 360);
                yield break;
            case DrawingArc a:
                yield return SampleArc(a.Center.X, a.Center.Y, a.Radius, a.StartAngleDeg, a.EndAngleDeg);
                yield break;
            case DrawingDimension dim:
                foreach (var s in DimGeometry(dim, out _, out _)) yield return s;
                yield break;
            case DrawingImage im:
                // The image frame is a closed five-point outline, with the first corner repeated.
                yield return new[] { new Point(im.Position.X, im.Position.Y),
                                     new Point(im.Position.X + im.Width, im.Position.Y),
                                     new Point(im.Position.X + im.Width, im.Position.Y + im.Height),
                                     new Point(im.Position.X, im.Position.Y + im.Height),
                                     new Point(im.Position.X, im.Position.Y) };
                yield break;
        }
    }

    /// <summary>
    /// Angles are in degrees. If the end is not past the start, one full turn is added, so equal
    /// angles give a whole circle. For example, a 90° sweep gives 18 segments and 19 points, and 0
    /// to 360 gives 72 segments.
    /// </summary>
    private static Point[] SampleArc(double cx, double cy, double r, double startDeg, double endDeg)
    {
        double a1 = startDeg * Math.PI / 180, a2 = endDeg * Math.PI / 180;
        if (a2 <= a1) a2 += 2 * Math.PI;
        // At least 6 segments are used, so very short arcs still look curved.
        int n = Math.Max(6, (int)((a2 - a1) / (Math.PI / 36)));     // ~5° steps
        var arr = new Point[n + 1];
        for (int i = 0; i <= n; i++)
        {
            double a = a1 + (a2 - a1) * i / n;
            arr[i] = new Point(cx + r * Math.Cos(a), cy + r * Math.Sin(a));
        }
        return arr;
    }

    // ---------------------------------------------------------------
    // Dimensions
    // ---------------------------------------------------------------
    /// <summary>Build a dimension's leader lines / arcs, and its measurement text + the text
    /// anchor.</summary>
    private static List<Point[]> DimGeometry(DrawingDimension d, out Point textPos, out string text)
    {
        var segs = new List<Point[]>();
        // When no arrow size is set, 0.8 of the text height is used, with a tiny floor so the
        // arrow never has zero length.
        double arrow = d.ArrowSize > 0 ? d.ArrowSize : Math.Max(d.TextHeight * 0.8, 1e-6);
        switch (d.Kind)
        {
            case DimKind.Angular:
            {
                // P1 is the vertex and P2 and P3 are points on the two rays.
                var v = P(d.P1); var a1 = P(d.P2); var a2 = P(d.P3);
                double rr = Math.Min(Dist(v, a1), Dist(v, a2));
                // If a ray point coincides with the vertex, radius 1 is used before the 0.7
                // factor, so the arc never collapses.
                if (rr < 1e-6) rr = 1;
                rr *= 0.7;
                double s1 = Math.Atan2(a1.Y - v.Y, a1.X - v.X), s2 = Math.Atan2(a2.Y - v.Y, a2.X - v.X);
                // The ray lines run 15% past the arc, so the arc ends inside them.
                segs.Add(new[] { v, Add(v, Scale(Unit(Sub(a1, v)), rr * 1.15)) });
                segs.Add(new[] { v, Add(v, Scale(Unit(Sub(a2, v)), rr * 1.15)) });
                segs.Add(ArcPts(v, rr, s1, s2));
                // The sweep is wrapped into ±180°, so the label shows the smaller angle, the same
                // way ArcPts draws it. For example, rays at 10° and 350° give 20°, not 340°.
                double dA = s2 - s1; while (dA > Math.PI) dA -= 2 * Math.PI; while (dA < -Math.PI) dA += 2 * Math.PI;
                double mid = s1 + dA / 2;
                textPos = new(v.X + Math.Cos(mid) * rr * 0.6, v.Y + Math.Sin(mid) * rr * 0.6);
                text = Fmt1(Math.Abs(dA) * 180 / Math.PI) + "°";
                break;
            }
            case DimKind.Radius:
            {
                var c = P(d.P1); var e = P(d.P2);
                segs.Add(new[] { c, e });
                // The arrow tip is at the edge point and its barbs point back toward the centre.
                AddArrow(segs, e, Unit(Sub(c, e)), arrow);
                textPos = Mid(c, e);
                text = "R " + FmtN(Dist(c, e), d.Decimals);
                break;
            }
            default:                                                  // aligned / linear
            {
                var e1 = P(d.P1); var e2 = P(d.P2); var dl = P(d.P3);
                Point f1, f2; double measured;
                Point n0;                                             // direction perpendicular to feature dir
                if (d.Kind == DimKind.Aligned)
                {
                    // n is the left-hand normal of e1→e2, and off is P3's signed distance along
                    // it, so the dimension line runs parallel to the feature through P3.
                    var u = Unit(Sub(e2, e1)); var n = new Point(-u.Y, u.X);
                    double off = Dot(Sub(dl, e1), n);
                    f1 = Add(e1, Scale(n, off)); f2 = Add(e2, Scale(n, off));
                    measured = Dist(e1, e2); n0 = n;
                }
                else
                {
                    double mx = (e1.X + e2.X) / 2, my = (e1.Y + e2.Y) / 2;
                    // The axis is picked by where P3 lies. For example, with e1 (0,0), e2 (10,2)
                    // and P3 (5,5), the midpoint is (5,1) and the vertical offset 4 beats the
                    // horizontal offset 0. That gives a horizontal line at y=5 that measures 10.
                    if (Math.Abs(dl.Y - my) >= Math.Abs(dl.X - mx))
                    { f1 = new(e1.X, dl.Y); f2 = new(e2.X, dl.Y); measured = Math.Abs(e2.X - e1.X); n0 = new(0, dl.Y >= my ? 1 : -1); }
                    else
                    { f1 = new(dl.X, e1.Y); f2 = new(dl.X, e2.Y); measured = Math.Abs(e2.Y - e1.Y); n0 = new(dl.X >= mx ? 1 : -1, 0); }
                }
                // Two extension lines join each feature point to its foot, and then the dimension
                // line joins the feet.
                segs.Add(new[] { e1, f1 }); segs.Add(new[] { e2, f2 }); segs.Add(new[] { f1, f2 });
                var along = Unit(Sub(f2, f1));
                // Both arrows point outward from their feet, with their barbs toward the other
                // end.
                AddArrow(segs, f1, along, arrow);
                AddArrow(segs, f2, Scale(along, -1), arrow);
                // The text sits 0.6 text heights off the dimension line, on P3's side.
                textPos = Add(Mid(f1, f2), Scale(n0, d.TextHeight * 0.6));
                text = FmtN(measured, d.Decimals);
                break;
            }
        }
        // A non-empty override replaces the measured text, but the geometry is still built from
        // the points.
        if (!string.IsNullOrEmpty(d.Override)) text = d.Override!;
        return segs;
    }

    /// <summary>The drawing to save: a copy in which each dimension stands as its lines and measured
    /// text (<see cref="DimGeometry"/>), which no reader here, nor any CAD program, loses; the drawing
    /// on screen keeps its dimensions.</summary>
    public DrawingModel ModelToSave()
    {
        var m = new DrawingModel();
        m.Layers.UnionWith(_model.Layers);
        foreach (var (layer, c) in _model.LayerColors) m.LayerColors[layer] = c;
        m.Surfaces.AddRange(_model.Surfaces);
        foreach (var e in _model.AllEntities())
        {
            // Non-dimension entities go into the new model as they are, without being exploded.
            if (e is not DrawingDimension d) { m.Add(e); continue; }
            var segs = DimGeometry(d, out var tp, out var text);
            foreach (var s in segs)
            {
                var pl = new DrawingPolyline { Layer = d.Layer, Color = d.Color };
                // Every segment is put at P1's elevation, since the geometry was built in 2D.
                pl.Vertices.AddRange(s.Select(p => new Vertex(p.X, p.Y, d.P1.Z)));
                m.Add(pl);
            }
            m.Add(new DrawingText { Position = new Vertex(tp.X, tp.Y, d.P1.Z), Value = text, Height = d.TextHeight, Layer = d.Layer, Color = d.Color });
        }
        return m;
    }

    /// <summary>
    /// along should be a unit vector pointing from the tip into the shaft. Each barb ends at the
    /// base point, plus or minus 0.35 of the size sideways.
    /// </summary>
    private static void AddArrow(List<Point[]> segs, Point tip, Point along, double size)
    {
        var basePt = Add(tip, Scale(along, size));
        var perp = new Point(-along.Y, along.X);
        segs.Add(new[] { tip, Add(basePt, Scale(perp, size * 0.35)) });
        segs.Add(new[] { tip, Add(basePt, Scale(perp, -size * 0.35)) });
    }

    /// <summary>
    /// Unlike SampleArc, the sweep is wrapped to the shorter signed way between the angles (in
    /// radians), with at least 4 segments.
    /// </summary>
    private static Point[] ArcPts(Point c, double r, double a1, double a2)
    {
        double da = a2 - a1;
        while (da > Math.PI) da -= 2 * Math.PI;
        while (da < -Math.PI) da += 2 * Math.PI;
        int n = Math.Max(4, (int)(Math.Abs(da) / (Math.PI / 36)));
        var pts = new Point[n + 1];
        for (int i = 0; i <= n; i++)
        {
            double a = a1 + da * i / n;
            pts[i] = new Point(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a));
        }
        return pts;
    }
}
