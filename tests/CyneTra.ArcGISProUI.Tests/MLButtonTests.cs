using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.License;
using CyneTra.Core.ML;
using CyneTra.Core.Risk;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// The ML buttons of the asset ribbon (ML Application: Failure Prediction) run the ML tool that the
/// build puts beside the add-in, on the project's failure prediction data, for an asset user signed
/// in by the test's own call.
/// </summary>
[Collection("AddIn")]
public sealed class MLButtonTests : IDisposable
{
    private readonly string _data;

    public MLButtonTests()
    {
        AddInStart.OpenProject();
        AppService.GetInstance().AppInfo.LoginUser = new User { LicenseCheckOutDetails = { new() { ProductId = ProductType.Asset, ExpirationDateTime = DateTime.Now.AddHours(1) } } };
        AddInStart.Click("ButtonsAssetAbout");
        // What the failure model builder leaves: the diameter and material fields as features 1
        // and 21, the pipes' rows (a pipe fails past 40 years) and the model and testing files.
        var assets = AssetService.GetInstance();
        var info = new FailurePredictionInfo(true);
        info.AttributeFeatures.Add(new AttributeFeatureInfo { FieldName = "Diameter", MLFieldIndex = 1 });
        info.AttributeFeatures.Add(new AttributeFeatureInfo { FieldName = "Material", MLFieldIndex = 21, FieldType = 4 });
        assets.AssetRegInfo.FailurePredictionInfo = info;
        var rows = Enumerable.Range(0, 150).Select(i => new MLModelInput
        {
            ID = "R" + i, AssetId = "P" + i, AssetAge = 1 + i * 37 % 80, Label = 1 + i * 37 % 80 > 40,
            InstallYear = 2024 - (1 + i * 37 % 80), Feature1 = 100 + i % 4 * 50, Feature21 = new[] { "PVC", "DI", "CI" }[i % 3]
        }).ToList();
        Assert.True(assets.SaveFailurePredictionModelDataToDB(rows));
        _data = assets.GetAssetDataPath(true);
        Assert.True(assets.ProduceMLInputCSVFile(0.2, _data));
        foreach (string output in new[] { "FailPredictMLModel.zip", "BestModelMetrics.json", "PFI.csv" })
            File.Delete(Path.Combine(_data, output));
    }

    public void Dispose()
    {
        AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo = null;
        AppService.GetInstance().AppInfo.LoginUser = null;
        AddInStart.Click("ButtonsAssetAbout");
    }

    [Fact]
    public void RunAutoMLTrainsTheFailureModelOnTheProjectsData()
    {
        Assert.NotNull(AddInStart.Click("ButtonsAssetRunAutoML"));

        Assert.True(File.Exists(Path.Combine(_data, "FailPredictMLModel.zip")));
        Assert.Contains("\"ModelName\"", File.ReadAllText(Path.Combine(_data, "BestModelMetrics.json")));
    }

    [Fact]
    public void ContinuousLearningRetrainsTheModel()
    {
        AddInStart.Click("ButtonsAssetRunAutoML");
        string model = Path.Combine(_data, "FailPredictMLModel.zip");
        File.SetLastWriteTimeUtc(model, DateTime.UtcNow.AddDays(-1));

        Assert.NotNull(AddInStart.Click("ButtonsAssetContinousLeaning"));

        Assert.True(File.GetLastWriteTimeUtc(model) > DateTime.UtcNow.AddHours(-1));
    }

    /// <summary>Feature Importance opens its form; Calculate runs the tool and its table names the project's fields.</summary>
    [Fact]
    public void FeatureImportanceCalculatesAndShowsTheTableInItsForm()
    {
        List<PFI> shown = null;

        AddInStart.Click("ButtonsAssetPFI", form =>
        {
            if (form.Name != "frmAssetPFI") return false;
            ((Button)form.Controls.Find("btnCalculate", true).Single()).PerformClick();
            shown = (List<PFI>)((DevExpress.XtraGrid.GridControl)form.Controls.Find("gridControl1", true).Single()).DataSource;
            form.Close();
            return true;
        });

        Assert.Equal("AssetAge", shown.First().Feature);
        Assert.Contains(shown, row => row.Feature == "Material" && row.Recommendation == "Inspect Material");
    }
}
