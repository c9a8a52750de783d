namespace BelvoVex.Core.Geodesy;

/// <summary>The three CRS kinds a point or conversion endpoint can be expressed in.</summary>
public enum CrsId
{
    /// <summary>
    /// Underlying values are 0, 1, 2 in declaration order, so reordering renumbers them.
    /// </summary>
    Etrs89Geodetic,
    Osgb36NationalGrid,
    LocalSiteGrid,
}
