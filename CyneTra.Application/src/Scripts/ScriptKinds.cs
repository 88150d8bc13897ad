using System;

namespace CyneTra.Application.Scripts;

/// <summary>What an entry of a program's folder is.</summary>
public enum ScriptFileKind
{
    Directory,
    Python,
    Data
}

/// <summary>Whether a program's root script.py is there (MissingLocal: its folder is, the file isn't).</summary>
public enum ScriptMainFilePresence
{
    Present,
    MissingLocal
}

/// <summary>What EnsureMainFile found: the main was there, or it was missing and was created empty.</summary>
public enum ScriptMainFileState
{
    Present,
    Reinstated
}

/// <summary>Which products an example is for; the views ask for all of them.</summary>
[Flags]
public enum ScriptExampleFamily
{
    None = 0,
    Water = 1,
    Sewer = 2,
    Asset = 4,
    All = Water | Sewer | Asset,
    Script = All,
    Editor = All,
    Map = All,
    ArcMap = All
}

/// <summary>What running an example changes.</summary>
public enum ScriptExampleEffect
{
    ReadOnly,
    WritesFile,
    ChangesData,
    ChangesMapView,
    ExportProgram,
    // The notebook gallery's pipe inspection sets this (it selects and zooms): the same effect as
    // ChangesMapView, whose label the examples read.
    Undoable = ChangesMapView
}
