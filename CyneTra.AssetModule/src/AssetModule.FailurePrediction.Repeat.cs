/*
 * Static asset-module operations for rehabilitation planning and failure prediction. They write
 * rehab plan actions back into the active asset layer, look up and price rehabilitation costs, and
 * open dialogs for failure-model building, ML model building, failure prediction and PFI. AutoML,
 * continuous learning and PFI calculation are handed to LaunchCommandLineApp with a mode string.
 * The cost methods form a chain: the string overload of GetRehabCost splits the method names,
 * GetRehabCostRec picks a cost record for each name, and the RehabCost overload prices that
 * record. Most entry points read shared state from the AssetService singleton's AssetRegInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Prism.Ioc;
using Prism.Modularity;
using Unity;

using ArcGIS.Core.Events;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core;
using CyneTra.Core.Assets;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using CyneTra.Editor;
using CyneTra.Core.Project;
using System.Threading.Tasks;
using Application = CyneTra.Application;
using CyneTra.Core.Assets.Info;

namespace CyneTra.AssetModule
{
  public partial class AssetModule : IModule
  {
    #region Operations

    /// <summary>
    /// Sets the RehabPlan field of each row in the active asset layer to the Action of the matching
    /// plan in pResult. It returns false after showing a message if there is no layer, if either
    /// field is missing, or if any exception is thrown.
    /// </summary>
    public static async Task<bool> UpdateRRResultesAsync(List<RehabPlan> pResult)
    {
      FeatureLayer pAssetLayer = GetActiveAssetLayer();
      if (pAssetLayer == null) return false;
      try
      {
        AssetRegInfo pAssetReginfo = Application.AssetService.GetInstance().AssetRegInfo;
        string sIDField = pAssetReginfo.GetPipeLayerMappingInfo().IDField;
        TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
        RowCursor pAssetCursor = null;
        // The cursor and table definition are obtained here, before QueuedTask.Run, and are then
        // used inside the queued task.
        pAssetCursor = await LayerWrapper.Search(pAssetLayer);
        return await QueuedTask.Run(() =>
        {
          int iAssetIDIndex = pAssetDefinition.FindField(sIDField);
          if (iAssetIDIndex < 0)
          {
            Application.ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
            return false;
          }
          int iWorkIndex = pAssetDefinition.FindField("RehabPlan");
          if (iWorkIndex < 0)
          {
            Application.ServiceModule.ShowMsg("Could not find RehabPlan field.", MessageCategory.Error);
            return false;
          }
          try
          {
            while (pAssetCursor.MoveNext())
            {
              Row pAssetRow = pAssetCursor.Current;
              string sID = "";
              // The ID is read as a string. A row with an empty ID keeps RehabPlan null.
              if (iAssetIDIndex > -1) sID = (string)pAssetRow[iAssetIDIndex];
              // Clearing the field first means an asset with no entry in pResult loses any plan
              // written by an earlier run.
              pAssetRow[iWorkIndex] = null;
              if (!string.IsNullOrEmpty(sID))
              {
                // This is a linear search for each row. If pResult holds duplicate AssetIds, the
                // first one in list order wins.
                var pResultAsset = pResult.Where(asset => asset.AssetId == sID).FirstOrDefault();
                if (pResultAsset != null)
                {
                  pAssetRow[iWorkIndex] = pResultAsset.Action;
                }
              }
              // Each row is stored on its own. If an exception stops the loop, rows already stored
              // keep their new values.
              pAssetRow.Store();
            }
          }
          catch (Exception ex)
          {
            Application.ServiceModule.ShowMsg("Could not update R&R data. " + ex.Message, MessageCategory.Error);
            return false;
          }
          return true;
        });
      }
      catch (Exception ex)
      {
        Application.ServiceModule.ShowMsg("Could not update RehabPlan field. " + ex.Message, MessageCategory.Error);
        return false;
      }
    }

    /// <summary>
    /// Chooses one cost record for a single method name, or returns null. Replace, repair,
    /// operation and maintenance are matched with progressively looser filters. For example, with
    /// MAIN_ATTR_SIZE and depth 0, the code first tries name plus material plus diameter, then name
    /// plus material, then name alone. Any other method name needs an exact case-insensitive name
    /// match.
    /// </summary>
    public static RehabCost GetRehabCostRec(string sRehabMethod, string sPipeMaterial, double rDiameter, double rLength, double rDepth,
                                    RehabCostOption nRehabOption, List<RehabCost> pRehabCosts)
    {
      // A blank method name, a null cost list or an empty cost list yields null, so the caller
      // adds nothing for that method.
      if (string.IsNullOrWhiteSpace(sRehabMethod) || (pRehabCosts == null || pRehabCosts.Count == 0)) return null;

      RehabCost pRehabCost = null;
      if (sRehabMethod.ToUpper() == "REPLACE" || sRehabMethod.ToUpper() == "REPAIR" ||
        sRehabMethod.ToUpper() == "OPERATION" || sRehabMethod.ToUpper() == "MAINTENANCE")
      {
        IEnumerable<RehabCost> pCosts = null;
        if (nRehabOption == RehabCostOption.MAIN_ATTR_SIZE)
        {
          // Depth is added as a filter only when it is positive. A depth of zero or less means the
          // depth is ignored.
          if (rDepth > 0)
            pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase) &&
              sPipeMaterial.StrMatch(p.AssetMaterial, StringComparison.OrdinalIgnoreCase) && p.Diameter == rDiameter && p.Depth == rDepth);
          else pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase) &&
              sPipeMaterial.StrMatch(p.AssetMaterial, StringComparison.OrdinalIgnoreCase) && p.Diameter == rDiameter);
          if (pCosts == null || pCosts.Count() < 1)
            pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase) &&
              sPipeMaterial.StrMatch(p.AssetMaterial, StringComparison.OrdinalIgnoreCase));
          if (pCosts == null || pCosts.Count() < 1)
            pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase));
        }
        else
        {
          if (rDepth > 0)
            pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase) &&
            sPipeMaterial.StrMatch(p.AssetMaterial, StringComparison.OrdinalIgnoreCase) && p.Depth == rDepth);
          else pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase) &&
              sPipeMaterial.StrMatch(p.AssetMaterial, StringComparison.OrdinalIgnoreCase));
          if (pCosts == null || pCosts.Count() < 1)
            pCosts = pRehabCosts.Where(p => sRehabMethod.StrMatch(p.Name, StringComparison.OrdinalIgnoreCase));
        }
        // When several records pass the current filter, the first one in list order is used.
        if (pCosts != null && pCosts.Any()) pRehabCost = pCosts.FirstOrDefault();
      }
      else
      {
        pRehabCost = pRehabCosts.Where(p => p.Name.ToUpper() == sRehabMethod.ToUpper()).FirstOrDefault();
      }

      return pRehabCost;
    }

    /// <summary>
    /// Sums the costs of methods joined by "+". For example, "Repair+Replace" prices each part
    /// separately and adds them. A name with no matching cost record adds 0.
    /// </summary>
    public static double GetRehabCost(string sRehabMethod, string sPipeMaterial, double rDiameter, double rLength, double rDepth,
                                        RehabCostOption nRehabOption, List<RehabCost> pRehabCosts)
    {
      if (string.IsNullOrEmpty(sRehabMethod)) return 0;
      var rTotalCost = 0.0;
      var sRehab = sRehabMethod;
      while (!string.IsNullOrEmpty(sRehab))
      {
        string sMethodName = sRehab.GetFirstToken("+");
        // An empty token ends the loop, and any later tokens are not priced.
        if (string.IsNullOrEmpty(sMethodName))
        {
          break;
        }
        var rCost = GetRehabCostRec(sMethodName, sPipeMaterial, rDiameter, rLength, rDepth, nRehabOption, pRehabCosts);
        if (rCost != null)
        {
          rTotalCost += GetRehabCost(rCost, sPipeMaterial, rDiameter, rLength, rDepth, nRehabOption);
        }
        // The token just priced is removed so the loop moves on to the next method.
        sRehab = sRehab.TrimFirstToken("+");

      }
      return rTotalCost;
    }

    /// <summary>
    /// Prices one record as a variable part plus setup, material and labor costs. MAIN_ATTR_CONTENT
    /// with positive diameter and length uses CostPerSize × diameter × length. MAIN_ATTR_SIZE with
    /// positive length uses CostPerLength × length. For example, length 100, CostPerLength 50 and
    /// setup 200 give 5200. Every other case uses CostEach.
    /// </summary>
    public static double GetRehabCost(RehabCost pCost, string sPipeMaterial, double rDiameter, double rLength, double rDepth, RehabCostOption nRehabOption)
    {
      if (pCost == null) return 0;
      if (rDiameter > 0 && rLength > 0 && nRehabOption == RehabCostOption.MAIN_ATTR_CONTENT)
      {
        return pCost.CostPerSize * rDiameter * rLength + pCost.SetupCost + pCost.MaterialCost + pCost.LaborCost;
      }
      else if (rLength > 0 && nRehabOption == RehabCostOption.MAIN_ATTR_SIZE)
      {
        return pCost.CostPerLength * rLength + pCost.SetupCost + pCost.MaterialCost + pCost.LaborCost;
      }
      else
        return pCost.CostEach + pCost.SetupCost + pCost.MaterialCost + pCost.LaborCost;
    }

    /// <summary>
    /// If the registry has no FailurePredictionInfo, one is created and stored back into the
    /// registry before the dialog opens, so the dialog edits the registry's own instance. The
    /// dialog is shown only when InitAsync succeeds.
    /// </summary>
    public static async void FailureModelBuilder()
    {
      var pFailurePredict = Application.AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo;
      if (pFailurePredict == null)
      {
        pFailurePredict = new FailurePredictionInfo(Application.AssetService.GetInstance().AssetRegInfo.IsWater());
        Application.AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo = pFailurePredict;
      }

      var frm = new frmAssetFailureModelBuilder();
      if (await frm.InitAsync(pFailurePredict))
      {
        frm.ShowDialog();
      }
    }

    public static void MLModelBuilder(MLAppType nAppType)
    {
      var frm = new frmAssetMLModelBuilder();
      // The dialog opens only if Init succeeds. Init receives the asset data path from
      // GetAssetDataPath(true).
      if (frm.Init(nAppType, Application.AssetService.GetInstance().GetAssetDataPath(true)))
      {
        frm.ShowDialog();
      }
    }

    /// <summary>
    /// The "Auto", "Continue" and "PFI" entry points differ only in the mode string they pass to
    /// LaunchCommandLineApp.
    /// </summary>
    public static void RunAutoML(MLAppType nAppType)
    {
      LaunchCommandLineApp(nAppType, "Auto");
    }

    public static void ContinousLeaning(MLAppType nAppType)
    {
      LaunchCommandLineApp(nAppType, "Continue");
    }

    public static void FailurePrediction()
    {
      var frm = new frmAssetFailurePrediction();
      // A failed Init ends the call without showing the dialog.
      if (!frm.Init()) return;
      frm.ShowDialog();
    }

    public static void LaunchPFI(MLAppType nAppType)
    {
      var frm = new frmAssetPFI();
      frm.ShowDialog();
    }

    public static void CalulatePFI(MLAppType nAppType)
    {
      LaunchCommandLineApp(nAppType, "PFI");
    }

    /// <summary>
    /// Counts labelled failure records per year, newest year first. It returns null when there is
    /// no model data.
    /// </summary>
    public static List<FailureCountInfo> GetHistoryFailureArrey()
    {
      var pFailurePredict = Application.AssetService.GetInstance().AssetRegInfo.FailurePredictionInfo;
      if (pFailurePredict == null)
      {
        pFailurePredict = new FailurePredictionInfo(Application.AssetService.GetInstance().AssetRegInfo.IsWater());
      }
      var iCurrYear = Application.AssetService.GetInstance().AssetRegInfo.ReferenceYear;

      var assetData = Application.AssetService.GetInstance().GetFailurePredictionModelData();
      if (assetData == null)
        return null;
      // Only records whose Label is true count as failures.
      var label = assetData.Where(x => x.Label == true);
      List<FailureCountInfo> failureList = label.Select(s => new { s.InstallYear, s.AssetAge })
                                    .Select(s => new { Year = s.InstallYear + s.AssetAge })
                                    .Where(p => p.Year > 0)
                                    .GroupBy(x => x.Year)
                                    .Select(x => new { Year = x.Key, Total = x.Count() })
                                    .Select(x => new FailureCountInfo() { Year = (int)x.Year, Total = x.Total })
                                    .OrderByDescending(p => p.Year).ToList();

      return failureList;
    }
    #endregion
  }
}
