/*
 * Static editor entry points on the module that open modal dialogs to create, clone or edit named
 * data sets of the loaded model: pump operating curves, transects, time series, streets,
 * pollutants, land uses, aquifers, snow packs and unit hydrograph groups. Each method reads the
 * current model from ModelService and looks the item up by ID. An empty ID or the clone flag leads
 * through frmCreateAsset, which supplies a new ID, and then into the type's editor form; a found
 * ID without the clone flag opens the editor on the existing object. New objects are added to the
 * model list and the document tree only after the editor reports m_bSave, so a dialog closed
 * without saving adds nothing to the model. A clone starts from the looked-up source object, so a
 * clone call needs an existing ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Modularity;
using Prism.Regions;
using CyneTra.Core.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.AquaView.Contracts;
using Prism.Unity;
using Unity;
using System.ComponentModel;
using ArcGIS.Core.Geometry;
using CyneTra.Core.Info;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Dialogs;
using MaxRev.Gdal.Core;
using OSGeo.GDAL;
using OSGeo.OGR;
using OSGeo.OSR;
using CyneTra.AssetModule;
using CyneTra.Application;
using Newtonsoft.Json;
using CyneTra.AssetModule.Surge;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Creates, clones or edits a pump operating curve in the water model and returns the curve
        /// ID the caller should use afterwards. The result starts as sID and is replaced only when
        /// a new curve is saved, and every early exit returns an empty string. For example,
        /// EditPumpOpCurve("C1", true) with the curve form closed without saving returns "C1",
        /// while saving that clone as "C2" returns "C2". When nSubType is not -1 it is cast
        /// directly to WaterCurveType, and sNewTag becomes the tag of any new curve.
        /// </summary>
        public static string EditPumpOpCurve(string sID, bool bClone = false, float[][] pCloneData=null, int nSubType = -1, string sNewTag = "")
		{
 string sNewID=sID;
 // The register is not used anywhere else in this method; a missing register on its own ends the
 // call with an empty result.
 AssetRegInfo oAssetReg = AssetService.GetInstance().AssetRegInfo;
 if (oAssetReg == null) return "";
 // Curves come from the water model (ModelService.ModelInfo), not from the SWMM model the other
 // editors use. A missing Curves list ends the call instead of being created.
 WaterModelInfo oModelInfo = ModelService.GetInstance().ModelInfo;
 if (oModelInfo == null) return "";
 if (oModelInfo.Curves == null) return "";
 Curve oCurve = null;
 // The lookup runs only for a non-empty ID. If no curve matches, the user is warned and the call
 // returns an empty string, so neither an edit nor a clone of an unknown ID reaches a dialog.
 if (!string.IsNullOrEmpty(sID))
 {
     oCurve=oModelInfo.Curves.FirstOrDefault(p => p.ID==sID);
     if (oCurve == null)
     {
         ServiceModule.ShowMsg("Could not find Curve '" + sID + "'.", MessageCategory.Warning);
         return "";
     }
 }
 // An empty ID means a brand-new curve and bClone means a copy of the found one, and both take
 // this create path. Only a non-empty ID without bClone reaches the edit branch below.
 if (string.IsNullOrEmpty(sID) || bClone)       
 {
     // The AssetID and Comment of oAssetInfo are read after this dialog to name and describe the
     // new curve. A failed Init or a dialog closed without OK ends the call before any curve is
     // built.
     AssetInfo oAssetInfo = new AssetInfo(AssetIDType.PumpCurve);
     frmCreateAsset oFrmAsset = new frmCreateAsset();
     if (!oFrmAsset.Init(oAssetInfo, true)) return "";
     
     oFrmAsset.ShowDialog();
     if (!oFrmAsset.m_bOK) return "";

     // The new curve takes its ID and description from the create dialog and its tag from sNewTag,
     // whether or not it is a clone, so a clone does not inherit the tag of its source.
     Curve oNewCurve = new Curve();
     oNewCurve.ID = oAssetInfo.AssetID;
     oNewCurve.Description = oAssetInfo.Comment;
     oNewCurve.Tag = sNewTag;
     if (nSubType > -1)
     {
        oNewCurve.Type = ((WaterCurveType)nSubType);
     }

     // For a clone, pCloneData is used when the caller supplies it; otherwise the Values of the
     // source curve are used.
     if (bClone)
     {
      if(pCloneData!=null)
         oNewCurve.Values=pCloneData;
      else
       oNewCurve.Values = oCurve.Values;
     }
     // The save check below runs whether or not Init succeeded, so keeping the curve depends only
     // on m_bSave.
     frmSurgePumpOpCurve oFrmPumpOpCurve = new frmSurgePumpOpCurve();
     if (oFrmPumpOpCurve.Init(oNewCurve, true))
     {
      oFrmPumpOpCurve.ShowDialog();
     }


     // Only a saved curve is added to the model, shown in the document tree with its description
     // and tag, and logged. This is the only place where sNewID changes.
     if (oFrmPumpOpCurve.m_bSave)
     {
        oModelInfo.Curves.Add(oNewCurve);
        DocWinData.Instance.AddCurveToTree(oNewCurve.ID, oNewCurve.Description, oNewCurve.Tag);
        sNewID = oNewCurve.ID;
        Logger.AddLog(LogArea.DataModel, LogAction.Create, "Curve", oNewCurve.ID, "Create new Curve.");
     }
   }
 else
 if(oCurve!=null)
 {
   // The form is given the model's own curve object. Its tag is captured first so the tree is
   // rebuilt only when a save changed the tag.
   frmSurgePumpOpCurve oFrmPumpOpCurve = new frmSurgePumpOpCurve();
   string sOldTag = oCurve.Tag;
   if (oFrmPumpOpCurve.Init(oCurve, false))
   {
     oFrmPumpOpCurve.ShowDialog();
     if (oFrmPumpOpCurve.m_bSave)
     {
      // A changed tag triggers a full refresh of the curve tree. Saves that keep the same tag
      // leave the tree as it is.
      if (sOldTag != oCurve.Tag)
      {
          DocWinData.Instance.RefreshCurveTree(true);
      }
      Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Curve", oCurve.ID, "Edit Curve data.");
     }
   }
 }
 return sNewID;
}

        /// <summary>
        /// Creates, clones or edits a SWMM transect, matched on AssetId, and returns nothing. Like
        /// the curve editor it stops when the asset register is missing, but it creates an empty
        /// Transects list when needed instead of giving up.
        /// </summary>
        public static void EditTransect(string sID, bool bClone = false)
        {
            AssetRegInfo oAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (oAssetReg == null) return;

            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            // Creating the list here lets the lookup and the later Add run on a model that has no
            // transects yet.
            if (oModelInfo.Transects == null) oModelInfo.Transects = new List<CyneTra.Editor.SWMM.Transect>();

            CyneTra.Editor.SWMM.Transect oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.Transects.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find Transect '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            // This is the create path for a new ID or a clone. When bClone is set with a non-empty
            // ID, the lookup above has already set oObj or returned.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.TransectSect);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                // This is the only editor in this group that initialises frmCreateAsset with
                // false.
                if (!oFrmAsset.Init(oAssetInfo, false)) return;
                
                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                CyneTra.Editor.SWMM.Transect oObjNew = new CyneTra.Editor.SWMM.Transect();
                oObjNew.AssetId = oAssetInfo.AssetID;
                // The clone receives only the Values of its source. Every other member of the new
                // transect keeps the value set by its constructor, unlike the JSON copies made for
                // streets, pollutants and the rest.
                if (bClone)
                {
                    oObjNew.Values = oObj.Values;
                }

                CyneTra.ModelModule.SWMM.frmTransect oFrmObj = new CyneTra.ModelModule.SWMM.frmTransect();
                if (oFrmObj.Init(oObjNew, true))
                {
                    oFrmObj.ShowDialog();
                }

                // A new transect is added to the model, the tree and the log only after the form
                // reports a save.
                if (oFrmObj.m_bSave)
                {
                    oModelInfo.Transects.Add(oObjNew);
                    DocWinData.Instance.AddTransectToTree(oObjNew.AssetId);
                    Logger.AddLog(LogArea.DataModel, LogAction.Create, "Transect", oObjNew.AssetId, "Create Transect data.");
                }
            }
            else if (oObj != null)
            {
                // The form works on the transect stored in the model. A save only writes a log
                // entry and does not touch the tree.
                CyneTra.ModelModule.SWMM.frmTransect oFrmObj = new CyneTra.ModelModule.SWMM.frmTransect();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave) Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Transect", oObj.AssetId, "Edit Transect data.");
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a SWMM time series matched on AssetId. Unlike the other SWMM
        /// editors, the TimeSeries list is created only just before a new series is added. sNewTag
        /// applies only to a brand-new series, because a clone takes the tag of its source.
        /// </summary>
        public static void EditTimeseries(string sID, bool bClone = false, string sNewTag="")
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;


            CyneTra.Editor.SWMM.TimeSeries oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.TimeSeries.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find Time Series '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            // Create path, taken for an empty ID or a clone. The create dialog must succeed before
            // either branch below builds an object.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.TimeSeries);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                // In a clone, the new series takes the Values and Tag of its source by direct
                // assignment rather than through the JSON round trip the street editor uses. Its
                // ID comes from the create dialog.
                if (bClone)
                {
                    CyneTra.Editor.SWMM.TimeSeries oObjNew = new CyneTra.Editor.SWMM.TimeSeries();
                    oObjNew.AssetId = oAssetInfo.AssetID;
                    oObjNew.Values = oObj.Values;
                    oObjNew.Tag = oObj.Tag;

                    frmTimeseries oFrmObj = new frmTimeseries();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }

                    // A saved clone is added to the model and to the tree under its tag. The log
                    // entry uses the string area "DigitalTwin" and the action "Clone" instead of
                    // the LogArea and LogAction enums.
                    if (oFrmObj.m_bSave)
                    {
                        if (oModelInfo.TimeSeries == null) oModelInfo.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
                        oModelInfo.TimeSeries.Add(oObjNew);
                        DocWinData.Instance.AddTimeseriesToTree(oObjNew.AssetId, oObjNew.Tag);
                        Logger.AddLog("DigitalTwin", "Clone", "Time Series", oObjNew.AssetId, "Clone Time Series data.");
                    }
                }
                else
                {
                    // oObj is null on this path, so the variable is reused for the new series. The
                    // series starts with an empty list of string-array rows and the caller's tag.
                    oObj = new CyneTra.Editor.SWMM.TimeSeries();
                    oObj.AssetId = oAssetInfo.AssetID;
                    oObj.Values = new List<string[]>();
                    oObj.Tag = sNewTag;

                    frmTimeseries oFrmObj = new frmTimeseries();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }

                    // The list is created if needed before the Add. The tree entry receives the
                    // tag so the new series appears with it.
                    if (oFrmObj.m_bSave)
                    {
                        if (oModelInfo.TimeSeries == null) oModelInfo.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
                        oModelInfo.TimeSeries.Add(oObj);
                        DocWinData.Instance.AddTimeseriesToTree(oObj.AssetId, oObj.Tag);
                        Logger.AddLog(LogArea.DataModel, LogAction.Create, "Time Series", oObj.AssetId, "Create new Time Series.");
                    }
                }
            }
            else if (oObj != null)
            {
                frmTimeseries oFrmObj = new frmTimeseries();
                // The old tag is kept so that the time series tree is refreshed only when a saved
                // edit changed it.
                string sOldTag = oObj.Tag;
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave)
                    {
                        if (sOldTag != oObj.Tag)
                        {
                            DocWinData.Instance.RefreshTimeseriesTree();
                        }
                        Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Time Series", oObj.AssetId, "Edit Time Series data.");
                    }
                }
            }
        }
        /// <summary>
        /// Creates, clones or edits a SWMM street matched on AssetId. A missing Streets list is
        /// created first, so the lookup and the later Add always have a list to work on.
        /// </summary>
        public static void EditStreet(string sID, bool bClone = false)
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            if (oModelInfo.Streets == null) oModelInfo.Streets = new List<CyneTra.Editor.SWMM.Street>();

            CyneTra.Editor.SWMM.Street oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.Streets.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find street '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            // An empty ID or bClone leads to the create dialog for a Street asset. Closing that
            // dialog without OK ends the call with nothing changed.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.Street);

                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                if (bClone)
                {
                    // The clone is made by serialising the source street to JSON and reading it
                    // back with Json.NET. This gives a separate object graph, so edits to the copy
                    // in the form do not reach the source. Only members that Json.NET serialises
                    // are carried over.
                    CyneTra.Editor.SWMM.Street oObjNew = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Street>(JsonConvert.SerializeObject(oObj));

                    // The copied AssetId is replaced with the ID from the create dialog, so the
                    // clone and its source do not share an ID.
                    oObjNew.AssetId = oAssetInfo.AssetID;
                    CyneTra.Editor.SWMM.frmStreet oFrmObj = new CyneTra.Editor.SWMM.frmStreet();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }

                    // The copy is added to the model and tree only on save. The log entry records
                    // the source street's AssetId with LogAction.Copy.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Streets.Add(oObjNew);
                        DocWinData.Instance.AddStreetToTree(oObjNew.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Copy, "Street", oObj.AssetId, "Clone Street data.");
                    }
                }
                else
                {
                    // A brand-new street starts from constructor defaults and gets only its ID
                    // from the create dialog.
                    oObj = new CyneTra.Editor.SWMM.Street();
                    oObj.AssetId = oAssetInfo.AssetID;

                    CyneTra.Editor.SWMM.frmStreet oFrmObj = new CyneTra.Editor.SWMM.frmStreet();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // The street joins the model, the tree and the log only when the form reports
                    // a save.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Streets.Add(oObj);
                        DocWinData.Instance.AddStreetToTree(oObj.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Street", oObj.AssetId, "Edit Street data.");
                    }
                }
            }
            else if (oObj != null)
            {
                // The form works on the stored street. A save adds only a log entry.
                CyneTra.Editor.SWMM.frmStreet oFrmObj = new CyneTra.Editor.SWMM.frmStreet();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave) Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Street", oObj.AssetId, "Edit Street data.");
                }
            }
        }
        /// <summary>
        /// Creates, clones or edits a SWMM pollutant using the same lookup, create-dialog and
        /// editor-form sequence as the street editor, with frmPollutant as the editor.
        /// </summary>
        public static void EditPollutant(string sID, bool bClone = false)
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            if (oModelInfo.Pollutants == null) oModelInfo.Pollutants = new List<CyneTra.Editor.SWMM.Pollutant>();

            CyneTra.Editor.SWMM.Pollutant oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.Pollutants.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find pollutant '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            // The Pollutant create dialog must return OK before a new or cloned pollutant is
            // built.
            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.Pollutant);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                if (bClone)
                {
                    // The JSON round trip gives a separate copy of the source pollutant, and its
                    // ID is then replaced by the one just chosen.
                    CyneTra.Editor.SWMM.Pollutant oObjNew = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Pollutant>(JsonConvert.SerializeObject(oObj));
                    oObjNew.AssetId = oAssetInfo.AssetID;

                    CyneTra.Editor.SWMM.frmPollutant oFrmObj = new CyneTra.Editor.SWMM.frmPollutant();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // On save the cloned pollutant is added to the model and the tree. No log
                    // entry is written on this path.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Pollutants.Add(oObjNew);
                        DocWinData.Instance.AddPollutantToTree(oObjNew.AssetId);
                    }
                }
                else
                {
                    // A brand-new pollutant keeps its constructor defaults apart from the ID taken
                    // from the create dialog.
                    oObj = new CyneTra.Editor.SWMM.Pollutant();
                    oObj.AssetId = oAssetInfo.AssetID;

                    CyneTra.Editor.SWMM.frmPollutant oFrmObj = new CyneTra.Editor.SWMM.frmPollutant();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // Only a saved pollutant is added to the model list and the tree.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Pollutants.Add(oObj);
                        DocWinData.Instance.AddPollutantToTree(oObj.AssetId);
                    }
                }
            }
            else if (oObj != null)
            {
                // The existing pollutant is passed to the form directly, and m_bSave is not read
                // on this path.
                CyneTra.Editor.SWMM.frmPollutant oFrmObj = new CyneTra.Editor.SWMM.frmPollutant();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Creates, clones or edits a SWMM land use with frmLanduse, following the same
        /// create-or-edit sequence as the other SWMM editors.
        /// </summary>
        public static void EditLanduse(string sID, bool bClone = false)
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            // An empty Landuses list is created when missing, so a model with no land uses can
            // still take a new one.
            if (oModelInfo.Landuses == null) oModelInfo.Landuses = new List<CyneTra.Editor.SWMM.Landuse>();

            CyneTra.Editor.SWMM.Landuse oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.Landuses.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find land use '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.Landuse);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                if (bClone)
                {
                    // The clone is a JSON copy of the source land use with the new ID from the
                    // create dialog put in place of the copied one.
                    CyneTra.Editor.SWMM.Landuse oObjNew = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Landuse>(JsonConvert.SerializeObject(oObj));
                    oObjNew.AssetId = oAssetInfo.AssetID;

                    CyneTra.ModelModule.SWMM.frmLanduse oFrmObj = new CyneTra.ModelModule.SWMM.frmLanduse();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // A saved clone is added to the model and the tree. The Copy entry in the log
                    // names the source land use's AssetId.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Landuses.Add(oObjNew);
                        DocWinData.Instance.AddLanduseToTree(oObjNew.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Copy, "Landuse", oObj.AssetId, "Clone Landuse data.");
                    }
                }
                else
                {
                    // The new land use starts from defaults with only the chosen ID set.
                    oObj = new CyneTra.Editor.SWMM.Landuse();
                    oObj.AssetId = oAssetInfo.AssetID;

                    CyneTra.ModelModule.SWMM.frmLanduse oFrmObj = new CyneTra.ModelModule.SWMM.frmLanduse();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // The land use is kept and logged as a Create only after the form reports a
                    // save.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Landuses.Add(oObj);
                        DocWinData.Instance.AddLanduseToTree(oObj.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Create, "Landuse", oObj.AssetId, "Create Landuse data.");                        
                    }
                
                }
            }
            else if (oObj != null)
            {
                // The edit path logs only when the form reports a save.
                CyneTra.ModelModule.SWMM.frmLanduse oFrmObj = new CyneTra.ModelModule.SWMM.frmLanduse();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave) Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Landuse", oObj.AssetId, "Edit Landuse data.");
                }
            }
        }
        /// <summary>
        /// Creates, clones or edits a SWMM aquifer with frmAquifer, following the same
        /// create-or-edit sequence and list handling as the land use editor.
        /// </summary>
        public static void EditAquifer(string sID, bool bClone = false)
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            if (oModelInfo.Aquifers == null) oModelInfo.Aquifers = new List<CyneTra.Editor.SWMM.Aquifer>();

            CyneTra.Editor.SWMM.Aquifer oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.Aquifers.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find aquifer '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                // The Aquifer create dialog supplies the ID for both new and cloned aquifers.
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.Aquifer);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                if (bClone)
                {
                    // A JSON round trip copies the source aquifer into a separate object before
                    // its ID is replaced.
                    CyneTra.Editor.SWMM.Aquifer oObjNew = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Aquifer>(JsonConvert.SerializeObject(oObj));
                    oObjNew.AssetId = oAssetInfo.AssetID;

                    CyneTra.Editor.SWMM.frmAquifer oFrmObj = new CyneTra.Editor.SWMM.frmAquifer();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // A saved copy is added to the model and the tree. The log entry uses the
                    // source aquifer's AssetId with LogAction.Copy.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Aquifers.Add(oObjNew);
                        DocWinData.Instance.AddAquiferToTree(oObjNew.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Copy, "Aquifer", oObj.AssetId, "Clone Aquifer data.");
                    }
                }
                else
                {
                    // A new aquifer has only its AssetId set before the form opens.
                    oObj = new CyneTra.Editor.SWMM.Aquifer();
                    oObj.AssetId = oAssetInfo.AssetID;

                    CyneTra.Editor.SWMM.frmAquifer oFrmObj = new CyneTra.Editor.SWMM.frmAquifer();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // The model, the tree and the log change only when the form reports a save.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.Aquifers.Add(oObj);
                        DocWinData.Instance.AddAquiferToTree(oObj.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Create, "Aquifer", oObj.AssetId, "Create Aquifer data.");
                    }

                }
            }
            else if (oObj != null)
            {
                // The form edits the stored aquifer, and only a save writes an Edit log entry.
                CyneTra.Editor.SWMM.frmAquifer oFrmObj = new CyneTra.Editor.SWMM.frmAquifer();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave) Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Aquifer", oObj.AssetId, "Edit Aquifer data.");
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a SWMM snow pack with frmSnowPack. The SnowPacks list is
        /// created on demand and items are matched on AssetId.
        /// </summary>
        public static void EditSnowPack(string sID, bool bClone = false)
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            if (oModelInfo.SnowPacks == null) oModelInfo.SnowPacks = new List<CyneTra.Editor.SWMM.SnowPack>();

            CyneTra.Editor.SWMM.SnowPack oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.SnowPacks.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find Snow Pack '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                // New and cloned snow packs both take their ID from a SnowPack create dialog.
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.SnowPack);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                if (bClone)
                {
                    // The cloned snow pack is a JSON copy of its source, so the form can change it
                    // without affecting the original, and the ID is replaced after the copy is
                    // made.
                    CyneTra.Editor.SWMM.SnowPack oObjNew = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.SnowPack>(JsonConvert.SerializeObject(oObj));
                    oObjNew.AssetId = oAssetInfo.AssetID;

                    CyneTra.ModelModule.SWMM.frmSnowPack oFrmObj = new CyneTra.ModelModule.SWMM.frmSnowPack();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // On save the clone is added to the model and the tree and logged as a Copy
                    // under the source snow pack's ID.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.SnowPacks.Add(oObjNew);
                        DocWinData.Instance.AddSnowPackToTree(oObjNew.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Copy, "Snow Pack", oObj.AssetId, "Clone Snow Pack data.");
                    }
                }
                else
                {
                    // A new snow pack gets only its ID before the form opens.
                    oObj = new CyneTra.Editor.SWMM.SnowPack();
                    oObj.AssetId = oAssetInfo.AssetID;

                    CyneTra.ModelModule.SWMM.frmSnowPack oFrmObj = new CyneTra.ModelModule.SWMM.frmSnowPack();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.SnowPacks.Add(oObj);
                        DocWinData.Instance.AddSnowPackToTree(oObj.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Create, "Snow Pack", oObj.AssetId, "Create Snow Pack data.");                        
                    }

                }
            }
            else if (oObj != null)
            {
                // An existing snow pack is edited directly, and an Edit entry is logged only on
                // save.
                CyneTra.ModelModule.SWMM.frmSnowPack oFrmObj = new CyneTra.ModelModule.SWMM.frmSnowPack();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave) Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Snow Pack", oObj.AssetId, "Edit Snow Pack data.");
                }
            }

        }

        /// <summary>
        /// Creates, clones or edits a SWMM unit hydrograph group, stored in UHGroups and edited
        /// with frmUH, using the same create-or-edit sequence as the editors above.
        /// </summary>
        public static void EditUH(string sID, bool bClone = false)
        {
            SWMMModelInfo oModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (oModelInfo == null) return;

            if (oModelInfo.UHGroups == null) oModelInfo.UHGroups = new List<CyneTra.Editor.SWMM.UHGroup>();

            CyneTra.Editor.SWMM.UHGroup oObj = null;
            if (!string.IsNullOrEmpty(sID))
            {
                oObj = oModelInfo.UHGroups.FirstOrDefault(p => p.AssetId == sID);
                if (oObj == null)
                {
                    ServiceModule.ShowMsg("Could not find unit hydrograph '" + sID + "'.", MessageCategory.Warning);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) || bClone)
            {
                // The create dialog uses the UnitHydrographGroup asset type to supply the new
                // group's ID.
                AssetInfo oAssetInfo = new AssetInfo(AssetIDType.UnitHydrographGroup);
                frmCreateAsset oFrmAsset = new frmCreateAsset();
                if (!oFrmAsset.Init(oAssetInfo, true)) return;

                oFrmAsset.ShowDialog();
                if (!oFrmAsset.m_bOK) return;

                if (bClone)
                {
                    // The clone is a Json.NET copy of the whole source group, with the new ID put
                    // in place of the copied one.
                    CyneTra.Editor.SWMM.UHGroup oObjNew = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.UHGroup>(JsonConvert.SerializeObject(oObj));
                    oObjNew.AssetId = oAssetInfo.AssetID;

                    CyneTra.ModelModule.SWMM.frmUH oFrmObj = new CyneTra.ModelModule.SWMM.frmUH();
                    if (oFrmObj.Init(oObjNew, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    // A saved clone is added to the model and the tree. The log entry names the
                    // source group with LogAction.Copy.
                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.UHGroups.Add(oObjNew);
                        DocWinData.Instance.AddUHToTree(oObjNew.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Copy, "Unit Hydrograph", oObj.AssetId, "Clone unit hydrograph data.");
                    }
                }
                else
                {
                    // A new group starts from defaults with only the chosen ID set.
                    oObj = new CyneTra.Editor.SWMM.UHGroup();
                    oObj.AssetId = oAssetInfo.AssetID;

                    CyneTra.ModelModule.SWMM.frmUH oFrmObj = new CyneTra.ModelModule.SWMM.frmUH();
                    if (oFrmObj.Init(oObj, true))
                    {
                        oFrmObj.ShowDialog();
                    }


                    if (oFrmObj.m_bSave)
                    {
                        oModelInfo.UHGroups.Add(oObj);
                        DocWinData.Instance.AddUHToTree(oObj.AssetId);
                        Logger.AddLog(LogArea.DataModel, LogAction.Create, "Unit Hydrograph", oObj.AssetId, "Create unit hydrograph data.");
                    }

                }
            }
            else if (oObj != null)
            {
                // The stored group is edited directly, and only a save writes the Edit log entry.
                CyneTra.ModelModule.SWMM.frmUH oFrmObj = new CyneTra.ModelModule.SWMM.frmUH();
                if (oFrmObj.Init(oObj, false))
                {
                    oFrmObj.ShowDialog();
                    if (oFrmObj.m_bSave) Logger.AddLog(LogArea.DataModel, LogAction.Edit, "Unit Hydrograph", oObj.AssetId, "Edit unit hydrograph data.");
                }
            }

        }
    }
}
