using System;

namespace CyneTra.Core.UDF
{
    /// <summary>
    /// Tells which flushing pipes of a sequence are drawn from their own result geometry: a
    /// hydrant pipe is split at the hydrant into the pipe and its "_PART2" part, whose shapes are
    /// not the source layer's. Every other pipe is drawn from the source-pipe layer.
    /// </summary>
    public static class WaterUdfPipeGeometryClassifier
    {
        private const string PartSuffix = "_PART2";

        public static bool RequiresResultGeometry(UDFSequenceInfo sequence, string pipeId)
        {
            if (sequence == null || string.IsNullOrWhiteSpace(pipeId))
                return false;
            var parentPipeId = GetParentPipeId(sequence, pipeId);
            return IsHydrantPipe(sequence.HydrantPipe, parentPipeId) || IsHydrantPipe(sequence.HydrantPipe2, parentPipeId);
        }

        /// <summary>
        /// The "_PART2" part of a hydrant pipe belongs to that pipe; any other id is its own parent.
        /// </summary>
        public static string GetParentPipeId(UDFSequenceInfo sequence, string pipeId)
        {
            if (sequence == null || pipeId == null || !pipeId.EndsWith(PartSuffix, StringComparison.Ordinal))
                return pipeId;
            var baseId = pipeId.Substring(0, pipeId.Length - PartSuffix.Length);
            return IsHydrantPipe(sequence.HydrantPipe, baseId) || IsHydrantPipe(sequence.HydrantPipe2, baseId) ? baseId : pipeId;
        }

        private static bool IsHydrantPipe(string hydrantPipe, string pipeId) =>
            !string.IsNullOrEmpty(hydrantPipe) && string.Equals(hydrantPipe, pipeId, StringComparison.Ordinal);
    }
}
