/*
 * Opens a one-page fire flow summary report for a single asset record. It checks the asset
 * register settings and the record's values, optionally zooms the active map to the asset, exports
 * that map as a PNG into the project folder, then shows the report dialog modally over the given
 * parent form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Prism.Modularity;
using Conduit = CyneTra.Core.SWMM.Conduit;
using Node = CyneTra.Core.GraphTree.Node;
using ProjectService = CyneTra.Application.ProjectService;
using ServiceModule = CyneTra.Application.ServiceModule;


namespace CyneTra.AssetModule;

public partial class AssetModule : IModule
{
	private static List<IDisposable> m_pGraphics = null;
   private static Dictionary<string, IDisposable> m_pSWMMLinkages = null;
    private static IDisposable m_pVideoLocation = null;
	
	private static string m_sTargetSelectionLayer = "";

    public static bool SkipAssetRegister = false;
    
    /// <summary>
    /// Being async void, callers cannot await this. Each failed check returns, some silently and
    /// some after a warning, and no dialog is shown.
    /// </summary>
    public static async void OpenFireflowOnepageReport(FireflowRecord pRecord, FireflowOption pFFOption, Form pParent)
	{
		AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
		if (pRegInfo == null)
		{
			return;
		}

		string sAssetID = pRecord.AssetId;
		if (string.IsNullOrEmpty(sAssetID))
		{
			return;
		}

		// Default one-page settings are created when none exist, so the AutoZoom check below
		// always has an object to read.
		if (pRegInfo.OnePageInfo == null) pRegInfo.OnePageInfo = new OnePageInfo();
		if (pRecord.FireflowDemand <= 0)
		{
			ServiceModule.ShowMsg("Fire flow demand is empty.", MessageCategory.Warning);
			return;
		}

		// Only an exact zero stops here, unlike demand, where any value at or below zero stops.
		if (pRecord.ResPress == 0)
		{
			ServiceModule.ShowMsg("Residual pressure is empty.", MessageCategory.Warning);
			return;
		}
		string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();
		if (!Directory.Exists(sPrjLoc)) return;
		if (pRegInfo.OnePageInfo.AutoZoom) await DocWinProperty.Instance.ReadAssetData(0, sAssetID, true, true);
		// Every report writes its map image to the same Map.png path in the project folder.
		string sImageFile = Path.Combine(sPrjLoc, "Map.png");
		if (!await MappingTool.ExportActiveMapToPNGAsync(sImageFile, false, 730, 850))
		{
			ServiceModule.ShowMsg("Could not create map image.", MessageCategory.Warning);
			return;
		}
		frmSummaryReport frm = new frmSummaryReport();
		frm.m_sAssetID = sAssetID;
		frm.m_pDataSource = pRecord;
		// The option's minimum pressure is handed to the report through m_rValue.
		frm.m_rValue = pFFOption.MinPressure;
		// The dialog opens only when Init succeeds for the fire flow report type.
		if (frm.Init(SummaryReportType.Fireflow))
		{
			frm.ShowDialog(pParent);
		}
	}
}
