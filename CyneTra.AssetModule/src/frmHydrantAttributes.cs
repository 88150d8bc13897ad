/*
 * Shows the hydrant records of a UDF asset model in a DevExpress grid, lets the user edit them,
 * and saves them back through AssetService. Init stores the model and flow unit, then loads the
 * rows, filtered to the hydrant layer's current map selection. The All and Selected buttons rebind
 * the grid, and after Select arms a map tool, every map selection change reloads it. Grid cell
 * edits and the emitter calculator set the model's Dirty flag, which a successful save clears and
 * closing checks. Draw Laterals runs on a background worker: it groups hydrants by pipe ID, then
 * writes a two-point line from each hydrant to the nearest point on its pipe into a HydrantLateral
 * layer, creating that layer when it is missing.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ServiceModule = CyneTra.Application.ServiceModule;
using CyneTra.Application;
using System.Data;
using CyneTra.Core.Common;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework;
using System.Windows.Interop;
using ArcGIS.Desktop.Catalog;
using System.Data.SqlTypes;
using DevExpress.XtraGrid.Views.Base;

namespace CyneTra.AssetModule
{
  public class frmHydrantAttributes : Form
  {
    /// <summary>
    /// Supplies the hydrant list shown in the grid, and its Dirty flag tracks unsaved changes; it
    /// stays null until Init.
    /// </summary>
    private UDFAssetModelInfo m_pModelInfo = null;
    /// <summary>
    /// Kept only to hand to the emitter calculator dialog.
    /// </summary>
    private FlowUnit m_nFlowUnit;

    private DevExpress.XtraGrid.GridControl gridReport;
    private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
    private System.Windows.Forms.ToolStrip toolStrip1;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripSeparator sepField;
    private System.Windows.Forms.ToolStripButton btnSave;
    private System.Windows.Forms.ToolStripButton btnAllRecords;
    private System.Windows.Forms.ToolStripButton btnSelectedRecords;
    private System.Windows.Forms.ToolStripButton btnCopy;
    private System.Windows.Forms.ToolStripSeparator sepOptions;
    private System.Windows.Forms.ToolStripButton btnSelect;
    private System.Windows.Forms.ToolStripButton btnZoom;
    private System.Windows.Forms.ToolStripButton btnEmitterCalculator;
    private System.Windows.Forms.ToolStripSplitButton btnBulkEditing;
    private System.Windows.Forms.ToolStripMenuItem mnuFieldCalculator;
    private System.Windows.Forms.ToolStripButton btnDrawLateral;

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Returns the clipboard text, or an empty string when the clipboard has no data object or no
    /// text format; setting it replaces the clipboard contents.
    /// </summary>
    private string ClipboardData
      {
      get
        {
        IDataObject iData = Clipboard.GetDataObject();
        if (iData == null) return "";

        if (iData.GetDataPresent(DataFormats.Text))
          return (string)iData.GetData(DataFormats.Text);
        else
          return "";
        }
      set { Clipboard.SetDataObject(value); }
      }

    /// <summary>
    /// Rebinds the grid and returns false only when the hydrant layer is missing. With
    /// bSelectedOnly and a configured ID field, the selected feature IDs are read, and an inner
    /// join on AssetId keeps only the matching hydrants. Example: 10 hydrants with 3 selected gives
    /// m_nTotalCount 10, m_nSelectCount 3 and 3 rows. A hydrant whose ID is listed twice appears
    /// twice.
    /// </summary>
    private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
    {
      List<string> pSelectionFilter = null;
      FeatureLayer pFeatureLayer = UDFMapping.GetUDFHydrantLayer();
      if (pFeatureLayer == null) return false;

      UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
      string sIDField = pUDFOptions.HydrantIDFld;
      if (bSelectedOnly)
        {
        if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
          {
          pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
          }
        }
      m_nSelectCount = 0;
      if (pSelectionFilter != null) m_nSelectCount = pSelectionFilter.Count;

      // Columns are cleared so PopulateColumns rebuilds them from the properties of the newly
      // bound type.
      gridViewReport.Columns.Clear();
      m_nTotalCount = 0;
      List<UDFHydrant> pDataList = m_pModelInfo.GetHydrantList();
      if (pDataList != null && pDataList.Count > 0)
        {
        m_nTotalCount = pDataList.Count;
        // An empty or absent selection falls through to the full list, so "selected only" with
        // nothing selected shows every hydrant.
        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
          pDataList = pDataList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
        }

      // The bound object must stay a List<UDFHydrant>, because btnEmitterCalculator_Click casts
      // DataSource back to that type.
      gridReport.DataSource = pDataList;

      gridViewReport.PopulateColumns();
      gridViewReport.RefreshData();
      gridViewReport.OptionsSelection.MultiSelect = true;
      gridViewReport.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
      gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
      gridReport.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

      return true;
    }

    /// <summary>
    /// Handles Ctrl+V. Each clipboard line fills consecutive rows from the focused row, and each
    /// tab-separated value fills consecutive visible columns from the focused column. Example:
    /// "a\tb" and "c\td" pasted at row 2, column 1 put a and b in row 2 and c and d in row 3.
    /// Pasting never adds rows. Exceptions are swallowed, so cells written before a failure keep
    /// their values.
    /// </summary>
    void grid_ProcessGridKey(object sender, KeyEventArgs e)
    {
      try
        {
        if (e.Control && e.KeyCode == Keys.V)
          {
          // Splitting on both CR and LF with RemoveEmptyEntries treats a CRLF pair as one break
          // and drops blank lines.
          string[] lines = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
          if (lines.Length < 1) return;

          int nIndex = gridViewReport.FocusedRowHandle;
          foreach (string line in lines)
            {
            AddRow(line, nIndex++);
            // The next row handle is checked after each line, so pasting stops at the last grid
            // row.
            if (!gridViewReport.IsValidRowHandle(nIndex))
              {
              break;
              }
            }

          // Marking the key handled keeps the grid's built-in paste from running as well.
          e.SuppressKeyPress = true;
          e.Handled = true;
          }
        }
      catch
        {
        }
    }

    /// <summary>
    /// Writes the values left to right, starting at the focused column's visible index; values past
    /// the last visible column are dropped. Example: with 5 visible columns, focus at index 3 and 4
    /// values, only the first 2 are written.
    /// </summary>
    private void AddRow(string data, int rowHandle)
    {
      if (data == String.Empty) return;
      string[] parsedItems = data.Split('\t');
      int visibleIndex = gridViewReport.FocusedColumn.VisibleIndex;
      for (int i = 0; i < parsedItems.Length; i++)
        {
        if (visibleIndex + i >= gridViewReport.VisibleColumns.Count) return;
        gridViewReport.SetRowCellValue(rowHandle, gridViewReport.VisibleColumns[visibleIndex + i], parsedItems[i]);
        }
    }

    private bool InitControls()
    {
      return true;
    }

    /// <summary>
    /// Always loads the selected-only view, both at startup and on map selection changes.
    /// </summary>
    private async Task<bool> ReadDataAsync()
    {
      await SetDatasourceAsync(true);
      Text = "Hydrant Attributes";
      return true;
    }

    public frmHydrantAttributes()
    {
      InitializeComponent();
    }

    private bool m_bInit = false;
    private long m_nSelectCount = 0;
    private long m_nTotalCount = 0;


    /// <summary>
    /// Must be called after construction and before the form is used. It returns false when the
    /// model is null or loading fails; m_bInit is reset to false only when every step succeeds.
    /// </summary>
    public async Task<bool> Init(UDFAssetModelInfo pModelInfo, FlowUnit nFlowUnit)
    {
      m_bInit = true;

      m_pModelInfo = pModelInfo;
      m_nFlowUnit = nFlowUnit;

      if (m_pModelInfo == null) return false;

      if (!InitControls()) return false;
      if (!await ReadDataAsync()) return false;

      m_bInit = false;
      return true;
    }

    /// <summary>
    /// Returns the focused row's AssetId, or "" when no row is focused or the ID is empty. The cast
    /// relies on the grid being bound to UDFHydrant objects.
    /// </summary>
    private string GetFocusedAssetID()
    {
      if (gridViewReport.GetFocusedRow() == null) return "";

      string sID = "";

      UDFHydrant pHydrant = (UDFHydrant)gridViewReport.GetFocusedRow();
      if (pHydrant != null)
        sID = pHydrant.AssetId;

      if (String.IsNullOrEmpty(sID))
        return "";
      else
        return sID;
    }

    /// <summary>
    /// Saves only when the model is Dirty. Dirty is cleared and the log entry written only when the
    /// save reports success, so a failed save leaves Dirty set; the closing handler relies on this.
    /// </summary>
    private void btnSave_Click(object sender, EventArgs e)
    {
      if (m_pModelInfo != null && m_pModelInfo.Dirty)
        {
        if (AssetService.GetInstance().SaveUDFAssetModelInfo(m_pModelInfo))
          {
          m_pModelInfo.Dirty = false;
          Logger.AddLog(LogArea.Asset, LogAction.Update, "UDF Hydrant Attribute", "", "Save hydrant attribute changes.");
          }
        }
    }

    private void btnAllRecords_Click(object sender, EventArgs e)
    {
      // Not awaited, so the grid rebinds after this handler has already returned.
      SetDatasourceAsync(false);
    }

    private void btnSelectedRecords_Click(object sender, EventArgs e)
    {
      SetDatasourceAsync(true);
    }

    private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Header copying is switched on only for this whole-grid copy and then switched back off, so
    /// ordinary Ctrl+C copies stay headerless. The select-all selection remains afterwards.
    /// </summary>
    private void btnCopy_Click(object sender, EventArgs e)
    {
      gridViewReport.OptionsSelection.MultiSelect = true;
      gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
      gridViewReport.SelectAll();
      gridViewReport.CopyToClipboard();
      gridViewReport.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
    }

    private async void btnZoom_ClickAsync(object sender, EventArgs e)
    {
      if (gridViewReport.GetFocusedRow() == null) return;

      string sID = GetFocusedAssetID();
      if (string.IsNullOrEmpty(sID)) return;

      // Hands the focused hydrant's ID to UDFUtl to select it on the map.
      UDFUtl.SelectHydrantByID(sID, true, true);
    }
   
    /// <summary>
    /// Activates the map tool by its ID and re-enables input on the ArcGIS Pro main window through
    /// its handle. It then subscribes to map selection changes so the grid follows new selections.
    /// </summary>
    private void btnSelect_Click(object sender, EventArgs e)
    {
      FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsUDFAddSelection");

      var pHwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
      WinAPI.EnableWindow(pHwnd, true);
     
      MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged, false);
    }

    /// <summary>
    /// Reloads the selected-only view whenever the map selection changes.
    /// </summary>
    private void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
    {
      try
        {
        ReadDataAsync();
        }
      catch 
        {
        }
    }

    /// <summary>
    /// Any edited cell marks the whole model as needing a save.
    /// </summary>
    private void gridViewReport_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      if (m_pModelInfo != null)
        m_pModelInfo.Dirty = true;
    }

    /// <summary>
    /// Shows the emitter calculator and, if the user confirms, writes the resulting coefficient,
    /// cast to float, into every hydrant currently bound to the grid. In the selected-only view,
    /// only the displayed hydrants are changed.
    /// </summary>
    private void btnEmitterCalculator_Click(object sender, EventArgs e)
    {
      UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
      if (pUDFOptions == null) return;

      frmEmitterCalculator pForm = new frmEmitterCalculator();
      if (!pForm.Init(m_nFlowUnit, pUDFOptions)) return;

      pForm.ShowDialog(this);
      if (!pForm.m_bOK) return;

      float fEmitterCoeff = (float)pForm.m_rEmitterCoeff;

      List<UDFHydrant> pList = (List<UDFHydrant>)gridReport.DataSource;
      if (pList == null) return;
      foreach (UDFHydrant pHydrant in pList)
      {
        pHydrant.EmitterCoeff = fEmitterCoeff;
      }

      gridViewReport.RefreshData();
      if (m_pModelInfo != null)
        m_pModelInfo.Dirty = true;
    }

    private void frmHydrantAttributes_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (m_pModelInfo != null && m_pModelInfo.Dirty)
        {
        // Yes saves and lets the form close once the save succeeds, No closes without saving, and
        // Cancel keeps the form open.
        DialogResult result = MessageBox.Show("UDF data has been changed. Do you want to save hydrant attribute data to DB?", "UDF", MessageBoxButtons.YesNoCancel);
        if (result == DialogResult.Yes)
          {
          btnSave_Click(null, null);
          // A save failure is detected through the Dirty flag that btnSave_Click leaves set.
          if (m_pModelInfo.Dirty)
            {
            MessageBox.Show("Hydrant attribute data could not be saved.", "UDF");
            e.Cancel = true;
            }
          }
        else if (result == DialogResult.Cancel)
          {
          e.Cancel = true;
          }
        }
    }

    private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
    {
      frmBulkEditing pForm = new frmBulkEditing();
      // The bulk editing and field calculator dialogs both receive the live grid view, not a copy
      // of the data.
      if (!pForm.Init(gridViewReport)) return;

      pForm.ShowDialog(this);
    }

    private void mnuFieldCalculator_Click(object sender, EventArgs e)
    {
      frmFieldCalculator pForm = new frmFieldCalculator();
      if (!pForm.Init(gridViewReport)) return;

      pForm.ShowDialog(this);
    }

    /// <summary>
    /// Validates the pipe layer mapping, the layer and its ID field, then builds the
    /// pipe-to-hydrant map. It walks the selected pipes, or all pipes when none are selected. It
    /// clears the HydrantLateral class and inserts one line per hydrant, from the hydrant point to
    /// the nearest point on its pipe. Progress and cancellation apply only when pStatusInfo is
    /// given; errors during writing are shown as a message.
    /// </summary>
    private async Task CreateConnectionAsync(ProgressStatusInfo pStatusInfo = null)
    {
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return;
      MapView mapView = ArcGIS.Desktop.Mapping.MapView.Active;
      if (mapView == null) return;

      string sMessageTitle = "Hydrant Lateral";

      string sAssetLayer = "";
      string sField = "";
      sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
      sField = pRegInfo.GetPipeLayerMappingInfo().IDField; 
      if (string.IsNullOrEmpty(sAssetLayer))
        {
        MessageBox.Show("Pipe layer is empty.", sMessageTitle);
        return;
        }
      if (string.IsNullOrEmpty(sField))
        {
        MessageBox.Show("Pipe ID field is empty.", sMessageTitle);
        return;
        }

      FeatureLayer pAssetLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
      if (pAssetLayer == null)
        {
        ServiceModule.ShowMsg("Could not find the pipe layer.");
        return;
        }

      int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
      if (nAssetIDFld < 0)
        {
        ServiceModule.ShowMsg("Could not find pipe ID field '" + sField + "'.");
        return;
        }

      Dictionary<string, List<UDFHydrant>> pPipeHydrantDict = await GetPipeHydrantDictionaryAsync();
      if (pPipeHydrantDict == null || pPipeHydrantDict.Count < 1)
        {
        ServiceModule.ShowMsg("UDF hydrant-pipe association information is empty.");
        return;
        }

      int nTotal = 0;
      RowCursor pAssetCursor = null;

      // Runs on the ArcGIS worker thread. pAssetCursor stays null when no pipe is selected, and
      // the code below then falls back to every pipe.
      await QueuedTask.Run(async () =>
      {
        Selection pSelection = pAssetLayer.GetSelection();
        if (pSelection != null && pSelection.GetCount() > 0)
        {
          nTotal = (int)pSelection.GetCount();
          pAssetCursor = await LayerWrapper.Search(pSelection, true);
        }
      });

      if (pAssetCursor == null)
      {
        long lCount = await LayerWrapper.GetCount(pAssetLayer);
        nTotal = (int)lCount;
        RowCursor pCursor = await LayerWrapper.Search(pAssetLayer);
        pAssetCursor = pCursor;
      }
      if (nTotal < 1 || pAssetCursor == null) return;

      try
        {
        int nCounter = 0;
        await QueuedTask.Run(async () =>
         {
           FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("HydrantLateral");
           if (pLayer == null)
             {
               // When the layer is missing, a file geodatabase named after the project key with
               // ".gdb" appended is created and then added as a layer.
               string sPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
               if (string.IsNullOrEmpty(sPath)) return;
               sPath = sPath + ".gdb";

               if (!GISTools.CreateHydrantLateralGeodatabase(sPath, ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference))
                 return;
               pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\HydrantLateral", "HydrantLateral");
             }
           if (pLayer == null) return;

           FeatureClass pFeatureClass = pLayer.GetFeatureClass();

           // An empty QueryFilter matches every row, so each run replaces all existing laterals
           // instead of appending to them.
           pFeatureClass.DeleteRows(new QueryFilter());
           using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
             {
               using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                 {
                   while (pAssetCursor.MoveNext())
                     {
                       if (pStatusInfo != null)
                         {
                           if (nTotal > 0)
                             {
                               // Cancellation is checked once per pipe. Breaking out still reaches
                               // Flush, so the laterals already inserted are kept.
                               if (pStatusInfo.Worker.CancellationPending)
                                 {
                                   pStatusInfo.WorkEventArgs.Cancel = true;
                                   break;
                                 }

                               // Example: with nTotal 200 and nCounter 50 this gives 25. It is
                               // reported only when above the highest value so far, so each
                               // percentage is reported once. Skipped pipes still advance the
                               // counter.
                               int percentComplete = (100 * nCounter) / nTotal;
                               if (percentComplete > pStatusInfo.HighestPercentageReached)
                                 {
                                   pStatusInfo.HighestPercentageReached = percentComplete;
                                   pStatusInfo.Worker.ReportProgress(percentComplete);
                                 }
                               nCounter++;
                             }
                         }

                       Row pRow = pAssetCursor.Current;
                       string sAssetId = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                       if (String.IsNullOrEmpty(sAssetId)) continue;

                       if (!pPipeHydrantDict.ContainsKey(sAssetId))
                         {
                           continue;
                         }

                       Feature pAssetFeature = (Feature)pRow;
                       Geometry pGeo = pAssetFeature.GetShape();

                       if (pGeo == null || pGeo.IsEmpty)
                         {
                           continue;
                         }

                       List<UDFHydrant> pHydrantList = pPipeHydrantDict[sAssetId];
                       if (pHydrantList == null || pHydrantList.Count < 1)
                         {
                           continue;
                         }
                       foreach (UDFHydrant pHydrant in pHydrantList)
                         {
                           // The hydrant X/Y values were filled in from the hydrant features by
                           // GetPipeHydrantDictionaryAsync, and the pipe's spatial reference is
                           // applied to them.
                           MapPoint pHydrantPt = MapPointBuilderEx.CreateMapPoint(pHydrant.X, pHydrant.Y, pGeo.SpatialReference);

                           MapPoint pAssetPt = GISTools.GetNearestPoint(pGeo, pHydrantPt);
                           if (pAssetPt == null)
                             {
                               continue;
                             }
                           List<MapPoint> pList = new List<MapPoint>();
                           pList.Add(pHydrantPt);
                           pList.Add(pAssetPt);

                           Polyline pLine = PolylineBuilderEx.CreatePolyline(pList, pAssetPt.SpatialReference);

                           rowBuffer["Shape"] = pLine;

                           // Attribute fields are written only when the lateral class has them, so
                           // a class with fewer fields still accepts the insert.
                           if (rowBuffer.FindField("AssetID") >= 0) rowBuffer["AssetID"] = sAssetId;
                           if (rowBuffer.FindField("HydrantID") >= 0) rowBuffer["HydrantID"] = pHydrant.AssetId;
                           if (rowBuffer.FindField("Diameter") >= 0) rowBuffer["Diameter"] = pHydrant.Diameter;
                           if (rowBuffer.FindField("Roughness") >= 0) rowBuffer["Roughness"] = pHydrant.Roughness;
                           if (rowBuffer.FindField("Minorloss") >= 0) rowBuffer["Minorloss"] = pHydrant.MinorLoss;
                           
                           insertCursor.Insert(rowBuffer);
                         }
                     }
                   // Flush commits the buffered inserts once all pipes have been processed.
                   insertCursor.Flush();
                 }
             }

           mapView.RedrawAsync(true);
         });
        }
      catch (Exception ex)
        {
        ServiceModule.ShowMsg(ex.Message);
        }
    }

    /// <summary>
    /// Walks the selected hydrant features, or all of them when none are selected, and matches each
    /// ID to the model's Hydrants dictionary. It copies each feature's point coordinates into the
    /// hydrant's X/Y, changing the model objects, and groups the hydrants by PipeID. Hydrants with
    /// no match, PipeID or geometry are skipped. Example: H1 and H2 on P7 and H3 on P9 give
    /// {P7:[H1,H2], P9:[H3]}. Returns null after a message on a configuration error.
    /// </summary>
    private async Task<Dictionary<string, List<UDFHydrant>>> GetPipeHydrantDictionaryAsync()
    {
      Dictionary<string, UDFHydrant> pHydrantDict = m_pModelInfo.Hydrants;

      FeatureLayer pFeatureLayer = UDFMapping.GetUDFHydrantLayer();
      if (pFeatureLayer == null) 
        {
        ServiceModule.ShowMsg("Could not find the hydrant layer.");
        return null;
        }

      UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
      string sIDField = pUDFOptions.HydrantIDFld;
      if (string.IsNullOrEmpty(sIDField))
        {
        ServiceModule.ShowMsg("Hydrnat ID field is empty.");
        return null;
        }
      int nFldIndex = await LayerWrapper.FindFieldAsync(pFeatureLayer, sIDField);
      if (nFldIndex < 0)
        {
        ServiceModule.ShowMsg("Could not find the hydrant ID field.");
        return null;
        }

      Dictionary<string, List<UDFHydrant>> pDict = new Dictionary<string, List<UDFHydrant>>();
      
      await QueuedTask.Run(async () =>
      {
        RowCursor pCursor = null;

        Selection pSelection = pFeatureLayer.GetSelection();
        if (pSelection != null && pSelection.GetCount() > 0)
          pCursor = await LayerWrapper.Search(pSelection, true);

        if (pCursor == null)
          pCursor = await LayerWrapper.Search(pFeatureLayer);

        if (pCursor != null)
        {
          while (pCursor.MoveNext())
          {
            Feature pFeatrue = (Feature)pCursor.Current;

            string sId = StringHandling.DBObj2Str(pFeatrue[nFldIndex]);
            if (string.IsNullOrEmpty(sId)) continue;

            if (!pHydrantDict.ContainsKey(sId))
            {
              continue;
            }

            UDFHydrant pHydrant = pHydrantDict[sId];
            string sPipeId = pHydrant.PipeID;
            if (string.IsNullOrEmpty(sPipeId))
            {
              continue;
            }

            Geometry pGeo = pFeatrue.GetShape();
            if (pGeo == null || pGeo.IsEmpty)
            {
              continue;
            }
            // The cast assumes the hydrant layer holds point geometry.
            MapPoint pPt = (MapPoint)pGeo;
            pHydrant.X = pPt.X;
            pHydrant.Y = pPt.Y;

            if (!pDict.ContainsKey(sPipeId))
              pDict[sPipeId] = new List<UDFHydrant>();
            pDict[sPipeId].Add(pHydrant);
          }
        }
      });

      return pDict;
    }

     /// <summary>
     /// Runs as the worker's DoWork. It attaches the worker and its event args to the shared status
     /// info, so CreateConnectionAsync can report progress and set Cancel. It then waits in 100 ms
     /// slices, pumping messages between waits.
     /// </summary>
     private void DoWorkCreateConnections(object sender, DoWorkEventArgs e)
     {
       try
       {
         BackgroundWorker worker = sender as BackgroundWorker;

         ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
         pStatusInfo.Worker = worker;
         pStatusInfo.WorkEventArgs = e;

         pStatusInfo.Message = "Creating hydrant laterals...";
         Task t = CreateConnectionAsync(pStatusInfo);
         while (!t.Wait(100))
         {
           System.Windows.Forms.Application.DoEvents();
         }
       }
       catch (Exception ex)
       {
         ServiceModule.ShowMsg(ex.Message);
         return;
       }
    }

    /// <summary>
    /// Builds a cancelable progress form and hooks the lateral work to its worker; if Init fails,
    /// nothing is shown.
    /// </summary>
    private void btnDrawLateral_Click(object sender, EventArgs e)
    {
      ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Hydrant Lateral Creation Status");
      pStatusInfo.Cancelable = true;
      frmCreateProgressStatus pForm = new frmCreateProgressStatus();
      pForm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkCreateConnections);
      if (!pForm.Init(pStatusInfo, true)) return;
      pForm.Show();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        {
        components.Dispose();
        }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: the grid fills the space below the toolbar. CellValueChanged and
    /// FormClosing are wired here, which is how edits reach the dirty flag and the unsaved-changes
    /// prompt.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmHydrantAttributes));
      this.gridReport = new DevExpress.XtraGrid.GridControl();
      this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.btnSelect = new System.Windows.Forms.ToolStripButton();
      this.btnSave = new System.Windows.Forms.ToolStripButton();
      this.btnCopy = new System.Windows.Forms.ToolStripButton();
      this.btnZoom = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
      this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
      this.sepField = new System.Windows.Forms.ToolStripSeparator();
      this.btnEmitterCalculator = new System.Windows.Forms.ToolStripButton();
      this.sepOptions = new System.Windows.Forms.ToolStripSeparator();
      this.btnBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
      this.mnuFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
      this.btnDrawLateral = new System.Windows.Forms.ToolStripButton();
      ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // gridReport
      // 
      this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.gridReport.Location = new System.Drawing.Point(10, 27);
      this.gridReport.MainView = this.gridViewReport;
      this.gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.gridReport.Name = "gridReport";
      this.gridReport.Size = new System.Drawing.Size(1244, 553);
      this.gridReport.TabIndex = 20;
      this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
      // 
      // gridViewReport
      // 
      this.gridViewReport.DetailHeight = 437;
      this.gridViewReport.GridControl = this.gridReport;
      this.gridViewReport.Name = "gridViewReport";
      this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
      // 
      // toolStrip1
      // 
      this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnSave,
            this.btnCopy,
            this.btnZoom,
            this.btnDrawLateral,
            this.toolStripSeparator1,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.sepField,
            this.btnEmitterCalculator,
            this.sepOptions,
            this.btnBulkEditing});
      this.toolStrip1.Location = new System.Drawing.Point(10, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(1244, 27);
      this.toolStrip1.TabIndex = 22;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // btnSelect
      // 
      this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
      this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnSelect.Name = "btnSelect";
      this.btnSelect.Size = new System.Drawing.Size(29, 24);
      this.btnSelect.Text = "Select";
      this.btnSelect.ToolTipText = "Select assets on the map";
      this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
      // 
      // btnSave
      // 
      this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
      this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnSave.Name = "btnSave";
      this.btnSave.Size = new System.Drawing.Size(29, 24);
      this.btnSave.Text = "Save";
      this.btnSave.ToolTipText = "Save Data";
      this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
      // 
      // btnCopy
      // 
      this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
      this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnCopy.Name = "btnCopy";
      this.btnCopy.Size = new System.Drawing.Size(29, 24);
      this.btnCopy.Text = "Copy";
      this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
      // 
      // btnZoom
      // 
      this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
      this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnZoom.Name = "btnZoom";
      this.btnZoom.Size = new System.Drawing.Size(29, 24);
      this.btnZoom.Text = "Zoom";
      this.btnZoom.Click += new System.EventHandler(this.btnZoom_ClickAsync);
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
      // 
      // btnAllRecords
      // 
      this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
      this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnAllRecords.Name = "btnAllRecords";
      this.btnAllRecords.Size = new System.Drawing.Size(108, 24);
      this.btnAllRecords.Text = "All Records";
      this.btnAllRecords.ToolTipText = "Show all records";
      this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
      // 
      // btnSelectedRecords
      // 
      this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
      this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnSelectedRecords.Name = "btnSelectedRecords";
      this.btnSelectedRecords.Size = new System.Drawing.Size(147, 24);
      this.btnSelectedRecords.Text = "Selected Records";
      this.btnSelectedRecords.ToolTipText = "Show selected records";
      this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
      // 
      // sepField
      // 
      this.sepField.Name = "sepField";
      this.sepField.Size = new System.Drawing.Size(6, 27);
      // 
      // btnEmitterCalculator
      // 
      this.btnEmitterCalculator.Image = ((System.Drawing.Image)(resources.GetObject("btnEmitterCalculator.Image")));
      this.btnEmitterCalculator.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnEmitterCalculator.Name = "btnEmitterCalculator";
      this.btnEmitterCalculator.Size = new System.Drawing.Size(152, 24);
      this.btnEmitterCalculator.Text = "Emitter Calculator";
      this.btnEmitterCalculator.Click += new System.EventHandler(this.btnEmitterCalculator_Click);
      // 
      // sepOptions
      // 
      this.sepOptions.Name = "sepOptions";
      this.sepOptions.Size = new System.Drawing.Size(6, 27);
      this.sepOptions.Visible = false;
      // 
      // btnBulkEditing
      // 
      this.btnBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFieldCalculator});
      this.btnBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBulkEditing.Image")));
      this.btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnBulkEditing.Name = "btnBulkEditing";
      this.btnBulkEditing.Size = new System.Drawing.Size(127, 24);
      this.btnBulkEditing.Text = "Bulk Editing";
      this.btnBulkEditing.ButtonClick += new System.EventHandler(this.btnBulkEditing_ButtonClick);
      // 
      // mnuFieldCalculator
      // 
      this.mnuFieldCalculator.Name = "mnuFieldCalculator";
      this.mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
      this.mnuFieldCalculator.Text = "Field Calculator";
      this.mnuFieldCalculator.Click += new System.EventHandler(this.mnuFieldCalculator_Click);
      // 
      // btnDrawLateral
      // 
      this.btnDrawLateral.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.btnDrawLateral.Image = ((System.Drawing.Image)(resources.GetObject("btnDrawLateral.Image")));
      this.btnDrawLateral.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.btnDrawLateral.Name = "btnDrawLateral";
      this.btnDrawLateral.Size = new System.Drawing.Size(29, 24);
      this.btnDrawLateral.Text = "Draw Laterals";
      this.btnDrawLateral.ToolTipText = "Draw hydrant laterals";
      this.btnDrawLateral.Click += new System.EventHandler(this.btnDrawLateral_Click);
      // 
      // frmHydrantAttributes
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1264, 592);
      this.Controls.Add(this.gridReport);
      this.Controls.Add(this.toolStrip1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.Name = "frmHydrantAttributes";
      this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Report";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmHydrantAttributes_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
