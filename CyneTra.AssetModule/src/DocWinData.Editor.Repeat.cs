/*
 * Opens the modal dialogs that create, clone and edit named model and analysis items, and routes
 * right-click and double-click events on the data tree. Every creation flow follows the same
 * order: a naming dialog fills an AssetNameInfo in place, the name and comment are copied onto a
 * new or JSON-cloned info object, an editor form runs on it, and a child node is added to
 * treeViewModel or treeViewData only after the editor reports m_bOK. Tree node keys are a category
 * prefix joined to the item name, and the double-click handler relies on the parent node's key to
 * decide which report or editor to open. Most flows also write a log entry after the node is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyneTra.Application;

namespace CyneTra.AssetModule;

public partial class DocWinData : System.Windows.Forms.UserControl
{
  #region UDF

  /// <summary>
  /// Creates a UDF zone and, unlike the other creation flows, saves it through AssetService before
  /// opening any editor.
  /// </summary>
  public void CreateNewUDFZone()
  {
    // Without the registration info there is nowhere to record the active zone, so nothing is
    // created.
    Core.Info.AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
    if (pInfo == null) return;

    Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
    frmCreateNewUDFZone frm = new frmCreateNewUDFZone();
    // The dialog writes the user's name and comment straight into pNameInfo; a cancel, or an OK
    // with an empty name, ends the flow with nothing saved.
    if (!frm.Init(pNameInfo)) return;
    frm.ShowDialog();
    if(!frm.m_bOK) return;
    if (string.IsNullOrEmpty(pNameInfo.Name)) return;

    //save new udf to db
    Core.UDF.UDFZoneInfo pZoneInfo = new Core.UDF.UDFZoneInfo();
    // The dialog's Comment becomes the zone's Description.
    pZoneInfo.Name = pNameInfo.Name; pZoneInfo.Description = pNameInfo.Comment;

    // If the save fails, the method returns before the editor opens and before any tree node is
    // added.
    if(!AssetService.GetInstance().SaveUDFZoneInfoToDB(pZoneInfo)) 
    {
      return;
    }

    //Editor
    UDFUtl.EditUDFZone(pZoneInfo);

    // The node is added whether or not the editor was confirmed, because the zone already exists
    // in the database. Its key is "UDF" plus the name, so a zone named Zone1 gets the key
    // "UDFZone1". If the "UDF" root is missing, the method returns early and the new zone is not
    // made active.
    TreeNode udf_node = treeViewModel.Nodes["UDF"];
    if (udf_node == null) return;
    udf_node.Nodes.Add("UDF" + pNameInfo.Name, pNameInfo.Name, 20, 20);
    //set active
    pInfo.UDFActiveZone = pNameInfo.Name;
  }

#endregion

  #region RDII

  /// <summary>
  /// Opens an RDII calibration by name. With bClone set, the user first names a copy and the editor
  /// works on that copy. An unknown name returns silently.
  /// </summary>
  public void EditRDIICalibration(string sName, bool bClone = false)
  {
    Core.Calibration.RDIICalibrationInfo pInfo = AssetService.GetInstance().GetRDIICalibrationInfo(sName);
    if (pInfo == null) return;

    RDII.frmEditRDIICal frm;
    if (bClone)
    {
      Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
      pNameInfo.AssetNameType = Core.Info.AssetNameType.UserDefine8;

      RDII.frmCreateNewRDIICal frmNew = new RDII.frmCreateNewRDIICal();
      // The second Init argument is false here and true in the sensitivity methods; that is the
      // only difference in how the naming dialog is prepared.
      if (!frmNew.Init(pNameInfo,false)) return;
      frmNew.ShowDialog();
      if(!frmNew.m_bOK) return;
      if (string.IsNullOrEmpty(pNameInfo.Name)) return;

      //clone RDII
      pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Calibration.RDIICalibrationInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pInfo));
      // The serialize and deserialize round trip above builds a separate object graph, so renaming
      // and editing act on a copy rather than on the object the service returned. Only then are
      // the new name and the dialog comment applied.
      pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

      frm = new RDII.frmEditRDIICal();
      if (frm.Init(pInfo))
      {
        frm.ShowDialog();
      }

      // The clone gets a tree node only when the editor was confirmed. A cancelled editor leaves
      // the tree unchanged.
      if (bClone && frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["RDII"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("RDII" + pInfo.Name, pInfo.Name, 49, 49);
      }
    }
    else
    {
      // Plain edit works on the service's object directly and never touches the tree.
      frm = new RDII.frmEditRDIICal();
      if (frm.Init(pInfo)) frm.ShowDialog();
    }
  }
  /// <summary>
  /// Creates an empty RDII calibration. It needs registration info and a non-empty name from the
  /// naming dialog.
  /// </summary>
  public void CreateNewRDIICalibration()
  {
    Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (pRegInfo == null) return;

    Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
    pNameInfo.AssetNameType = Core.Info.AssetNameType.UserDefine8;

    RDII.frmCreateNewRDIICal frmNew = new RDII.frmCreateNewRDIICal();
    if (!frmNew.Init(pNameInfo,false)) return;
    frmNew.ShowDialog();
    if(!frmNew.m_bOK) return;
    if (string.IsNullOrEmpty(pNameInfo.Name)) return;

    // A fresh object carries only the name and description. All other values come from the editor.
    Core.Calibration.RDIICalibrationInfo pInfo = new Core.Calibration.RDIICalibrationInfo();
    pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

    RDII.frmEditRDIICal frm = new RDII.frmEditRDIICal();
    if (frm.Init(pInfo))
    {
      frm.ShowDialog();
      // The node key is "RDII" plus the name, and it is added only after the editor is confirmed.
      if (frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["RDII"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("RDII" + pInfo.Name, pInfo.Name, 49, 49);
      }
    }
  }

  /// <summary>
  /// Mirrors EditRDIICalibration, but loads the item through the sensitivity lookup, edits it in
  /// the sensitivity form, and files clones under the "RDIISensitivity" root. Both kinds share the
  /// RDIICalibrationInfo type.
  /// </summary>
  public void EditRDIISensitivity(string sName, bool bClone = false)
  {
    Core.Calibration.RDIICalibrationInfo pInfo = AssetService.GetInstance().GetRDIISensitivityInfo(sName);
    if (pInfo == null) return;

    RDII.frmEditRDIISensitivity frm;
    if (bClone)
    {
      Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
      pNameInfo.AssetNameType = Core.Info.AssetNameType.UserDefine8;

      RDII.frmCreateNewRDIICal frmNew = new RDII.frmCreateNewRDIICal();
      // Passing true to Init is what sets this naming dialog apart from the calibration flow.
      if (!frmNew.Init(pNameInfo,true)) return;
      frmNew.ShowDialog();
      if(!frmNew.m_bOK) return;
      if (string.IsNullOrEmpty(pNameInfo.Name)) return;

      //clone RDII
      pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Calibration.RDIICalibrationInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pInfo));
      pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

      frm = new RDII.frmEditRDIISensitivity();
      if (frm.Init(pInfo))
      {
        frm.ShowDialog();
      }

      if (bClone && frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["RDIISensitivity"];
        if (hist_node == null) return;
        // The key is "RDIISensitivity" plus the name. For example, "S1" becomes
        // "RDIISensitivityS1".
        hist_node.Nodes.Add("RDIISensitivity" + pInfo.Name, pInfo.Name, 49, 49);
      }
    }
    else
    {
      frm = new RDII.frmEditRDIISensitivity();
      if (frm.Init(pInfo)) frm.ShowDialog();
    }
  }

  /// <summary>
  /// Creates an empty RDII sensitivity item. The steps and guards match CreateNewRDIICalibration.
  /// </summary>
  public void CreateNewRDIISensitivity()
  {
    Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (pRegInfo == null) return;

    Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
    pNameInfo.AssetNameType = Core.Info.AssetNameType.UserDefine8;

    RDII.frmCreateNewRDIICal frmNew = new RDII.frmCreateNewRDIICal();
    if (!frmNew.Init(pNameInfo,true)) return;
    frmNew.ShowDialog();
    if(!frmNew.m_bOK) return;
    if (string.IsNullOrEmpty(pNameInfo.Name)) return;

    Core.Calibration.RDIICalibrationInfo pInfo = new Core.Calibration.RDIICalibrationInfo();
    pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

    RDII.frmEditRDIISensitivity frm = new RDII.frmEditRDIISensitivity();
    if (frm.Init(pInfo))
    {
      frm.ShowDialog();
      if (frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["RDIISensitivity"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("RDIISensitivity" + pInfo.Name, pInfo.Name, 49, 49);
      }
    }
  }

#endregion

  #region SURGE

  /// <summary>
  /// Opens a surge model by name, either for direct editing or, with bClone set, as a renamed JSON
  /// copy.
  /// </summary>
  public void EditSurgeModel(string sName, bool bClone = false)
  {
    Core.Water.Surge.SurgeModelInfo pInfo = AssetService.GetInstance().GetSurgeModelInfo(sName);
    if (pInfo == null) return;

    Surge.frmEditSurgeModel frm;
    if (bClone)
    {
      Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
      
      Surge.frmCreateNewSurge frmNew = new Surge.frmCreateNewSurge();
      if (!frmNew.Init(pNameInfo)) return;
      frmNew.ShowDialog();
      if(!frmNew.m_bOK) return;
      if (string.IsNullOrEmpty(pNameInfo.Name)) return;

      //clone 
      pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Water.Surge.SurgeModelInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pInfo));
      pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

      frm = new Surge.frmEditSurgeModel();
      // Unlike the RDII clone paths, an editor that fails to initialise ends the clone here.
      if (!frm.Init(pInfo)) return;
      frm.ShowDialog();

      if (bClone && frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["Surge"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("Surge" + pInfo.Name, pInfo.Name, 59, 59);

        // Only the clone and create paths write a log entry. A plain edit logs nothing.
        Logger.AddLog(Core.Info.LogArea.WaterSurge, Core.Info.LogAction.Clone, "Surge", pInfo.Name, "Clone Surge model.");
      }
    }
    else
    {
      frm = new Surge.frmEditSurgeModel();
      if (frm.Init(pInfo)) frm.ShowDialog();
    }
  }
  /// <summary>
  /// Creates an empty surge model, adds a "Surge"-prefixed node once the editor is confirmed, and
  /// logs the creation.
  /// </summary>
  public void CreateNewSurgeModel()
  {
    Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (pRegInfo == null) return;

    Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
    
    Surge.frmCreateNewSurge frmNew = new Surge.frmCreateNewSurge();
    if (!frmNew.Init(pNameInfo)) return;
    frmNew.ShowDialog();
    if(!frmNew.m_bOK) return;
    if (string.IsNullOrEmpty(pNameInfo.Name)) return;

    Core.Water.Surge.SurgeModelInfo pInfo = new Core.Water.Surge.SurgeModelInfo();
    pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

    Surge.frmEditSurgeModel frm = new Surge.frmEditSurgeModel();
    if (frm.Init(pInfo))
    {
      frm.ShowDialog();
      if (frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["Surge"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("Surge" + pInfo.Name, pInfo.Name, 59, 59);
        // The log entry is written only after the node is added, so a missing "Surge" root skips
        // the log as well.
        Logger.AddLog(Core.Info.LogArea.WaterSurge, Core.Info.LogAction.Create, "Surge", pInfo.Name, "Create Surge model.");
      }
    }
  }
  #endregion

  #region LIVEModel
  /// <summary>
  /// Opens a live model by name, or clones it into a renamed JSON copy. Nodes live under the
  /// "ATLive" root.
  /// </summary>
  public void EditLiveModel(string sName, bool bClone = false)
  {
    Core.Calibration.LiveModelInfo pInfo = AssetService.GetInstance().GetLiveModelInfo(sName);
    if (pInfo == null) return;

    frmEditLiveModel frm;
    if (bClone)
    {
      Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();

      Surge.frmCreateNewSurge frmNew = new Surge.frmCreateNewSurge();
      if (!frmNew.Init(pNameInfo)) return;
      frmNew.ShowDialog();
      if (!frmNew.m_bOK) return;
      if (string.IsNullOrEmpty(pNameInfo.Name)) return;

      //clone 
      pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Calibration.LiveModelInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pInfo));
      pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

      frm = new frmEditLiveModel();
      if (!frm.Init(pInfo)) return;
      frm.ShowDialog();

      if (bClone && frm.m_bOK)
      {
        // Cloned items get the key "ATLive" plus the new name. The clone is logged under the
        // WaterLiveModel area.
        TreeNode hist_node = treeViewModel.Nodes["ATLive"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("ATLive" + pInfo.Name, pInfo.Name, 70, 70);

        Logger.AddLog(Core.Info.LogArea.WaterLiveModel, Core.Info.LogAction.Clone, "ATLive", pInfo.Name, "Clone ATLive model.");
      }
    }
    else
    {
      frm = new frmEditLiveModel();
      if (frm.Init(pInfo)) frm.ShowDialog();
    }
  }

  /// <summary>
  /// Creates an empty live model after naming it in its own creation dialog.
  /// </summary>
  public void CreateNewLiveModel()
  {
    Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (pRegInfo == null) return;

    Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();

    frmCreateNewATLive frmNew = new frmCreateNewATLive();
    if (!frmNew.Init(pNameInfo)) return;
    frmNew.ShowDialog();
    if (!frmNew.m_bOK) return;
    if (string.IsNullOrEmpty(pNameInfo.Name)) return;

    Core.Calibration.LiveModelInfo pInfo = new Core.Calibration.LiveModelInfo();
    pInfo.Name = pNameInfo.Name; pInfo.Description = pNameInfo.Comment;

    frmEditLiveModel frm = new frmEditLiveModel();
    if (frm.Init(pInfo))
    {
      frm.ShowDialog();
      if (frm.m_bOK)
      {
        TreeNode hist_node = treeViewModel.Nodes["ATLive"];
        if (hist_node == null) return;
        hist_node.Nodes.Add("ATLive" + pInfo.Name, pInfo.Name, 70, 70);
        Logger.AddLog(Core.Info.LogArea.WaterLiveModel, Core.Info.LogAction.Create, "ATLive", pInfo.Name, "Create ATLive model.");
      }
    }
  }
  #endregion

  #region RISK / COF / LOF / Inspection / Rehab Plan / Renewal Project

  /// <summary>
  /// Creates one analysis item of the requested kind. Each kind has its own info type, editor form
  /// and tree root in treeViewData. Because the method is async void, callers cannot await it and
  /// cannot catch its exceptions.
  /// </summary>
  public async void CreateNewAssetAnalysis(Core.Info.AssetNameType nNameType)
  {
    Core.Info.AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (pRegInfo == null) return;
    
    // The active asset type is stored on the name info. The Project case later uses it to build
    // the save call and the data path.
    var nAssetType = pRegInfo.GetActiveAssetType();

    Core.Info.AssetNameInfo pNameInfo = new Core.Info.AssetNameInfo();
    pNameInfo.AssetNameType = nNameType;
    pNameInfo.AssetType = nAssetType;

    frmCreateNewName frmNew = new frmCreateNewName();
    if (!frmNew.Init(pNameInfo)) return;
    
    // The naming dialog is owned by the WPF main window, whose handle is wrapped for WinForms.
    // Dispatcher.Invoke blocks until the dialog closes, so m_bOK is already set when it is read
    // below.
    System.Windows.Application.Current.Dispatcher.Invoke(delegate
    {
      System.Windows.Window win = System.Windows.Application.Current.MainWindow;
      var interopHelper = new System.Windows.Interop.WindowInteropHelper(win);
      //this is a WinForms window: https://www.codeproject.com/Articles/8584/How-to-get-Window-IWin32Window-with-C
      frmNew.Shown += delegate (object s, EventArgs e) { frmNew.Activate(); };
      frmNew.ShowDialog(new Win32Window(interopHelper.Handle));

    });
    // A cancel or an empty name stops before any item object is built.
    if(!frmNew.m_bOK) return;
    if (string.IsNullOrEmpty(pNameInfo.Name)) return;

    // Unhandled kinds, and the UserDefine9 and UserDefine10 cases, do nothing after the naming
    // dialog.
    switch (nNameType)
    {
      case Core.Info.AssetNameType.AssetInspection:
        // Inspections are only built for non-water registrations. SewerActiveAssetType 0 opens the
        // manhole form and 8 opens the pipe form. Any other value, or a water registration,
        // creates nothing.
        if (!pRegInfo.IsWater() && pRegInfo.SewerActiveAssetType == 0)
        {
          Core.Survey.ManholeInspectionInfo pInspInfo = new Core.Survey.ManholeInspectionInfo();
          pInspInfo.Name = pNameInfo.Name;
          pInspInfo.Comment = pNameInfo.Comment;
          frmManholeInspection frm = new frmManholeInspection();
          // Passing -1 as the second Init argument is shared by both inspection forms when
          // creating a new item.
          if (frm.Init(pInspInfo, -1, false, false))
          {
            frm.ShowDialog();
            if (frm.m_bOK)
            {
              TreeNode inspection_node = treeViewData.Nodes["AssetInspection"];
              if (inspection_node == null) return;
              inspection_node.Nodes.Add("AssetInspection" + pNameInfo.Name, pNameInfo.Name, 2, 2);
              Logger.AddLog(Core.Info.LogArea.Survey, Core.Info.LogAction.Create, "Manhole Inspection", pNameInfo.Name, "Create new inspection.");
            }
          }
        }
        else if (!pRegInfo.IsWater() && pRegInfo.SewerActiveAssetType == 8)
        {
          Core.Survey.PipeInspectionInfo pInspInfo = new Core.Survey.PipeInspectionInfo();
          pInspInfo.Name = pNameInfo.Name;
          pInspInfo.Comment = pNameInfo.Comment;
          frmPipeInspection frm = new frmPipeInspection();
          if (frm.Init(pInspInfo, -1, false, false))
          {
            frm.ShowDialog();
            if (frm.m_bOK)
            {
              TreeNode inspection_node = treeViewData.Nodes["AssetInspection"];
              if (inspection_node == null) return;
              inspection_node.Nodes.Add("AssetInspection" + pNameInfo.Name, pNameInfo.Name, 2, 2);
              Logger.AddLog(Core.Info.LogArea.Survey, Core.Info.LogAction.Create, "Pipe Inspection", pNameInfo.Name, "Create new inspection.");
            }
          }
        }
        break;
      // LOF and COF share COFItemInfo and frmCreateAssetCOFLOF. The first InitAsync argument is
      // false here and true for COF, and that alone separates the two.
      case Core.Info.AssetNameType.LOF:
        Core.Risk.COFItemInfo pLOFInfo = new Core.Risk.COFItemInfo();
        pLOFInfo.Name = pNameInfo.Name;
        pLOFInfo.Comment = pNameInfo.Comment;
        frmCreateAssetCOFLOF frmLOF = new frmCreateAssetCOFLOF();
        // A failed asynchronous initialisation ends the flow before the form is shown.
        if (!await frmLOF.InitAsync(false, false, pLOFInfo)) return;
        frmLOF.ShowDialog();
        if (frmLOF.m_bOK)
        {
          TreeNode lof_node = treeViewData.Nodes["AssetLOF"];
          if (lof_node == null) return;
          lof_node.Nodes.Add("AssetLOF" + pNameInfo.Name, pNameInfo.Name, 62, 62);
          Logger.AddLog(Core.Info.LogArea.RiskAnalysis, Core.Info.LogAction.Create, "LOF", pNameInfo.Name, "Create new LOF.");
        }
        break;
      case Core.Info.AssetNameType.COF:
        Core.Risk.COFItemInfo pCOFInfo = new Core.Risk.COFItemInfo();
        pCOFInfo.Name = pNameInfo.Name;
        pCOFInfo.Comment = pNameInfo.Comment;
        frmCreateAssetCOFLOF frmCOF = new frmCreateAssetCOFLOF();
        if (!await frmCOF.InitAsync(true, false, pCOFInfo)) return;
        frmCOF.ShowDialog();
        if (frmCOF.m_bOK)
        {
          TreeNode cof_node = treeViewData.Nodes["AssetCOF"];
          if (cof_node == null) return;
          // The node key is "AssetCOF" plus the name, under the "AssetCOF" root.
          cof_node.Nodes.Add("AssetCOF" + pNameInfo.Name, pNameInfo.Name, 63, 63);
          Logger.AddLog(Core.Info.LogArea.RiskAnalysis, Core.Info.LogAction.Create, "COF", pNameInfo.Name, "Create new COF.");
        }
        break;
      // A risk item is built from a fresh RiskInfo. Its node is added under "AssetRisk" only after
      // the form is confirmed.
      case Core.Info.AssetNameType.Risk:
        Core.Risk.RiskInfo pRiskInfo = new Core.Risk.RiskInfo();
        pRiskInfo.Name = pNameInfo.Name;
        pRiskInfo.Comment = pNameInfo.Comment;
        frmCreateAssetRisk frmRisk = new frmCreateAssetRisk();
        if (!await frmRisk.InitAsync(pRiskInfo)) return;
        frmRisk.ShowDialog();
        if (frmRisk.m_bOK)
        {
          TreeNode risk_node = treeViewData.Nodes["AssetRisk"];
          if (risk_node == null) return;
          risk_node.Nodes.Add("AssetRisk" + pNameInfo.Name, pNameInfo.Name, 41, 41);
          Logger.AddLog(Core.Info.LogArea.RiskAnalysis, Core.Info.LogAction.Create, "Risk", pNameInfo.Name, "Create new risk.");
        }
        break;
      case Core.Info.AssetNameType.Rehab:
        Core.Rehab.RehabInfo pRehabInfo = new Core.Rehab.RehabInfo();
        pRehabInfo.Name = pNameInfo.Name;
        pRehabInfo.Comment = pNameInfo.Comment;
        // The seed decision tree depends on the registration. Water gets the water seed. Sewer
        // type 0 starts with an empty process list. Any other sewer type gets the sewer seed built
        // with "FacilityID".
        if (pRegInfo.IsWater()) pRehabInfo.RehabProcesses = Core.Rehab.ProcessInfo.GetWaterDecisionTreeSeed();
        else
        {
          if (pRegInfo.SewerActiveAssetType == 0) pRehabInfo.RehabProcesses = new List<Core.Rehab.ProcessInfo>();
          else pRehabInfo.RehabProcesses = Core.Rehab.ProcessInfo.GetSewerDecisionTreeSeed("FacilityID");
        }

        Rehab.frmAssetDecisionTree frmRehab = new Rehab.frmAssetDecisionTree();
        // The true argument is passed when a new rehab plan is created through this path.
        if (!frmRehab.Init(pRehabInfo, true)) return;
        frmRehab.ShowDialog();
        if (frmRehab.m_bOK)
        {
          TreeNode rehab_node = treeViewData.Nodes["AssetRehab"];
          if (rehab_node == null) return;
          rehab_node.Nodes.Add("AssetRehab" + pNameInfo.Name, pNameInfo.Name, 42, 42);
          Logger.AddLog(Core.Info.LogArea.Renew, Core.Info.LogAction.Create, "Rehab Plan", pNameInfo.Name, "Create new rehab plan.");
        }
        break;
      // Project scenarios start with the seed groupings and an empty project list.
      case Core.Info.AssetNameType.Project:
        Core.Rehab.ProjectManagementInfo pProjectInfo = new Core.Rehab.ProjectManagementInfo();
        pProjectInfo.Name = pNameInfo.Name;
        pProjectInfo.Comment = pNameInfo.Comment;
        pProjectInfo.Groupings = Core.Rehab.ProjectGrouping.GetProjectGroupingSeeds();
        pProjectInfo.Projects = new List<Core.Rehab.ProjectContainer>();

        // The project is saved before its grouping dialog opens, and the save result is not
        // checked.
        AssetService.GetInstance().SaveProjectManagementInfoToDB(pNameInfo.AssetType, pProjectInfo);
        var frmProject = new frmAssetProjectGrouping();
        if (!frmProject.Init(pProjectInfo)) return;
        frmProject.ShowDialog();
        // The node depends on the project's .json file existing in the asset data path, not on a
        // dialog result. For example, a project named P1 is looked for as P1.json.
        string sProjectFile = Path.Combine(AssetService.GetInstance().GetAssetDataPath(pNameInfo.AssetType, Core.Info.AssetNameType.Project, true), pNameInfo.Name + ".json");
        if (File.Exists(sProjectFile))
        {
          TreeNode rehab_node = treeViewData.Nodes["Project"];
          if (rehab_node == null) return;
          // ContainsKey prevents a duplicate node when a node for the same project is already
          // present.
          if(!rehab_node.Nodes.ContainsKey("AssetProject" + pNameInfo.Name)) rehab_node.Nodes.Add("AssetProject" + pNameInfo.Name, pNameInfo.Name, 20, 20);
          Logger.AddLog(Core.Info.LogArea.Renew, Core.Info.LogAction.Create, "Project", pNameInfo.Name, "Create new project scenario.");
        }
        break;
      case Core.Info.AssetNameType.UserDefine9:
        break;
      case Core.Info.AssetNameType.UserDefine10:
        break;
    }
  }

  #endregion

  #region UI events

  /// <summary>
  /// Shows the asset context menu on right-click, but only over the six analysis roots or their
  /// direct children. Clicks on any other node show nothing.
  /// </summary>
  private void treeViewData_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
  {
    if (e.Button != System.Windows.Forms.MouseButtons.Right) return;

    Point pt = new Point(e.X, e.Y);
    TreeNode tNode = treeViewData.GetNodeAt(pt);
    if (tNode == null) return;

    // The risk-only entries and batch run start hidden, so an item from an earlier click never
    // keeps them visible.
    mnuSensibilitySeperator.Visible = false;
    mnuAssetSensitivity.Visible = false;
    mnuRiskGrouping.Visible = false;
    mnuAssetBatchRun.Visible = false;

    // A node without a parent is a category root. A root gets no item actions, and only the
    // "AssetRisk" root offers batch run.
    TreeNode node = tNode.Parent;
    if (node == null)
    {
      if (tNode.Name != "AssetInspection" && tNode.Name != "AssetLOF" && tNode.Name != "AssetCOF" &&
        tNode.Name != "AssetRisk" && tNode.Name != "AssetRehab" && tNode.Name != "Project") return;

      mnuAssetEdit.Visible = false;
      mnuActivate.Visible = false;
      mnuAssetClone.Visible = false;
      mnuAssetSeperator.Visible = false;
      mnuAssetDelete.Visible = false;
      mnuAssetBatchRun.Visible = tNode.Name == "AssetRisk";
    }
    else
    {
      if (node.Name != "AssetInspection" && node.Name != "AssetLOF" && node.Name != "AssetCOF" &&
        node.Name != "AssetRisk" && node.Name != "AssetRehab" && node.Name != "Project") return;

      mnuAssetEdit.Visible = true;
      // Activate is hidden for LOF, COF and Project items. It stays visible for inspections, risks
      // and rehab plans.
      mnuActivate.Visible = node.Name != "AssetLOF" && node.Name != "AssetCOF" && node.Name != "Project";
      mnuAssetClone.Visible = true;
      mnuAssetSeperator.Visible = true;
      mnuAssetDelete.Visible = true;
      // The sensitivity separator, sensitivity entry and risk grouping are shown only for items
      // under "AssetRisk".
      mnuSensibilitySeperator.Visible = node.Name == "AssetRisk";
      mnuAssetSensitivity.Visible = node.Name == "AssetRisk";
      mnuRiskGrouping.Visible = node.Name == "AssetRisk";
    }

    // The click point is in tree coordinates, so it is converted to screen and then to this
    // control's coordinates, because the menu is shown relative to this control.
    Point pt1 = treeViewData.PointToScreen(pt);
    Point pt2 = this.PointToClient(pt1);
    contextMenuAsset.Show(this, pt2);
  }
  /// <summary>
  /// Routes a double-click on fixed report nodes by their key. Other nodes are routed by their
  /// parent key and display text. After any routing that passes its early returns, the ArcGIS
  /// project is marked dirty.
  /// </summary>
  private void treeViewData_NodeMouseDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
  {
    // A right double-click is ignored so that it does not clash with the context menu handled in
    // MouseUp.
    if (e.Button == MouseButtons.Right) return;

    if (e.Node == null) return;
    var pNode = e.Node;
    if (pNode == null) return;
    string sName = pNode.Name;
    string sText = pNode.Text;
    string sPrentName = "";
    if (pNode.Parent != null)
    {
      sPrentName = pNode.Parent.Name;
    }

    // Fixed nodes are matched by key and open launchers or reports directly, without registration
    // info.
    switch (sName)
    {
      case "CCTVInspection": AssetModule.LuanchInspectionManager(); break;
      case "DefectCode": AssetModule.LuanchDefectCode(); break;
      case "RehabCost": AssetModule.LuanchRehabCost(); break;

      //ML Report
      case "AIFailurePredictionResults": AssetModule.AssetRiskDetailReport(Report.DetailReportType.FailurePredictResult); break;
      case "AIFailurePredictionChart": AssetModule.FailurePrediction(); break;
      case "AIFailureRootCause": AssetModule.LaunchPFI(MLAppType.FailurePrediction); break;
      case "AIAnomalyDetection": AssetModule.LaunchAnomalyDetectionReport(); break;
      case "AITSForecast": AssetModule.LaunchTSForecastReport(); break;
      //Risk
      case "RiskResults": AssetModule.AssetRiskDetailReport(Report.DetailReportType.RiskResult); break;
      //Load Forecast
      case "AILoadForecast": AssetModule.AssetRiskDetailReport(Report.DetailReportType.LoadForecastResult); break;
      //Rehab
      case "RehabAI": AssetModule.AssetRiskDetailReport(Report.DetailReportType.MLRootCauseRecommendation); break;
      case "RehabDecisionTree": AssetModule.AssetRiskDetailReport(Report.DetailReportType.RehabResult); break;
      case "RehabLCCA": AssetModule.AssetRiskDetailReport(Report.DetailReportType.LCCARehabPlan); break;
      // The RUL node always opens the RUL editor on the item named "Base".
      case "AssetRUL": AssetModule.EditRULInfo("Base"); break;
      case "RULReport": AssetModule.AssetRiskDetailReport(Report.DetailReportType.RULResult); break;
      case "FailurePredictionSummary": AssetModule.LaunchReport(SummaryReportType.FailurePrediction); break;
      case "RiskSummary": AssetModule.LaunchReport(SummaryReportType.RiskSummary); break;
      // Item nodes have keys built from their prefix and name, so they fall through to this
      // branch, which works from the parent key and the display text.
      default:
        Core.Info.AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
        if (pInfo == null) return;

        // An empty display text, or missing registration info, returns before the project is
        // marked dirty.
        if (string.IsNullOrEmpty(sText)) return;
        // The display text may carry an "(Active)" marker. The first token before it is taken as
        // the item name passed to the editors and reports.
        sName = Core.Utl.StringHandling.GetFirstToken(sText, "(Active)");
        if (sPrentName == "AssetInspection")
        {
          // Inspection items open the manhole editor when SewerActiveAssetType is 0 and the pipe
          // editor when it is 8. Other values open nothing.
          if (pInfo.SewerActiveAssetType == 0) AssetModule.EditManholeInspection(sName);
          else if (pInfo.SewerActiveAssetType == 8) AssetModule.EditPipeInspection(sName);
        }
        else if (sPrentName == "AssetLOF")
        {
          AssetModule.AssetRiskDetailReport(Report.DetailReportType.LOFResult, null, sName);
        }
        else if (sPrentName == "AssetCOF")
        {
          AssetModule.AssetRiskDetailReport(Report.DetailReportType.COFResult, null, sName);
        }
        else if (sPrentName == "AssetRisk")
        {
          AssetModule.AssetRiskDetailReport(Report.DetailReportType.RiskResult, null, sName);
        }
        else if (sPrentName == "AssetRehab")
        {
          AssetModule.AssetRiskDetailReport(Report.DetailReportType.RehabResult, null, sName);
        }
        else if (sPrentName == "Project")
        {
          // Project items open the grouping report rather than a detail report.
          AssetModule.LuanchProjectGroupReport(sName);
        }
        break;
    }
    // This also runs when no case matched a node, so any double-click that survives the guards
    // above flags the project as changed.
    ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
  }
  #endregion
}
