/*
 * Shows an asset feature's attributes in the general property grid and acts on the digital-twin
 * asset shown in the model grid. ReadAssetAttributes reads the fields on the ArcGIS Pro worker
 * thread, then binds the result and stores the feature in m_pAssetFeature on the UI thread.
 * btnAssetFieldOptions_Click reuses that stored feature and the grid contents to edit the field
 * display settings and then reads the feature again. The model-grid handlers open pattern, curve,
 * time-series or transect viewers, jump to linked nodes, trace the network up or down, or open
 * pump graphs. The toolbar menus adapt to whether the registry describes a water or a sewer
 * system.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Charts;
using DevExpress.Data.Access;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraWizard;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule.SWMM;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Microsoft.Win32;
using NetTopologySuite.IO;
using Newtonsoft.Json.Linq;
using EPPlusExcel = OfficeOpenXml.ExcelPackage;
using System.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Xml.XPath;
using UIArmor;
using Application = System.Windows.Application;
using CancellationToken = System.Threading.CancellationToken;
using Color = System.Drawing.Color;
using FeatureLayer = ArcGIS.Desktop.Mapping.FeatureLayer;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using MapView = ArcGIS.Desktop.Mapping.MapView;
using ArcGIS.Core.Geometry;
using ProPoint = ArcGIS.Core.Geometry.MapPoint;

namespace CyneTra.AssetModule
{
  public partial class DocWinProperty : System.Windows.Forms.UserControl
  {
    /// <summary>
    /// Read the attributes of an asset Feature
    /// </summary>
    /// <param name="pFeature"></param>
    /// <returns>true=success false=error</returns>
    private async Task<bool> ReadAssetAttributes(Feature pFeature,string sLayerName="")
    {
      // Clear the dirty flag and disable both buttons first, so a null or failed read leaves them
      // off; the options button is only turned back on after a successful bind on the UI thread.
      m_bAssetDirty = false;

      btnAssetSave.Enabled = false;

      btnAssetFieldOptions.Enabled = false;

      // A null feature empties the grid and forgets the stored feature, so the field options
      // handler will not act on a stale feature.
      if(pFeature == null)
      {
        // Clear out the GUI
        propertyGridGeneral.SelectedObject = null;

        propertyGridGeneral.Refresh();

        m_pAssetFeature = null;

        return false;
      }

      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return false;

      // Fill the Info
      List<FieldDisplayInfo> pFldDspInfos = null;

      // Display settings are only fetched for a registered asset type (non-negative); otherwise
      // null is passed to GetFieldDisplayDictionary.
      int nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayerName);
      if (nAssetType >= 0) pFldDspInfos = pRegInfo.GetFieldDisplayInfo(nAssetType);

      Dictionary<string, FieldDisplayInfo> pFldDict = GetFieldDisplayDictionary(pFldDspInfos);

      // This object is the root of the tree we'll show in the propertyGrid
      CustomClass pProperties = new CustomClass();

      // The layer name is added first, as a read-only (ID) entry, because
      // btnAssetFieldOptions_Click reads property index 0 as the layer name.
      if(string.IsNullOrEmpty(sLayerName) == false)
      {
        pProperties.Add(new CustomProperty("LayerName", "Layer Name", "(ID)", sLayerName, typeof(string),true,true));
      }

      // Feature, table and field access runs inside QueuedTask.Run, the ArcGIS Pro worker thread
      // that geodatabase calls require; the task's result becomes this method's result.
      return await QueuedTask.Run(() =>
      {
        int nIdx = -1;
        IReadOnlyList<ArcGIS.Core.Data.Field> pFields = pFeature.GetFields();
        using (ArcGIS.Core.Data.Table pTable = pFeature.GetTable())
        {
          using(TableDefinition pTabDef = pTable.GetDefinition())
          {
            // Starts empty; if GetSubtypeField throws, the exception is swallowed and the table is
            // treated as having no subtypes.
            string pSubTypeField = "";

            try
            {
              pSubTypeField = pTabDef.GetSubtypeField();

            } catch { }

            Subtype pSubtype = null;

            if(String.IsNullOrEmpty(pSubTypeField) == false) 
            {
              // The feature's subtype code selects the Subtype, so GetDomain below returns the
              // domain assigned to that subtype rather than the field default.
              int nSubtypeCode = Convert.ToInt32(pFeature[pSubTypeField]);

              pSubtype = pTabDef.GetSubtypes().First(x => x.GetCode() == nSubtypeCode);
            }    

            foreach (ArcGIS.Core.Data.Field pField in pFields)
            {
              if (string.IsNullOrEmpty(pField.Name)) continue;

              // The geometry field is never shown; the comparison is case-insensitive through
              // ToUpper.
              if (pField.Name.ToUpper() == "SHAPE")
              {
                  continue;
              }

              bool bReadOnly = false;

              string sCategory = "Asset Attributes";

              // Need to move this statement up here. Otherwise the field list get trashed.
              nIdx = pFeature.FindField(pField.Name);

              // Key and identity fields go into the (ID) category and cannot be edited, whatever
              // category the display settings give them.
              if (pField.Name.ToUpper() == "OBJECTID" || pField.Name.ToUpper() == "FACILITYID" || pField.Name.ToUpper() == "ASSETID" || pField.Name.ToUpper() == "GLOBALID")
              {
                sCategory = "(ID)";
                bReadOnly = true;
              }

              // Derived geometry fields such as Shape_Length or Shape_Area are made read-only but
              // keep their category.
              if (pField.Name.ToUpper().Contains("SHAPE_")) bReadOnly = true;

              // Fields that have a coded values domain assigned to it will use a combo box
              ArcGIS.Core.Data.CodedValueDomain pDomain = pField.GetDomain(pSubtype) as ArcGIS.Core.Data.CodedValueDomain;

              string sFldCaption = pField.AliasName;
              bool bVisible = true;
              // Registry display settings override the alias caption and visibility; the category
              // is only overridden when the setting's category is non-empty.
              if( pFldDict.ContainsKey(pField.Name) == true ) 
              {
                sFldCaption = pFldDict[pField.Name].Caption;
                bVisible = pFldDict[pField.Name].Visible;
                if (string.IsNullOrEmpty(pFldDict[pField.Name].Category) == false) sCategory = pFldDict[pField.Name].Category;
              }

              // Falls back to the raw field name when both the alias and the configured caption
              // are empty.
              if (string.IsNullOrEmpty(sFldCaption)) sFldCaption = pField.Name;

              object oFieldValue = pFeature[nIdx];

              if (pDomain == null)
              {
                object oValue = oFieldValue;

                // Floating-point values are rounded to the registry's OutputPrecision; for
                // example, 12.3456 with precision 2 becomes 12.35. Other types are passed through
                // unchanged.
                if(oFieldValue != null && (pField.FieldType == FieldType.Double || pField.FieldType == FieldType.Single ))
                {
                  double dValue = Convert.ToDouble(oFieldValue);
                  dValue = Math.Round(dValue, pRegInfo.OutputPrecision);

                  oValue = dValue;
                }
                // The property is declared as string even when the value is a double or another
                // object.
                pProperties.Add(new CustomProperty(pField.Name, sFldCaption, sCategory, oValue, typeof(string), bReadOnly,bVisible));

              }
              else
              {
                 
                // Coded-value fields show the domain description for the stored code; if there is
                // none, the raw value is shown as text. These entries are always read-only.
                string sVal = pDomain.GetName(oFieldValue);

                if (string.IsNullOrEmpty(sVal))
                {
                  sVal = StringHandling.DBObj2Str(oFieldValue);
                }
                  
                pProperties.Add(new CustomProperty(pField.Name, sFldCaption, sCategory, sVal, typeof(string), true, bVisible));
              }

            }// for

          }//using
        }//using


        // The grid is a UI control, so binding is marshalled onto the WPF dispatcher from the
        // worker thread; m_pAssetFeature is set only here, after a successful read.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
          // bind it up
          propertyGridGeneral.SelectedObject = pProperties;

          propertyGridGeneral.Refresh();

          tabPageGeneral.PageVisible = true;

          btnAssetFieldOptions.Enabled = true;

          m_pAssetFeature = pFeature;
        });
        return true;
      });
    }

    /// <summary>
    /// Lets the user edit the field captions, visibility and categories for the shown feature's
    /// asset type, saves them in the registry and rebuilds the grid.
    /// </summary>
    private void btnAssetFieldOptions_Click(object sender, EventArgs e)
    {
      if (AssetService.GetInstance() == null) return;
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return;

      if (this.m_pAssetFeature == null) return;
      if (propertyGridGeneral.SelectedObject == null) return;

      CustomClass pProps = (CustomClass)propertyGridGeneral.SelectedObject;
      if (pProps == null) return;

      // create a dictionary of their current values of the feature attributes, but skip over the system fields
      List<FieldDisplayInfo> pFldDspInfos = GetFieldDisplayInfos(pProps);
      if (pFldDspInfos == null) return;

      // Relies on the layer name being the first property, as added by ReadAssetAttributes;
      // without a layer name there is no asset type to save against.
      string sLayerName = (string)pProps[0].Value;
      if (string.IsNullOrEmpty(sLayerName)) return;

      int nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayerName);
      if (nAssetType < 0) return;

      frmAssetGISFieldOptions pWin = new frmAssetGISFieldOptions();
      if (pWin.Init(pFldDspInfos) == false) return;

      // display the form
      pWin.ShowDialog(this);

      // did the user hit cancel
      if (pWin.m_bOK == false || pWin.m_pFieldInfos == null) return;

      // Stores the same list object that was passed to Init; pWin.m_pFieldInfos is only checked
      // for null here.
      pRegInfo.SetFieldDisplayInfo(nAssetType, pFldDspInfos);

      // The re-read is not awaited, so the grid refreshes when the queued task finishes, after
      // this handler has returned.
      ReadAssetAttributes(m_pAssetFeature, sLayerName);
    }
    // To fix textbox return key behavior
    private void cmbID_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      // Marking Enter as an input key sends it to the combo box instead of letting the form handle
      // it as a dialog key.
      if (e.KeyCode == Keys.Enter)
      {
        e.IsInputKey = true;
      }
    }

    private void mnu2DMultipleGraph_Click(object sender, EventArgs e)
    {
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo==null)
        return;

      // The 2D multiple graph is only for non-water systems, matching the menu visibility set in
      // btnGraph_DropDownOpening.
      if (pRegInfo.IsWater())
        return;

      ModelCmdInfo pInfo = new ModelCmdInfo();
      pInfo.ModelCmdType = ModelCmdType.Launch2DGraph;

      ModelService.GetInstance().RunModelCmd(pInfo);
    }

    private void btnGraph_DropDownOpening(object sender, EventArgs e)
    {
      // Set tool options based on system type
      if (AssetService.GetInstance() == null) return;
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return;
      // Water systems show the surge graph and profile items and hide the 2D item; other systems
      // do the reverse.
      if( pRegInfo.IsWater() )
      {
        toolStripSeparatorSurge.Visible = true;
        mnuSurgeGraph.Visible = true;
        mnuSurgeMultipleGraph.Visible = true;
        mnuSurgeProfile.Visible = true;
        toolStripSeparator2D.Visible = false;
        mnu2DMultipleGraph.Visible = false;
      }
      else
      {
        toolStripSeparatorSurge.Visible = false;
        mnuSurgeGraph.Visible = false;
        mnuSurgeMultipleGraph.Visible = false;
        mnuSurgeProfile.Visible = false;
        toolStripSeparator2D.Visible = true;
        mnu2DMultipleGraph.Visible = true;
      }
    }
    private void btnSearchID_ButtonClick(object sender, EventArgs e)
    {
      if (AssetService.GetInstance() == null) return;
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return;
      
      string sID = cmbID.Text;

      // A colon after the first character makes the text go through StringHandling.TrimFirstToken
      // before trimming; a leading colon is left untouched.
      if( String.IsNullOrEmpty(sID) == false && sID.IndexOf(":") > 0 )
      {
        sID = StringHandling.TrimFirstToken(sID, ":");
      }

      sID = sID.Trim();

      frmSearchID pWin = new frmSearchID();
      // The search form gets the registry's match-case setting; it is not opened if Init fails.
      if (pWin.Init(sID,pRegInfo.SearchMatchCase) == false) return;

      pWin.ShowDialog();
    }
    private void mnuMapFinder_Click(object sender, EventArgs e)
    {
      frmMapFinder pWin = new frmMapFinder();
      if (pWin.Init() == false) return;
      pWin.ShowDialog();
    }

    /// <summary>
    /// Acts on the selected row of the model grid, using its property name to choose what to open
    /// and its string value as the target ID.
    /// </summary>
    private void btnEditField_Click(object sender, EventArgs e)
    {
      if (!tabPageModel.PageVisible) return;
      if (propertyGridModel.SelectedObject == null) return;

      object pObj = propertyGridModel.SelectedObject;
      if (pObj == null) return;

      // Get the active property (they are all stored as string)
      GridItem giActive = propertyGridModel.SelectedGridItem;
      if (giActive == null || giActive.PropertyDescriptor == null) return;

      string sName = giActive.PropertyDescriptor.Name;
      if (string.IsNullOrEmpty(sName)) return;

      object oValue = giActive.Value;
      if (oValue == null) return;

      string sValue = StringHandling.DBObj2Str(oValue);
      if (string.IsNullOrEmpty(sValue)) return;

      // Get the properties for this asset type.
      if (AssetService.GetInstance() == null) return;
      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

      if (pRegInfo == null) return;

      // Name checks are substring matches tried in this order, so a name containing both "Pattern"
      // and "Curve" opens the pattern viewer. Each viewer branch marks the digital twin as dirty.
      if (sName.IndexOf("Pattern") >= 0)
      {
        ModelCmdInfo pModelCmd = new ModelCmdInfo();
        pModelCmd.ModelCmdType = ModelCmdType.ShowAssetPattern;
        pModelCmd.ID = sValue;
        ModelService.GetInstance().RunModelCmd(pModelCmd);
        AssetService.GetInstance().IsDigitalTwinDirty = true;
      }
      else if (sName.IndexOf("Curve") >= 0)
      {
        ModelCmdInfo pModelCmd = new ModelCmdInfo();
        pModelCmd.ModelCmdType = ModelCmdType.ShowAssetCurve;
        pModelCmd.ID = sValue;
        ModelService.GetInstance().RunModelCmd(pModelCmd);
        AssetService.GetInstance().IsDigitalTwinDirty = true;
      }
      else if (sName.IndexOf("TimeSeries") >= 0)
      {
        ModelCmdInfo pModelCmd = new ModelCmdInfo();
        pModelCmd.ModelCmdType = ModelCmdType.ShowAssetTimeSeries;
        pModelCmd.ID = sValue;
        ModelService.GetInstance().RunModelCmd(pModelCmd);
        AssetService.GetInstance().IsDigitalTwinDirty = true;
      }
      else if (sName.IndexOf("Transect") >= 0)
      {
        ModelCmdInfo pModelCmd = new ModelCmdInfo();
        pModelCmd.ModelCmdType = ModelCmdType.ShowAssetTransect;
        pModelCmd.ID = sValue;
        ModelService.GetInstance().RunModelCmd(pModelCmd);
        AssetService.GetInstance().IsDigitalTwinDirty = true;
      }
      else if (sName == "FromNodeId" || sName == "ToNodeId" || sName=="Outlet" || sName== "TargetNode")
      {
        // The node's asset type is derived from its ID; an unknown node (negative type) is
        // ignored.
        int nAssetType = ModelWrapper.GetNodeAssetType(pRegInfo.IsWater(), sValue);

        if (nAssetType < 0) return;

        ReadAssetData(nAssetType, sValue, false, true);        
      }
      else if( sName == "Raingage")
      {
        // Rain gage references are opened directly as asset type 10.
        ReadAssetData(10, sValue, false, true);
      }
    }

    /// <summary>
    /// Traces the twin network from the active model asset; 1 traces downstream and -1 upstream, as
    /// passed by the two trace menu handlers.
    /// </summary>
    private void TraceNetwork(int nDirection)
    {
      if (!tabPageModel.PageVisible) return;
      if (propertyGridModel.SelectedObject == null) return;

      object pObj = propertyGridModel.SelectedObject;

      if (pObj == null) return;

      int nAssetType = 0;
      string sID= "";

      // GetActiveAsset supplies the asset type and ID used to decide whether the asset is a node.
      if( GetActiveAsset(out nAssetType, out sID) == false)
      {
        return;
      }
      
      if (String.IsNullOrEmpty(sID)) return;

      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return;
      // A node is traced from its own ID; for links, a downstream trace starts at ToNodeId and an
      // upstream trace at FromNodeId.
      if (pRegInfo.IsNode(nAssetType, false) == true)
      {
        GISTools.TraceTwinNetwork(nDirection,sID);
      }
      else
      {
        // Objects implementing ILink are handled first; the concrete sewer types below are only
        // checked for objects that are IAsset but not ILink.
        if (pObj is ILink)
        {
          if(nDirection == 1) GISTools.TraceTwinNetwork(nDirection, ((ILink)pObj).ToNodeId);
          else GISTools.TraceTwinNetwork(nDirection, ((ILink)pObj).FromNodeId);
        }
        else if(pObj is IAsset)
        {
          string sFromNodeId = "";
          string sToNodeId = "";

          if (pObj is CyneTra.Core.SWMM.Conduit)
          {
            CyneTra.Core.SWMM.Conduit p = (CyneTra.Core.SWMM.Conduit)pObj;
            sFromNodeId = p.FromNodeId;
            sToNodeId = p.ToNodeId;
          }
          else if (pObj is CyneTra.Core.SWMM.Pump)
          {
            CyneTra.Core.SWMM.Pump p = (CyneTra.Core.SWMM.Pump)pObj;
            sFromNodeId = p.FromNodeId;
            sToNodeId = p.ToNodeId;
          }
          else if (pObj is CyneTra.Core.SWMM.Orifice)
          {
            CyneTra.Core.SWMM.Orifice p = (CyneTra.Core.SWMM.Orifice)pObj;
            sFromNodeId = p.FromNodeId;
            sToNodeId = p.ToNodeId;
          }
          else if (pObj is CyneTra.Core.SWMM.Weir)
          {
            CyneTra.Core.SWMM.Weir p = (CyneTra.Core.SWMM.Weir)pObj;
            sFromNodeId = p.FromNodeId;
            sToNodeId = p.ToNodeId;
          }
          else if (pObj is CyneTra.Core.SWMM.Outlet)
          {
            CyneTra.Core.SWMM.Outlet p = (CyneTra.Core.SWMM.Outlet)pObj;
            sFromNodeId = p.FromNodeId;
            sToNodeId = p.ToNodeId;
          }
          else if (pObj is CyneTra.Core.SWMM.Subcatchment)
          {
            // A subcatchment has no link end nodes, so both directions start from its outlet.
            CyneTra.Core.SWMM.Subcatchment p = (CyneTra.Core.SWMM.Subcatchment)pObj;
            sFromNodeId = p.Outlet;
            sToNodeId = p.Outlet;
          }

          // If the object matched none of the types above, both IDs are still empty, so an empty
          // ID is passed to the trace.
          if (nDirection == 1) GISTools.TraceTwinNetwork(nDirection, sToNodeId);
          else GISTools.TraceTwinNetwork(nDirection, sFromNodeId);
        }
      }
    }

    private void mnuTraceDown_Click(object sender, EventArgs e)
    {
      TraceNetwork(1);
    }

    private void mnuTraceUp_Click(object sender, EventArgs e)
    {
      TraceNetwork(-1);
    }

    /// <summary>
    /// Opens the pump operations graph for the active model asset. It checks that a model asset is
    /// shown, that the license for the system type is present and that the object is that system's
    /// pump type.
    /// </summary>
    private void mnuPumpEfficiency_Click(object sender, EventArgs e)
    {
      // 1. Get the pump object and ID of twin asset form DocWinProperty
      if (tabPageModel.PageVisible == false || propertyGridModel.SelectedObject == null)
      {
        ServiceModule.ShowMsg("Pump graph only applies to a digital twin asset.", MessageCategory.Warning);
        return;
      }

      AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
      if (pRegInfo == null) return;

      if(pRegInfo.IsWater())
      {
        if (! AssetModule.IsWaterLicenseEligible())
        {
          ServiceModule.ShowMsg("An AquaTwin Water license is required to launch Pump Operations.", MessageCategory.Warning);
          return;
        }

        object pObject = GetActiveAsset();
        if (pObject == null) return;
        if (!(pObject is CyneTra.Core.Water.Pump)) return;

        frmPumpGraphEfficiency pWin = new frmPumpGraphEfficiency();
         // A form whose Init fails is disposed here, because it is never handed to
         // GraphWorkspaceService.
         if (pWin.Init(pObject, true) == false)
         {
           pWin.Dispose();
           return;
         }
         GraphWorkspaceService.OpenGraph(pWin, null);
      }
      else
      {
        // Sewer systems need their own license check and use the SWMM pump form instead of the
        // water efficiency form.
        if (!AssetModule.IsSewerLicenseEligible())
        {
          ServiceModule.ShowMsg("An AquaTwin Sewer license is required to launch Pump Operations.", MessageCategory.Warning);
          return;
        }

        object pObject = GetActiveAsset();
        if (pObject == null) return;
        if (!(pObject is CyneTra.Core.SWMM.Pump)) return;
        frmSWMMPumpOperations pWin = new frmSWMMPumpOperations();
        if (pWin.Init(pObject, true) == false)
         {
           pWin.Dispose();
           return;
         }
        GraphWorkspaceService.OpenGraph(pWin, null);
      }
    }

    /// <summary>
    /// Disposes the designer component container when disposing is true, then lets the base control
    /// release its handle.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
	    if (disposing && (components != null))
	    {
		    components.Dispose();
	    }
	    base.Dispose(disposing);
    }
  }
}
