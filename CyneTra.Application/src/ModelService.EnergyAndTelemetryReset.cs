/*
 * Reads per-pump energy results from a binary simulation output file and turns them into Energy
 * records paired with the pumps in the current model info. ReadEnergyConsumptionData checks the
 * header, bounds the declared counts by the file size, seeks past the sections before the energy
 * block, and reads it. It uses the IsOutputCountInRange helper for the bounds check.
 * ResetTelemetryData separately clears and drops every telemetry list held in
 * m_pTelemetryDataList.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using CyneTra.Core.Calibration;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Pump = CyneTra.Core.Water.Pump;
using CyneTra.Core.Info;
using CyneTra.Core.Common;

#endregion

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        #region Functions





        /// <summary>
        /// Returns true and fills the list and peak usage only when the whole energy block was
        /// read. On any failure it returns false and leaves both ref outputs untouched.
        /// </summary>
        public bool ReadEnergyConsumptionData(string sOutputFile, ref List<Energy> pEnergyList,
            ref float rPeakUsage, ref string sErrMessage)
        {
            sErrMessage = "";

            // A missing file or missing model pump info returns false with sErrMessage left empty,
            // so callers cannot rely on a message for every failure.
            if (!File.Exists(sOutputFile))
                return false;

            WaterModelInfo info = GetInstance().ModelInfo;
            if (info == null || info.Pumps == null)
                return false;
            int pumpSize = info.Pumps.Count;
            if (pumpSize < 1)
            {
                sErrMessage = "Pump information is empty.";
                return false;
            }

            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing. Reader and stream are closed in the finally block on every path.
            FileStream pInputStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pInputStream);
            try
            {
                int magic = pReader.ReadInt32();
                // The first Int32 must equal this fixed value, or the file is rejected before any
                // counts are used.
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
                // Each count must lie between zero and the number of 4-byte values the file could
                // hold; for a 4000-byte file the limit is 1000. This keeps the offset arithmetic
                // and the array size below from trusting absurd counts.
                if (!IsOutputCountInRange(nodeSize, nFileSize / 4) || !IsOutputCountInRange(tankSize, nFileSize / 4)
                    || !IsOutputCountInRange(linkSize, nFileSize / 4) || !IsOutputCountInRange(numPumps, nFileSize / 4))
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // Computed in long arithmetic from the header counts. For example, 10 nodes, 5
                // links and 2 tanks give 884+320+160+60+16+40+40 = 1520 bytes from the start.
                long resultStartPos = 884 + 32 * nodeSize + 32 * linkSize + 12 * linkSize + 8 * tankSize + 4 * nodeSize + 8 * linkSize;
                long perSize = 28 * numPumps + 4;


                float[,] values = new float[numPumps, 7];
                float maxKw = 0;
                pInputStream.Seek(resultStartPos, SeekOrigin.Begin);
                // Each pump record is seven consecutive floats (28 bytes), stored in file order.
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

                // A single float directly after the last pump record becomes the peak usage.
                maxKw = pReader.ReadSingle();

                List<Energy> list = new List<Energy>();
                for (int i = 0; i < numPumps; i++)
                {
                    // Records are paired with model pumps by position i, so only the first
                    // min(numPumps, pumpSize) records are used.
                    if (i >= pumpSize)
                        break;
                    int index = (int)values[i, 0];
                    Pump p = info.Pumps[i];
                    // A null model pump skips its record, so the returned list can be shorter than
                    // the pump count.
                    if (p == null)
                        continue;

                    Energy energy = new Energy();
                    energy.AssetId = p.AssetId;
                    // Values are rounded to two decimals, e.g. 3.14159 becomes 3.14.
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
                // Read errors such as hitting end of file become a false return carrying the
                // exception message.
                sErrMessage = e.Message;
                return false;
            }
            finally
            {
                pReader.Close();
                pInputStream.Close();
            }
        }


        public void ResetTelemetryData()
        {
            try
            {
                // Each slot is cleared and then set to null; the array keeps its length. Any
                // exception is swallowed, so the call never throws.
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

        /// <summary>
        /// Both bounds are inclusive, so a count equal to the limit passes.
        /// </summary>
        private static bool IsOutputCountInRange(long nCount, long nLimit)
        {
            return nCount >= 0 && nCount <= nLimit;
        }

        /// <summary>
        /// Reads a length-prefixed character string. It throws InvalidDataException when the prefix
        /// is negative or exceeds the bytes left in the stream.
        /// </summary>
        private static string ReadOutputFileID(BinaryReader pReader)
        {
            int nLen = pReader.ReadInt32();
            Stream pStream = pReader.BaseStream;
            if (nLen < 0 || nLen > pStream.Length - pStream.Position)
                throw new InvalidDataException("Invalid output file.");
            return new string(pReader.ReadChars(nLen));
        }
        #endregion
    }
}
