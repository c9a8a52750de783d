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
    private void CancelInternal(bool keepCommand = false, bool restoreLast = true) => throw new NotImplementedException();
    private void EndCommand() => throw new NotImplementedException();
    private void OnEnter() => throw new NotImplementedException();
    private void HandlePoint(Point p, double? z) => throw new NotImplementedException();
    private void HandleValue(double v) => throw new NotImplementedException();
    private void HandleText(string text) => throw new NotImplementedException();
    private void HandleDistance(double d) => throw new NotImplementedException();
    private static bool ParseDistance(string s, out double metres) => throw new NotImplementedException();
    private Point RubberFrom() => throw new NotImplementedException();
    private double? RubberFromZ() => throw new NotImplementedException();
    private void CommitPolyline(bool closed) => throw new NotImplementedException();
    private void CommitRectangle(Point a, Point b) => throw new NotImplementedException();
    private void ScaleSelection(double f) => throw new NotImplementedException();
    private void DoDivide(int n) => throw new NotImplementedException();
    private void DoFillet(DrawingLine a, DrawingLine b, double r) => throw new NotImplementedException();
    private void DoErase() => throw new NotImplementedException();
    private void DoExplode() => throw new NotImplementedException();
    private void CopySelectionToClipboard() => throw new NotImplementedException();
    private void StartHatch() => throw new NotImplementedException();
    private List<(Point, Point)> GatherHatchSegments(Point p) => throw new NotImplementedException();
    public void StartPasteImage(string path) => throw new NotImplementedException();
    // ===================== end COMMANDS =====================


    // ===================== SURFACES (issue 7) =====================
    // ===================== end SURFACES =====================
}
