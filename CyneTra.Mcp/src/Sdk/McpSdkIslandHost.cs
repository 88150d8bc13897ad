/*
 * Loads a packaged SDK into its own collectible AssemblyLoadContext and creates the SDK runtime
 * inside it. Before any load context exists, a manifest is checked: it must list every file in the
 * island directory, each with a SHA-256 hash. Creation then reads and verifies the manifest, loads
 * every declared managed assembly from the verified bytes, checks their references, and builds the
 * runtime through a factory type found by name. If any step fails, the context is unloaded. While
 * running, assembly and native-library resolution is limited to the host's shared abstractions,
 * declared assets, and framework files from the runtime directory. Release stops the runtime, then
 * unloads the context, and records the outcome under one lock. A failed release can be retried by
 * a later call.
 */
using System.Reflection;
using System.Runtime.Loader;
using System.Text;

namespace CyneTra.Mcp.Sdk;

/// <summary>
/// Owns one runtime and its load context until a release succeeds, after which both fields are null
/// and Runtime throws.
/// </summary>
internal sealed class McpSdkIslandHost : IAsyncDisposable
{
    private const string SdkAssemblyFileName = "CyneTra.Mcp.Sdk.dll";
    private const string FactoryTypeName = "CyneTra.Mcp.Sdk.McpSdkRuntimeFactory";

    /// <summary>
    /// Guards _cleanupOutcome, _cleanupFailure, _releaseTask and, during release, the _runtime and
    /// _loadContext ownership fields.
    /// </summary>
    private readonly object _cleanupSync = new();
    private SdkIslandLoadContext? _loadContext;
    private CyneTra.Mcp.Sdk.Abstractions.IMcpSdkRuntime? _runtime;
    private Task<CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome>? _releaseTask;
    /// <summary>
    /// Starts as an isolation-boundary failure so that reading CleanupOutcome before any release
    /// reports the island as still holding resources rather than as released.
    /// </summary>
    private CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome _cleanupOutcome =
        new(
            CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupState.IsolationBoundaryFailure,
            "mcp.sdk.island.active",
            "The MCP SDK island still owns runtime resources.");
    /// <summary>
    /// Cached so that repeated DisposeAsync calls after the same failed attempt throw one exception
    /// instance; a new release attempt resets it to null.
    /// </summary>
    private McpSdkIslandCleanupException? _cleanupFailure;

    private McpSdkIslandHost(
        SdkIslandLoadContext loadContext,
        CyneTra.Mcp.Sdk.Abstractions.IMcpSdkRuntime runtime)
    {
        _loadContext = loadContext;
        _runtime = runtime;
    }

    internal CyneTra.Mcp.Sdk.Abstractions.IMcpSdkRuntime Runtime => _runtime ?? throw new ObjectDisposedException(nameof(McpSdkIslandHost));
    /// <summary>
    /// The weak reference tracks resurrection, so callers can test whether the unloaded context has
    /// really been collected without keeping it alive themselves.
    /// </summary>
    internal WeakReference LoadContextReference => _loadContext?.WeakReference ?? throw new ObjectDisposedException(nameof(McpSdkIslandHost));

    internal CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome CleanupOutcome
    {
        get
        {
            lock (_cleanupSync)
            {
                return _cleanupOutcome;
            }
        }
    }

    /// <summary>
    /// Looks for the island in an "SdkIsland" folder next to the host assembly; Assembly.Location
    /// is empty for assemblies not loaded from a file, so the app base directory is used then.
    /// </summary>
    internal static ValueTask<McpSdkIslandHost> CreateAsync(
        CyneTra.Mcp.Sdk.Abstractions.McpSdkRuntimeOptions options,
        CyneTra.Mcp.Sdk.Abstractions.IMcpSdkToolHandler toolHandler,
        CyneTra.Mcp.Sdk.Abstractions.IMcpSdkDiagnostics diagnostics,
        CancellationToken cancellationToken)
    {
        var assemblyDirectory = Path.GetDirectoryName(typeof(McpSdkIslandHost).Assembly.Location);
        if (string.IsNullOrWhiteSpace(assemblyDirectory))
        {
            assemblyDirectory = AppContext.BaseDirectory;
        }

        return CreateFromIslandDirectoryAsync(
            Path.Combine(assemblyDirectory, "SdkIsland"),
            options,
            toolHandler,
            diagnostics,
            cancellationToken);
    }

