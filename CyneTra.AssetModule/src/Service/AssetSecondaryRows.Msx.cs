/*
 * Turns one MSX water-quality dataset, fetched from the asset service, into flat rows for a table
 * picked by name. The method resolves the dataset id, fetches the model info, then branches on a
 * case-insensitive table name. Each branch builds one dictionary per item. Every row repeats the
 * datasetType, datasetId and table columns and ends with a source column naming the collection it
 * was read from. PropertyFields supplies the matching column list. All rows and columns are
 * wrapped in an AssetSecondaryRowsRead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Water.MSX;

namespace CyneTra.AssetModule.Service
{
    internal static partial class AssetSecondaryRows
    {
        /// <summary>
        /// Has three outcomes: true with read set on success; true with read null and reason set
        /// when the dataset cannot be reached; false with both outputs null when the table name is
        /// not one of the nine handled here.
        /// </summary>
        private static bool TryReadMsx(AssetSecondaryRowsRequest request, AssetSecondaryDatasetDescriptor descriptor, string table, out AssetSecondaryRowsRead read, out string reason)
        {
            // Both outputs are cleared first so that every return path, including the final false,
            // leaves them defined.
            read = null;
            reason = null;
            // A missing or unresolved dataset id still counts as handled, so the result is true;
            // reason keeps whatever RequireDatasetId wrote.
            if (!RequireDatasetId(request, descriptor, "MSX", out var datasetId, out reason))
                return true;

            // A missing service is reported through reason rather than thrown, matching the other
            // lookup failures.
            var service = CyneTra.Application.AssetService.GetInstance();
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            // The model is looked up by the resolved id; when it is null, the reason message
            // quotes that id.
            var model = service.GetMSXModelInfo(datasetId);
            if (model == null)
            {
                reason = "No MSX dataset named '" + datasetId + "' is available.";
                return true;
            }

            // The definition table is always a single summary row. Options may be null, and then
            // every option column is null through the ?. operator. A null collection counts as 0,
            // so a model whose Species is null gives speciesCount 0.
            if (string.Equals(table, "definition", StringComparison.OrdinalIgnoreCase))
            {
                var options = model.Options;
                var rows = new List<IReadOnlyDictionary<string, object>>
                {
                    Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("name", model.Name),
                        ("description", model.Description),
                        ("areaUnits", options?.AreaUnits.ToString()),
                        ("timeUnits", options?.TimeUnits.ToString()),
                        ("solver", options?.Solver.ToString()),
                        ("fullCoupling", options?.FullCoupling),
                        ("compiler", options?.Compiler.ToString()),
                        ("timeStep", options?.TimeStep),
                        ("absoluteTolerance", options?.ATol),
                        ("relativeTolerance", options?.RTol),
                        ("maxSegments", options?.MaxSegments),
                        ("peclet", options?.Peclet),
                        ("baseModel", options?.BaseModel.ToString()),
                        ("hotstartOption", options?.HotstartOption.ToString()),
                        ("hotstartFile", options?.HotstartFile),
                        ("speciesCount", model.Species?.Count ?? 0),
                        ("coefficientCount", model.Coefficients?.Count ?? 0),
                        ("termCount", model.Terms?.Count ?? 0),
                        ("pipeCount", model.Pipes?.Count ?? 0),
                        ("tankCount", model.Tanks?.Count ?? 0),
                        ("sourceCount", model.Sources?.Count ?? 0),
                        ("qualityCount", model.Quality?.Count ?? 0),
                        ("parameterCount", model.Parameters?.Count ?? 0),
                        ("source", "AssetService.GetMSXModelInfo"))
                };
                // The column list is taken from the row's own keys, so adding a tuple above adds a
                // column with no second edit. PropertyFields gets the literal "definition", while
                // the table column keeps the caller's casing, e.g. "Definition".
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "definition", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "species", StringComparison.OrdinalIgnoreCase))
            {
                // From here on the column names are listed by hand and must stay in step with the
                // Row keys below. A null Species list gives zero rows, not a failure.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "assetId", "type", "units", "absoluteTolerance", "relativeTolerance", "diffusivity", "description", "source"), (model.Species ?? new List<MsxSpecie>()).Select(item => Row(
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
                    ("source", "MSXModelInfo.Species"))).ToList());
                return true;
            }

            if (string.Equals(table, "coefficients", StringComparison.OrdinalIgnoreCase))
            {
                // One row per coefficient. The coefficient column holds the item's Coeff value and
                // type is the enum's ToString text.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "assetId", "type", "coefficient", "description", "source"), (model.Coefficients ?? new List<MsxCoefficient>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("assetId", item.AssetId),
                    ("type", item.Type.ToString()),
                    ("coefficient", item.Coeff),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Coefficients"))).ToList());
                return true;
            }

            if (string.Equals(table, "patterns", StringComparison.OrdinalIgnoreCase))
            {
                // Patterns is a recognised table but no rows are read from the model. The result
                // is a column list of four entries and an empty row list, still returned as
                // success.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "source"), new List<IReadOnlyDictionary<string, object>>());
                return true;
            }

            if (string.Equals(table, "terms", StringComparison.OrdinalIgnoreCase))
            {
                // One row per term. The expression column is read from the item's Exppression
                // property.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "assetId", "expression", "description", "source"), (model.Terms ?? new List<MsxTerm>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("assetId", item.AssetId),
                    ("expression", item.Exppression),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Terms"))).ToList());
                return true;
            }

            if (string.Equals(table, "pipes", StringComparison.OrdinalIgnoreCase))
            {
                // Pipe rows have no assetId column; each is identified by format and specieId. The
                // tanks branch below uses the same column set, so a change to one usually belongs
                // in both.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "format", "specieId", "expression", "description", "source"), (model.Pipes ?? new List<MsxPipe>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("format", item.Format.ToString()),
                    ("specieId", item.SpecieId),
                    ("expression", item.Exppression),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Pipes"))).ToList());
                return true;
            }

            if (string.Equals(table, "tanks", StringComparison.OrdinalIgnoreCase))
            {
                // Mirrors the pipes branch column for column, reading from the Tanks collection
                // instead.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "format", "specieId", "expression", "description", "source"), (model.Tanks ?? new List<MsxTank>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("format", item.Format.ToString()),
                    ("specieId", item.SpecieId),
                    ("expression", item.Exppression),
                    ("description", item.Description),
                    ("source", "MSXModelInfo.Tanks"))).ToList());
                return true;
            }

            if (string.Equals(table, "sources", StringComparison.OrdinalIgnoreCase))
            {
                // One row per source, giving the node, species, strength and pattern id each
                // source refers to.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, table, "datasetType", "datasetId", "table", "type", "nodeId", "specieId", "strength", "patternId", "source"), (model.Sources ?? new List<MsxSource>()).Select(item => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("type", item.Type.ToString()),
                    ("nodeId", item.NodeId),
                    ("specieId", item.SpecieId),
                    ("strength", item.Strength),
                    ("patternId", item.PatternId),
                    ("source", "MSXModelInfo.Sources"))).ToList());
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // The result table merges two collections: all quality rows first, then all
                // parameter rows. Each row fills only its own columns and sets the other's to
                // null, so every row carries the same eleven keys. For example, 3 quality items
                // and 2 parameters give 5 rows, and the first three have null parameterType,
                // coefficientId and parameter.
                var rows = (model.Quality ?? new List<MsxQuality>()).Select(item => Row(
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
                    ("source", "MSXModelInfo.Quality")))
                    .Concat((model.Parameters ?? new List<MsxParameter>()).Select(item => Row(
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
                        ("source", "MSXModelInfo.Parameters"))))
                    .ToList();
                // As with definition, PropertyFields gets the literal "result" while the rows keep
                // the caller's table text.
                read = new AssetSecondaryRowsRead(descriptor.SourceName, PropertyFields(descriptor.SourceName, "result", "datasetType", "datasetId", "table", "qualityType", "assetId", "specieId", "concentration", "parameterType", "coefficientId", "parameter", "source"), rows);
                return true;
            }

            // An unrecognised table name returns false with no reason. This lets callers tell it
            // apart from a failed dataset lookup, which returns true with a reason.
            return false;
        }
    }
}
