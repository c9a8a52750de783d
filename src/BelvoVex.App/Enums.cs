/*
 * Choices for paste content, text-operation scope and volume analysis mode.
 */
namespace BelvoVex.App;

public enum PasteKind { Drawing, Image }

public enum TextScope { Selected, All, NewOnly }

public enum VolMode { CutFill, Stockpile }
