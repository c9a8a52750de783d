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
