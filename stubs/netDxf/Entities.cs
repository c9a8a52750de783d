// Stand-in for the netDxf library (not served by any registry here): the entity classes BelvoVex.Core's
// DxfReader reads, with the fields it reads. Own code, written from its callers.
using System.Text.RegularExpressions;
using StubDxf;
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities;

/// <summary>An entity: its layer and colour, and how an INSERT places a copy of it.</summary>
public abstract class EntityObject
{
    public Layer Layer { get; internal set; } = null!;
    public AciColor Color { get; internal set; } = null!;

    /// <summary>Moves this (copied) entity from block to world coordinates.</summary>
    internal abstract void Move(Place t);

    /// <summary>A copy placed by <paramref name="ins"/>; on layer 0 it takes the insert's layer, by block its colour.</summary>
    internal EntityObject PlacedBy(Insert ins)
    {
        var e = (EntityObject)MemberwiseClone();
        e.Move(ins.Place);
        if (Layer.Name == "0") e.Layer = ins.Layer;
        if (Color.IsByBlock) e.Color = ins.Color;
        return e;
    }
}

/// <summary>POINT.</summary>
public sealed class Point : EntityObject
{
    public Vector3 Position { get; internal set; }
    internal override void Move(Place t) => Position = Position.By(t);
}

/// <summary>LINE.</summary>
public sealed class Line : EntityObject
{
    public Vector3 StartPoint { get; internal set; }
    public Vector3 EndPoint { get; internal set; }
    internal override void Move(Place t) { StartPoint = StartPoint.By(t); EndPoint = EndPoint.By(t); }
}

/// <summary>A vertex of a <see cref="Polyline2D"/>.</summary>
public sealed class Polyline2DVertex
{
    public Vector2 Position { get; internal set; }
}

/// <summary>LWPOLYLINE, or an old-style 2D POLYLINE: vertices at one elevation.</summary>
public sealed class Polyline2D : EntityObject
{
    public List<Polyline2DVertex> Vertexes { get; internal set; } = new();
    public double Elevation { get; internal set; }
    public bool IsClosed { get; internal set; }

    internal override void Move(Place t)
    {
        Vertexes = Vertexes.Select(v => new Vector3(v.Position.X, v.Position.Y, Elevation).By(t))
            .Select(p => new Polyline2DVertex { Position = new(p.X, p.Y) }).ToList();
        Elevation = new Vector3(0, 0, Elevation).By(t).Z;
    }
}

/// <summary>3D POLYLINE (flag 8) with its VERTEX list.</summary>
public sealed class Polyline3D : EntityObject
{
    public List<Vector3> Vertexes { get; internal set; } = new();
    public bool IsClosed { get; internal set; }
    internal override void Move(Place t) => Vertexes = Vertexes.Select(v => v.By(t)).ToList();
}

/// <summary>CIRCLE.</summary>
public sealed class Circle : EntityObject
{
    public Vector3 Center { get; internal set; }
    public double Radius { get; internal set; }
    internal override void Move(Place t) { Center = Center.By(t); Radius *= Math.Abs(t.Sx); }
}

/// <summary>ARC; angles in degrees, as in DXF.</summary>
public sealed class Arc : EntityObject
{
    public Vector3 Center { get; internal set; }
    public double Radius { get; internal set; }
    public double StartAngle { get; internal set; }
    public double EndAngle { get; internal set; }

    internal override void Move(Place t)
    {
        Center = Center.By(t);
        Radius *= Math.Abs(t.Sx);
        StartAngle = ((StartAngle + t.RotDeg) % 360 + 360) % 360;
        EndAngle = ((EndAngle + t.RotDeg) % 360 + 360) % 360;
    }
}

/// <summary>TEXT.</summary>
public sealed class Text : EntityObject
{
    public Vector3 Position { get; internal set; }
    public string Value { get; internal set; } = "";
    public double Height { get; internal set; }
    internal override void Move(Place t) { Position = Position.By(t); Height *= Math.Abs(t.Sy); }
}

/// <summary>MTEXT.</summary>
public sealed class MText : EntityObject
{
    public Vector3 Position { get; internal set; }
    public double Height { get; internal set; }
    /// <summary>
    /// Value is internal in this stub, while netDxf's MText exposes Value as a public property.
    /// </summary>
    internal string Value { get; set; } = "";
    internal override void Move(Place t) { Position = Position.By(t); Height *= Math.Abs(t.Sy); }

    /// <summary>The text without its formatting codes; \P paragraph breaks become new lines.</summary>
    public string PlainText() =>
        Regex.Replace(Value, @"\\[ACFfHQTWp][^;]*;|\\[LlOoKk]|[{}]", "").Replace("\\P", "\n");
}

/// <summary>3DFACE (the first three corners).</summary>
public sealed class Face3D : EntityObject
{
    public Vector3 FirstVertex { get; internal set; }
    public Vector3 SecondVertex { get; internal set; }
    public Vector3 ThirdVertex { get; internal set; }
    internal override void Move(Place t) { FirstVertex = FirstVertex.By(t); SecondVertex = SecondVertex.By(t); ThirdVertex = ThirdVertex.By(t); }
}

/// <summary>INSERT: a block placed at a point (10/20/30) with scale (41/42/43) and rotation (50, degrees).</summary>
public sealed class Insert : EntityObject
{
    public Block? Block { get; internal set; }
    internal Place Place { get; set; }

    /// <summary>Nested in a placed block, the placements compose.</summary>
    internal override void Move(Place t) => Place = Place with
    {
        At = t.Of(Place.At.X, Place.At.Y, Place.At.Z), Sx = Place.Sx * t.Sx, Sy = Place.Sy * t.Sy, Sz = Place.Sz * t.Sz, RotDeg = Place.RotDeg + t.RotDeg,
    };

    /// <summary>The block's entities placed in the world.</summary>
    public List<EntityObject> Explode() => Block?.Entities.Select(e => e.PlacedBy(this)).ToList() ?? new();
}