    internal static async ValueTask<McpSdkIslandHost> CreateFromIslandDirectoryAsync(
        string islandDirectory,
        CyneTra.Mcp.Sdk.Abstractions.McpSdkRuntimeOptions options,
        CyneTra.Mcp.Sdk.Abstractions.IMcpSdkToolHandler toolHandler,
        CyneTra.Mcp.Sdk.Abstractions.IMcpSdkDiagnostics diagnostics,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(islandDirectory))
        {
            throw new ArgumentException("The MCP SDK island directory is required.", nameof(islandDirectory));
        }

        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(toolHandler);
        ArgumentNullException.ThrowIfNull(diagnostics);
        cancellationToken.ThrowIfCancellationRequested();

        // Verification runs before a load context is created, so a directory with a bad hash, an
        // extra file or a missing file never reaches assembly loading.
        var manifest = SdkIslandManifest.ReadAndVerify(islandDirectory);
        cancellationToken.ThrowIfCancellationRequested();
        // The host's abstractions assembly is handed in so that island code binds to the same
        // IMcpSdkRuntime type; a second copy loaded in the island would be a distinct type and the
        // factory cast below would fail.
        var loadContext = new SdkIslandLoadContext(
            manifest,
            typeof(CyneTra.Mcp.Sdk.Abstractions.IMcpSdkRuntime).Assembly);
        try
        {
            var sdkAssembly = loadContext.LoadDeclaredAssembliesAndValidate(SdkAssemblyFileName);
            cancellationToken.ThrowIfCancellationRequested();
            // throwOnError makes GetType throw itself; the null fallback only keeps the result
            // non-nullable.
            var factoryType = sdkAssembly.GetType(FactoryTypeName, throwOnError: true)
                ?? throw new TypeLoadException($"MCP SDK factory type '{FactoryTypeName}' was not found.");
            // Activator needs a public parameterless constructor on the factory type.
            if (Activator.CreateInstance(factoryType) is not CyneTra.Mcp.Sdk.Abstractions.IMcpSdkRuntimeFactory factory)
            {
                throw new InvalidOperationException(
                    $"MCP SDK factory '{FactoryTypeName}' does not implement the shared factory contract.");
            }

            var runtime = await factory.CreateAsync(options, toolHandler, diagnostics, cancellationToken).ConfigureAwait(false);
            return new McpSdkIslandHost(loadContext, runtime);
        }
        catch
        {
            // The host object does not exist yet, so nothing else would unload the collectible
            // context; this applies to cancellation as well as load and factory errors.
            loadContext.Unload();
            throw;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // CancellationToken.None lets disposal wait for the release to finish instead of
        // abandoning it midway.
        var outcome = await ReleaseAsync(CancellationToken.None).ConfigureAwait(false);
        if (outcome.State != CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupState.Released)
        {
            McpSdkIslandCleanupException failure;
            lock (_cleanupSync)
            {
                // The first failure for this attempt is reused, so every caller of DisposeAsync
                // sees the same exception.
                failure = _cleanupFailure ??= new McpSdkIslandCleanupException(outcome);
            }

            throw failure;
        }
    }

    /// <summary>
    /// Single-flight release: concurrent callers share one in-flight ReleaseCoreAsync task. A new
    /// attempt starts only when there is none yet, or when the previous one finished without
    /// releasing. Cancelling only ends this caller's wait through WaitAsync; the shared release
    /// keeps running.
    /// </summary>
    internal async ValueTask<CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome> ReleaseAsync(
        CancellationToken cancellationToken)
    {
        Task<CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome> releaseTask;
        lock (_cleanupSync)
        {
            if (_releaseTask is null || (_releaseTask.IsCompleted && !_cleanupOutcome.IsReleased))
            {
                var runtime = _runtime;
                var loadContext = _loadContext;
                // Ownership fields are cleared only together with a released outcome, which keeps
                // this branch from being entered again. Null fields here therefore mean the host
                // state no longer agrees with itself.
                if (runtime is null || loadContext is null)
                {
                    throw new InvalidOperationException("MCP SDK island ownership is inconsistent during cleanup.");
                }

                // Pending lets CleanupOutcome report an attempt in progress instead of the
                // previous failure.
                _cleanupOutcome = CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome.Pending;
                _cleanupFailure = null;
                // ReleaseCoreAsync starts inside the lock. If it completes synchronously, its own
                // locks on _cleanupSync still succeed because Monitor locks are re-entrant on the
                // same thread.
                _releaseTask = ReleaseCoreAsync(runtime, loadContext);
            }

            releaseTask = _releaseTask;
        }

        var outcome = await releaseTask.WaitAsync(cancellationToken).ConfigureAwait(false);
        if (outcome.IsReleased)
        {
            lock (_cleanupSync)
            {
                // The task is only swapped if no other caller has started a newer attempt since
                // this one was read. The replacement is a completed task carrying the same
                // outcome.
                if (ReferenceEquals(_releaseTask, releaseTask))
                {
                    _releaseTask = Task.FromResult(outcome);
                }
            }
        }

        return outcome;
    }

