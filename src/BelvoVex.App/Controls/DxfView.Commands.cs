/*
 * Runs the drawing commands as a step machine. HandlePoint takes picked or typed points,
 * HandleValue and HandleDistance take typed numbers, and OnEnter closes point or selection
 * collection. Each moves the active command on through _cmd, _step and the point lists _pts/_ptsZ,
 * which stay index-aligned with one level per point. A command that finishes edits _model, pushes
 * an undo step, calls NotifyEdited and then EndCommand, which clears all half-done state through
 * CancelInternal. The geometry helpers (LineMeet, OffsetPath, the divide and fillet arithmetic)
 * work in plan X/Y and use `with` to keep a vertex's level when they move it.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;
using BelvoVex.Core.Io;
using DrawingImage = BelvoVex.Core.Io.DrawingImage;

namespace BelvoVex.App.Controls;

/// <summary>The command step machine: clicks, typed values and Enter carry the active command
/// (_cmd / _step / _pts) through its prompts to its result in the drawing.</summary>
public sealed partial class DxfView
{
    /// <summary>Drops any half-done command state; the selection stays. <paramref name="keepCommand"/> keeps
    /// _cmd (only its steps are cleared); <paramref name="restoreLast"/> puts a grip-dragged object back.</summary>
    private void CancelInternal(bool keepCommand = false, bool restoreLast = true)
    {
        // In a grip drag the snapshot holds the geometry from before the drag. restoreLast puts
        // that geometry back and redraws. Otherwise the dragged shape stays and becomes one undo
        // step.
        if (_gripDrag && _gripEntity != null && _gripSnapshot != null)
        {
            if (restoreLast) { RestoreGeom(_gripEntity, _gripSnapshot); BuildSnaps(); RenderContent(); }
            else { _undo.Push(); NotifyEdited(); }
            // Mouse capture is released only if the control still holds it, so mouse input goes
            // back to normal routing after the drag.
            if (IsMouseCaptured) ReleaseMouseCapture();
        }
        _gripDrag = false; _gripEntity = null; _gripSnapshot = null;
        // With keepCommand the same command starts again from its first prompt rather than being
        // dropped.
        if (!keepCommand) _cmd = "";
        _step = 0;
        _pts.Clear(); _ptsZ.Clear();
        // Every flag that waits for typed input is reset, so a later typed value cannot be taken
        // as the answer to an old command's question.
        _collectingSel = _awaitText = _awaitDist = _awaitScale = _awaitCount = _awaitFilletR = false;
        _extendLine = _filletLine1 = _filletLine2 = null;
        _identified = null;
        _pendingImage = null;
        _plotWindowCb = null;
        // Redrawing the overlay removes the rubber bands and previews of the state just dropped.
        RenderOverlay();
    }

    /// <summary>Finishes the active command and returns to the command prompt.</summary>
    private void EndCommand()
    {
        CancelInternal();
        Prompt("Command:");
    }

    /// <summary>Finishes the active command and shows its result.</summary>
    private void CmdDone(string message)
    {
        EndCommand();
        // The message is shown after EndCommand, so it replaces the "Command:" prompt that
        // EndCommand has just shown.
        Prompt(message);
    }

    /// <summary>Adds a new object on the current layer (undoable).</summary>
    private void CmdAdd(DrawingEntity e)
    {
        // The object always goes on the current draw layer, whatever layer it was built with. The
        // undo snapshot is pushed after the add, so it includes the new object.
        e.Layer = DrawLayer;
        _model.Add(e);
        _undo.Push();
        NotifyEdited();
    }

    /// <summary>Enter (or a middle click): ends point collection, selection collection and the repeating commands.</summary>
    private void OnEnter()
    {
        // While a selection is being collected, Enter ends the selection, not the command.
        if (_collectingSel) { EndCollecting(); return; }
        switch (_cmd)
        {
            // An open polyline needs two vertices. With fewer, the case fails its guard and drops
            // to the plain end below, so nothing is added.
            case "PLINE" when _pts.Count >= 2: CommitPolyline(false); return;
            case "MEASURE" when _pts.Count >= 2:
                // Example: points (0,0), (3,0), (3,4) report a total of 7 over 2 segments.
                CmdDone($"MEASURE — total {Units.Len(OpenLength(_pts))} over {_pts.Count - 1} segment(s).");
                return;
            case "AREA" when _pts.Count >= 3:
            {
                // The points are copied first because EndCommand clears _pts through
                // CancelInternal.
                var pts = _pts.ToList();
                EndCommand();
                ReportArea(pts);
                return;
            }
            // These commands repeat until Enter. If they have too few points for a result, they
            // simply end. Enter does nothing for any other command.
            case "LINE" or "PLINE" or "MEASURE" or "AREA" or "POINT" or "ID" or "LABELPOINT" or "SELECT":
                EndCommand();
                return;
        }
    }

    /// <summary>The selection is complete: the command asks for its next input.</summary>
    private void EndCollecting()
    {
        // Enter with nothing selected keeps the selection open and prompts again.
        if (_sel.Count == 0) { Prompt(_cmd + " — select objects, then Enter."); return; }
        _collectingSel = false;
        switch (_cmd)
        {
            // The flag marks that the next typed input is the offset distance, not a point.
            case "OFFSET": _awaitDist = true; Prompt("OFFSET — offset distance (e.g. 1, 0.5, 250mm):"); break;
            case "EXTEND": Prompt("EXTEND — click near the end you want to extend."); break;
            case "SCALE": Prompt("SCALE — base point (click, or type E,N)."); break;
            case "DIVIDE": _awaitCount = true; Prompt("DIVIDE — number of segments (e.g. 4):"); break;
            default: Prompt(_cmd + " — base point."); break;
        }
        RenderContent(); RenderOverlay();
    }

    /// <summary>A picked or typed point (world, with its level when known) for the active command.</summary>
    private void HandlePoint(Point w, double? z)
    {
        // A click that hits a surface is handled there first, even during selection collection.
        if (HandleSurfaceClick(w, z)) return;
        if (_collectingSel)
        {
            var hit = HitTest(w);
            // A click on empty space adds nothing, and a click on an object already selected does
            // not add it twice.
            if (hit != null && !_sel.Contains(hit)) _sel.Add(hit);
            RenderContent(); RenderOverlay(); Status();
            return;
        }
        switch (_cmd)
        {
            case "LINE":
                // The first click only stores the start point. Each later click adds a segment
                // from the previous point, so the segments chain, and each end keeps its own
                // level.
                if (_step >= 1) CmdAdd(new DrawingLine { Start = Vz(_prev, _prevZ), End = Vz(w, z) });
                _prev = w; _prevZ = z; _step = 1;
                Prompt("LINE — next point (Enter to end):");
                break;
            case "POINT":
                // The counter is incremented before use, so the first point is 1. CancelInternal
                // does not reset it, so numbering carries on across commands.
                CmdAdd(new DrawingPoint { Position = Vz(w, z), Number = (++_pointCounter).ToString() });
                Prompt($"POINT {_pointCounter} — {Enh(w, Vz(w, z).Z)}");
                break;
            case "CIRCLE":
                // On the second click the radius is the distance from the centre. A zero radius is
                // ignored by CircleDone, and the command keeps waiting.
                if (_step == 1) { CircleDone(Dist(_basePt, w)); break; }
                _basePt = w; _baseZ = z; _step = 1;
                Prompt("CIRCLE — radius (click or type):");
                break;
            case "RECTANGLE":
                // CommitRectangle does not end the command itself, so EndCommand follows here.
                if (_step == 1) { CommitRectangle(_basePt, w); EndCommand(); break; }
                _basePt = w; _baseZ = z; _step = 1;
                Prompt("RECTANGLE — other corner (click, or type length,width):");
                break;
            case "PLINE":
                _pts.Add(w); _ptsZ.Add(z);
                Prompt("PLINE — next point (Enter to end, C to close):");
                break;
            case "ARC":
                _pts.Add(w); _ptsZ.Add(z);
                // The third click fits a circle through all three points. If they lie in a line,
                // only the third point is removed from both lists, so they stay aligned and the
                // user can pick again.
                if (_pts.Count == 1) Prompt("ARC — second point:");
                else if (_pts.Count == 2) Prompt("ARC — end point:");
                else if (!Circumcircle(_pts[0], _pts[1], w, out var cc, out var rr))
                {
                    _pts.RemoveAt(2); _ptsZ.RemoveAt(2);
                    Prompt("ARC — the three points are in line; pick another end point:");
                }
                else
                {
                    // The start and end angles are chosen so the arc passes through the middle
                    // point. The arc takes the level of the first point.
                    var (a0, a1) = ArcAnglesThrough(cc, _pts[0], _pts[1], w);
                    CmdAdd(new DrawingArc { Center = Vz(cc, _ptsZ[0]), Radius = rr, StartAngleDeg = a0, EndAngleDeg = a1 });
                    EndCommand();
                }
                break;
            case "TEXT":
                // TEXT waits for the typed string here, and HandleText places it at the stored
                // point and level.
                _textPt = w; _baseZ = z; _awaitText = true;
                Prompt("TEXT — type the text, then Enter:");
                break;
            case "LABELPOINT":
                // The label is set half a text height up and right of the point, so it does not
                // sit on the marker. Its text is the point's coordinates.
                CmdAdd(new DrawingText
                {
                    Position = Vz(new Point(w.X + TextHeight * 0.5, w.Y + TextHeight * 0.5), z),
                    Value = Enh(w, z), Height = TextHeight,
                });
                break;
            case "ID":
                // ID keeps the last identified point and raises PointPicked. The command stays
                // active for further clicks.
                _identified = (w, z);
                PointPicked?.Invoke(w.X, w.Y, z);
                Prompt(Enh(w, z));
                break;
            case "MEASURE":
                _pts.Add(w); _ptsZ.Add(z);
                // Example: previous point (0,0) and click (3,4) give a segment of 5 and a running
                // total that includes it.
                if (_pts.Count >= 2)
                    Prompt($"MEASURE — {Units.Len(Dist(_pts[^2], w))} @ {BearingDeg(_pts[^2], w):F1}° · total {Units.Len(OpenLength(_pts))}. Enter/Esc to finish.");
                break;
            case "AREA":
                // AREA only collects points here. OnEnter reports the area once there are at least
                // three.
                _pts.Add(w); _ptsZ.Add(z);
                break;
            case "DIMALIGNED" or "DIMLINEAR" or "DIMANGULAR":
            {
                _pts.Add(w); _ptsZ.Add(z);
                // The third click completes all three kinds. The earlier clicks only advance the
                // prompt.
                var kind = _cmd == "DIMALIGNED" ? DimKind.Aligned : _cmd == "DIMLINEAR" ? DimKind.Linear : DimKind.Angular;
                string name = kind == DimKind.Aligned ? "ALIGNED DIM" : kind == DimKind.Linear ? "LINEAR DIM" : "ANGULAR DIM";
                if (_pts.Count == 3) DimDone(kind, _pts[0], _pts[1], _pts[2]);
                else if (kind == DimKind.Angular) Prompt(name + (_pts.Count == 1 ? " — first leg point:" : " — second leg point:"));
                else Prompt(name + (_pts.Count == 1 ? " — second point:" : " — dimension line location:"));
                break;
            }
            case "DIMRADIUS":
            {
                // The dimension point is on the circle toward the click, at c + unit(w − c)·R.
                // Example: centre (0,0), R 2 and click (3,4) give (1.2,1.6). It is passed as both
                // P2 and P3.
                if (NearestCircle(w) is not { } circle) { Prompt("RADIUS DIM — no circle there; click on a circle:"); break; }
                var c = P(circle.Center);
                var onCircle = Add(c, Scale(Unit(Sub(w, c)), circle.Radius));
                DimDone(DimKind.Radius, c, onCircle, onCircle);
                break;
            }
            case "MOVE" or "COPY" or "ROTATE":
            {
                // The first click sets the base point. The second click either gives ROTATE its
                // angle or gives MOVE/COPY the displacement.
                if (_step == 0)
                {
                    _basePt = w; _baseZ = z; _step = 1;
                    Prompt(_cmd == "ROTATE" ? "ROTATE — rotation angle (click, or type degrees):" : _cmd + " — second point.");
                    break;
                }
                // The angle is measured counter-clockwise from east at the base point, in radians.
                // Example: base (0,0) and click (0,1) give π/2.
                if (_cmd == "ROTATE") { RotateDone(Math.Atan2(w.Y - _basePt.Y, w.X - _basePt.X)); break; }
                double dx = w.X - _basePt.X, dy = w.Y - _basePt.Y;
                foreach (var e in _sel.ToList())
                {
                    // MOVE translates each selected object in place. COPY translates a clone
                    // instead, adds it and leaves the original where it was.
                    var t = _cmd == "MOVE" ? e : e.Clone();
                    t.Translate(dx, dy);
                    if (t != e) _model.Add(t);
                }
                // The whole move or copy is a single undo step.
                _undo.Push(); NotifyEdited();
                EndCommand();
                break;
            }
            case "OFFSET":
                // Before a distance has been typed (_step 0), clicks are refused.
                if (_step == 0) Prompt("Enter a distance like 1, 0.5, 250mm, 1.2cm.");
                else OffsetToward(w);
                break;
            case "EXTEND":
                ExtendAt(w);
                break;
            case "SCALE":
                // Once the base point is set, clicks are refused until a scale factor is typed.
                if (_awaitScale) { Prompt("Enter a scale factor greater than zero (e.g. 0.001 or 1000)."); break; }
                _basePt = w; _baseZ = z; _awaitScale = true;
                Prompt("SCALE — scale factor (e.g. 2 or 0.5):");
                break;
            case "DIVIDE":
                Prompt("Enter a whole number of segments, 2 or more (e.g. 4).");
                break;
            case "FILLET":
            {
                if (_awaitFilletR) { Prompt("Enter a radius (0 or more)."); break; }
                if (HitTest(w) is not DrawingLine fl) { Prompt("FILLET — click a line."); break; }
                if (_filletLine1 == null) { _filletLine1 = fl; Prompt("FILLET — click the second line."); }
                else if (fl != _filletLine1 && LineMeet(P(_filletLine1.Start), P(_filletLine1.End), P(fl.Start), P(fl.End), out _, out _) != null)
                {
                    _filletLine2 = fl; _awaitFilletR = true;
                    Prompt("FILLET — radius (0 for a sharp corner):");
                }
                else Prompt("FILLET — click a second line that is not parallel to the first.");
                break;
            }
            case "COPYBASE":
                // The copy sets _clipBase to the selection's lower-left corner. Assigning the
                // click afterwards overrides it, so COPYBASE pastes relative to the picked point.
                CopySelectionToClipboard();
                _clipBase = w;
                CmdDone($"Copied {_clip.Count} object(s) with base point {Enh(w, z)}.");
                break;
            case "PASTE":
            {
                // A pending picture is placed instead of pasting the clipboard.
                if (_pendingImage != null) { PlaceImage(_pendingImage, w); break; }
                // If the layer count changes, pasted objects brought in new layers, so the pens
                // are rebuilt and listeners are told.
                int layers = _model.Layers.Count;
                foreach (var e in _clip)
                {
                    // Each paste adds clones, so the clipboard entities themselves are never put
                    // in the model.
                    var k = e.Clone();
                    // The offset is click minus clipboard base, so the base point lands on the
                    // click.
                    k.Translate(w.X - _clipBase.X, w.Y - _clipBase.Y);
                    _model.Add(k);
                }
                if (_model.Layers.Count != layers) { BuildLayerPens(); LayersChanged?.Invoke(); }
                _undo.Push(); NotifyEdited();
                CmdDone($"Pasted {_clip.Count} object(s).");
                break;
            }
            case "HATCH":
                HatchAt(w);
                break;
            case "PLOTWIN":
            {
                if (_step == 0) { _basePt = w; _step = 1; Prompt("PRINT WINDOW — click the opposite corner."); break; }
                // The callback and first corner are read before EndCommand clears them. Min/max
                // normalise the box, so either diagonal order works.
                var cb = _plotWindowCb; var b = _basePt;
                EndCommand();
                cb?.Invoke((Math.Min(b.X, w.X), Math.Min(b.Y, w.Y), Math.Max(b.X, w.X), Math.Max(b.Y, w.Y)));
                break;
            }
        }
        // The overlay is redrawn after every point, so the prompts' previews follow the new state.
        RenderOverlay();
    }

    /// <summary>A bare number typed on the command line.</summary>
    private void HandleValue(double v)
    {
        // The typed number is read as a length in the current unit and converted to metres. ROTATE
        // uses the raw value as degrees instead.
        double m = Units.LengthToMetres(v);
        switch (_cmd)
        {
            // The `when` guards send a number typed at any other step to the "Didn't understand"
            // prompt.
            case "CIRCLE" when _step == 1: CircleDone(m); return;
            case "OFFSET" or "EXTEND": HandleDistance(m); return;
            case "ROTATE" when _step == 1: RotateDone(v * Math.PI / 180); return;
            // With two points picked, the number is the signed distance of the dimension line from
            // the midpoint, to the left of p0→p1 when positive. Example: (0,0), (4,0) and 1 m give
            // a third point at (2,1).
            case "DIMALIGNED" or "DIMLINEAR" when _pts.Count == 2:
            {
                var u = Unit(Sub(_pts[1], _pts[0]));
                DimDone(_cmd == "DIMALIGNED" ? DimKind.Aligned : DimKind.Linear, _pts[0], _pts[1],
                    Add(Mid(_pts[0], _pts[1]), Scale(new Point(-u.Y, u.X), m)));
                return;
            }
        }
        Prompt("Didn't understand '" + v.ToString(CultureInfo.InvariantCulture) + "'.");
    }

    /// <summary>TEXT: the typed value, placed at the picked insertion point.</summary>
    private void HandleText(string text)
    {
        // The text takes the level stored with the insertion click.
        CmdAdd(new DrawingText { Position = Vz(_textPt, _baseZ), Value = text, Height = TextHeight });
        EndCommand();
    }

    /// <summary>A typed distance (metres): OFFSET's offset, or the length EXTEND adds to the picked end.</summary>
    private void HandleDistance(double d)
    {
        // Zero or negative distances are refused, and the command keeps waiting.
        if (d <= 0) { Prompt("Enter a distance like 1, 0.5, 250mm, 1.2cm."); return; }
        if (_cmd == "OFFSET")
        {
            // Setting _step to 1 is what lets later clicks reach OffsetToward.
            _offsetDist = d; _awaitDist = false; _step = 1;
            Prompt("OFFSET — click on the side to offset to.");
            return;
        }
        // A typed length only applies after ExtendAt has chosen a line and an end.
        if (_extendLine is not { } l) { Prompt("EXTEND — click near the end you want to extend."); return; }
        // `from` is the far end and `end` is the picked end, and the new end is end + unit(end −
        // from)·d. Example: line (0,0)–(2,0) with the (2,0) end picked and d 1 gives (3,0).
        Point from = P(_extendEnd == 0 ? l.End : l.Start), end = P(_extendEnd == 0 ? l.Start : l.End);
        MoveLineEnd(l, _extendEnd, Add(end, Scale(Unit(Sub(end, from)), d)));
        _undo.Push(); NotifyEdited();
        EndCommand();
    }

    /// <summary>Parses a typed length in any supported unit to metres.</summary>
    private static bool ParseDistance(string s, out double metres) => Units.ParseLength(s, out metres);

    /// <summary>Origin of the rubber band (polar / relative entry): LINE's last point, PLINE's last vertex.</summary>
    private Point RubberFrom() => _cmd == "PLINE" && _pts.Count > 0 ? _pts[^1] : _prev;
    /// <summary>
    /// This is the level counterpart of RubberFrom, taken from the same point.
    /// </summary>
    private double? RubberFromZ() => _cmd == "PLINE" && _ptsZ.Count > 0 ? _ptsZ[^1] : _prevZ;

    /// <summary>PLINE: the picked vertices as a polyline (closed on C), then the command ends.</summary>
    private void CommitPolyline(bool closed)
    {
        // A closed polyline needs three vertices and an open one needs two. Otherwise the command
        // stays and keeps its points.
        if (_pts.Count < (closed ? 3 : 2)) { Prompt("PLINE — pick at least 3 points before C to close."); return; }
        var pl = new DrawingPolyline { Closed = closed };
        for (int i = 0; i < _pts.Count; i++) pl.Vertices.Add(Vz(_pts[i], _ptsZ[i]));
        CmdAdd(pl);
        EndCommand();
    }

    /// <summary>RECTANGLE: a closed four-vertex polyline on the corners a and b.</summary>
    private void CommitRectangle(Point a, Point b)
    {
        var pl = new DrawingPolyline { Closed = true };
        // The corners run a, (b.X,a.Y), b, (a.X,b.Y) around the box, all at the first corner's
        // level.
        foreach (var q in new[] { a, new Point(b.X, a.Y), b, new Point(a.X, b.Y) }) pl.Vertices.Add(Vz(q, _baseZ));
        CmdAdd(pl);
    }

    /// <summary>
    /// A non-positive radius is ignored, and the command stays at the radius step.
    /// </summary>
    private void CircleDone(double r)
    {
        if (r <= 0) return;
        CmdAdd(new DrawingCircle { Center = Vz(_basePt, _baseZ), Radius = r });
        EndCommand();
    }

    /// <summary>ROTATE: turns the selection about the base point (radians, counter-clockwise).</summary>
    private void RotateDone(double ang)
    {
        // Every selected object turns in place about the base point, and the whole turn is one
        // undo step.
        foreach (var e in _sel) e.Rotate(_basePt.X, _basePt.Y, ang);
        _undo.Push(); NotifyEdited();
        EndCommand();
    }

    /// <summary>
    /// The dimension takes the current text height, arrow size and decimal settings.
    /// </summary>
    private void DimDone(DimKind kind, Point p1, Point p2, Point p3)
    {
        CmdAdd(new DrawingDimension
        {
            Kind = kind, P1 = V(p1), P2 = V(p2), P3 = V(p3),
            TextHeight = _dimTextH, ArrowSize = _dimArrow, Decimals = _dimDecimals,
        });
        EndCommand();
    }

    /// <summary>SCALE: scales the selection about the base point.</summary>
    private void ScaleSelection(double f)
    {
        // Each selected object is scaled about the base point as one undo step. The command is not
        // ended here.
        foreach (var e in _sel) e.Scale(_basePt.X, _basePt.Y, f);
        _undo.Push(); NotifyEdited();
        Prompt($"Scaled {_sel.Count} object(s) by {f.ToString(CultureInfo.InvariantCulture)}.");
    }

    /// <summary>DIVIDE: points at equal steps along the selected line, polyline, arc or circle
    /// (n − 1 points on an open path, n on a closed one).</summary>
    private void DoDivide(int n)
    {
        // Only the first selected object that qualifies is divided. A polyline needs at least two
        // vertices.
        var e = _sel.FirstOrDefault(x => x is DrawingLine or DrawingPolyline { Vertices.Count: >= 2 } or DrawingArc or DrawingCircle);
        if (e == null) { Prompt("DIVIDE — select a line, polyline, arc or circle first."); return; }
        bool closed = e is DrawingCircle or DrawingPolyline { Closed: true };
        var at = new List<Vertex>();
        if (e is DrawingCircle or DrawingArc)
        {
            // An arc's span is its end angle minus its start angle, normalised. A circle starts at
            // 0° with a full 360°.
            var (c, r, a0, span) = e is DrawingArc a
                ? (a.Center, a.Radius, a.StartAngleDeg, NormDeg(a.EndAngleDeg - a.StartAngleDeg))
                : (((DrawingCircle)e).Center, ((DrawingCircle)e).Radius, 0.0, 360.0);
            // A zero span is taken as a full turn.
            if (span < 1e-9) span = 360;
            // Closed shapes start at k = 0, so the start point is included and n points result.
            // Open ones start at 1, which skips both ends and gives n − 1. Example: an arc from 0°
            // to 90° with n 3 gets points at 30° and 60°.
            for (int k = closed ? 0 : 1; k < n; k++)
            {
                double t = (a0 + span * k / n) * Math.PI / 180;
                at.Add(c with { X = c.X + r * Math.Cos(t), Y = c.Y + r * Math.Sin(t) });
            }
        }
        else
        {
            // For a closed polyline the first vertex is repeated, so the closing segment counts in
            // the length and the walk.
            var v = e is DrawingLine l ? new List<Vertex> { l.Start, l.End } : new List<Vertex>(((DrawingPolyline)e).Vertices);
            if (closed) v.Add(v[0]);
            double total = 0;
            for (int i = 1; i < v.Count; i++) total += Dist(P(v[i - 1]), P(v[i]));
            for (int k = closed ? 0 : 1; k < n; k++)
            {
                // s is the distance along the path. The loop subtracts whole segment lengths until
                // s lies in segment i, stopping at the last segment so rounding cannot run past
                // it. Example: line (0,0)–(10,0) with n 4 gives x 2.5, 5 and 7.5.
                double s = total * k / n, seg;
                int i = 1;
                while ((seg = Dist(P(v[i - 1]), P(v[i]))) < s && i < v.Count - 1) { s -= seg; i++; }
                // A zero-length segment gives a fraction of 0. The level is interpolated with X
                // and Y.
                double f = seg > 0 ? s / seg : 0;
                Vertex p0 = v[i - 1], p1 = v[i];
                at.Add(new Vertex(p0.X + f * (p1.X - p0.X), p0.Y + f * (p1.Y - p0.Y), p0.Z + f * (p1.Z - p0.Z)));
            }
        }
        // The points bypass CmdAdd, so all of them form a single undo step on the current layer.
        foreach (var q in at) _model.Add(new DrawingPoint { Position = q, Layer = DrawLayer });
        _undo.Push(); NotifyEdited();
        Prompt($"DIVIDE — {at.Count} point(s) placed.");
    }

    /// <summary>FILLET: runs both lines to their meeting point; with r &gt; 0 they stop at the tangent
    /// points instead and the arc of radius r joins them.</summary>
    private void DoFillet(DrawingLine a, DrawingLine b, double r)
    {
        if (LineMeet(P(a.Start), P(a.End), P(b.Start), P(b.End), out _, out _) is not { } x) return;
        // For each line, the end nearer the meeting point is the one that moves. Ties go to the
        // start.
        int ea = Dist(x, P(a.Start)) <= Dist(x, P(a.End)) ? 0 : 1, eb = Dist(x, P(b.Start)) <= Dist(x, P(b.End)) ? 0 : 1;
        // ua and ub are unit directions from the meeting point toward each line's far end.
        Point ua = Unit(Sub(P(ea == 0 ? a.End : a.Start), x)), ub = Unit(Sub(P(eb == 0 ? b.End : b.Start), x));
        // half is half the angle between the lines. The clamp stops rounding pushing the dot
        // product outside the Acos range.
        double half = Math.Acos(Math.Clamp(Dot(ua, ub), -1, 1)) / 2;
        if (r <= 0 || half < 1e-9) { MoveLineEnd(a, ea, x); MoveLineEnd(b, eb, x); }
        else
        {
            // The tangent points lie r/tan(half) along each line and the centre lies r/sin(half)
            // along the bisector. Example: a right angle with r 1 gives tangent distance 1 and
            // centre distance √2.
            double t = r / Math.Tan(half);
            Point ta = Add(x, Scale(ua, t)), tb = Add(x, Scale(ub, t)), c = Add(x, Scale(Unit(Add(ua, ub)), r / Math.Sin(half)));
            MoveLineEnd(a, ea, ta); MoveLineEnd(b, eb, tb);
            double s = Ang(c, ta), e = Ang(c, tb);
            // Start and end are swapped when needed so the arc runs the short way, 180° or less,
            // counter-clockwise. The arc takes the level of line a's start.
            if (NormDeg(e - s) > 180) (s, e) = (e, s);
            _model.Add(new DrawingArc { Center = new Vertex(c.X, c.Y, a.Start.Z), Radius = r, StartAngleDeg = s, EndAngleDeg = e, Layer = DrawLayer });
        }
        _undo.Push(); NotifyEdited();
    }

    /// <summary>ERASE: removes the selection (undoable).</summary>
    private void DoErase()
    {
        if (_sel.Count == 0) { Prompt("Select objects first, then Erase."); return; }
        int n = _sel.Count;
        // All selected objects are removed, then the selection is emptied, in one undo step.
        foreach (var e in _sel) _model.Remove(e);
        _sel.Clear();
        _undo.Push(); NotifyEdited();
        Prompt($"Erased {n} object(s).");
    }

    /// <summary>EXPLODE: each selected polyline becomes its segments as lines.</summary>
    private void DoExplode()
    {
        var pls = _sel.OfType<DrawingPolyline>().ToList();
        if (pls.Count == 0) { Prompt("Select polylines first, then Explode."); return; }
        int n = 0;
        foreach (var pl in pls)
        {
            var v = pl.Vertices;
            // A closed polyline with more than two vertices gets the closing segment through the
            // modulo. An open one gets vertex count − 1 segments. Each line keeps the polyline's
            // layer and colour.
            int segs = pl.Closed && v.Count > 2 ? v.Count : v.Count - 1;
            for (int i = 0; i < segs; i++, n++)
                _model.Add(new DrawingLine { Start = v[i], End = v[(i + 1) % v.Count], Layer = pl.Layer, Color = pl.Color });
            _model.Remove(pl);
            _sel.Remove(pl);
        }
        _undo.Push(); NotifyEdited();
        Prompt($"Exploded {pls.Count} polyline(s) into {n} line(s).");
    }

    /// <summary>Copies the selection into the clipboard; its base is the selection's lower-left corner.</summary>
    private void CopySelectionToClipboard()
    {
        _clip.Clear();
        _clip.AddRange(_sel.Select(e => e.Clone()));
        // The base is the smallest min-X and min-Y over the bounding boxes of the selected
        // objects.
        double x = double.MaxValue, y = double.MaxValue;
        foreach (var e in _sel)
            if (EntityBounds(e) is { } bb) { x = Math.Min(x, bb.Item1); y = Math.Min(y, bb.Item2); }
        _clipBase = new Point(x, y);
        Prompt($"Copied {_clip.Count} object(s) to the clipboard.");
    }

    /// <summary>HATCH: asks for a click inside the closed area to fill.</summary>
    private void StartHatch() => Prompt("HATCH — click inside a closed area.");

    /// <summary>HATCH: fills the closed area around the click with hatch lines on the hatch layer.</summary>
    private void HatchAt(Point w)
    {
        // TraceBoundary returns null when no closed region surrounds the click.
        if (TraceBoundary(w) is not { } boundary) { Prompt("HATCH — no closed boundary around that point; click inside a closed area."); return; }
        var holes = FindHatchHoles(boundary);
        int layers = _model.Layers.Count, n = 0;
        // The hatch is stored as separate lines on the hatch layer. A HatchRec keeps the boundary,
        // holes, style and spacing with them.
        foreach (var (s, e) in GenerateHatchSegments(boundary, holes, _hatchStyle, _hatchSpacing))
        { _model.Add(new DrawingLine { Start = V(s), End = V(e), Layer = HatchLayer }); n++; }
        _hatches.Add(new HatchRec { Boundary = boundary, Holes = holes, Style = _hatchStyle, Spacing = _hatchSpacing });
        if (_model.Layers.Count != layers) { BuildLayerPens(); LayersChanged?.Invoke(); }
        _undo.Push(); NotifyEdited();
        // The style index is clamped, so an out-of-range style still picks a name.
        CmdDone($"Hatched — {n} line(s) at {_hatchSpacing:0.###} m, {HatchNames[Math.Clamp(_hatchStyle, 0, HatchNames.Length - 1)]}.");
    }

    /// <summary>The plan segments a hatch boundary may follow: visible lines, polylines, circles and arcs
    /// (hatch lines themselves excluded).</summary>
    private List<(Point, Point)> GatherHatchSegments(Point p)
    {
        var segs = new List<(Point, Point)>();
        // PolysOf turns each qualifying object into point chains, and each pair of neighbouring
        // points becomes one segment.
        foreach (var e in _model.AllEntities())
            if (e is DrawingLine or DrawingPolyline or DrawingCircle or DrawingArc && !Hidden(e) && e.Layer != HatchLayer)
                foreach (var poly in PolysOf(e))
                    for (int i = 0; i + 1 < poly.Length; i++) segs.Add((poly[i], poly[i + 1]));
        return segs;
    }

    /// <summary>Starts placing a picture file: its lower-left corner is the next click.</summary>
    public void StartPasteImage(string path)
    {
        // Any running command is cancelled first. PASTE with a pending path then sends the next
        // click to PlaceImage.
        CancelInternal();
        _pendingImage = path;
        _cmd = "PASTE"; _step = 0;
        Prompt("PASTE IMAGE — lower-left corner (click, or type E,N):");
    }

    /// <summary>Places the pending picture with its lower-left corner at w, a tenth of the view wide.</summary>
    private void PlaceImage(string path, Point w)
    {
        int pw, ph;
        try
        {
            // Only the first frame's pixel size is read, for the aspect ratio. OnLoad reads the
            // file at once, so a bad file fails here.
            var frame = BitmapDecoder.Create(new Uri(System.IO.Path.GetFullPath(path)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            pw = frame.PixelWidth; ph = frame.PixelHeight;
        }
        catch (Exception ex) { CmdDone("Couldn't read the image: " + ex.Message); return; }
        // The width is a tenth of the view's width in world units, and the height keeps the aspect
        // ratio. Example: a 1000 px view at 10 px/m is 100 m wide, so a 400×200 image becomes 10×5
        // m.
        double width = ActualWidth / _scale / 10;
        CmdAdd(new DrawingImage { Path = path, Position = V(w), Width = width, Height = width * ph / Math.Max(pw, 1) });
        CmdDone("Image placed.");
    }

    /// <summary>OFFSET: a copy of each selected line / polyline at the offset distance, on the clicked side.</summary>
    private void OffsetToward(Point w)
    {
        int n = 0;
        foreach (var e in _sel.ToList())
        {
            // A line becomes a two-vertex list. Polylines need at least two vertices, and anything
            // else is skipped.
            List<Vertex>? v = e is DrawingLine l ? new() { l.Start, l.End } : e is DrawingPolyline { Vertices.Count: >= 2 } pl ? pl.Vertices : null;
            if (v == null) continue;
            bool closed = e is DrawingPolyline { Closed: true };
            var p = v.Select(P).ToList();
            int segs = closed ? p.Count : p.Count - 1, k = 0;
            // k is the segment nearest the click, and the offset side is judged against that
            // segment.
            for (int i = 1; i < segs; i++)
                if (SegDist(w, p[i], p[(i + 1) % p.Count]) < SegDist(w, p[k], p[(k + 1) % p.Count])) k = i;
            Point s0 = p[k], s1 = p[(k + 1) % p.Count];
            // A positive cross product means the click is left of the segment's direction, which
            // gives a positive offset.
            bool left = (s1.X - s0.X) * (w.Y - s0.Y) - (s1.Y - s0.Y) * (w.X - s0.X) > 0;
            var q = OffsetPath(p, closed, left ? _offsetDist : -_offsetDist);
            var c = e.Clone();
            // Only X and Y are replaced, so each vertex keeps its level. The clone keeps the other
            // properties.
            if (c is DrawingLine cl) { cl.Start = v[0] with { X = q[0].X, Y = q[0].Y }; cl.End = v[1] with { X = q[1].X, Y = q[1].Y }; }
            else
            {
                var cv = ((DrawingPolyline)c).Vertices;
                for (int i = 0; i < cv.Count; i++) cv[i] = cv[i] with { X = q[i].X, Y = q[i].Y };
            }
            _model.Add(c);
            n++;
        }
        // With no line or polyline offset, the command ends without an undo step.
        if (n == 0) { CmdDone("OFFSET — select a line or polyline."); return; }
        _undo.Push(); NotifyEdited();
        CmdDone($"OFFSET — {n} object(s) offset by {Units.Len(_offsetDist)}.");
    }

    /// <summary>The path moved sideways by d (to the left of its direction when positive), corners mitred.</summary>
    private static List<Point> OffsetPath(List<Point> p, bool closed, double d)
    {
        int n = p.Count, m = closed ? n : n - 1;
        var seg = new List<(Point A, Point B)>();
        for (int i = 0; i < m; i++)
        {
            // o is the left normal (−u.Y, u.X) scaled by d. Example: segment (0,0)→(1,0) with d 2
            // is shifted by (0,2).
            Point a = p[i], b = p[(i + 1) % n], u = Unit(Sub(b, a)), o = new(-u.Y * d, u.X * d);
            seg.Add((Add(a, o), Add(b, o)));
        }
        var q = new List<Point>();
        for (int i = 0; i < n; i++)
        {
            // The ends of an open path take the shifted segment ends. Every other vertex is where
            // the neighbouring shifted segments meet. Parallel neighbours fall back to the next
            // segment's shifted start.
            if (!closed && i == 0) q.Add(seg[0].A);
            else if (!closed && i == n - 1) q.Add(seg[m - 1].B);
            else
            {
                var (s1, s2) = (seg[(i - 1 + m) % m], seg[i % m]);
                q.Add(LineMeet(s1.A, s1.B, s2.A, s2.B, out _, out _) ?? s2.A);
            }
        }
        return q;
    }

    /// <summary>EXTEND: runs the selected line's end nearest the click on to the first visible line or
    /// polyline segment ahead; with nothing ahead, asks for the length to add.</summary>
    private void ExtendAt(Point w)
    {
        // Only the first selected line is extended.
        if (_sel.OfType<DrawingLine>().FirstOrDefault() is not { } l) { CmdDone("EXTEND — select a line first."); return; }
        _extendLine = l;
        // The nearer end is the one extended, and a tie picks the start.
        _extendEnd = Dist(w, P(l.Start)) <= Dist(w, P(l.End)) ? 0 : 1;
        Point from = P(_extendEnd == 0 ? l.End : l.Start), end = P(_extendEnd == 0 ? l.Start : l.End);
        double best = double.MaxValue;
        foreach (var e in _model.AllEntities())
            if (e != l && !Hidden(e) && e is DrawingLine or DrawingPolyline)
                foreach (var poly in PolysOf(e))
                    for (int i = 0; i + 1 < poly.Length; i++)
                        if (LineMeet(from, end, poly[i], poly[i + 1], out double ta, out double tb) != null
                            && ta > 1 + 1e-9 && ta < best && tb >= -1e-9 && tb <= 1 + 1e-9) best = ta;
        if (best == double.MaxValue)
        {
            // With nothing ahead, the next typed number goes through HandleValue to
            // HandleDistance, using the line and end stored above.
            _awaitDist = true;
            Prompt("EXTEND — nothing to meet ahead; type the length to add (e.g. 1, 0.5, 250mm):");
            return;
        }
        MoveLineEnd(l, _extendEnd, new Point(from.X + best * (end.X - from.X), from.Y + best * (end.Y - from.Y)));
        _undo.Push(); NotifyEdited();
        EndCommand();
    }

    /// <summary>Moves a line's start (end 0) or end (1) to p in plan, keeping its level.</summary>
    private static void MoveLineEnd(DrawingLine l, int end, Point p)
    {
        if (end == 0) l.Start = l.Start with { X = p.X, Y = p.Y };
        else l.End = l.End with { X = p.X, Y = p.Y };
    }

    /// <summary>Where the unbounded lines a1–a2 and b1–b2 meet (null when parallel), with the
    /// parameters along each (0 at a1 / b1, 1 at a2 / b2).</summary>
    private static Point? LineMeet(Point a1, Point a2, Point b1, Point b2, out double ta, out double tb)
    {
        // Both outs are set first, so they have values even when null is returned.
        ta = tb = 0;
        // den is the cross product of the two directions. A value near zero means parallel or
        // zero-length lines.
        double den = (a2.X - a1.X) * (b2.Y - b1.Y) - (a2.Y - a1.Y) * (b2.X - b1.X);
        if (Math.Abs(den) < 1e-12) return null;
        // Example: a (0,0)–(2,0) and b (1,−1)–(1,1) give den 4, ta 0.5 and tb 0.5, meeting at
        // (1,0).
        ta = ((b1.X - a1.X) * (b2.Y - b1.Y) - (b1.Y - a1.Y) * (b2.X - b1.X)) / den;
        tb = ((b1.X - a1.X) * (a2.Y - a1.Y) - (b1.Y - a1.Y) * (a2.X - a1.X)) / den;
        return new Point(a1.X + ta * (a2.X - a1.X), a1.Y + ta * (a2.Y - a1.Y));
    }

    /// <summary>"E … N … H …" of a point (H "—" when its level is unknown).</summary>
    private static string Enh(Point w, double? z) => string.Create(CultureInfo.InvariantCulture,
        $"E {w.X:F3}  N {w.Y:F3}  H {(z is { } h ? h.ToString("F3", CultureInfo.InvariantCulture) : "—")}");

    /// <summary>
    /// This sums the distances between consecutive points, which is 0 for fewer than two points.
    /// </summary>
    private static double OpenLength(IReadOnlyList<Point> p)
    {
        double s = 0;
        for (int i = 1; i < p.Count; i++) s += Dist(p[i - 1], p[i]);
        return s;
    }
}
