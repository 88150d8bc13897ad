/*
 * Validates a frozen flood-model snapshot, writes it as a static viewer package of classic script
 * chunks, and swaps it into a destination folder with rollback. Export checks the destination and
 * its ancestors for reparse points and classifies what already exists there. It then runs Validate
 * over the whole snapshot before writing anything. Files are staged in a hidden sibling folder,
 * the destination is re-inspected, and any existing destination is moved to a backup before the
 * staged folder is renamed into place. The JSON helpers (Property, Text, Integer, Number, Floats
 * and the GeoJSON walkers) turn every rejected field into an InvalidOperationException.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AquaView.WebAssets;

namespace CyneTra.AquaView.WebHost;

/// <summary>
/// Emits a static per-run bundle whose shell reads the open project's prepared
/// frozen model snapshot.
/// </summary>
public sealed class FloodViewerExportPackageService
{
    /// <summary>
    /// Shell writer bound to the web-assets assembly; it produces the viewer shell files that the
    /// data chunks are added to.
    /// </summary>
    private readonly StaticAquaViewWebPackageWriter _shell;

    /// <summary>
    /// Uses the assembly that holds AquaViewWebAssetsAssemblyMarker as the shell asset source.
    /// </summary>
    public FloodViewerExportPackageService() : this(typeof(AquaViewWebAssetsAssemblyMarker).Assembly)
    {
    }

    /// <summary>
    /// Lets callers supply a different assembly to read the shell assets from.
    /// </summary>
    public FloodViewerExportPackageService(Assembly webAssetsAssembly)
    {
        _shell = new StaticAquaViewWebPackageWriter(webAssetsAssembly);
    }

    /// <summary>
    /// Returns the final folder and its index.html path only after a successful publish; any
    /// validation, safety or publish failure surfaces as an exception.
    /// </summary>
    public FloodViewerExportPackageResult Export(
        string outputFolder,
        FloodViewerExportSnapshotV1 snapshot,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is honoured before any file-system access, and again before each file write
        // and at the publish boundary.
        cancellationToken.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(snapshot);
        if (string.IsNullOrWhiteSpace(outputFolder)) throw new ArgumentException("Export destination is required.", nameof(outputFolder));

        // Trailing separators are trimmed so GetDirectoryName yields the real parent, for example
        // a full path ending in "out/pkg/" becomes "out/pkg" with parent "out".
        string destination = Path.GetFullPath(outputFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // When no parent can be derived from the path, the export is refused rather than staged at
        // an unknown location.
        string parent = Path.GetDirectoryName(destination)
            ?? throw new InvalidOperationException("Export destination must be a named folder beneath a parent directory.");
        // Rejects a reparse point on the destination or on any existing ancestor before anything
        // is read or created.
        EnsureDestinationSafe(destination);
        // The state recorded here is compared again just before publishing, so a destination that
        // changes during staging is detected.
        ExistingDestinationKind existingState = InspectExistingDestination(destination);
        // The whole snapshot is validated before the parent folder or staging folder is created,
        // so a bad snapshot leaves the disk untouched.
        Validate(snapshot, cancellationToken);

        Directory.CreateDirectory(parent);
        // Staging beside the destination keeps the final Directory.Move a rename within one parent
        // folder.
        string temporaryDestination = Path.Combine(parent, ".aquaview-flood-export-" + Guid.NewGuid().ToString("N"));
        // Stays null unless an existing destination is moved aside; the rollback and cleanup steps
        // key off it.
        string? backupDestination = null;
        try
        {
            Directory.CreateDirectory(temporaryDestination);
            // The inline script sets the window.__AquaViewExportedFloodViewer=true marker that
            // IsRecognizedExistingPackage later looks for in index.html.
            _shell.WriteShell(temporaryDestination, "assets/static-flood-bootstrap.js", "<script>window.__AquaViewInitialApp='flood-view';window.__AquaViewExportedFloodViewer=true;</script>", null, null, null);
            // Header and every chunk are classic scripts in call order.  This
            // avoids fetch/XHR/dynamic module loading from the file:// origin.
            Write(temporaryDestination, "assets/static-flood-bootstrap.js", "window.__AquaViewStaticFloodViewer=" + JsonSerializer.Serialize(snapshot.Bootstrap) + ";\n" + "window.__AquaViewStaticFloodChunks={frames:Object.create(null),network:Object.create(null)};", cancellationToken);
            // Mesh, frame, network and wall chunks use the same file names that Validate required
            // the bootstrap's chunks metadata to list.
            WriteChunk(temporaryDestination, "data/mesh.js", "mesh", snapshot.Mesh, cancellationToken);
            // Frame 7, for example, goes to data/frames/frame-000007.js and assigns
            // window.__AquaViewStaticFloodChunks.frames[7].
            for (int i = 0; i < snapshot.Frames.Count; i++) WriteChunk(temporaryDestination, $"data/frames/frame-{i:D6}.js", $"frames[{i}]", snapshot.Frames[i], cancellationToken);
            // Network layer 3, for example, is written to data/network/layer-003.js under slot
            // network[3].
            for (int i = 0; i < snapshot.Network.Count; i++) WriteChunk(temporaryDestination, $"data/network/layer-{i:D3}.js", $"network[{i}]", snapshot.Network[i], cancellationToken);
            // The walls chunk is written only when the snapshot has one; Validate already required
            // chunks.walls to be null in the other case.
            if (snapshot.Walls is { } walls) WriteChunk(temporaryDestination, "data/walls.js", "walls", walls, cancellationToken);
            // The manifest holds the format, version, entryPoint and dataLayout values that
            // IsRecognizedExistingPackage checks, so a later export can recognise this package and
            // replace it.
            Write(temporaryDestination, "flood-viewer-manifest.json", JsonSerializer.Serialize(new
            {
                format = "aquaview-flood-viewer-export", version = 1,
                snapshotId = Text(snapshot.Bootstrap, "exportId"),
                exportedAtUtc = Text(snapshot.Bootstrap, "exportedAtUtc"),
                entryPoint = "index.html", packageMode = "online",
                meshCount = Integer(snapshot.Bootstrap, "meshCount"),
                frameCount = snapshot.Frames.Count, dataLayout = "classic-script-chunks-v1"
            }), cancellationToken);
            // This is the last point where cancellation leaves the destination untouched, since
            // only the staging folder exists so far.
            cancellationToken.ThrowIfCancellationRequested();
            // Re-check every ancestor immediately before the publish boundary.
            EnsureDestinationSafe(destination);
            // Throws if the destination went missing, emptied, filled or gained a reparse point
            // since the first inspection.
            ConfirmExistingDestinationUnchanged(destination, existingState);
            // Directory.Move cannot atomically replace a non-empty directory on
            // Windows.  Move then only rename a destination whose recognized
            // package or missing/empty state was re-verified above.
            try
            {
                // Both an empty directory and a recognized package are moved aside; only a missing
                // destination goes straight to the rename.
                if (existingState is not ExistingDestinationKind.Missing)
                {
                    // A fresh random suffix keeps the backup name from colliding with an earlier
                    // leftover backup.
                    backupDestination = Path.Combine(parent, ".aquaview-flood-backup-" + Guid.NewGuid().ToString("N"));
                    // The backup path is checked for reparse points on itself and its ancestors
                    // before anything is moved there.
                    EnsureDestinationSafe(backupDestination);
                    // From here until the next rename succeeds, the destination path does not
                    // exist.
                    Directory.Move(destination, backupDestination);
                }
                // Cancellation after the backup move lands in the catch below, which moves the
                // backup back.
                cancellationToken.ThrowIfCancellationRequested();
                // On success the staging folder no longer exists, so the finally block finds
                // nothing to delete.
                Directory.Move(temporaryDestination, destination);
            }
            catch (Exception publishFailure)
            {
                // Never delete the previous recognized package merely because
                // its move-back failed.  Preserve/report the exact backup path
                // instead of invoking any recursive deletion path.
                if (backupDestination is not null && Directory.Exists(backupDestination) && !Directory.Exists(destination))
                {
                    // A restore is attempted only when a backup exists and nothing has taken the
                    // destination path, so an existing folder is never overwritten.
                    try
                    {
                        // A successful move-back returns the prior package to its original path.
                        Directory.Move(backupDestination, destination);
                        // Clearing the backup path after a successful restore records that no
                        // backup folder is left behind.
                        backupDestination = null;
                    }
                    catch (Exception restoreFailure)
                    {
                        // Both the publish failure and the restore failure are kept, and the
                        // message names the backup folder so it can be recovered by hand.
                        throw new InvalidOperationException($"Static Flood Viewer replacement failed and the previous package could not be restored automatically. The prior package remains at '{backupDestination}'.", new AggregateException(publishFailure, restoreFailure));
                    }
                }
                // After a successful restore, or when no restore applied, the original publish
                // exception is rethrown unchanged.
                throw;
            }
            // The old package or empty folder is deleted only after the new package is in place; a
            // failed delete leaves the backup folder behind.
            if (backupDestination is not null && Directory.Exists(backupDestination)) TryDeleteGeneratedDirectory(backupDestination);
            // The entry point is index.html inside the published folder, matching the manifest's
            // entryPoint.
            return new FloodViewerExportPackageResult(destination, Path.Combine(destination, "index.html"));
        }
        finally
        {
            // Removes the staging folder after any failure, including validation of files or
            // cancellation mid-write.
            if (Directory.Exists(temporaryDestination)) TryDeleteGeneratedDirectory(temporaryDestination);
        }
    }

    /// <summary>
    /// Outcome of InspectExistingDestination; any other destination state throws instead of getting
    /// a value.
    /// </summary>
    private enum ExistingDestinationKind
    {
        /// <summary>
        /// No file or directory at the destination path.
        /// </summary>
        Missing,
        /// <summary>
        /// A directory with no entries at all.
        /// </summary>
        EmptyDirectory,
        /// <summary>
        /// A non-empty directory that passes IsRecognizedExistingPackage.
        /// </summary>
        RecognizedFloodViewerPackage
    }

    /// <summary>
    /// Checks run in order: file, missing, reparse points anywhere in the tree, empty, recognized
    /// package; anything else throws.
    /// </summary>
    private static ExistingDestinationKind InspectExistingDestination(string destination)
    {
        // A plain file at the destination path is refused rather than replaced.
        if (File.Exists(destination)) throw new InvalidOperationException("Export destination is an existing file. Choose a folder.");
        if (!Directory.Exists(destination)) return ExistingDestinationKind.Missing;
        // The tree is scanned for reparse points before its contents are read, so marker files are
        // never read through a link.
        EnsureDirectoryTreeSafe(destination);
        // Any entry at all, even a hidden one, makes the directory non-empty.
        if (!Directory.EnumerateFileSystemEntries(destination).Any()) return ExistingDestinationKind.EmptyDirectory;
        // Non-empty folders are accepted only when they hold this exporter's marker files and
        // manifest.
        if (IsRecognizedExistingPackage(destination)) return ExistingDestinationKind.RecognizedFloodViewerPackage;
        throw new InvalidOperationException("Export destination is not empty and is not a recognized AquaView Flood Viewer static package. Choose an empty folder or a prior Flood Viewer export.");
    }

    /// <summary>
    /// Reruns the full inspection, so a destination that becomes unsafe or unrecognized throws its
    /// own error before the mismatch check is reached.
    /// </summary>
    private static void ConfirmExistingDestinationUnchanged(string destination, ExistingDestinationKind expected)
    {
        ExistingDestinationKind current = InspectExistingDestination(destination);
        if (current != expected)
            throw new InvalidOperationException("Export destination changed while the package was being prepared. Retry with a stable destination.");
    }

    /// <summary>
    /// Recognizes only this exporter's manifest/markers.  Any user-created or
    /// unrecognized content is refused before replacement.
    /// </summary>
    private static bool IsRecognizedExistingPackage(string destination)
    {
        // All four marker files must exist; a missing one rejects the folder without reading
        // anything.
        string manifest = Path.Combine(destination, "flood-viewer-manifest.json");
        string index = Path.Combine(destination, "index.html");
        string bootstrap = Path.Combine(destination, "assets", "static-flood-bootstrap.js");
        string mesh = Path.Combine(destination, "data", "mesh.js");
        if (!File.Exists(manifest) || !File.Exists(index) || !File.Exists(bootstrap) || !File.Exists(mesh))
            return false;
        try
        {
            // The whole of each marker file is read, and each must carry the exact prefix or
            // marker text this exporter writes.
            string indexText = File.ReadAllText(index);
            string bootstrapText = File.ReadAllText(bootstrap);
            string meshText = File.ReadAllText(mesh);
            if (!indexText.Contains("window.__AquaViewExportedFloodViewer=true", StringComparison.Ordinal) ||
                !bootstrapText.StartsWith("window.__AquaViewStaticFloodViewer=", StringComparison.Ordinal) ||
                !meshText.StartsWith("window.__AquaViewStaticFloodChunks.mesh=", StringComparison.Ordinal))
                return false;
            using JsonDocument document = JsonDocument.Parse(File.ReadAllText(manifest));
            // The manifest must be a JSON object with format, version 1, entryPoint and dataLayout
            // equal to what Export writes; other manifest fields are ignored.
            JsonElement root = document.RootElement;
            return root.ValueKind == JsonValueKind.Object &&
                root.TryGetProperty("format", out JsonElement format) &&
                format.ValueKind == JsonValueKind.String && format.GetString() == "aquaview-flood-viewer-export" &&
                root.TryGetProperty("version", out JsonElement version) &&
                version.TryGetInt32(out int parsedVersion) && parsedVersion == 1 &&
                root.TryGetProperty("entryPoint", out JsonElement entryPoint) &&
                entryPoint.ValueKind == JsonValueKind.String && entryPoint.GetString() == "index.html" &&
                root.TryGetProperty("dataLayout", out JsonElement dataLayout) &&
                dataLayout.ValueKind == JsonValueKind.String && dataLayout.GetString() == "classic-script-chunks-v1";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // Read or parse failures count as an unrecognized package, which leads
            // InspectExistingDestination to refuse the destination.
            return false;
        }
    }

    /// <summary>
    /// Rejects reparse points anywhere in the package tree so replacement cannot
    /// remove content that was not exporter-owned through a junction/symlink.
    /// </summary>
    private static void EnsureDirectoryTreeSafe(string root)
    {
        // The root itself is checked first, since enumeration below only inspects its children.
        FileAttributes attributes = File.GetAttributes(root);
        if ((attributes & FileAttributes.ReparsePoint) != 0)
            throw new InvalidOperationException("Static flood export cannot replace a package containing a reparse point.");
        // An explicit stack walks the tree depth-first without recursion.
        var pending = new Stack<string>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            string current = pending.Pop();
            foreach (string entry in Directory.EnumerateFileSystemEntries(current))
            {
                // Each entry's attributes are read directly, so a link is seen as a link instead
                // of as its target.
                FileAttributes entryAttributes = File.GetAttributes(entry);
                if ((entryAttributes & FileAttributes.ReparsePoint) != 0)
                    throw new InvalidOperationException("Static flood export cannot replace a package containing a reparse point.");
                // Only real directories are pushed; a reparse directory has already thrown, so the
                // walk never enters a linked tree.
                if ((entryAttributes & FileAttributes.Directory) != 0) pending.Push(entry);
            }
        }
    }

    /// <summary>
    /// Cleanup failures are deliberately non-escalating.  Never fall back to
    /// recursive deletion of a manually supplied destination or any ancestor.
    /// </summary>
    private static void TryDeleteGeneratedDirectory(string path)
    {
        // Runs the same ancestor and tree checks as publishing before the recursive delete, and
        // swallows every failure including those checks.
        try
        {
            if (!Directory.Exists(path)) return;
            EnsureDestinationSafe(path);
            EnsureDirectoryTreeSafe(path);
            Directory.Delete(path, recursive: true);
        }
        catch
        {
            // Preserve the successfully published package; generated siblings
            // may remain until normal operating-system cleanup.
        }
    }

    /// <summary>
    /// Slot "mesh", for example, produces the one-statement script
    /// window.__AquaViewStaticFloodChunks.mesh={...}; which sets a property on the chunk object
    /// created by the bootstrap script.
    /// </summary>
    private static void WriteChunk(string root, string path, string slot, JsonElement payload, CancellationToken token)
        => Write(root, path, "window.__AquaViewStaticFloodChunks." + slot + "=" + JsonSerializer.Serialize(payload) + ";", token);

    /// <summary>
    /// Package paths use forward slashes and are converted to the platform separator under the
    /// staging root.
    /// </summary>
    private static void Write(string root, string path, string text, CancellationToken token)
    {
        // Checking before each file lets a large frame set be cancelled between writes.
        token.ThrowIfCancellationRequested();
        StaticAquaViewWebPackageWriter.WriteText(
            Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar)),
            text);
    }

    private static void EnsureDestinationSafe(string path)
    {
        // Walks from the path up through each parent until GetDirectoryName returns null at the
        // root.
        for (string? cursor = path; cursor is not null; cursor = Path.GetDirectoryName(cursor))
        {
            // Ancestors that do not exist yet are skipped; only existing files or directories are
            // tested for the reparse flag.
            if ((File.Exists(cursor) || Directory.Exists(cursor)) && (File.GetAttributes(cursor) & FileAttributes.ReparsePoint) != 0)
                throw new InvalidOperationException("Static flood export cannot traverse a reparse point.");
        }
    }

    /// <summary>
    /// Checks the bootstrap, then the mesh, frames, network layers and walls, cross-checking
    /// exportId, geometryId and counts between them.
    /// </summary>
    private static void Validate(FloodViewerExportSnapshotV1 snapshot, CancellationToken token)
    {
        JsonElement bootstrap = snapshot.Bootstrap;
        Identity(bootstrap, "aquaview-flood-viewer-export");
        // These two identifiers must reappear unchanged in the mesh and each frame, and exportId
        // also in each network layer and the walls chunk.
        string exportId = Text(bootstrap, "exportId"); string geometryId = Text(bootstrap, "geometryId");
        // Only parseability is checked; the parsed timestamp is discarded.
        if (!DateTimeOffset.TryParse(Text(bootstrap, "exportedAtUtc"), out _)) Fail("Invalid export timestamp.");
        int meshCount = Integer(bootstrap, "meshCount"), frameCount = Integer(bootstrap, "totalFrames");
        // Both counts must be positive, and totalFrames must equal the number of frame chunks
        // supplied.
        if (meshCount <= 0 || frameCount <= 0 || frameCount != snapshot.Frames.Count) Fail("Snapshot mesh/frame counts are inconsistent.");
        // The value only needs to be finite and non-negative; it is not compared with the per-mesh
        // maxDepths.
        Number(bootstrap, "globalMaxDepth", nonnegative: true);
        var bounds = Property(bootstrap, "bounds", JsonValueKind.Object);
        double minLon = Number(bounds, "minLon"), minLat = Number(bounds, "minLat"), maxLon = Number(bounds, "maxLon"), maxLat = Number(bounds, "maxLat");
        // Bounds must lie within longitude -180..180 and latitude -90..90, with min not exceeding
        // max on each axis.
        if (minLon < -180 || maxLon > 180 || minLat < -90 || maxLat > 90 || minLon > maxLon || minLat > maxLat) Fail("Snapshot bounds must be ordered WGS84 coordinates.");
        // Structured shell metadata remains strict; only heavy arrays remain out
        // of the bootstrap payload and are emitted as validated chunk segments.
        var model = Property(bootstrap, "model", JsonValueKind.Object);
        // Only the presence of non-blank name fields is required; their values are not compared
        // with anything.
        Text(model, "name"); Text(model, "scenarioName");
        var timeline = Property(bootstrap, "timeline", JsonValueKind.Object);
        // Each of the four timeline arrays needs one entry per frame; elapsedHours holds finite
        // numbers and the others hold strings.
        foreach (string name in new[] { "labels", "clockLabels", "dateTimeLabels", "elapsedHours" })
        {
            var values = Property(timeline, name, JsonValueKind.Array);
            if (values.GetArrayLength() != frameCount) Fail("Timeline length does not match frame count.");
            foreach (var value in values.EnumerateArray()) if (name == "elapsedHours"
                ? value.ValueKind != JsonValueKind.Number || !double.IsFinite(value.GetDouble())
                : value.ValueKind != JsonValueKind.String) Fail("Timeline contains invalid values.");
        }
        // Only the JSON kind of these sections is checked, not their contents.
        Property(bootstrap, "graph", JsonValueKind.Object); Property(bootstrap, "defaults", JsonValueKind.Object); Property(bootstrap, "presets", JsonValueKind.Array);
        var chunks = Property(bootstrap, "chunks", JsonValueKind.Object);
        // The declared chunk paths must match the names Export writes, since the shell loads by
        // these paths.
        if (Text(chunks, "mesh") != "./data/mesh.js" || Text(chunks, "framePattern") != "./data/frames/frame-{index6}.js") Fail("Unexpected snapshot chunk paths.");
        // Walls metadata must be null when there is no walls chunk and exactly "./data/walls.js"
        // when there is one.
        var wallsPath = chunks.GetProperty("walls"); if (snapshot.Walls is null ? wallsPath.ValueKind != JsonValueKind.Null : wallsPath.ValueKind != JsonValueKind.String || wallsPath.GetString() != "./data/walls.js") Fail("Walls metadata does not match the wall chunk.");

        var mesh = snapshot.Mesh; Identity(mesh, "aquaview-flood-viewer-mesh");
        string meshGeometryId = Text(mesh, "geometryId");
        // The mesh must carry the bootstrap's geometryId and exportId.
        if (meshGeometryId != geometryId || Text(mesh, "exportId") != exportId) Fail("Mesh/bootstrap identity mismatch.");
        if (Integer(mesh, "meshCount") != meshCount) Fail("Mesh chunk count mismatch.");
        var ids = Property(mesh, "meshIds", JsonValueKind.Array);
        if (ids.GetArrayLength() != meshCount) Fail("Mesh ID count mismatch.");
        var seen = new HashSet<int>();
        // Each mesh ID must fit in an int and appear only once; the first duplicate fails.
        foreach (var id in ids.EnumerateArray()) if (!id.TryGetInt32(out int meshId) || !seen.Add(meshId)) Fail("Mesh IDs must be unique integers.");
        // Arrays are little-endian float32 in base64; centroids need exactly one XY pair per mesh,
        // while polygon length is free and checked through the ring offsets.
        float[] polygon = Floats(mesh, "polygonCoords", null), centroid = Floats(mesh, "centroidCoords", meshCount * 2);
        // Both arrays need one value per mesh, and max depths may not be negative.
        Floats(mesh, "elevations", meshCount); Floats(mesh, "maxDepths", meshCount, nonnegative: true);
        uint[] offsets = UInts(mesh, "ringOffsets", meshCount);
        // Polygon data must be whole XY pairs, and the first ring must start at offset 0;
        // meshCount is already positive, so offsets[0] exists.
        if (polygon.Length % 2 != 0 || offsets[0] != 0) Fail("Invalid mesh coordinate/ring layout.");
        for (int i = 0; i < meshCount; i++)
        {
            token.ThrowIfCancellationRequested();
            // Each ring ends where the next begins, and the last ends at the array end; for
            // example offsets [0, 10] over 20 floats give rings [0,10) and [10,20).
            uint start = offsets[i], end = i + 1 < meshCount ? offsets[i + 1] : (uint)polygon.Length;
            // A ring needs at least 8 floats, i.e. four XY points such as a closed triangle, and
            // even offsets keep each ring aligned to pairs.
            if (start > end || end > polygon.Length || end - start < 8 || start % 2 != 0 || end % 2 != 0) Fail("Mesh ring offsets must delimit closed polygon rings.");
            // The first XY pair of each ring must exactly equal its last pair.
            if (polygon[start] != polygon[end - 2] || polygon[start + 1] != polygon[end - 1]) Fail("Mesh ring is not closed.");
        }
        // Polygon and centroid arrays both hold whole pairs at this point, so the pairwise range
        // check cannot run past the end.
        Coordinates(polygon); Coordinates(centroid);

        for (int index = 0; index < frameCount; index++)
        {
            token.ThrowIfCancellationRequested();
            JsonElement frame = snapshot.Frames[index];
            Identity(frame, "aquaview-flood-viewer-frame");
            if (Text(frame, "exportId") != exportId) Fail("Frame export identity mismatch.");
            if (Integer(frame, "frameIndex") != index || Integer(frame, "meshCount") != meshCount || Text(frame, "geometryId") != geometryId) Fail("Frame identity/count mismatch.");
            // A frame's timestamp must equal the timeline label at the same index.
            if (Text(frame, "timestamp") != timeline.GetProperty("labels")[index].GetString()) Fail("Frame timestamp does not match timeline.");
            // Each of the seven per-mesh arrays must hold exactly meshCount finite floats.
            foreach (var name in new[] { "depths", "velocities", "angles", "outflows", "infiltrations", "rainfalls", "evaporations" }) Floats(frame, name, meshCount);
        }
        // The bootstrap lists one path node per network layer, and node i describes snapshot layer
        // i.
        var network = Property(chunks, "network", JsonValueKind.Array);
        if (network.GetArrayLength() != snapshot.Network.Count) Fail("Network chunk count mismatch.");
        var networkIds = new HashSet<string>(StringComparer.Ordinal);
        for (int i = 0; i < snapshot.Network.Count; i++)
        {
            token.ThrowIfCancellationRequested();
            var networkLayer = snapshot.Network[i]; var pathNode = network[i];
            Identity(networkLayer, "aquaview-flood-viewer-network-layer");
            if (Text(networkLayer, "exportId") != exportId) Fail("Network export identity mismatch.");
            // Layer ordinals must run 0, 1, 2 in order, the path must match the written file name,
            // and layer IDs must be unique with ordinal comparison.
            if (Integer(networkLayer, "ordinal") != i || Text(pathNode, "path") != $"./data/network/layer-{i:D3}.js" || !networkIds.Add(Text(networkLayer, "id"))) Fail("Invalid network ordinal/path/ID.");
            // The layer's id, label and geometryKind must equal the values on its path node.
            foreach (string field in new[] { "id", "label", "geometryKind" }) if (Text(networkLayer, field) != Text(pathNode, field)) Fail("Network metadata mismatch.");
            // Styles are compared structurally by Equivalent rather than by raw JSON text.
            if (!Equivalent(Property(networkLayer, "style", JsonValueKind.Object), Property(pathNode, "style", JsonValueKind.Object))) Fail("Network style metadata mismatch.");
            // Only the layer's GeoJSON structure and coordinate ranges are checked here.
            GeoJson(Property(networkLayer, "geoJson", JsonValueKind.Object));
        }
        if (snapshot.Walls is { } walls)
        {
            // The walls chunk carries its own format and version and must share the snapshot's
            // exportId.
            Identity(walls, "aquaview-flood-viewer-walls"); if (Text(walls, "exportId") != exportId) Fail("Walls export identity mismatch.");
            var layers = Property(walls, "layers", JsonValueKind.Array);
            foreach (var layer in layers.EnumerateArray())
            {
                Property(layer, "name", JsonValueKind.String); var values = Property(layer, "walls", JsonValueKind.Array);
                foreach (var wall in values.EnumerateArray())
                {
                    // A wall ID may be a string or a number; any other kind, or no id, fails.
                    if (!wall.TryGetProperty("id", out var id) || id.ValueKind is not JsonValueKind.String and not JsonValueKind.Number) Fail("Wall ID is missing.");
                    Property(wall, "description", JsonValueKind.String); Number(wall, "porousness"); Number(wall, "crestLevel");
                    // Parts are nested arrays of point objects, each with numeric longitude and
                    // latitude properties.
                    values = Property(wall, "parts", JsonValueKind.Array);
                    foreach (var part in values.EnumerateArray())
                    {
                        // A part with fewer than two points cannot form a wall segment and is
                        // rejected.
                        if (part.ValueKind != JsonValueKind.Array || part.GetArrayLength() < 2) Fail("Wall part must contain at least two XY points.");
                        foreach (var point in part.EnumerateArray()) { double longitude = Number(point, "longitude"), latitude = Number(point, "latitude"); if (longitude < -180 || longitude > 180 || latitude < -90 || latitude > 90) Fail("Wall coordinates are outside WGS84 bounds."); }
                    }
                }
            }
        }
    }

    private static void Identity(JsonElement value, string format)
    {
        // Every chunk must have the expected format string and version 1.
        if (Text(value, "format") != format || Integer(value, "version") != 1) Fail("Unsupported static flood chunk format/version.");
    }

    private static JsonElement Property(JsonElement value, string name, JsonValueKind kind)
    {
        // Also fails when the parent is not an object, so helpers can be chained on untrusted
        // nodes without their own kind checks.
        if (value.ValueKind != JsonValueKind.Object || !value.TryGetProperty(name, out var child) || child.ValueKind != kind) throw new InvalidOperationException("Invalid or missing snapshot field: " + name + ".");
        return child;
    }

    /// <summary>
    /// Strings that are empty or whitespace-only are rejected like missing ones.
    /// </summary>
    private static string Text(JsonElement value, string name) { string text = Property(value, name, JsonValueKind.String).GetString()!; if (string.IsNullOrWhiteSpace(text)) Fail("Snapshot field " + name + " is empty."); return text; }
    /// <summary>
    /// A number is rejected if it is fractional or outside the int range, for example 2.5.
    /// </summary>
    private static int Integer(JsonElement value, string name) { if (!Property(value, name, JsonValueKind.Number).TryGetInt32(out int parsed)) Fail("Snapshot field " + name + " is not an integer."); return parsed; }
    /// <summary>
    /// NaN or infinity are rejected, and negatives only when nonnegative is set.
    /// </summary>
    private static double Number(JsonElement value, string name, bool nonnegative = false) { double parsed = Property(value, name, JsonValueKind.Number).GetDouble(); if (!double.IsFinite(parsed) || nonnegative && parsed < 0) Fail("Invalid numeric snapshot field: " + name + "."); return parsed; }

    /// <summary>
    /// count is in 4-byte elements, not bytes; null accepts any whole number of elements.
    /// </summary>
    private static byte[] Bytes(JsonElement value, string name, int? count)
    {
        byte[] parsed;
        try { parsed = Convert.FromBase64String(Property(value, name, JsonValueKind.String).GetString()!); }
        catch (FormatException exception) { throw new InvalidOperationException("Invalid base64 field: " + name + ".", exception); }
        // For example, 12 decoded bytes are three elements and pass only when count is null or 3.
        if (parsed.Length % 4 != 0 || count is not null && parsed.Length / 4 != count) Fail("Invalid numeric array length: " + name + ".");
        return parsed;
    }
    private static float[] Floats(JsonElement value, string name, int? count, bool nonnegative = false)
    {
        byte[] bytes = Bytes(value, name, count); var values = new float[bytes.Length / 4];
        // Each element is decoded as a little-endian float32 and must be finite.
        for (int i = 0; i < values.Length; i++) { values[i] = BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(i * 4, 4)); if (!float.IsFinite(values[i]) || nonnegative && values[i] < 0) Fail("Invalid numeric array value: " + name + "."); }
        return values;
    }
    private static uint[] UInts(JsonElement value, string name, int count)
    {
        // Offsets are raw unsigned integers with no per-value check; the ring loop in Validate
        // checks their order and range.
        byte[] bytes = Bytes(value, name, count); var values = new uint[count];
        for (int i = 0; i < count; i++) values[i] = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(i * 4, 4));
        return values;
    }
    private static void Coordinates(float[] xy)
    {
        // Values are read as alternating longitude and latitude, and each pair must lie within
        // WGS84 ranges.
        for (int i = 0; i < xy.Length; i += 2) if (xy[i] < -180 || xy[i] > 180 || xy[i + 1] < -90 || xy[i + 1] > 90)
                Fail("Mesh coordinates are outside WGS84 bounds.");
    }
    private static void GeoJson(JsonElement geoJson)
    {
        // Only a FeatureCollection of Feature objects with a geometry object is accepted.
        if (Text(geoJson, "type") != "FeatureCollection") Fail("Expected GeoJSON FeatureCollection.");
        foreach (var feature in Property(geoJson, "features", JsonValueKind.Array).EnumerateArray())
        {
            if (Text(feature, "type") != "Feature") Fail("Expected GeoJSON Feature.");
            var geometry = Property(feature, "geometry", JsonValueKind.Object); string type = Text(geometry, "type");
            // GeometryCollection and any other geometry type fail here.
            if (type is not ("Point" or "MultiPoint" or "LineString" or "MultiLineString" or "Polygon" or "MultiPolygon")) Fail("Unsupported frozen geometry type.");
            // Nesting depth follows GeoJSON: Point 0, MultiPoint and LineString 1, Polygon and
            // MultiLineString 2, MultiPolygon 3.
            GeoCoordinates(Property(geometry, "coordinates", JsonValueKind.Array), type == "Point" ? 0 : type is "MultiPoint" or "LineString" ? 1 : type == "MultiPolygon" ? 3 : 2);
        }
    }
    private static void GeoCoordinates(JsonElement coordinates, int depth)
    {
        // An empty array fails at every nesting level, including empty rings or lines.
        if (coordinates.GetArrayLength() == 0) Fail("Frozen geometry coordinates are empty.");
        if (depth == 0)
        {
            // A position must be exactly two numbers, so positions with a third altitude value are
            // rejected.
            if (coordinates.GetArrayLength() != 2 || coordinates[0].ValueKind != JsonValueKind.Number || coordinates[1].ValueKind != JsonValueKind.Number) Fail("Frozen geometry must contain XY pairs.");
            double lon = coordinates[0].GetDouble(), lat = coordinates[1].GetDouble();
            if (!double.IsFinite(lon) || !double.IsFinite(lat) || lon < -180 || lon > 180 || lat < -90 || lat > 90) Fail("Frozen geometry is outside WGS84 bounds.");
            return;
        }
        foreach (var child in coordinates.EnumerateArray())
        {
            // Every element above depth 0 must itself be an array before the walk descends.
            if (child.ValueKind != JsonValueKind.Array) Fail("Malformed frozen geometry coordinates.");
            GeoCoordinates(child, depth - 1);
        }
    }
    /// <summary>
    /// Objects match when they have the same property count and each property matches by name
    /// regardless of order; arrays match element by element in order.
    /// </summary>
    private static bool Equivalent(JsonElement left, JsonElement right)
    {
        if (left.ValueKind != right.ValueKind) return false;
        if (left.ValueKind == JsonValueKind.Object)
            return left.EnumerateObject().Count() == right.EnumerateObject().Count() && left.EnumerateObject().All(item => right.TryGetProperty(item.Name, out var other) && Equivalent(item.Value, other));
        if (left.ValueKind == JsonValueKind.Array)
            return left.GetArrayLength() == right.GetArrayLength() && left.EnumerateArray().Zip(right.EnumerateArray()).All(pair => Equivalent(pair.First, pair.Second));
        // Numbers are compared as doubles, so 1 and 1.0 count as equal.
        if (left.ValueKind == JsonValueKind.Number) return left.GetDouble() == right.GetDouble();
        if (left.ValueKind == JsonValueKind.String) return left.GetString() == right.GetString();
        // Remaining kinds (true, false, null) are compared by their raw JSON text.
        return left.GetRawText() == right.GetRawText();
    }

    /// <summary>
    /// All validation failures share this exception type so Export reports them uniformly.
    /// </summary>
    private static void Fail(string message) => throw new InvalidOperationException(message);
}
