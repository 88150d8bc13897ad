/*
 * Covers three AssetModule paths that need no geodatabase. The About box must reject a product key
 * that the validator does not accept, and must leave AppInfo unchanged. The workspace live-select
 * helpers must switch to the live-select tool, hand back one pick per wait, and restore the
 * previous tool when selection ends. A saved sewer profile whose links are listed against their
 * flow direction must be laid out along the requested path, which the test checks by reading the
 * form's private profile data through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using CyneTra.Core.SWMM;
using Xunit;

namespace CyneTra.AssetModule.Tests;

[Collection("AssetModule")]
public class CoreTests
{
    private const string LiveSelectTool = "CyneTra_ArcGISProUI_ToolsAssetLiveSelect";

    [Fact]
    public void AboutBoxRefusesAKeyTheValidatorDoesNotAccept()
    {
        var appInfo = new AppInfo();
        using var frm = new frmAboutAquaTwin();
        Assert.True(frm.Init(appInfo));

        // Activation has to return false and must store nothing: the product stays invalid and
        // WaterProductKey stays empty.
        Assert.False(frm.ActivateProduct(ProductType.Water, "AAAAA-BBBBB-CCCCC-DDDDD"));
        Assert.False(appInfo.ProductValid(ProductType.Water));
        Assert.True(string.IsNullOrEmpty(appInfo.WaterProductKey));
    }

    [Fact]
    public async Task WorkspaceLiveSelectionHandsOnEachPickUntilItEnds()
    {
        TestBootstrapper.Start();
        await FrameworkApplication.SetCurrentToolAsync("esri_mapping_exploreTool");

        // Beginning the selection reports the tool that was active before (the explore tool) in
        // previousTool, so that it can be restored later.
        Assert.True(AssetModule.TryBeginWorkspaceLiveSelectAsset(AssetIDType.Junction, out string previousTool));
        Assert.Equal(LiveSelectTool, FrameworkApplication.CurrentTool);
        LiveSelectInfo info = AssetService.GetInstance().LiveSelectInfo;
        Assert.Equal(AssetIDType.Junction, info.AssetIDType);

        // The test fills in LiveSelectInfo the way a map pick would; setting Succeeded last
        // completes the pending wait with ReturnObject.
        info.ReturnObject = "J-1";
        info.ReturnType = 0;
        info.Succeeded = true;
        Assert.Equal("J-1", await AssetModule.WaitForWorkspaceLiveSelectionAsync());
        // GetSelectedAssetType returns the ReturnType of the last pick, and it returns -1 once the
        // selection has been reset.
        Assert.Equal(0, AssetModule.GetSelectedAssetType());

        // A second pick on the same tool after the first is cleared.
        AssetModule.ResetWorkspaceLiveAssetSelection();
        Assert.Equal(-1, AssetModule.GetSelectedAssetType());
        // The wait is started before the second pick is written, which shows a pending wait picks
        // up a later result on the same tool.
        Task<object> next = AssetModule.WaitForWorkspaceLiveSelectionAsync();
        info.ReturnObject = "J-2";
        info.Succeeded = true;
        Assert.Equal("J-2", await next);

        AssetModule.ResetWorkspaceLiveAssetSelection();
        // Ending the selection marks LiveSelectInfo as canceled and brings back the explore tool,
        // so any later wait returns null.
        AssetModule.EndWorkspaceLiveSelection(previousTool);
        Assert.True(info.Canceled);
        Assert.Null(await AssetModule.WaitForWorkspaceLiveSelectionAsync());
        Assert.Equal("esri_mapping_exploreTool", FrameworkApplication.CurrentTool);
    }

    /// <summary>
    /// A saved sewer profile whose link list runs upstream (C2 then C1, against both links'
    /// direction) opens laid out from J3 to J1, each link's offset taken at its own end.
    /// </summary>
    [Fact]
    public async Task SavedProfileRunningUpstreamIsLaidOutAlongThePath()
    {
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-profile-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Sewer, AssetDataPath = folder };
        var model = new SWMMModelInfo();
        // Each junction's Elevation serves as its invert, and adding DepthMax gives its ground
        // level: 10 + 3 = 13 at J1.
        model.Junctions.Add(new Junction { AssetId = "J1", X = 0, Y = 0, Elevation = 10, DepthMax = 3 });
        model.Junctions.Add(new Junction { AssetId = "J2", X = 100, Y = 0, Elevation = 9, DepthMax = 3 });
        model.Junctions.Add(new Junction { AssetId = "J3", X = 150, Y = 0, Elevation = 8, DepthMax = 3 });
        model.Conduits.Add(new Conduit { AssetId = "C1", FromNodeId = "J1", ToNodeId = "J2", Length = 100, InletOffset = 0.5 });
        model.Conduits.Add(new Conduit { AssetId = "C2", FromNodeId = "J2", ToNodeId = "J3", Length = 50 });
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().SWMMModelInfo = model;

        using var frm = new frmAssetSWMMGraphProfile();
        // The list runs C2 then C1 from J3 to J1, which is upstream against both links, so the
        // form has to reverse each link and take its offset at the end it reaches.
        Assert.True(await frm.InitAsync(new GraphInfo
        {
            GraphType = GraphType.Profile, AssetList = new() { "C2", "C1" }, StartNode = "J3", EndNode = "J1",
            NodeLabelFld = "ID", LinkLabelFld = "ID,Length"
        }));

        var data = (SWMMAssetProfileData)typeof(frmAssetSWMMGraphProfile)
            .GetField("m_pProfileData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);
        // Distances add up along the path: C2 (length 50) covers 0 to 50 from J3 to J2, and C1
        // (length 100) covers 50 to 150 from J2 to J1.
        Assert.Equal(new[] { "J3", "J2", "J1" }, data.NodePoints.Select(p => p.AssetId));
        Assert.Equal(new[] { 0.0, 50, 50, 150 }, data.LinkPoints.Select(p => p.Distance));
        // C1's InletOffset of 0.5 belongs to its from-node J1, so its far point is at 10 + 0.5 =
        // 10.5; all the other link ends have no offset and sit at their node's elevation.
        Assert.Equal(new[] { 8.0, 9, 9, 10.5 }, data.LinkPoints.Select(p => p.ConduitLowerElevation));
        Assert.Equal(13.0, data.NodePoints.Last().GroundElevation);
        // LinkLabelFld "ID,Length" gives one label line per field: the bare ID, then "Length: "
        // followed by the value.
        Assert.Equal("C1" + Environment.NewLine + "Length: 100", data.LinkLabelPoints.Last().Label);
    }
}
