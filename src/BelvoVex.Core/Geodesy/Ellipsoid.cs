namespace BelvoVex.Core.Geodesy;

/// <summary>Reference ellipsoid: semi-major axis a (m), semi-minor b (m).</summary>
public sealed class Ellipsoid
{
    public string Name { get; }
    public double A { get; }
    public double B { get; }
    /// <summary>
    /// For GRS80: (a² − b²) / a² ≈ 0.0066944.
    /// </summary>
    public double E2 => (A * A - B * B) / (A * A); // first eccentricity squared

    public Ellipsoid(string name, double a, double b) { Name = name; A = a; B = b; }

    public static readonly Ellipsoid Airy1830 = new("Airy 1830", 6_377_563.396, 6_356_256.909);
    public static readonly Ellipsoid Grs80 = new("GRS80", 6_378_137.0, 6_356_752.31414);
}
