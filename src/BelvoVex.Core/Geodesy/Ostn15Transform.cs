using System.Globalization;
using System.IO;

namespace BelvoVex.Core.Geodesy;

/// <summary>
/// OSTN15 national grid shift (ETRS89 plane ↔ OSGB36 plane).
///
/// Data: comma-separated OSTN15 node file (701 × 1251 = ~876k records, 1 km nodes),
/// each node = (Δeast, Δnorth, Δgeoidal-height) in metres.
/// Interpolation is bilinear over the four surrounding nodes;
/// the inverse uses fixed-point iterations.
/// Columns used: 0 = node ID, 3 = East_shift, 4 = North_shift, 5 = GH_shift.
/// Node ID is 1-based; the grid starts at the SW origin and
/// increments along eastings first then northings (the standard "W→E, S→N").
/// Cells whose corner nodes all carry zero plane shifts are treated as outside the grid.
/// </summary>
public sealed class Ostn15Transform
{
    /// <summary>
    /// Only _se is checked, because Load assigns all three arrays together at the end.
    /// </summary>
    public bool IsLoaded => _se != null;

    private float[]? _se, _sn, _sg;     // baked planar shift grids (east, north) + geoidal (dropped in plane transform)

    private const int Cols = 701;
    private const int Rows = 1251;
    private const double NodeSpacing = 1_000.0;

    /// <summary>Load the OSTN15 node file. The file must exist at <paramref name="dataFilePath"/>.</summary>
    public void Load(string dataFilePath)
    {
        // 701 × 1251 = 876,951 nodes, all zero until filled from the file.
        int total = Cols * Rows;
        var se = new float[total];
        var sn = new float[total];
        var sg = new float[total];

        // The whole file is read before any array is published, so a read that throws leaves the
        // previous grids in place.
        foreach (string line in File.ReadLines(dataFilePath))
        {
            if (string.IsNullOrWhiteSpace(line)) continue;
            string[] parts = line.Split(',');
            // Skip short rows and header/non-numeric ID lines.
            if (parts.Length < 6) continue;
            if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)) continue;
            // ID is 1-based in the SW-origin grid.
            int idx = id - 1;
            // IDs outside 1..876,951 are skipped, and a repeated ID overwrites the earlier record.
            if (idx < 0 || idx >= total) continue;

            // Unparseable shift fields are read as 0.
            se[idx] = ParseF(parts[3]);
            sn[idx] = ParseF(parts[4]);
            sg[idx] = ParseF(parts[5]);
        }
        // Nodes missing from the file stay zero, and a cell whose four corners are all zero reads
        // as outside the grid.
        _se = se; _sn = sn; _sg = sg;
    }

    private static float ParseF(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
        ? v : 0f;

    /// <summary>ETRS89 plane → OSGB36 plane (add variation returned by <see cref="InterpolateShifts"/>).</summary>
    public GridCoord? Etrs89GridToOsgb36Grid(GridCoord etrs)
    {
        var shifts = InterpolateShifts(etrs.Easting, etrs.Northing);
        if (shifts is null) return null;
        return new GridCoord(etrs.Easting + shifts.Value.Dx, etrs.Northing + shifts.Value.Dn, etrs.Height);
    }

    /// <summary>OSGB36 plane → ETRS89 plane. <paramref name="iterations"/> caps the fixed-point refinement.</summary>
    public GridCoord? Osgb36GridToEtrs89Grid(GridCoord osgb, int iterations = 6)
    {
        double e = osgb.Easting, n = osgb.Northing;
        // Solves etrs = osgb − shift(etrs), starting from the OSGB36 point itself as the first
        // guess.
        for (int i = 0; i < iterations; i++)
        {
            var shifts = InterpolateShifts(e, n);
            if (shifts is null) return null;
            double me = osgb.Easting - shifts.Value.Dx;
            double mn = osgb.Northing - shifts.Value.Dn;
            // Stops once both coordinates move less than 0.1 mm; otherwise the estimate after the
            // last iteration is returned.
            if (Math.Abs(me - e) < 1e-4 && Math.Abs(mn - n) < 1e-4) { e = me; n = mn; break; }
            e = me; n = mn;
        }
        return new GridCoord(e, n, osgb.Height);
    }

    private (double Dx, double Dn, double Dh)? InterpolateShifts(double east, double north)
    {
        if (_se is null || _sn is null || _sg is null) return null;
        // Negative values lie south or west of the grid origin.
        if (east < 0 || north < 0) return null;

        int iCol = (int)Math.Floor(east / NodeSpacing);
        int iRow = (int)Math.Floor(north / NodeSpacing);
        // A cell needs nodes at col + 1 and row + 1, hence the Cols − 1 and Rows − 1 limits. For
        // example, east 700,000 m gives iCol 700 and is rejected.
        if (iCol < 0 || iCol >= Cols - 1 || iRow < 0 || iRow >= Rows - 1) return null;

        // These are fractions in [0, 1) within the cell, e.g. east 12,345 m gives iCol 12 and dx
        // 0.345.
        double dx = (east - iCol * NodeSpacing) / NodeSpacing;
        double dy = (north - iRow * NodeSpacing) / NodeSpacing;

        // Node indices in SW-origin order (easting varies fastest):
        // index = row * Cols + col, where row = northing index, col = easting index.
        int sw = iRow * Cols + iCol;
        int se_ = iRow * Cols + (iCol + 1);
        int nw = (iRow + 1) * Cols + iCol;
        int ne = (iRow + 1) * Cols + (iCol + 1);

        // If all four nodes are uninterpolatable (all-zero), abort.
        if (_se[sw] == 0 && _se[se_] == 0 && _se[nw] == 0 && _se[ne] == 0 &&
            _sn[sw] == 0 && _sn[se_] == 0 && _sn[nw] == 0 && _sn[ne] == 0) return null;

        // The four weights always sum to 1.
        double w00 = (1 - dx) * (1 - dy), w10 = dx * (1 - dy), w01 = (1 - dx) * dy, w11 = dx * dy;
        // Dh is interpolated too, but callers use only Dx and Dn.
        double Bi(float[] g) => g[sw] * w00 + g[se_] * w10 + g[nw] * w01 + g[ne] * w11;
        return (Dx: Bi(_se), Dn: Bi(_sn), Dh: Bi(_sg));
    }
}
