// Stand-in for the ACadSharp library (not served by any registry here): the entity classes BelvoVex.Core's
// AcadDwgReader maps, with the fields it reads. Own code, written from its callers.
using StubDxf;

namespace ACadSharp.Entities;

/// <summary>An entity: its layer and colour, and how an INSERT places a copy of it.</summary>
public abstract class Entity
{
    /// <summary>
    /// Unset, this stub leaves the layer null, whereas ACadSharp starts an entity on layer "0".
    /// </summary>
    public Tables.Layer Layer { get; internal set; } = null!;
    public Color Color { get; internal set; }

    /// <summary>Moves this (copied) entity from block to world coordinates.</summary>
    internal abstract void Move(Place t);

    internal Entity Moved(Place t) { var e = (Entity)MemberwiseClone(); e.Move(t); return e; }

    /// <summary>A copy placed by <paramref name="ins"/>; on layer 0 it takes the insert's layer, by block its colour.</summary>
    internal Entity PlacedBy(Insert ins)
    {
        var e = Moved(ins.Place);
        if (Layer.Name == "0") e.Layer = ins.Layer;
        if (Color.IsByBlock) e.Color = ins.Color;
        return e;
    }
}

/// <summary>POINT.</summary>
public sealed class Point : Entity
{
    public XYZ Location { get; internal set; }
    internal override void Move(Place t) => Location = Location.By(t);
}

/// <summary>LINE.</summary>
public sealed class Line : Entity
{
    public XYZ StartPoint { get; internal set; }
    public XYZ EndPoint { get; internal set; }
    internal override void Move(Place t) { StartPoint = StartPoint.By(t); EndPoint = EndPoint.By(t); }
}

/// <summary>A polyline vertex.</summary>
public sealed class Vertex
{
    public XYZ Location { get; internal set; }
}

/// <summary>A polyline: its vertices and whether it is closed.</summary>
public abstract class Polyline : Entity
{
    public List<Vertex> Vertices { get; internal set; } = new();
    public bool IsClosed { get; internal set; }
    internal override void Move(Place t) => Vertices = Vertices.Select(v => new Vertex { Location = v.Location.By(t) }).ToList();
}

/// <summary>LWPOLYLINE: 2D vertices at one elevation.</summary>
public sealed class LwPolyline : Polyline
{
    public double Elevation { get; internal set; }

    internal override void Move(Place t)
    {
        Vertices = Vertices.Select(v => new Vertex { Location = (v.Location with { Z = Elevation }).By(t) with { Z = 0 } }).ToList();
        Elevation = new XYZ(0, 0, Elevation).By(t).Z;
    }
}

/// <summary>Old-style 2D POLYLINE with its VERTEX list.</summary>
public sealed class Polyline2D : Polyline { }

/// <summary>3D POLYLINE (flag 8) with its VERTEX list.</summary>
public sealed class Polyline3D : Polyline { }

/// <summary>CIRCLE.</summary>
public sealed class Circle : Entity
{
    public XYZ Center { get; internal set; }
    public double Radius { get; internal set; }
    internal override void Move(Place t) { Center = Center.By(t); Radius *= Math.Abs(t.Sx); }
}

/// <summary>ARC; angles in radians.</summary>
public sealed class Arc : Entity
{
    public XYZ Center { get; internal set; }
    public double Radius { get; internal set; }
    public double StartAngle { get; internal set; }
    public double EndAngle { get; internal set; }

    internal override void Move(Place t)
    {
        double a = t.RotDeg * Math.PI / 180, full = 2 * Math.PI;
        Center = Center.By(t);
        Radius *= Math.Abs(t.Sx);
        StartAngle = ((StartAngle + a) % full + full) % full;
        EndAngle = ((EndAngle + a) % full + full) % full;
    }
}

/// <summary>TEXT.</summary>
public class TextEntity : Entity
{
    public XYZ InsertPoint { get; internal set; }
    public string Value { get; internal set; } = "";
    public double Height { get; internal set; }
    internal override void Move(Place t) { InsertPoint = InsertPoint.By(t); Height *= Math.Abs(t.Sy); }
}

/// <summary>ATTRIB of an INSERT.</summary>
public sealed class AttributeEntity : TextEntity { }

/// <summary>MTEXT; <see cref="Value"/> keeps its formatting codes.</summary>
public sealed class MText : Entity
{
    public XYZ InsertPoint { get; internal set; }
    public string Value { get; internal set; } = "";
    public double Height { get; internal set; }
    internal override void Move(Place t) { InsertPoint = InsertPoint.By(t); Height *= Math.Abs(t.Sy); }
}

/// <summary>3DFACE (the first three corners).</summary>
public sealed class Face3D : Entity
{
    public XYZ FirstCorner { get; internal set; }
    public XYZ SecondCorner { get; internal set; }
    public XYZ ThirdCorner { get; internal set; }
    internal override void Move(Place t) { FirstCorner = FirstCorner.By(t); SecondCorner = SecondCorner.By(t); ThirdCorner = ThirdCorner.By(t); }
}

/// <summary>INSERT: a block placed at a point with scale and rotation, and its attributes.</summary>
public sealed class Insert : Entity
{
    public XYZ InsertPoint { get; internal set; }
    public List<AttributeEntity> Attributes { get; internal set; } = new();
    internal List<Entity>? Block { get; set; }
    internal Place Place { get; set; }

    /// <summary>Nested in a placed block, the placements compose and the attributes move along.</summary>
    internal override void Move(Place t)
    {
        InsertPoint = InsertPoint.By(t);
        Attributes = Attributes.Select(a => (AttributeEntity)a.Moved(t)).ToList();
        Place = Place with { At = t.Of(Place.At.X, Place.At.Y, Place.At.Z), Sx = Place.Sx * t.Sx, Sy = Place.Sy * t.Sy, Sz = Place.Sz * t.Sz, RotDeg = Place.RotDeg + t.RotDeg };
    }

    /// <summary>The block's entities placed in the world.</summary>
    public List<Entity> Explode() => Block?.Select(e => e.PlacedBy(this)).ToList() ?? new();
}
