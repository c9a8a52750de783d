using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelvoVex.Core.Io;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    /// <summary>The surface whose TIN lines SURFADDLINE / SURFDELLINE edit.</summary>
    private int _surfEditSlot;

    /// <summary>The current surface's triangulation, or null.</summary>
    private Surface? CurTin => CurSlot?.Tin;

    /// <summary>
    /// Bounds check used by every index-taking surface method; out-of-range calls do nothing.
    /// </summary>
    private bool ValidSurf(int i) => i >= 0 && i < _surfaces.Count;

    /// <summary>After a surface change: write the slots back to the drawing, flag it edited
    /// (when the change is saved with it), redraw and tell the toolbar.</summary>
    private void SurfacesEdited(bool saved = true)
    {
        // Surfaces are written into the drawing before FlagEdited, so EditRegistered handlers see
        // the current model. saved:false is for view-only changes that must not mark the drawing
        // edited.
        if (saved) { SyncSurfaces(); FlagEdited(); }
        RenderContent();
        RenderOverlay();
        SurfacesChanged?.Invoke();
    }

    /// <summary>The surfaces a loaded drawing brings become slots; each mesh's triangle edges are
    /// kept as added edges, and the hull triangles it doesn't have are cut off by deleted edges.</summary>
    private void LoadSurfaces()
    {
        _surfaces.Clear();
        foreach (var mesh in _model.Surfaces)
        {
            var slot = new SurfSlot { Name = mesh.Name, Color = mesh.Color };
            // Holds directed edges; an edge whose reverse is already present is skipped, so each
            // shared edge is stored once.
            var edges = new HashSet<(Vertex, Vertex)>();
            foreach (var (a, b, c) in mesh.Triangles)
            {
                // Corners are collected per triangle and de-duplicated below by Vertex equality,
                // so shared corners merge only when their coordinates match exactly.
                slot.SourcePoints.AddRange(new[] { a, b, c });
                foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
                    if (!edges.Contains((q, p)) && edges.Add((p, q))) slot.AddedEdges.Add((p, q));
            }
            var distinct = slot.SourcePoints.Distinct().ToList();
            slot.SourcePoints.Clear(); slot.SourcePoints.AddRange(distinct);
            // The first build may form hull triangles the loaded mesh does not have; any edge it
            // creates that is not yet known is recorded as deleted to cut them away.
            slot.Rebuild();
            if (slot.Tin is { } tin)
            {
                foreach (var (a, b, c) in tin.Triangles)
                    foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
                        if (!edges.Contains((tin.Points[q], tin.Points[p])) && edges.Add((tin.Points[p], tin.Points[q])))
                            slot.DeletedEdges.Add((tin.Points[p], tin.Points[q]));
                // A second build runs only when something was cut.
                if (slot.DeletedEdges.Count > 0) slot.Rebuild();
            }
            _surfaces.Add(slot);
        }
        // The first loaded surface becomes current; -1 when the drawing has none.
        _curSurf = _surfaces.Count > 0 ? 0 : -1;
        SurfacesChanged?.Invoke();
    }

    /// <summary>Writes the surfaces back into the drawing, so saving keeps them.</summary>
    private void SyncSurfaces()
    {
        // Rewritten from the slots; a slot with no TIN is still saved with its name and colour and
        // no triangles.
        _model.Surfaces.Clear();
        foreach (var s in _surfaces)
        {
            var mesh = new SurfaceMesh { Name = s.Name, Color = s.Color };
            if (s.Tin is { } tin)
                foreach (var (a, b, c) in tin.Triangles) mesh.Triangles.Add((tin.Points[a], tin.Points[b], tin.Points[c]));
            _model.Surfaces.Add(mesh);
        }
    }

    /// <summary>Clicks of the surface commands (TIN line add / delete, spot level); false for any other command.</summary>
    private bool HandleSurfaceClick(Point w, double? z)
    {
        // Spot level stays active for further clicks; outside the surface, or with none, the level
        // and PointPicked elevation are null.
        if (_cmd == "SURFLEVEL")
        {
            double? h = CurTin?.ElevationAt(w.X, w.Y);
            Prompt(h is double v ? $"Level at E {w.X:F3} N {w.Y:F3}: {v:F3} m" : $"E {w.X:F3} N {w.Y:F3} is outside the surface.");
            PointPicked?.Invoke(w.X, w.Y, h);
            return true;
        }
        if (_cmd != "SURFADDLINE" && _cmd != "SURFDELLINE") return false;
        // Without a valid slot or any TIN vertex the command simply ends.
        if (!ValidSurf(_surfEditSlot) || _surfaces[_surfEditSlot].Tin is not { Points.Count: > 0 } tin) { EndCommand(); return true; }
        // Clicks snap to the nearest TIN vertex by squared plan distance, which ranks the same as
        // true distance without a square root, so edited lines always join existing points.
        var near = tin.Points.MinBy(p => (p.X - w.X) * (p.X - w.X) + (p.Y - w.Y) * (p.Y - w.Y));
        if (_step == 0)
        {
            _surfEditA = near; _step = 1;
            Prompt("Click the second surface point.");
            return true;
        }
        // Picking the first vertex again is ignored, and the command waits for a different second
        // point.
        if (near == _surfEditA) return true;
        var slot = _surfaces[_surfEditSlot];
        bool add = _cmd == "SURFADDLINE";
        (add ? slot.AddedEdges : slot.DeletedEdges).Add((_surfEditA, near));
        slot.Rebuild();
        SurfacesEdited();
        EndCommand();
        Prompt(add ? "TIN line added." : "TIN line deleted.");
        return true;
    }

    /// <summary>Names of the surfaces, in slot order.</summary>
    public IReadOnlyList<string> SurfaceNames => _surfaces.Select(s => s.Name).ToList();

    /// <summary>Index of the current surface (-1 = none).</summary>
    public int CurrentSurface
    {
        get => _curSurf;
        set
        {
            // -1 clears the current surface; other out-of-range or unchanged values are ignored.
            // The current surface is not part of the drawing, hence saved:false.
            if (value < -1 || value >= _surfaces.Count || value == _curSurf) return;
            _curSurf = value;
            SurfacesEdited(saved: false);
        }
    }

    /// <summary>Builds a surface from the selected points (all visible points when none are selected)
    /// with their levels, and makes it current.</summary>
    public void BuildSurface()
    {
        var pts = _sel.OfType<DrawingPoint>().ToList();
        // Falls back to every visible point when the selection holds no points.
        if (pts.Count == 0) pts = _model.Points.Where(p => !Hidden(p)).ToList();
        int n = 1;
        while (_surfaces.Any(s => s.Name == $"Surface {n}")) n++;
        var slot = new SurfSlot { Name = $"Surface {n}" };
        slot.SourcePoints.AddRange(pts.Select(p => p.Position));
        slot.Rebuild();
        // A failed build is not added and the current surface stays as it was.
        if (slot.Tin is not { } tin) { Prompt("A surface needs at least three points."); return; }
        _surfaces.Add(slot);
        _curSurf = _surfaces.Count - 1;
        SurfacesEdited();
        Prompt($"{slot.Name} built: {tin.Points.Count} points, {tin.Triangles.Count} triangles.");
    }

    /// <summary>Shows or hides the current surface.</summary>
    public void ToggleSurfaceVisible()
    {
        if (CurSlot is not { } s) { Prompt("No surface yet — use Survey ▸ Build surface first."); return; }
        s.Visible = !s.Visible;
        SurfacesEdited(saved: false);
        Prompt($"{s.Name} {(s.Visible ? "shown" : "hidden")}.");
    }

    /// <summary>Deletes the current surface.</summary>
    public void DeleteSurface()
    {
        if (CurSlot is not { } s) { Prompt("No surface yet — use Survey ▸ Build surface first."); return; }
        _surfaces.RemoveAt(_curSurf);
        // Keeps the index unless the last slot went: deleting index 2 of 3 selects 1, deleting the
        // only surface gives -1.
        _curSurf = Math.Min(_curSurf, _surfaces.Count - 1);
        SurfacesEdited();
        Prompt($"{s.Name} deleted.");
    }

    /// <summary>Figures of the current surface ("Surface info"), or null when there is none.</summary>
    public SurfaceStats? GetSurfaceStats()
    {
        if (CurSlot is not { Tin: { } tin } s || tin.Points.Count == 0) return null;
        double min = tin.Points.Min(p => p.Z), max = tin.Points.Max(p => p.Z), area3d = 0, vol = 0;
        foreach (var (ia, ib, ic) in tin.Triangles)
        {
            Vertex a = tin.Points[ia], b = tin.Points[ib], c = tin.Points[ic];
            // Edge vectors from corner a.
            double[] u = { b.X - a.X, b.Y - a.Y, b.Z - a.Z }, v = { c.X - a.X, c.Y - a.Y, c.Z - a.Z };
            // Half the length of the cross product is the triangle's 3D area.
            area3d += Len(Cross(u, v)) / 2;
            // Prism volume above the lowest point: plan area times mean corner height over MinZ. A
            // 10 m² plan triangle with levels 101, 102, 103 and MinZ 100 adds 10 × 2 = 20 m³.
            vol += Math.Abs(u[0] * v[1] - u[1] * v[0]) / 2 * ((a.Z + b.Z + c.Z) / 3 - min);
        }
        // MeanZ is the plain mean of the points, not weighted by area.
        return new SurfaceStats(s.Name, tin.Points.Count, tin.Triangles.Count, s.Breaklines.Count, tin.PlanArea,
            area3d, min, max, tin.Points.Average(p => p.Z), vol);
    }

    // ---------------- surface editor dialog ----------------
    public uint GetSurfaceColor(int i) => ValidSurf(i) ? _surfaces[i].Color : default;

    public void SetSurfaceColor(int i, uint argb)
    {
        if (!ValidSurf(i)) return;
        _surfaces[i].Color = argb;
        // The colour is saved with the mesh, so this counts as an edit.
        SurfacesEdited();
    }

    public SurfaceDisplay GetSurfaceDisplay(int i) => ValidSurf(i) ? _surfaces[i].Display : default;

    public void SetSurfaceDisplay(int i, SurfaceDisplay display)
    {
        if (!ValidSurf(i)) return;
        _surfaces[i].Display = display;
        // Display is not saved with the drawing, so this does not mark it edited.
        SurfacesEdited(saved: false);
    }

    public void RenameSurface(int i, string name)
    {
        if (!ValidSurf(i) || _surfaces[i].Name == name) return;
        _surfaces[i].Name = name;
        SurfacesEdited();
    }

    /// <summary>The selected lines / polylines become breaklines of surface i; returns how many.</summary>
    public int AddBreaklinesToSurface(int i)
    {
        if (!ValidSurf(i)) return 0;
        var slot = _surfaces[i];
        int n = 0;
        foreach (var e in _sel)
        {
            // A line gives a two-vertex breakline and a polyline needs at least two vertices;
            // other entities are skipped. Vertices are copied into a new list.
            List<Vertex>? bl = e switch
            {
                DrawingLine l => new List<Vertex> { l.Start, l.End },
                DrawingPolyline { Vertices.Count: >= 2 } pl => new List<Vertex>(pl.Vertices),
                _ => null,
            };
            if (bl == null) continue;
            // A closed polyline repeats its first vertex so the breakline closes the loop.
            if (e is DrawingPolyline { Closed: true }) bl.Add(bl[0]);
            slot.Breaklines.Add(bl);
            n++;
        }
        // When nothing qualifies, the surface is not rebuilt and no prompt is shown.
        if (n == 0) return 0;
        slot.Rebuild();
        SurfacesEdited();
        Prompt($"{n} breakline(s) added to {slot.Name}.");
        return n;
    }

    public void RemoveSurfaceBreakline(int i, int index)
    {
        if (!ValidSurf(i) || index < 0 || index >= _surfaces[i].Breaklines.Count) return;
        _surfaces[i].Breaklines.RemoveAt(index);
        _surfaces[i].Rebuild();
        SurfacesEdited();
    }

    /// <summary>One line per breakline of surface i: its vertex count and plan length.</summary>
    public IEnumerable<string> SurfaceBreaklineList(int i)
    {
        if (!ValidSurf(i)) return Array.Empty<string>();
        return _surfaces[i].Breaklines.Select((bl, k) =>
        {
            double len = 0;
            // A breakline of n vertices has n − 1 segments.
            for (int j = 1; j < bl.Count; j++) len += Dist(P(bl[j - 1]), P(bl[j]));
            return $"Breakline {k + 1} — {bl.Count} vertices, {Units.Len(len)}";
        }).ToList();
    }

    public void StartSurfaceAddLine(int i) => StartSurfaceEdit(i, "SURFADDLINE", "ADD TIN LINE — click the first surface point.");

    public void StartSurfaceDeleteLine(int i) => StartSurfaceEdit(i, "SURFDELLINE", "DELETE TIN LINE — click the first point of the edge.");

    private void StartSurfaceEdit(int i, string cmd, string prompt)
    {
        if (!ValidSurf(i)) return;
        // Any running command is cancelled first, so the next click starts the TIN edit at step 0.
        CancelInternal(keepCommand: false);
        _cmd = cmd;
        _step = 0;
        _surfEditSlot = i;
        Prompt(prompt);
    }
}
