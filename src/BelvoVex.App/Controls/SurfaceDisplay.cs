/*
 * How a surface is rendered: as wireframe, solid or transparent.
 */
namespace BelvoVex.App.Controls;

public enum SurfaceDisplay { Wireframe, Solid, Transparent }
