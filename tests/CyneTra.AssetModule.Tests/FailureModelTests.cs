/*
 * Opens the failure model builder and the manhole score window through their module entries and
 * checks what they store. The builder test adds a breaks layer with two P1 breaks to a
 * RiskProject's map. It then steps the wizard through an installation year field and a Diameter
 * attribute. Afterwards it reads back the failure prediction settings, the labelled model rows and
 * the written model.csv. The manhole tests save or build inspections with structural defects, then
 * check the defect length, the scores in the grid and the JSON report. Dispose disposes every open
 * form from the module's assembly between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Xunit;
using FieldDescription = ArcGIS.Core.Data.DDL.FieldDescription;

namespace CyneTra.AssetModule.Tests;

/// <summary>The failure model builder and the manhole score window as their entries open them.</summary>
[Collection("Risk")]
public sealed class FailureModelTests : IDisposable
{
    public void Dispose()
    {
        // ToArray copies the forms first, since disposing one removes it from OpenForms during the
        // loop.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// Searches child controls at any depth; Single throws when the name is missing or repeated, so
    /// a renamed control fails the test at once.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    [Fact]
    public void TheFailureModelBuilderLabelsEachPipeFromItsBreaksAndStoresTheModelInput()
    {
        using var project = new RiskProject();
        // Points the project key at the RiskProject folder, the same folder the breaks geodatabase
        // is created in.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(project.Folder, "Risk.aprx"));
        // Two breaks on P1, in 2001 and 2010.
        using (var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(project.Folder, "breaks.gdb")))))
        {
            var builder = new SchemaBuilder(gdb);
            // The layer the wizard reads breaks from, with an asset ID and a break year for each
            // point.
            builder.Create(new FeatureClassDescription("wMainBreaks", new[] { FieldDescription.CreateStringField("FacilityID", 20), new FieldDescription("LEAK_YEAR", FieldType.Integer) },
                new ShapeDescription(GeometryType.Point, SpatialReferences.WebMercator)));
            Assert.True(builder.Build());
            var breaks = gdb.OpenDataset<FeatureClass>("wMainBreaks");
            foreach (int year in new[] { 2001, 2010 })
            {
                using var row = breaks.CreateRowBuffer();
                row["FacilityID"] = "P1";
                row["LEAK_YEAR"] = year;
                row["SHAPE"] = MapPointBuilderEx.CreateMapPoint(50, 0, SpatialReferences.WebMercator);
                breaks.CreateRow(row).Dispose();
            }
            // Added to the active map so that the wizard can offer it as the failure layer.
            LayerFactory.Instance.CreateFeatureLayer(breaks, MapView.Active.Map, 0, "wMainBreaks");
        }
        // Finds a wizard navigation button by its caption among the grandchildren of the wizd
        // control.
        Button Wizard(Form form, string text) => form.Controls.Find("wizd", true).Single().Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).Single(b => b.Text == text);

        AssetFormTests.Drive(AssetModule.FailureModelBuilder,
            forms =>
            {
                var form = forms.OfType<frmAssetFailureModelBuilder>().SingleOrDefault();
                if (form == null) return false;
                // The installation year field is set by its text rather than by picking an item.
                Find<ComboBox>(form, "cmbInstallationYearFld").Text = "InstallYear";
                Wizard(form, "Next >").PerformClick();
                var fields = Find<CheckedListBox>(form, "lstAttributeFld");
                // Checks the first attribute whose text starts with Diameter; FindIndex gives -1
                // if none does, and SetItemChecked then throws.
                fields.SetItemChecked(fields.Items.Cast<object>().ToList().FindIndex(i => i.ToString().StartsWith("Diameter")), true);
                Wizard(form, "Next >").PerformClick();
                return true;
            },
            forms =>
            {
                var form = forms.OfType<frmAssetFailureModelBuilder>().Single();
                // Retried until the completion page allows finishing; then the last page is passed
                // and Finish is pressed.
                if (!Find<DevExpress.XtraWizard.CompletionWizardPage>(form, "completionWizardPage1").AllowFinish) return false;
                Wizard(form, "Next >").PerformClick();
                Wizard(form, "Finish").PerformClick();
                return true;
            });

        var info = project.Service.AssetRegInfo.FailurePredictionInfo;
        Assert.Equal(("wMainBreaks", "FacilityID", "LEAK_YEAR", "InstallYear"), (info.FailureLayer, info.FailureLayerAssetIDField, info.FailureYearField, info.InstallationYearField));
        // Exactly one attribute feature, Diameter, is stored, with ML field index 1.
        Assert.Equal(("Diameter", 1), (Assert.Single(info.AttributeFeatures).FieldName, info.AttributeFeatures[0].MLFieldIndex));
        // P1 gives one labelled row a break, aged at its year; P2 and P3 one unlabelled row each.
        var rows = project.Service.GetFailurePredictionModelData();
        // The two P1 ages differ by 9, the gap between the 2001 and 2010 breaks; sorting by ID and
        // then age fixes the order compared.
        Assert.Equal(new[] { ("P1", true, 46f, 100f), ("P1", true, 55f, 100f), ("P2", false, 30f, 300f), ("P3", false, 5f, 600f) },
            rows.Select(r => (r.AssetId, r.Label, r.AssetAge, r.Feature1)).OrderBy(r => r.AssetId).ThenBy(r => r.AssetAge));
        Assert.True(File.Exists(Path.Combine(project.Service.GetAssetDataPath(true), "model.csv")));
    }

    [Fact]
    public void AManholeDefectLengthSumsTheEntriesOfTheDefectCode()
    {
        var inspection = new ManholeInspection();
        // Two entries with different codes; only the B entry counts toward B's length, so the
        // result is one buffer of 0.5.
        inspection.Conditions.Add(new ManholeCondition { MACP_Code = "B", MH_Component_ID = "F" });
        inspection.Conditions.Add(new ManholeCondition { MACP_Code = "C", MH_Component_ID = "F" });
        // Point entries, each adding the buffer.
        Assert.Equal(0.5, inspection.GetDefectLength("B", 0.5));
    }

    [Fact]
    public void TheManholeScoreWindowScoresAStoredInspectionAndWritesItsReport()
    {
        // Starts the bootstrapper only when no asset service exists yet, so it is not started
        // twice in one run.
        if (AssetService.GetInstance() == null) TestBootstrapper.Start();
        var service = AssetService.GetInstance();
        // A sewer registry with a fresh temp data path, so the report checked below can only come
        // from this test.
        service.AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Sewer, AssetDataPath = Path.Combine(Path.GetTempPath(), "cynetra-score-" + Guid.NewGuid().ToString("N")) };
        var inspection = new ManholeInspection { InspectionID = 1, AssetId = "MH1", Inspection_Date = new DateTime(2024, 5, 1) };
        // A break (4) and a circumferential crack (1), both structural.
        inspection.Conditions.Add(new ManholeCondition { MACP_Code = "B" });
        inspection.Conditions.Add(new ManholeCondition { MACP_Code = "C" });
        // Saved under Survey1, the name the score window is opened with below.
        Assert.True(service.SaveManholeInspectionInfoToDB(new ManholeInspectionInfo { Name = "Survey1", Inspections = new List<ManholeInspection> { inspection } }));

        AssetFormTests.Drive(() => AssetModule.ShowManholeScore("Survey1"), forms =>
        {
            var form = forms.OfType<frmManholeScore>().SingleOrDefault();
            if (form == null) return false;
            // Single fails unless the window has exactly one top-level grid and one toolbar.
            var grid = form.Controls.OfType<DevExpress.XtraGrid.GridControl>().Single();
            // The grid, column headers included, lies below the toolbar.
            Assert.True(grid.Top >= form.Controls.OfType<ToolStrip>().Single().Bottom);
            var score = Assert.Single((List<ManholeScoreResult>)grid.DataSource);
            // The peak of 4 comes from the break, the total of 5 is 4 plus the crack's 1, and the
            // OM peak is 0 because both defects are structural.
            Assert.Equal(("MH1", 4d, 5d, 4d, 0d), (score.ManholeID, score.PeakScore, score.TotalScore, score.StructuralPeakScore, score.OMPeakScore));
            return true;
        });

        // The report is written for the next opening.
        Assert.True(File.Exists(Path.Combine(service.GetAssetDataPath(0, true), "ManholeScore", "Survey1.json")));
        // Cleared so that later tests do not see this sewer registry.
        service.AssetRegInfo = null;
    }
}
