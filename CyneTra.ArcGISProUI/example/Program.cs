// Does the host's part for the add-in and no more, as ArcGIS Pro would: reads the add-in's
// Config.daml, creates and initializes its module, opens a project folder, and clicks the
// buttons and tools named by their DAML ids. The code behind each control is the add-in's own.
//
//   CyneTra.ArcGISProUI.Example <project folder> [DAML id ...]
using System.Reflection;

using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;

namespace CyneTra.ArcGISProUI.Example;

internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: CyneTra.ArcGISProUI.Example <project folder> [DAML id ...]");
            return 2;
        }

        string folder = AppDomain.CurrentDomain.BaseDirectory;
        Assembly addIn = Assembly.LoadFrom(Path.Combine(folder, "CyneTra.ArcGISProUI.dll"));
        FrameworkApplication.LoadAddIn(Path.Combine(folder, "Config.daml"), addIn);
        Project.OpenAsync(args[0]).GetAwaiter().GetResult();

        int failed = 0;
        foreach (string id in args.Skip(1))
        {
            IPlugInWrapper? control = FrameworkApplication.GetPlugInWrapper(id);
            if (control is null)
            {
                Console.Error.WriteLine($"{id} is not declared in Config.daml.");
                failed++;
                continue;
            }
            // As on the ribbon: a control that is not enabled cannot be clicked.
            if (!control.CanExecute(null))
            {
                Console.Error.WriteLine($"{id} is disabled.");
                failed++;
                continue;
            }
            try
            {
                control.Execute(null);
                Console.WriteLine($"{id}: done.");
            }
            catch (Exception error)
            {
                Console.Error.WriteLine($"{id}: {error}");
                failed++;
            }
        }

        FrameworkApplication.UnloadAddIns();
        return failed == 0 ? 0 : 1;
    }
}
