/*
 * Redraws the transient overlay from scratch on every call. This includes the rubber-band preview
 * of the active command, grips, the selection window, the identify readout, the snap marker with
 * its kind label, and the ortho hint. Views other than the top view show only a usage hint.
 * Previews follow the cursor, which is the snap point when a snap is live and the
 * ortho-constrained mouse point otherwise. Labels take the DPI scale so text renders sharply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelvoVex.Core.Io;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    private void RenderOverlay()
    {
        using var dc = _overlay.RenderOpen();
        // With almost no width, nothing is drawn into the freshly opened context.
        if (ActualWidth < 2) return;
        double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        if (!_isTop)
        {
            DrawLabel(dc, new Point(10, 10), Title(_viewName) + " view — drag to orbit · middle-drag to pan · wheel to zoom · right-click for views", dip);
            return;
        }

        var cursor = _hasSnap ? new Point(_snap.X, _snap.Y) : ApplyOrtho(_mouseWorld);

        switch (_cmd)
        {
            case "LINE":
                if (_step < 1) break;
                dc.DrawLine(_ghostPen, W2S(_prev), W2S(cursor));
                LabelSeg(dc, _prev, cursor, dip);
                break;

            case "CIRCLE":
                // The circle preview is drawn only after the centre is picked. Its radius is the
                // distance from the centre to the cursor.
                if (_step != 1) break;
                {
                    double r = Dist(_basePt, cursor);
                    var pts = SampleArc(_basePt.X, _basePt.Y, r, 0, 360);
                    for (int i = 0; i < pts.Length - 1; i++) dc.DrawLine(_ghostPen, W2S(pts[i]), W2S(pts[i + 1]));
                    DrawLabel(dc, W2S(cursor), "R " + Units.Len(r, 3), dip);
                }
                break;

            case "PLINE":
                if (_pts.Count < 1) break;
                for (int i = 0; i < _pts.Count - 1; i++) dc.DrawLine(_ghostPen, W2S(_pts[i]), W2S(_pts[i + 1]));
                dc.DrawLine(_ghostPen, W2S(_pts[^1]), W2S(cursor));
                LabelSeg(dc, _pts[^1], cursor, dip);
                break;

            case "ARC":
                // This is a three-point arc. With one point it shows a straight line; with two it
                // shows the circle through both points and the cursor. When Circumcircle returns
                // false, nothing is drawn.
                if (_pts.Count == 1) { dc.DrawLine(_ghostPen, W2S(_pts[0]), W2S(cursor)); }
                else if (_pts.Count == 2 && Circumcircle(_pts[0], _pts[1], cursor, out var cc, out var rr))
                {
                    var (a1, a2) = ArcAnglesThrough(cc, _pts[0], _pts[1], cursor);
                    var pts = SampleArc(cc.X, cc.Y, rr, a1, a2);
                    for (int i = 0; i < pts.Length - 1; i++) dc.DrawLine(_ghostPen, W2S(pts[i]), W2S(pts[i + 1]));
                }
                break;

            case "MEASURE":
                if (_pts.Count < 1) break;
                for (int i = 0; i < _pts.Count - 1; i++) dc.DrawLine(_measurePen, W2S(_pts[i]), W2S(_pts[i + 1]));
                dc.DrawLine(_measurePen, W2S(_pts[^1]), W2S(cursor));
                LabelSeg(dc, _pts[^1], cursor, dip);
                break;

            case "AREA":
            {
                if (_pts.Count < 1) break;
                var pl = new List<Point>(_pts) { cursor };
                // Filling needs at least three points; before that only the edges show.
                if (pl.Count >= 3)
                {
                    var geo = new PathGeometry();
                    var fig = new PathFigure { StartPoint = W2S(pl[0]), IsClosed = true, IsFilled = true };
                    // The fill path has no stroke. The outline comes from the pens below, and the
                    // closing edge uses a separate pen.
                    for (int i = 1; i < pl.Count; i++) fig.Segments.Add(new LineSegment(W2S(pl[i]), false));
                    geo.Figures.Add(fig); geo.Freeze();
                    dc.DrawGeometry(_areaFill, null, geo);
                }
                for (int i = 0; i < pl.Count - 1; i++) dc.DrawLine(_measurePen, W2S(pl[i]), W2S(pl[i + 1]));
                if (pl.Count >= 3) dc.DrawLine(_areaClosePen, W2S(pl[^1]), W2S(pl[0]));
                LabelSeg(dc, _pts[^1], cursor, dip);
                // The area label sits at the average of the vertices, cursor included.
                if (pl.Count >= 3) DrawLabel(dc, W2S(MeanPoint(pl)), Units.Area(PolygonArea(pl)), dip);
                break;
            }

            case "TEXT":
                if (_awaitText) dc.DrawRectangle(null, _snapPen, new Rect(W2S(_textPt).X - 4, W2S(_textPt).Y - 4, 8, 8));
                break;

            case "DIMLINEAR":
            case "DIMALIGNED":
                if ((_cmd == "DIMLINEAR" || _cmd == "DIMALIGNED") && _pts.Count == 2)
                {
                    var kind = _cmd == "DIMALIGNED" ? DimKind.Aligned : DimKind.Linear;
                    // Once two points are picked, the dimension the next click would place is
                    // drawn, with the cursor as P3.
                    var ghost = new DrawingDimension { Kind = kind, P1 = V(_pts[0]), P2 = V(_pts[1]), P3 = V(cursor), TextHeight = TextHeight };
                    DrawEntity(dc, ghost, _ghostPen, null, dip);
                }
                else if (_pts.Count == 1)
                    dc.DrawLine(_ghostPen, W2S(_pts[0]), W2S(cursor));
                break;

            case "DIMANGULAR":
                if (_pts.Count < 1) break;
                // The first point is the vertex. It gets one line to the cursor and one to each
                // later picked point.
                for (int i = 0; i < _pts.Count; i++) dc.DrawLine(_ghostPen, W2S(_pts[0]), W2S(i == 0 ? cursor : _pts[i]));
                break;

            case "MOVE":
            case "COPY":
            {
                if (_step != 1) break;
                // The selection is drawn shifted by the offset from the base point to the cursor.
                double dx = cursor.X - _basePt.X, dy = cursor.Y - _basePt.Y;
                Func<Point, Point> shift = q => new(q.X + dx, q.Y + dy);
                foreach (var e in _sel) DrawEntity(dc, e, _ghostPen, shift, dip);
                dc.DrawLine(_ghostPen, W2S(_basePt), W2S(cursor));
                break;
            }

            case "ROTATE":
            {
                if (_step != 1) break;
                // The angle is measured from +X around the base point. For example, a cursor
                // straight above the base reads 90.0°.
                double ang = Math.Atan2(cursor.Y - _basePt.Y, cursor.X - _basePt.X);
                Func<Point, Point> rot = q => RotWorld(q, _basePt, ang);
                foreach (var e in _sel) DrawEntity(dc, e, _ghostPen, rot, dip);
                dc.DrawLine(_ghostPen, W2S(_basePt), W2S(cursor));
                DrawLabel(dc, W2S(cursor), $"{ang * 180 / Math.PI:F1}°", dip);
                break;
            }

            case "PLOTWIN":
                if (_step == 1)
                {
                    var w1 = W2S(_basePt); var w2 = W2S(cursor);
                    dc.DrawRectangle(_winFill, _winPen, new Rect(new Point(Math.Min(w1.X, w2.X), Math.Min(w1.Y, w2.Y)), new Point(Math.Max(w1.X, w2.X), Math.Max(w1.Y, w2.Y))));
                    // The size label gives the window's world extents, not its screen pixels.
                    DrawLabel(dc, W2S(cursor), $"Print window  {Math.Abs(cursor.X - _basePt.X):F2} × {Math.Abs(cursor.Y - _basePt.Y):F2} m", dip);
                }
                break;
        }

        // grips on a single selection (move-vertex/edit-extent)
        if (_cmd == "" && !_collectingSel && _sel.Count == 1)
        {
            foreach (var (gw, _) in GripPoints(_sel[0]))
            {
                var gs = W2S(gw);
                dc.DrawRectangle(_gripFill, _selPen, new Rect(gs.X - 4, gs.Y - 4, 8, 8));
            }
        }

        // selection rubber-band
        if (_leftDown && _draggedPan)
        {
            // The window runs from the screen point where the button went down to the current
            // mouse point.
            dc.DrawRectangle(_winFill, _winPen, new Rect(_leftDownPos, W2S(_mouseWorld)));
        }

        // identify readout
        if (_identified is { } id)
        {
            var ip = W2S(id.World);
            dc.DrawEllipse(null, _snapPen, ip, 6, 6);
            // Invariant culture keeps the decimal point fixed; a missing level shows as a dash.
            string hs = id.Z is null ? "—" : id.Z.Value.ToString("F3", CultureInfo.InvariantCulture);
            DrawLabel(dc, new Point(ip.X + 9, ip.Y - 9), $"E {id.World.X:F3}  N {id.World.Y:F3}  H {hs}", dip);
        }

        // snap aperture + kind subtitle
        if (_hasSnap)
        {
            var s = W2S(_snap.X, _snap.Y);
            dc.DrawRectangle(null, _snapPen, new Rect(s.X - 5, s.Y - 5, 10, 10));
            // Endpoint and vertex snaps share one label. Unknown kinds get no subtitle.
            string kindLbl = _snap.Kind switch
            {
                "end" or "vertex" => "Endpoint",
                "mid" => "Midpoint",
                "centre" => "Centre",
                "node" => "Node",
                "quad" => "Quadrant",
                "gcen" => "Geo centre",
                "int" => "Intersection",
                "perp" => "Perpendicular",
                "near" => "Nearest",
                _ => ""
            };
            if (kindLbl.Length > 0) DrawLabel(dc, new Point(s.X + 9, s.Y + 6), kindLbl, dip);
        }

        // ortho hint
        if (_ortho && (_cmd == "LINE" || _cmd == "PLINE") && _step >= 1)
            DrawLabel(dc, new Point(12, ActualHeight - 22), "ORTHO", dip);
    }

    private void LabelSeg(DrawingContext dc, Point a, Point b, double dip)
    {
        // The label gives the length to 3 decimals and the bearing from a to b, and it is drawn at
        // b.
        string txt = $"{Units.Len(Dist(a, b), 3)}  @ {BearingDeg(a, b):F1}°";
        DrawLabel(dc, W2S(b), txt, dip);
    }
}
