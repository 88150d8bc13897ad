/*
 * Declares immutable records for a Python API member and its parameters, with each member holding
 * its parameters as a read-only list.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Scripts;

internal sealed record PythonApiParameter(
    string Name,
    string Display,
    string Kind,
    bool HasDefault);

internal sealed record PythonApiMember(
    string Name,
    string Signature,
    string Documentation,
    string Kind,
    IReadOnlyList<PythonApiParameter> Parameters);
