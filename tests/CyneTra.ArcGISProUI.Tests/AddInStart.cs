using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// Does what the start (015/example) does: loads the add-in from its Config.daml, opens a project
/// and clicks controls by DAML id. A timer plays the user: each window a control opens is noted
/// and closed, so the click returns.
/// </summary>
internal static class AddInStart
{
    internal const string Prefix = "CyneTra_ArcGISProUI_";
    private static bool _loaded;

    internal static void Load()
    {
        if (_loaded) return;
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        Closing(() => FrameworkApplication.LoadAddIn(Path.Combine(folder, "Config.daml"), typeof(Bootstrapper).Assembly));
        // The engines load from <AppHome>\Bin, the install folder; here the engine stand-ins beside the tests.
        AppService.GetInstance().SetAppHome(folder.TrimEnd('/', '\\'));
        AppService.GetInstance().LoadDlls();
        _loaded = true;
    }

    private static string _project;

    /// <summary>
    /// A new project folder with its .aprx, opened as the host opens it; once per run, as closing a
    /// project needs WPF dispatcher calls that Mono's WindowsBase lacks.
    /// </summary>
    internal static string OpenProject()
    {
        Load();
        if (_project != null) return _project;
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-addin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string aprx = Path.Combine(folder, "Site.aprx");
        File.WriteAllText(aprx, "");
        Closing(() => Project.OpenAsync(aprx).GetAwaiter().GetResult());
        return _project = folder;
    }

    /// <summary>Clicks the control as on the ribbon; null when it is disabled, else the windows it opened.</summary>
    internal static List<string> Click(string id, Func<Form, bool> answer = null)
    {
        IPlugInWrapper control = FrameworkApplication.GetPlugInWrapper(Prefix + id)
            ?? throw new InvalidOperationException(id + " is not declared in Config.daml.");
        if (!control.CanExecute(null)) return null;
        return Closing(() => control.Execute(null), answer);
    }

    /// <summary>The messages the add-in shows from now on (its message pane is WPF, which does not run here).</summary>
    internal static List<string> Listen()
    {
        var shown = new List<string>();
        ((Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null))
            .GetEvent<CyneTra.Core.Events.OnMsgEvent>().Subscribe(message => { lock (shown) shown.Add(message.Description); });
        return shown;
    }

    /// <summary>The control's own object, which the host keeps behind the control's wrapper.</summary>
    internal static T PlugIn<T>(string id)
    {
        IPlugInWrapper control = FrameworkApplication.GetPlugInWrapper(Prefix + id);
        return (T)control.GetType().GetProperty("PlugIn").GetValue(control);
    }

    /// <summary>Keeps the UI thread's messages flowing until the condition holds (false after 10 s).</summary>
    internal static bool Until(Func<bool> condition)
    {
        using var ui = UiThread.Own();
        for (var wait = System.Diagnostics.Stopwatch.StartNew(); wait.ElapsedMilliseconds < 10000; System.Threading.Thread.Sleep(10))
        {
            if (condition()) return true;
            System.Windows.Forms.Application.DoEvents();
        }
        return false;
    }

    /// <summary>
    /// Runs the action; every window open while it runs (and left open after) is noted and closed,
    /// but for those that the answer fills in and closes itself (it returns true for them).
    /// </summary>
    internal static List<string> Closing(Action action, Func<Form, bool> answer = null)
    {
        var seen = new List<string>();
        var before = new HashSet<Form>(System.Windows.Forms.Application.OpenForms.Cast<Form>());
        void CloseNew()
        {
            foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => !before.Contains(f)).ToArray())
            {
                seen.Add(form.GetType().Name + (form.Text.Length > 0 ? ": " + form.Text : ""));
                before.Add(form);
                if (answer?.Invoke(form) != true) form.Close();
            }
        }
        using var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) => CloseNew();
        using var ui = UiThread.Own();
        timer.Start();
        action();
        // A click may open its window after it returns (an async handler): wait for it a little.
        for (var settle = System.Diagnostics.Stopwatch.StartNew(); settle.ElapsedMilliseconds < 500;)
        {
            System.Windows.Forms.Application.DoEvents();
            CloseNew();
            System.Threading.Thread.Sleep(20);
        }
        return seen;
    }
}
