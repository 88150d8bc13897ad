/*
 * Gathers the plan's source, project, target map, model path, destination, precondition, mutation,
 * artifact and rollback values in one sealed record with init-only members. Strings default to
 * empty and lists to empty arrays, so unset members read as empty rather than null. Record
 * equality compares members by value, but the list members compare by reference, and changed
 * copies are made with a with expression.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.ModelModule;

internal sealed record TwinBuilderInpExecutionPlanApproval
{
  internal string SourcePath { get; init; } = string.Empty;
  internal string SourceDisplayPath { get; init; } = string.Empty;
  internal string OwnerInteractionId { get; init; } = string.Empty;
  internal string ProjectKey { get; init; } = string.Empty;
  internal string ProjectName { get; init; } = string.Empty;
  internal string ProjectFolder { get; init; } = string.Empty;
  internal string Scenario { get; init; } = string.Empty;
  internal string Domain { get; init; } = string.Empty;
  internal bool IsWater { get; init; }
  /// <summary>
  /// Has no initializer, so it stays at its type's default unless set when the record is created.
  /// </summary>
  internal TwinBuilderSpatialReferenceDescriptor SpatialReference { get; init; }
  internal string TargetMapMode { get; init; } = string.Empty;
  internal string TargetMapName { get; init; } = string.Empty;
  internal string TargetMapIdentity { get; init; } = string.Empty;
  internal string ExistingTwinPolicy { get; init; } = string.Empty;
  internal string ModelGdbPath { get; init; } = string.Empty;
  internal string ModelOutputPath { get; init; } = string.Empty;
  internal string ModelReportPath { get; init; } = string.Empty;
  internal string ModelRunPath { get; init; } = string.Empty;
  internal string BaseInpPath { get; init; } = string.Empty;
  internal string ScenarioInpPath { get; init; } = string.Empty;
  /// <summary>
  /// The empty-array defaults let callers enumerate these lists without null checks when none were
  /// supplied.
  /// </summary>
  internal IReadOnlyList<TwinBuilderAlternativeDestination> AlternativeDestinations { get; init; } = Array.Empty<TwinBuilderAlternativeDestination>();
  internal IReadOnlyList<TwinBuilderTargetPrecondition> TargetPreconditions { get; init; } = Array.Empty<TwinBuilderTargetPrecondition>();
  internal string AppendTargetIdentity { get; init; } = string.Empty;
  internal string AppendTargetFingerprint { get; init; } = string.Empty;
  internal IReadOnlyList<string> ExpectedMutations { get; init; } = Array.Empty<string>();
  internal IReadOnlyList<string> ExpectedArtifacts { get; init; } = Array.Empty<string>();
  /// <summary>
  /// Defaults to false when unset; the record does not tie RollbackMessage to this flag.
  /// </summary>
  internal bool RollbackAvailable { get; init; }
  internal string RollbackMessage { get; init; } = string.Empty;
}
