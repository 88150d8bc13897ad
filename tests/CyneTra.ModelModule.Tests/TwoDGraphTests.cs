using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using Xunit;
using static CyneTra.ModelModule.Tests.Dialogs;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The 2D multiple graph, opened on the mesh cells selected in the map of a sewer run with 2D
/// results, is saved under the name given in its save dialog.
/// </summary>
public class TwoDGraphTests
{
    [Fact]
    public void TheGraphOfTheSelectedCellsIsSavedUnderTheNameGiven()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        string error = "";
        ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(Path.Combine(project.Folder, "Base.inp"), ref error);
        Assert.True(ModelModule.RunSWMMModel(3857, bSilenceRun: true).Result, project.Text);
        // The 2D results of two cells over the run's two periods: a header, then per period an
        // 8-byte time and nine values a cell, depth first.
        using (var w = new BinaryWriter(File.Create(Path.Combine(project.Folder, "Base.out2D"))))
        {
            w.Write(2); w.Write(2);
            foreach (float depth in new[] { 0.5f, 1.5f })
            {
                w.Write(0.0);
                for (int i = 0; i < 18; i++) w.Write(i % 9 == 0 ? depth : 0f);
            }
        }
        File.WriteAllText(Path.Combine(project.Folder, "Site.aprx"), "");
        ArcGIS.Desktop.Core.Project.OpenAsync(Path.Combine(project.Folder, "Site.aprx")).Wait();
        ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(MapFactory.Instance.CreateMap("Flood")).Wait();
        // The mesh layer as the flood map lays it: two triangles, cell 1 selected.
        static MeshRecord Cell(double x) => new MeshRecord { Points = new List<Vertix> { new(x, 0), new(x + 10, 0), new(x, 10) }, Z = 95 };
        Assert.True(TwoDModelUtl.CreateMeshAsync(new List<MeshRecord> { Cell(0), Cell(20) }).Result);
        QueuedTask.Run(() => TwoDModelUtl.GetMeshLayer().Select(new QueryFilter { WhereClause = "MeshID = 1" })).Wait();

        // As the ribbon's 2D Graph button calls it (the button stands behind the sewer licence condition).
        Drive(() => TwoDModelUtl.Launch2DGraph(null), Click("frmAsset2DGraphMultiple", "btnSave", ready: f => Field<CheckedListBox>(f, "lstAssets").Items.Count == 1),
            Click("frmCreateSavedGraph", "okButton", f => SetText(f, "txtName", "Flooded cell")));
        // The workspace and the mesh layer are put away, as later tests share the host and its map.
        CyneTra.AssetModule.GraphWorkspaceService.CloseWorkspace();
        QueuedTask.Run(() => MapView.Active.Map.RemoveLayer(TwoDModelUtl.GetMeshLayer())).Wait();

        var graph = Assert.Single(AssetService.GetInstance().GetGraphInfos());
        Assert.Equal(("Flooded cell", GraphType.Multiple2D, "Depth"), (graph.Name, graph.GraphType, graph.Parameter));
        Assert.Equal(1, Assert.Single(graph.MeshList).ID);
    }
}
