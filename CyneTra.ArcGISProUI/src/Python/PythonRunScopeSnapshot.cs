namespace CyneTra.ArcGISProUI.Python;

/// <summary>
/// Exact live project/asset/model objects required by a direct notebook operation.
/// </summary>
internal sealed record PythonRunScopeSnapshot(
  string Generation,
  object Project,
  string ProjectUri,
  object ProjectService,
  long ProjectRevision,
  object AssetService,
  long AssetRevision,
  object Registration,
  long ModelScopeRevision,
  string Category,
  string ModelFile,
  string StorageRoot);
