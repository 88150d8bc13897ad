/*
 * Turns MSX water-quality and surge model items into flat rows, each a read-only map from column
 * name to value built by passing name/value pairs to Row. Every row starts with the same three
 * context columns, datasetType from the descriptor plus datasetId and table, and ends with a
 * source column naming the model collection the item came from, such as MSXModelInfo.Species.
 * Members such as Type, Format and ValveType are written as their ToString text. Some row methods
 * share one column set and set the columns they do not use to null, so their rows have the same
 * keys.
 */
using System.Collections.Generic;
using CyneTra.Core.Water.MSX;
using CyneTra.Core.Water.Surge;

namespace CyneTra.AssetModule.Service
{
    internal static partial class AssetSecondaryRows
    {
        private sealed partial class MsxRows
        {
            /// <summary>
            /// Maps species tolerances to spelled-out column names: ATol goes to absoluteTolerance
            /// and RTol to relativeTolerance. descriptor, datasetId and table are instance members
            /// read on every call, so they must be set before any row is built.
            /// </summary>
            internal IReadOnlyDictionary<string, object> SpeciesRow(MsxSpecie item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("assetId", item.AssetId),
                    ("type", item.Type.ToString()),
                    ("units", item.Units),
                    ("absoluteTolerance", item.ATol),
                    ("relativeTolerance", item.RTol),
                    ("diffusivity", item.Diffusivity),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Species"));
            }

            /// <summary>
            /// Coeff is written under the column name coefficient; unlike species rows, coefficient
            /// rows carry no units or tolerance columns.
            /// </summary>
            internal IReadOnlyDictionary<string, object> CoefficientRow(MsxCoefficient item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("assetId", item.AssetId),
                    ("type", item.Type.ToString()),
                    ("coefficient", item.Coeff),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Coefficients"));
            }

            /// <summary>
            /// Besides the context and source columns, a term row holds only the asset id, the
            /// Exppression text and its description.
            /// </summary>
            internal IReadOnlyDictionary<string, object> TermRow(MsxTerm item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("assetId", item.AssetId),
                    ("expression", item.Exppression),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Terms"));
            }

            /// <summary>
            /// Pipe and tank rows have the same columns (format, specieId, expression, description)
            /// and no assetId; among these fields only the source label tells a pipe row from a
            /// tank row.
            /// </summary>
            internal IReadOnlyDictionary<string, object> PipeRow(MsxPipe item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("format", item.Format.ToString()),
                    ("specieId", item.SpecieId),
                    ("expression", item.Exppression),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Pipes"));
            }

            /// <summary>
            /// Same column set as PipeRow; only source changes, to MSXModelInfo.Tanks.
            /// </summary>
            internal IReadOnlyDictionary<string, object> TankRow(MsxTank item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("format", item.Format.ToString()),
                    ("specieId", item.SpecieId),
                    ("expression", item.Exppression),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Tanks"));
            }

            /// <summary>
            /// Source rows key on nodeId rather than assetId and carry strength and patternId next
            /// to the species id.
            /// </summary>
            internal IReadOnlyDictionary<string, object> SourceRow(MsxSource item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("type", item.Type.ToString()),
                    ("nodeId", item.NodeId),
                    ("specieId", item.SpecieId),
                    ("strength", item.Strength),
                    ("patternId", item.PatternId),
                    ("source", "MSXModelInfo.Sources"));
            }

            /// <summary>
            /// Quality and parameter rows share one eleven-column layout: a quality row fills
            /// qualityType, assetId, specieId and concentration and sets parameterType,
            /// coefficientId and parameter to null, so both kinds produce the same keys.
            /// </summary>
            internal IReadOnlyDictionary<string, object> QualityRow(MsxQuality item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("qualityType", item.Type.ToString()),
                    ("assetId", item.AssetId),
                    ("specieId", item.SpecieId),
                    ("concentration", item.Concen),
                    ("parameterType", null),
                    ("coefficientId", null),
                    ("parameter", null),
                    ("source", "MSXModelInfo.Quality"));
            }