    /// <summary>
    /// Unloading is attempted only after StopAsync reports Released. On any earlier failure,
    /// _runtime and _loadContext stay set, so a later ReleaseAsync can call StopAsync again on the
    /// same objects.
    /// </summary>
    private async Task<CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome> ReleaseCoreAsync(
        CyneTra.Mcp.Sdk.Abstractions.IMcpSdkRuntime runtime,
        SdkIslandLoadContext loadContext)
    {
        CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome outcome;
        try
        {
            // The stop itself is never cancelled; the caller's token only limits how long
            // ReleaseAsync waits.
            outcome = await runtime.StopAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            // Any exception from StopAsync becomes a failure outcome, so the shared task completes
            // with a result instead of faulting every waiter.
            outcome = new CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome(
                CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupState.IsolationBoundaryFailure,
                "mcp.sdk.island.cleanupBoundaryFailure",
                "The MCP SDK island did not return a conclusive cleanup outcome.");
        }

        if (!outcome.IsReleased)
        {
            SetCleanupOutcome(outcome);
            return outcome;
        }

        try
        {
            // Clearing the cache drops the context's own strong references to its assemblies.
            // Unload then only starts the collectible unload, which completes once the garbage
            // collector finds no remaining references.
            loadContext.PrepareForUnload();
            loadContext.Unload();
        }
        catch
        {
            outcome = new CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome(
                CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupState.IsolationBoundaryFailure,
                "mcp.sdk.island.unloadNotReleased",
                "The MCP SDK island load context could not be released.");
            SetCleanupOutcome(outcome);
            return outcome;
        }

        lock (_cleanupSync)
        {
            // If the fields no longer hold the objects this attempt stopped, they are left
            // untouched and the attempt is reported as a boundary failure.
            if (!ReferenceEquals(_runtime, runtime) || !ReferenceEquals(_loadContext, loadContext))
            {
                outcome = new CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome(
                    CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupState.IsolationBoundaryFailure,
                    "mcp.sdk.island.ownershipChanged",
                    "The MCP SDK island ownership changed during cleanup.");
                _cleanupOutcome = outcome;
                return outcome;
            }

            _runtime = null;
            _loadContext = null;
            _cleanupOutcome = outcome;
        }

        return outcome;
    }

    private void SetCleanupOutcome(CyneTra.Mcp.Sdk.Abstractions.McpSdkCleanupOutcome outcome)
    {
        lock (_cleanupSync)
        {
            _cleanupOutcome = outcome;
        }
    }

    /// <summary>
    /// A collectible context that resolves each request in a fixed order: host abstractions first,
    /// then manifest-declared assemblies, then trusted framework files. Anything else is rejected.
    /// Native libraries must be declared and are rehashed before loading.
    /// </summary>
    private sealed class SdkIslandLoadContext : AssemblyLoadContext
    {
        private readonly object _loadSync = new();
        /// <summary>
        /// Keyed by simple name, case-insensitive, so the eager load and later Load callbacks
        /// return one Assembly instance per name.
        /// </summary>
        private readonly Dictionary<string, Assembly> _loadedManaged = new(StringComparer.OrdinalIgnoreCase);
        private readonly IReadOnlyDictionary<string, SdkIslandManifestEntry> _managedAssets;
        private readonly IReadOnlyDictionary<string, SdkIslandManifestEntry> _nativeAssets;
        /// <summary>
        /// Simple file names of trusted platform assemblies in the runtime directory, mapped to
        /// their full paths.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _platformAssemblyPaths;
        private readonly Assembly _sharedAbstractions;

        internal SdkIslandLoadContext(SdkIslandManifest manifest, Assembly sharedAbstractions) :
            base("AquaTwin.McpSdkIsland", isCollectible: true)
        {
            _managedAssets = manifest.ManagedAssets;
            _nativeAssets = manifest.NativeAssets;
            _platformAssemblyPaths = GetPlatformAssemblyPaths();
            _sharedAbstractions = sharedAbstractions;
            WeakReference = new WeakReference(this, trackResurrection: true);
        }

        internal WeakReference WeakReference { get; }

        internal void PrepareForUnload()
        {
            lock (_loadSync)
            {
                _loadedManaged.Clear();
            }
        }

