/*
 * Shared option sets for the drawing controls: active tool, point marker style, and a bit-flag set
 * of object snap modes that can be combined.
 */
using System;

namespace BelvoVex.App.Controls;

public enum DrawTool { Pan, Identify, Measure, DrawLine }

public enum PtStyle { Dot, Cross, X, Circle, CircleDot, CirclePlus, Square }

[Flags]
public enum SnapMode
{
    None = 0,
    Endpoint = 1,
    Midpoint = 2,
    Center = 4,
    GeometricCenter = 8,
    Node = 16,
    Quadrant = 32,
    Intersection = 64,
    Extension = 128,
    Insertion = 256,
    Perpendicular = 512,
    Tangent = 1024,
    Nearest = 2048,
    ApparentIntersection = 4096,
    Parallel = 8192,
    /// <summary>
    /// Default combines seven of the flags, from Endpoint through Intersection, leaving the
    /// remaining snap modes switched off.
    /// </summary>
    Default = Endpoint | Midpoint | Center | GeometricCenter | Node | Quadrant | Intersection,
}
