// Stand-in for System.Runtime.Loader.AssemblyLoadContext (.NET Core), which .NET Framework 4.8 and
// Mono lack; only the members that CyneTra.Mcp and CyneTra.Mcp.Sdk call.
// net48 keeps every assembly in the one AppDomain, so a context here is a scope over it: the bytes it
// loads go into the AppDomain (an identity the AppDomain already holds is shared, since it binds each
// identity once), a reference that the AppDomain cannot bind is handed to the Load of the contexts
// that are alive, and Unload retires the context (an AppDomain cannot drop single assemblies).
// The platform list that .NET's host hands its runtime is, on net48, the framework directory.
using System.Reflection;
using System.Runtime.InteropServices;

namespace System.Runtime.Loader;

public class AssemblyLoadContext
{
    private const string TrustedPlatformAssemblies = "TRUSTED_PLATFORM_ASSEMBLIES";
    private static readonly object Sync = new();
    private static readonly List<AssemblyLoadContext> LiveContexts = [];
    private readonly HashSet<Assembly> _assemblies = [];

    static AssemblyLoadContext()
    {
        if (AppDomain.CurrentDomain.GetData(TrustedPlatformAssemblies) is null)
        {
            var frameworkDirectory = RuntimeEnvironment.GetRuntimeDirectory();
            AppDomain.CurrentDomain.SetData(
                TrustedPlatformAssemblies,
                string.Join(
                    Path.PathSeparator.ToString(),
                    Directory.EnumerateFiles(frameworkDirectory, "*.dll", SearchOption.AllDirectories)));
        }

        AppDomain.CurrentDomain.AssemblyResolve += ResolveThroughContexts;
    }

    protected AssemblyLoadContext(string? name, bool isCollectible = false)
    {
        Name = name;
        IsCollectible = isCollectible;
        lock (Sync)
        {
            LiveContexts.Add(this);
        }
    }

    private AssemblyLoadContext()
    {
        Name = nameof(Default);
    }

    public static AssemblyLoadContext Default { get; } = new();

    public string? Name { get; }

    public bool IsCollectible { get; }

    public static AssemblyLoadContext? GetLoadContext(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        lock (Sync)
        {
            return LiveContexts.FirstOrDefault(context => context._assemblies.Contains(assembly)) ?? Default;
        }
    }

    public Assembly LoadFromAssemblyName(AssemblyName assemblyName)
    {
        ArgumentNullException.ThrowIfNull(assemblyName);
        return (ReferenceEquals(this, Default) ? null : Load(assemblyName)) ?? Assembly.Load(assemblyName);
    }

    public Assembly LoadFromStream(Stream assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        using var buffer = new MemoryStream();
        assembly.CopyTo(buffer);
        var bytes = buffer.ToArray();
        var identity = AssemblyNameOf(bytes);
        // The check and the load are one step, so two contexts loading the same bytes at once
        // still get one copy.
        lock (Sync)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(candidate => string.Equals(candidate.FullName, identity, StringComparison.Ordinal));
            if (loaded is not null)
            {
                return loaded;
            }

            loaded = Assembly.Load(bytes);
            _assemblies.Add(loaded);
            return loaded;
        }
    }

    public void Unload()
    {
        if (!IsCollectible)
        {
            throw new InvalidOperationException("Cannot unload a non-collectible AssemblyLoadContext.");
        }

        lock (Sync)
        {
            LiveContexts.Remove(this);
            _assemblies.Clear();
        }
    }

    protected virtual Assembly? Load(AssemblyName assemblyName) => null;

    protected virtual IntPtr LoadUnmanagedDll(string unmanagedDllName) => IntPtr.Zero;

    protected IntPtr LoadUnmanagedDllFromPath(string unmanagedDllPath)
    {
        var handle = Environment.OSVersion.Platform == PlatformID.Win32NT
            ? LoadLibrary(unmanagedDllPath)
            : dlopen(unmanagedDllPath, 2 /* RTLD_NOW */);
        return handle != IntPtr.Zero
            ? handle
            : throw new DllNotFoundException($"Unable to load native library '{unmanagedDllPath}'.");
    }

    /// <summary>
    /// The identity that the bytes declare, read without loading them into the AppDomain.
    /// </summary>
    private static string AssemblyNameOf(byte[] bytes)
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, bytes);
            return AssemblyName.GetAssemblyName(path).FullName;
        }
        finally
        {
            File.Delete(path);
        }
    }

    private static Assembly? ResolveThroughContexts(object? sender, ResolveEventArgs args)
    {
        AssemblyLoadContext[] contexts;
        lock (Sync)
        {
            var requesting = args.RequestingAssembly is { } assembly
                ? LiveContexts.FirstOrDefault(context => context._assemblies.Contains(assembly))
                : null;
            contexts = requesting is not null ? [requesting] : [.. LiveContexts];
        }

        foreach (var context in contexts)
        {
            try
            {
                if (context.Load(new AssemblyName(args.Name)) is { } assembly)
                {
                    return assembly;
                }
            }
            catch (IOException)
            {
                // This context does not own the assembly; another one may.
            }
        }

        return null;
    }

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibrary(string path);

    [DllImport("libdl")]
    private static extern IntPtr dlopen(string path, int flags);
}