        /// <summary>
        /// Loads in ordinal TargetPath order so the load sequence does not depend on dictionary
        /// order. It then checks every reference of every loaded assembly by the same rules Load
        /// applies, so a dependency mismatch fails creation rather than a later call.
        /// </summary>
        internal Assembly LoadDeclaredAssembliesAndValidate(string sdkAssemblyFileName)
        {
            foreach (var asset in _managedAssets.Values.OrderBy(asset => asset.TargetPath, StringComparer.Ordinal))
            {
                LoadDeclaredAssembly(asset);
            }

            foreach (var assembly in _loadedManaged.Values)
            {
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    ValidateDeclaredReference(assembly, reference);
                }
            }

            // Target paths are unique case-insensitively in the manifest, so at most one entry can
            // match and SingleOrDefault cannot throw for duplicates.
            var declaredSdkAssembly = _managedAssets.Values.SingleOrDefault(asset =>
                string.Equals(asset.TargetPath, sdkAssemblyFileName, StringComparison.OrdinalIgnoreCase));
            if (declaredSdkAssembly is null)
            {
                throw new InvalidDataException("The MCP SDK island manifest does not declare the SDK assembly.");
            }

            // The manifest has already required that this entry's simple name is the SDK's, and
            // every managed asset was loaded above, so the key is present.
            return _loadedManaged[declaredSdkAssembly.AssemblyIdentity.Name!];
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            if (string.IsNullOrWhiteSpace(assemblyName.Name))
            {
                throw new FileLoadException("The MCP SDK island requested an assembly without an identity.");
            }

            // Returning the host's instance keeps shared contract types identical on both sides of
            // the boundary.
            if (string.Equals(assemblyName.Name, _sharedAbstractions.GetName().Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!CanBind(assemblyName, _sharedAbstractions.GetName()))
                {
                    throw new FileLoadException(
                        $"The MCP SDK island requested incompatible shared abstractions '{assemblyName.FullName}'.");
                }

                return _sharedAbstractions;
            }

            if (_managedAssets.TryGetValue(assemblyName.Name, out var declaredAsset))
            {
                // A request for a higher version, another culture or another public key token than
                // the manifest holds is refused rather than satisfied with the packaged file.
                if (!CanBind(assemblyName, declaredAsset.AssemblyIdentity))
                {
                    throw new FileLoadException(
                        $"The MCP SDK island requested '{assemblyName.FullName}', but the manifest owns " +
                        $"'{declaredAsset.AssemblyIdentity.FullName}'.");
                }

                return LoadDeclaredAssembly(declaredAsset);
            }

            if (_platformAssemblyPaths.TryGetValue(assemblyName.Name, out var platformPath))
            {
                // Framework assemblies are shared from the default context. The location check
                // rejects a result whose file is not the trusted runtime-directory path; an empty
                // Location skips the check.
                var platformAssembly = AssemblyLoadContext.Default.LoadFromAssemblyName(assemblyName);
                if (!string.IsNullOrWhiteSpace(platformAssembly.Location) &&
                    !string.Equals(Path.GetFullPath(platformAssembly.Location), platformPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileLoadException(
                        $"The MCP SDK island resolved framework assembly '{assemblyName.Name}' outside the .NET runtime.");
                }

                return platformAssembly;
            }

            throw new FileNotFoundException(
                $"The MCP SDK island requested undeclared non-framework assembly '{assemblyName.FullName}'.");
        }

        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
        {
            if (string.IsNullOrWhiteSpace(unmanagedDllName))
            {
                throw new DllNotFoundException("The MCP SDK island requested a native library without an identity.");
            }

            // Example: a request for "native/foo.dll" is looked up as "foo.dll", then as "foo".
            // The manifest registers each native asset under both forms, so either spelling
            // resolves.
            var lookup = Path.GetFileName(unmanagedDllName);
            if (!_nativeAssets.TryGetValue(lookup, out var asset) &&
                !_nativeAssets.TryGetValue(Path.GetFileNameWithoutExtension(lookup), out asset))
            {
                throw new DllNotFoundException($"The MCP SDK island requested undeclared native library '{unmanagedDllName}'.");
            }

            // Native files are loaded from disk by path rather than from verified bytes, so they
            // are hashed again right before loading.
            asset.VerifyFileHash();
            return LoadUnmanagedDllFromPath(asset.FullPath);
        }

