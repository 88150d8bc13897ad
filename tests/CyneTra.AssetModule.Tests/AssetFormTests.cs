using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The rehab, defect code and PFI forms as the module's commands open them.</summary>
[Collection("Risk")]
public sealed class AssetFormTests : IDisposable
{
    public void Dispose()
    {
        // The modeless editors and the rehab report stay open after a test.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    private static T Open<T>() where T : Form => System.Windows.Forms.Application.OpenForms.OfType<T>().Single();

    [Fact]
    public void TheDecisionTreeIsRunOnTheAssetsAndSavedWithItsPlans()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRehabInfoToDB(RiskProject.PipeType, RiskProject.LargePipesReplaced("RR")));

        // The run waits on this thread's message loop, so its awaits must resume through it.
        var context = System.Threading.SynchronizationContext.Current;
        using var ui = UiThread.Own();
        try
        {
            AssetModule.EditRehabInfo("RR");
            var form = Open<Rehab.frmAssetDecisionTree>();
            Find<Button>(form, "btnRun").PerformClick();
            Find<Button>(form, "btnSave").PerformClick();
        }
        finally { System.Threading.SynchronizationContext.SetSynchronizationContext(context); }

        var plans = project.Service.GetRehabInfo(RiskProject.PipeType, "RR").RehabPlans.ToDictionary(p => p.AssetId);
        Assert.Equal("No Action", plans["P1"].Action);
        Assert.Equal("Replace", plans["P2"].Action);
        Assert.Equal("Replace", plans["P3"].Action);
    }

    [Fact]
    public void TheRehabCostTableIsEditedAndSavedForTheActiveAssetType()
    {
        using var project = new RiskProject();

        AssetModule.LuanchRehabCost();
        var form = Open<frmAssetRehabCost>();
        var costs = (BindingList<RehabCost>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource;
        costs.Add(new RehabCost { Name = "Slip lining", Diameter = 300, CostEach = 125 });
        Find<Button>(form, "btnSave").PerformClick();

        Assert.True(form.m_bOK);
        Assert.Equal(125, project.Service.GetRehabCosts(RiskProject.PipeType).Single(c => c.Name == "Slip lining").CostEach);
    }

    [Fact]
    public void ACustomDefectCodeStandardIsEditedAndSavedForSewerPipes()
    {
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-defects-" + Guid.NewGuid().ToString("N"));
        var service = AssetService.GetInstance();
        // The sewer pipe (conduit) is the active asset type.
        service.AssetRegInfo = new AssetRegInfo { AssetDataPath = folder, AssetCategory = AssetCategory.Sewer };
        int pipes = (int)SewerAssetType.Conduit;
        DefectCodeStandard standard = service.CreateCustomDefectCodeStandard(pipes, "City");

        AssetModule.LuanchDefectCode(standard.Id);
        var form = Open<frmDefectCode>();
        var codes = (BindingList<DefectCode>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource;
        codes.Add(new DefectCode { Code = "XR", Description = "Root intrusion" });
        Find<Button>(form, "btnSave").PerformClick();

        Assert.True(form.m_bOK);
        Assert.Equal(new[] { "XR" }, service.GetDefectCodeStandard(pipes, standard.Id).DefectCodes.Select(c => c.Code));
        service.AssetRegInfo = null;
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ThePfiShowsTheAttributesMostImportantFirst()
    {
        using var project = new RiskProject();
        File.WriteAllLines(Path.Combine(project.Service.GetAssetDataPath(true), "PFI.csv"),
            new[] { "Feature,Weight,ChangeInAUC,Confidence", "Diameter,0.2,-0.02,0.9", "Age,0.7,-0.11,0.9", "Material,0,-0.3,0.9" });

        HydraulicTests.RunModal(() => AssetModule.LaunchPFI(MLAppType.FailurePrediction), forms =>
        {
            var form = forms.OfType<frmAssetPFI>().SingleOrDefault();
            if (form == null) return false;
            // A zero weight leaves the attribute out.
            Assert.Equal(new[] { "Age", "Diameter" }, ((System.Collections.Generic.List<PFI>)Find<DevExpress.XtraGrid.GridControl>(form, "gridControl1").DataSource).Select(p => p.Feature));
            form.BeginInvoke(new Action(form.Close));
            return true;
        });
    }
}
