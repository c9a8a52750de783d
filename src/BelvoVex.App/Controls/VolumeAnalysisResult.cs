/*
 * Holds the outcome of a volume comparison between a base surface and an overlay surface. It
 * carries areas and cut/fill totals, grid size and extent, per-cell grids, outline edges and
 * display colours. Swell starts at 1.0 and Density at 1.9.
 */
using System.Collections.Generic;

namespace BelvoVex.App.Controls;

/// <summary>Result of a cut/fill or stockpile volume run between a base and
/// an overlay surface.</summary>
public sealed class VolumeAnalysisResult
{
    public double Area1, Area2, Cut, Fill, Net;
    public double OverlapArea;
    public int Nx, Ny;
    public double MinX, MinY, MaxX, MaxY;
    public double MaxCut, MaxFill;
    public bool IsStockpile;
    public double BatterRun;
    public double MinZ, MaxZ;
    public string BaseName = "";
    public string OverlayName = "";
    public double Swell = 1.0, Density = 1.9;
    public string MaterialName = "";
    /// <summary>
    /// Both grids start as empty 0-by-0 arrays rather than null; a null entry marks a grid cell
    /// with no value.
    /// </summary>
    public double?[,] Dz = new double?[0, 0];
    public double?[,] Top = new double?[0, 0];
    public List<(double, double, double, double)> BaseEdges = new();
    public List<(double, double, double, double)> OverlayEdges = new();
    public uint BaseColor = 0xFF3A86FFu;
    public uint OverlayColor = 0xFFE0662Au;
}
