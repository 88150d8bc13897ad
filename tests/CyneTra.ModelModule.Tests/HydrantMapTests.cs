/*
 * Checks the hydrant fire-flow map. A Hydrants layer holds J2 and H9, and fire-flow zone North
 * holds a result for J2 only. The zone's Map button is driven through its create-map dialog, after
 * which the HydrantDisplay layer must hold just J2 with its available fire flow and be drawn by
 * that field.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>The hydrant fire flow map, made from a fire flow scenario's Map button.</summary>
public class HydrantMapTests
{
    [Fact]
    public void TheMapCopiesEachHydrantWithItsFireFlowResultsOntoTheDisplayLayer()
    {
        var project = WaterProject.Opened();
        var map = ModelToolTests.ShowLayers(project, new string[0], ("Hydrants", "J2", new[] { 100.0 }, new double[0]), ("Hydrants", "H9", new[] { 50.0 }, new double[0]));
        AssetService.GetInstance().SaveFireflowZoneInfo(new FireflowZoneInfo { Name = "North",
            FireflowOption = new FireflowOption { HydrantLayer = "Hydrants", HydrantIDFld = "ASSETID", DisplayField = FireflowDisplayField.AvailableFireflow },
            FireflowRecords = new List<FireflowRecord> { new FireflowRecord { AssetId = "J2", Demand = 500, FireAvailableFlow = 812.46f } } });

        // Opens zone North, presses Map through BeginInvoke, accepts the create-map dialog, and
        // waits until a progress form's completion task is done.
        Drive(() => ModelModule.RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.Fireflow, ID = "North" }),
            On("frmSystemSafety", f => f.BeginInvoke(new Action(() => Press(f, "btnMap")))), Click("frmCreateHydrantFFMap", "okButton"),
            forms => forms.OfType<CyneTra.AssetModule.frmCreateProgressStatus>().Any(p => p.Completion.IsCompleted));

        var display = map.FindLayers("HydrantDisplay", true).OfType<FeatureLayer>().Single();
        var rows = QueuedTask.Run(() =>
        {
            using var cursor = display.Search();
            var values = new List<(string, double)>();
            while (cursor.MoveNext()) values.Add(((string)cursor.Current["HydrantID"], Convert.ToDouble(cursor.Current["AvailableFireflow"])));
            return values;
        }).Result;
        // H9 has no fire-flow record and is left out; J2's 812.46 is expected as 812.5.
        Assert.Equal(new[] { ("J2", 812.5) }, rows);
        // The renderer's field matches the zone's DisplayField, AvailableFireflow.
        Assert.Equal("AvailableFireflow", ((ArcGIS.Core.CIM.CIMClassBreaksRenderer)display.GetRenderer()).Field);
    }
}
