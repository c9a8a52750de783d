/*
 * Provides grip editing for one selected line, polyline or circle, plus the snap-mode switch.
 * GripPoints lists each editable world point with an id, and HitGrip matches the mouse against
 * those points in screen space. StartGrip, DoGripDrag and EndGrip share the _grip* fields and must
 * run in that order. StartGrip keeps a clone of the entity, each drag step moves the chosen point
 * on the live entity, and EndGrip pushes an undo step that copies the clone's geometry back.
 * Setting Snaps rebuilds the snap points and redraws the overlay.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BelvoVex.Core.Io;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    /// <summary>
    /// Ids are the line end (0 start, 1 end), the polyline vertex index, or for a circle 0 for the
    /// centre and 1 for the point at the east end of the radius.
    /// </summary>
    private static IEnumerable<(Point w, int id)> GripPoints(DrawingEntity e)
    {
        switch (e)
        {
            case DrawingLine l: yield return (P(l.Start), 0); yield return (P(l.End), 1); yield break;
            case DrawingPolyline pl:
                for (int i = 0; i < pl.Vertices.Count; i++) yield return (P(pl.Vertices[i]), i);
                yield break;
            case DrawingCircle c: yield return (P(c.Center), 0); yield return (new Point(c.Center.X + c.Radius, c.Center.Y), 1); yield break;
        }
    }

    private int HitGrip(Point screen)
    {
        // Grips exist only when exactly one entity is selected.
        if (_sel.Count != 1) return -1;
        foreach (var (w, id) in GripPoints(_sel[0]))
        {
            var g = W2S(w);
            // The hit box is ±6 px around the grip. When grips overlap, the first one listed wins.
            if (Math.Abs(g.X - screen.X) <= 6 && Math.Abs(g.Y - screen.Y) <= 6) return id;
        }
        return -1;
    }

    private void StartGrip(DrawingEntity e, int id)
    {
        _gripDrag = true; _gripEntity = e; _gripIndex = id;
        _gripSnapshot = e.Clone();
        CaptureMouse();
        Prompt("Drag the grip; release to set. (Extends/shortens the object.)");
    }

    private void DoGripDrag()
    {
        // A live snap is used before the raw mouse position.
        var w = _hasSnap ? new Point(_snap.X, _snap.Y) : _mouseWorld;
        switch (_gripEntity)
        {
            case DrawingLine l:
                if (_gripIndex == 0) l.Start = new Vertex(w.X, w.Y, l.Start.Z); else l.End = new Vertex(w.X, w.Y, l.End.Z);
                break;
            // The index guard keeps an out-of-range id from throwing if the vertex list changed.
            case DrawingPolyline pl when _gripIndex >= 0 && _gripIndex < pl.Vertices.Count:
                pl.Vertices[_gripIndex] = new Vertex(w.X, w.Y, pl.Vertices[_gripIndex].Z);
                break;
            case DrawingCircle c:
                if (_gripIndex == 0) c.Center = new Vertex(w.X, w.Y, c.Center.Z);
                else c.Radius = Math.Max(1e-6, Dist(P(c.Center), w));
                break;
        }
        RenderContent(); RenderOverlay(); Status();
    }

    private void EndGrip()
    {
        _gripDrag = false;
        ReleaseMouseCapture();
        // Locals are taken before the fields are cleared below, so the undo closure keeps the
        // entity and its snapshot.
        var ent = _gripEntity; var snap = _gripSnapshot;
        if (ent != null && snap != null)
            _undo.Push(() => { RestoreGeom(ent, snap); BuildSnaps(); RenderContent(); RenderOverlay(); });
        _gripEntity = null; _gripSnapshot = null;
        BuildSnaps();
        Prompt("Edited.");
    }

    private static void RestoreGeom(DrawingEntity target, DrawingEntity src)
    {
        switch (target)
        {
            // Geometry is copied only between entities of the same kind; a mismatched pair is left
            // alone.
            case DrawingLine l when src is DrawingLine sl: l.Start = sl.Start; l.End = sl.End; break;
            case DrawingPolyline pl when src is DrawingPolyline sp: pl.Vertices.Clear(); pl.Vertices.AddRange(sp.Vertices); break;
            case DrawingCircle c when src is DrawingCircle sc: c.Center = sc.Center; c.Radius = sc.Radius; break;
        }
    }

    // ---------------------------------------------------------------
    // Optional geodetic / engineering snap toggles (set by the window)
    // ---------------------------------------------------------------
    public SnapMode Snaps
    {
        get => _snapModes;
        set { _snapModes = value; BuildSnaps(); RenderOverlay(); }
    }

    private bool SnapOn(SnapMode m) => (Snaps & m) != 0;
    /// <summary>
    /// A zero Z is taken as "no level".
    /// </summary>
    private static double? LevelOrNull(double z) => z == 0 ? null : z;     // engineer snaps have no level
}
