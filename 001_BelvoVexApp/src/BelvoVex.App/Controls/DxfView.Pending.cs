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