        /// <summary>
        /// Runs under _loadSync so two threads resolving the same name cannot load it twice. Bytes
        /// come from VerifiedContent, which the manifest hashed, not from a new read of the file.
        /// VerifiedContent is set for every managed entry.
        /// </summary>
        private Assembly LoadDeclaredAssembly(SdkIslandManifestEntry asset)
        {
            var assemblyName = asset.AssemblyIdentity.Name ??
                throw new InvalidDataException($"Manifest assembly '{asset.TargetPath}' has no simple name.");

            lock (_loadSync)
            {
                if (_loadedManaged.TryGetValue(assemblyName, out var existingAssembly))
                {
                    return existingAssembly;
                }

                using var stream = new MemoryStream(asset.VerifiedContent!, writable: false);
                var loadedAssembly = LoadFromStream(stream);
                // The loaded full name, covering version, culture and token, must match the
                // manifest identity exactly (ordinal).
                if (!string.Equals(loadedAssembly.GetName().FullName, asset.AssemblyIdentity.FullName, StringComparison.Ordinal))
                {
                    throw new FileLoadException(
                        $"Manifest assembly identity changed while loading '{asset.TargetPath}'.");
                }

                _loadedManaged.Add(assemblyName, loadedAssembly);
                return loadedAssembly;
            }
        }

        /// <summary>
        /// Applies Load's rules without loading anything. A framework reference only needs to
        /// appear in the trusted list, because its binding is left to the default context.
        /// </summary>
        private void ValidateDeclaredReference(Assembly owner, AssemblyName reference)
        {
            if (string.IsNullOrWhiteSpace(reference.Name))
            {
                throw new FileLoadException($"Assembly '{owner.GetName().Name}' contains an empty dependency identity.");
            }

            if (string.Equals(reference.Name, _sharedAbstractions.GetName().Name, StringComparison.OrdinalIgnoreCase))
            {
                if (!CanBind(reference, _sharedAbstractions.GetName()))
                {
                    throw new FileLoadException(
                        $"Assembly '{owner.GetName().Name}' requires incompatible shared abstractions '{reference.FullName}'.");
                }

                return;
            }

            if (_managedAssets.TryGetValue(reference.Name, out var declaredAsset))
            {
                if (!CanBind(reference, declaredAsset.AssemblyIdentity))
                {
                    throw new FileLoadException(
                        $"Assembly '{owner.GetName().Name}' requires '{reference.FullName}', but the manifest owns " +
                        $"'{declaredAsset.AssemblyIdentity.FullName}'.");
                }

                return;
            }

            if (!_platformAssemblyPaths.ContainsKey(reference.Name))
            {
                throw new FileNotFoundException(
                    $"Assembly '{owner.GetName().Name}' requires undeclared non-framework dependency '{reference.FullName}'.");
            }
        }

