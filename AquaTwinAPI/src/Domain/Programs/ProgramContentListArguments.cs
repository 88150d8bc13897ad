/*
 * Holds the query, limit and cursor for listing program content.
 */
namespace AquaTwinAPI.Domain.Programs;

public sealed record ProgramContentListArguments(
    string? Query,
    int Limit,
    string? Cursor);
