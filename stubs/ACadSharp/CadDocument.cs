// Stand-in for the ACadSharp library (not served by any registry here): only the members BelvoVex.Core calls
// (Io/AcadDwgReader.cs, DwgSaver.cs). Own code, written from its callers. Real DWG binary encoding is out of
// reach (no package here does it), so the stand-in's DWG container is the same document written as ASCII DXF
// groups: a file DwgWriter writes, DwgReader reads (as does any DXF reader); a real binary DWG throws.
using System.Globalization;
using StubDxf;
using ACadSharp.Entities;
using ACadSharp.Tables;

namespace ACadSharp
{
    /// <summary>A drawing: its layer table and model-space entities, and the DXF groups it was read from.</summary>
    public sealed class CadDocument
    {
        private CadDocument(List<(int Code, string Value)> groups) => Groups = groups;

        /// <summary>The document as DXF groups: what the stand-in DWG container holds.</summary>
        internal List<(int Code, string Value)> Groups { get; }

        public List<Layer> Layers { get; } = new();
        public List<Entity> Entities { get; } = new();

        /// <summary>Reads a DXF (or stand-in DWG) file; throws if it is not ASCII DXF groups.</summary>
        internal static CadDocument Read(string path)
        {
            var data = DxfData.Load(path);
            var doc = new CadDocument(data.Groups);
            var layers = new Dictionary<string, Layer>(StringComparer.OrdinalIgnoreCase);
            foreach (var r in data.Layers) doc.Layers.Add(layers[r.S(2)] = new Layer(r.S(2), Color.Of(r, 7)));
            var blocks = data.Blocks.ToDictionary(b => b.Key, b => new List<Entity>(), StringComparer.OrdinalIgnoreCase);

            Entity? Make(Rec r)
            {
                bool closed = (r.I(70) & 1) != 0;
                List<Vertex> Subs() => r.Subs.Select(v => new Vertex { Location = P(v, 10) }).ToList();
                Entity? e = r.Type switch
                {
                    "POINT" => new Point { Location = P(r, 10) },
                    "LINE" => new Line { StartPoint = P(r, 10), EndPoint = P(r, 11) },
                    "LWPOLYLINE" => new LwPolyline
                    {
                        Vertices = r.All(10).Zip(r.All(20), (x, y) => new Vertex { Location = new(x, y, 0) }).ToList(),
                        Elevation = r.D(38), IsClosed = closed,
                    },
                    "POLYLINE" when (r.I(70) & 8) != 0 => new Polyline3D { Vertices = Subs(), IsClosed = closed },
                    "POLYLINE" => new Polyline2D { Vertices = Subs(), IsClosed = closed },
                    "CIRCLE" => new Circle { Center = P(r, 10), Radius = r.D(40) },
                    "ARC" => new Arc { Center = P(r, 10), Radius = r.D(40), StartAngle = r.D(50) * Math.PI / 180, EndAngle = r.D(51) * Math.PI / 180 },
                    "TEXT" => new TextEntity { InsertPoint = P(r, 10), Value = r.S(1), Height = r.D(40) },
                    "MTEXT" => new MText
                    {
                        InsertPoint = P(r, 10), Height = r.D(40),
                        Value = string.Concat(r.G.Where(g => g.Code == 3).Select(g => g.Value)) + r.S(1),
                    },
                    "INSERT" => new Insert
                    {
                        InsertPoint = P(r, 10),
                        Block = blocks.GetValueOrDefault(r.S(2)),
                        Place = data.Blocks.TryGetValue(r.S(2), out var b) ? Place.For(r, b.Head) : default,
                        Attributes = r.Subs.Select(Make).OfType<AttributeEntity>().ToList(),
                    },
                    "ATTRIB" => new AttributeEntity { InsertPoint = P(r, 10), Value = r.S(1), Height = r.D(40) },
                    "3DFACE" => new Face3D { FirstCorner = P(r, 10), SecondCorner = P(r, 11), ThirdCorner = P(r, 12) },
                    _ => null,
                };
                if (e == null) return null;
                string layer = r.S(8, "0");
                e.Layer = layers.TryGetValue(layer, out var l) ? l : layers[layer] = new Layer(layer, new Color(7, Aci.Rgb(7)));
                e.Color = Color.Of(r, 256);
                return e;
            }

            foreach (var (name, block) in data.Blocks) blocks[name].AddRange(block.Ents.Select(Make).OfType<Entity>());
            doc.Entities.AddRange(data.Entities.Select(Make).OfType<Entity>());
            return doc;
        }

        private static XYZ P(Rec r, int code) { var (x, y, z) = r.P(code); return new(x, y, z); }
    }

    /// <summary>An entity or layer colour: ACI (palette computed in ../DxfGroups.cs), by layer (256), by block (0) or true colour.</summary>
    public readonly struct Color
    {
        private readonly int rgb;
        internal Color(short index, int rgb) { Index = index; this.rgb = rgb; }

        /// <summary>420 true colour, else 62, else <paramref name="absent"/>.</summary>
        internal static Color Of(Rec r, short absent) { var (i, c) = r.Color(absent); return new Color(i, c); }

        /// <summary>ACI index, or -1 for a true colour.</summary>
        internal short Index { get; }
        internal bool IsByBlock => Index == 0;
        public bool IsByLayer => Index == 256;
        public byte R => (byte)(rgb >> 16);
        public byte G => (byte)(rgb >> 8);
        public byte B => (byte)rgb;
    }

    /// <summary>A 3D point.</summary>
    public readonly record struct XYZ(double X, double Y, double Z)
    {
        internal XYZ By(Place t) { var (x, y, z) = t.Of(X, Y, Z); return new(x, y, z); }
    }
}

namespace ACadSharp.Tables
{
    /// <summary>A layer of the LAYER table.</summary>
    public sealed class Layer
    {
        internal Layer(string name, Color color) { Name = name; Color = color; }
        public string Name { get; }
        public Color Color { get; }
    }
}

namespace ACadSharp.IO
{
    /// <summary>Reads a DXF file.</summary>
    public static class DxfReader
    {
        public static CadDocument Read(string path) => CadDocument.Read(path);
    }

    /// <summary>Reads a stand-in DWG: the document as ASCII DXF groups (see the top of this file).</summary>
    public static class DwgReader
    {
        public static CadDocument Read(string path) => CadDocument.Read(path);
    }

    /// <summary>Writes a document as a stand-in DWG: its DXF groups, one code line and one value line each.</summary>
    public sealed class DwgWriter : IDisposable
    {
        private readonly StreamWriter _out;
        private readonly CadDocument _document;

        public DwgWriter(string path, CadDocument document) { _out = new StreamWriter(path); _document = document; }

        public void Write()
        {
            foreach (var (code, value) in _document.Groups)
            {
                _out.WriteLine(code.ToString(CultureInfo.InvariantCulture));
                _out.WriteLine(value);
            }
        }

        public void Dispose() => _out.Dispose();
    }
}