        private static bool CanBind(AssemblyName requested, AssemblyName available)
        {
            if (!string.Equals(requested.Name, available.Name, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(NormalizeCulture(requested.CultureName), NormalizeCulture(available.CultureName), StringComparison.OrdinalIgnoreCase) ||
                !requested.GetPublicKeyToken().AsSpan().SequenceEqual(available.GetPublicKeyToken()))
            {
                return false;
            }

            return requested.Version is null || (available.Version is not null && available.Version >= requested.Version);
        }

        private static string NormalizeCulture(string? culture) => string.IsNullOrWhiteSpace(culture) ? "neutral" : culture;

        private static IReadOnlyDictionary<string, string> GetPlatformAssemblyPaths()
        {
            // The trailing separator keeps the prefix test from accepting a sibling folder whose
            // name merely begins with the runtime folder's name.
            var trustedDirectory = Path.GetFullPath(System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory())
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                Path.DirectorySeparatorChar;
            var trustedList = AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string;
            if (string.IsNullOrWhiteSpace(trustedList))
            {
                throw new InvalidOperationException("The .NET trusted platform assembly list is unavailable.");
            }

            var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in trustedList.Split(Path.PathSeparator))
            {
                var fullPath = Path.GetFullPath(entry);
                if (!fullPath.StartsWith(trustedDirectory, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Keyed by file name without extension; if two trusted entries share a name, the
                // later one wins.
                paths[Path.GetFileNameWithoutExtension(fullPath)] = fullPath;
            }

            return paths;
        }
    }

    /// <summary>
    /// Parses a tab-separated manifest: a header line, then one line per file with target path,
    /// kind, identity, version and SHA-256. It checks each file against its line and checks the
    /// directory against the whole list.
    /// </summary>
    private sealed class SdkIslandManifest
    {
        private const string ManifestFileName = "CyneTra.Mcp.Sdk.manifest";
        private const string ManifestHeader = "AquaTwin.McpSdkIslandManifest\t1";
        private const string DependencyFileName = "CyneTra.Mcp.Sdk.deps.json";
        private const string SharedAbstractionsFileName = "CyneTra.Mcp.Sdk.Abstractions.dll";
        /// <summary>
        /// Limits: the manifest up to 1 MiB, up to 1024 entries, each managed assembly up to 64
        /// MiB, and all managed assemblies together up to 256 MiB.
        /// </summary>
        private const int MaximumManifestBytes = 1024 * 1024;
        private const int MaximumAssetCount = 1024;
        private const int MaximumManagedAssetBytes = 64 * 1024 * 1024;
        private const long MaximumManagedAssetsBytes = 256L * 1024 * 1024;

        private SdkIslandManifest(
            IReadOnlyDictionary<string, SdkIslandManifestEntry> managedAssets,
            IReadOnlyDictionary<string, SdkIslandManifestEntry> nativeAssets)
        {
            ManagedAssets = managedAssets;
            NativeAssets = nativeAssets;
        }

        internal IReadOnlyDictionary<string, SdkIslandManifestEntry> ManagedAssets { get; }
        internal IReadOnlyDictionary<string, SdkIslandManifestEntry> NativeAssets { get; }

        internal static SdkIslandManifest ReadAndVerify(string islandDirectory)
        {
            var islandRoot = Path.GetFullPath(islandDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                Path.DirectorySeparatorChar;
            var manifestPath = Path.Combine(islandRoot, ManifestFileName);
            if (!File.Exists(manifestPath))
            {
                throw new FileNotFoundException("The private MCP SDK island manifest is missing.", manifestPath);
            }

            var manifestInfo = new FileInfo(manifestPath);
            // Checked before reading, so an empty or oversized file is never loaded into memory.
            if (manifestInfo.Length <= 0 || manifestInfo.Length > MaximumManifestBytes)
            {
                throw new InvalidDataException("The private MCP SDK island manifest size is invalid.");
            }

            // throwOnInvalidBytes makes malformed UTF-8 fail instead of being replaced with
            // substitute characters.
            var utf8 = new UTF8Encoding(false, throwOnInvalidBytes: true);
            var manifestText = utf8.GetString(File.ReadAllBytes(manifestPath));
            var lines = manifestText.Split('\n');
            // A final newline yields an empty last element, which is dropped. Each line's '\r' is
            // trimmed later, so CRLF files parse too.
            if (lines.Length > 0 && lines[^1].Length == 0)
            {
                Array.Resize(ref lines, lines.Length - 1);
            }

            // At least three lines (header plus two entries) are needed, since the SDK assembly
            // and its deps file must both be listed; at most 1025 lines allow 1024 entries.
            if (lines.Length is < 3 or > MaximumAssetCount + 1 ||
                !string.Equals(lines[0], ManifestHeader, StringComparison.Ordinal))
            {
                throw new InvalidDataException("The private MCP SDK island manifest header or entry count is invalid.");
            }

            var declaredPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var managedAssets = new Dictionary<string, SdkIslandManifestEntry>(StringComparer.OrdinalIgnoreCase);
            var nativeAssets = new Dictionary<string, SdkIslandManifestEntry>(StringComparer.OrdinalIgnoreCase);
            var ownedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ManifestFileName };
            string? previousPath = null;
            long managedTotal = 0;

            for (var index = 1; index < lines.Length; index++)
            {
                var line = lines[index].TrimEnd('\r');
                var fields = line.Split('\t');
                // Every entry, including native and data files, must have all five fields
                // non-blank.
                if (fields.Length != 5 || fields.Any(string.IsNullOrWhiteSpace))
                {
                    throw new InvalidDataException($"The private MCP SDK island manifest entry at line {index + 1} is invalid.");
                }

                var targetPath = NormalizeTargetPath(fields[0], islandRoot);
                // Paths must rise strictly, case-insensitively with an ordinal tie-break. Example:
                // "a.dll" then "B.dll" passes, while "b.dll" then "A.dll" fails.
                if (previousPath is not null && CompareTargetPaths(previousPath, targetPath) >= 0)
                {
                    throw new InvalidDataException("The private MCP SDK island manifest is not deterministically ordered.");
                }

                previousPath = targetPath;
                if (!declaredPaths.Add(targetPath))
                {
                    throw new InvalidDataException($"The private MCP SDK island manifest repeats '{targetPath}'.");
                }

                var kind = fields[1];
                if (kind is not ("managed" or "native" or "data"))
                {
                    throw new InvalidDataException($"The private MCP SDK island manifest has unknown kind '{kind}'.");
                }

                var identity = fields[2];
                var version = fields[3];
                var sha256 = fields[4];
                // SHA-256 is 32 bytes, so exactly 64 hex digits in either case.
                if (sha256.Length != 64 || sha256.Any(character => !Uri.IsHexDigit(character)))
                {
                    throw new InvalidDataException($"The private MCP SDK island hash for '{targetPath}' is invalid.");
                }

                var fullPath = Path.GetFullPath(Path.Combine(islandRoot, targetPath.Replace('/', Path.DirectorySeparatorChar)));
                // islandRoot ends with a separator, so the prefix test also rules out sibling
                // directories with a longer name.
                if (!fullPath.StartsWith(islandRoot, StringComparison.OrdinalIgnoreCase) ||
                    !File.Exists(fullPath))
                {
                    throw new FileNotFoundException($"Manifest-owned MCP SDK island asset is missing: {targetPath}", fullPath);
                }

                var fileInfo = new FileInfo(fullPath);
                byte[]? managedContent = null;
                string actualSha256;
                if (kind == "managed")
                {
                    // The running total counts only managed files read so far. Example: after four
                    // 60 MiB assemblies (240 MiB), a fifth 60 MiB one would bring the total to 300
                    // MiB and is rejected.
                    if (fileInfo.Length <= 0 || fileInfo.Length > MaximumManagedAssetBytes ||
                        managedTotal + fileInfo.Length > MaximumManagedAssetsBytes)
                    {
                        throw new InvalidDataException($"Manifest-owned MCP SDK assembly '{targetPath}' is too large.");
                    }

                    // These bytes are both hashed and kept, and later loaded directly, so the code
                    // that runs is the code that was hashed.
                    managedContent = File.ReadAllBytes(fullPath);
                    managedTotal += managedContent.Length;
                    actualSha256 = ComputeSha256(managedContent);
                }
                else
                {
                    // Native and data files are hashed by streaming and not kept; native files are
                    // rehashed when loaded.
                    actualSha256 = ComputeSha256(fullPath);
                }

                if (!string.Equals(actualSha256, sha256, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(
                        $"Manifest-owned MCP SDK island asset failed SHA256 validation: {targetPath}");
                }

                AssemblyName? assemblyIdentity = null;
                if (kind == "managed")
                {
                    assemblyIdentity = new AssemblyName(identity);
                    if (string.IsNullOrWhiteSpace(assemblyIdentity.Name) ||
                        !string.Equals(assemblyIdentity.Version?.ToString(), version, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException($"Manifest-owned MCP SDK assembly identity is invalid: {targetPath}");
                    }

                    // The abstractions must come only from the host, which the load context
                    // returns for that name.
                    if (string.Equals(assemblyIdentity.Name, Path.GetFileNameWithoutExtension(SharedAbstractionsFileName),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Shared SDK abstractions must not be packaged inside the private MCP SDK island.");
                    }
                }

                // Non-managed entries carry a null AssemblyIdentity and null content; they are
                // only used through their paths and hash.
                var entry = new SdkIslandManifestEntry(
                    targetPath,
                    kind,
                    identity,
                    version,
                    sha256.ToUpperInvariant(),
                    fullPath,
                    assemblyIdentity!,
                    managedContent);
                ownedFiles.Add(targetPath);
                // Managed assets are keyed by simple name, so two files declaring the same
                // assembly name are rejected even if their paths differ.
                if (kind == "managed" && !managedAssets.TryAdd(assemblyIdentity!.Name!, entry))
                {
                    throw new InvalidDataException($"The private MCP SDK island manifest repeats assembly '{assemblyIdentity.Name}'.");
                }

                if (kind == "native")
                {
                    // The same entry may be added under both keys, for example when the file has
                    // no extension. Two different entries claiming one key, such as "x64/foo.dll"
                    // and "arm64/foo.dll", are rejected.
                    AddNativeLookup(nativeAssets, Path.GetFileName(targetPath), entry);
                    AddNativeLookup(nativeAssets, Path.GetFileNameWithoutExtension(targetPath), entry);
                }
            }

            // The SDK assembly must be listed at the root under its fixed file name, carry the
            // expected simple name, and appear next to the deps file.
            if (!ownedFiles.Contains(SdkAssemblyFileName) ||
                !ownedFiles.Contains(DependencyFileName) ||
                !managedAssets.Values.Any(entry =>
                    string.Equals(entry.TargetPath, SdkAssemblyFileName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(entry.AssemblyIdentity.Name, "CyneTra.Mcp.Sdk", StringComparison.Ordinal)))
            {
                throw new InvalidDataException(
                    "The private MCP SDK island manifest must own the SDK assembly and dependency file.");
            }

            // Relative paths use forward slashes to match ownedFiles, which includes the manifest
            // itself. Any file not in the manifest, in any subfolder, fails verification.
            var actualFiles = Directory.EnumerateFiles(islandRoot, "*", SearchOption.AllDirectories)
                .Select(path => Path.GetRelativePath(islandRoot, path).Replace('\\', '/'))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var unexpected = actualFiles.Except(ownedFiles, StringComparer.OrdinalIgnoreCase)
                .OrderBy(path => path)
                .ToArray();
            var missing = ownedFiles.Except(actualFiles, StringComparer.OrdinalIgnoreCase)
                .OrderBy(path => path)
                .ToArray();
            if (unexpected.Length > 0 || missing.Length > 0)
            {
                throw new InvalidDataException(
                    "The private MCP SDK island directory differs from its manifest. " +
                    $"Unexpected: [{string.Join(", ", unexpected)}]. Missing: [{string.Join(", ", missing)}].");
            }

            return new SdkIslandManifest(managedAssets, nativeAssets);
        }

        /// <summary>
        /// Accepts only relative paths made of non-blank segments, with no "." or ".." and no
        /// colon; backslashes are first turned into forward slashes. The result is then resolved to
        /// make sure it stays under the island root. The forward-slash form is returned and used as
        /// the entry key.
        /// </summary>
        private static string NormalizeTargetPath(string value, string islandRoot)
        {
            var normalized = value.Replace('\\', '/');
            var segments = normalized.Split('/');
            if (string.IsNullOrWhiteSpace(normalized) ||
                normalized.StartsWith("/", StringComparison.Ordinal) ||
                normalized.Contains(':') ||
                segments.Any(segment => string.IsNullOrWhiteSpace(segment) || segment is "." or ".."))
            {
                throw new InvalidDataException($"Invalid MCP SDK island target path: '{value}'.");
            }

            var fullPath = Path.GetFullPath(Path.Combine(islandRoot, normalized.Replace('/', Path.DirectorySeparatorChar)));
            if (!fullPath.StartsWith(islandRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"MCP SDK island target path escapes its directory: '{value}'.");
            }

            return normalized;
        }

        private static int CompareTargetPaths(string left, string right)
        {
            var ignoreCase = StringComparer.OrdinalIgnoreCase.Compare(left, right);
            // Case-insensitive order comes first, so the required ordering does not depend on
            // letter case; the ordinal comparison only separates paths that differ just by case.
            return ignoreCase != 0 ? ignoreCase : StringComparer.Ordinal.Compare(left, right);
        }

        private static void AddNativeLookup(
            IDictionary<string, SdkIslandManifestEntry> assets,
            string lookup,
            SdkIslandManifestEntry entry)
        {
            if (!assets.TryAdd(lookup, entry) && !ReferenceEquals(assets[lookup], entry))
            {
                throw new InvalidDataException($"The private MCP SDK island manifest has ambiguous native asset '{lookup}'.");
            }
        }

        private static string ComputeSha256(byte[] content)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            // Convert.ToHexString produces uppercase hex; comparisons against manifest hashes
            // ignore case.
            return Convert.ToHexString(sha256.ComputeHash(content));
        }

        private static string ComputeSha256(string path)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return Convert.ToHexString(sha256.ComputeHash(stream));
        }
    }

    /// <summary>
    /// One verified manifest line. Sha256 is stored in uppercase, and VerifiedContent holds the
    /// hashed bytes for managed entries only.
    /// </summary>
    private sealed class SdkIslandManifestEntry
    {
        internal SdkIslandManifestEntry(
            string targetPath,
            string kind,
            string identity,
            string version,
            string sha256,
            string fullPath,
            AssemblyName assemblyIdentity,
            byte[]? verifiedContent)
        {
            TargetPath = targetPath;
            Kind = kind;
            Identity = identity;
            Version = version;
            Sha256 = sha256;
            FullPath = fullPath;
            AssemblyIdentity = assemblyIdentity;
            VerifiedContent = verifiedContent;
        }

        internal string TargetPath { get; }
        internal string Kind { get; }
        internal string Identity { get; }
        internal string Version { get; }
        internal string Sha256 { get; }
        internal string FullPath { get; }
        internal AssemblyName AssemblyIdentity { get; }
        internal byte[]? VerifiedContent { get; }

        /// <summary>
        /// Rehashes the file on disk and throws if it no longer matches the manifest hash.
        /// </summary>
        internal void VerifyFileHash()
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            using var stream = new FileStream(FullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            var actual = Convert.ToHexString(sha256.ComputeHash(stream));
            if (!string.Equals(actual, Sha256, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(
                    $"Manifest-owned MCP SDK island asset failed SHA256 validation: {TargetPath}");
            }
        }
    }
}
