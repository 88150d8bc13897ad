using System.Reflection;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Prism.Events;
using Prism.Unity;
using Unity;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>A project whose Base.inp holds the network, with the services and engines loaded.</summary>
sealed class WaterProject
{
    public const string Network = @"[TITLE]
Two pipes from a reservoir

[JUNCTIONS]
 J1  10    5
 J2  12    3

[RESERVOIRS]
 R1  60

[PIPES]
 P1  R1     J1     1000    300       100
 P2  J1     J2     500     200       100

[VALVES]

[TIMES]
 Duration           2:00
 Hydraulic Timestep 1:00
 Report Timestep    1:00

[OPTIONS]
 Units  LPS

[COORDINATES]
 J1  0    0
 J2  100  0
 R1  -100 0

[END]
";

    public const string SewerNetwork = @"[OPTIONS]
FLOW_UNITS  CFS
START_DATE  01/01/2020
START_TIME  00:00:00
END_DATE    01/01/2020
END_TIME    02:00:00
REPORT_STEP 01:00:00

[JUNCTIONS]
MH1  100  5  0  0  0

[OUTFALLS]
OF1  95  FREE  NO

[CONDUITS]
C1  MH1  OF1  400  0.013  0  0  0  0

[XSECTIONS]
C1  CIRCULAR  1  0  0  0  1

[COORDINATES]
MH1  0    0
OF1  100  0
";

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "cynetra-model-" + Guid.NewGuid().ToString("N"));
    public List<MsgInfo> Messages { get; } = new List<MsgInfo>();
    public string Text => string.Join("; ", Messages.Select(m => m.Description));

    public WaterProject(AssetCategory category = AssetCategory.Water, string network = Network)
    {
        Directory.CreateDirectory(Folder);
        var container = new UnityContainer();
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        new ServiceModule().RegisterTypes(new UnityContainerExtension(container));
        var events = container.Resolve<IEventAggregator>();
        events.GetEvent<OnMsgEvent>().Subscribe(m => { lock (Messages) Messages.Add(m); });
        ProjectService.GetInstance().SetProjectKey(Path.Combine(Folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(Folder + "\\Site");
        new AssetService(events).AssetRegInfo = new AssetRegInfo { AssetCategory = category, AssetDataPath = Folder };
        new ModelService(events);
        var app = AppService.GetInstance();
        app.SetAppHome(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
        Assert.True(File.Exists(Path.Combine(app.GetAppHome(), "Bin", "TwinWater.dll")), "Build the engine stand-ins first: stubs/TwinEngines/build.sh");
        Assert.True(app.HasEngineDllLoaded() || app.LoadDlls());
        File.WriteAllText(Path.Combine(Folder, "Base.inp"), network);
    }

    public WaterModelInfo Model => ModelService.GetInstance().ModelInfo;

    /// <summary>The project with its network read into the twin and saved.</summary>
    public static WaterProject Opened(AssetCategory category = AssetCategory.Water, string network = Network)
    {
        var project = new WaterProject(category, network);
        string error = "";
        if (category == AssetCategory.Water) Assert.True(ModelService.GetInstance().OpenEPANET(Path.Combine(project.Folder, "Base.inp")), project.Text);
        else ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(Path.Combine(project.Folder, "Base.inp"), ref error);
        // The twin as an import leaves it: its run file saved beside the input.
        AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: false);
        return project;
    }

    /// <summary>Signs a user in with a water licence checked out, as the sign-in leaves it; disposing signs out.</summary>
    public static IDisposable SignIn()
    {
        var app = AppService.GetInstance().AppInfo;
        app.LoginUser = new CyneTra.Core.License.User();
        app.LoginUser.LicenseCheckOutDetails.Add(new() { ProductId = CyneTra.Core.License.ProductType.Water, ExpirationDateTime = DateTime.Now.AddHours(1) });
        return new SignedIn(app);
    }

    sealed class SignedIn(AppInfo app) : IDisposable
    {
        public void Dispose() => app.LoginUser = null;
    }

    /// <summary>Waits, pumping the UI, until a message that starts with the text has come.</summary>
    public bool WaitFor(string text, int ms = 20000)
    {
        using var ui = UiThread.Own();
        for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
        {
            lock (Messages) if (Messages.Any(m => m.Description.StartsWith(text))) return true;
            System.Windows.Forms.Application.DoEvents();
        }
        return false;
    }
}

/// <summary>
/// Plays the user at the dialogs a call opens: each step gets the forms open at that moment, runs
/// on the thread that shows them and returns true once it has done its part. A dialog left open
/// when the steps run out of time is closed, so no test leaves the host hanging.
/// </summary>
static class Dialogs
{
    public static void Drive(Action call, params Func<Form[], bool>[] steps)
    {
        int next = 0;
        Exception? failure = clicked = null;
        var player = Task.Run(async () =>
        {
            try
            {
                for (int tries = 0; next < steps.Length && tries < 600; tries++)
                {
                    await Task.Delay(50);
                    Form[] forms;
                    try { forms = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToArray(); } catch (InvalidOperationException) { continue; }
                    Form? top = forms.LastOrDefault(f => f.IsHandleCreated && f.Visible);
                    if (top != null && (bool)top.Invoke(new Func<bool>(() => steps[next](forms)))) next++;
                }
            }
            catch (Exception e) { failure = e; }
            finally
            {
                // A dialog may still be on its way (an awaited form shows after its load): close what is open until none is.
                for (int round = 0; round < 25; round++)
                {
                    await Task.Delay(200);
                    Form[] open;
                    try { open = System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.IsHandleCreated).Reverse().ToArray(); } catch (InvalidOperationException) { continue; }
                    if (open.Length == 0) break;
                    foreach (Form f in open) f.BeginInvoke(new Action(f.Close));
                }
            }
        });
        using var ui = UiThread.Own();
        call();
        while (!player.IsCompleted) { System.Windows.Forms.Application.DoEvents(); Thread.Sleep(10); }
        failure ??= clicked;
        if (failure != null) throw new Xunit.Sdk.XunitException($"Dialog step {next + 1} failed: {failure}");
        Assert.True(steps.Length == next, $"Dialog step {next + 1} of {steps.Length} was not reached.");
    }

    /// <summary>A step on the open form of the type named, once <paramref name="ready"/> holds for it.</summary>
    public static Func<Form[], bool> On(string form, Action<Form> act, Func<Form, bool>? ready = null) => forms =>
    {
        Form? f = forms.LastOrDefault(x => x.GetType().Name == form && x.Visible);
        if (f == null || (ready != null && !ready(f))) return false;
        act(f);
        return true;
    };

    static Exception? clicked;

    /// <summary>
    /// Edits the form, then clicks its button (OK unless named) once the step has returned, as
    /// the click may open a dialog of its own.
    /// </summary>
    public static Func<Form[], bool> Click(string form, string button = "btnOK", Action<Form>? edit = null, Func<Form, bool>? ready = null) =>
        On(form, f =>
        {
            edit?.Invoke(f);
            f.BeginInvoke(new Action(() => { try { Press(f, button); } catch (Exception e) { clicked ??= e; } }));
        }, ready);

    /// <summary>Answers the open message box with the button of the given text.</summary>
    public static Func<Form[], bool> Answer(string button) => forms =>
    {
        Button? b = forms.SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(x => x.Text.Replace("&", "") == button);
        b?.PerformClick();
        return b != null;
    };

    /// <summary>Runs the button's click handler, which may stand in a base form.</summary>
    public static void Press(Form form, string button)
    {
        var type = form.GetType();
        while (type.GetMethod(button + "_Click", BindingFlags.NonPublic | BindingFlags.Instance) == null) type = type.BaseType!;
        type.GetMethod(button + "_Click", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object?[] { null, EventArgs.Empty });
    }

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)!.GetValue(owner)!;

    public static void SetText(Form form, string control, string text) => Field<System.Windows.Forms.Control>(form, control).Text = text;

    /// <summary>Adds a row to the form's bound list (Mono's grid can't take a row added under it while shown).</summary>
    public static T AddRow<T>(Form form, T row)
    {
        var rows = Field<System.ComponentModel.BindingList<T>>(form, "m_pRows");
        rows.RaiseListChangedEvents = false;
        rows.Add(row);
        return row;
    }
}
