// TEMPORARY: members of DxfView still to be written, grouped by who writes them.
// Each group's members move, implemented, into that group's own file; this file goes when empty.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelvoVex.Core.Io;

namespace BelvoVex.App.Controls;

public sealed partial class DxfView
{
    // ===================== RENDER (issue 5) =====================
    private Point W2S(Point w) => throw new NotImplementedException();
    private Point W2S(double x, double y) => throw new NotImplementedException();
    private Point S2W(Point s) => throw new NotImplementedException();
    private static Point P(Vertex v) => throw new NotImplementedException();
    private Point Project(Vertex v) => throw new NotImplementedException();
    private IEnumerable<Vertex[]> Polys3D(DrawingEntity e) => throw new NotImplementedException();
    private void Pan(double dx, double dy) => throw new NotImplementedException();
    private void Orbit(double dx, double dy) => throw new NotImplementedException();
    private void RecomputeFreeBasis() => throw new NotImplementedException();
    private double MidZ() => throw new NotImplementedException();
    public bool IsOrbitView => throw new NotImplementedException();
    private void RenderContent() => throw new NotImplementedException();
    private void DrawEntity(DrawingContext dc, DrawingEntity e, Pen pen, Func<Point, Point>? xf, double dip) => throw new NotImplementedException();
    private void Prompt(string text) => throw new NotImplementedException();
    private void Status() => throw new NotImplementedException();
    private static class HandCursors
    {
        public static Cursor Open => throw new NotImplementedException();
        public static Cursor Grab => throw new NotImplementedException();
    }
    private void ShowViewMenu() => throw new NotImplementedException();
    public RenderTargetBitmap PlotBitmap(int pxW, int pxH, double minX, double minY, double maxX, double maxY, double frame, double bottomZone) => throw new NotImplementedException();
    public RenderTargetBitmap PlotBitmap3D(int pxW, int pxH, double frame, double bottomZone) => throw new NotImplementedException();
    // ===================== end RENDER =====================


    // ===================== COMMANDS (issue 6) =====================
    // ===================== end COMMANDS =====================


    // ===================== SURFACES (issue 7) =====================
    private Surface? CurTin => throw new NotImplementedException();
    private void LoadSurfaces() => throw new NotImplementedException();
    private void SyncSurfaces() => throw new NotImplementedException();
    private bool HandleSurfaceClick(Point w, double? z) => throw new NotImplementedException();
    public IReadOnlyList<string> SurfaceNames => throw new NotImplementedException();
    public int CurrentSurface { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public void BuildSurface() => throw new NotImplementedException();
    public void ToggleSurfaceVisible() => throw new NotImplementedException();
    public void DeleteSurface() => throw new NotImplementedException();
    public SurfaceStats? GetSurfaceStats() => throw new NotImplementedException();
    public uint GetSurfaceColor(int i) => throw new NotImplementedException();
    public void SetSurfaceColor(int i, uint argb) => throw new NotImplementedException();
    public SurfaceDisplay GetSurfaceDisplay(int i) => throw new NotImplementedException();
    public void SetSurfaceDisplay(int i, SurfaceDisplay display) => throw new NotImplementedException();
    public void RenameSurface(int i, string name) => throw new NotImplementedException();
    public int AddBreaklinesToSurface(int i) => throw new NotImplementedException();
    public void RemoveSurfaceBreakline(int i, int index) => throw new NotImplementedException();
    public IEnumerable<string> SurfaceBreaklineList(int i) => throw new NotImplementedException();
    public void StartSurfaceAddLine(int i) => throw new NotImplementedException();
    public void StartSurfaceDeleteLine(int i) => throw new NotImplementedException();
    // ===================== end SURFACES =====================
}
