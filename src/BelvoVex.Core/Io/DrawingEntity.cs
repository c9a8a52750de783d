using System;

namespace BelvoVex.Core.Io
{
    /// <summary>A vertex in drawing units. <c>Z</c> defaults to 0.</summary>
    public readonly record struct Vertex(double X, double Y, double Z = 0.0)
    {
        public Vertex Translated(double dx, double dy) => new(X + dx, Y + dy, Z);

        /// <summary>Rotate about (cx,cy) by <paramref name="ang"/> radians (AutoCAD ROTATE convention).</summary>
        public Vertex Rotated(double cx, double cy, double ang)
        {
            double x = X - cx, y = Y - cy, c = Math.Cos(ang), s = Math.Sin(ang);
            // Positive angles turn counterclockwise; e.g. (1,0) about (0,0) by π/2 gives (0,1),
            // within rounding.
            return new(cx + x * c - y * s, cy + x * s + y * c, Z);
        }

        /// <summary>Scale about (cx,cy) by factor <paramref name="f"/> (AutoCAD SCALE convention).</summary>
        public Vertex Scaled(double cx, double cy, double f) => new(cx + (X - cx) * f, cy + (Y - cy) * f, Z * f);

        /// <summary>Shift Z only.</summary>
        public Vertex Elevated(double dz) => new(X, Y, Z + dz);
    }

    /// <summary>Any drawing element.</summary>
    public abstract class DrawingEntity
    {
        public string Layer { get; set; } = "0";

        /// <summary>ARGB override. Null = use the layer colour.</summary>
        public uint? Color { get; set; }

        /// <summary>Move in X/Y only.</summary>
        public abstract void Translate(double dx, double dy);

        /// <summary>Move in Z. Default no-op for planar types.</summary>
        public virtual void TranslateZ(double dz) { }

        /// <summary>ROTATE with angle in radians.</summary>
        public abstract void Rotate(double cx, double cy, double ang);

        /// <summary>SCALE by factor.</summary>
        public abstract void Scale(double cx, double cy, double f);

        /// <summary>
        /// Overrides are expected to copy Layer and Color as well, as DrawingLine does.
        /// </summary>
        public abstract DrawingEntity Clone();
    }

    public sealed class DrawingLine : DrawingEntity
    {
        public Vertex Start { get; set; }
        public Vertex End { get; set; }

        public override void Translate(double dx, double dy) { Start = Start.Translated(dx, dy); End = End.Translated(dx, dy); }
        public override void Rotate(double cx, double cy, double a) { Start = Start.Rotated(cx, cy, a); End = End.Rotated(cx, cy, a); }
        /// <summary>
        /// Scaling multiplies Z by the factor too, while Translate and Rotate keep it; e.g. (2,2,5)
        /// by 2 about (1,1) gives (3,3,10).
        /// </summary>
        public override void Scale(double cx, double cy, double f) { Start = Start.Scaled(cx, cy, f); End = End.Scaled(cx, cy, f); }
        public override void TranslateZ(double dz) { Start = Start.Elevated(dz); End = End.Elevated(dz); }
        /// <summary>
        /// Vertex is a value type, so the clone shares no geometry with this line.
        /// </summary>
        public override DrawingEntity Clone() => new DrawingLine { Start = Start, End = End, Layer = Layer, Color = Color };
    }
}
