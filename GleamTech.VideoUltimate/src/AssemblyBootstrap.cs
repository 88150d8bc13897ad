/*
 * Hooks the default load context's Resolving event once per AppDomain. When the runtime cannot
 * find the resolver assembly named in the class attribute, the handler loads it from a manifest
 * resource embedded in this assembly and caches it. Initialize attaches the handler first and then
 * calls Register, whose reference to the resolver type is what triggers that resolve. Both steps
 * log through Trace and rethrow on failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;

[global::AssemblyBootstrap.Parameters("56619f5923cb6e21|138a57898ba76420|1.0|GleamTech.AssemblyResolver, Version=4.1.0.0, Culture=neutral, PublicKeyToken=a05198837413a6d8")]
public static class AssemblyBootstrap
{
    private static readonly Object ResolverLock = new Object();
    private static readonly Type ThisType = typeof(AssemblyBootstrap);
    private static readonly Assembly ThisAssembly = ThisType.Assembly;
    /// <summary>
    /// The attribute's pipe-separated string supplies four fields: index 0 is the resource name, 1
    /// and 2 are passed to Register, and 3 is the full assembly name the resolve handler must
    /// match. Indexing throws if the string has fewer parts.
    /// </summary>
    private static readonly ParametersAttribute Parameters = (ParametersAttribute)ThisType.GetCustomAttributes(typeof(ParametersAttribute), false)[0];
    private static Assembly resolverAssembly;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class ParametersAttribute : Attribute
    {
        private readonly string[] valueArray;

        public ParametersAttribute(string values)
        {
            valueArray = values.Split('|');
        }

        public string this[int index]
        {
            get { return valueArray[index]; }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize()
    {
        try
        {
            AppDomain appDomain = AppDomain.CurrentDomain;
            // Locking the AppDomain and checking the "AssemblyBootstrap" data slot means the
            // handler is subscribed only once, even if several copies of this class call
            // Initialize.
            lock (appDomain)
            {
                if (appDomain.GetData("AssemblyBootstrap") == null)
                {
                    AssemblyLoadContext.Default.Resolving += OnAssemblyResolve;
                    appDomain.SetData("AssemblyBootstrap", true);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError(String.Format("Could not initialize assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, ex), "Error");
            throw;
        }

        try
        {
            Register();
        }
        catch (Exception ex)
        {
            Trace.TraceError(String.Format("Could not register merged assembly with assembly resolver:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, ex), "Error");
            throw;
        }
    }

    /// <summary>
    /// NoInlining keeps the resolver type reference inside Register, so it is resolved only when
    /// Register runs, after Initialize has attached the handler.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void Register()
    {
        GleamTech.AssemblyResolver.AssemblyResolver.Register
            (ThisAssembly, Parameters[1], Parameters[2]);
    }

    static Assembly OnAssemblyResolve(AssemblyLoadContext assemblyLoadContext, AssemblyName assemblyName)
    {
        try
        {
            lock (ResolverLock)
            {
                var resolveEventArgs = new ResolveEventArgs(assemblyName.ToString());

                // Any other requested name, including a different version of the same assembly,
                // returns null so other handlers can try.
                if (!resolveEventArgs.Name.Equals(Parameters[3], StringComparison.OrdinalIgnoreCase))
                    return null;

                // Caching under ResolverLock means that, once a load succeeds, the resource is not
                // loaded into the context again.
                if (resolverAssembly != null)
                    return resolverAssembly;

                using (var resourceStream = GetAssemblyResourceStream(ThisAssembly, Parameters[0]))
                {
                    if (resourceStream == null)
                        throw new ArgumentNullException("resourceStream");

                    resolverAssembly = assemblyLoadContext.LoadFromStream(resourceStream);

                    return resolverAssembly;
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and turned into null rather than thrown, so the runtime reports
            // its own load failure to whatever code triggered the resolve.
            Trace.TraceError(String.Format("Could not load assembly resolver for merged assembly:\nAssembly Name: {0}\nException:\n{1}", ThisAssembly.FullName, ex), "Error");

            return null;
        }
    }

    /// <summary>
    /// Throws with both the resource and assembly names instead of returning null.
    /// </summary>
    private static Stream GetAssemblyResourceStream(Assembly assembly, String resourceName)
    {
        var stream = assembly.GetManifestResourceStream(resourceName);

        if (stream == null)
            throw new Exception(String.Format("Resource \"{0}\" is not found in assembly \"{1}\"", resourceName, assembly.FullName));

        return stream;
    }
}
