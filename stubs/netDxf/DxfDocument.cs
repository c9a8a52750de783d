// Stand-in for the netDxf library (not served by any registry here): only the members BelvoVex.Core calls
// (Io/DxfReader.cs, Io/AciColors.cs). Own code, written from its callers. It reads ASCII DXF (layer table,
// blocks, model-space entities) through the shared ../DxfGroups.cs; binary or unreadable files throw.
using StubDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;

namespace netDxf
{
    /// <summary>A drawing read from an ASCII DXF file: its layer table and model-space entities.</summary>
    public sealed class DxfDocument
    {
        /// <summary>The layers of the LAYER table.</summary>
        public List<Layer> Layers { get; } = new();

        /// <summary>The model-space entities, by kind.</summary>
        public DrawingEntities Entities { get; } = new();

        /// <summary>Reads an ASCII DXF file; throws if it is binary DXF or not DXF at all.</summary>
        public static DxfDocument Load(string file)
        {
            var data = DxfData.Load(file);
            var doc = new DxfDocument();
            var layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in data.Layers) doc.Layers.Add(layers[r.S(2)] = new Layer(r.S(2), AciColor.Of(r, 7)));
            var blocks = data.Blocks.ToDictionary(b => b.Key, b => new Block(b.Key), StringComparer.OrdinalIgnoreCase);

            EntityObject? Make(Rec r)
            {
                bool closed = (r.I(70) & 1) != 0;
                EntityObject? e = r.Type switch
                {
                    "POINT" => new Point { Position = V(r, 10) },
                    "LINE" => new Line { StartPoint = V(r, 10), EndPoint = V(r, 11) },
                    "LWPOLYLINE" => new Polyline2D
                    {
                        Vertexes = r.All(10).Zip(r.All(20), (x, y) => new Polyline2DVertex { Position = new(x, y) }).ToList(),
                        Elevation = r.D(38), IsClosed = closed,
                    },
                    "POLYLINE" when (r.I(70) & 8) != 0 => new Polyline3D { Vertexes = r.Subs.Select(v => V(v, 10)).ToList(), IsClosed = closed },
                    "POLYLINE" => new Polyline2D
                    {
                        Vertexes = r.Subs.Select(v => new Polyline2DVertex { Position = new(v.D(10), v.D(20)) }).ToList(),
                        Elevation = r.D(30), IsClosed = closed,
                    },
                    "CIRCLE" => new Circle { Center = V(r, 10), Radius = r.D(40) },
                    "ARC" => new Arc { Center = V(r, 10), Radius = r.D(40), StartAngle = r.D(50), EndAngle = r.D(51) },
                    "TEXT" => new Text { Position = V(r, 10), Value = r.S(1), Height = r.D(40) },
                    "MTEXT" => new MText
                    {
                        Position = V(r, 10), Height = r.D(40),
                        Value = string.Concat(r.G.Where(g => g.Code == 3).Select(g => g.Value)) + r.S(1),
                    },
                    "INSERT" => new Insert
                    {
                        Block = blocks.GetValueOrDefault(r.S(2)),
                        Place = data.Blocks.TryGetValue(r.S(2), out var b) ? Place.For(r, b.Head) : default,
                    },
                    "3DFACE" => new Face3D { FirstVertex = V(r, 10), SecondVertex = V(r, 11), ThirdVertex = V(r, 12) },
                    _ => null,
                };
                if (e == null) return null;
                string layer = r.S(8, "0");
                e.Layer = layers.TryGetValue(layer, out var l) ? l : layers[layer] = new Layer(layer, new AciColor(7));
                e.Color = AciColor.Of(r, 256);
                return e;
            }

            foreach (var (name, block) in data.Blocks) blocks[name].Entities.AddRange(block.Ents.Select(Make).OfType<EntityObject>());
            doc.Entities.All.AddRange(data.Entities.Select(Make).OfType<EntityObject>());
            return doc;
        }

        private static Vector3 V(Rec r, int code) { var (x, y, z) = r.P(code); return new(x, y, z); }
    }

    /// <summary>The model-space entities of a document, by kind.</summary>
    public sealed class DrawingEntities
    {
        internal List<EntityObject> All { get; } = new();
        public IEnumerable<Point> Points => All.OfType<Point>();
        public IEnumerable<Line> Lines => All.OfType<Line>();
        public IEnumerable<Polyline2D> Polylines2D => All.OfType<Polyline2D>();
        public IEnumerable<Polyline3D> Polylines3D => All.OfType<Polyline3D>();
        public IEnumerable<Circle> Circles => All.OfType<Circle>();
        public IEnumerable<Arc> Arcs => All.OfType<Arc>();
        public IEnumerable<Text> Texts => All.OfType<Text>();
        public IEnumerable<MText> MTexts => All.OfType<MText>();
        public IEnumerable<Insert> Inserts => All.OfType<Insert>();
        public IEnumerable<Face3D> Faces3D => All.OfType<Face3D>();
    }

    /// <summary>An AutoCAD Color Index colour (palette computed in ../DxfGroups.cs), by layer (256), by block (0) or a true colour.</summary>
    public sealed class AciColor
    {
        private readonly int rgb;

        /// <summary>The colour of ACI <paramref name="index"/>: 1–255, or 0 (by block) / 256 (by layer).</summary>
        public AciColor(short index)
            : this(index, index is >= 1 and <= 255 ? Aci.Rgb(index) : index is 0 or 256 ? 0 : throw new ArgumentOutOfRangeException(nameof(index))) { }

        private AciColor(short index, int rgb) { Index = index; this.rgb = rgb; }

        /// <summary>The colour of a table entry or entity: 420 true colour, else 62, else <paramref name="absent"/>.</summary>
        internal static AciColor Of(Rec r, short absent) { var (i, c) = r.Color(absent); return new AciColor(i, c); }

        /// <summary>ACI index, or -1 for a true colour.</summary>
        internal short Index { get; }
        internal bool IsByBlock => Index == 0;
        public bool IsByLayer => Index == 256;
        public byte R => (byte)(rgb >> 16);
        public byte G => (byte)(rgb >> 8);
        public byte B => (byte)rgb;
    }

    /// <summary>A 2D point.</summary>
    public readonly record struct Vector2(double X, double Y);

    /// <summary>A 3D point.</summary>
    public readonly record struct Vector3(double X, double Y, double Z)
    {
        internal Vector3 By(Place t) { var (x, y, z) = t.Of(X, Y, Z); return new(x, y, z); }
    }
}

namespace netDxf.Tables
{
    /// <summary>A layer of the LAYER table.</summary>
    public sealed class Layer
    {
        internal Layer(string name, AciColor color) { Name = name; Color = color; }
        public string Name { get; }
        public AciColor Color { get; }
    }
}

namespace netDxf.Blocks
{
    /// <summary>A block definition of the BLOCKS section.</summary>
    public sealed class Block
    {
        internal Block(string name) => Name = name;
        public string Name { get; }
        public List<EntityObject> Entities { get; } = new();
    }
}
