/*
 * Reads a binary simulation output file into per-period supply and demand totals, finds the model
 * asset that a telemetry parameter and asset ID refer to, fits power-law head–flow curves, counts
 * disconnected-node warnings in a report file, and returns the model's flow and pressure units.
 * ReadTelemetryModelInfo gets its bit mask from GetTelemetryIDType and searches the ModelInfo or
 * SWMMModelInfo state held by this partial class. The three curve builders each reduce their input
 * to one shutoff head and two operating points and pass them to powercurve. The file readers open
 * files for reading with sharing allowed and report failure through a bool return.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// Adds one point per reporting period to each list, with X the period time in hours and Y
        /// the summed supply or demand. The lists are appended to and never cleared. Every node
        /// value is multiplied by rDemandFactor before it is summed. Returns false with an empty
        /// message when the file is missing. Returns false with sErrMessage set when the header is
        /// bad, the step is not positive, or any exception is thrown.
        /// </summary>
        public bool ReadOutputSystemFlowData(string sOutputFile, ref List<TSPoint> pSupplyPoints, ref List<TSPoint> pDemandPoints, ref string sErrMessage, float rDemandFactor = 1)
        {
            // Cleared first, so a return because the file is missing leaves an empty message
            // rather than the caller's old one.
            sErrMessage = "";
            if (!File.Exists(sOutputFile)) return false;

            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            FileStream fileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader br = new BinaryReader(fileStream);
            try
            {
                // --- read pos 0(total 4 bytes)
                int MagicNumber = br.ReadInt32();
                // Any other leading value rejects the file. The finally block still closes the
                // reader and the stream on this early return.
                if (MagicNumber != 516114521)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // --- read pos 4(24 bytes)
                int Version = br.ReadInt32();
                // These counts size the flag arrays and feed every seek offset computed below.
                int nNodes = br.ReadInt32();
                int nTanks = br.ReadInt32();
                int nLinks = br.ReadInt32();
                int nPumps = br.ReadInt32();
                int nPolluts = br.ReadInt32();

                // --- read pos 48(12 bytes)
                fileStream.Seek(48, SeekOrigin.Begin);
                int Start = br.ReadInt32();
                int rStep = br.ReadInt32();
                int nPeriods = br.ReadInt32();

                // Guards the division below: a zero step would throw DivideByZeroException.
                if (rStep <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }

                // Integer division truncates, and the plus one counts both ends. Example: Start 0,
                // step 3600 and nPeriods 86400 give 86400/3600 = 24, plus one = 25 periods, at
                // hours 0 through 24.
                int nTSPeriods = (nPeriods - Start) / rStep;
                nTSPeriods += 1;

                // Absolute offset of the tank index table: a fixed 884 bytes plus 32 per node and
                // 44 per link. The long type keeps this sum from overflowing int.
                long result_Start_Pos = 884 + 32 * nNodes + 32 * nLinks + 12 * nLinks;
                fileStream.Seek(result_Start_Pos, SeekOrigin.Begin);

                // Per-node flags that tell the summing loop how to treat each node. Nodes not
                // listed in the tank table keep both flags false.
                bool[] deadEndPipeFlags = new bool[nNodes];
                bool[] reservoirFlags = new bool[nNodes];
                for (int i = 0; i < nNodes; i++)
                {
                    deadEndPipeFlags[i] = false;
                    reservoirFlags[i] = false;
                }

                int[] idx = new int[nTanks];
                for (int i = 0; i < nTanks; i++)
                {
                    // Indexes are one-based, as the minus one below shows. An index outside
                    // 1..nNodes throws, and the catch reports it.
                    idx[i] = br.ReadInt32();
                }

                for (int i = 0; i < nTanks; i++)
                {
                    // The floats follow the index table in the same order. A value of exactly zero
                    // puts the node in deadEndPipeFlags; any other value puts it in
                    // reservoirFlags.
                    float rElev = br.ReadSingle();
                    if (rElev == 0)
                    {
                        deadEndPipeFlags[idx[i] - 1] = true;
                    }
                    else
                    {
                        reservoirFlags[idx[i] - 1] = true;
                    }
                }

                // Continues from the same base as result_Start_Pos. It adds 8 bytes per tank (the
                // index table and the float table just read), then 4 per node and 8 per link.
                int posDemand = 884 + 32 * nNodes + 32 * nLinks + 12 * nLinks
                            + 8 * nTanks + 4 * nNodes + 8 * nLinks;

                // Byte size of one period's block. Period i starts nEatchContent * i bytes after
                // the first. Example: 100 nodes and 50 links give 1600 + 1600 = 3200 bytes.
                int nEatchContent = 16 * nNodes + 32 * nLinks;

                float[] calculated_supply = new float[nTSPeriods];
                float[] calculated_demand = new float[nTSPeriods];
                float[] demands = new float[nNodes];
                for (int i = 0; i < nTSPeriods; i++)
                {
                    int tColumn = nEatchContent * i;
                    // Period i's node values sit 28*nPumps + 4 bytes past posDemand, plus i
                    // blocks. A fresh seek is needed each period because only nNodes floats of
                    // each block are read.
                    fileStream.Seek(posDemand + 28 * nPumps + 4 + tColumn, SeekOrigin.Begin);

                    for (int j = 0; j < nNodes; j++)
                    {
                        // Scaling happens before classification, so with a factor of 2 a value of
                        // -3 adds 6 to supply.
                        demands[j] = br.ReadSingle() * rDemandFactor;
                        if (deadEndPipeFlags[j])
                        {
                            // Zero-flagged tank nodes add their magnitude to supply whatever their
                            // sign.
                            calculated_supply[i] += Math.Abs(demands[j]);
                        }
                        else if (!reservoirFlags[j])
                        {
                            // Reservoir-flagged nodes are skipped entirely. For ordinary nodes, a
                            // negative value counts as supply and zero or positive counts as
                            // demand. Example with factor 1: ordinary nodes at 5 and -3 plus a
                            // zero-flagged tank at -4 give supply 3 + 4 = 7 and demand 5.
                            if (demands[j] < 0)
                            {
                                calculated_supply[i] += Math.Abs(demands[j]);
                            }
                            else
                            {
                                calculated_demand[i] += demands[j];
                            }
                        }
                    }
                }

                for (int i = 0; i < nTSPeriods; i++)
                {
                    // Converts seconds to hours. Example: Start 0 and step 900 put period 3 at
                    // 2700/3600 = 0.75.
                    double t_graph = (Start + i * rStep) / 3600.0;

                    pSupplyPoints.Add(new TSPoint { X = t_graph, Y = calculated_supply[i] });
                    pDemandPoints.Add(new TSPoint { X = t_graph, Y = calculated_demand[i] });
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // Points are added only after all reads finish, so a read failure adds no points
                // to either list.
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                br.Close();
                fileStream.Close();
            }
        }


        /// <summary>
        /// Maps a parameter name to an integer mask, which ReadTelemetryModelInfo ANDs with each
        /// asset type's ID type. Names must match exactly and case-sensitively. An unknown name, or
        /// a name that only appears in the other branch (such as Demand in sewer mode), yields -1.
        /// Several names share one mask: for water, Flow, Velocity and Status all give 4032.
        /// </summary>
        public int GetTelemetryIDType(bool bIsWater, string sParameter)
        {
            int nRet = -1;
            if (bIsWater)
            {
                if (sParameter == "Demand")
                {
                    nRet = 1;
                }
                else if (sParameter == "Head")
                {
                    nRet = 63;
                }
                else if (sParameter == "Pressure")
                {
                    nRet = 63;
                }
                else if (sParameter == "Level")
                {
                    nRet = 2;
                }
                else if (sParameter == "Quality")
                {
                    nRet = 4095;
                }
                else if (sParameter == "Flow")
                {
                    nRet = 4032;
                }
                else if (sParameter == "Velocity")
                {
                    nRet = 4032;
                }
                else if (sParameter == "Status")
                {
                    nRet = 4032;
                }
                else if (sParameter == "Pump Speed")
                {
                    nRet = 128;
                }
                else if (sParameter == "Valve Settings")
                {
                    nRet = 256;
                }
            }
            else
            {
                if (sParameter == "Runoff")
                {
                    nRet = 4096;
                }
                else if (sParameter == "Depth")
                {
                    nRet = 63;
                }
                else if (sParameter == "Flow")
                {
                    nRet = 4032;
                }
                else if (sParameter == "LateralInflow" || sParameter == "TotalInflow")
                {
                    nRet = 63;
                }
                else if (sParameter == "Flooding")
                {
                    nRet = 63;
                }
                else if (sParameter == "GroundWaterFlow")
                {
                    nRet = 4096;
                }
                else if (sParameter == "GroundWaterElv")
                {
                    nRet = 4096;
                }
                else if (sParameter == "SnowDepth")
                {
                    nRet = 4096;
                }
                else if (sParameter == "LinkWaterDepth")
                {
                    nRet = 4032;
                }
                else if (sParameter == "Velocity")
                {
                    nRet = 4032;
                }
            }

            return nRet;
        }


        /// <summary>
        /// Looks up sAssetID only among asset types whose ID type shares a bit with the parameter's
        /// mask. On success it returns the object through pAsset and its enum value through
        /// nAssetType. Returns false when registration info or the needed model is absent, when the
        /// parameter is unknown (with a message), or when no qualifying type holds the ID.
        /// rElevation is set only for junctions, tanks, reservoirs, outfalls, dividers and
        /// storages; other types leave it unchanged.
        /// </summary>
        public bool ReadTelemetryModelInfo(string sParameter, string sAssetID, ref int nAssetType, ref object pAsset, ref double rElevation, ref string sErrMessage)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Returns before sErrMessage is cleared, so the caller's previous message survives
            // this case.
            if (pRegInfo == null) return false;

            sErrMessage = "";
            int nIDType = GetTelemetryIDType(pRegInfo.IsWater(), sParameter);
            if (nIDType < 0)
            {
                sErrMessage = "Invalid parameter";
                return false;
            }

            if (pRegInfo.IsWater())
            {
                if (ModelInfo == null) return false;
                // Walks the enum values in ascending order from None through PIPE. If the ID
                // exists under several qualifying types, the earliest type wins. Values in the
                // range that have no case in the switch do nothing.
                for (WaterAssetType eType = WaterAssetType.None; eType <= WaterAssetType.PIPE; eType++)
                {
                    int nAssetIDType = pRegInfo.GetIDType((int)eType);
                    if (nAssetIDType <= 0)
                        continue;

                    // Example: the Demand mask is 1. A type whose ID type is 3 is searched (3 & 1
                    // = 1); one whose ID type is 2 is skipped (2 & 1 = 0).
                    if ((nAssetIDType & nIDType) <= 0)
                        continue;

                    switch (eType)
                    {
                        // Water junctions are searched under the None value.
                        case WaterAssetType.None:
                            {
                                if (ModelInfo.Junctions != null && ModelInfo.Junctions.Count > 0)
                                {
                                    // FirstOrDefault takes the first exact, case-sensitive AssetId
                                    // match, so later duplicates are never returned.
                                    CyneTra.Core.Water.Junction pJunction = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pJunction != null)
                                    {
                                        pAsset = pJunction;
                                        nAssetType = (int)eType;
                                        rElevation = pJunction.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case WaterAssetType.TANK:
                            {
                                if (ModelInfo.Tanks != null && ModelInfo.Tanks.Count > 0)
                                {
                                    CyneTra.Core.Water.Tank pTank = ModelInfo.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pTank != null)
                                    {
                                        pAsset = pTank;
                                        nAssetType = (int)eType;
                                        rElevation = pTank.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case WaterAssetType.RESERVOIR:
                            {
                                if (ModelInfo.Reservoirs != null && ModelInfo.Reservoirs.Count > 0)
                                {
                                    CyneTra.Core.Water.Reservoir pReservoir = ModelInfo.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pReservoir != null)
                                    {
                                        pAsset = pReservoir;
                                        nAssetType = (int)eType;
                                        rElevation = pReservoir.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case WaterAssetType.PUMP:
                            {
                                if (ModelInfo.Pumps != null && ModelInfo.Pumps.Count > 0)
                                {
                                    CyneTra.Core.Water.Pump pPump = ModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pPump != null)
                                    {
                                        pAsset = pPump;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case WaterAssetType.VALVE:
                            {
                                if (ModelInfo.Valves != null && ModelInfo.Valves.Count > 0)
                                {
                                    CyneTra.Core.Water.Valve pValve = ModelInfo.Valves.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pValve != null)
                                    {
                                        pAsset = pValve;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case WaterAssetType.PIPE:
                            {
                                if (ModelInfo.Pipes != null && ModelInfo.Pipes.Count > 0)
                                {
                                    CyneTra.Core.Water.Pipe pPipe = ModelInfo.Pipes.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pPipe != null)
                                    {
                                        pAsset = pPipe;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // Sewer mode searches the separate SWMMModelInfo across the SewerAssetType range.
                // It uses the same mask test and the same first-match rule as the water branch.
                if (SWMMModelInfo == null) return false;
                for (SewerAssetType eType = SewerAssetType.NONE; eType <= SewerAssetType.SUBCATCHMENT; eType++)
                {
                    int nAssetIDType = pRegInfo.GetIDType((int)eType);
                    if (nAssetIDType <= 0)
                        continue;

                    if ((nAssetIDType & nIDType) <= 0)
                        continue;

                    switch (eType)
                    {
                        case SewerAssetType.NONE:
                            {
                                if (SWMMModelInfo.Junctions != null && SWMMModelInfo.Junctions.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Junction pJunction = SWMMModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pJunction != null)
                                    {
                                        pAsset = pJunction;
                                        nAssetType = (int)eType;
                                        rElevation = pJunction.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.Outfall:
                            {
                                if (SWMMModelInfo.Outfalls != null && SWMMModelInfo.Outfalls.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Outfall pOutfall = SWMMModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pOutfall != null)
                                    {
                                        pAsset = pOutfall;
                                        nAssetType = (int)eType;
                                        rElevation = pOutfall.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.DIVIDER:
                            {
                                if (SWMMModelInfo.Dividers != null && SWMMModelInfo.Dividers.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Divider pDivider = SWMMModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pDivider != null)
                                    {
                                        pAsset = pDivider;
                                        nAssetType = (int)eType;
                                        rElevation = pDivider.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.STORAGE:
                            {
                                if (SWMMModelInfo.Storages != null && SWMMModelInfo.Storages.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Storage pStorage = SWMMModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pStorage != null)
                                    {
                                        pAsset = pStorage;
                                        nAssetType = (int)eType;
                                        rElevation = pStorage.Elevation;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.CONDUIT:
                            {
                                if (SWMMModelInfo.Conduits != null && SWMMModelInfo.Conduits.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Conduit pConduit = SWMMModelInfo.Conduits.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pConduit != null)
                                    {
                                        pAsset = pConduit;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.PUMP:
                            {
                                if (SWMMModelInfo.Pumps != null && SWMMModelInfo.Pumps.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Pump pPump = SWMMModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pPump != null)
                                    {
                                        pAsset = pPump;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.ORIFICE:
                            {
                                if (SWMMModelInfo.Orifices != null && SWMMModelInfo.Orifices.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Orifice pOrifice = SWMMModelInfo.Orifices.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pOrifice != null)
                                    {
                                        pAsset = pOrifice;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.WEIR:
                            {
                                if (SWMMModelInfo.Weirs != null && SWMMModelInfo.Weirs.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Weir pWeir = SWMMModelInfo.Weirs.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pWeir != null)
                                    {
                                        pAsset = pWeir;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.OUTLET:
                            {
                                if (SWMMModelInfo.Outlets != null && SWMMModelInfo.Outlets.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Outlet pOutlet = SWMMModelInfo.Outlets.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pOutlet != null)
                                    {
                                        pAsset = pOutlet;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                        case SewerAssetType.SUBCATCHMENT:
                            {
                                if (SWMMModelInfo.Subcatchments != null && SWMMModelInfo.Subcatchments.Count > 0)
                                {
                                    CyneTra.Core.SWMM.Subcatchment pSubcatchment = SWMMModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sAssetID);
                                    if (pSubcatchment != null)
                                    {
                                        pAsset = pSubcatchment;
                                        nAssetType = (int)eType;
                                        return true;
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            // Reached when no qualifying type holds the ID. sErrMessage stays empty in this case.
            return false;
        }

        /// <summary>
        /// Takes the first point's head as shutoff head h0, and points 1 and 2 as the two operating
        /// points. The first point's flow and any points past the third are ignored. A null list or
        /// fewer than three points returns false with all coefficients zero.
        /// </summary>
        public static bool Calculate3PointPumpCurve(List<CurvePoint> pCurve, out float a, out float b, out float c)
        {
            if (pCurve == null || pCurve.Count < 3)
            {
                a = 0; b = 0; c = 0;
                return false;
            }

            float h0 = pCurve[0].Y;
            float h1 = pCurve[1].Y;
            float q1 = pCurve[1].X;
            float h2 = pCurve[2].Y;
            float q2 = pCurve[2].X;

            return powercurve(h0, h1, h2, q1, q2, out a, out b, out c);
        }

        /// <summary>
        /// Builds a point set from the given h0, the given point, and a zero-head point at twice
        /// its flow, then fits it with powercurve. The fit only succeeds if the given head lies
        /// strictly between h0 and zero.
        /// </summary>
        static private bool CalculateSinglePointSystemCurve(float h0, float X0, float Y0, out float a, out float b, out float c)
        {
            float q1 = X0;
            float h1 = Y0;
            float q2 = 2 * q1;
            float h2 = 0;

            return powercurve(h0, h1, h2, q1, q2, out a, out b, out c);
        }

        /// <summary>
        /// Derives shutoff head as 1.33334 times the given head and places zero head at twice the
        /// given flow. Example: X0 10 and Y0 75 give h0 ≈ 100, a ≈ 100, c ≈ 2 and b ≈ -0.25, so
        /// head is 75 at flow 10 and 0 at flow 20.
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
        /// Fits head = a + b·q^c through (0, h0), (q1, h1) and (q2, h2). It sets a = h0, then c =
        /// ln((h0-h2)/(h0-h1)) / ln(q2/q1), then b = -(h0-h1)/q1^c. Example: h0 100, h1 75 at q1
        /// 10, and h2 0 at q2 20 give d1 25, d2 100, c = ln 4 / ln 2 = 2 and b = -25/100 = -0.25.
        /// </summary>
        public static bool powercurve(float h0, float h1, float h2, float q1, float q2, out float a, out float b, out float c)
        {
            float eps = 0.00000001f; float d1, d2;

            //intialize
            a = 0; b = 0; c = 0;

            // Requires a positive shutoff head, heads strictly falling from h0 to h1 to h2, a
            // positive q1, and q2 above q1, each by more than eps. Together these keep both
            // logarithm arguments above one. Outputs stay zero on this return.
            if ((h0 < eps) || ((h0 - h1) < eps) || ((h1 - h2) < eps) || (q1 < eps) || ((q2 - q1) < eps))
                return false;
            a = h0; d1 = h0 - h1; d2 = h0 - h2;
            c = (float)(Math.Log(d2 / d1) / Math.Log(q2 / q1));
            // An exponent outside (0, 20] rejects the fit. On this return a and c keep their
            // computed values and b stays zero.
            if ((c <= 0) || ((c > 20)))
                return false;

            b = (float)-(d1 / Math.Pow(q1, c));
            // b must come out negative so that head falls as flow rises. On rejection all three
            // outputs keep their computed values.
            if (b >= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Counts a run of consecutive lines that contain both disconnect markers, and stops at the
        /// first line that ends the run. If that line reports additional disconnected nodes, the
        /// result is its number plus 10 instead. A missing file, or a file with no matching line,
        /// gives 0.
        /// </summary>
        private int GetDiconnectedJunctions(string sRptFile)
        {
            if (!File.Exists(sRptFile))
                return 0;

            FileInfo fi = new FileInfo(sRptFile);
            fi.Refresh();

            int nDisconnectedJunctions = 0;
            bool isErrorNodeStarted = false;
            FileStream fileStream = new FileStream(sRptFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            using (StreamReader sr = new StreamReader(fileStream, Encoding.Default))
            {
                string errString;
                while ((errString = sr.ReadLine()) != null)
                {
                    // Both markers must appear after position 0, so a line that begins with the
                    // warning text does not match.
                    if (errString.IndexOf("WARNING: Node ") > 0 && errString.IndexOf(" disconnected at ") > 0)
                    {
                        isErrorNodeStarted = true;
                    }
                    else
                    {
                        if (isErrorNodeStarted)
                            isErrorNodeStarted = false;

                        if (nDisconnectedJunctions > 0)
                        {
                            // Only reached on the line right after a run, because the check at the
                            // loop's end breaks otherwise. Example: ten counted lines followed by
                            // a line whose number, extracted by the StringHandling helpers, is 25
                            // return 25 + 10 = 35.
                            if (errString.IndexOf(" additional nodes disconnected at ") > 0)
                            {
                                string strNum = StringHandling.GetFirstToken(StringHandling.TrimFirstToken(errString, "WARNING: "), " ");
                                if (!string.IsNullOrEmpty(strNum))
                                {
                                    nDisconnectedJunctions = StringHandling.Str2Int(strNum, 0) + 10;
                                    break;
                                }
                            }
                        }
                    }

                    if (isErrorNodeStarted)
                        nDisconnectedJunctions++;

                    // Ends the scan at the first non-matching line after a run, so only the first
                    // run in the file is counted.
                    if ((nDisconnectedJunctions > 0) && !isErrorNodeStarted)
                        break;
                }
            }
            fileStream.Close();

            return nDisconnectedJunctions;
        }

        /// <summary>
        /// Gets the flow unit.
        /// </summary>
        public CyneTra.Core.Water.FlowUnit GetFlowUnit()
        {
            CyneTra.Core.Water.FlowUnit eUnitFlow = CyneTra.Core.Water.FlowUnit.GPM;

            // Falls back to GPM when no model or hydraulic options are loaded, instead of failing.
            if (ModelInfo == null || ModelInfo.OptionHydraulic == null)
                return eUnitFlow;

            eUnitFlow = ModelInfo.OptionHydraulic.FlowUnit;
            return eUnitFlow;
        }

        /// <summary>
        /// Gets the pressure unit.
        /// </summary>
        public PressureUnit GetPressureUnit()
        {
            PressureUnit ePressureUnit = PressureUnit.PSI;
            // Same fallback rule as GetFlowUnit, with PSI as the default.
            if (ModelInfo == null || ModelInfo.OptionHydraulic == null)
                return ePressureUnit;

            ePressureUnit = ModelInfo.OptionHydraulic.PressureUnit;
            return ePressureUnit;
        }

        /// <summary>
        /// Immutable outcome of a valve criticality run. Every property is set once, in the
        /// constructor.
        /// </summary>
        public sealed class ValveCriticalityRunResult
        {
            public ValveCriticalityRunResult(
                bool succeeded,
                string message,
                ErrorCode errorCode = ErrorCode.ISSUCCESS,
                string reportFile = null,
                string diagnosticMessage = null)
            {
                Succeeded = succeeded;
                Message = message;
                ErrorCode = errorCode;
                ReportFile = reportFile;
                // DiagnosticMessage falls back to message, so it is null only when message is null
                // too.
                DiagnosticMessage = diagnosticMessage ?? message;
            }

            public bool Succeeded { get; }
            public string Message { get; }
            public ErrorCode ErrorCode { get; }
            public string ReportFile { get; }
            public string DiagnosticMessage { get; }
        }
    }
}
