/*
 * Checks that an analysis saved under one name for its kind is found under another. A risk
 * analysis saved for the water pipe type is listed by the secondary data registry under its own
 * name. The inspection and rehab launchers reopen what was saved for the active asset type. The
 * launcher tests drive the forms with AssetFormTests.Drive and read back the name each form
 * opened.
 */
using System;
using System.IO;
using System.Linq;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Jobs that save an analysis under one name of its kind and find it under another.</summary>
[Collection("AssetModule")]
public class AssetEnumNameTests
{
    [Fact]
    public void ARiskAnalysisSavedIsListedAsARiskDataset()
    {
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "asset-enum-names-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Water, AssetDataPath = folder };
        // Saved under the pipe type's number; the registry below is asked with the text names
        // water, Pipe and risk.
        Assert.True(AssetService.GetInstance().SaveRiskInfoToDB((int)WaterAssetType.Pipe, new RiskInfo { Name = "Risk2024" }));

        var registry = new AssetSecondaryDataService().GetSecondaryRegistry(new AssetSecondaryRegistryRequest("water", "Pipe", "risk"));

        Assert.True(registry.Ready, registry.Reason);
        Assert.Equal("Risk2024", Assert.Single(registry.Datasets).DatasetId);
    }

    [Fact]
    public void TheInspectionButtonReopensTheActivePipeInspection()
    {
        using var project = InspectionGraphFormTests.SewerSurvey();
        project.Service.AssetRegInfo.SewerActiveAssetType = (int)SewerAssetType.Pipe;
        Assert.True(project.Service.SavePipeInspectionInfoToDB(new PipeInspectionInfo { Name = "Survey", Inspections = new() }));

        string opened = null;
        // Called with -1, the manager opens on the inspection just saved for the active pipe type,
        // as the assertion below shows.
        AssetFormTests.Drive(() => AssetModule.LuanchInspectionManager(-1), forms =>
        {
            var form = forms.OfType<frmPipeInspection>().SingleOrDefault();
            if (form == null) return false;
            opened = form.InspectionInfoName;
            form.BeginInvoke(new Action(form.Close));
            return true;
        });

        Assert.Equal("Survey", opened);
    }

    [Fact]
    public void TheRehabButtonReopensTheActiveDecisionTree()
    {
        using var project = new RiskProject();
        Assert.True(project.Service.SaveRehabInfoToDB(RiskProject.PipeType, RiskProject.LargePipesReplaced("RR")));

        string opened = null;
        AssetFormTests.Drive(AssetModule.LaunchRehabDecisionTree, forms =>
        {
            var form = forms.OfType<Rehab.frmAssetDecisionTree>().SingleOrDefault();
            if (form == null) return false;
            opened = form.RehabName;
            // The name is read before the form is disposed, which ends the step.
            form.Dispose();
            return true;
        });

        Assert.Equal("RR", opened);
    }
}
