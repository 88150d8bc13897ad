/*
 * Two immutable value-equality records: a prompt answer's kind and text, and an input answer's
 * acceptance flag with named, nullable values.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Scripts;

internal sealed record ScriptRuntimePromptAnswer(ScriptRuntimePromptKind Kind, string Value);

internal sealed record ScriptInputAnswer(bool Accepted, IReadOnlyDictionary<string, object?> Values);
