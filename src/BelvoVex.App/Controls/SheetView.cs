/*
 * Provides a 100-row by 26-column spreadsheet control. The text users type lives in _raw, and the
 * DataTable bound to the DataGrid holds only what is displayed. When an edit begins, the cell's
 * raw text is copied into the table so the editor shows the formula rather than its result. On
 * commit that text goes back into _raw, and Recompute re-evaluates every cell into the table.
 * Formulas run through the nested Parser, which calls back into CellNum for each reference while a
 * set of in-progress cells catches circular references. PrintPdf writes the used area to landscape
 * PDF pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace BelvoVex.App.Controls;

/// <summary>A small built-in spreadsheet. Cells hold plain text or a simple
/// arithmetic formula starting with "=" — e.g. "=A1+B1", "=A1*0.95",
/// "=SUM(A1:A10)", "=AVG(B1:B8)", typed directly into cells.</summary>
public partial class SheetView : UserControl
{
    /// <summary>
    /// Cols is also the base of the letter arithmetic in ColName and ColIdx, so each of A..Z is one
    /// digit.
    /// </summary>
    const int Cols = 26;   // A..Z
    const int Rows = 100;

    DataGrid _grid;
    /// <summary>
    /// Set in OnPreparingEdit and cleared in OnCellEditEnding, so a non-null value means an editor
    /// is open right now.
    /// </summary>
    TextBox _editBox;          // the TextBox of the cell currently being edited
    bool _busy;
    /// <summary>
    /// What the user typed, either plain text or a formula, indexed [row, col] from 0. Entries that
    /// were never written are null, and Raw turns them into "".
    /// </summary>
    readonly string[,] _raw = new string[Rows, Cols];
    /// <summary>
    /// Display text only: one string column per letter and one row per sheet row, overwritten
    /// wholesale by Recompute.
    /// </summary>
    readonly DataTable _dt = new DataTable();

    // Position and cell of the last left-button press; a release on the same
    // cell without moving opens that cell for editing (see OnGridMouseUp).
    Point _downPos;
    DataGridCell _downCell;

    // (row,col) of the cell currently being edited — clicking any other cell
    // while a formula is typed inserts that cell's reference.
    (int r, int c) _editRC = (-1, -1);

    public SheetView()
    {
        for (int i = 0; i < Cols; i++) _dt.Columns.Add(ColName(i), typeof(string));
        for (int r = 0; r < Rows; r++) _dt.Rows.Add(_dt.NewRow());

        _grid = new DataGrid
        {
            ItemsSource = _dt.DefaultView,
            AutoGenerateColumns = true,
            CanUserAddRows = false, CanUserDeleteRows = false,
            CanUserReorderColumns = false, CanUserSortColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.All,
            SelectionUnit = DataGridSelectionUnit.Cell,
            SelectionMode = DataGridSelectionMode.Extended,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            FontFamily = new FontFamily("Consolas"),
            RowHeaderWidth = 40,
        };
        _grid.AutoGeneratingColumn += (_, e) => e.Column.Width = new DataGridLength(72);
        // Row headers show 1-based numbers to match cell references such as A1.
        _grid.LoadingRow += (_, e) => e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        _grid.BeginningEdit += OnBeginningEdit;
        _grid.PreparingCellForEdit += OnPreparingEdit;
        _grid.CellEditEnding += OnCellEditEnding;
        // Preview (tunnelling) handlers run before the DataGrid's own handling, so setting
        // e.Handled can stop the grid from moving focus or selection.
        _grid.PreviewMouseLeftButtonDown += OnGridMouseDown;
        _grid.PreviewMouseLeftButtonUp += OnGridMouseUp;
        _grid.PreviewKeyDown += OnGridKeyDown;

        var menu = new ContextMenu();
        menu.Items.Add(MenuItem("Copy", CopyCell));
        menu.Items.Add(MenuItem("Paste", PasteCell));
        menu.Items.Add(MenuItem("Delete", DeleteCells));
        _grid.ContextMenu = menu;

        // toolbar row: hint + Print/Save PDF
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(8, 6, 8, 6) };
        bar.Children.Add(new TextBlock
        {
            Text = "Type numbers or formulas — e.g.  =A1+B1  ·  =A1*2  ·  =SUM(A1:A10).  Tip: while typing a formula, click a cell to insert it.",
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = new SolidColorBrush(Color.FromRgb(85, 85, 85)),
            Margin = new Thickness(0, 0, 16, 0),
        });
        var printBtn = new Button { Content = "Print / Save as PDF…", Padding = new Thickness(12, 3, 12, 3), Margin = new Thickness(0, 0, 8, 0) };
        printBtn.Click += (_, _) => PrintPdf();
        bar.Children.Add(printBtn);
        var clearBtn = new Button { Content = "Clear all", Padding = new Thickness(12, 3, 12, 3) };
        clearBtn.Click += (_, _) => ClearAll();
        bar.Children.Add(clearBtn);

        var dock = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top);
        dock.Children.Add(bar);
        dock.Children.Add(_grid);
        Content = dock;
    }

    static MenuItem MenuItem(string header, Action act) { var m = new MenuItem { Header = header }; m.Click += (_, _) => act(); return m; }

    // ---------------------------------------------------------------- grid helpers

    static string ColName(int c)
    {
        // Bijective base-26: c=0 gives "A", and c=27 becomes 28, giving "B" then "A", for "AB".
        // Indices 0..25 always give a single letter.
        string s = "";
        c++;
        while (c > 0) { int r = (c - 1) % Cols; s = (char)('A' + r) + s; c = (c - 1) / Cols; }
        return s;
    }

    /// <summary>Walks up the visual tree from <paramref name="d"/> to the first <typeparamref name="T"/>.</summary>
    static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
    {
        while (d != null && d is not T) d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
        // Non-visual elements such as text runs are walked through the logical tree; the method
        // returns null when no T is found.
        return d as T;
    }

    /// <summary>
    /// Out-of-range coordinates read as empty, so a reference such as A200 evaluates to 0 instead
    /// of throwing.
    /// </summary>
    string Raw(int r, int c) => r >= 0 && r < Rows && c >= 0 && c < Cols ? _raw[r, c] ?? "" : "";

    /// <summary>(row, column index) of a cell — 0-based — for a DataGrid cell.</summary>
    (int r, int c) CellRC(DataGridCell cell)
    {
        int c = _grid.Columns.IndexOf(cell.Column);
        var row = FindAncestor<DataGridRow>(cell);
        // The row index comes from the row container; it is -1 when the cell is not inside a
        // DataGridRow.
        int r = row != null ? row.GetIndex() : -1;
        return (r, c);
    }

    /// <summary>(row, column index) of the current cell, or (-1,-1) if none.</summary>
    (int r, int c) CurrentRC()
    {
        var cur = _grid.CurrentCell;
        int c = cur.Column != null ? _grid.Columns.IndexOf(cur.Column) : -1;
        // The row is located in _dt itself, which is valid because sorting, adding and deleting
        // rows are all disabled, so view order equals table order.
        int r = cur.Item is DataRowView drv ? _dt.Rows.IndexOf(drv.Row) : -1;
        return (r, c);
    }

    // ------------------------------------------------------------ click behaviour

    // Two behaviours: (1) clicking a cell while typing a formula inserts that
    // cell's reference, and (2) a plain click on a cell (no drag, no modifier
    // keys) opens it for editing straight away.
    void OnGridMouseDown(object sender, MouseButtonEventArgs e)
    {
        // OriginalSource may be an element deep inside the cell's template, so walk up to the
        // cell.
        var cell = FindAncestor<DataGridCell>(e.OriginalSource as DependencyObject);
        if (cell == null || cell.IsReadOnly) return;
        var (r, c) = CellRC(cell);
        if (r < 0 || c < 0) return;

        // Formula-edit click on another cell: insert a reference instead of
        // moving focus away.
        if (_editBox != null && _editBox.Text.StartsWith("=") && (r != _editRC.r || c != _editRC.c))
        {
            // For example, row 2 and column 1 give "B3", inserted at the caret.
            string name = ColName(c) + (r + 1);
            int caret = _editBox.CaretIndex;
            _editBox.Text = _editBox.Text.Insert(caret, name);
            _editBox.CaretIndex = caret + name.Length;
            _editBox.Focus();
            e.Handled = true;   // stay in edit mode, text stays put
            return;
        }

        _downPos = e.GetPosition(_grid);
        _downCell = cell;
    }

    void OnGridMouseUp(object sender, MouseButtonEventArgs e)
    {
        // The press is cleared first so that a stale press can never trigger a later release.
        var down = _downCell;
        _downCell = null;
        if (down == null || down.IsEditing) return;
        var cell = FindAncestor<DataGridCell>(e.OriginalSource as DependencyObject);
        // Movement of more than 4 units counts as a drag, which is left to the grid as a range
        // selection.
        bool moved = (e.GetPosition(_grid) - _downPos).Length > 4;
        bool anyModifier = Keyboard.Modifiers != ModifierKeys.None;
        if (!moved && !anyModifier && ReferenceEquals(cell, down))
            _grid.BeginEdit();   // single click, same cell — edit it outright
    }

    // Arrow-key / Enter navigation. Enter and Down move one row down, Up one
    // row up. Left / Right move the caret inside the cell being edited and only
    // move to the neighbouring cell once the caret is at that end of the text.
    void OnGridKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Marking the key handled stops the grid from also performing its own Enter or arrow
            // move.
            case Key.Enter: MoveCurrent(1, 0); e.Handled = true; break;
            case Key.Up: MoveCurrent(-1, 0); e.Handled = true; break;
            case Key.Down: MoveCurrent(1, 0); e.Handled = true; break;
            case Key.Left:
                // Returning without Handled lets the TextBox move its caret one step left.
                if (_editBox != null && _editBox.CaretIndex > 0) return;
                MoveCurrent(0, -1); e.Handled = true; break;
            case Key.Right:
                if (_editBox != null && _editBox.CaretIndex < _editBox.Text.Length) return;
                MoveCurrent(0, 1); e.Handled = true; break;
        }
    }

    // Moves the current cell by (dr, dc), clamps to the grid, then puts that
    // cell straight back into edit mode.
    void MoveCurrent(int dr, int dc)
    {
        var (r, c) = CurrentRC();
        if (r < 0 || c < 0) return;
        // Committing first makes OnCellEditEnding store the typed text into _raw before the
        // current cell changes.
        _grid.CommitEdit();
        // At an edge the clamp keeps the same cell: Up on row 0 stays on row 0, but that cell is
        // still reopened for editing.
        int nr = Math.Clamp(r + dr, 0, Rows - 1), nc = Math.Clamp(c + dc, 0, Cols - 1);
        var col = _grid.Columns[nc];
        var rowView = _dt.DefaultView[nr];
        _grid.CurrentCell = new DataGridCellInfo(rowView, col);
        _grid.SelectedCells.Clear();
        _grid.SelectedCells.Add(_grid.CurrentCell);
        _grid.ScrollIntoView(rowView, col);
        // Let the new cell settle before re-opening its editor.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            _grid.BeginEdit();
            // BeginEdit raises OnPreparingEdit, which sets _editBox to the new editor before it is
            // focused.
            _editBox?.Focus();
        }), System.Windows.Threading.DispatcherPriority.Background);
    }

    void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        var r = e.Row.GetIndex();
        var c = _grid.Columns.IndexOf(e.Column);
        if (r < 0 || c < 0) return;
        _busy = true;
        // This swaps the displayed result for the raw text, so a cell showing "5" opens as
        // "=A1+B1".
        try { _dt.Rows[r][c] = Raw(r, c); } catch { }
        _busy = false;
    }

    void OnPreparingEdit(object sender, DataGridPreparingCellForEditEventArgs e)
    {
        var r = e.Row.GetIndex();
        var c = _grid.Columns.IndexOf(e.Column);
        // Only TextBox editors are tracked, since formula-reference insertion and caret navigation
        // both rely on a TextBox.
        if (e.EditingElement is TextBox tb && r >= 0 && c >= 0)
        {
            _editBox = tb;
            _editRC = (r, c);
        }
    }

    void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        var r = e.Row.GetIndex();
        var c = _grid.Columns.IndexOf(e.Column);
        // On Cancel, _raw is left untouched, and the queued Recompute then overwrites the raw text
        // put into the table by OnBeginningEdit with the display value again.
        if (e.EditAction == DataGridEditAction.Commit && r >= 0 && r < Rows && c >= 0 && c < Cols)
            _raw[r, c] = (e.EditingElement as TextBox)?.Text ?? "";
        _editBox = null;
        _editRC = (-1, -1);
        // Queued at Background priority so it runs after the grid has finished the edit it is in
        // the middle of.
        Dispatcher.BeginInvoke(new Action(Recompute), System.Windows.Threading.DispatcherPriority.Background);
    }

    // ---------------------------------------------------------------- cell ops

    void CopyCell()
    {
        var (r, c) = CurrentRC();
        if (r < 0 || c < 0) return;
        // Copies the raw text, so a formula is copied as the formula, not as its value.
        try { Clipboard.SetText(Raw(r, c)); } catch { }
    }

    void PasteCell()
    {
        var (r, c) = CurrentRC();
        if (r < 0 || c < 0) return;
        try
        {
            if (Clipboard.ContainsText())
            {
                // Line breaks become spaces so multi-line clipboard text lands in one cell.
                // References inside a pasted formula are kept as written.
                _raw[r, c] = Clipboard.GetText().Replace("\r", " ").Replace("\n", " ").Trim();
                Recompute();
            }
        }
        catch { }
    }

    /// <summary>
    /// Clears every selected cell, or the current cell when the selection yields none.
    /// </summary>
    void DeleteCells()
    {
        bool changed = false;
        foreach (var sel in _grid.SelectedCells)
        {
            int c = sel.Column != null ? _grid.Columns.IndexOf(sel.Column) : -1;
            int r = sel.Item is DataRowView drv ? _dt.Rows.IndexOf(drv.Row) : -1;
            if (r >= 0 && c >= 0 && r < Rows && c < Cols) { _raw[r, c] = ""; changed = true; }
        }
        if (!changed)
        {
            var (r, c) = CurrentRC();
            if (r >= 0 && c >= 0) { _raw[r, c] = ""; changed = true; }
        }
        if (changed) Recompute();
    }

    void ClearAll()
    {
        for (int r = 0; r < Rows; r++) for (int c = 0; c < Cols; c++) _raw[r, c] = "";
        Recompute();
    }

    // ---------------------------------------------------------------- formulas

    void Recompute()
    {
        // Rewrites all 2600 display values from scratch. Each formula is evaluated independently,
        // so a cell referenced by many formulas is re-evaluated each time.
        _busy = true;
        try
        {
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Cols; c++)
                    _dt.Rows[r][c] = Display(r, c);
        }
        catch { }
        _busy = false;
    }

    string Display(int r, int c)
    {
        string raw = Raw(r, c);
        if (raw.Length == 0) return "";
        if (raw[0] == '=')
        {
            // Each top-level cell starts with an empty stack. For "=A1" typed in A1, CellNum adds
            // (0,0), meets A1 again, throws, and the cell shows #ERR.
            try { return Fmt(Eval(raw[1..], new HashSet<(int, int)>())); }
            catch { return "#ERR"; }
        }
        return raw;
    }

    /// <summary>Shows a number without noise — at most 4 dp, never in scientific
    /// notation, without stray trailing zeros/dots.</summary>
    static string Fmt(double v)
    {
        if (double.IsNaN(v) || double.IsInfinity(v)) return "#ERR";
        // With the custom format, 1/3 shows "0.3333", 2.50 shows "2.5", and 1e20 prints in full
        // digits. Invariant culture always uses "." as the decimal point.
        return v.ToString("0.####", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Blank cells count as 0, and text that does not parse as a number also counts as 0, so labels
    /// inside a SUM range add nothing.
    /// </summary>
    double CellNum(int r, int c, HashSet<(int, int)> stack)
    {
        string raw = Raw(r, c);
        if (raw.Length == 0) return 0;
        if (raw[0] == '=')
        {
            // The stack holds only the cells on the current evaluation path. Removing each one in
            // finally keeps "=A1+A1" from being mistaken for a cycle.
            if (!stack.Add((r, c))) throw new Exception("circular reference");
            try { return Eval(raw[1..], stack); }
            finally { stack.Remove((r, c)); }
        }
        // NumberStyles.Any also accepts thousands separators, signs and currency symbols under
        // invariant rules.
        return double.TryParse(raw, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0;
    }

    /// <summary>
    /// Each evaluation gets a fresh Parser whose cell callback closes over the shared stack.
    /// </summary>
    double Eval(string expr, HashSet<(int, int)> stack) => new Parser(expr, (r, c) => CellNum(r, c, stack)).ParseAll();

    /// <summary>Recursive-descent evaluator: + - * / ^ ( ), functions
    /// SUM/AVG/AVERAGE/MIN/MAX/COUNT/PRODUCT/ROUND/ABS/SQRT, cell refs (A1..Z100)
    /// and numbers. </summary>
    sealed class Parser
    {
        /// <summary>
        /// Precedence grows downward through the methods: Expr handles + and -, Term handles * and
        /// /, Pow handles ^, then Unary, then Factor.
        /// </summary>
        readonly string s; int p; readonly Func<int, int, double> cell;   // cell(r,c) 0-based
        public Parser(string str, Func<int, int, double> c) { s = str; cell = c; }
        /// <summary>
        /// Text left over after a complete expression, as in "1 2", is a syntax error.
        /// </summary>
        public double ParseAll() { double v = Expr(); Ws(); if (p < s.Length) throw new Exception("syntax"); return v; }
        void Ws() { while (p < s.Length && char.IsWhiteSpace(s[p])) p++; }

        double Expr() { double v = Term(); Ws(); while (p < s.Length && (s[p] == '+' || s[p] == '-')) { char o = s[p++]; double r = Term(); v = o == '+' ? v + r : v - r; Ws(); } return v; }
        double Term() { double v = Pow(); Ws(); while (p < s.Length && (s[p] == '*' || s[p] == '/')) { char o = s[p++]; double r = Pow(); v = o == '*' ? v * r : v / r; Ws(); } return v; }
        /// <summary>
        /// Pow recurses on its right side, so ^ is right-associative: 2^3^2 = 2^9 = 512.
        /// </summary>
        double Pow() { double v = Unary(); Ws(); if (p < s.Length && s[p] == '^') { p++; v = Math.Pow(v, Pow()); } return v; }
        /// <summary>
        /// Unary sits below Pow, so -2^2 parses as (-2)^2 = 4.
        /// </summary>
        double Unary() { Ws(); if (p < s.Length && s[p] == '-') { p++; return -Unary(); } if (p < s.Length && s[p] == '+') { p++; return Unary(); } return Factor(); }

        double Factor()
        {
            Ws();
            if (p < s.Length && s[p] == '(') { p++; double v = Expr(); Ws(); if (p < s.Length && s[p] == ')') p++; else throw new Exception("missing )"); return v; }
            if (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.')) return Number();
            if (p < s.Length && char.IsLetter(s[p])) return NameOrRef();
            throw new Exception("unexpected");
        }

        double Number()
        {
            int st = p;
            while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.')) p++;
            // Only digits and dots are consumed, so there is no exponent form. "1.2.3" makes
            // double.Parse throw, which shows as #ERR.
            return double.Parse(s[st..p], CultureInfo.InvariantCulture);
        }

        double NameOrRef()
        {
            int st = p;
            while (p < s.Length && char.IsLetter(s[p])) p++;
            // Names are upper-cased, so "a1" and "sum(...)" work the same as "A1" and "SUM(...)".
            string name = s[st..p].ToUpperInvariant();
            Ws();
            // Letters followed by "(" form a function call. Whitespace is skipped first, so "SUM
            // (A1)" also works.
            if (p < s.Length && s[p] == '(') { p++; var args = Args(); Ws(); if (p < s.Length && s[p] == ')') p++; else throw new Exception("missing ) in function"); return Func(name, args); }
            if (p < s.Length && char.IsDigit(s[p]))
            {
                int st2 = p;
                while (p < s.Length && char.IsDigit(s[p])) p++;
                // Converts to a 0-based row. "A0" becomes row -1, which Raw reads as empty, giving
                // 0.
                int row = int.Parse(s[st2..p], CultureInfo.InvariantCulture) - 1;
                // Multi-letter columns map beyond Z: "AA1" gives column 26, which Raw treats as
                // empty, giving 0.
                return cell(row, ColIdx(name));
            }
            throw new Exception("unknown name " + name);
        }

        // Function arguments: any comma-separated expressions, where A1:B3
        // expands to a cell range.
        List<double> Args()
        {
            var list = new List<double>();
            Ws();
            // Empty parentheses give an empty list, so SUM() is 0.
            if (p < s.Length && s[p] == ')') return list;
            while (true)
            {
                AddArg(list);
                Ws();
                if (p < s.Length && s[p] == ',') { p++; continue; }
                break;
            }
            return list;
        }

        void AddArg(List<double> list)
        {
            // The position is saved so that, when the text is not a range, parsing can rewind and
            // read a full expression such as A1+1.
            int save = p;
            Ws();
            // range: LETTER NUM [spaces] : [spaces] LETTER NUM  -> expand cells
            if (p < s.Length && char.IsLetter(s[p]))
            {
                int st = p; while (p < s.Length && char.IsLetter(s[p])) p++;
                string a = s[st..p].ToUpperInvariant();
                if (p < s.Length && char.IsDigit(s[p]))
                {
                    int r1 = p; while (p < s.Length && char.IsDigit(s[p])) p++;
                    int ra = int.Parse(s[r1..p], CultureInfo.InvariantCulture) - 1;
                    Ws();
                    if (p < s.Length && s[p] == ':')
                    {
                        p++; Ws();
                        int a2 = p; while (p < s.Length && char.IsLetter(s[p])) p++;
                        string b = s[a2..p].ToUpperInvariant();
                        int r2 = p; while (p < s.Length && char.IsDigit(s[p])) p++;
                        int rb = int.Parse(s[r2..p], CultureInfo.InvariantCulture) - 1;
                        // Either corner order works: B2:A1 covers rows 0..1 and columns 0..1,
                        // adding four values row by row. Blank cells are included, so
                        // COUNT(A1:A10) is always 10, and AVG divides by every cell. If the second
                        // corner has no digits, as in A1:B, int.Parse("") throws.
                        int c0 = ColIdx(a), c1 = ColIdx(b);
                        for (int r = Math.Min(ra, rb); r <= Math.Max(ra, rb); r++)
                            for (int c = Math.Min(c0, c1); c <= Math.Max(c0, c1); c++)
                                list.Add(cell(r, c));
                        return;
                    }
                }
            }
            p = save;
            list.Add(Expr());
        }

        static int ColIdx(string letters)
        {
            int v = 0;
            // Letters are read as base-26 digits, then shifted to 0-based: "C" gives 3-1 = 2.
            foreach (char ch in letters) { if (ch < 'A' || ch > 'Z') return 0; v = v * Cols + (ch - 'A' + 1); }
            return v - 1;
        }

        static double Func(string name, List<double> a) => name switch
        {
            "SUM" => Sum(a),
            "AVG" or "AVERAGE" => a.Count == 0 ? 0 : Sum(a) / a.Count,
            "MIN" => a.Count == 0 ? 0 : Min(a),
            "MAX" => a.Count == 0 ? 0 : Max(a),
            "COUNT" => a.Count,
            "PRODUCT" => Prod(a),
            "ABS" => a.Count > 0 ? Math.Abs(a[0]) : 0,
            "SQRT" => a.Count > 0 ? Math.Sqrt(a[0]) : 0,
            "ROUND" => a.Count > 0 ? (a.Count > 1 ? Math.Round(a[0], (int)a[1]) : Math.Round(a[0])) : 0,
            _ => throw new Exception("unknown function " + name),
        };
        static double Sum(List<double> a) { double t = 0; foreach (var v in a) t += v; return t; }
        /// <summary>
        /// Called only when the list is non-empty, so a[0] exists.
        /// </summary>
        static double Min(List<double> a) { double m = a[0]; foreach (var v in a) if (v < m) m = v; return m; }
        static double Max(List<double> a) { double m = a[0]; foreach (var v in a) if (v > m) m = v; return m; }
        static double Prod(List<double> a) { double t = 1; foreach (var v in a) t *= v; return t; }
    }

    // ---------------------------------------------------------------- PDF print

    void PrintPdf()
    {
        // used extent: bottom-most / right-most cell that has anything
        int lastRow = -1, lastCol = -1;
        // The used extent is measured on the raw text. A formula that evaluates to "" still counts
        // as used.
        for (int r = 0; r < Rows; r++) for (int c = 0; c < Cols; c++) if (Raw(r, c).Length > 0) { if (r > lastRow) lastRow = r; if (c > lastCol) lastCol = c; }
        if (lastRow < 0) { MessageBox.Show("The sheet is empty — nothing to print.", "Spreadsheet"); return; }

        var dlg = new SaveFileDialog { Filter = "PDF file (*.pdf)|*.pdf", FileName = "spreadsheet.pdf", Title = "Save spreadsheet as PDF" };
        if (dlg.ShowDialog() != true) return;
        try
        {
            using var doc = new PdfDocument();
            doc.Info.Title = "SiteCAD+ Spreadsheet";
            const double rowH = 16, rowHeadW = 34, colHeadH = 16, topMargin = 32, leftMargin = 28;
            int cols = lastCol + 1, rows = lastRow + 1;
            // Columns never paginate; they share the page width, capped at 72 points each. With 26
            // columns, (842-34-56)/26 ≈ 28.9 points.
            double colW = Math.Min(72, (842 - rowHeadW - 2 * leftMargin) / cols);
            var font = new XFont("Arial", 8);
            var brush = XBrushes.Black;
            var pen = XPens.LightGray;
            // 32 rows of 16 points, plus the 32-point top margin and the 16-point header, come to
            // 560, within the 595-point page height.
            const int maxRows = 32;                    // rows per page
            for (int startR = 0; startR < rows; startR += maxRows)
            {
                var page = doc.AddPage();
                page.Width = XUnit.FromPoint(842); page.Height = XUnit.FromPoint(595);   // landscape A4
                using var g = XGraphics.FromPdfPage(page);
                g.DrawString("SiteCAD+ Spreadsheet", font, brush, leftMargin, 20);
                // column headers
                double x = leftMargin, y = topMargin;
                g.DrawRectangle(pen, x, y, rowHeadW, colHeadH);
                x += rowHeadW;
                // Column headers are redrawn on every page.
                for (int c = 0; c <= lastCol; c++) { g.DrawRectangle(pen, x, y, colW, colHeadH); Cell(g, ColName(c), font, brush, x, y, colW, colHeadH, true); x += colW; }
                int endR = Math.Min(rows - 1, startR + maxRows - 1);
                double rowY = y + colHeadH;
                for (int r = startR; r <= endR; r++)
                {
                    x = leftMargin;
                    g.DrawRectangle(pen, x, rowY, rowHeadW, rowH);
                    Cell(g, (r + 1).ToString(), font, brush, x, rowY, rowHeadW, rowH, true);
                    x += rowHeadW;
                    for (int c = 0; c <= lastCol; c++)
                    {
                        g.DrawRectangle(pen, x, rowY, colW, rowH);
                        // Values come from Display, so formulas are re-evaluated at print time.
                        Cell(g, Display(r, c), font, brush, x, rowY, colW, rowH, false);
                        x += colW;
                    }
                    rowY += rowH;
                }
            }
            doc.Save(dlg.FileName);
            // Opens the saved file with the shell's default handler; a failure to open is ignored
            // once the file is saved.
            try { Process.Start(new ProcessStartInfo(dlg.FileName) { UseShellExecute = true }); } catch { }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Couldn't create the PDF:\n\n" + ex.Message, "Print failed");
        }
    }

    static void Cell(XGraphics g, string t, XFont f, XBrush b, double x, double y, double w, double h, bool centre)
    {
        // Text is inset 2 points on each side. Headers are centred and values are left-aligned,
        // both vertically centred, and null prints as empty.
        g.DrawString(t ?? "", f, b, new XRect(x + 2, y, w - 4, h), centre ? XStringFormats.Center : XStringFormats.CenterLeft);
    }
}
