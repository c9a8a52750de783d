/*
 * Runs the points page: each file command opens a dialog, passes the chosen path to a reader or
 * writer, and reports the result in Status for the view to bind to. Imports append to Points
 * rather than replace it, so repeated imports accumulate. Any exception from a file operation is
 * caught and shown in a warning box, and Status keeps its previous text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using BelvoVex.App.Mvvm;
using BelvoVex.Core.Io;
using BelvoVex.Core.Model;

namespace BelvoVex.App.ViewModels;

/// <summary>
/// Points page: import CSV/DXF, edit in place, export CSV. The grid is the live
/// collection, so added points show up here immediately.
/// For DWG, the user is steered to convert to DXF first.
/// </summary>
public sealed class PointsViewModel : ObservableObject
{
    /// <summary>
    /// This is the one collection that every command reads or changes; Clear empties it and
    /// AddPoint appends to it.
    /// </summary>
    public ObservableCollection<SurveyPoint> Points { get; } = new();

    public RelayCommand ImportCsvCommand { get; }
    public RelayCommand ImportDxfCommand { get; }
    public RelayCommand ExportCsvCommand { get; }
    public RelayCommand AddPointCommand { get; }
    public RelayCommand ClearCommand { get; }

    private string _status = "No points loaded.";
    public string Status { get => _status; set => SetProperty(ref _status, value); }

    public PointsViewModel()
    {
        ImportCsvCommand = new RelayCommand(ImportCsv);
        ImportDxfCommand = new RelayCommand(ImportDxf);
        // Export and Clear have nothing to act on when the list is empty, so both are enabled only
        // when Points has at least one entry.
        ExportCsvCommand = new RelayCommand(ExportCsv, () => Points.Count > 0);
        AddPointCommand = new RelayCommand(AddPoint);
        ClearCommand = new RelayCommand(() => { Points.Clear(); Status = "Cleared."; }, () => Points.Count > 0);
    }

    private void ImportCsv()
    {
        var dialog = new OpenFileDialog { Filter = "CSV point files (*.csv;*.txt)|*.csv;*.txt|All files|*.*" };
        // ShowDialog returns a nullable bool, so a null result and a false result both count as a
        // cancel.
        if (dialog.ShowDialog() != true) return;

        try
        {
            // The whole file is parsed before anything is added, so a read that throws leaves
            // Points unchanged.
            List<SurveyPoint> pts = CsvPointIo.Read(dialog.FileName);   // P,E,N,Z
            foreach (var p in pts) Points.Add(p);
            Status = $"Imported {pts.Count} points from {Path.GetFileName(dialog.FileName)} (P,E,N,Z).";
        }
        catch (Exception ex)
        {
            Fail("CSV import failed", ex);
        }
    }

    private void ImportDxf()
    {
        var dialog = new OpenFileDialog { Filter = "DXF drawings (*.dxf)|*.dxf|All files|*.*" };
        if (dialog.ShowDialog() != true) return;

        try
        {
            List<SurveyPoint> pts = DxfReader.ReadPoints(dialog.FileName);
            foreach (var p in pts) Points.Add(p);
            Status = $"Imported {pts.Count} point entities from {Path.GetFileName(dialog.FileName)}. " +
                     "(For DWG, convert to DXF first — see Import/Export.)";
        }
        catch (Exception ex)
        {
            Fail("DXF import failed", ex);
        }
    }

    private void ExportCsv()
    {
        var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "points.csv" };
        if (dialog.ShowDialog() != true) return;

        try
        {
            CsvPointIo.Write(dialog.FileName, Points);
            Status = $"Exported {Points.Count} points to {Path.GetFileName(dialog.FileName)}.";
        }
        catch (Exception ex)
        {
            Fail("CSV export failed", ex);
        }
    }

    private void AddPoint()
    {
        // The Id comes from the current count, so with 3 points the new one gets "4".
        Points.Add(new SurveyPoint { Id = (Points.Count + 1).ToString(), Source = PointSource.Manual });
        Status = "Added a blank point — edit the cells directly.";
    }

    /// <summary>
    /// Only the exception message is shown, and the title names the operation that failed.
    /// </summary>
    private static void Fail(string title, Exception ex) =>
        System.Windows.MessageBox.Show(ex.Message, title, System.Windows.MessageBoxButton.OK,
                                       System.Windows.MessageBoxImage.Warning);
}
