/*
 * Static entry points that open modal editors for model support data (patterns, curves, transects,
 * time series, streets, pollutants and land uses), plus two fire flow commands. Each editor
 * follows the same path. It gets the active model from ModelService and, when given an ID, looks
 * up the existing item. An empty ID or a clone request goes through frmCreateAsset and a
 * type-specific dialog to build a new item; otherwise the found item is edited in place. A new
 * item joins the model list and the DocWinData tree only when its dialog sets m_bSave, and most
 * branches then write a Logger entry. Patterns and curves choose water or SWMM classes from
 * AssetRegInfo.IsWater(), while the other editors work only on the SWMM model.
 */
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Water.Editing;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Project;
using CyneTra.Core.Rule;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Editor.Editing;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Water;
using CyneTra.Editor.Water.Editing;
using CyneTra.Geo;
using CyneTra.Geo.Hydraulic;
using CyneTra.IO;
using CyneTra.IO.Water;
using CyneTra.ModelModule.SWMM;
using MaxRev.Gdal.Core;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Modularity;
using Shapes = CyneTra.Editor.Water.Shapes;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Opens the dialog for running several fire flow zones in one batch. When Init returns
        /// false the dialog is never shown, so nothing runs.
        /// </summary>
        public static void BatchRunFireflow()
        {
            // The form is created fresh on each call, so no selection or state carries over from
            // an earlier batch run.
            frmRunMultipleFFZones frm = new frmRunMultipleFFZones();
            if (!frm.Init()) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Creates a fire flow zone in two dialog steps. A name form first fills an AssetNameInfo.
        /// Then frmSystemSafety edits a FireflowZoneInfo seeded with that name and comment. The
        /// tree and the log are updated only after the second dialog sets m_bOK.
        /// </summary>
        public static void CreateNewFireflowZone()
        {
            // Without asset registration info the command does nothing, although the value itself
            // is not used further in this method.
            CyneTra.Core.Info.AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return;

            AssetNameInfo pAssetNameInfo = new AssetNameInfo();
            frmCreateNewFireflowZone frm = new frmCreateNewFireflowZone();
            if (!frm.Init(pAssetNameInfo)) return;
            frm.ShowDialog();
            // Cancelling the name form, or confirming it with an empty name, ends the command
            // before any zone object is built.
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pAssetNameInfo.Name)) return;

            // The name form's Comment becomes the zone Description, so whatever was typed there
            // shows up as the zone's description in the second dialog.
            FireflowZoneInfo pFFZInfo = new FireflowZoneInfo();
            pFFZInfo.Name = pAssetNameInfo.Name;
            pFFZInfo.Description = pAssetNameInfo.Comment;

            frmSystemSafety frmFFZ = new frmSystemSafety();
            // If Init fails, the zone object is dropped without a message and nothing reaches the
            // tree.
            if (frmFFZ.Init(pFFZInfo))
            {
                frmFFZ.ShowDialog();
                if (frmFFZ.m_bOK)
                {
                    // Only the zone name is passed to the tree, so the name is what identifies the
                    // zone there.
                    DocWinData.Instance.AddFireflowToTree(pFFZInfo.Name);
                    Logger.AddLog(LogArea.FIREFLOW, LogAction.ADD, "Fire Flow", pFFZInfo.Name, "Create Fire Flow scenario.");
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a pattern. An empty sID means create. A non-empty sID with
        /// bClone copies that pattern under a new ID. Otherwise the found pattern is edited in
        /// place. sNewTag is applied only to freshly created patterns, while clones keep the source
        /// tag.
        /// </summary>
        public static void EditPattern(string sID, bool bClone = false, string sNewTag = "")
        {
            CyneTra.Core.Info.AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return;
            // The registered asset type chooses between water patterns
            // (CyneTra.Core.Water.Pattern, matched on ID) and SWMM patterns
            // (CyneTra.Editor.SWMM.Pattern, matched on AssetId).
            if (regInfo.IsWater())
            {
                //water
                WaterModelInfo info = ModelService.GetInstance().ModelInfo;
                if (info == null) return;
                // A water model with no pattern list is left untouched and the command ends,
                // unlike the SWMM branch, which creates an empty list.
                if (info.Patterns == null) return;

                CyneTra.Core.Water.Pattern pPat = null;
                // An unknown ID is reported and stops the command, so whenever sID is non-empty
                // the code below can count on pPat being set.
                if (!string.IsNullOrEmpty(sID))
                {
                    pPat = info.Patterns.FirstOrDefault(p => p.ID == sID);
                    if (pPat == null)
                    {
                        ServiceModule.ShowMsg("Could not find Pattern '" + sID + "'.", MessageCategory.Error);
                        return;
                    }
                }

                // Both operands are plain bools, so the non-short-circuit | gives the same result
                // as ||. Example: sID "P1" with bClone false skips this block and edits P1, while
                // sID "" always enters it.
                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Pattern);
                    frmCreateAsset frm = new frmCreateAsset();
                    // frmCreateAsset writes the new ID and comment into pAssetInfo. A failed Init
                    // or a cancelled dialog returns before any pattern is built.
                    if (!frm.Init(pAssetInfo, true)) return;
                    frm.ShowDialog();
                    if (!frm.m_bOK) return;
                    if (bClone)
                    {
                        // The clone takes its ID and description from the create dialog and its
                        // tag and values from the source pattern.
                        CyneTra.Core.Water.Pattern pNPat = new CyneTra.Core.Water.Pattern();
                        pNPat.ID = pAssetInfo.AssetID;
                        pNPat.Description = pAssetInfo.Comment;
                        pNPat.Tag = pPat.Tag;
                        pNPat.Values = pPat.Values;
                        frmPattern frmPat = new frmPattern();
                        if (frmPat.Init(pNPat, true))
                        {
                            frmPat.ShowDialog();
                        }
                        // m_bSave is read whether or not Init succeeded. The clone joins the model
                        // list and the tree only when the flag is true.
                        if (frmPat.m_bSave)
                        {
                            info.Patterns.Add(pNPat);
                            DocWinData.Instance.AddPatternToTree(pNPat.ID, pNPat.Description, pNPat.Tag);
                            Logger.AddLog("DigitalTwin", "Clone", "Pattern", pNPat.ID, "Clone Pattern data.");
                        }
                    }
                    else
                    {
                        // pPat is reused to hold the new pattern, since no existing pattern was
                        // looked up on this path.
                        pPat = new CyneTra.Core.Water.Pattern();
                        pPat.ID = pAssetInfo.AssetID;
                        pPat.Description = pAssetInfo.Comment;
                        // A new water pattern starts with 24 values, each 1.0.
                        pPat.Values = new float[] { (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0 };
                        pPat.Tag = sNewTag;
                        frmPattern frmPat = new frmPattern();
                        if (frmPat.Init(pPat, true))
                        {
                            frmPat.ShowDialog();
                        }
                        if (frmPat.m_bSave)
                        {
                            info.Patterns.Add(pPat);
                            DocWinData.Instance.AddPatternToTree(pPat.ID, pPat.Description, pPat.Tag);
                            Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Pattern", pPat.ID, "Create new Pattern.");
                        }
                    }
                }
                else if (pPat != null)
                {
                    frmPattern frmPat = new frmPattern();
                    // The tag is captured before the dialog edits pPat in place, so a changed tag
                    // can be detected once the dialog closes.
                    string oldTag = pPat.Tag;
                    if (frmPat.Init(pPat, false))
                    {
                        frmPat.ShowDialog();
                        if (frmPat.m_bSave)
                        {
                            // The tree was filled with each pattern's tag, so it is rebuilt only
                            // when the tag changed, and other saved edits leave it as it is. The
                            // water branch passes true here and the SWMM branch passes false.
                            if (oldTag != pPat.Tag)
                            {
                                DocWinData.Instance.RefreshPatternTree(true);
                            }
                            Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Pattern", pPat.ID, "Edit Pattern data.");
                        }
                    }
                }
            }
            else
            {
                //swmm
                SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
                if (info == null) return;
                // A missing SWMM pattern list is created, so the lookup and the later Add work
                // even on a model that has no patterns yet.
                if (info.Patterns == null) info.Patterns = new List<CyneTra.Editor.SWMM.Pattern>();

                CyneTra.Editor.SWMM.Pattern pat = null;
                if (!string.IsNullOrEmpty(sID))
                {
                    pat = info.Patterns.FirstOrDefault(p => p.AssetId == sID);
                    if (pat == null)
                    {
                        ServiceModule.ShowMsg("Could not find Pattern '" + sID + "'.", MessageCategory.Error);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Pattern);
                    frmCreateAsset frm = new frmCreateAsset();
                    if (!frm.Init(pAssetInfo, false)) return;
                    frm.ShowDialog();
                    if (!frm.m_bOK) return;

                    if (bClone)
                    {
                        // The clone is a Newtonsoft.Json serialize and deserialize round trip. It
                        // gives a separate object carrying every serialized property of the
                        // source, including Tag and Type, and only AssetId and Description are
                        // replaced afterwards.
                        CyneTra.Editor.SWMM.Pattern nPat = null;
                        if (pat != null)
                        {
                            nPat = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Pattern>(JsonConvert.SerializeObject(pat));
                        }
                        // Falls back to a blank pattern when there is no source. Example:
                        // EditPattern("", true) reaches this point with pat null and clones a
                        // blank pattern.
                        if (nPat == null) nPat = new CyneTra.Editor.SWMM.Pattern();
                        nPat.AssetId = pAssetInfo.AssetID;
                        nPat.Description = pAssetInfo.Comment;
                        frmSWMMPattern frmPat = new frmSWMMPattern();
                        if (frmPat.Init(nPat, true))
                        {
                            frmPat.ShowDialog();
                        }
                        if (frmPat.m_bSave)
                        {
                            info.Patterns.Add(nPat);
                            DocWinData.Instance.AddPatternToTree(nPat.AssetId, nPat.Description, nPat.Tag);
                            Logger.AddLog("DigitalTwin", "Clone", "Pattern", nPat.AssetId, "Clone Pattern data.");
                        }
                    }
                    else
                    {
                        pat = new CyneTra.Editor.SWMM.Pattern();
                        pat.AssetId = pAssetInfo.AssetID;
                        pat.Description = pAssetInfo.Comment;
                        pat.Tag = sNewTag;
                        // A new SWMM pattern starts as OFFSET type with 12 values of 1.0, half the
                        // length used for new water patterns.
                        pat.Type = PatternFormat.OFFSET;
                        pat.Values = new float[] { (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0, (float)1.0 };
                        frmSWMMPattern frmPat = new frmSWMMPattern();
                        if (frmPat.Init(pat, true))
                        {
                            frmPat.ShowDialog();
                        }
                        if (frmPat.m_bSave)
                        {
                            info.Patterns.Add(pat);
                            DocWinData.Instance.AddPatternToTree(pat.AssetId, pat.Description, pat.Tag);
                            Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Pattern", pat.AssetId, "Create new Pattern.");
                        }
                    }
                }
                else if (pat != null)
                {
                    frmSWMMPattern frmPat = new frmSWMMPattern();
                    // As in the water branch, the tag is saved first so a tag change can trigger a
                    // tree refresh.
                    string oldTag = pat.Tag;
                    if (frmPat.Init(pat, false))
                    {
                        frmPat.ShowDialog();
                        if (frmPat.m_bSave)
                        {
                            if (oldTag != pat.Tag)
                            {
                                DocWinData.Instance.RefreshPatternTree(false);
                            }
                            Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Pattern", pat.AssetId, "Edit Pattern data.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a curve and returns the curve ID the caller should use. That is
        /// the new ID after a saved create or clone, otherwise sID, and an empty string on early
        /// exits. Example: EditCurve("C1", true) saved as "C2" returns "C2", and if cancelled in
        /// the curve dialog it returns "C1". A non-negative nSubType sets the curve type, and
        /// pCloneData supplies values for a clone.
        /// </summary>
        public static string EditCurve(string sID, bool bClone = false, float[][] pCloneData = null, int nSubType = -1, string sNewTag = "")
        {
            // Starts as sID, so an edit, or a create whose dialog is not saved, returns the
            // requested ID unchanged.
            string sCurID = sID;
            CyneTra.Core.Info.AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return "";
            if (regInfo.IsWater())
            {
                //water
                WaterModelInfo info = ModelService.GetInstance().ModelInfo;
                if (info == null) return "";
                // As with patterns, a water model without a curve list ends the command, here
                // returning an empty string.
                if (info.Curves == null) return "";

                CyneTra.Core.Water.Curve pCur = null;
                if (!string.IsNullOrEmpty(sID))
                {
                    pCur = info.Curves.FirstOrDefault(p => p.ID == sID);
                    if (pCur == null)
                    {
                        ServiceModule.ShowMsg("Could not find Curve '" + sID + "'.", MessageCategory.Error);
                        return "";
                    }
                }

                // Water curves use a single path for both create and clone. The clone step only
                // fills in values, and the tag always comes from sNewTag, even for a clone.
                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Curve);
                    frmCreateAsset frm = new frmCreateAsset();
                    if (!frm.Init(pAssetInfo, true)) return "";
                    frm.ShowDialog();
                    if (!frm.m_bOK) return "";
                    CyneTra.Core.Water.Curve pNCur = new CyneTra.Core.Water.Curve();
                    pNCur.ID = pAssetInfo.AssetID;
                    pNCur.Description = pAssetInfo.Comment;
                    pNCur.Tag = sNewTag;
                    // The default -1 leaves the type as the Curve constructor set it. Any other
                    // value is cast directly to WaterCurveType. Example: nSubType 2 becomes
                    // (WaterCurveType)2.
                    if (nSubType > -1)
                    {
                        pNCur.Type = (WaterCurveType)nSubType;
                    }
                    if (bClone)
                    {
                        // Explicit pCloneData takes precedence over the source curve's values,
                        // which lets a caller clone with values it already holds.
                        if (pCloneData != null) pNCur.Values = pCloneData;
                        else pNCur.Values = pCur.Values;
                    }
                    frmCurve frmCur = new frmCurve();
                    if (frmCur.Init(pNCur, true))
                    {
                        frmCur.ShowDialog();
                    }
                    if (frmCur.m_bSave)
                    {
                        info.Curves.Add(pNCur);
                        DocWinData.Instance.AddCurveToTree(pNCur.ID, pNCur.Description, pNCur.Tag);
                        // Only a saved curve changes the returned ID, so callers can tell a
                        // successful create from a cancelled one by comparing it with sID.
                        sCurID = pNCur.ID;
                        Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Curve", pNCur.ID, "Create new Curve.");
                    }
                }
                else if (pCur != null)
                {
                    frmCurve frmCur = new frmCurve();
                    // The tag is saved before the in-place edit so the tree is rebuilt only if it
                    // changed.
                    string oldTag = pCur.Tag;
                    if (frmCur.Init(pCur, false))
                    {
                        frmCur.ShowDialog();
                        if (frmCur.m_bSave)
                        {
                            if (oldTag != pCur.Tag)
                            {
                                DocWinData.Instance.RefreshCurveTree(true);
                            }
                            Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Curve", pCur.ID, "Edit Curve data.");
                        }
                    }
                }
            }
            else
            {
                //swmm
                SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
                if (info == null) return "";
                // A missing SWMM curve list is created so lookup and Add work on an empty model.
                if (info.Curves == null) info.Curves = new List<CyneTra.Editor.SWMM.Curve>();

                CyneTra.Editor.SWMM.Curve cur = null;
                if (!string.IsNullOrEmpty(sID))
                {
                    cur = info.Curves.FirstOrDefault(p => p.AssetId == sID);
                    if (cur == null)
                    {
                        ServiceModule.ShowMsg("Could not find Curve '" + sID + "'.", MessageCategory.Error);
                        return "";
                    }
                }

                if (string.IsNullOrEmpty(sID) | bClone)
                {
                    AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Curve);
                    frmCreateAsset frm = new frmCreateAsset();
                    if (!frm.Init(pAssetInfo, false)) return "";
                    frm.ShowDialog();
                    if (!frm.m_bOK) return "";

                    CyneTra.Editor.SWMM.Curve nCur = null;
                    // A SWMM clone is a JSON round-trip copy of the source, so it keeps the source
                    // tag, type and values. A blank curve tagged with sNewTag is used when this is
                    // not a clone or there is no source curve.
                    if (bClone && cur != null)
                    {
                        nCur = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Curve>(JsonConvert.SerializeObject(cur));
                    }
                    if (nCur == null)
                    {
                        nCur = new CyneTra.Editor.SWMM.Curve();
                        nCur.Tag = sNewTag;
                    }
                    nCur.AssetId = pAssetInfo.AssetID;
                    nCur.Description = pAssetInfo.Comment;
                    // Applied after the copy, so a non-negative nSubType overrides the type
                    // inherited from the source. It is cast directly to the SWMM CurveType enum.
                    if (nSubType > -1)
                    {
                        nCur.Type = (CyneTra.Editor.SWMM.CurveType)nSubType;
                    }
                    if (bClone)
                    {
                        // Unlike the water branch, a SWMM clone without pCloneData keeps the
                        // values already copied by the round trip.
                        if (pCloneData != null) nCur.Values = pCloneData;
                    }
                    CyneTra.ModelModule.SWMM.frmSWMMCurve frmCur = new CyneTra.ModelModule.SWMM.frmSWMMCurve();
                    if (frmCur.Init(nCur, true))
                    {
                        frmCur.ShowDialog();
                    }
                    // As elsewhere, only the m_bSave flag decides whether the curve is added and
                    // the returned ID changes.
                    if (frmCur.m_bSave)
                    {
                        info.Curves.Add(nCur);
                        DocWinData.Instance.AddCurveToTree(nCur.AssetId, nCur.Description, nCur.Tag);
                        sCurID = nCur.AssetId;
                        Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Curve", nCur.AssetId, "Create new Curve.");
                    }
                }
                else if (cur != null)
                {
                    CyneTra.ModelModule.SWMM.frmSWMMCurve frmCur = new CyneTra.ModelModule.SWMM.frmSWMMCurve();
                    // The tag is captured first. The SWMM tree refresh below passes false, where
                    // the water one passes true.
                    string oldTag = cur.Tag;
                    if (frmCur.Init(cur, false))
                    {
                        frmCur.ShowDialog();
                        if (frmCur.m_bSave)
                        {
                            if (oldTag != cur.Tag)
                            {
                                DocWinData.Instance.RefreshCurveTree(false);
                            }
                            Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Curve", cur.AssetId, "Edit Curve data.");
                        }
                    }
                }
            }

            // Reached by every path that did not return early, including edits and unsaved
            // creates, which return sID.
            return sCurID;
        }

        /// <summary>
        /// Creates, clones or edits a SWMM transect. There is no water branch, though asset
        /// registration info must still be present. A clone copies only Values from the source;
        /// transects carry no description or tag here, and an edit needs no tree refresh.
        /// </summary>
        public static void EditTransect(string sID, bool bClone = false)
        {
            CyneTra.Core.Info.AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return;

            //swmm
            SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
            if (info == null) return;
            // A missing transect list is created so lookup and Add work on a model without
            // transects.
            if (info.Transects == null) info.Transects = new List<CyneTra.Editor.SWMM.Transect>();

            CyneTra.Editor.SWMM.Transect tran = null;
            if (!string.IsNullOrEmpty(sID))
            {
                tran = info.Transects.FirstOrDefault(p => p.AssetId == sID);
                if (tran == null)
                {
                    ServiceModule.ShowMsg("Could not find Transect '" + sID + "'.", MessageCategory.Error);
                    return;
                }
            }

            // Same selection as the other editors: create when sID is empty or bClone is set,
            // otherwise edit the found transect.
            if (string.IsNullOrEmpty(sID) | bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Transect);
                frmCreateAsset frm = new frmCreateAsset();
                if (!frm.Init(pAssetInfo, false)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                // The new transect gets only the ID typed in the create dialog, and the comment
                // from that dialog is not used.
                CyneTra.Editor.SWMM.Transect nTran = new CyneTra.Editor.SWMM.Transect();
                nTran.AssetId = pAssetInfo.AssetID;
                if (bClone)
                {
                    nTran.Values = tran.Values;
                }
                frmTransect frmTran = new frmTransect();
                if (frmTran.Init(nTran, true))
                {
                    frmTran.ShowDialog();
                }
                if (frmTran.m_bSave)
                {
                    info.Transects.Add(nTran);
                    // The tree entry holds only the ID, so nothing else is passed to the tree.
                    DocWinData.Instance.AddTransectToTree(nTran.AssetId);
                    Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Transect", nTran.AssetId, "Create Transect data.");
                }
            }
            else if (tran != null)
            {
                frmTransect frmTran = new frmTransect();
                if (frmTran.Init(tran, false))
                {
                    frmTran.ShowDialog();
                    // Edits change tran in place, and since the tree entry holds only the ID, a
                    // saved edit needs just a log entry.
                    if (frmTran.m_bSave) Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Transect", tran.AssetId, "Edit Transect data.");
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a SWMM time series, without checking asset registration info.
        /// The TimeSeries list is created at save time, just before the first Add, if it does not
        /// exist yet.
        /// </summary>
        public static void EditTimeseries(string sID, bool bClone = false, string sNewTag = "")
        {
            SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
            if (info == null) return;

            CyneTra.Editor.SWMM.TimeSeries time = null;
            if (!string.IsNullOrEmpty(sID))
            {
                time = info.TimeSeries.FirstOrDefault(p => p.AssetId == sID);
                if (time == null)
                {
                    ServiceModule.ShowMsg("Could not find Time Series '" + sID + "'.", MessageCategory.Error);
                    return;
                }
            }

            // Create for an empty sID or a clone request, edit otherwise, as in the pattern and
            // curve editors.
            if (string.IsNullOrEmpty(sID) | bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.TimeSeries);
                frmCreateAsset frm = new frmCreateAsset();
                if (!frm.Init(pAssetInfo, true)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;

                if (bClone)
                {
                    // The clone gets the new ID plus the source tag and values. The comment from
                    // the create dialog is not used.
                    CyneTra.Editor.SWMM.TimeSeries nTime = new CyneTra.Editor.SWMM.TimeSeries();
                    nTime.AssetId = pAssetInfo.AssetID;
                    nTime.Values = time.Values;
                    nTime.Tag = time.Tag;
                    frmTimeseries frmTime = new frmTimeseries();
                    if (frmTime.Init(nTime, true))
                    {
                        frmTime.ShowDialog();
                    }
                    if (frmTime.m_bSave)
                    {
                        // The list is created here, right before it is needed, so a cancelled
                        // dialog leaves a model without series unchanged.
                        if (info.TimeSeries == null) info.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
                        info.TimeSeries.Add(nTime);
                        DocWinData.Instance.AddTimeseriesToTree(nTime.AssetId, nTime.Tag);
                        Logger.AddLog("DigitalTwin", "Clone", "Time Series", nTime.AssetId, "Clone Time Series data.");
                    }
                }
                else
                {
                    time = new CyneTra.Editor.SWMM.TimeSeries();
                    time.AssetId = pAssetInfo.AssetID;
                    // A new series starts with an empty list of string-array rows for the dialog
                    // to fill. It is tagged with sNewTag.
                    time.Values = new List<string[]>();
                    time.Tag = sNewTag;
                    frmTimeseries frmTime = new frmTimeseries();
                    if (frmTime.Init(time, true))
                    {
                        frmTime.ShowDialog();
                    }
                    if (frmTime.m_bSave)
                    {
                        if (info.TimeSeries == null) info.TimeSeries = new List<CyneTra.Editor.SWMM.TimeSeries>();
                        info.TimeSeries.Add(time);
                        DocWinData.Instance.AddTimeseriesToTree(time.AssetId, time.Tag);
                        Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Time Series", time.AssetId, "Create new Time Series.");
                    }
                }
            }
            else if (time != null)
            {
                frmTimeseries frmTime = new frmTimeseries();
                // The tag is saved before the in-place edit so a tag change can be detected
                // afterwards.
                string oldTag = time.Tag;
                if (frmTime.Init(time, false))
                {
                    frmTime.ShowDialog();
                    if (frmTime.m_bSave)
                    {
                        if (oldTag != time.Tag)
                        {
                            // Rebuilt only when the tag changed. This refresh takes no argument,
                            // unlike the pattern and curve refreshes.
                            DocWinData.Instance.RefreshTimeseriesTree();
                        }
                        Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Time Series", time.AssetId, "Edit Time Series data.");
                    }
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a SWMM street. A clone is a JSON round-trip copy of the source
        /// with a new AssetId, and a new street is a default Street with only AssetId set.
        /// </summary>
        public static void EditStreet(string sID, bool bClone = false)
        {
            //swmm
            SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
            if (info == null) return;
            // A missing street list is created so lookup and Add work on an empty model.
            if (info.Streets == null) info.Streets = new List<CyneTra.Editor.SWMM.Street>();

            CyneTra.Editor.SWMM.Street street = null;
            if (!string.IsNullOrEmpty(sID))
            {
                street = info.Streets.FirstOrDefault(p => p.AssetId == sID);
                if (street == null)
                {
                    ServiceModule.ShowMsg("Could not find street '" + sID + "'.", MessageCategory.Error);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) | bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Street);
                frmCreateAsset frm = new frmCreateAsset();
                if (!frm.Init(pAssetInfo, true)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (bClone)
                {
                    // The Newtonsoft.Json round trip yields an independent Street carrying every
                    // serialized property of the source. Only AssetId is replaced, so the
                    // description and other settings are copied as they are.
                    CyneTra.Editor.SWMM.Street nStreet = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Street>(JsonConvert.SerializeObject(street));
                    nStreet.AssetId = pAssetInfo.AssetID;
                    frmStreet frmStreet = new frmStreet();
                    if (frmStreet.Init(nStreet, true))
                    {
                        frmStreet.ShowDialog();
                    }
                    if (frmStreet.m_bSave)
                    {
                        info.Streets.Add(nStreet);
                        DocWinData.Instance.AddStreetToTree(nStreet.AssetId);
                        // This entry uses the DUPLICATE action and records the source street's ID,
                        // not the clone's.
                        Logger.AddLog(LogArea.MODEL, LogAction.DUPLICATE, "Street", street.AssetId, "Clone Street data.");
                    }
                }
                else
                {
                    street = new CyneTra.Editor.SWMM.Street();
                    street.AssetId = pAssetInfo.AssetID;
                    frmStreet frmStreet = new frmStreet();
                    if (frmStreet.Init(street, true))
                    {
                        frmStreet.ShowDialog();
                    }
                    if (frmStreet.m_bSave)
                    {
                        info.Streets.Add(street);
                        DocWinData.Instance.AddStreetToTree(street.AssetId);
                        // A newly created street is logged with the EDIT action and the message
                        // "Edit Street data."
                        Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Street", street.AssetId, "Edit Street data.");
                    }
                }
            }
            else if (street != null)
            {
                frmStreet frmStreet = new frmStreet();
                if (frmStreet.Init(street, false))
                {
                    frmStreet.ShowDialog();
                    // Edits change street in place and the tree holds only the ID, so a saved edit
                    // just adds a log entry.
                    if (frmStreet.m_bSave) Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Street", street.AssetId, "Edit Street data.");
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a SWMM pollutant by the same steps as EditStreet, with a JSON
        /// round-trip copy for clones. No branch writes a log entry.
        /// </summary>
        public static void EditPollutant(string sID, bool bClone = false)
        {
            //swmm
            SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
            if (info == null) return;
            // A missing pollutant list is created so lookup and Add work on an empty model.
            if (info.Pollutants == null) info.Pollutants = new List<CyneTra.Editor.SWMM.Pollutant>();

            CyneTra.Editor.SWMM.Pollutant poll = null;
            if (!string.IsNullOrEmpty(sID))
            {
                poll = info.Pollutants.FirstOrDefault(p => p.AssetId == sID);
                if (poll == null)
                {
                    ServiceModule.ShowMsg("Could not find pollutant '" + sID + "'.", MessageCategory.Error);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) | bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Pollutant);
                frmCreateAsset frm = new frmCreateAsset();
                if (!frm.Init(pAssetInfo, true)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (bClone)
                {
                    // The clone keeps every serialized property of the source pollutant and gets
                    // the new ID from the create dialog.
                    CyneTra.Editor.SWMM.Pollutant nPoll = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Pollutant>(JsonConvert.SerializeObject(poll));
                    nPoll.AssetId = pAssetInfo.AssetID;
                    frmPollutant frmPoll = new frmPollutant();
                    if (frmPoll.Init(nPoll, true))
                    {
                        frmPoll.ShowDialog();
                    }
                    // m_bSave alone decides whether the clone joins the list and the tree.
                    if (frmPoll.m_bSave)
                    {
                        info.Pollutants.Add(nPoll);
                        DocWinData.Instance.AddPollutantToTree(nPoll.AssetId);
                    }
                }
                else
                {
                    poll = new CyneTra.Editor.SWMM.Pollutant();
                    poll.AssetId = pAssetInfo.AssetID;
                    frmPollutant frmPoll = new frmPollutant();
                    if (frmPoll.Init(poll, true))
                    {
                        frmPoll.ShowDialog();
                    }
                    if (frmPoll.m_bSave)
                    {
                        info.Pollutants.Add(poll);
                        DocWinData.Instance.AddPollutantToTree(poll.AssetId);
                    }
                }
            }
            else if (poll != null)
            {
                // The pollutant is edited in place. m_bSave is not read, and nothing follows the
                // dialog.
                frmPollutant frmPoll = new frmPollutant();
                if (frmPoll.Init(poll, false))
                {
                    frmPoll.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Creates, clones or edits a SWMM land use by the same steps as EditStreet. It writes ADD,
        /// DUPLICATE or EDIT log entries for create, clone and edit respectively.
        /// </summary>
        public static void EditLanduse(string sID, bool bClone = false)
        {
            //swmm
            SWMMModelInfo info = ModelService.GetInstance().SWMMModelInfo;
            if (info == null) return;
            // A missing land use list is created so lookup and Add work on an empty model.
            if (info.Landuses == null) info.Landuses = new List<CyneTra.Editor.SWMM.Landuse>();

            CyneTra.Editor.SWMM.Landuse land = null;
            if (!string.IsNullOrEmpty(sID))
            {
                land = info.Landuses.FirstOrDefault(p => p.AssetId == sID);
                if (land == null)
                {
                    ServiceModule.ShowMsg("Could not find land use '" + sID + "'.", MessageCategory.Error);
                    return;
                }
            }

            if (string.IsNullOrEmpty(sID) | bClone)
            {
                AssetInfo pAssetInfo = new AssetInfo(AssetIDType.Landuse);
                frmCreateAsset frm = new frmCreateAsset();
                if (!frm.Init(pAssetInfo, true)) return;
                frm.ShowDialog();
                if (!frm.m_bOK) return;
                if (bClone)
                {
                    // A JSON round trip makes an independent copy of the source land use, and only
                    // AssetId is then replaced.
                    CyneTra.Editor.SWMM.Landuse nLand = JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Landuse>(JsonConvert.SerializeObject(land));
                    nLand.AssetId = pAssetInfo.AssetID;
                    frmLanduse frmLand = new frmLanduse();
                    if (frmLand.Init(nLand, true))
                    {
                        frmLand.ShowDialog();
                    }
                    if (frmLand.m_bSave)
                    {
                        info.Landuses.Add(nLand);
                        DocWinData.Instance.AddLanduseToTree(nLand.AssetId);
                        // As with streets, the clone is logged with the DUPLICATE action under the
                        // source land use's ID.
                        Logger.AddLog(LogArea.MODEL, LogAction.DUPLICATE, "Landuse", land.AssetId, "Clone Landuse data.");
                    }
                }
                else
                {
                    land = new CyneTra.Editor.SWMM.Landuse();
                    land.AssetId = pAssetInfo.AssetID;
                    frmLanduse frmLand = new frmLanduse();
                    if (frmLand.Init(land, true))
                    {
                        frmLand.ShowDialog();
                    }
                    if (frmLand.m_bSave)
                    {
                        info.Landuses.Add(land);
                        DocWinData.Instance.AddLanduseToTree(land.AssetId);
                        Logger.AddLog(LogArea.MODEL, LogAction.ADD, "Landuse", land.AssetId, "Create Landuse data.");
                    }
                }
            }
            else if (land != null)
            {
                frmLanduse frmLand = new frmLanduse();
                if (frmLand.Init(land, false))
                {
                    frmLand.ShowDialog();
                    // Edits change land in place and the tree holds only the ID, so a saved edit
                    // only adds a log entry.
                    if (frmLand.m_bSave) Logger.AddLog(LogArea.MODEL, LogAction.EDIT, "Landuse", land.AssetId, "Edit Landuse data.");
                }
            }
        }

    }


}
