/*
 * Reads a DWG with ACadSharp and turns its layers and entities into a DrawingModel. Read loads
 * layer names and colours first, then sends each top-level entity through Map. Map switches on
 * entity type and adds the matching drawing object, tagged with the entity's layer and its
 * explicit colour (null when by-layer). Block inserts go to MapInsert. An insert with attributes
 * becomes one DrawingPoint plus text labels; one without is exploded and its children are fed back
 * into Map with a depth limit. Face3D entities on "_SURF_" layers become triangles of a
 * SurfaceMesh named after the layer, coloured from the layer colours that Read stored earlier.
 */
using ACadSharp;
using ACadSharp.Entities;
using ACadSharp.IO;
using ACadSharp.Tables;
using BelvoVex.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelvoVex.Core.Io
{
    /// <summary>Maps an AutoCAD DWG (read-only) into the app's <see cref="DrawingModel"/> —
    /// layers, LINE/ARC/CIRCLE/POINT/POLYLINE/TEXT, attributed blocks as survey points, and 3D faces on
    /// _SURF_ layers as surfaces. Anything unsupported is skipped safely.</summary>
    public static class AcadDwgReader
    {
        /// <summary>Reads a DWG file into a drawing model.</summary>
        public static DrawingModel Read(string path, int entityCap = int.MaxValue, bool skipHeavyBlocks = false)
        {
            // Nothing catches errors here, so a file that cannot be read throws straight to the
            // caller.
            CadDocument doc = DwgReader.Read(path);
            // The cap is stored on the model and is not checked anywhere in this reader.
            var m = new DrawingModel { EntityCap = entityCap };

            // This must run before the entity pass, because AddSurfaceFace reads LayerColors. If
            // enumeration throws, the layers read so far are kept and the rest are dropped.
            try { foreach (Layer l in doc.Layers) { m.Layers.Add(l.Name); m.LayerColors[l.Name] = Argb(l.Color.R, l.Color.G, l.Color.B); } } catch { }
            foreach (Entity e in doc.Entities) Map(e, m, 0, skipHeavyBlocks);
            // Map files entities with no layer under "0", so that name must always be in the layer
            // list.
            if (!m.Layers.Contains("0")) m.Layers.Add("0");
            return m;
        }

        // Opaque ARGB from RGB bytes.
        private static uint Argb(byte r, byte g, byte b) => 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | b;

        /// <summary>
        /// Returns an opaque ARGB only for an explicit colour. By-layer colours, or a colour that
        /// throws when read, give null, which the model treats as "use the layer colour".
        /// </summary>
        private static uint? ColOf(Entity e)
        {
            try { if (!e.Color.IsByLayer) return Argb(e.Color.R, e.Color.G, e.Color.B); }
            catch { }
            return null;
        }

        /// <summary>Expanding a block INSERT can pull in thousands of objects; larger blocks are skipped on request.</summary>
        private const int HeavyBlockEntities = 8000;

        /// <summary>
        /// The depth counts nested block explosions. Types that no case handles, and Face3D on any
        /// other layer, add nothing.
        /// </summary>
        private static void Map(Entity e, DrawingModel m, int depth, bool skipHeavy)
        {
            string layer = e.Layer?.Name ?? "0";
            uint? col = ColOf(e);
            switch (e)
            {
                case Insert ins:
                    MapInsert(ins, m, depth, layer, col, skipHeavy);
                    break;

                case ACadSharp.Entities.Line ln:
                    m.Add(new DrawingLine { Start = new Vertex(ln.StartPoint.X, ln.StartPoint.Y, ln.StartPoint.Z),
                        End = new Vertex(ln.EndPoint.X, ln.EndPoint.Y, ln.EndPoint.Z), Layer = layer, Color = col });
                    break;

                case ACadSharp.Entities.Arc arc:
                    // ACadSharp angles are in radians and the model wants degrees, e.g. π/2 gives
                    // 90.
                    m.Add(new DrawingArc { Center = new Vertex(arc.Center.X, arc.Center.Y, arc.Center.Z), Radius = arc.Radius,
                        StartAngleDeg = arc.StartAngle * 180.0 / Math.PI, EndAngleDeg = arc.EndAngle * 180.0 / Math.PI, Layer = layer, Color = col });
                    break;

                case ACadSharp.Entities.Circle cir:
                    m.Add(new DrawingCircle { Center = new Vertex(cir.Center.X, cir.Center.Y, cir.Center.Z), Radius = cir.Radius, Layer = layer, Color = col });
                    break;

                case ACadSharp.Entities.Point pt:
                    m.Add(new DrawingPoint { Position = new Vertex(pt.Location.X, pt.Location.Y, pt.Location.Z), Layer = layer, Color = col });
                    break;

                case LwPolyline lw:
                {
                    // A lightweight polyline is planar, so every vertex takes the single
                    // elevation, or 0 if that cannot be read.
                    double elev = 0.0; try { elev = lw.Elevation; } catch { }
                    var pl = new DrawingPolyline { Closed = lw.IsClosed, Layer = layer, Color = col };
                    foreach (var v in lw.Vertices) pl.Vertices.Add(new Vertex(v.Location.X, v.Location.Y, elev));
                    // Polylines with fewer than two vertices are dropped.
                    if (pl.Vertices.Count >= 2) m.Add(pl);
                    break;
                }

                case Polyline2D p2:
                {
                    var pl = new DrawingPolyline { Closed = p2.IsClosed, Layer = layer, Color = col };
                    // Vertex Z is set to 0 rather than read from the vertex.
                    foreach (var v in p2.Vertices) pl.Vertices.Add(new Vertex(v.Location.X, v.Location.Y, 0));
                    if (pl.Vertices.Count >= 2) m.Add(pl);
                    break;
                }

                case Polyline3D p3:
                {
                    var pl = new DrawingPolyline { Closed = p3.IsClosed, Layer = layer, Color = col };
                    foreach (var v in p3.Vertices) pl.Vertices.Add(new Vertex(v.Location.X, v.Location.Y, v.Location.Z));
                    if (pl.Vertices.Count >= 2) m.Add(pl);
                    break;
                }

                case TextEntity t:
                    m.Add(new DrawingText { Position = new Vertex(t.InsertPoint.X, t.InsertPoint.Y, t.InsertPoint.Z),
                        Value = t.Value ?? "", Height = t.Height, Layer = layer, Color = col });
                    break;

                case MText mt:
                    m.Add(new DrawingText { Position = new Vertex(mt.InsertPoint.X, mt.InsertPoint.Y, mt.InsertPoint.Z),
                        Value = CleanMText(mt.Value), Height = mt.Height, Layer = layer, Color = col });
                    break;

                // The prefix test ignores case, so "_surf_ground" also matches.
                case Face3D f3 when layer.StartsWith("_SURF_", StringComparison.OrdinalIgnoreCase):
                    AddSurfaceFace(m, layer, f3);
                    break;
            }
        }

        /// <summary>Adds a Face3D on a _SURF_ layer as a triangle of the surface named after the layer.</summary>
        private static void AddSurfaceFace(DrawingModel m, string layer, Face3D f)
        {
            // "_SURF_Ground" gives the name "Ground". The cut is by prefix length, so it works
            // whatever the prefix's case.
            string name = layer.Substring("_SURF_".Length);
            // Surface names are compared case-sensitively. Layers that differ only in prefix case
            // but share a suffix therefore feed the same mesh.
            var srf = m.Surfaces.FirstOrDefault(s => s.Name == name);
            if (srf is null)
            {
                // Uses the layer's stored colour when there is one, otherwise a fixed default
                // ARGB.
                uint c = m.LayerColors.TryGetValue(layer, out uint? lc) && lc is uint v ? v : 0xFF3F9C6Bu;
                srf = new SurfaceMesh { Name = name, Color = c };
                m.Surfaces.Add(srf);
            }
            // Only the first three corners are read, so each face adds exactly one triangle.
            srf.Triangles.Add((new Vertex(f.FirstCorner.X, f.FirstCorner.Y, f.FirstCorner.Z),
                               new Vertex(f.SecondCorner.X, f.SecondCorner.Y, f.SecondCorner.Z),
                               new Vertex(f.ThirdCorner.X, f.ThirdCorner.Y, f.ThirdCorner.Z)));
        }

        private static void MapInsert(Insert ins, DrawingModel m, int depth, string layer, uint? col, bool skipHeavy)
        {
            var atts = new List<AttributeEntity>();
            // If enumeration throws, only the attributes collected so far are used.
            try { foreach (AttributeEntity a in ins.Attributes) atts.Add(a); } catch { }

            // An attributed block is treated as a survey point and is never exploded.
            if (atts.Count > 0)
            {
                double? z = null;
                string number = "", code = "";
                foreach (var a in atts)
                {
                    string v = (a.Value ?? "").Trim();
                    if (v.Length == 0) continue;

                    // Keep the attribute text as a label on the insert's layer.
                    try
                    {
                        m.Add(new DrawingText { Position = new Vertex(a.InsertPoint.X, a.InsertPoint.Y, a.InsertPoint.Z),
                            Value = v, Height = a.Height, Layer = layer, Color = col });
                    }
                    catch { }

                    bool isNum = double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double nv);
                    bool hasDot = v.Contains('.');
                    bool isAlpha = v.Any(char.IsLetter);
                    // The first value of each kind wins. "12.345" becomes the level, "101" the
                    // number and "EOW" the code. Values such as "-" only become labels.
                    if (isNum && hasDot && z is null) z = nv;
                    else if (isNum && !hasDot && number.Length == 0) number = v;
                    else if (isAlpha && code.Length == 0) code = v;
                }
                // An attribute level replaces the insert's own Z.
                m.Add(new DrawingPoint { Position = new Vertex(ins.InsertPoint.X, ins.InsertPoint.Y, z ?? ins.InsertPoint.Z),
                    Number = number, Code = code, Layer = layer, Color = col });
                return;
            }

            // Inserts nested deeper than eight levels are skipped silently.
            if (depth >= 8) return;
            var kids = new List<Entity>();
            try { foreach (Entity c in ins.Explode()) kids.Add(c); } catch { }
            // The block is skipped only when asked and only above 8000 children. The note is added
            // once per distinct child count.
            if (skipHeavy && kids.Count > HeavyBlockEntities)
            {
                string note = $"Skipped a heavy block (~{kids.Count:N0}+ objects — usually a 3D model).";
                if (!m.ImportNotes.Contains(note)) m.ImportNotes.Add(note);
                return;
            }
            // Each child is mapped with its own layer and colour, not the insert's.
            foreach (var child in kids) Map(child, m, depth + 1, skipHeavy);
        }

        /// <summary>Turn MTEXT \P paragraph breaks into newlines and drop braces.</summary>
        private static string CleanMText(string? s) =>
            (s ?? "").Replace("\\P", "\n").Replace("\\p", "\n").Replace("{", "").Replace("}", "").Trim();
    }
}
