/*
 * Backs the coordinate converter tool and the root view-model. The converter view-model reads its
 * text fields, parses them as invariant-culture numbers, calls the shared CoordinateConverter
 * forwards (latitude/longitude to grid) or in reverse, and scales between metres and the chosen
 * display unit. MainViewModel tries to load the OSTN15 grid file first, builds the converter from
 * the result, then creates the tool view-models, handing the same point store to the setting-out
 * one.
 */
using System.IO;
using Microsoft.Win32;
using BelvoVex.App.Mvvm;
using BelvoVex.Core.Geodesy;
using BelvoVex.Core.Geometry;

namespace BelvoVex.App.ViewModels;

/// <summary>An alignment (polyline/line) offered as the setting-out baseline.</summary>
public sealed class AlignmentChoice
{
    public string Label { get; init; } = "";
    public List<Pos> Vertices { get; init; } = new List<Pos>();
}

// --------------------------------------------------------------- Converter

/// <summary>Coordinate converter tool view-model.</summary>
public sealed class ConverterViewModel : ObservableObject
{
    private readonly CoordinateConverter _converter;
    public ConverterViewModel(CoordinateConverter converter)
    {
        _converter = converter;
        ConvertForwardCommand = new RelayCommand(ConvertForward);
        ConvertReverseCommand = new RelayCommand(ConvertReverse);
    }

    public IReadOnlyList<GridSystem> GridSystems => GridSystem.All;

    /// <summary>
    /// Starts on the first grid system, so GridSystem.All must hold at least one entry when this
    /// view-model is built.
    /// </summary>
    private GridSystem _grid = GridSystem.All[0];
    /// <summary>Selected output grid system.</summary>
    public GridSystem SelectedGrid { get => _grid; set => SetProperty(ref _grid, value); }

    /// <summary>Output display unit: 0 = metres, 1 = feet (international), 2 = US survey feet, 3 = yards.</summary>
    public string[] Units { get; } = { "Metres (m)", "Feet (international)", "US survey feet", "Yards" };
    /// <summary>
    /// Defaults to 0 (metres); any index outside 1–3 also falls to metres and "m" through the
    /// discard arms below.
    /// </summary>
    private int _unitIndex;
    public int UnitIndex { get => _unitIndex; set => SetProperty(ref _unitIndex, value); }

    /// <summary>Metres per one of the selected unit.</summary>
    private double UnitInMetres => _unitIndex switch
    {
        1 => 0.3048,                 // international foot
        2 => 1200.0 / 3937.0,        // US survey foot
        3 => 0.9144,                 // yard
        _ => 1.0,                    // metres
    };
    private string UnitAbbr => _unitIndex switch { 1 => "ft", 2 => "us-ft", 3 => "yd", _ => "m" };

    // --- DD -> Grid ---
    private string _inLat = "52.657570";
    /// <summary>WGS84 latitude (degrees).</summary>
    public string InLat { get => _inLat; set => SetProperty(ref _inLat, value); }
    private string _inLon = "1.717922";
    /// <summary>WGS84 longitude (degrees).</summary>
    public string InLon { get => _inLon; set => SetProperty(ref _inLon, value); }
    private string _inHeight = "100";
    /// <summary>WGS84 ellipsoidal height (metres).</summary>
    public string InHeight { get => _inHeight; set => SetProperty(ref _inHeight, value); }
    private string _fwdResult = "";
    public string ForwardResult { get => _fwdResult; set => SetProperty(ref _fwdResult, value); }
    public RelayCommand ConvertForwardCommand { get; }
    private void ConvertForward()
    {
        if (!TryD(InLat, out double lat) || !TryD(InLon, out double lon))
        { ForwardResult = "Enter a valid latitude and longitude (decimal degrees)."; return; }
        // A blank or unreadable height is quietly taken as 0 rather than reported as an error.
        if (!TryD(InHeight, out double h)) h = 0;
        var (g, m) = _converter.ToGrid(SelectedGrid, new GeodeticCoord(lat, lon, h));
        // The converter works in metres, so the output is divided by the unit's length, e.g. an
        // easting of 1000 m shown in international feet is 1000 / 0.3048 = 3280.840 ft.
        double inv = 1.0 / UnitInMetres;
        ForwardResult = $"Easting  {g.Easting * inv:F3} {UnitAbbr}\nNorthing {g.Northing * inv:F3} {UnitAbbr}\n" +
                        $"{SelectedGrid.Name}\nMethod: {m}";
    }