            /// <summary>
            /// Mirror of QualityRow: the parameter columns are filled and qualityType, specieId and
            /// concentration are null; assetId is set in both kinds.
            /// </summary>
            internal IReadOnlyDictionary<string, object> ParameterRow(MsxParameter item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("qualityType", null),
                    ("assetId", item.AssetId),
                    ("specieId", null),
                    ("concentration", null),
                    ("parameterType", item.Type.ToString()),
                    ("coefficientId", item.CoeffId),
                    ("parameter", item.Parameter),
                    ("source", "MSXModelInfo.Parameters"));
            }
        }

        /// <summary>
        /// Builds the surge rows; its context fields are public and must be assigned before any row
        /// method is called.
        /// </summary>
        private sealed class SurgeRows
        {
            /// <summary>
            /// Supplies datasetType for every row; if it is left null, each row method throws
            /// NullReferenceException when it reads DatasetType.
            /// </summary>
            public AssetSecondaryDatasetDescriptor descriptor;

            public string datasetId;

            public string table;

            /// <summary>
            /// The four device rows (wave speed, leak, tank, valve) share deviceType, assetId,
            /// speed, size and delayTime. deviceType is a fixed literal per method, and columns a
            /// device lacks are null; a pipe wave speed row, for example, fills speed and sets size
            /// and delayTime to null.
            /// </summary>
            internal IReadOnlyDictionary<string, object> PipeWaveSpeedRow(PipeWaveSpeed item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("deviceType", "pipeWaveSpeed"),
                    ("assetId", item.AssetID),
                    ("speed", item.Speed),
                    ("size", null),
                    ("delayTime", null),
                    ("source", "SurgeModelInfo.PipeWaveSpeeds"));
            }

            /// <summary>
            /// Leak rows fill size and delayTime and leave speed null, the reverse of
            /// PipeWaveSpeedRow.
            /// </summary>
            internal IReadOnlyDictionary<string, object> LeakRow(SurgeLeak item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("deviceType", "leak"),
                    ("assetId", item.AssetID),
                    ("speed", null),
                    ("size", item.Size),
                    ("delayTime", item.DelayTime),
                    ("source", "SurgeModelInfo.SurgeLeaks"));
            }

            /// <summary>
            /// Tank and valve rows get assetId from GetPropertyValue with the property name AssetID
            /// rather than reading a member directly, and leave speed, size and delayTime all null.
            /// </summary>
            internal IReadOnlyDictionary<string, object> TankRow(SurgeTank item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("deviceType", "tank"),
                    ("assetId", GetPropertyValue(item, "AssetID")),
                    ("speed", null),
                    ("size", null),
                    ("delayTime", null),
                    ("source", "SurgeModelInfo.SurgeTanks"));
            }

            internal IReadOnlyDictionary<string, object> ValveRow(SurgeValve item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("deviceType", "valve"),
                    ("assetId", GetPropertyValue(item, "AssetID")),
                    ("speed", null),
                    ("size", null),
                    ("delayTime", null),
                    ("source", "SurgeModelInfo.SurgeValves"));
            }

            /// <summary>
            /// Operation changes use their own wide layout with no deviceType column: the active
            /// flag, bypass and check-valve settings, valve type and change type as text, and the
            /// PCV curve, each copied from the item.
            /// </summary>
            internal IReadOnlyDictionary<string, object> OperationChangeRow(SurgeOperationChange item)
            {
                return Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("active", item.Active),
                    ("type", item.Type.ToString()),
                    ("assetId", item.AssetID),
                    ("curveId", item.CurveID),
                    ("bypassInstalled", item.BypassInstalled),
                    ("bypassDiameter", item.BypassDiameter),
                    ("bypassLossCoeff", item.BypassLossCoeff),
                    ("cvInstalled", item.CVInstalled),
                    ("reopenCv", item.ReopenCV),
                    ("cvDiameter", item.CVDiameter),
                    ("cvCoeff", item.CVCoeff),
                    ("cvTime", item.CVTime),
                    ("valveType", item.ValveType.ToString()),
                    ("valveChangeType", item.ValveChangeType.ToString()),
                    ("pcvCurve", item.PCVCurve),
                    ("source", "SurgeModelInfo.OperationChanges"));
            }
        }
    }
}
