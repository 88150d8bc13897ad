/*
 * Exports three in-memory analysis results (risk scores, life-cycle cost rehab plans and renewal
 * plans) as rows of fixed-name feature classes in a given geodatabase, copying each row's geometry
 * from the matching asset feature. Every method follows the same path: fetch a results dictionary
 * keyed by asset ID, require more than one entry, locate the asset layer and its mapped ID field,
 * and open a cursor over either the layer's selection or the whole layer. Then, on the QueuedTask
 * thread, it deletes all existing rows of the target class, inserts one row per feature whose ID
 * is in the dictionary, flushes, and shows the inserted count. The asset cursor is opened in one
 * QueuedTask.Run call and read in a later one, so both steps run on the same queued thread.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.AssetModule
{
	public partial class GISTools
	{
		#region Risk

		/// <summary>
		/// Writes risk results for the active asset type into the "&lt;type&gt;Risk" feature class,
		/// e.g. "PipeRisk". It returns false, usually with a message, when setup fails. It returns
		/// true once the export has been attempted, even if an exception was caught and shown.
		/// </summary>
		public static async Task<bool> CreateRiskFeaturesAsync(Geodatabase geodatabase)
		{
			var regInfo = AssetService.GetInstance().AssetRegInfo;

			if (regInfo == null)
				return false;

			// The risk dictionary is built for the active asset type, and
			// regInfo.DisplayWeightedLOFCOF is passed through to GetRiskDictionary.
			int nAssetType = regInfo.GetActiveAssetType();
			var pPipeList = GetRiskDictionary(nAssetType, regInfo.DisplayWeightedLOFCOF);

			// The test is Count > 1, so a dictionary with exactly one entry is reported as empty,
			// just like a null or empty one.
			bool bHasPipes = pPipeList != null && pPipeList.Count > 1;

			if (bHasPipes == false)
			{
				ServiceModule.ShowMsg("Risk results are empty.", MessageCategory.Error);
				return false;
			}

			// When a selection is reported, only the selected features of this layer are exported.
			// Otherwise every feature in the layer is exported.
			bool bApplySelection = await AssetModule.HasSelectionAsync();
			string sAssetType = regInfo.GetAssetTypeName(nAssetType);
			var pAssetLayer = AssetModule.GetAssetLayer(nAssetType);

			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
				return false;
			}

			// The ID field comes from the layer mapping of the active asset type. FindField
			// returns -1 when the name is absent, which the next check turns into an error
			// message.
			int nAssetIDField = await QueuedTask.Run(() => pAssetLayer.GetFeatureClass().GetDefinition().FindField(regInfo.LayerMappingInfo(regInfo.GetActiveAssetType()).IDField));

			if (nAssetIDField < 0)
			{
				ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
				return false;
			}

			RowCursor pAssetCursor = null;
			if (bApplySelection)
			{
				var pSelection = await QueuedTask.Run(() => pAssetLayer.GetSelection());

				if (pSelection == null)
					return false;

				// A selection that exists but has no features in this layer ends the export here,
				// returning false without any message.
				if (await QueuedTask.Run(() => pSelection.GetCount()) < 1)
					return false;

				// The second argument asks for a recycling cursor, so Current is reused on each
				// MoveNext. This works because each feature is fully read before the cursor
				// advances.
				pAssetCursor = await QueuedTask.Run(() => pSelection.Search(null, true));
			}
			else
				pAssetCursor = await QueuedTask.Run(() => pAssetLayer.Search());

			if (pAssetCursor == null)
			{
				ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
				return false;
			}

			int nTotal = 0;

			try
			{
				await QueuedTask.Run(async () =>
				{
					// Only the dataset name is affected: an empty type name or "Conduit" maps to
					// "Pipe", so both open "PipeRisk". The earlier messages have already used the
					// original name.
					if (string.IsNullOrEmpty(sAssetType) || sAssetType == "Conduit") sAssetType = "Pipe";
					FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>(sAssetType + "Risk");

					// If the dataset comes back null, the lambda exits before deleting anything.
					// nTotal stays 0, and the method still reports 0 records and returns true.
					if (pFeatureClass == null)
						return;

					// clear all the rows    
					pFeatureClass.DeleteRows(new QueryFilter());

					// Create an InsertCursor and a RowBuffer from the same Table instance or
					// from the same class derived from Table such as FeatureClass in the
					// using block to ensure that the cursor is always closed and the resources
					// are freed.
					using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
					using (RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
					{
						// nTotal counts only inserted rows. For example, with 100 features, of
						// which 2 have empty IDs and 80 of the rest appear in the dictionary, the
						// total is at most 80.
						while (pAssetCursor.MoveNext())
						{
							// A per-row catch skips any row whose reads or writes throw, and that
							// row is not counted. The loop then moves on, so one bad feature does
							// not stop the export.
							try
							{
								// The cast assumes the asset layer yields Feature rows, which are
								// needed for GetShape below.
								Feature pFeature = (Feature)pAssetCursor.Current;

								string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

								if (string.IsNullOrEmpty(sAssetId) == true)
								{
									continue;
								}

								// Features whose ID has no risk entry are left out, so the output
								// holds only the intersection of the layer (or selection) and the
								// dictionary.
								if (!pPipeList.ContainsKey(sAssetId))
								{
									continue;
								}

								var pRisk = pPipeList[sAssetId];

								if (pRisk == null)
								{
									continue;
								}

								// The same RowBuffer is reused for every insert. Each iteration
								// writes the same set of fields, because the optional ones depend
								// only on the fixed schema, so no value from an earlier row
								// survives into a later one.
								pRowBuffer["Shape"] = DisableZAware(pFeature.GetShape());
								// These mandatory fields are written without a FindField check, so
								// the target class is expected to contain them.
								pRowBuffer["AssetId"] = pRisk.AssetId;
								pRowBuffer["RiskScore"] = pRisk.RiskScore;
								pRowBuffer["NormalizedRisk"] = pRisk.NormalizedRisk;
								pRowBuffer["LOF"] = pRisk.LOF;
								// The risk level is stored as an integer here, and as its ToString
								// text in RiskCategory below when that field exists.
								pRowBuffer["RiskLevel"] = (int)pRisk.RiskLevel;

								// Optional fields are written only if the target schema has them,
								// so any subset of the category, level, COF1–COF60, TotalLOF and
								// LOF1–LOF40 columns can be present.
								if (pRowBuffer.FindField("RiskCategory") >= 0)
								{
									pRowBuffer["RiskCategory"] = pRisk.RiskLevel.ToString();
								}

								if (pRowBuffer.FindField("LOFLevel") >= 0)
								{
									// A null level is stored as a null field value rather than as
									// text.
									pRowBuffer["LOFLevel"] = pRisk.LOFLevel == null ? null : pRisk.LOFLevel.ToString();
								}

								if (pRowBuffer.FindField("COFLevel") >= 0)
								{
									pRowBuffer["COFLevel"] = pRisk.COFLevel == null ? null : pRisk.COFLevel.ToString();
								}

								// COF, like the other mandatory fields, is written
								// unconditionally. The numbered COF columns that follow are each
								// guarded by FindField.
								pRowBuffer["COF"] = pRisk.COF;
								if (pRowBuffer.FindField("COF1") >= 0) pRowBuffer["COF1"] = pRisk.COF1;
								if (pRowBuffer.FindField("COF2") >= 0) pRowBuffer["COF2"] = pRisk.COF2;
								if (pRowBuffer.FindField("COF3") >= 0) pRowBuffer["COF3"] = pRisk.COF3;
								if (pRowBuffer.FindField("COF4") >= 0) pRowBuffer["COF4"] = pRisk.COF4;
								if (pRowBuffer.FindField("COF5") >= 0) pRowBuffer["COF5"] = pRisk.COF5;
								if (pRowBuffer.FindField("COF6") >= 0) pRowBuffer["COF6"] = pRisk.COF6;
								if (pRowBuffer.FindField("COF7") >= 0) pRowBuffer["COF7"] = pRisk.COF7;
								if (pRowBuffer.FindField("COF8") >= 0) pRowBuffer["COF8"] = pRisk.COF8;
								if (pRowBuffer.FindField("COF9") >= 0) pRowBuffer["COF9"] = pRisk.COF9;

								if (pRowBuffer.FindField("COF10") >= 0) pRowBuffer["COF10"] = pRisk.COF10;
								if (pRowBuffer.FindField("COF11") >= 0) pRowBuffer["COF11"] = pRisk.COF11;
								if (pRowBuffer.FindField("COF12") >= 0) pRowBuffer["COF12"] = pRisk.COF12;
								if (pRowBuffer.FindField("COF13") >= 0) pRowBuffer["COF13"] = pRisk.COF13;
								if (pRowBuffer.FindField("COF14") >= 0) pRowBuffer["COF14"] = pRisk.COF14;
								if (pRowBuffer.FindField("COF15") >= 0) pRowBuffer["COF15"] = pRisk.COF15;
								if (pRowBuffer.FindField("COF16") >= 0) pRowBuffer["COF16"] = pRisk.COF16;
								if (pRowBuffer.FindField("COF17") >= 0) pRowBuffer["COF17"] = pRisk.COF17;
								if (pRowBuffer.FindField("COF18") >= 0) pRowBuffer["COF18"] = pRisk.COF18;
								if (pRowBuffer.FindField("COF19") >= 0) pRowBuffer["COF19"] = pRisk.COF19;

								if (pRowBuffer.FindField("COF20") >= 0) pRowBuffer["COF20"] = pRisk.COF20;
								if (pRowBuffer.FindField("COF21") >= 0) pRowBuffer["COF21"] = pRisk.COF21;
								if (pRowBuffer.FindField("COF22") >= 0) pRowBuffer["COF22"] = pRisk.COF22;
								if (pRowBuffer.FindField("COF23") >= 0) pRowBuffer["COF23"] = pRisk.COF23;
								if (pRowBuffer.FindField("COF24") >= 0) pRowBuffer["COF24"] = pRisk.COF24;
								if (pRowBuffer.FindField("COF25") >= 0) pRowBuffer["COF25"] = pRisk.COF25;
								if (pRowBuffer.FindField("COF26") >= 0) pRowBuffer["COF26"] = pRisk.COF26;
								if (pRowBuffer.FindField("COF27") >= 0) pRowBuffer["COF27"] = pRisk.COF27;
								if (pRowBuffer.FindField("COF28") >= 0) pRowBuffer["COF28"] = pRisk.COF28;
								if (pRowBuffer.FindField("COF29") >= 0) pRowBuffer["COF29"] = pRisk.COF29;

								if (pRowBuffer.FindField("COF30") >= 0) pRowBuffer["COF30"] = pRisk.COF30;
								if (pRowBuffer.FindField("COF31") >= 0) pRowBuffer["COF31"] = pRisk.COF31;
								if (pRowBuffer.FindField("COF32") >= 0) pRowBuffer["COF32"] = pRisk.COF32;
								if (pRowBuffer.FindField("COF33") >= 0) pRowBuffer["COF33"] = pRisk.COF33;
								if (pRowBuffer.FindField("COF34") >= 0) pRowBuffer["COF34"] = pRisk.COF34;
								if (pRowBuffer.FindField("COF35") >= 0) pRowBuffer["COF35"] = pRisk.COF35;
								if (pRowBuffer.FindField("COF36") >= 0) pRowBuffer["COF36"] = pRisk.COF36;
								if (pRowBuffer.FindField("COF37") >= 0) pRowBuffer["COF37"] = pRisk.COF37;
								if (pRowBuffer.FindField("COF38") >= 0) pRowBuffer["COF38"] = pRisk.COF38;
								if (pRowBuffer.FindField("COF39") >= 0) pRowBuffer["COF39"] = pRisk.COF39;

								if (pRowBuffer.FindField("COF40") >= 0) pRowBuffer["COF40"] = pRisk.COF40;
								if (pRowBuffer.FindField("COF41") >= 0) pRowBuffer["COF41"] = pRisk.COF41;
								if (pRowBuffer.FindField("COF42") >= 0) pRowBuffer["COF42"] = pRisk.COF42;
								if (pRowBuffer.FindField("COF43") >= 0) pRowBuffer["COF43"] = pRisk.COF43;
								if (pRowBuffer.FindField("COF44") >= 0) pRowBuffer["COF44"] = pRisk.COF44;
								if (pRowBuffer.FindField("COF45") >= 0) pRowBuffer["COF45"] = pRisk.COF45;
								if (pRowBuffer.FindField("COF46") >= 0) pRowBuffer["COF46"] = pRisk.COF46;
								if (pRowBuffer.FindField("COF47") >= 0) pRowBuffer["COF47"] = pRisk.COF47;
								if (pRowBuffer.FindField("COF48") >= 0) pRowBuffer["COF48"] = pRisk.COF48;
								if (pRowBuffer.FindField("COF49") >= 0) pRowBuffer["COF49"] = pRisk.COF49;

								if (pRowBuffer.FindField("COF50") >= 0) pRowBuffer["COF50"] = pRisk.COF50;
								if (pRowBuffer.FindField("COF51") >= 0) pRowBuffer["COF51"] = pRisk.COF51;
								if (pRowBuffer.FindField("COF52") >= 0) pRowBuffer["COF52"] = pRisk.COF52;
								if (pRowBuffer.FindField("COF53") >= 0) pRowBuffer["COF53"] = pRisk.COF53;
								if (pRowBuffer.FindField("COF54") >= 0) pRowBuffer["COF54"] = pRisk.COF54;
								if (pRowBuffer.FindField("COF55") >= 0) pRowBuffer["COF55"] = pRisk.COF55;
								if (pRowBuffer.FindField("COF56") >= 0) pRowBuffer["COF56"] = pRisk.COF56;
								if (pRowBuffer.FindField("COF57") >= 0) pRowBuffer["COF57"] = pRisk.COF57;
								if (pRowBuffer.FindField("COF58") >= 0) pRowBuffer["COF58"] = pRisk.COF58;
								if (pRowBuffer.FindField("COF59") >= 0) pRowBuffer["COF59"] = pRisk.COF59;

								if (pRowBuffer.FindField("COF60") >= 0) pRowBuffer["COF60"] = pRisk.COF60;

								// TotalLOF is optional and is written only when the target class
								// defines it.
								if (pRowBuffer.FindField("TotalLOF") >= 0)
								{
									pRowBuffer["TotalLOF"] = pRisk.TotalLOF;
								}

								// LOF1 through LOF40 are copied one to one from the same-named
								// properties, each only if its column exists.
								if (pRowBuffer.FindField("LOF1") >= 0) pRowBuffer["LOF1"] = pRisk.LOF1;
								if (pRowBuffer.FindField("LOF2") >= 0) pRowBuffer["LOF2"] = pRisk.LOF2;
								if (pRowBuffer.FindField("LOF3") >= 0) pRowBuffer["LOF3"] = pRisk.LOF3;
								if (pRowBuffer.FindField("LOF4") >= 0) pRowBuffer["LOF4"] = pRisk.LOF4;
								if (pRowBuffer.FindField("LOF5") >= 0) pRowBuffer["LOF5"] = pRisk.LOF5;
								if (pRowBuffer.FindField("LOF6") >= 0) pRowBuffer["LOF6"] = pRisk.LOF6;
								if (pRowBuffer.FindField("LOF7") >= 0) pRowBuffer["LOF7"] = pRisk.LOF7;
								if (pRowBuffer.FindField("LOF8") >= 0) pRowBuffer["LOF8"] = pRisk.LOF8;
								if (pRowBuffer.FindField("LOF9") >= 0) pRowBuffer["LOF9"] = pRisk.LOF9;

								if (pRowBuffer.FindField("LOF10") >= 0) pRowBuffer["LOF10"] = pRisk.LOF10;
								if (pRowBuffer.FindField("LOF11") >= 0) pRowBuffer["LOF11"] = pRisk.LOF11;
								if (pRowBuffer.FindField("LOF12") >= 0) pRowBuffer["LOF12"] = pRisk.LOF12;
								if (pRowBuffer.FindField("LOF13") >= 0) pRowBuffer["LOF13"] = pRisk.LOF13;
								if (pRowBuffer.FindField("LOF14") >= 0) pRowBuffer["LOF14"] = pRisk.LOF14;
								if (pRowBuffer.FindField("LOF15") >= 0) pRowBuffer["LOF15"] = pRisk.LOF15;
								if (pRowBuffer.FindField("LOF16") >= 0) pRowBuffer["LOF16"] = pRisk.LOF16;
								if (pRowBuffer.FindField("LOF17") >= 0) pRowBuffer["LOF17"] = pRisk.LOF17;
								if (pRowBuffer.FindField("LOF18") >= 0) pRowBuffer["LOF18"] = pRisk.LOF18;
								if (pRowBuffer.FindField("LOF19") >= 0) pRowBuffer["LOF19"] = pRisk.LOF19;

								if (pRowBuffer.FindField("LOF20") >= 0) pRowBuffer["LOF20"] = pRisk.LOF20;
								if (pRowBuffer.FindField("LOF21") >= 0) pRowBuffer["LOF21"] = pRisk.LOF21;
								if (pRowBuffer.FindField("LOF22") >= 0) pRowBuffer["LOF22"] = pRisk.LOF22;
								if (pRowBuffer.FindField("LOF23") >= 0) pRowBuffer["LOF23"] = pRisk.LOF23;
								if (pRowBuffer.FindField("LOF24") >= 0) pRowBuffer["LOF24"] = pRisk.LOF24;
								if (pRowBuffer.FindField("LOF25") >= 0) pRowBuffer["LOF25"] = pRisk.LOF25;
								if (pRowBuffer.FindField("LOF26") >= 0) pRowBuffer["LOF26"] = pRisk.LOF26;
								if (pRowBuffer.FindField("LOF27") >= 0) pRowBuffer["LOF27"] = pRisk.LOF27;
								if (pRowBuffer.FindField("LOF28") >= 0) pRowBuffer["LOF28"] = pRisk.LOF28;
								if (pRowBuffer.FindField("LOF29") >= 0) pRowBuffer["LOF29"] = pRisk.LOF29;

								if (pRowBuffer.FindField("LOF30") >= 0) pRowBuffer["LOF30"] = pRisk.LOF30;
								if (pRowBuffer.FindField("LOF31") >= 0) pRowBuffer["LOF31"] = pRisk.LOF31;
								if (pRowBuffer.FindField("LOF32") >= 0) pRowBuffer["LOF32"] = pRisk.LOF32;
								if (pRowBuffer.FindField("LOF33") >= 0) pRowBuffer["LOF33"] = pRisk.LOF33;
								if (pRowBuffer.FindField("LOF34") >= 0) pRowBuffer["LOF34"] = pRisk.LOF34;
								if (pRowBuffer.FindField("LOF35") >= 0) pRowBuffer["LOF35"] = pRisk.LOF35;
								if (pRowBuffer.FindField("LOF36") >= 0) pRowBuffer["LOF36"] = pRisk.LOF36;
								if (pRowBuffer.FindField("LOF37") >= 0) pRowBuffer["LOF37"] = pRisk.LOF37;
								if (pRowBuffer.FindField("LOF38") >= 0) pRowBuffer["LOF38"] = pRisk.LOF38;
								if (pRowBuffer.FindField("LOF39") >= 0) pRowBuffer["LOF39"] = pRisk.LOF39;

								if (pRowBuffer.FindField("LOF40") >= 0) pRowBuffer["LOF40"] = pRisk.LOF40;
								// The insert copies the current buffer values, so the buffer can
								// be overwritten for the next feature.
								pInsertCursor.Insert(pRowBuffer);

								nTotal++;
							}
							catch (Exception)
							{
								continue;
							}
						}

						// Writes any rows the insert cursor still holds before the using blocks
						// dispose it.
						pInsertCursor.Flush();
					}
				});
			}
			catch (Exception exObj)
			{
				// The exception message is shown, and execution continues to the count message and
				// a true result.
				ServiceModule.ShowMsg(exObj.Message, MessageCategory.Error);
			}

			ServiceModule.ShowMsg("Total risk records exported: " + nTotal.ToString(), MessageCategory.Error);
			return true;
		}

		#endregion


		#region LCCA

		/// <summary>
		/// Writes life-cycle cost rehab plan entries for the pipe asset type into the fixed
		/// "PipeLCCA" class. Setup and return values work as in the risk export.
		/// </summary>
		public static async Task<bool> CreateLCCAFeaturesAsync(Geodatabase geodatabase)
		{
			var regInfo = AssetService.GetInstance().AssetRegInfo;
			// Unlike the risk export, regInfo is not null-checked before use here.
			var pPipeList = AssetService.GetInstance().GetLCCARehabPlanDictionary();

			bool bHasPipes = pPipeList != null && pPipeList.Count > 1;

			if (bHasPipes == false)
			{
				ServiceModule.ShowMsg("LCCA results are empty.", MessageCategory.Error);
				return false;
			}

			bool bApplySelection = await AssetModule.HasSelectionAsync();
			string sAssetType = regInfo.GetAssetTypeName(regInfo.GetPipeAssetType());
			// This method uses the pipe asset type rather than the active asset type.
			var pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetPipeAssetType());

			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
				return false;
			}

			int nAssetIDField = await QueuedTask.Run(() => pAssetLayer.GetFeatureClass().GetDefinition().FindField(regInfo.LayerMappingInfo(regInfo.GetPipeAssetType()).IDField));

			if (nAssetIDField < 0)
			{
				ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
				return false;
			}

			RowCursor pAssetCursor = null;
			if (bApplySelection)
			{
				var pSelection = await QueuedTask.Run(() => pAssetLayer.GetSelection());

				if (pSelection == null)
					return false;

				// A selection with no features in the pipe layer returns false silently.
				if (await QueuedTask.Run(() => pSelection.GetCount()) < 1)
					return false;

				// This is a recycling cursor, as in the risk export.
				pAssetCursor = await QueuedTask.Run(() => pSelection.Search(null, true));
			}
			else
				pAssetCursor = await QueuedTask.Run(() => pAssetLayer.Search());

			if (pAssetCursor == null)
			{
				ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
				return false;
			}

			int nTotal = 0;

			try
			{
				await QueuedTask.Run(async () =>
				{
					// The dataset name is fixed, with no asset-type mapping.
					FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("PipeLCCA");

					if (pFeatureClass == null)
						return;

					// clear all the rows    
					pFeatureClass.DeleteRows(new QueryFilter());

					// Create an InsertCursor and a RowBuffer from the same Table instance or
					// from the same class derived from Table such as FeatureClass in the
					// using block to ensure that the cursor is always closed and the resources
					// are freed.
					using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
					using (RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
					{
						// There is no per-row catch here, so an exception from any row ends the
						// loop and is handled by the outer catch.
						while (pAssetCursor.MoveNext())
						{
							Feature pFeature = (Feature)pAssetCursor.Current;

							string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

							if (string.IsNullOrEmpty(sAssetId) == true)
							{
								continue;
							}

							// Only features whose ID is a dictionary key are written, and empty
							// IDs are skipped first.
							if (!pPipeList.ContainsKey(sAssetId))
							{
								continue;
							}

							var pPipe = pPipeList[sAssetId];

							if (pPipe == null)
							{
								continue;
							}

							// All eight attribute fields plus Shape are written without FindField
							// checks, so the "PipeLCCA" schema must define them.
							pRowBuffer["Shape"] = DisableZAware(pFeature.GetShape());
							pRowBuffer["AssetId"] = pPipe.AssetId;
							pRowBuffer["Material"] = pPipe.Material;
							pRowBuffer["Diameter"] = pPipe.Diameter;
							pRowBuffer["Length"] = pPipe.Length;
							pRowBuffer["InstallYear"] = pPipe.InstallYear;
							pRowBuffer["ReplaceAge"] = pPipe.ReplaceAge;
							pRowBuffer["ReplaceYear"] = pPipe.ReplaceYear;
							pRowBuffer["MinOwnershipCost"] = pPipe.MinOwnershipCost;

							pInsertCursor.Insert(pRowBuffer);

							// The count increases only after a successful insert.
							nTotal++;
						}

						// Pushes buffered inserts to the feature class before disposal.
						pInsertCursor.Flush();
					}
				});
			}
			catch (Exception exObj)
			{
				ServiceModule.ShowMsg(exObj.Message, MessageCategory.Error);
			}

			ServiceModule.ShowMsg("Total LCCA records exported: " + nTotal.ToString(), MessageCategory.Error);
			// Returns true even when the outer catch handled an exception.
			return true;
		}

		#endregion

		#region Renewal Plans

		/// <summary>
		/// Writes renewal plan entries for the pipe asset type into the fixed "PipeRehab" class,
		/// following the same setup, clearing and insert sequence as the LCCA export.
		/// </summary>
		public static async Task<bool> CreateRehabFeaturesAsync(Geodatabase geodatabase)
		{
			var regInfo = AssetService.GetInstance().AssetRegInfo;
			// The rehab plan dictionary is requested for the pipe asset type, keyed by the same ID
			// values read from the layer's mapped ID field.
			var pPipeList = AssetService.GetInstance().GetRehabPlanDictionary(regInfo.GetPipeAssetType());

			// As in the other exports, fewer than two entries counts as no results.
			bool bHasPipes = pPipeList != null && pPipeList.Count > 1;

			if (bHasPipes == false)
			{
				ServiceModule.ShowMsg("R&R results are empty.", MessageCategory.Error);
				return false;
			}

			bool bApplySelection = await AssetModule.HasSelectionAsync();
			string sAssetType = regInfo.GetAssetTypeName(regInfo.GetPipeAssetType());
			var pAssetLayer = AssetModule.GetAssetLayer(regInfo.GetPipeAssetType());

			if (pAssetLayer == null)
			{
				ServiceModule.ShowMsg("Could not find " + sAssetType + " layer.", MessageCategory.Error);
				return false;
			}

			int nAssetIDField = await QueuedTask.Run(() => pAssetLayer.GetFeatureClass().GetDefinition().FindField(regInfo.LayerMappingInfo(regInfo.GetPipeAssetType()).IDField));

			if (nAssetIDField < 0)
			{
				ServiceModule.ShowMsg("Could not find " + sAssetType + " asset ID field.", MessageCategory.Error);
				return false;
			}

			RowCursor pAssetCursor = null;
			if (bApplySelection)
			{
				var pSelection = await QueuedTask.Run(() => pAssetLayer.GetSelection());

				if (pSelection == null)
					return false;

				// An empty selection on the pipe layer returns false without a message.
				if (await QueuedTask.Run(() => pSelection.GetCount()) < 1)
					return false;

				// This is a recycling cursor, since each feature is consumed before the next
				// MoveNext.
				pAssetCursor = await QueuedTask.Run(() => pSelection.Search(null, true));
			}
			else
				pAssetCursor = await QueuedTask.Run(() => pAssetLayer.Search());

			if (pAssetCursor == null)
			{
				ServiceModule.ShowMsg(sAssetType + " layer is empty or invalid.", MessageCategory.Error);
				return false;
			}

			int nTotal = 0;

			try
			{
				await QueuedTask.Run(async () =>
				{
					// The target class is cleared right after opening, so each run replaces all
					// previous plan rows, including when only a selection is exported.
					FeatureClass pFeatureClass = geodatabase.OpenDataset<FeatureClass>("PipeRehab");

					if (pFeatureClass == null)
						return;

					// clear all the rows    
					pFeatureClass.DeleteRows(new QueryFilter());

					// Create an InsertCursor and a RowBuffer from the same Table instance or
					// from the same class derived from Table such as FeatureClass in the
					// using block to ensure that the cursor is always closed and the resources
					// are freed.
					using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
					using (RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
					{
						while (pAssetCursor.MoveNext())
						{
							// There is no per-row catch, so a failing row stops the loop and its
							// exception message is shown by the outer catch.
							Feature pFeature = (Feature)pAssetCursor.Current;

							string sAssetId = StringHandling.DBObj2Str(pFeature[nAssetIDField]);

							if (string.IsNullOrEmpty(sAssetId) == true)
							{
								continue;
							}

							if (!pPipeList.ContainsKey(sAssetId))
							{
								continue;
							}

							var pPipe = pPipeList[sAssetId];

							if (pPipe == null)
							{
								continue;
							}

							// The output geometry is the asset shape passed through DisableZAware.
							pRowBuffer["Shape"] = DisableZAware(pFeature.GetShape());
							pRowBuffer["AssetId"] = pPipe.AssetId;
							pRowBuffer["Action"] = pPipe.Action;
							pRowBuffer["Length"] = pPipe.Length;
							pRowBuffer["Cost"] = pPipe.Cost;
							pRowBuffer["RiskScore"] = pPipe.RiskScore;
							// The risk level is stored as its integer value, the same conversion
							// the risk export uses.
							pRowBuffer["RiskLevel"] = (int)pPipe.RiskLevel;
							pRowBuffer["DecisionPath"] = pPipe.DecisionPath;
							pRowBuffer["Reason"] = pPipe.Reason;
							// Every field is written on each row, so nothing carries over from a
							// previous feature in the reused buffer.
							pRowBuffer["Comments"] = pPipe.Comments;

							pInsertCursor.Insert(pRowBuffer);

							nTotal++;
						}

						// Sends any rows still buffered by the insert cursor to the class before
						// it is disposed.
						pInsertCursor.Flush();
					}
				});
			}
			catch (Exception exObj)
			{
				ServiceModule.ShowMsg(exObj.Message, MessageCategory.Error);
			}

			ServiceModule.ShowMsg("Total Inspection records exported: " + nTotal.ToString(), MessageCategory.Error);
			// Returns true after reporting the count, whether or not an exception was shown.
			return true;
		}

		#endregion
	}
}
