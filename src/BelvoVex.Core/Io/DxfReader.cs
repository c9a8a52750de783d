/*
 * Loads a DXF file into a DrawingModel, first through netDxf and, if that throws anything other
 * than DrawingTooLargeException, through DxfTextReader. The netDxf path copies layers and their
 * colors, top-level entities, exploded block inserts and 3D faces on "_SURF_" layers. Heavy blocks
 * can optionally be skipped, with a note for each. After either reader, text on layers named for
 * point IDs or codes is attached to the nearest point within a height-based distance. ReadPoints
 * turns the final points into imported SurveyPoint records.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using BelvoVex.Core.Model;
using Ent = netDxf.Entities.EntityObject;

namespace BelvoVex.Core.Io;

public static class DxfReader
{
    /// <summary>
    /// Block size, counted by BlockSize, above which an insert is skipped when skipHeavyBlocks is
    /// set; exactly 8000 is still exploded.
    /// </summary>
    private const int HeavyBlockEntities = 8000;

    public static DrawingModel Read(string dxfPath, int entityCap = int.MaxValue, bool skipHeavyBlocks = false)
    {
        DrawingModel model;
        // DrawingTooLargeException is rethrown so a size limit is not hidden by the fallback; any
        // other failure goes to DxfTextReader, which receives neither entityCap nor
        // skipHeavyBlocks.
        try { model = ReadWithNetDxf(dxfPath, entityCap, skipHeavyBlocks); }
        catch (DrawingTooLargeException) { throw; }
        catch { model = DxfTextReader.Read(dxfPath); }

        // Runs on the model from either reader.
        AttachPointLabels(model);
        return model;
    }

    // Labels drawn as plain text near a node are the point's real ID / code (imported-file labels).
    // Attach them to the nearest node so the names shown on the drawing become the node's actual
    // Point ID / Code.
    private enum LabelKind { None, Id, Code }

    private static LabelKind ClassifyLayer(string layer)
    {
        // Spaces, underscores and hyphens are removed before matching, so "Point_ID" becomes
        // "pointid" (Id) and "Feature-Code" becomes "featurecode" (Code).
        string l = layer.ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace("-", "");
        if (l is "pointid" or "pointno" or "ptid" or "name" or "ptno" or "id" or "pointname" or "pointnumber" or "pointnum" or "num")
            return LabelKind.Id;
        if (l is "pointcode" or "pointdesc" or "ptcode" or "code" or "desc" or "featurecode" or "description" or "feature")
            return LabelKind.Code;
        return LabelKind.None;
    }

    // Only attach when the text layer clearly says what the labels mean.
    private static void AttachPointLabels(DrawingModel model)
    {
        if (model.Points.Count == 0 || model.Texts.Count == 0) return;
        foreach (var t in model.Texts)
        {
            if (string.IsNullOrWhiteSpace(t.Value)) continue;
            LabelKind kind = ClassifyLayer(t.Layer);
            if (kind == LabelKind.None) continue;

            DrawingPoint? nearest = null;
            double best = double.MaxValue;
            // Linear scan over every point for each text; the strict comparison keeps the first
            // point on a tie.
            foreach (var p in model.Points)
            {
                double dx = t.Position.X - p.Position.X, dy = t.Position.Y - p.Position.Y;
                double d2 = dx * dx + dy * dy;
                if (d2 < best) { best = d2; nearest = p; }
            }
            if (nearest is null) continue;
            // Squared distances are compared, so the square root is never taken; a text of height
            // 0.5 may sit up to 10 units away, while a height of 0.05 still allows 2 units.
            double cap = Math.Max(t.Height * 20.0, 2.0);
            if (best > cap * cap) continue;

            // Multi-line text is folded into one line before it is stored.
            string val = t.Value.Replace("\r", " ").Replace("\n", " ").Trim();
            // An existing Number or Code is never overwritten, so the first matching text
            // processed wins for that point.
            if (kind == LabelKind.Id && string.IsNullOrEmpty(nearest.Number))
                nearest.Number = val;
            else if (kind == LabelKind.Code && string.IsNullOrEmpty(nearest.Code))
                nearest.Code = val;
        }
    }

    /// <summary>
    /// Packs the color as opaque ARGB, for example R=255, G=128, B=0 gives 0xFF FF8000.
    /// </summary>
    private static uint Argb(AciColor c) => 0xFF000000u | ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;
    /// <summary>
    /// Null marks a ByLayer entity; the layer's own color is kept in LayerColors.
    /// </summary>
    private static uint? ColOf(Ent e) => e.Color.IsByLayer ? null : Argb(e.Color);

    private static DrawingModel ReadWithNetDxf(string dxfPath, int entityCap, bool skipHeavyBlocks)
    {
        DxfDocument doc = DxfDocument.Load(dxfPath);
        var model = new DrawingModel { EntityCap = entityCap };
        // A null document yields an empty model that still carries the cap.
        if (doc == null) return model;

        foreach (Layer l in doc.Layers) { model.Layers.Add(l.Name); model.LayerColors[l.Name] = Argb(l.Color); }

        foreach (netDxf.Entities.Point ent in doc.Entities.Points)
            model.Add(new DrawingPoint { Position = V(ent.Position), Layer = ent.Layer.Name, Color = ColOf(ent) });
        foreach (Line ent in doc.Entities.Lines)
            model.Add(new DrawingLine { Start = V(ent.StartPoint), End = V(ent.EndPoint), Layer = ent.Layer.Name, Color = ColOf(ent) });
        foreach (Polyline2D ent in doc.Entities.Polylines2D)
        {
            var pl = new DrawingPolyline { Closed = ent.IsClosed, Layer = ent.Layer.Name, Color = ColOf(ent) };
            // A 2D polyline has one Elevation, which becomes the Z of every vertex.
            foreach (Polyline2DVertex v in ent.Vertexes) pl.Vertices.Add(new Vertex(v.Position.X, v.Position.Y, ent.Elevation));
            model.Add(pl);
        }
        foreach (Polyline3D ent in doc.Entities.Polylines3D)
        {
            var pl = new DrawingPolyline { Closed = ent.IsClosed, Layer = ent.Layer.Name, Color = ColOf(ent) };
            foreach (var v in ent.Vertexes) pl.Vertices.Add(new Vertex(v.X, v.Y, v.Z));
            model.Add(pl);
        }
        foreach (Circle ent in doc.Entities.Circles)
            model.Add(new DrawingCircle { Center = V(ent.Center), Radius = ent.Radius, Layer = ent.Layer.Name, Color = ColOf(ent) });
        foreach (Arc ent in doc.Entities.Arcs)
            model.Add(new DrawingArc { Center = V(ent.Center), Radius = ent.Radius, StartAngleDeg = ent.StartAngle, EndAngleDeg = ent.EndAngle, Layer = ent.Layer.Name, Color = ColOf(ent) });
        foreach (netDxf.Entities.Text ent in doc.Entities.Texts)
            model.Add(new DrawingText { Position = V(ent.Position), Value = ent.Value, Height = ent.Height, Layer = ent.Layer.Name, Color = ColOf(ent) });
        // PlainText gives the MText content without its formatting codes.
        foreach (MText ent in doc.Entities.MTexts)
            model.Add(new DrawingText { Position = V(ent.Position), Value = ent.PlainText(), Height = ent.Height, Layer = ent.Layer.Name, Color = ColOf(ent) });

        // The size cache is shared by all inserts, so each block definition is counted once;
        // skipped keeps one entry per block name, ignoring case.
        var sizeCache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var skipped = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (Insert ins in doc.Entities.Inserts)
        {
            if (skipHeavyBlocks)
            {
                int bulk = 0;
                // A new seen set for each insert; if counting throws, the size is taken as 0 and
                // the insert is exploded.
                try { bulk = BlockSize(ins.Block, sizeCache, new HashSet<string>(StringComparer.OrdinalIgnoreCase)); } catch { bulk = 0; }
                if (bulk > HeavyBlockEntities) { string bn = ins.Block?.Name ?? "(block)"; skipped[bn] = bulk; continue; }
            }
            ExplodeInsert(ins, model, 0);
        }
        foreach (var kv in skipped) model.ImportNotes.Add($"Skipped heavy block \"{kv.Key}\" (~{kv.Value:N0} objects — usually a 3D model).");

        var surfaces = new Dictionary<string, SurfaceMesh>(StringComparer.OrdinalIgnoreCase);
        foreach (Face3D f in doc.Entities.Faces3D)
        {
            string layer = f.Layer.Name;
            // Only faces on "_SURF_" layers form surfaces; other 3D faces are ignored.
            if (!layer.StartsWith("_SURF_", StringComparison.OrdinalIgnoreCase)) continue;
            if (!surfaces.TryGetValue(layer, out SurfaceMesh mesh))
            {
                // The mesh is named by stripping the prefix, so "_SURF_Ground" becomes "Ground",
                // and takes its color from the layer of its first face.
                mesh = new SurfaceMesh { Name = layer.Substring("_SURF_".Length), Color = Argb(f.Layer.Color) };
                surfaces[layer] = mesh;
            }
            mesh.Triangles.Add((V(f.FirstVertex), V(f.SecondVertex), V(f.ThirdVertex)));
        }
        model.Surfaces.AddRange(surfaces.Values);

        return model;
    }

    private static Vertex V(Vector3 v) => new Vertex(v.X, v.Y, v.Z);

    private static void ExplodeInsert(Insert ins, DrawingModel model, int depth)
    {
        // Top-level inserts start at depth 0, so nesting is followed through depth 8 and deeper
        // inserts add nothing.
        if (depth > 8) return;
        foreach (Ent exploded in ins.Explode()) MapExploded(exploded, model, depth);
    }

    /// <summary>
    /// Counts a block's entities recursively, with a nested insert counting as 1 plus its block's
    /// size. For example, 3 lines plus an insert of a 5-entity block gives 3 + (5 + 1) = 9. seen
    /// holds the names on the current path, so a block that refers back to itself adds 0 instead of
    /// recursing forever.
    /// </summary>
    private static int BlockSize(Block? block, Dictionary<string, int> cache, HashSet<string> seen)
    {
        if (block == null) return 0;
        string name = block.Name ?? "";
        if (cache.TryGetValue(name, out int cached)) return cached;
        if (!seen.Add(name)) return 0;
        int count = 0;
        foreach (Ent e in block.Entities) count += (e is Insert ins) ? BlockSize(ins.Block, cache, seen) + 1 : 1;
        // Leaving the path lets later references to this block hit the cache rather than be
        // mistaken for a cycle.
        seen.Remove(name);
        cache[name] = count;
        return count;
    }

    private static void MapExploded(Ent e, DrawingModel model, int depth)
    {
        // Entity types not matched here are dropped from exploded blocks.
        switch (e)
        {
            case Insert nested:
                ExplodeInsert(nested, model, depth + 1);
                break;
            case Line l:
                model.Add(new DrawingLine { Start = V(l.StartPoint), End = V(l.EndPoint), Layer = l.Layer.Name, Color = ColOf(l) });
                break;
            case Arc a:
                model.Add(new DrawingArc { Center = V(a.Center), Radius = a.Radius, StartAngleDeg = a.StartAngle, EndAngleDeg = a.EndAngle, Layer = a.Layer.Name, Color = ColOf(a) });
                break;
            case Circle c:
                model.Add(new DrawingCircle { Center = V(c.Center), Radius = c.Radius, Layer = c.Layer.Name, Color = ColOf(c) });
                break;
            case netDxf.Entities.Point pt:
                model.Add(new DrawingPoint { Position = V(pt.Position), Layer = pt.Layer.Name, Color = ColOf(pt) });
                break;
            case Polyline2D p2:
                {
                    var pl = new DrawingPolyline { Closed = p2.IsClosed, Layer = p2.Layer.Name, Color = ColOf(p2) };
                    foreach (Polyline2DVertex v in p2.Vertexes) pl.Vertices.Add(new Vertex(v.Position.X, v.Position.Y, p2.Elevation));
                    // Exploded polylines with fewer than two vertices are discarded.
                    if (pl.Vertices.Count >= 2) model.Add(pl);
                    break;
                }
            case Polyline3D p3:
                {
                    var pl = new DrawingPolyline { Closed = p3.IsClosed, Layer = p3.Layer.Name, Color = ColOf(p3) };
                    foreach (var vv in p3.Vertexes) pl.Vertices.Add(new Vertex(vv.X, vv.Y, vv.Z));
                    if (pl.Vertices.Count >= 2) model.Add(pl);
                    break;
                }
            case MText mt:
                model.Add(new DrawingText { Position = V(mt.Position), Value = mt.PlainText(), Height = mt.Height, Layer = mt.Layer.Name, Color = ColOf(mt) });
                break;
            case netDxf.Entities.Text t:
                model.Add(new DrawingText { Position = V(t.Position), Value = t.Value, Height = t.Height, Layer = t.Layer.Name, Color = ColOf(t) });
                break;
        }
    }

    /// <summary>
    /// The full model is read, so nothing is capped or skipped.
    /// </summary>
    public static List<SurveyPoint> ReadPoints(string dxfPath)
    {
        DrawingModel model = Read(dxfPath, int.MaxValue);
        var pts = new List<SurveyPoint>();
        int n = 1;
        foreach (DrawingPoint dp in model.Points)
            pts.Add(new SurveyPoint
            {
                Id = string.IsNullOrWhiteSpace(dp.Number) ? (n++).ToString() : dp.Number,
                E = dp.Position.X,
                N = dp.Position.Y,
                Z = dp.Position.Z == 0 ? null : dp.Position.Z,
                Code = dp.Code ?? "",
                Layer = dp.Layer,
                Source = PointSource.Imported
            });
        return pts;
    }
}
