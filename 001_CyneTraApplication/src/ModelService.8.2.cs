#region Using Directives

using CyneTra.Common;
using System;
using System.Collections.Generic;
using System.IO;

using CyneTra.Core.Calibration;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Base;

#endregion

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        #region Functions

        public bool ReadSWMMOutputTSData(string sOutputFile, int nAssetType, long nNetworkIndex,
            ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, 
            double rMaxDepth = 0, double rMaxQ = 0, int nFlowPrecision = 2, int nOutputPrecision = 2,
            UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            FileStream pInputStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pInputStream);
            try
            {
                int nMagic = pReader.ReadInt32();
                if (nMagic != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }
                int nVersion = pReader.ReadInt32();
                int nFlowUnits = pReader.ReadInt32();
                int nSubCatchments = pReader.ReadInt32();
                int nNodes = pReader.ReadInt32();
                int nLinks = pReader.ReadInt32();
                int nGeneratedPolluts = pReader.ReadInt32();
                // A file with no subcatchments, nodes or links has no asset data, so it is
                // rejected before any arrays are sized.
                if (nSubCatchments < 1 && nNodes < 1 && nLinks < 1)
                {
                    sErrMessage = "Output content is empty.";
                    return false;
                }

                long nFileSize = pInputStream.Length;
                // Every count must fit in the file measured in 4-byte words. This stops huge ID
                // arrays from being allocated when a corrupt header holds a large or negative
                // count.
                if (!IsOutputCountInRange(nSubCatchments, nFileSize / 4) || !IsOutputCountInRange(nNodes, nFileSize / 4)
                    || !IsOutputCountInRange(nLinks, nFileSize / 4) || !IsOutputCountInRange(nGeneratedPolluts, nFileSize / 4))
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                string[] szSubCatchmentIDs = null;
                float[] rSubCatchmentValues = null;
                if (nSubCatchments > 0)
                {
                    szSubCatchmentIDs = new string[nSubCatchments];
                    // One buffer is reused for every period, sized to the fixed subcatchment
                    // values plus one value per pollutant.
                    rSubCatchmentValues = new float[8 + nGeneratedPolluts];
                    for (int i = 0; i < nSubCatchments; i++)
                    {
                        // IDs must be read in file order even though they are never returned here.
                        // The read moves the stream on to the next section.
                        szSubCatchmentIDs[i] = ReadOutputFileID(pReader);
                    }
                }

                string[] szCoordinateIDs = null;
                float[] rCoordinateValues = null;
                if (nNodes > 0)
                {
                    szCoordinateIDs = new string[nNodes];
                    rCoordinateValues = new float[6 + nGeneratedPolluts];
                    for (int i = 0; i < nNodes; i++)
                    {
                        szCoordinateIDs[i] = ReadOutputFileID(pReader);
                    }
                }

                string[] szLinkIDs = null;
                float[] rLinkValues = null;
                if (nLinks > 0)
                {
                    szLinkIDs = new string[nLinks];
                    rLinkValues = new float[5 + nGeneratedPolluts];
                    for (int i = 0; i < nLinks; i++)
                    {
                        szLinkIDs[i] = ReadOutputFileID(pReader);
                    }
                }

                string[] szPollutIDsList = null;
                int[] szPolluts = null;
                if (nGeneratedPolluts > 0)
                {
                    szPollutIDsList = new string[nGeneratedPolluts];
                    szPolluts = new int[nGeneratedPolluts];
                    for (int i = 0; i < nGeneratedPolluts; i++)
                    {
                        szPollutIDsList[i] = ReadOutputFileID(pReader);
                    }
                    for (int i = 0; i < nGeneratedPolluts; i++)
                        szPolluts[i] = pReader.ReadInt32();
                }
                //ignore the parameter code
                pInputStream.Seek(-16, SeekOrigin.End);
                long nOffset = pReader.ReadInt32();
                int nPeriodsNum = pReader.ReadInt32();
                int nError = pReader.ReadInt32();
                int nMagic2 = pReader.ReadInt32();
                if (nMagic2 != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                float flowFactor = 1;
                float depthFactor = 1;
                float volumeFactor = 1;
                float areaFactor = 1;
                if (pUnitInfos != null)
				{
                    // The unit table is indexed by position: 0 flow, 1 area, 2 volume, 3 depth. A
                    // shorter non-null array throws, and the catch block turns that into an error
                    // message.
                    flowFactor = Convert.ToSingle(pUnitInfos[0].Factor);
                    volumeFactor = Convert.ToSingle(pUnitInfos[2].Factor);
                    areaFactor = Convert.ToSingle(pUnitInfos[1].Factor);
                    depthFactor = Convert.ToSingle(pUnitInfos[3].Factor);
                }

                SWMMOutputSectionType nAssetOutputIndex = SWMMModelInfo.GetOutputSectionType(nAssetType);
                pOutput = new List<Dictionary<string, float>>();
                for (long i = 0; i < nPeriodsNum; i++)//time period
                {
                    // Each period record is an 8-byte period header, then every subcatchment, node
                    // and link block (4 bytes per value), then 60 bytes of system values. Example:
                    // 2 subcatchments, 3 nodes, 1 link, no pollutants gives 8 + 64 + 72 + 20 + 60
                    // = 224 bytes per period.
                    long nStartStep = nOffset + i * (8 + 4 * (8 + nGeneratedPolluts) * nSubCatchments + 4 * (6 + nGeneratedPolluts) * nNodes + 4 * (5 + nGeneratedPolluts) * nLinks + 60);
                    if (nAssetOutputIndex == SWMMOutputSectionType.Subcatch)
                        nStartStep += 8 + 4 * (8 + nGeneratedPolluts) * nNetworkIndex;
                    else if (nAssetOutputIndex == SWMMOutputSectionType.Node)
                        nStartStep += 8 + 4 * (8 + nGeneratedPolluts) * nSubCatchments + 4 * (6 + nGeneratedPolluts) * nNetworkIndex;
                    else
                        nStartStep += 8 + 4 * (8 + nGeneratedPolluts) * nSubCatchments + 4 * (6 + nGeneratedPolluts) * nNodes + 4 * (5 + nGeneratedPolluts) * nNetworkIndex;

                    pInputStream.Seek(nStartStep, SeekOrigin.Begin);
                    if (nAssetOutputIndex == SWMMOutputSectionType.Subcatch)
                    {
                        for (int j = 0; j < 8 + nGeneratedPolluts; j++)
                            rSubCatchmentValues[j] = pReader.ReadSingle();

                        var dic = new Dictionary<string, float>();
                        dic.Add("Rainfall", (float)Math.Round(rSubCatchmentValues[0], nOutputPrecision));
                        dic.Add("Snow Depth", (float)Math.Round(rSubCatchmentValues[1], nOutputPrecision));
                        dic.Add("Evaporation", (float)Math.Round(rSubCatchmentValues[2], nOutputPrecision));
                        dic.Add("Infiltration", (float)Math.Round(rSubCatchmentValues[3], nOutputPrecision));
                        dic.Add("Runoff", (float)Math.Round(rSubCatchmentValues[4] * flowFactor, nFlowPrecision));
                        dic.Add("GW Flow", (float)Math.Round(rSubCatchmentValues[5] * flowFactor, nFlowPrecision));
                        dic.Add("GW Elv", (float)Math.Round(rSubCatchmentValues[6], nOutputPrecision));
                        dic.Add("Soil Moisture", (float)Math.Round(rSubCatchmentValues[7], nOutputPrecision));
                        for (int j = 0; j < nGeneratedPolluts; j++)
                        {
                            // Pollutant IDs become dictionary keys, so a duplicate pollutant ID or
                            // one that equals a fixed key such as "Runoff" makes Add throw and
                            // fails the whole read.
                            dic.Add(szPollutIDsList[j], (float)Math.Round(rSubCatchmentValues[8 + j], nOutputPrecision));
                        }
                        pOutput.Add(dic);
                    }
                    else if (nAssetOutputIndex == SWMMOutputSectionType.Node)
                    {
                        for (int j = 0; j < 6 + nGeneratedPolluts; j++)
                            rCoordinateValues[j] = pReader.ReadSingle();

                        var dic = new Dictionary<string, float>();
                        dic.Add("Depth", (float)Math.Round(rCoordinateValues[0], nOutputPrecision));
                        dic.Add("Head", (float)Math.Round(rCoordinateValues[1], nOutputPrecision));
                        dic.Add("Volume", (float)Math.Round(rCoordinateValues[2] * volumeFactor, nOutputPrecision));
                        dic.Add("Lateral Inflow", (float)Math.Round(rCoordinateValues[3] * flowFactor, nFlowPrecision));
                        dic.Add("Total Inflow", (float)Math.Round(rCoordinateValues[4] * flowFactor, nFlowPrecision));
                        dic.Add("Flooding", (float)Math.Round(rCoordinateValues[5] * flowFactor, nFlowPrecision));

                        for (int j = 0; j < nGeneratedPolluts; j++)
                        {
                            dic.Add(szPollutIDsList[j], (float)Math.Round(rCoordinateValues[6 + j], nOutputPrecision));
                        }
                        pOutput.Add(dic);
                    }
                    else
                    {
                        for (int j = 0; j < 5 + nGeneratedPolluts; j++)
                            rLinkValues[j] = pReader.ReadSingle();

                        var dic = new Dictionary<string, float>();
                        dic.Add("Flow", (float)Math.Round(rLinkValues[0] * flowFactor, nFlowPrecision));
                        dic.Add("Depth", (float)Math.Round(rLinkValues[1], nOutputPrecision));
                        dic.Add("Velocity", (float)Math.Round(rLinkValues[2], nOutputPrecision));
                        // Link volume is scaled by the area factor, not the volume factor.
                        dic.Add("Volume", (float)Math.Round(rLinkValues[3] * areaFactor, nOutputPrecision));

                        // With a maximum depth given, capacity is the depth ratio; otherwise it is
                        // the capacity value stored in the file. Example: depth 0.6 with rMaxDepth
                        // 1.2 gives 0.5.
                        if (rMaxDepth > 0)
                        {
                            dic.Add("Capacity", (float)Math.Round((rLinkValues[1] / rMaxDepth), nOutputPrecision));
                        }
                        else
                            dic.Add("Capacity", (float)Math.Round(rLinkValues[4], nOutputPrecision));

                        // "d/D" and "q/Q" are only added when their maximum is positive, so
                        // callers must not expect these keys in every dictionary. The ratios use
                        // unscaled file values.
                        if (rMaxDepth > 0)
                        {
                            dic.Add("d/D", (float)Math.Round((rLinkValues[1] / rMaxDepth), nOutputPrecision));
                        }
                        if (rMaxQ > 0)
                        {
                            dic.Add("q/Q", (float)Math.Round((rLinkValues[0] / rMaxQ), nOutputPrecision));
                        }

                        for (int j = 0; j < nGeneratedPolluts; j++)
                        {
                            dic.Add(szPollutIDsList[j], (float)Math.Round(rLinkValues[5 + j], nOutputPrecision));
                        }
                        pOutput.Add(dic);
                    }
                }

                return true;
            }
            catch(Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                // The reader is closed on every exit path, including the early invalid-file
                // returns inside the try.
                pReader.Close();
                pInputStream.Close();
            }
        }

        public bool ReadSWMMsystemOutputTSData(string sOutputFile, ref List<Dictionary<string, float>> pOutput,
            ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            FileStream pInputStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pInputStream);
            try
            {
                int nMagic = pReader.ReadInt32();
                if (nMagic != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }
                int nVersion = pReader.ReadInt32();
                int nFlowUnits = pReader.ReadInt32();
                int nSubCatchments = pReader.ReadInt32();
                int nNodes = pReader.ReadInt32();
                int nLinks = pReader.ReadInt32();
                int nGeneratedPolluts = pReader.ReadInt32();
                if (nSubCatchments < 1 && nNodes < 1 && nLinks < 1)
                {
                    sErrMessage = "Output content is empty.";
                    return false;
                }

                long nFileSize = pInputStream.Length;
                if (!IsOutputCountInRange(nSubCatchments, nFileSize / 4) || !IsOutputCountInRange(nNodes, nFileSize / 4)
                    || !IsOutputCountInRange(nLinks, nFileSize / 4) || !IsOutputCountInRange(nGeneratedPolluts, nFileSize / 4))
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                string[] szSubCatchmentIDs = null;
                float[] rSubCatchmentValues = null;
                if (nSubCatchments > 0)
                {
                    szSubCatchmentIDs = new string[nSubCatchments];
                    rSubCatchmentValues = new float[8 + nGeneratedPolluts];
                    for (int i = 0; i < nSubCatchments; i++)
                    {
                        szSubCatchmentIDs[i] = ReadOutputFileID(pReader);
                    }
                }

                string[] szCoordinateIDs = null;
                float[] rCoordinateValues = null;
                if (nNodes > 0)
                {
                    szCoordinateIDs = new string[nNodes];
                    rCoordinateValues = new float[6 + nGeneratedPolluts];
                    for (int i = 0; i < nNodes; i++)
                    {
                        szCoordinateIDs[i] = ReadOutputFileID(pReader);
                    }
                }

                string[] szLinkIDs = null;
                float[] rLinkValues = null;
                if (nLinks > 0)
                {
                    szLinkIDs = new string[nLinks];
                    rLinkValues = new float[5 + nGeneratedPolluts];
                    for (int i = 0; i < nLinks; i++)
                    {
                        szLinkIDs[i] = ReadOutputFileID(pReader);
                    }
                }

                string[] szPollutIDsList = null;
                int[] szPolluts = null;
                if (nGeneratedPolluts > 0)
                {
                    szPollutIDsList = new string[nGeneratedPolluts];
                    szPolluts = new int[nGeneratedPolluts];
                    for (int i = 0; i < nGeneratedPolluts; i++)
                    {
                        szPollutIDsList[i] = ReadOutputFileID(pReader);
                    }
                    for (int i = 0; i < nGeneratedPolluts; i++)
                        szPolluts[i] = pReader.ReadInt32();
                }
                //ignore the parameter code
                pInputStream.Seek(-16, SeekOrigin.End);
                long nOffset = pReader.ReadInt32();
                int nPeriodsNum = pReader.ReadInt32();
                int nError = pReader.ReadInt32();
                int nMagic2 = pReader.ReadInt32();
                if (nMagic2 != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                float flowFactor = 1;
                float volumeFactor = 1;
                if (pUnitInfos != null)
                {
                    flowFactor = Convert.ToSingle(pUnitInfos[0].Factor);
                    volumeFactor = Convert.ToSingle(pUnitInfos[2].Factor);
                }

                SWMMOutputSectionType nAssetOutputIndex = SWMMOutputSectionType.System;
                pOutput = new List<Dictionary<string, float>>();

                float[] volumeValues = new float[15];

                for (long i = 0; i < nPeriodsNum; i++)//time period
                {
                    long nStartStep = nOffset + i * (8 + 4 * (8 + nGeneratedPolluts) * nSubCatchments + 4 * (6 + nGeneratedPolluts) * nNodes + 4 * (5 + nGeneratedPolluts) * nLinks + 60);
                    // The system block sits after all asset blocks of the period, so only the
                    // 8-byte header and the full asset sections are skipped. The 15 floats read
                    // below fill the 60 bytes counted in the period size.
                    nStartStep += 8 + 4 * (8 + nGeneratedPolluts) * nSubCatchments + 4 * (6 + nGeneratedPolluts) * nNodes + 4 * (5 + nGeneratedPolluts) * nLinks;

                    pInputStream.Seek(nStartStep, SeekOrigin.Begin);
                    for (int j = 0; j < 15; j++)
                        volumeValues[j] = pReader.ReadSingle();

                    var dic = new Dictionary<string, float>();
                    dic.Add("Temperature", (float)Math.Round(volumeValues[0], nOutputPrecision));
                    dic.Add("Rainfall", (float)Math.Round(volumeValues[1], nOutputPrecision));
                    dic.Add("Snow Depth", (float)Math.Round(volumeValues[2], nOutputPrecision));
                    dic.Add("Loss Rate", (float)Math.Round(volumeValues[3], nOutputPrecision));
                    dic.Add("Runoff", (float)Math.Round(volumeValues[4] * flowFactor, nFlowPrecision));
                    dic.Add("DWF", (float)Math.Round(volumeValues[5] * flowFactor, nFlowPrecision));
                    dic.Add("GW Inflow", (float)Math.Round(volumeValues[6] * flowFactor, nFlowPrecision));
                    dic.Add("RDII", (float)Math.Round(volumeValues[7] * flowFactor, nFlowPrecision));
                    dic.Add("Direct Inflow", (float)Math.Round(volumeValues[8] * flowFactor, nFlowPrecision));
                    dic.Add("Total Inflow", (float)Math.Round(volumeValues[9] * flowFactor, nFlowPrecision));
                    dic.Add("Flooding", (float)Math.Round(volumeValues[10] * flowFactor, nFlowPrecision));
                    dic.Add("Outflow", (float)Math.Round(volumeValues[11] * flowFactor, nFlowPrecision));
                    dic.Add("Storage", (float)Math.Round(volumeValues[12] * volumeFactor, nOutputPrecision));
                    dic.Add("Evaporation", (float)Math.Round(volumeValues[13], nOutputPrecision));
                    dic.Add("PET", (float)Math.Round(volumeValues[14], nOutputPrecision));

                    pOutput.Add(dic);
                }

                return true;
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                pReader.Close();
                pInputStream.Close();
            }
        }

        /// <summary>
        /// Reads one quality value per node and per link for each reporting period. Both arrays are
        /// reallocated as [count, period], and periods missing from a truncated file stay zero.
        /// </summary>
        public bool ReadOutputQualityData(string sOutputFile, ref float[,] rNodeQuality, ref float[,] rLinkQuality, ref string sErrMessage)
        {
            sErrMessage = "";

            // A missing file returns false with an empty message, unlike the stormwater readers.
            if (!File.Exists(sOutputFile))
                return false;

            FileStream pInputStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pInputStream);
            try
            {
                long fileSize = pInputStream.Length;
                int magic = pReader.ReadInt32();
                if (magic != 516114521)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int verison = pReader.ReadInt32();
                int nodeSize = pReader.ReadInt32();
                int tankSize = pReader.ReadInt32();
                int linkSize = pReader.ReadInt32();
                int pumpSize = pReader.ReadInt32();
                int valveSize = pReader.ReadInt32();

                // Offset 48 holds the start time, the reporting step and the duration, in seconds.
                pInputStream.Seek(48, SeekOrigin.Begin);
                int startStep = pReader.ReadInt32();
                int reportStep = pReader.ReadInt32();
                int stepSize = pReader.ReadInt32();
                if (reportStep <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }
                // Periods include both ends. Example: start 0, step 3600, duration 86400 gives 24
                // + 1 = 25 periods. The reporting step is checked above so this division never
                // divides by zero.
                int numPeriods = (stepSize - startStep) / reportStep;
                numPeriods++;

                if (!IsOutputCountInRange(nodeSize, fileSize / 4) || !IsOutputCountInRange(tankSize, fileSize / 4)
                    || !IsOutputCountInRange(linkSize, fileSize / 4) || !IsOutputCountInRange(pumpSize, fileSize / 4))
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // This is the end of the prolog: the fixed header and ID fields, then link index
                // and type data, tank data, node elevations and link lengths and diameters.
                long nodeStartPos = 884 + 32 * nodeSize + 32 * linkSize + 12 * linkSize + 8 * tankSize + 4 * nodeSize + 8 * linkSize;
                // The pump energy section, 28 bytes per pump plus a 4-byte peak value, comes
                // before the first period.
                long resultStartPos = 28 * pumpSize + 4;

                // Each period stores 4 node fields and 8 link fields, each 4 bytes per asset.
                long perSize = 16 * nodeSize + 32 * linkSize;

                rNodeQuality = new float[nodeSize, numPeriods];
                rLinkQuality = new float[linkSize, numPeriods];


                for (long i = 0; i < numPeriods; i++)
                {
                    long currStep = nodeStartPos + resultStartPos + (perSize * i);
                    // A period that would run past the end of the file stops the loop instead of
                    // throwing, and the data read so far is still returned.
                    if (fileSize <= currStep + perSize)
                        break;

                    // Quality is the fourth node field, so the three node fields before it are
                    // skipped.
                    pInputStream.Seek(currStep + nodeSize * 12, SeekOrigin.Begin);
                    for (long j = 0; j < nodeSize; j++)
                    {
                        rNodeQuality[j, i] = pReader.ReadSingle();
                    }

                    // Link quality is the fourth link field, after all node fields and three link
                    // fields.
                    pInputStream.Seek(currStep + nodeSize * 16 + linkSize * 12, SeekOrigin.Begin);
                    for (long j = 0; j < linkSize; j++)
                    {
                        rLinkQuality[j, i] = pReader.ReadSingle();
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                sErrMessage = e.Message;
                return false;
            }
            finally
            {
                pReader.Close();
                pInputStream.Close();
            }
        }

        /// <summary>
        /// Adds total supply and demand per reporting period to the given lists, which must not be
        /// null. Points are appended, so existing points are kept.
        /// </summary>
        public bool ReadOutputSystemFlowData(string sOutputFile, ref List<TSPoint> pSupplyPoints,
            ref List<TSPoint> pDemandPoints, ref string sErrMessage, float rDemandFactor = 1)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
                return false;

            FileStream pInputStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pInputStream);
            try
            {
                int magic = pReader.ReadInt32();
                if (magic != 516114521)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int verison = pReader.ReadInt32();
                int nodeSize = pReader.ReadInt32();
                int tankSize = pReader.ReadInt32();
                int linkSize = pReader.ReadInt32();
                int pumpSize = pReader.ReadInt32();
                int valveSize = pReader.ReadInt32();

                pInputStream.Seek(48, SeekOrigin.Begin);
                int startStep = pReader.ReadInt32();
                int reportStep = pReader.ReadInt32();
                int stepSize = pReader.ReadInt32();
                if (reportStep <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }

                int numPeriods = (stepSize - startStep) / reportStep;
                numPeriods++;

                long nFileSize = pInputStream.Length;
                if (!IsOutputCountInRange(nodeSize, nFileSize / 4) || !IsOutputCountInRange(tankSize, nFileSize / 4)
                    || !IsOutputCountInRange(linkSize, nFileSize / 4) || !IsOutputCountInRange(pumpSize, nFileSize / 4)
                    || !IsOutputCountInRange(numPeriods, nFileSize))
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // Seeks past the node and link ID and type data to the tank node indices and tank
                // areas.
                pInputStream.Seek(884 + 32 * nodeSize
                    + 32 * linkSize + 12 * linkSize, SeekOrigin.Begin);
                bool[] tankFlags = new bool[nodeSize];
                bool[] reservoirFlags = new bool[nodeSize];
                for (int i = 0; i < nodeSize; i++)
                {
                    tankFlags[i] = false;
                    reservoirFlags[i] = false;
                }

                int[] tankIndices = new int[tankSize];
                for (int i = 0; i < tankSize; i++)
                {
                    tankIndices[i] = pReader.ReadInt32();
                }

                for (int i = 0; i < tankSize; i++)
                {
                    float area = pReader.ReadSingle();
                    // An area of zero marks a reservoir, yet it sets tankFlags. Reservoir outflow
                    // is then counted as supply, and nodes in reservoirFlags are left out of both
                    // totals.
                    if (area == 0)//reservoir
                        tankFlags[tankIndices[i] - 1] = true;
                    else
                        reservoirFlags[tankIndices[i] - 1] = true;
                }

                long resultStartPos = 884 + 32 * nodeSize
                    + 32 * linkSize + 12 * linkSize + 8 * tankSize + 4 * nodeSize + 8 * linkSize;
                long perSize = 28 * pumpSize + 4;
                float[] supplyValues = new float[numPeriods];
                float[] demandValues = new float[numPeriods];
                float[] values = new float[nodeSize];//value of each node
                for (long j = 0; j < (long)numPeriods; j++)
                {
                    long currStep = 16 * nodeSize
                        + 32 * linkSize;
                    currStep = currStep * j;
                    // Demand is the first node field of a period, so it is read right after the
                    // pump energy block.
                    pInputStream.Seek(resultStartPos + perSize + currStep, SeekOrigin.Begin);
                    for (int i = 0; i < nodeSize; i++)
                    {
                        values[i] = pReader.ReadSingle();
                        values[i] *= rDemandFactor;
                        if (tankFlags[i])
                        {
                            supplyValues[j] += Math.Abs(values[i]);
                        }
                        else if (!reservoirFlags[i])
                        {
                            // A negative demand at an ordinary node is inflow and is counted as
                            // supply; a positive one is demand.
                            if (values[i] < 0)
                            {
                                supplyValues[j] += Math.Abs(values[i]);
                            }
                            else
                            {
                                demandValues[j] += values[i];
                            }
                        }
                    }
                }

                for (int i = 0; i < numPeriods; i++)
                {
                    // Times are in hours. Example: start 0 and step 900 put period 4 at 1.0.
                    double time = (startStep + i * reportStep) / 3600.0;
                    pSupplyPoints.Add(new TSPoint() { X = time, Y = supplyValues[i] });
                    pDemandPoints.Add(new TSPoint() { X = time, Y = demandValues[i] });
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
                pReader.Close();
                pInputStream.Close();
            }
        }

        /// <summary>
        /// Pump records come from the energy section right after the prolog and are matched by
        /// position to the pumps of the current water model, not by the index stored in the record.
        /// </summary>
        public bool ReadEnergyConsumptionData(string sOutputFile, ref List<Energy> pEnergyList,
            ref float rPeakUsage, ref string sErrMessage)
        {
            sErrMessage = "";

            if (!File.Exists(sOutputFile))
                return false;

            WaterModelInfo info = GetInstance().ModelInfo;
            if (info == null || info.Pumps == null)
                return false;
            // The model's pump list bounds how many records are used when the file has more pumps
            // than the model.
            int pumpSize = info.Pumps.Count;
            if (pumpSize < 1)
            {
                sErrMessage = "Pump information is empty.";
                return false;
            }

            FileStream pInputStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pInputStream);
            try
            {
                int magic = pReader.ReadInt32();
                if (magic != 516114521)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int verison = pReader.ReadInt32();
                int nodeSize = pReader.ReadInt32();
                int tankSize = pReader.ReadInt32();
                int linkSize = pReader.ReadInt32();
                int numPumps = pReader.ReadInt32();
                int valveSize = pReader.ReadInt32();

                if (numPumps < 1)
                {
                    sErrMessage = "Pump data is empty.";
                    return false;
                }

                long nFileSize = pInputStream.Length;
                if (!IsOutputCountInRange(nodeSize, nFileSize / 4) || !IsOutputCountInRange(tankSize, nFileSize / 4)
                    || !IsOutputCountInRange(linkSize, nFileSize / 4) || !IsOutputCountInRange(numPumps, nFileSize / 4))
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                long resultStartPos = 884 + 32 * nodeSize + 32 * linkSize + 12 * linkSize + 8 * tankSize + 4 * nodeSize + 8 * linkSize;
                long perSize = 28 * numPumps + 4;


                float[,] values = new float[numPumps, 7];
                float maxKw = 0;
                pInputStream.Seek(resultStartPos, SeekOrigin.Begin);
                for (int i = 0; i < numPumps; i++)
                {
                    values[i, 0] = pReader.ReadSingle();
                    values[i, 1] = pReader.ReadSingle();
                    values[i, 2] = pReader.ReadSingle();
                    values[i, 3] = pReader.ReadSingle();
                    values[i, 4] = pReader.ReadSingle();
                    values[i, 5] = pReader.ReadSingle();
                    values[i, 6] = pReader.ReadSingle();
                }

                // The 4 bytes after the pump records hold the peak demand charge, returned as the
                // peak usage.
                maxKw = pReader.ReadSingle();

                List<Energy> list = new List<Energy>();
                for (int i = 0; i < numPumps; i++)
                {
                    if (i >= pumpSize)
                        break;
                    int index = (int)values[i, 0];
                    Pump p = info.Pumps[i];
                    if (p == null)
                        continue;

                    Energy energy = new Energy();
                    energy.AssetId = p.AssetId;
                    energy.Utilization = (float)Math.Round(values[i, 1], 2);
                    energy.Effic = (float)Math.Round(values[i, 2], 2);
                    energy.VolKw = (float)Math.Round(values[i, 3], 2);
                    energy.AvgKw = (float)Math.Round(values[i, 4], 2);
                    energy.PeakKw = (float)Math.Round(values[i, 5], 2);
                    energy.CostPerDay = (float)Math.Round(values[i, 6], 2);

                    list.Add(energy);
                }

                rPeakUsage = (float)Math.Round(maxKw, 2);
                pEnergyList = list;

                return true;
            }
            catch (Exception e)
            {
                sErrMessage = e.Message;
                return false;
            }
            finally
            {
                pReader.Close();
                pInputStream.Close();
            }
        }

        /// <summary>
        /// Maps a parameter name to a telemetry category. Several parameters share a category, and
        /// an unknown name or a null string returns -1.
        /// </summary>
        public int GetTelemetryIDType(bool bIsWater, string sParameter)
        {
            int nTelemetryIndex = -1;
            if (bIsWater)
            {
                switch (sParameter)
                {
                    case "Demand":
                        nTelemetryIndex = (int)TelemetryIDType.Demand;
                        break;
                    case "Head":
                        nTelemetryIndex = (int)TelemetryIDType.Head;
                        break;
                    case "Pressure":
                        nTelemetryIndex = (int)TelemetryIDType.Head;
                        break;
                    case "Level":
                        nTelemetryIndex = (int)TelemetryIDType.Level;
                        break;
                    case "Quality":
                        nTelemetryIndex = (int)TelemetryIDType.Quality;
                        break;
                    case "Flow":
                        nTelemetryIndex = (int)TelemetryIDType.Flow;
                        break;
                    case "Velocity":
                        nTelemetryIndex = (int)TelemetryIDType.Flow;
                        break;
                    case "Status":
                        nTelemetryIndex = (int)TelemetryIDType.Flow;
                        break;
                    case "Pump Speed":
                        nTelemetryIndex = (int)TelemetryIDType.PumpStatus;
                        break;
                    case "Valve Settings":
                        nTelemetryIndex = (int)TelemetryIDType.ValveStatus;
                        break;
                }
            }
            else
            {
                switch (sParameter)
                {
                    case "Runoff":
                        nTelemetryIndex = (int)TelemetryIDType.Runoff;
                        break;
                    case "Depth":
                        nTelemetryIndex = (int)TelemetryIDType.Head;
                        break;
                    case "Flow":
                        nTelemetryIndex = (int)TelemetryIDType.Flow;
                        break;
                    case "LateralInflow":
                    case "TotalInflow":
                        nTelemetryIndex = (int)TelemetryIDType.Head;
                        break;
                    case "Flooding":
                        nTelemetryIndex = (int)TelemetryIDType.Head;
                        break;
                    case "GroundWaterFlow":
                        nTelemetryIndex = (int)TelemetryIDType.Runoff;
                        break;
                    case "GroundWaterElv":
                        nTelemetryIndex = (int)TelemetryIDType.Runoff;
                        break;
                    case "SnowDepth":
                        nTelemetryIndex = (int)TelemetryIDType.Runoff;
                        break;
                    case "LinkWaterDepth":
                        nTelemetryIndex = (int)TelemetryIDType.Flow;
                        break;
                    case "Velocity":
                        nTelemetryIndex = (int)TelemetryIDType.Flow;
                        break;
                }
            }

            return nTelemetryIndex;
        }

        public void ResetTelemetryData()
        {
            try
            {
                // Entries are cleared and then set to null, so later readers must null-check each
                // slot. Any exception is ignored.
                for (int i = 0; i < m_pTelemetryDataList.Length; i++)
                {
                    if (m_pTelemetryDataList[i] != null)
                        m_pTelemetryDataList[i].Clear();
                    m_pTelemetryDataList[i] = null;
                }
            }
            catch
            {

            }
        }

        private static bool IsOutputCountInRange(long nCount, long nLimit)
        {
            // Zero is allowed, so empty sections pass.
            return nCount >= 0 && nCount <= nLimit;
        }

        private static string ReadOutputFileID(BinaryReader pReader)
        {
            int nLen = pReader.ReadInt32();
            Stream pStream = pReader.BaseStream;
            // The length is checked against the bytes left before reading. This keeps a corrupt
            // length from allocating a huge buffer and ends the read with one common error
            // message.
            if (nLen < 0 || nLen > pStream.Length - pStream.Position)
                throw new InvalidDataException("Invalid output file.");
            // ReadChars counts characters, not bytes, so the check above holds only while every
            // character is one byte in the reader's encoding.
            return new string(pReader.ReadChars(nLen));
        }
        #endregion
    }
}