    // --- Grid -> DD ---
    private string _inEast = "651409.903";
    /// <summary>Easting of the grid point (in the selected unit).</summary>
    public string InEast { get => _inEast; set => SetProperty(ref _inEast, value); }
    private string _inNorth = "313177.270";
    /// <summary>Northing of the grid point (in the selected unit).</summary>
    public string InNorth { get => _inNorth; set => SetProperty(ref _inNorth, value); }
    private string _revResult = "";
    public string ReverseResult { get => _revResult; set => SetProperty(ref _revResult, value); }
    public RelayCommand ConvertReverseCommand { get; }
    private void ConvertReverse()
    {
        if (!TryD(InEast, out double e) || !TryD(InNorth, out double n))
        { ReverseResult = "Enter a valid Easting and Northing (metres)."; return; }
        // Inputs are read in the selected unit and multiplied up to metres before conversion; the
        // grid height is always passed as 0.
        double toMetres = UnitInMetres;
        var (g, m) = _converter.ToGeodetic(SelectedGrid, new GridCoord(e * toMetres, n * toMetres, 0));
        ReverseResult = $"Latitude  {g.LatDeg:F8}°\nLongitude {g.LonDeg:F8}°\n{SelectedGrid.Name}\nMethod: {m}";
    }

    /// <summary>
    /// Invariant culture means a dot is always the decimal separator whatever the system locale, so
    /// "52,65" fails to parse.
    /// </summary>
    private static bool TryD(string s, out double v) =>
        double.TryParse(s, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out v);
}

// --------------------------------------------------------------- Shell

/// <summary>Root view-model: shared point store plus the three tool view-models.</summary>
public sealed class MainViewModel : ObservableObject
{
    public PointsViewModel Points { get; }
    public ConverterViewModel Converter { get; }
    public SetOutViewModel SetOut { get; }

    private string _transformStatus = "";
    /// <summary>Status line describing which coordinate-transform method is in use.</summary>
    public string TransformStatus { get => _transformStatus; set => SetProperty(ref _transformStatus, value); }

    public string Version => "SiteCAD+ v9.1 — UK site engineering CAD";

    public MainViewModel()
    {
        var ostn15 = new Ostn15Transform();
        // Candidates are tried in order; the first file that exists and loads ends the search, and
        // a load exception is swallowed so the next path is tried.
        foreach (var candidate in Ostn15Candidates())
            if (File.Exists(candidate)) { try { ostn15.Load(candidate); break; } catch { } }

        var converter = new CoordinateConverter(ostn15);
        // When no candidate loaded, the status line reports the approximate Helmert method
        // instead.
        TransformStatus = converter.UsingPreciseTransform
            ? "Coordinate transform: OSTN15 / OSGM15 loaded (survey grade)."
            : "Coordinate transform: approximate Helmert (±~5 m). Add OSTN15 data for survey grade — see README.";

        // Points must exist before SetOut, which receives this same instance so both tools share
        // one point store.
        Points = new PointsViewModel();
        Converter = new ConverterViewModel(converter);
        SetOut = new SetOutViewModel(Points);
    }

    /// <summary>Where the OSTN15 grid normally lives, walking up from the build output.</summary>
    private static IEnumerable<string> Ostn15Candidates()
    {
        string baseDir = AppContext.BaseDirectory;
        // The loop below yields baseDir again on its first pass, then up to five parent folders,
        // stopping early once Parent returns null at the drive root; that gives at most seven
        // paths, the first two identical.
        yield return Path.Combine(baseDir, "data", "OSTN15", "OSTN15_OSGM15_DataFile.txt");
        var dir = new DirectoryInfo(baseDir);
        for (int i = 0; i < 6 && dir is not null; i++, dir = dir.Parent!)
            yield return Path.Combine(dir.FullName, "data", "OSTN15", "OSTN15_OSGM15_DataFile.txt");
    }
}
