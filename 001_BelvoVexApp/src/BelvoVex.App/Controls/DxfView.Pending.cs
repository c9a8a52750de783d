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
    // ===================== end SURFACES =====================
}
