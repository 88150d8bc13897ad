
/*
 * Immutable records carrying a saved program's identifying metadata, and a listing variant that
 * adds a MainAvailable flag.
 */
namespace AquaTwinAPI.Domain.Programs;

public sealed record ProgramContentMetadata(
    string ProgramId,
    string Name,
    string? Description,
    DateTime CreatedUtc);

public sealed record ProgramContentListEntry(
    string ProgramId,
    string Name,
    string? Description,
    DateTime CreatedUtc,
    bool MainAvailable);
