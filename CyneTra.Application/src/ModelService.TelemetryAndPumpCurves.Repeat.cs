/*
 * Finds the model object behind a telemetry parameter and asset ID in the loaded water or sewer
 * model, fits power-law head curves y = a + b·x^c through three points, counts disconnected-node
 * warnings in a report file, and reports the model's units. All curve entry points reduce their
 * input to three points and pass them to powercurve. Lookups and unit queries read the ModelInfo
 * or SWMMModelInfo the service already holds, so they fail or return defaults until a model is
 * loaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelraTec.Model.Water;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using TelraTec.Model.Interface;
using FileToStore = TelraTec.Model.FileToStore;
using System.Reflection.Emit;
using Newtonsoft.Json;
using CyneTra.Core.Info;

namespace CyneTra.Application
{
	public partial class ModelService : BaseService, IModelService
	{
		/// <summary>
		/// AssetRegInfo.IsWater selects the water or sewer model. Asset types are then walked in
		/// enum order, searching only those whose ID-type mask shares a bit with the parameter's
		/// type, and the first exact AssetId match wins. rElevation is written only for node types
		/// (junction, tank, reservoir; sewer junction, outfall, divider, storage), so for links it
		/// keeps the caller's value. sErrMessage is set only for an invalid parameter.
		/// </summary>
		public bool ReadTelemetryModelInfo(string sParameter, string sAssetID, ref int nAssetType, ref object pAsset,
	ref double rElevation, ref string sErrMessage)
		{
			var pDataModel_Info = AssetService.GetInstance().AssetRegInfo;
			if (pDataModel_Info == null) return false;
			sErrMessage = "";

			// A negative result is rejected as an invalid parameter; otherwise the value is used
			// as a bit mask below.
			var nParameterType = GetTelemetryIDType(pDataModel_Info.IsWater(), sParameter);
			if (nParameterType < 0)
			{
				sErrMessage = "Invalid parameter";
				return false;
			}

			if (pDataModel_Info.IsWater())
			{
				if (ModelInfo == null) return false;

				// Loop order sets precedence: if an AssetId exists in several collections, the
				// earliest asset type in the enum is returned.
				for (WaterAssetType pType = 0; pType <= WaterAssetType.WaterPipeline; pType++)
				{
					var nIDTypes = pDataModel_Info.GetIDType((int)pType);
					if (nIDTypes <= 0) continue;
					// Example: an asset-type mask of 3 and a parameter type of 2 give 3 & 2 = 2,
					// so that collection is searched; a parameter type of 4 gives 0 and the type
					// is skipped.
					if ((nIDTypes & nParameterType) <= 0) continue;

					switch (pType)
					{
						case WaterAssetType.WaterJunction:
							if (ModelInfo.Junctions != null && ModelInfo.Junctions.Count > 0)
							{
								var pObj = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case WaterAssetType.WaterTank:
							if (ModelInfo.Tanks != null && ModelInfo.Tanks.Count > 0)
							{
								var pObj = ModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case WaterAssetType.WaterReservoir:
							if (ModelInfo.Reservoirs != null && ModelInfo.Reservoirs.Count > 0)
							{
								var pObj = ModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case WaterAssetType.WaterPump:
							if (ModelInfo.Pumps != null && ModelInfo.Pumps.Count > 0)
							{
								var pObj = ModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case WaterAssetType.WaterValve:
							if (ModelInfo.Valves != null && ModelInfo.Valves.Count > 0)
							{
								var pObj = ModelInfo.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case WaterAssetType.WaterPipeline:
							if (ModelInfo.Pipes != null && ModelInfo.Pipes.Count > 0)
							{
								var pObj = ModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
					}
				}
			}
			else
			{
				if (SWMMModelInfo == null) return false;

				for (SewerAssetType pType = 0; pType <= SewerAssetType.SewerSubcatchment; pType++)
				{
					var nIDTypes = pDataModel_Info.GetIDType((int)pType);
					if (nIDTypes <= 0) continue;
					if ((nIDTypes & nParameterType) <= 0) continue;

					switch (pType)
					{
						case SewerAssetType.SewerJunction:
							if (SWMMModelInfo.Junctions != null && SWMMModelInfo.Junctions.Count > 0)
							{
								var pObj = SWMMModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerOutfall:
							if (SWMMModelInfo.Outfalls != null && SWMMModelInfo.Outfalls.Count > 0)
							{
								var pObj = SWMMModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerDivider:
							if (SWMMModelInfo.Dividers != null && SWMMModelInfo.Dividers.Count > 0)
							{
								var pObj = SWMMModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerStorage:
							if (SWMMModelInfo.Storages != null && SWMMModelInfo.Storages.Count > 0)
							{
								var pObj = SWMMModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									rElevation = pObj.Elevation;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerLink:
							if (SWMMModelInfo.Conduits != null && SWMMModelInfo.Conduits.Count > 0)
							{
								var pObj = SWMMModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerPump:
							if (SWMMModelInfo.Pumps != null && SWMMModelInfo.Pumps.Count > 0)
							{
								var pObj = SWMMModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerOrifice:
							if (SWMMModelInfo.Orifices != null && SWMMModelInfo.Orifices.Count > 0)
							{
								var pObj = SWMMModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerWeir:
							if (SWMMModelInfo.Weirs != null && SWMMModelInfo.Weirs.Count > 0)
							{
								var pObj = SWMMModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerOutlet:
							if (SWMMModelInfo.Outlets != null && SWMMModelInfo.Outlets.Count > 0)
							{
								var pObj = SWMMModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
						case SewerAssetType.SewerSubcatchment:
							if (SWMMModelInfo.Subcatchments != null && SWMMModelInfo.Subcatchments.Count > 0)
							{
								var pObj = SWMMModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
								if (pObj != null)
								{
									pAsset = pObj;
									nAssetType = (int)pType;
									return true;
								}
							}
							break;
					}
				}
			}
			return false;
		}
		#region | * Power curve y = a + bx^c with a = h0, b < 0, 0 < c <= 20 |

		/// <summary>
		/// Only the Y of the first point is read, taken as the head at zero flow, and points after
		/// the third are ignored; a null or short list returns false with all coefficients zero.
		/// </summary>
		public static bool Calculate3PointPumpCurve(List<CurvePoint> pCurve, out float a, out float b, out float c)
		{
			if (pCurve == null || pCurve.Count < 3)
			{
				a = b = c = 0;
				return false;
			}
			float h0 = pCurve[0].Y;
			float q1 = pCurve[1].X;
			float h1 = pCurve[1].Y;
			float q2 = pCurve[2].X;
			float h2 = pCurve[2].Y;
			return powercurve(h0, h1, h2, q1, q2, out a, out b, out c);
		}


		/// <summary>
		/// Fits through (0, h0), (X0, Y0) and (2·X0, 0), with the zero-flow head given by the
		/// caller.
		/// </summary>
		private static bool CalculateSinglePointSystemCurve(float h0, float X0, float Y0, out float a, out float b, out float c)
		{
			float q1 = X0;
			float h1 = Y0;
			float q2 = 2 * q1;
			float h2 = 0;
			return powercurve(h0, h1, h2, q1, q2, out a, out b, out c);
		}

		/// <summary>
		/// Same three points, but the zero-flow head is 1.33334·Y0; for example X0 = 500, Y0 = 75
		/// gives h0 ≈ 100, and powercurve returns c ≈ 2 and b ≈ -0.0001.
		/// </summary>
		public static bool CalculateSinglePointPumpCurve(float X0, float Y0, out float a, out float b, out float c)
		{
			float q1 = X0;
			float h1 = Y0;
			float h0 = 1.33334f * h1;
			float q2 = 2 * q1;
			float h2 = 0;
			return powercurve(h0, h1, h2, q1, q2, out a, out b, out c);
		}

		/// <summary>
		/// Solves y = a + b·x^c through (0, h0), (q1, h1), (q2, h2): a = h0, and dividing h0 - h2 =
		/// -b·q2^c by h0 - h1 = -b·q1^c gives (q2/q1)^c = h02/h01, so c is the ratio of logarithms
		/// and b comes from the first point. Heads must fall and flows rise strictly, by more than
		/// 1e-8, with h0 and q1 positive.
		/// </summary>
		public static bool powercurve(float h0, float h1, float h2, float q1, float q2, out float a, out float b, out float c)
		{
			float h01, h02;
			var pRatio = 0.00000001F;

			a = b = c = 0;
			if (h0 < pRatio || h0 - h1 < pRatio || h1 - h2 < pRatio || q1 < pRatio || q2 - q1 < pRatio)
				return false;

			a = h0;
			h01 = h0 - h1;
			h02 = h0 - h2;
			c = (float)(Math.Log(h02 / h01) / Math.Log(q2 / q1));
			// When this check fails, a and c already hold computed values, so outputs are
			// meaningful only when true is returned.
			if (c <= 0 || c > 20) return false;

			b = (float)(-h01 / Math.Pow(q1, c));
			if (b >= 0) return false;

			return true;
		}
		#endregion

		/// <summary>
		/// Counts a run of consecutive lines holding both "WARNING: Node " and " disconnected at "
		/// past the first character, ending at the first other line after the run. If that line
		/// reports additional disconnected nodes, its number plus 10 replaces the count; four
		/// listed warnings then a line giving 25 return 35. A missing file or no warnings returns
		/// 0.
		/// </summary>
		private int GetDiconnectedJunctions(string sRptFile)
		{
			if (!File.Exists(sRptFile)) return 0;

			var pFileInfo = new FileInfo(sRptFile);
			pFileInfo.Refresh();

			var nDisconnectedJunctions = 0;

			bool bWarning = false;
			// FileShare.ReadWrite allows reading while another process still has the report open
			// for writing.
			var pFs = new FileStream(sRptFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			using (var pSr = new StreamReader(pFs, System.Text.Encoding.Default))
			{
				string sMsg;
				while ((sMsg = pSr.ReadLine()) != null)
				{
					if (sMsg.IndexOf("WARNING: Node ") > 0 && sMsg.IndexOf(" disconnected at ") > 0)
					{
						bWarning = true;
					}
					else
					{
						if (bWarning) bWarning = false;

						if (nDisconnectedJunctions > 0)
						{
							if (sMsg.IndexOf(" additional nodes disconnected at ") > 0)
							{
								string sCount = sMsg.TrimFirstToken("WARNING: ").GetFirstToken(" ");
								if (!string.IsNullOrEmpty(sCount))
								{
									// Add 10 more records to count
									nDisconnectedJunctions = sCount.Str2Int(0) + 10;
									break;
								}
							}
						}
					}
					if (bWarning) nDisconnectedJunctions++;

					// Lines before the first warning are skipped; the first non-warning line after
					// the run ends the scan.
					if (nDisconnectedJunctions > 0 && !bWarning)
					{
						break;
					}
				}
			}
			pFs.Close();
			return nDisconnectedJunctions;
		}

		/// <summary>
		/// GPM is returned when no model or hydraulic options exist, so the value alone cannot show
		/// whether a model is loaded.
		/// </summary>
		public FlowUnit GetFlowUnit()
		{
			var nFU = FlowUnit.GPM;
			if (ModelInfo == null || ModelInfo.OptionHydraulic == null) return nFU;

			nFU = ModelInfo.OptionHydraulic.FlowUnit;
			return nFU;
		}
		public PressureUnit GetPressureUnit()
		{
			var nPU = PressureUnit.PSI;
			if (ModelInfo == null || ModelInfo.OptionHydraulic == null) return nPU;

			nPU = ModelInfo.OptionHydraulic.PressureUnit;
			return nPU;
		}
	}
}
