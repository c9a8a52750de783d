namespace BelvoVex.Core.Geodesy;

/// <summary>A selectable grid system: display name + projection parameters (null = British National Grid + OSTN15).</summary>
public sealed class GridSystem
{
    public string Name { get; }
    public ProjectionParameters? Params { get; }
    /// <summary>
    /// A null Params is the only marker for the OSTN15/Helmert path, so every other entry must
    /// supply parameters.
    /// </summary>
    public bool IsBritishNationalGrid => Params is null;
    public GridSystem(string name, ProjectionParameters? p) { Name = name; Params = p; }
    public override string ToString() => Name;

    private static IReadOnlyList<GridSystem> BuildAll()
    {
        var list = new List<GridSystem>
        {
            new("British National Grid (OSGB36)", null),                      // OSTN15 / Helmert path
            new("Ireland — Irish Transverse Mercator (ITM)", ProjectionParameters.IrishTM),
            new("New Zealand — NZTM2000", ProjectionParameters.Nztm2000),
        };
        // Australian MGA2020 zones 49–56.
        for (int z = 49; z <= 56; z++)
            list.Add(new GridSystem($"Australia — MGA2020 Zone {z}", ProjectionParameters.Mga2020(z)));
        // North American UTM, common northern zones (NAD83).
        for (int z = 7; z <= 22; z++)
            list.Add(new GridSystem($"USA / Canada — UTM Zone {z}N (NAD83)", ProjectionParameters.UtmNorth(z)));
        return list;
    }

    /// <summary>
    /// Built once at type initialisation, and every caller shares these instances.
    /// </summary>
    public static readonly IReadOnlyList<GridSystem> All = BuildAll();
}
