/*
 * Computes sampled pump and system head curves and reads one asset's per-step results from a
 * binary surge output file. GetPumpCurve samples a + b·q^c from zero flow up to the flow where
 * that head reaches zero. GetSystemCurve samples a static head plus |b·q^c| from zero flow up to
 * X0. ReadSurgeOutputTSData reads a fixed header and finds the asset's 1-based index among the
 * node or link names. It then seeks into each time step's record block and returns one rounded
 * value dictionary per step.
 */
using System;
using System.Collections.Generic;
using CyneTra.Application.Engine;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System.IO;
using System.Linq;

namespace CyneTra.Application;

public partial class ModelService : BaseService, IModelService
{




    /// <summary>
    /// Returns up to 21 points evenly spaced between zero flow and the flow where head reaches
    /// zero. For example, a=100, b=-1, c=2 gives delt_q=10, points every 0.5, and head 75 at q=5.
    /// </summary>
    public static List<CurvePoint> GetPumpCurve(float X0, float a, float b, float c)
    {
        List<CurvePoint> vtCurvePoints = new();

        // This is the flow at which a + b·q^c equals zero, when a and b have opposite signs.
        Single delt_q = (Single)Math.Pow((Math.Abs(a / b)), (1f / c));
        var i = 0;
        while (true)
        {
            if (i > 20) break;
            var q = i * delt_q / 20;
            Single h = (Single)(a + b * Math.Pow(q, c));
            // The last sample is pinned to zero head so the curve ends on the flow axis despite
            // float rounding.
            if (i == 20)
            {
                h = 0;
            }
            else
            {
                // A negative head before the last sample ends the curve early, so fewer than 21
                // points can be returned.
                if (h < 0) break;
            }

            vtCurvePoints.Add(new CurvePoint()
            {
                X = q,
                Y = h
            });
            
            i++;
        }

        return vtCurvePoints;
    }       
    
    /// <summary>
    /// Returns exactly 11 points from zero to X0, with head H0 plus the absolute friction term. For
    /// example, X0=50 gives flows 0, 5, …, 50.
    /// </summary>
    private static List<CurvePoint> GetSystemCurve(float X0, float H0, float b, float c)
    {
        List<CurvePoint> vtCurvePoints = new();
        var i = 0;
        while (true)
        {
            if (i > 10) break;
            float q = i * X0 / 10;
            float h = H0 + (float)Math.Abs(b * Math.Pow(q, c));

            vtCurvePoints.Add(new CurvePoint() { X = q, Y = h });
            i += 1;
        }


        return vtCurvePoints;
    }








