namespace BelvoVex.Core.Geometry;

/// <summary>
/// Compass bearing measured clockwise from North, in radians, normalised to [0, 2π).
/// The single most error-prone concept in survey software, so a distinct type.
/// </summary>
public readonly struct Bearing
{
    public double Radians { get; }
    public Bearing(double radians)
    {
        double twoPi = 2 * Math.PI;
        // % keeps the sign of the dividend, so negatives need 2π added: −π/2 becomes 3π/2.
        radians %= twoPi; if (radians < 0) radians += twoPi;
        Radians = radians;
    }
    public double Degrees => Radians * 180.0 / Math.PI;
    public static Bearing FromDegrees(double deg) => new(deg * Math.PI / 180.0);
    /// <summary>From sexagesimal D, M, S (positive sign).</summary>
    public static Bearing FromDms(int d, int m, double s, int sign = 1)
        => FromDegrees(sign * (Math.Abs(d) + m / 60.0 + s / 3600.0));
    /// <summary>"DDD°MM'SS.s\"" display.</summary>
    public string ToDms(int decimals = 1)
    {
        double deg = Degrees;
        int d = (int)deg;
        double mins = (deg - d) * 60;
        int m = (int)mins;
        double sec = (mins - m) * 60;
        // Guard rounding spillover at the seconds-display precision.
        if (Math.Round(sec, decimals) >= 60) { sec = 0; m++; }
        if (m >= 60) { m = 0; d++; }
        if (d >= 360) d = 0;
        return $"{d}°{m:00}'{sec.ToString("F" + decimals.ToString())}\"";
    }
    public override string ToString() => ToDms(1);
}

/// <summary>A planar coordinate on a local (site/grid) system — Easting/Northing in metres.</summary>
public readonly record struct Pos(double E, double N);

/// <summary>
/// Plane survey routines (COGO). All angles SI. Distances metres.
/// Conventions: bearings are from North, clockwise.
/// </summary>
public static class Cogo
{
    /// <summary>Inverse: distance + bearing from a → b (the classic "Inverse" field tool).</summary>
    public static (Bearing Bearing, double Distance) Inverse(Pos a, Pos b)
    {
        double de = b.E - a.E, dn = b.N - a.N;
        double d = Math.Sqrt(de * de + dn * dn);
        // Example: from (0,0) to (10,10) gives 45° and 14.142 m; coincident points give bearing 0
        // and distance 0.
        var brg = new Bearing(Math.Atan2(de, dn)); // atan2(ΔE, ΔN) = bearing from N
        return (brg, d);
    }

    /// <summary>Polar radiation: point at distance d along bearing θ from a.</summary>
    public static Pos Polar(Pos from, Bearing bearing, double distance)
    {
        // E takes sin and N takes cos because bearings run clockwise from North.
        double e = from.E + distance * Math.Sin(bearing.Radians);
        double n = from.N + distance * Math.Cos(bearing.Radians);
        return new Pos(e, n);
    }

    /// <summary>Intersection of two bearings from two known points. Null if (nearly) parallel.</summary>
    public static Pos? IntersectBearingBearing(Pos p1, Bearing b1, Pos p2, Bearing b2)
    {
        double s1 = Math.Sin(b1.Radians), c1 = Math.Cos(b1.Radians);
        double s2 = Math.Sin(b2.Radians), c2 = Math.Cos(b2.Radians);
        double den = s1 * c2 - c1 * s2;
        if (Math.Abs(den) < 1e-12) return null; // parallel — no unique intersection
        // t is the signed distance along b1 from p1 to the meeting point, so it can be negative.
        double t = ((p2.E - p1.E) * c2 - (p2.N - p1.N) * s2) / den;
        return new Pos(p1.E + t * s1, p1.N + t * c1);
    }

    /// <summary>Intersection of two distances (resection). Returns both candidates; caller picks by geometry.</summary>
    public static (Pos A, Pos B)? IntersectDistanceDistance(Pos a, double ra, Pos b, double rb)
    {
        double dx = b.E - a.E, dy = b.N - a.N;
        double dist = Math.Sqrt(dx * dx + dy * dy);
        if (dist < 1e-9) return null;                       // coincident centres
        if (dist > ra + rb || dist < Math.Abs(ra - rb)) return null; // circles don't meet
        double x = (ra * ra - rb * rb + dist * dist) / (2 * dist);
        // Touching circles can give h2 slightly below 0 through rounding; clamping to 0 makes both
        // candidates the same point.
        double h2 = ra * ra - x * x; double h = h2 > 0 ? Math.Sqrt(h2) : 0;
        double ex = a.E + x * dx / dist, ny = a.N + x * dy / dist;
        double rxo = -dy * (h / dist), ryo = dx * (h / dist);
        return (new Pos(ex + rxo, ny + ryo), new Pos(ex - rxo, ny - ryo));
    }

    /// <summary>
    /// Offset (perpendicular) point to the right of a known point: line goes from A in
    /// bearing <paramref name="along"/> a distance <paramref name="offset"/>, sign picks side.
    /// </summary>
    public static Pos Offset(Pos p, Bearing along, double offset)
    {
        // Right-angle turn is +90° from the line bearing.
        var perp = new Bearing(along.Radians + Math.PI / 2);
        // A positive offset goes to the right of the line and a negative one to the left.
        return Polar(p, perp, offset);
    }

    /// <summary>Signed area by the shoelace formula (square metres). Positive = anticlockwise (E,N).</summary>
    public static double Area(IReadOnlyList<Pos> pts)
    {
        if (pts.Count < 3) return 0;
        double s = 0;
        for (int i = 0; i < pts.Count; i++)
        {
            // The index wraps so the last point pairs with the first; no repeated closing point is
            // needed.
            var a = pts[i]; var b = pts[(i + 1) % pts.Count];
            s += a.E * b.N - b.E * a.N;
        }
        return s / 2.0;
    }

    /// <summary>Closed-boundary perimeter length.</summary>
    public static double Perimeter(IReadOnlyList<Pos> pts)
    {
        if (pts.Count < 2) return 0;
        double p = 0;
        for (int i = 0; i < pts.Count; i++)
            p += Inverse(pts[i], pts[(i + 1) % pts.Count]).Distance;
        return p;
    }
}
