/*
 * Turns mouse input into drawing actions for the view. BuildSnaps turns the model into object-snap
 * candidates in _snaps and segments in _segs. UpdateSnap reads both against _mouseWorld to choose
 * one snap, with ortho and an anchor point from the active command as fallbacks. OnMouseDown sets
 * the drag state (_panning, _leftDown, _view3dDrag, _gripDrag, with mouse capture), OnMouseMove
 * reads it, and OnMouseUp clears it and decides between a click, a window, a pick and an orbit.
 * Picked points reach the active command through HandlePoint with an optional Z, and selection
 * changes go to _sel followed by a re-render.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BelvoVex.Core.Io;
using DrawingImage = BelvoVex.Core.Io.DrawingImage;

namespace BelvoVex.App.Controls
{
    public sealed partial class DxfView : FrameworkElement
    {
        // ---- osnap candidates ----------------------------------------------
        private void BuildSnaps()
        {
            // Candidates go into a new local list that replaces _snaps only at the end. Each
            // geometry type adds points only for the snap modes that are switched on.
            var list = new List<Snap>();
            if (SnapOn(SnapMode.Node))
                foreach (DrawingPoint pt in _model.Points)
                    list.Add(new Snap(pt.Position.X, pt.Position.Y, LevelOrNull(pt.Position.Z), "node"));

            // A line gives both endpoints, labelled "end", and its midpoint, with Z averaged the
            // same way as X and Y.
            foreach (DrawingLine ln in _model.Lines)
            {
                if (SnapOn(SnapMode.Endpoint))
                {
                    list.Add(new Snap(ln.Start.X, ln.Start.Y, LevelOrNull(ln.Start.Z), "end"));
                    list.Add(new Snap(ln.End.X, ln.End.Y, LevelOrNull(ln.End.Z), "end"));
                }
                if (SnapOn(SnapMode.Midpoint))
                    list.Add(new Snap((ln.Start.X + ln.End.X) / 2, (ln.Start.Y + ln.End.Y) / 2,
                                      LevelOrNull((ln.Start.Z + ln.End.Z) / 2), "mid"));
            }

            foreach (DrawingPolyline pl in _model.Polylines)
            {
                // Under Endpoint mode a polyline offers every vertex, labelled "vertex" rather
                // than "end".
                if (SnapOn(SnapMode.Endpoint))
                    foreach (Vertex v in pl.Vertices) list.Add(new Snap(v.X, v.Y, LevelOrNull(v.Z), "vertex"));
                if (SnapOn(SnapMode.Midpoint))
                {
                    int n = pl.Vertices.Count;
                    // A closed polyline has n segments, and the modulo pairs the last vertex with
                    // vertex 0; an open one has n - 1. With 4 closed vertices the 4th segment runs
                    // from vertex 3 to vertex 0. An open polyline with 0 or 1 vertices gives no
                    // segments, because segCount is at most 0.
                    int segCount = pl.Closed ? n : n - 1;
                    for (int i = 0; i < segCount; i++)
                    {
                        Vertex a = pl.Vertices[i], b = pl.Vertices[(i + 1) % n];
                        list.Add(new Snap((a.X + b.X) / 2, (a.Y + b.Y) / 2, LevelOrNull((a.Z + b.Z) / 2), "mid"));
                    }
                }
            }

            foreach (DrawingCircle c in _model.Circles)
            {
                if (SnapOn(SnapMode.Center))
                    list.Add(new Snap(c.Center.X, c.Center.Y, LevelOrNull(c.Center.Z), "centre"));
                // The four quadrant points lie one radius along +X, -X, +Y and -Y, all at the
                // centre's Z. Centre (10,5) with radius 2 gives (12,5), (8,5), (10,7) and (10,3).
                if (SnapOn(SnapMode.Quadrant))
                    foreach (var (ux, uy) in new[] { (1.0, 0.0), (-1.0, 0.0), (0.0, 1.0), (0.0, -1.0) })
                        list.Add(new Snap(c.Center.X + ux * c.Radius, c.Center.Y + uy * c.Radius, LevelOrNull(c.Center.Z), "quad"));
            }

            // Arcs offer only their centre: no endpoints, midpoints or quadrants.
            foreach (DrawingArc arc in _model.Arcs)
                if (SnapOn(SnapMode.Center))
                    list.Add(new Snap(arc.Center.X, arc.Center.Y, LevelOrNull(arc.Center.Z), "centre"));

            // Geometric centres come only from closed polylines with at least 3 vertices whose
            // area is not near zero; Centroid rejects the rest.
            if (SnapOn(SnapMode.GeometricCenter))
                foreach (DrawingPolyline pl in _model.Polylines)
                    if (pl.Closed && pl.Vertices.Count >= 3 && Centroid(pl.Vertices, out double gx, out double gy, out double gz))
                        list.Add(new Snap(gx, gy, LevelOrNull(gz), "gcen"));

            // segments for intersection / nearest / perpendicular
            _segs = new List<(double, double, double, double, double, double)>();
            // _segs is rebuilt on every call but filled only when a segment-based mode is on, so
            // UpdateSnap finds it empty otherwise. Only lines and polyline segments go in; circles
            // and arcs do not.
            if (SnapOn(SnapMode.Intersection) || SnapOn(SnapMode.Nearest) || SnapOn(SnapMode.Perpendicular))
            {
                foreach (DrawingLine ln in _model.Lines)
                    _segs.Add((ln.Start.X, ln.Start.Y, ln.Start.Z, ln.End.X, ln.End.Y, ln.End.Z));
                foreach (DrawingPolyline pl in _model.Polylines)
                {
                    int n = pl.Vertices.Count;
                    int segCount = pl.Closed ? n : n - 1;
                    for (int i = 0; i < segCount; i++)
                    {
                        Vertex a = pl.Vertices[i], b = pl.Vertices[(i + 1) % n];
                        _segs.Add((a.X, a.Y, a.Z, b.X, b.Y, b.Z));
                    }
                }
            }

            // Every pair of segments is tested, so the cap of 700 bounds the work at 700·699/2 =
            // 244,650 tests. Above the cap, or with fewer than 2 segments, no intersection snaps
            // are made. Adjacent polyline segments share an endpoint, which the tolerance in
            // SegSegIntersect accepts as a crossing, so "int" snaps also appear at such vertices.
            if (SnapOn(SnapMode.Intersection) && _segs.Count > 1 && _segs.Count <= 700)
            {
                for (int i = 0; i < _segs.Count; i++)
                    for (int j = i + 1; j < _segs.Count; j++)
                        if (SegSegIntersect(_segs[i], _segs[j], out double ix, out double iy, out double iz))
                            list.Add(new Snap(ix, iy, LevelOrNull(iz), "int"));
            }
            _snaps = list;
        }

        /// <summary>
        /// Uses the shoelace formula: the summed cross products give twice the signed area, and sx,
        /// sy are the matching first moments, so either winding works. For the square
        /// (0,0),(2,0),(2,2),(0,2) the crosses sum to 8 (area 4), sx = sy = 24, and the centroid is
        /// 24/24 = (1,1). Z is the plain mean of the vertex Z values.
        /// </summary>
        private static bool Centroid(IReadOnlyList<Vertex> v, out double cx, out double cy, out double cz)
        {
            double area = 0, sx = 0, sy = 0, sz = 0;
            int n = v.Count;
            for (int i = 0; i < n; i++)
            {
                Vertex a = v[i], b = v[(i + 1) % n];
                double cross = a.X * b.Y - b.X * a.Y;
                area += cross;
                sx += (a.X + b.X) * cross;
                sy += (a.Y + b.Y) * cross;
                sz += a.Z;
            }
            // The outputs are zeroed before the degenerate-area exit because out parameters must
            // be set on every path.
            cx = cy = cz = 0;
            if (Math.Abs(area) < 1e-9) return false;
            area *= 0.5;
            cx = sx / (6 * area);
            cy = sy / (6 * area);
            cz = sz / n;
            return true;
        }

        /// <summary>
        /// Intersects two segments in XY by their parameters: t runs along s1 and u along s2, and
        /// both must lie in [0,1] within a small tolerance so touching ends count. A near-zero
        /// denominator means the segments are parallel or collinear, which gives no point. For
        /// (0,0)-(2,2) and (0,2)-(2,0): den = -8, t = u = 0.5, point (1,1). Z is interpolated along
        /// s1 only.
        /// </summary>
        private static bool SegSegIntersect((double, double, double, double, double, double) s1,
                                            (double, double, double, double, double, double) s2,
                                            out double ix, out double iy, out double iz)
        {
            ix = iy = iz = 0;
            double dx1 = s1.Item4 - s1.Item1, dy1 = s1.Item5 - s1.Item2;
            double dx2 = s2.Item4 - s2.Item1, dy2 = s2.Item5 - s2.Item2;
            double den = dx1 * dy2 - dy1 * dx2;
            if (Math.Abs(den) < 1e-12) return false;
            double t = ((s2.Item1 - s1.Item1) * dy2 - (s2.Item2 - s1.Item2) * dx2) / den;
            double u = ((s2.Item1 - s1.Item1) * dy1 - (s2.Item2 - s1.Item2) * dx1) / den;
            if (t < -1e-9 || t > 1.000000001 || u < -1e-9 || u > 1.000000001) return false;
            ix = s1.Item1 + t * dx1;
            iy = s1.Item2 + t * dy1;
            iz = s1.Item3 + t * (s1.Item6 - s1.Item3);
            return true;
        }

        /// <summary>
        /// The tolerance is 12 screen pixels turned into world units by dividing by _scale. With
        /// _scale 4 that is 3 units, compared as a squared 9 so no square root is needed. Discrete
        /// snaps win first, then perpendicular, then nearest. A later stage runs only if no earlier
        /// one found a hit, and each starts from the same tolerance.
        /// </summary>
        private void UpdateSnap()
        {
            _hasSnap = false;
            double tol = 12.0 / _scale;
            double best = tol * tol;
            foreach (Snap s in _snaps)
            {
                double dx = s.X - _mouseWorld.X, dy = s.Y - _mouseWorld.Y;
                double d2 = dx * dx + dy * dy;
                if (d2 < best) { best = d2; _snap = s; _hasSnap = true; }
            }
            // Returning here keeps a node, endpoint or intersection ahead of any point computed
            // along a segment.
            if (_hasSnap) return;

            // perpendicular from the command's anchor point onto a segment
            if (SnapOn(SnapMode.Perpendicular) && _segs.Count > 0 && TryAnchor(out Point anchor))
            {
                // Perpendicular drops the command's anchor onto each segment and accepts the foot
                // only if it lies within the segment and near the cursor. A different anchor moves
                // the foot even when the cursor stays still.
                double bestPerp = best;
                foreach (var sg in _segs)
                {
                    double vx = sg.Item4 - sg.Item1, vy = sg.Item5 - sg.Item2;
                    double len2 = vx * vx + vy * vy;
                    if (len2 < 1e-12) continue;
                    // Example: anchor (1,3) onto (0,0)-(4,0) gives t = 4/16 = 0.25 and foot (1,0).
                    // Zero-length segments are skipped above to avoid dividing by zero.
                    double t = ((anchor.X - sg.Item1) * vx + (anchor.Y - sg.Item2) * vy) / len2;
                    if (t < -1e-9 || t > 1.000000001) continue;
                    double fx = sg.Item1 + t * vx, fy = sg.Item2 + t * vy;
                    double dx = fx - _mouseWorld.X, dy = fy - _mouseWorld.Y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 < bestPerp)
                    {
                        bestPerp = d2;
                        _snap = new Snap(fx, fy, LevelOrNull(sg.Item3 + t * (sg.Item6 - sg.Item3)), "perp");
                        _hasSnap = true;
                    }
                }
                if (_hasSnap) return;
            }

            // nearest point on a segment
            if (SnapOn(SnapMode.Nearest) && _segs.Count > 0)
            {
                // Nearest projects the cursor itself and clamps t to [0,1], so the snap slides
                // along the segment and stops at its ends instead of being rejected.
                double bestNear = best;
                foreach (var sg in _segs)
                {
                    double vx = sg.Item4 - sg.Item1, vy = sg.Item5 - sg.Item2;
                    double len2 = vx * vx + vy * vy;
                    if (len2 < 1e-12) continue;
                    double t = ((_mouseWorld.X - sg.Item1) * vx + (_mouseWorld.Y - sg.Item2) * vy) / len2;
                    t = Math.Max(0, Math.Min(1, t));
                    double nx = sg.Item1 + t * vx, ny = sg.Item2 + t * vy;
                    double dx = nx - _mouseWorld.X, dy = ny - _mouseWorld.Y;
                    double d2 = dx * dx + dy * dy;
                    if (d2 < bestNear)
                    {
                        bestNear = d2;
                        _snap = new Snap(nx, ny, LevelOrNull(sg.Item3 + t * (sg.Item6 - sg.Item3)), "near");
                        _hasSnap = true;
                    }
                }
            }
        }

        // the last point of the active command (for ortho / perpendicular)
        private bool TryAnchor(out Point anchor)
        {
            anchor = default(Point);
            switch (_cmd)
            {
                case "LINE":
                    if (_step >= 1) { anchor = _prev; return true; }
                    break;
                case "MOVE":
                case "COPY":
                case "CIRCLE":
                case "ROTATE":
                case "RECTANGLE":
                    if (_step == 1) { anchor = _basePt; return true; }
                    break;
                case "AREA":
                case "DIMLINEAR":
                case "PLINE":
                case "ARC":
                case "MEASURE":
                case "DIMALIGNED":
                case "DIMANGULAR":
                    if (_pts.Count >= 1) { anchor = _pts[_pts.Count - 1]; return true; }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Keeps the axis with the larger displacement from the anchor and flattens the other; a
        /// tie goes horizontal. With anchor (0,0), p (5,2) becomes (5,0) and p (2,5) becomes (0,5).
        /// </summary>
        private Point ApplyOrtho(Point p)
        {
            if (!_ortho || !TryAnchor(out Point a)) return p;
            return Math.Abs(p.X - a.X) >= Math.Abs(p.Y - a.Y)
                ? new Point(p.X, a.Y)
                : new Point(a.X, p.Y);
        }

        public bool Ortho
        {
            get => _ortho;
            // Re-renders the overlay so the change shows at once.
            set { _ortho = value; RenderOverlay(); }
        }

        // ---- hit testing ---------------------------------------------------
        private DrawingEntity HitTest(Point w)
        {
            // points win over other objects
            DrawingEntity bestPoint = null;
            // Points are searched first, with a wider 14-pixel tolerance, and any point hit
            // returns before other entities are tried. Each hit shrinks tol, so the closest one
            // wins.
            double tol = 14.0 / _scale;
            foreach (DrawingPoint pt in _model.Points)
            {
                if (Hidden(pt)) continue;
                double d = Dist(w, P(pt.Position));
                if (d < tol) { tol = d; bestPoint = pt; }
            }
            if (bestPoint != null) return bestPoint;

            // Other entities use 8 pixels, measured by DistTo; null means nothing was close
            // enough.
            double tol2 = 8.0 / _scale;
            DrawingEntity best = null;
            foreach (DrawingEntity ent in _model.AllEntities())
            {
                if (Hidden(ent)) continue;
                double d = DistTo(ent, w);
                if (d < tol2) { tol2 = d; best = ent; }
            }
            return best;
        }

        private DrawingCircle NearestCircle(Point w)
        {
            // Measures distance to the circumference, |distance to centre − radius|. A click at
            // (0,6) near the circle at (0,0) with radius 5 scores 1, within 10 pixels.
            double tol = 10.0 / _scale;
            DrawingCircle best = null;
            foreach (DrawingCircle c in _model.Circles)
            {
                if (Hidden(c)) continue;
                double d = Math.Abs(Dist(w, new Point(c.Center.X, c.Center.Y)) - c.Radius);
                if (d < tol) { tol = d; best = c; }
            }
            return best;
        }

        private DrawingEntity HitTest3D(Point s)
        {
            // The tolerance is in screen pixels and is not divided by _scale, because the
            // comparison is made against projected geometry.
            double tol = 10;
            DrawingEntity best = null;
            foreach (DrawingEntity ent in _model.AllEntities())
            {
                if (Hidden(ent)) continue;
                if (ent is DrawingPoint dp)
                {
                    double d = Dist(Project(dp.Position), s);
                    if (d < tol) { tol = d; best = ent; }
                }
                else if (ent is DrawingText dt)
                {
                    double d = Dist(Project(dt.Position), s);
                    if (d < tol) { tol = d; best = ent; }
                }
                else
                {
                    // Entities other than points and texts are hit by the projected segments of
                    // their 3D polylines from Polys3D.
                    foreach (Vertex[] poly in Polys3D(ent))
                        for (int i = 0; i < poly.Length - 1; i++)
                        {
                            double d = SegDist(s, Project(poly[i]), Project(poly[i + 1]));
                            if (d < tol) { tol = d; best = ent; }
                        }
                }
            }
            return best;
        }

        // 3D pick: nearest projected node, else the view ray hits the ground plane (z = _cz)
        private Point Pick3DWorld(Point s, out double? z, out bool snapped)
        {
            // Try captures bestV and bestD, so each call narrows the 12-pixel search. Only the
            // cases listed give candidates: lines offer endpoints, circles their centre, and other
            // entity types none.
            Vertex? bestV = null;
            double bestD = 12;
            void Try(Vertex v)
            {
                double d = Dist(Project(v), s);
                if (d < bestD) { bestD = d; bestV = v; }
            }

            foreach (DrawingEntity ent in _model.AllEntities())
            {
                if (Hidden(ent)) continue;
                switch (ent)
                {
                    case DrawingPoint dp: Try(dp.Position); break;
                    case DrawingText dt: Try(dt.Position); break;
                    case DrawingLine dl: Try(dl.Start); Try(dl.End); break;
                    case DrawingCircle dc: Try(dc.Center); break;
                    case DrawingPolyline pl: foreach (Vertex v in pl.Vertices) Try(v); break;
                }
            }

            if (bestV.HasValue)
            {
                Vertex v = bestV.Value;
                z = v.Z;
                snapped = true;
                return new Point(v.X, v.Y);
            }

            snapped = false;
            // n is the cross product _vr × _vu, the view direction. sx and sy are the click's
            // offset from the view centre in world units, with Y flipped because screen Y grows
            // downward.
            double[] n =
            {
                _vr[1] * _vu[2] - _vr[2] * _vu[1],
                _vr[2] * _vu[0] - _vr[0] * _vu[2],
                _vr[0] * _vu[1] - _vr[1] * _vu[0]
            };
            double sx = (s.X - ActualWidth / 2) / _scale;
            double sy = -(s.Y - ActualHeight / 2) / _scale;
            // The point on the view plane has Z offset sx·_vr[2] + sy·_vu[2]. Stepping t along n
            // cancels that offset, so the ray lands at Z = _cz. If n has almost no Z component the
            // view ray runs parallel to that plane, so the unmoved point is returned with no Z.
            if (Math.Abs(n[2]) > 1e-6)
            {
                double t = -(sx * _vr[2] + sy * _vu[2]) / n[2];
                z = _cz;
                return new Point(_cx + sx * _vr[0] + sy * _vu[0] + t * n[0],
                                 _cy + sx * _vr[1] + sy * _vu[1] + t * n[1]);
            }
            z = null;
            return new Point(_cx + sx * _vr[0] + sy * _vu[0], _cy + sx * _vr[1] + sy * _vu[1]);
        }

        private static double DistTo(DrawingEntity e, Point w)
        {
            // The distance is the minimum over the segments from PolysOf, with the special cases
            // below added. An entity that matches none of them stays at double.MaxValue and can
            // never be hit.
            double best = double.MaxValue;
            foreach (Point[] poly in PolysOf(e))
                for (int i = 0; i < poly.Length - 1; i++)
                    best = Math.Min(best, SegDist(w, poly[i], poly[i + 1]));

            if (e is DrawingPoint pt) best = Math.Min(best, Dist(w, P(pt.Position)));

            if (e is DrawingText tx)
            {
                // Text width is estimated as 0.6 × height per character, with at least one
                // character. "ABCD" at height 2.5 gives a 6 × 2.5 box from the insertion point,
                // and any click inside it counts as distance 0.
                double width = Math.Max(tx.Value?.Length ?? 0, 1) * tx.Height * 0.6;
                double height = tx.Height;
                if (w.X >= tx.Position.X && w.X <= tx.Position.X + width &&
                    w.Y >= tx.Position.Y && w.Y <= tx.Position.Y + height) return 0;
                best = Math.Min(best, Dist(w, P(tx.Position)));
            }

            if (e is DrawingImage img)
            {
                // An image counts as hit anywhere inside its rectangle; outside it, only PolysOf
                // segments count.
                if (w.X >= img.Position.X && w.X <= img.Position.X + img.Width &&
                    w.Y >= img.Position.Y && w.Y <= img.Position.Y + img.Height) return 0;
            }
            return best;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            Point p = e.GetPosition(this);
            // In top view the cursor position and snap are refreshed at the press itself, so a
            // pick is right even without an earlier mouse move.
            if (_isTop) { _mouseWorld = S2W(p); UpdateSnap(); }

            // Right drag pans in either view. A middle click finishes the active command through
            // OnEnter, or opens the view menu when idle.
            if (e.ChangedButton == MouseButton.Right) { _panning = true; _lastMouse = p; CaptureMouse(); return; }
            if (e.ChangedButton == MouseButton.Middle)
            {
                if (_cmd.Length > 0) OnEnter();
                else ShowViewMenu();
                return;
            }
            if (e.ChangedButton != MouseButton.Left) return;

            // ---- 3D: a left click is a command pick (snapped on a point, else the ground plane) ----
            if (!_isTop)
            {
                if (_panMode) { _panning = true; _lastMouse = p; Cursor = HandCursors.Grab; CaptureMouse(); return; }
                // In 3D the press only starts tracking. OnMouseUp treats it as a pick or selection
                // unless OnMouseMove has seen more than 4 pixels of travel.
                _view3dDrag = true; _lastMouse = p; _v3dDownPos = p; _v3dMoved = false; CaptureMouse(); // click = pick; drag = orbit
                return;
            }

            // ---- top view: pan mode / Zoom Window ----
            if (_panMode) { _panning = true; _lastMouse = p; Cursor = HandCursors.Grab; CaptureMouse(); return; }
            // Zoom Window uses the same press and drag flags as window selection; OnMouseUp tells
            // them apart by _zoomWinMode.
            if (_zoomWinMode)
            {
                _leftDown = true; _leftDownPos = p; _draggedPan = false; _lastMouse = p;
                CaptureMouse();
                return;
            }

            // SELECT counts as idle, so clicks then select and do not pick points.
            bool idle = _cmd.Length == 0 || _cmd == "SELECT";

            // double-click on a text opens its editor
            if (idle && e.ClickCount == 2)
            {
                DrawingEntity te = HitTest(_mouseWorld);
                if (te is DrawingText)
                {
                    _sel.Clear(); _sel.Add(te);
                    RenderContent(); RenderOverlay();
                    TextEditRequested?.Invoke();
                    return;
                }
            }

            // grip of the single selection → stretch it
            if (idle && _sel.Count == 1)
            {
                // Grips are tried only with exactly one selected entity, before plain selection,
                // so a press on a grip starts a stretch instead of a toggle.
                int gi = HitGrip(p);
                if (gi >= 0) { StartGrip(_sel[0], gi); return; }
            }

            if (idle)
            {            // idle: click-select, click-drag = window select
                // An idle press selects nothing yet: OnMouseUp chooses a click toggle or a window
                // select from _draggedPan.
                _leftDown = true; _leftDownPos = p; _draggedPan = false; _lastMouse = p;
                CaptureMouse();
                return;
            }

            // ---- selection sub-flow ----
            if (_collectingSel)
            {
                // While a command collects a selection, clicks only add entities and never remove
                // them; a miss changes nothing.
                DrawingEntity e2 = HitTest(_mouseWorld);
                if (e2 != null && !_sel.Contains(e2)) _sel.Add(e2);
                RenderContent(); RenderOverlay(); Status();
                return;
            }

            // ---- picking a point for the active command (snapped + ortho-aligned) ----
            Point pt = _hasSnap ? new Point(_snap.X, _snap.Y) : ApplyOrtho(_mouseWorld);
            HandlePoint(pt, _hasSnap ? _snap.Z : null);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);

            // 3D orbit drag (only if the mouse actually moved — a click stays a pick)
            if (_view3dDrag)
            {
                // The deltas come from the last event and drive orbit or pan. Travel is measured
                // from the press position, and once past 4 pixels the flag stays set for the rest
                // of the drag.
                double ddx = p.X - _lastMouse.X, ddy = p.Y - _lastMouse.Y;
                _lastMouse = p;
                if (Math.Abs(p.X - _v3dDownPos.X) + Math.Abs(p.Y - _v3dDownPos.Y) > 4) _v3dMoved = true;
                if (_v3dMoved)
                {
                    if (_freeSpin) Orbit(ddx, ddy); else Pan(ddx, ddy);
                    RenderContent(); RenderOverlay();
                }
                return;
            }

            // Panning returns before the snap update, so no snapping work is done while the view
            // slides.
            if (_panning)
            {
                double dxp = p.X - _lastMouse.X, dyp = p.Y - _lastMouse.Y;
                BeginFastNav();
                Pan(dxp, dyp);
                _lastMouse = p;
                RenderContent(); RenderOverlay();
                return;
            }
            // In 3D _mouseWorld and the snap are not updated on move, so the overlay stays as it
            // was.
            if (!_isTop) return;   // 3D: keep the drawn model steady

            _mouseWorld = S2W(p);
            UpdateSnap();

            if (_gripDrag) { DoGripDrag(); return; }

            if (_panning)
            {
                double dx = p.X - _lastMouse.X, dy = p.Y - _lastMouse.Y;
                BeginFastNav();
                Pan(dx, dy);
                _lastMouse = p;
                RenderContent();
            }
            else if (_leftDown && !_draggedPan)
            {
                // More than 4 pixels of Manhattan travel from the press turns the gesture into a
                // drag, read later by OnMouseUp.
                if (Math.Abs(p.X - _leftDownPos.X) + Math.Abs(p.Y - _leftDownPos.Y) > 4) _draggedPan = true;
            }
            // Redrawn on every top-view move so the overlay and status use the new _mouseWorld and
            // snap.
            RenderOverlay();
            Status();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // A pan ends on the release of any button, not only the right one.
            if (_panning)
            {
                _panning = false; ReleaseMouseCapture();
                if (_panMode) Cursor = HandCursors.Open;
                return;
            }
            if (e.ChangedButton != MouseButton.Left) return;
            if (_view3dDrag)
            {
                _view3dDrag = false; ReleaseMouseCapture();
                Point clickPos = e.GetPosition(this);
                if (!_v3dMoved)
                {
                    // A still 3D click feeds the command only when a command is active, it is not
                    // SELECT, and no text input is pending; otherwise it selects.
                    if (_cmd.Length > 0 && _cmd != "SELECT" && !_awaitText)
                    {
                        // active command: feed the 3D pick — snapped onto the nearest node, else
                        // dropped on the ground/zero plane. Then the command reads it as usual.
                        Point pp = Pick3DWorld(clickPos, out double? pz, out bool snapped);
                        HandlePoint(pp, pz);
                        if (!snapped) Prompt("(No point nearby — placed on the ground plane. Hover an existing point to snap in 3D.)");
                        RenderContent(); RenderOverlay();
                    }
                    else
                    {       // otherwise: a click = select / deselect an object
                        DrawingEntity h = HitTest3D(clickPos);
                        // Remove returns false when the entity was not selected, which makes the
                        // click a toggle; a click on empty space clears the whole 3D selection.
                        if (h != null) { if (!_sel.Remove(h)) _sel.Add(h); }
                        else _sel.Clear();
                        RenderContent(); RenderOverlay();
                        Prompt(_sel.Count > 0
                            ? $"{_sel.Count} object(s) selected — right-click for Print / view options."
                            : "Selection cleared.");
                    }
                }
                return;
            }
            if (_gripDrag) { EndGrip(); return; }
            if (_leftDown)
            {
                _leftDown = false; ReleaseMouseCapture();
                if (_zoomWinMode)
                {
                    // Zoom Window is one-shot and is cleared on every left release. Without a real
                    // drag it cancels rather than zooming to a zero-size box.
                    _zoomWinMode = false;
                    if (_draggedPan)
                    {
                        Point pp = S2W(_leftDownPos), qq = S2W(e.GetPosition(this));
                        ZoomToWindow(pp.X, pp.Y, qq.X, qq.Y);
                        Prompt("Zoomed to box.");
                    }
                    else Prompt("Zoom to box cancelled (draw a box next time).");
                    _draggedPan = false;
                    return;
                }
                if (_draggedPan) WindowSelect(_leftDownPos, e.GetPosition(this));
                else { _mouseWorld = S2W(e.GetPosition(this)); UpdateSnap(); IdleClick(); }
                _draggedPan = false;
            }
        }

        private void WindowSelect(Point p1, Point p2)
        {
            // Dragging right-to-left gives a crossing window, which takes anything its box
            // touches; left-to-right takes only entities fully inside. Screen points are turned
            // into world units and put in order, so the drag may start at any corner. Hits are
            // added to _sel and nothing is deselected.
            bool crossing = p2.X < p1.X;
            Point a = S2W(p1), b = S2W(p2);
            double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X);
            double y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
            foreach (DrawingEntity e in _model.AllEntities())
            {
                if (Hidden(e)) continue;
                var bb = EntityBounds(e);
                if (bb == null) continue;
                var (ex0, ey0, ex1, ey1) = bb.Value;
                bool inside = crossing
                    ? (ex1 >= x0 && ex0 <= x1 && ey1 >= y0 && ey0 <= y1)   // crossing
                    : (ex0 >= x0 && ex1 <= x1 && ey0 >= y0 && ey1 <= y1);  // window
                if (inside && !_sel.Contains(e)) _sel.Add(e);
            }
            RenderContent(); RenderOverlay(); Status();
            Prompt($"{_sel.Count} object(s) selected.");
        }

        /// <summary>
        /// Takes the XY extents of the PolysOf points, plus the insertion point of a point or text.
        /// A text's own box is not added, so window tests see only its insertion point. Returns
        /// null when nothing was added.
        /// </summary>
        private static (double, double, double, double)? EntityBounds(DrawingEntity e)
        {
            double mnx = double.MaxValue, mny = double.MaxValue, mxx = double.MinValue, mxy = double.MinValue;
            bool any = false;
            void Acc(double x, double y) { any = true; if (x < mnx) mnx = x; if (y < mny) mny = y; if (x > mxx) mxx = x; if (y > mxy) mxy = y; }
            foreach (var poly in PolysOf(e)) foreach (var p in poly) Acc(p.X, p.Y);
            if (e is DrawingPoint pt) Acc(pt.Position.X, pt.Position.Y);
            if (e is DrawingText tx) Acc(tx.Position.X, tx.Position.Y);
            return any ? (mnx, mny, mxx, mxy) : null;
        }

        private void IdleClick()
        {
            DrawingEntity e = HitTest(_mouseWorld);
            // Toggles the hit entity. Unlike in 3D, a click on empty space leaves the selection as
            // it is.
            if (e != null && !_sel.Remove(e)) _sel.Add(e);
            RenderContent(); RenderOverlay(); Status();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel event zooms by 1.2 whatever the size of Delta. In 3D it only scales about
            // the view centre.
            if (!_isTop) { _scale *= e.Delta > 0 ? 1.2 : 1 / 1.2; RenderContent(); RenderOverlay(); return; }
            Point mp = e.GetPosition(this);

            // zoom exactly on the mouse cursor (point under cursor stays fixed)
            Point before = S2W(mp);
            _scale *= (e.Delta > 0 ? 1.2 : 1 / 1.2);
            Point after = S2W(mp);
            // Moves the centre by the drift of the world point under the cursor. If it was (10,10)
            // before and (9,9) after scaling, the centre shifts by (+1,+1), so the same world
            // point stays under the cursor.
            _cx += before.X - after.X;
            _cy += before.Y - after.Y;

            BeginFastNav(); RenderContent(); RenderOverlay();
        }
    }
}