    public Boolean ReadSurgeOutputTSData(String sOutputFile, Int32 nAssetType, String sAssetID, float rDiameter,
        float rElevation,
        ref List<Dictionary<String, Single>> pOutput, ref String sErrMessage, ref Double rStepTime,
        ref Double rStartTime, FlowUnit nFlowUnit, PressureUnit nPressUnit, Int32 nFlowPrecision = 2,
        Int32 nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
    {
        // The step time is reset to 1 before the file check, so a missing file returns false with
        // an empty message and step time 1.
        sErrMessage = "";
        rStepTime = 1;
        if (!File.Exists(sOutputFile)) return false;
        FileStream rdrFS = new(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int64 nFileSize = rdrFS.Length;
            // The 40-byte header holds four Int32 counts followed by three doubles: start time,
            // last time and step time.
            Int64 nTotalStep = rdr.ReadInt32();
            Int64 nNodes = rdr.ReadInt32();
            Int64 nLinks = rdr.ReadInt32();
            Int64 nInlets = rdr.ReadInt32();
            rStartTime = rdr.ReadDouble();
            Double rLastTime = rdr.ReadDouble();
            rStepTime = rdr.ReadDouble();
            if (rStepTime <= 0)
            {
                sErrMessage = "Invalid reporting time step.";
                return false;
            }

            // Asset types 0, 1 and 2 are treated as nodes; any other value is looked up among the
            // links.
            bool bIsNode = nAssetType == 0 || nAssetType == 1 || nAssetType == 2;
            long nAssetIndex = 0;
            if (bIsNode)
            {
                rdrFS.Seek(40, SeekOrigin.Begin);
                // Names are 64-byte, zero-padded fields, and the index is 1-based so 0 means not
                // found. If a name appears twice, the later match wins.
                for (var i = 1; i <= nNodes; i++)
                {
                    String sTemp = new String(rdr.ReadChars(64));
                    sTemp = sTemp.TrimEnd('\0');
                    if (sTemp == sAssetID)
                    {
                        nAssetIndex = i;
                    }
                }

                if (nAssetIndex == 0)
                {
                    sErrMessage = "Could not locate node " + sAssetID + " in output file.";
                    return false;
                }
            }
            else
            {
                // Link names follow all the node name fields.
                rdrFS.Seek(40 + 64L * nNodes, SeekOrigin.Begin);
                for (var i = 1; i <= nLinks; i++)
                {
                    String sTemp = new String(rdr.ReadChars(64));
                    sTemp = sTemp.TrimEnd('\0');
                    if (sTemp == sAssetID)
                    {
                        nAssetIndex = i;
                    }
                }

                if (nAssetIndex == 0)
                {
                    sErrMessage = "Could not locate link " + sAssetID + " in output file.";
                    return false;
                }
            }

            // Step records start after the header and all node, link and inlet name fields.
            Int64 nDataStart = 40 + 64L * nNodes + 64 * nLinks + 64 * nInlets;
            Int64 nFileHeader = 8;

            float rFlowConversionFactor = 1;
            if (pUnitInfos != null)
            {
                // This needs pUnitInfos to hold at least two entries, and it only scales the
                // reported flow.
                rFlowConversionFactor = (Single)pUnitInfos[1].Factor;
            }

            Single[] vPostHead = new float[nTotalStep];
            Single[] vIntrusion = new float[nTotalStep];
            Single[] vAbovePres = new float[nTotalStep];
            Single[] vFlow = new float[nTotalStep];
            Single[] vForce = new float[nTotalStep];
            Single[] vLeakage = new float[nTotalStep];
            Single[] vVelocity = new float[nTotalStep];

            Single[] vIntloss = new float[nTotalStep];
            Single[] vExtHead = new float[nTotalStep];
            pOutput = new List<Dictionary<String, Single>>();


            for (Int64 k = 0; k < nTotalStep; k++)
            {
                // Each step block holds 4-byte head and intrusion values per node, flow, force and
                // leakage per link, and 24 bytes per inlet.
                Int64 nPos = nDataStart + (8L * nNodes + 12L * nLinks + 24L * nInlets) * k;
                // A truncated file stops the loop, so pOutput can hold fewer entries than
                // nTotalStep.
                if (nFileSize <= nPos + nFileHeader) break;

                // Link values skip the block's node section.
                if (!bIsNode) nPos += 8L * nNodes;
                if (bIsNode)
                {
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4, SeekOrigin.Begin);
                    vPostHead[k] = rdr.ReadSingle();
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4 + nNodes * 4, SeekOrigin.Begin);
                    vIntrusion[k] = rdr.ReadSingle();

                    float rPresConversion = 1;
                    // Flow units ordered before LPS are treated as US units with head in feet; the
                    // others use metres.
                    if (nFlowUnit < FlowUnit.LPS)
                    {
                        rPresConversion = (float)ModelUtl.PressureUnitConversion(1, PressureUnit.FT, nPressUnit);
                    }
                    else
                    {
                        rPresConversion = (float)ModelUtl.PressureUnitConversion(1, PressureUnit.M, nPressUnit);
                    }

                    // Pressure is head above the supplied elevation, converted into the requested
                    // pressure unit.
                    vAbovePres[k] = (vPostHead[k] - rElevation) * rPresConversion;

                    Dictionary<String, Single> mapData = new();
                    mapData.Add("Head", (Single)Math.Round(vPostHead[k], nOutputPrecision));
                    mapData.Add("Pressure", (Single)Math.Round(vAbovePres[k], nOutputPrecision));
                    mapData.Add("Intrusion", (Single)Math.Round(vIntrusion[k], 3));
                    pOutput.Add(mapData);
                }
                else
                {
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4, SeekOrigin.Begin);
                    vFlow[k] = rdr.ReadSingle();
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4 + nLinks * 4, SeekOrigin.Begin);
                    vForce[k] = rdr.ReadSingle();
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4 + nLinks * 4 * 2, SeekOrigin.Begin);
                    vLeakage[k] = rdr.ReadSingle();

                    // With no positive diameter, the velocity stays 0.
                    if (rDiameter > 0)
                    {
                        if (nFlowUnit < FlowUnit.LPS)
                        {
                            double rFlowCFS = ModelUtl.FlowUnitConversion(vFlow[k], nFlowUnit, FlowUnit.CFS);
                            // The diameter is taken in inches: dividing by 24 gives the radius in
                            // feet. For example, 12 in gives an area of 0.785 ft², so 1 cfs gives
                            // about 1.27 ft/s.
                            vVelocity[k] = (Single)(rFlowCFS / (Math.PI * Math.Pow(rDiameter / 24.0, 2)));
                        }
                        else
                        {
                            // The diameter is taken in millimetres: dividing by 2000 gives the
                            // radius in metres, and CMH divided by 3600 gives m³/s.
                            double rFlowCMS = ModelUtl.FlowUnitConversion(vFlow[k], nFlowUnit, FlowUnit.CMH) / 3600;
                            vVelocity[k] = (Single)(rFlowCMS / (Math.PI * Math.Pow(rDiameter / 2000.0, 2)));
                        }
                    }

                    Dictionary<String, Single> mapData = new();
                    mapData.Add("Flow", (Single)Math.Round(vFlow[k] * rFlowConversionFactor, nFlowPrecision));
                    mapData.Add("Velocity", (Single)Math.Round(vVelocity[k], nOutputPrecision));
                    mapData.Add("Force", (Single)Math.Round(vForce[k], nOutputPrecision));
                    mapData.Add("Leakage", (Single)Math.Round(vLeakage[k], nOutputPrecision));
                    pOutput.Add(mapData);
                }
            }

            return true;
        }
        catch (Exception e)
        {
            // Any read or seek failure is reported through sErrMessage instead of being thrown.
            sErrMessage = e.Message;
            return false;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }
}
