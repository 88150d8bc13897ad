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
    public WaterModelInfo ModelInfo { get; set; }

    private bool GetCritialJunction(string sJctID, Dictionary<string, FireflowRecord> pFFDict,
            ref string sCritialJct, ref float rCriticalPress)
    {
        if (ModelInfo.FireflowDemands == null) return false;

        sCritialJct = "";
        rCriticalPress = 0;
        foreach (var junction in ModelInfo.Junctions)
        {
            if (!junction.Active) continue;
            if (junction.AssetId == sJctID) continue;
            // Only junctions that have a fire-flow record count, and the junction under test is
            // left out.
            if (!pFFDict.ContainsKey(junction.AssetId)) continue;

            float resultValue = 0;
            // Reads pressure from the engine's current solved state, so a hydraulic solve must
            // already have run.
            WaterEngineAPI.ENgetnodevalue(junction.NetworkIndex, NodeProperty.Pressure, out resultValue);
            // The first eligible junction seeds the minimum. If none is eligible, the result stays
            // "" and 0 while the method still returns true.
            if (String.IsNullOrEmpty(sCritialJct))
            {
                sCritialJct = junction.AssetId;
                rCriticalPress = resultValue;
            }
            else if (resultValue < rCriticalPress)
            {
                sCritialJct = junction.AssetId;
                rCriticalPress = resultValue;
            }
        }

        return true;
    }

    private float GetFirstPatternMultiplier(String sPatternID, float rDefaultMuiplier = 1)
    {
        float rFirstPatternMultiplier = rDefaultMuiplier;
        if (String.IsNullOrEmpty(sPatternID)) return rFirstPatternMultiplier;
        if (ModelInfo == null) return rFirstPatternMultiplier;
        if (ModelInfo.Patterns == null) return rFirstPatternMultiplier;

        Pattern pattern = null;
        {
            var withBlock = ModelInfo.Patterns;
            pattern = withBlock.FirstOrDefault(p => p.ID == sPatternID);
        }

        if (pattern == null) return rFirstPatternMultiplier;
        if (pattern.Values.Count() < 1) return rFirstPatternMultiplier;
        rFirstPatternMultiplier = pattern.Values[0];
        // A zero first multiplier is treated as 1. The default value applies only when no usable
        // pattern is found.
        if (rFirstPatternMultiplier == 0) rFirstPatternMultiplier = 1;

        return rFirstPatternMultiplier;
    }

    private float GetFirstPatternMultiplier(Int32 PatternIndex)
    {
        float rFirstPatternMultiplier = 1;
        // PatternIndex is 1-based. 0 or below means no pattern.
        if (PatternIndex < 1) return rFirstPatternMultiplier;
        if (ModelInfo == null) return rFirstPatternMultiplier;
        if (ModelInfo.Patterns == null) return rFirstPatternMultiplier;
        if (ModelInfo.Patterns.Count < PatternIndex) return rFirstPatternMultiplier;

        Pattern pattern = ModelInfo.Patterns[PatternIndex - 1];
        if (pattern == null) return rFirstPatternMultiplier;
        if (pattern.Values.Count() < 1) return rFirstPatternMultiplier;
        rFirstPatternMultiplier = pattern.Values[0];
        if (rFirstPatternMultiplier == 0) rFirstPatternMultiplier = 1;

        return rFirstPatternMultiplier;
    }

    public static List<CurvePoint> GetPumpCurve(float X0, float a, float b, float c)
    {
        List<CurvePoint> vtCurvePoints = new();

        // Runs the flow range from 0 to the shutoff point where a + b*q^c = 0, that is q =
        // |a/b|^(1/c), in 20 equal steps.
        Single delt_q = (Single)Math.Pow((Math.Abs(a / b)), (1f / c));
        var i = 0;
        while (true)
        {
            if (i > 20) break;
            var q = i * delt_q / 20;
            Single h = (Single)(a + b * Math.Pow(q, c));
            // The last point is forced to zero head so the curve ends on the flow axis. Earlier
            // points stop the curve if the head goes negative through rounding.
            if (i == 20)
            {
                h = 0;
            }
            else
            {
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
    
    private static List<CurvePoint> GetSystemCurve(float X0, float H0, float b, float c)
    {
        List<CurvePoint> vtCurvePoints = new();
        var i = 0;
        while (true)
        {
            if (i > 10) break;
            // Eleven points spread evenly from 0 to X0. Head is the static lift H0 plus the
            // magnitude of the loss term.
            float q = i * X0 / 10;
            float h = H0 + (float)Math.Abs(b * Math.Pow(q, c));

            vtCurvePoints.Add(new CurvePoint() { X = q, Y = h });
            i += 1;
        }


        return vtCurvePoints;
    }

    public Int32 GetAssetOutputIndex(String sOutputFile, Boolean bIsNode, string sID, ref String sErrMessage)
    {
        Int32 nIndex = 0;
        sErrMessage = "";
        if (!File.Exists(sOutputFile)) return nIndex;
        FileStream rdrFS = new(sOutputFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int32 nMagic1 = rdr.ReadInt32();
            if (nMagic1 != 516114521)
            {
                sErrMessage = "Invalid output file.";
                return nIndex;
            }

            Int32 nVer = rdr.ReadInt32();
            Int32 nNodes = rdr.ReadInt32();
            Int32 nTanks = rdr.ReadInt32();
            Int32 nLinks = rdr.ReadInt32();
            Int32 nPumps = rdr.ReadInt32();
            Int32 rptsize = rdr.ReadInt32();

            if (bIsNode)
            {
                // Node names begin at fixed byte 884 as 32-byte null-padded records. Link names
                // follow straight after them.
                rdrFS.Seek(884, SeekOrigin.Begin);
                for (var i = 1; i <= nNodes; i++)
                {
                    String name = new(rdr.ReadChars(32));
                    name = name.TrimEnd('\0');
                    // Returns a 1-based index. 0 means not found, a bad file or a read error, and
                    // sErrMessage tells these apart.
                    if (name == sID) return i;
                }
            }
            else
            {
                rdrFS.Seek(884 + 32 * nNodes, SeekOrigin.Begin);
                for (var i = 1; i <= nLinks; i++)
                {
                    String name = new(rdr.ReadChars(32));
                    name = name.TrimEnd('\0');
                    if (name == sID) return i;
                }
            }

            return nIndex;
        }
        catch (Exception e)
        {
            sErrMessage = e.Message;
            return nIndex;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    public Int32 GetAssetOutputIndex(String sOutputFile, SWMMOutputSectionType nSectionType, String sID,
        ref String sErrMessage)
    {
        // Here indexes are 0-based and -1 means not found.
        Int32 nIndex = -1;
        sErrMessage = "";
        if (!File.Exists(sOutputFile))
        {
            sErrMessage = "Output file doesn't exist.";
            return nIndex;
        }

        FileStream rdrFS = new(sOutputFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int32 nMagic1 = rdr.ReadInt32();
            if (nMagic1 != 516114522)
            {
                sErrMessage = "Invalid output file.";
                return nIndex;
            }

            Int32 nVer = rdr.ReadInt32();
            Int32 nOption = rdr.ReadInt32();
            Int32 nNodes = rdr.ReadInt32();
            Int32 nLinks = rdr.ReadInt32();
            Int32 nSubcatch = rdr.ReadInt32();
            Int32 nPressZones = rdr.ReadInt32();


            String[] sNodeIDs = null;
            Single[,] vlNodeData = null;
            if (nNodes > 0)
            {
                sNodeIDs = new String[nNodes];
                vlNodeData = new float[nNodes, 8 + nPressZones];
                for (var i = 0; i < nNodes; i++)
                {
                    // Names in this format have a length prefix, so each one must be read in turn
                    // to reach the next section. Sections appear in the order node, link,
                    // subcatchment, press zone.
                    Int32 nAssetIDLength = rdr.ReadInt32();
                    sNodeIDs[i] = new String(rdr.ReadChars(nAssetIDLength));
                    if (nSectionType == SWMMOutputSectionType.Node)
                    {
                        if (sID == sNodeIDs[i]) return i;
                    }
                }
            }

            String[] sLinkIDs = null;
            Single[,] vlLinkData = null;
            if (nLinks > 0)
            {
                sLinkIDs = new String[nLinks];
                vlLinkData = new float[nLinks, 6 + nPressZones];
                for (var i = 0; i < nLinks; i++)
                {
                    Int32 nAssetIDLength = rdr.ReadInt32();
                    sLinkIDs[i] = new String(rdr.ReadChars(nAssetIDLength));
                    if (nSectionType == SWMMOutputSectionType.Link)
                    {
                        if (sID == sLinkIDs[i]) return i;
                    }
                }
            }

            String[] sSubcatchmentIDs = null;
            Single[,] vSubcatchmentData = null;
            if (nSubcatch > 0)
            {
                sSubcatchmentIDs = new String[nSubcatch];
                vSubcatchmentData = new float[nSubcatch, 5 + nPressZones];
                for (var i = 0; i < nSubcatch; i++)
                {
                    Int32 nAssetIDLength = rdr.ReadInt32();
                    sSubcatchmentIDs[i] = new String(rdr.ReadChars(nAssetIDLength));
                    if (nSectionType == SWMMOutputSectionType.Subcatchment)
                    {
                        if (sID == sSubcatchmentIDs[i]) return i;
                    }
                }
            }

            String[] sPressZoneIDs = null;
            Int32[] nNodesPerPressZone = null;
            if (nPressZones > 0)
            {
                sPressZoneIDs = new String[nPressZones];
                nNodesPerPressZone = new Int32[nPressZones];
                for (var i = 0; i < nPressZones; i++)
                {
                    Int32 nAssetIDLength = rdr.ReadInt32();
                    sPressZoneIDs[i] = new String(rdr.ReadChars(nAssetIDLength));
                    if (nSectionType == SWMMOutputSectionType.PressZone)
                    {
                        if (sID == sPressZoneIDs[i]) return i;
                    }
                }

                for (var i = 0; i < nPressZones; i++) nNodesPerPressZone[i] = rdr.ReadInt32();
            }

            return nIndex;
        }
        catch (Exception e)
        {
            sErrMessage = e.Message;
            return nIndex;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    public bool ReadSWMMOutputTimeInfo(String sOutputFile, ref Double nStartTime, ref Int64 nStepTime,
        ref Int64 nTotalStep, ref String sErrMessage)
    {
        if (!File.Exists(sOutputFile)) return false;
        FileStream rdrFS = new(sOutputFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int64 nFileSize = rdrFS.Length;
            // This format keeps a 16-byte trailer at the end of the file: data start, step count,
            // and two magic numbers. Only the last magic number is checked.
            rdrFS.Seek(-16, SeekOrigin.End);
            Int64 nStartPos = rdr.ReadInt32();
            nTotalStep = rdr.ReadInt32();
            Int32 nMagic1 = rdr.ReadInt32();
            Int32 nMagic2 = rdr.ReadInt32();
            if (nMagic2 != 516114522)
            {
                sErrMessage = "Invalid output file.";
                return false;
            }


            // Start time (a double) and step length (an int) sit in the 12 bytes just before the
            // data start offset.
            rdrFS.Seek(nStartPos - 4 - 8, SeekOrigin.Begin);
            nStartTime = rdr.ReadDouble();
            nStepTime = rdr.ReadInt32();

            return true;
        }
        catch (Exception e)
        {
            sErrMessage = e.Message;
            return false;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    public bool ReadSurgeOutputTimeInfo(String sOutputFile, ref Double rStartTime, ref Double rStepTime,
        ref Int64 nTotalStep, ref String sErrMessage)
    {
        sErrMessage = "";
        if (!File.Exists(sOutputFile))
        {
            sErrMessage = "Output file doesn't exist.";
            return false;
        }

        FileStream rdrFS = new(sOutputFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int64 nFileSize = rdrFS.Length;

            nTotalStep = rdr.ReadInt32();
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

            return true;
        }
        catch (Exception e)
        {
            sErrMessage = e.Message;
            return false;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    public bool ReadOutputTimeInfo(String sOutputFile, ref int nStartTime, ref Int32 nStepTime, ref Int32 nDuration,
        ref String sErrMessage)
    {
        sErrMessage = "";
        if (!File.Exists(sOutputFile)) return false;
        FileStream rdrFS = new(sOutputFile, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int32 nMagic1 = rdr.ReadInt32();
            if (nMagic1 != 516114521)
            {
                sErrMessage = "Invalid output file.";
                return false;
            }

            Int32 nVer = rdr.ReadInt32();
            Int32 nNodes = rdr.ReadInt32();
            Int32 nTanks = rdr.ReadInt32();
            Int32 nLinks = rdr.ReadInt32();
            Int32 nPumps = rdr.ReadInt32();
            Int32 nRptsize = rdr.ReadInt32();

            // The start, step and duration fields sit at fixed byte 48, past the counts read
            // above.
            rdrFS.Seek(48, SeekOrigin.Begin);
            nStartTime = rdr.ReadInt32();
            nStepTime = rdr.ReadInt32();
            nDuration = rdr.ReadInt32();
            if (nStepTime <= 0)
            {
                sErrMessage = "Invalid reporting time step.";
                return false;
            }

            return true;
        }
        catch (Exception e)
        {
            sErrMessage = e.Message;
            return false;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    public Boolean ReadSurgeOutputTSData(String sOutputFile, Int32 nAssetType, String sAssetID, float rDiameter,
        float rElevation,
        ref List<Dictionary<String, Single>> pOutput, ref String sErrMessage, ref Double rStepTime,
        ref Double rStartTime, FlowUnit nFlowUnit, PressureUnit nPressUnit, Int32 nFlowPrecision = 2,
        Int32 nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
    {
        sErrMessage = "";
        rStepTime = 1;
        if (!File.Exists(sOutputFile)) return false;
        FileStream rdrFS = new(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int64 nFileSize = rdrFS.Length;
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

            // Asset types 0, 1 and 2 are read from the node section. Every other type is read as a
            // link.
            bool bIsNode = nAssetType == 0 || nAssetType == 1 || nAssetType == 2;
            long nAssetIndex = 0;
            if (bIsNode)
            {
                rdrFS.Seek(40, SeekOrigin.Begin);
                // No early exit is taken, so on a repeated name the last matching index is kept.
                // Indexes are 1-based and 0 means not found.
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

            // Time-series blocks begin after the 40-byte header and the 64-byte names of every
            // node, link and inlet, in that order.
            Int64 nDataStart = 40 + 64L * nNodes + 64 * nLinks + 64 * nInlets;
            Int64 nFileHeader = 8;

            float rFlowConversionFactor = 1;
            if (pUnitInfos != null)
            {
                // Only the second entry of pUnitInfos is used, so a non-null array must hold at
                // least two entries.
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
                // Each step block holds two floats per node, three per link and six per surge
                // tank, so one step spans 8*nNodes + 12*nLinks + 24*nInlets bytes. For example, 10
                // nodes, 5 links and 1 tank give 80 + 60 + 24 = 164 bytes.
                Int64 nPos = nDataStart + (8L * nNodes + 12L * nLinks + 24L * nInlets) * k;
                // Stops at the first step whose block would begin inside the last 8 bytes of the
                // file, so a partly written run yields fewer entries than nTotalStep and the
                // method still returns true.
                if (nFileSize <= nPos + nFileHeader) break;

                // Link values follow the node section (head, then intrusion) of the same step, so
                // the node section is skipped first.
                if (!bIsNode) nPos += 8L * nNodes;
                if (bIsNode)
                {
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4, SeekOrigin.Begin);
                    vPostHead[k] = rdr.ReadSingle();
                    // Within a node section all heads come first, then all intrusion values, so
                    // the second value sits nNodes floats after the first.
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4 + nNodes * 4, SeekOrigin.Begin);
                    vIntrusion[k] = rdr.ReadSingle();

                    float rPresConversion = 1;
                    // Units ordered below LPS are treated as US units with head in feet. All
                    // others are treated as metric with head in metres.
                    if (nFlowUnit < FlowUnit.LPS)
                    {
                        rPresConversion = (float)ModelUtl.PressureUnitConversion(1, PressureUnit.FT, nPressUnit);
                    }
                    else
                    {
                        rPresConversion = (float)ModelUtl.PressureUnitConversion(1, PressureUnit.M, nPressUnit);
                    }

                    // Pressure is head above the given elevation, converted from ft or m into the
                    // requested unit.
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
                    // Link sections hold flow, force and leakage as three consecutive arrays of
                    // nLinks floats each.
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4 + nLinks * 4, SeekOrigin.Begin);
                    vForce[k] = rdr.ReadSingle();
                    rdrFS.Seek(nPos + (nAssetIndex - 1) * 4 + nLinks * 4 * 2, SeekOrigin.Begin);
                    vLeakage[k] = rdr.ReadSingle();

                    // When the diameter is not positive, velocity stays 0 for every step.
                    if (rDiameter > 0)
                    {
                        if (nFlowUnit < FlowUnit.LPS)
                        {
                            double rFlowCFS = ModelUtl.FlowUnitConversion(vFlow[k], nFlowUnit, FlowUnit.CFS);
                            // The diameter is in inches, so /24 gives the radius in feet. For
                            // example, 12 in gives 0.5 ft, area about 0.785 ft², and 1 cfs gives
                            // about 1.27 ft/s.
                            vVelocity[k] = (Single)(rFlowCFS / (Math.PI * Math.Pow(rDiameter / 24.0, 2)));
                        }
                        else
                        {
                            double rFlowCMS = ModelUtl.FlowUnitConversion(vFlow[k], nFlowUnit, FlowUnit.CMH) / 3600;
                            // The diameter is in mm, so /2000 gives the radius in m. Flow is taken
                            // through CMH and then divided by 3600 to get m³/s.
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
            sErrMessage = e.Message;
            return false;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    public Boolean ReadSurgeTankOutputTSData(String sOutputFile, String sAssetID,
        ref List<Dictionary<String, Single>> pOutput, ref String sErrMessage, ref Double rStepTime,
        ref Double rStartTime, FlowUnit nFlowUnit, Int32 nFlowPrecision = 2, Int32 nOutputPrecision = 2,
        UnitInfo[] pUnitInfos = null)
    {
        sErrMessage = "";
        rStepTime = 1;
        if (!File.Exists(sOutputFile)) return false;

        FileStream rdrFS = new(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        BinaryReader rdr = new(rdrFS);
        try
        {
            Int64 nFileSize = rdrFS.Length;
            Int64 nTotalStep = rdr.ReadInt32();
            Int64 nNodes = rdr.ReadInt32();
            Int64 nLinks = rdr.ReadInt32();
            Int64 nTanks = rdr.ReadInt32();
            if (nTanks <= 0)
            {
                sErrMessage = "Surge tanks are empty in output file.";
                return false;
            }

            rStartTime = rdr.ReadDouble();
            Double rLastTime = rdr.ReadDouble();
            rStepTime = rdr.ReadDouble();
            if (rStepTime <= 0)
            {
                sErrMessage = "Invalid reporting time step.";
                return false;
            }

            long nTankIndex = 0;
            // Tank names follow the node and link names, 64 bytes each, after the 40-byte header.
            rdrFS.Seek(40 + 64L * (nNodes + nLinks), SeekOrigin.Begin);
            // All names are scanned and no early exit is taken, so when an ID repeats, the last
            // match wins.
            for (var i = 1; i <= nTanks; i++)
            {
                String sTemp = new String(rdr.ReadChars(64));
                sTemp = sTemp.TrimEnd('\0');
                if (sTemp == sAssetID)
                {
                    nTankIndex = i;
                }
            }

            if (nTankIndex == 0)
            {
                sErrMessage = "Could not locate surge tank " + sAssetID + " in output file.";
                return false;
            }

            Int64 nDataStart = 40 + 64L * nNodes + 64 * nLinks + 64 * nTanks;
            // Needs 24 bytes beyond the step's start before it reads a step.
            Int64 nFileHeader = 24;
            Single rFlowConversionFactor = 1;
            if (pUnitInfos != null)
            {
                rFlowConversionFactor = (Single)pUnitInfos[1].Factor;
            }

            Single[] vInternalHead = new float[nTotalStep];
            Single[] vInternalPres = new float[nTotalStep];
            Single[] vExternalHead = new float[nTotalStep];
            Single[] vExternalPres = new float[nTotalStep];
            Single[] vExternalFlow = new float[nTotalStep];
            Single[] vAirVolume = new float[nTotalStep];

            pOutput = new List<Dictionary<string, Single>>();
            for (Int64 k = 0; k < nTotalStep; k++)
            {
                Int64 nPos = nDataStart + (8L * nNodes + 12L * nLinks + 24L * nTanks) * k;
                if (nFileSize <= nPos + nFileHeader) break;
                // Tank values come last in each step, after 8 bytes per node and 12 bytes per
                // link.
                nPos += 8L * nNodes + 12 * nLinks;

                rdrFS.Seek(nPos + (nTankIndex - 1L) * 4, SeekOrigin.Begin);
                vInternalHead[k] = rdr.ReadSingle();
                // Tank sections hold six arrays of nTanks floats each, in the order read below, so
                // field n of a tank is n*nTanks floats past its head value.
                rdrFS.Seek(nPos + (nTankIndex - 1L) * 4 + nTanks * 4, SeekOrigin.Begin);
                vInternalPres[k] = rdr.ReadSingle();
                rdrFS.Seek(nPos + (nTankIndex - 1L) * 4 + nTanks * 4 * 2, SeekOrigin.Begin);
                vExternalHead[k] = rdr.ReadSingle();
                rdrFS.Seek(nPos + (nTankIndex - 1L) * 4 + nTanks * 4 * 3, SeekOrigin.Begin);
                vExternalPres[k] = rdr.ReadSingle();
                rdrFS.Seek(nPos + (nTankIndex - 1L) * 4 + nTanks * 4 * 4, SeekOrigin.Begin);
                vExternalFlow[k] = rdr.ReadSingle();
                rdrFS.Seek(nPos + (nTankIndex - 1L) * 4 + nTanks * 4 * 5, SeekOrigin.Begin);
                vAirVolume[k] = rdr.ReadSingle();

                Dictionary<String, Single> mapData = new();
                mapData.Add("Internal Head", (Single)Math.Round(vInternalHead[k], 2));
                mapData.Add("Internal Pressure", (Single)Math.Round(vInternalPres[k], 2));
                mapData.Add("External Head", (Single)Math.Round(vExternalHead[k], 2));
                mapData.Add("External Pressure", (Single)Math.Round(vExternalPres[k], 2));
                mapData.Add("External Flow", (Single)Math.Round(vExternalFlow[k] * rFlowConversionFactor, nFlowPrecision));
                mapData.Add("Air Volume", (Single)Math.Round(vAirVolume[k], 2));
                pOutput.Add(mapData);
            }

            return true;
        }
        catch (Exception e)
        {
            sErrMessage = e.Message;
            return false;
        }
        finally
        {
            rdr.Close();
            rdrFS.Close();
        }
    }

    private String GetBreakAnalysisPipeID()
    {
        var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
        if (pAssetRegInfo == null) return "";
        if (pAssetRegInfo.PipeBreakAnalysisInfo == null) return "";
        if (pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks == null) return "";
        if (pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks.Count < 1) return "";
        // Only the first recorded break is used, and only when its size is positive.
        if (pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks[0].Size <= 0) return "";
        return pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks[0].AssetID;
    }
}
