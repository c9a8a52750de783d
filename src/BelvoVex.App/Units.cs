using System.Globalization;

namespace BelvoVex.App;

/// <summary>Metric / imperial display (feet-and-inches). Everything is stored in metres.</summary>
public static class Units
{
    public enum Mode { Metric, Imperial }
    private const double FT = 0.3048;              // feet → metres
    private const double YD = 0.9144;
    private const double IN = 0.0254;
    private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

    /// <summary>Raised when the unit system changes, so views re-render.</summary>
    public static event Action? Changed;
    public static Mode Current { get; private set; } = Mode.Metric;
    public static bool Imperial => Current == Mode.Imperial;

    public static void Set(Mode m)
    {
        if (Current == m) return;
        Current = m;
        Changed?.Invoke();
    }

    public static void Toggle() => Set(Imperial ? Mode.Metric : Mode.Imperial);

    // ------------------------------------------------------------------ format

    /// <summary>Formats a metre value in the current mode (dec = decimals, metric only).</summary>
    public static string Len(double metres, int dec = 3) => Imperial
        ? FeetInches(metres)
        : metres.ToString("F" + Math.Clamp(dec, 0, 6), Ci) + " m";

    /// <summary>feet-and-inches, e.g. 0.3048 m → 1' 0.0"</summary>
    public static string FeetInches(double metres)
    {
        double t = metres / IN;                       // work in signed inches
        string sign = t < 0 ? "-" : "";
        t = Math.Abs(t);
        // The 1e-9 stops a quotient a hair under a whole number of feet from dropping a foot.
        int ft = (int)(t / 12 + 1e-9);
        double inch = t - ft * 12;
        // Inches that would round to 12.0 carry into the next foot; for example, 11.96" total
        // prints as 1' 0.0".
        if (inch >= 11.95) { ft++; inch = 0; }
        return $"{sign}{ft}' {inch.ToString("0.0", Ci)}\"";
    }

    public static string Area(double m2) => Imperial
        ? (m2 / (FT * FT)).ToString("N1", Ci) + " ft² (" + (m2 / (YD * YD)).ToString("N2", Ci) + " yd²)"
        : m2.ToString("N2", Ci) + " m²";

    public static string Vol(double m3) => Imperial
        ? (m3 / (YD * YD * YD)).ToString("N1", Ci) + " yd³"
        : m3.ToString("N1", Ci) + " m³";

    // ------------------------------------------------------------------ parse

    /// <summary>
    /// A typed plain length is read in the current mode: metres (metric) or feet
    /// (imperial). A mm/cm/inch/ft/yard suffix always wins. Feet-and-inches wins too.
    /// </summary>
    public static double LengthToMetres(double typed) => Imperial ? typed * FT : typed;

    /// <summary>Parses a length string in any supported unit to metres.</summary>
    public static bool ParseLength(string s, out double metres)
    {
        metres = 0;
        if (string.IsNullOrWhiteSpace(s)) return false;
        // Curly quotes become straight ones, and two apostrophes count as an inch mark.
        string t = s.Trim().ToLowerInvariant().Replace("’", "'").Replace("”", "\"").Replace("''", "\"");

        // feet and inches: 5' 2"  /  6'  /  12.5"  /  5' 2.5"
        var m = System.Text.RegularExpressions.Regex.Match(t,
            @"^(-?\d*\.?\d+)\s*'\s*(\d*\.?\d+)?\s*""?$");
        if (m.Success)
        {
            double f = double.Parse(m.Groups[1].Value, NumberStyles.Float, Ci);
            double inch = m.Groups[2].Success && m.Groups[2].Value.Length > 0
                          ? double.Parse(m.Groups[2].Value, NumberStyles.Float, Ci) : 0;
            // The sign of the feet covers the inches too: -5' 6" gives -(1.524 + 0.1524) = -1.6764
            // m.
            double sign = f < 0 ? -1 : 1;
            metres = sign * (Math.Abs(f) * FT + inch * IN);
            return true;
        }

        // <number> <optional unit> — bare number follows the current mode (ft in Imperial)
        var n = System.Text.RegularExpressions.Regex.Match(t,
            @"^(-?\d*\.?\d+)\s*(mm|cm|m|ft|foot|feet|in|inch|""|yd|yard|yards)?$");
        if (!n.Success) return false;
        if (!double.TryParse(n.Groups[1].Value, NumberStyles.Float, Ci, out double v)) return false;
        string unit = n.Groups[2].Value;
        double k = unit switch
        {
            "mm"                     => 0.001,
            "cm"                     => 0.01,
            "m"                      => 1.0,
            "ft" or "foot" or "feet" => FT,
            "in" or "inch" or "\""   => IN,
            "yd" or "yard" or "yards"=> YD,
            _                        => Imperial ? FT : 1.0,
        };
        metres = v * k;
        return true;
    }
}
