/*
 * Reads hydraulic and surge simulation results and copies per-element summary statistics onto the
 * model's junctions, tanks, reservoirs, pipes, pumps and valves. ReadOutputSummary walks a binary
 * results file step by step over a chosen range and keeps, for each node and link, the minimum,
 * maximum and mean of several quantities. ReadSurgeOutputSummary jumps straight to a final block
 * of precomputed maxima, minima and averages and matches them to elements by name.
 * ReadAdditionRptData parses one tab-separated report line at a time into tank, pipe and model
 * fields. The binary readers locate every section by computing byte offsets from the element
 * counts in the file header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {
        #region methods

        /// <summary>
        /// Returns true and fills each active element's Summary when the file parses, or false with
        /// sErrMessage set. nSummaryStartStep and nSummaryEndStep pick an inclusive step range;
        /// values of zero or below mean the first and last step. The precision arguments are
        /// decimal places for Math.Round.
        /// </summary>
        public bool ReadOutputSummary(string sOutputFile, ref string sErrMessage, int nFlowPrecision = 2,
            int nOutputPrecision = 2, UnitInfo[]? pUnitInfos = null, int nSummaryStartStep = -1, int nSummaryEndStep = -1)

		{

			// Cleared first so that a successful call always leaves an empty message.
			sErrMessage = "";

			if (!File.Exists(sOutputFile))
			{

				sErrMessage = "Output file doesn't exist.";

				return false;

			}

			var model = this;

			if (model == null) return false;

			// FileShare.ReadWrite allows the file to be opened while another process still has it
			// open for writing; the finally block closes the reader and the stream on every exit
			// path.
			var stream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			var reader = new BinaryReader(stream);

			try
			{

				var streamLen = stream.Length;

				var magicNum = reader.ReadInt32();

				// The first integer must equal this fixed header value, otherwise the file is
				// rejected; returning here still runs the finally block.
				if (magicNum != 516114521)

				{

					sErrMessage = "Invalid output file.";

					return false;

				}

				var version = reader.ReadInt32();

				// Each count is a 4-byte integer, read in this fixed order straight after the
				// first two header integers.
				var nodeCnt = reader.ReadInt32();

				var tankCnt = reader.ReadInt32();

				var linkCnt = reader.ReadInt32();

				var pumpCnt = reader.ReadInt32();

				var valveCnt = reader.ReadInt32();



				// Jumps to byte 48, where three integers give the start offset, the step length
				// and the end offset used to derive the step count.
				stream.Seek(48, SeekOrigin.Begin);

				var startPos = reader.ReadInt32();

				var outputStep = reader.ReadInt32();

                var endPos = reader.ReadInt32();

                // Integer division, so a range of 3600 with a step of 900 gives 4 reporting steps;
                // an outputStep of zero throws DivideByZeroException, which the catch turns into a
                // false return with its message.
                var reportSteps = (endPos - startPos) / outputStep;



				// Skips the fixed 884-byte prolog and 32 bytes per node and per link to reach the
				// link end-node tables.
				stream.Seek(884 + 32 * nodeCnt + 32 * linkCnt, SeekOrigin.Begin);



				// Both tables hold 1-based node numbers; the head-averaging loop further down
				// subtracts 1 before indexing and ignores values outside 1..nodeCnt.
				var linkIndexFrom = new int[linkCnt];

				var linkIndexTo = new int[linkCnt];

				for (var i = 0; i < linkCnt; i++)

				{

					linkIndexFrom[i] = reader.ReadInt32();

				}

				for (var i = 0; i < linkCnt; i++)

				{

					linkIndexTo[i] = reader.ReadInt32();

				}





				// Offsets accumulate section by section. With 10 nodes, 12 links and 2 tanks: pos1
				// = 884+320+384 = 1588, pos2 = 1732, pos3 = 1748, pos4 = 1788, pos_Start = 1884.
				var pos1 = 884 + 32 * nodeCnt + 32 * linkCnt;

				var pos2 = pos1 + 12 * linkCnt;

				var pos3 = pos2 + 8 * tankCnt;

				var pos4 = pos3 + 4 * nodeCnt;

				var pos_Start = pos4 + 8 * linkCnt;

				// Extra bytes between pos_Start and the first step, 28 per pump plus 4; with one
				// pump this adds 32.
				var pos_Start_Hi = 28 * pumpCnt + 4;

				// Each step stores 4 floats per node and 8 floats per link, 4 bytes each; 10 nodes
				// and 12 links give 160 + 384 = 544 bytes.
				var timeStepSize = 16 * nodeCnt + 32 * linkCnt;

				var p_Start = 0L; // initial value, i.e. first static step

				// A start step is taken only if it lies in 1..reportSteps; anything else keeps
				// step 0.
				if (nSummaryStartStep > 0 && nSummaryStartStep <= reportSteps) p_Start = nSummaryStartStep; // renewed value

				var p_End = reportSteps; // reportSteps is initial value, i.e. last point in time

				// An end step is honoured only when positive and not before p_Start, so start 3
				// and end 2 falls back to reportSteps.
				if ((nSummaryEndStep > 0) && (nSummaryEndStep >= p_Start)) p_End = nSummaryEndStep; // renewed value

                // Clamps an end step past the file, so with 24 steps a requested end of 30 becomes
                // 24; start 3 and end 10 gives 8 averaged steps.
                if (p_End > reportSteps) p_End = reportSteps;

                // Both default to 1 so values pass unscaled when no unit table is given; otherwise
                // element 0 and element 1 of pUnitInfos supply the two factors.
                var flowFactor = (float)1;
				var lengthFactor = (float)1;
				if (pUnitInfos != null)
				{
					flowFactor = (float) pUnitInfos![0].Factor;
					lengthFactor = (float) pUnitInfos![1].Factor;	
				}
				
				var nodePresArr = new float[nodeCnt];

				var nodeDemandArr = new float[nodeCnt];

				var nodeHeadArr = new float[nodeCnt];

				var nodeQualityArr = new float[nodeCnt];

				var linkFlowArr = new float[linkCnt];

				var linkUnitSpRateArr = new float[linkCnt];//1000m3/s

				var linkHeadLossArr = new float[linkCnt];

				var regimeArr = new float[linkCnt];

				var linkPumpFlowArr = new float[linkCnt];

				var linkPumpPowerUsageArr = new float[linkCnt];

				var linkPumpEnergyArr = new float[linkCnt];

				var linkPumpTotalEnergyArr = new float[linkCnt];

				// Per node columns: 0/1 min/max of the first array, 2/3 of demand, 4/5 of head,
				// 6/7 of quality, and 8 to 11 the four means.
				var nodeSummaryArr = new double[nodeCnt, 12];

				// Per link columns: 0/1 min/max flow, 2/3 unit rate, 4/5 head loss, 6/7 mean
				// end-node head, 8/9 the fourth link array, 10 to 14 the five means.
				var linkSummaryArr = new double[linkCnt, 15];

				var nodePresSumArr = new double[nodeCnt];

				var nodeDemandSumArr = new double[nodeCnt];

				var nodeHeadSumArr = new double[nodeCnt];

				var nodeQualitySumArr = new double[nodeCnt];

				var linkFlowSumArr = new double[linkCnt];

				var linkUnitSpRateSumArr = new double[linkCnt];//1000m3/s

				var linkHeadLossSumArr = new double[linkCnt];

				var regimeFreqSumArr = new double[linkCnt];

				var regimeSumArr = new double[linkCnt];

				// The divisor for every mean; inclusive range, so steps 3 to 10 give 8, and it
				// never drops below 1.
				var avgCnt = p_End - p_Start + 1;
				if (avgCnt <= 0) avgCnt = 1;

                for (var i = p_Start; i <= p_End; i++)	// reportSteps
                {
					// With the figures above, step 2 starts at 1884 + 32 + 2 * 544 = 3004.
					var pos = pos_Start + pos_Start_Hi + timeStepSize * i;
					// A step whose bytes do not fully fit in the file ends the loop; i then never
					// reaches p_End, so the mean columns keep their initial zero.
					if (streamLen <= (pos + timeStepSize)) // last step isn't complete
					{
						break;
					}



					// The loops below must read in exactly the file's order: four node arrays,
					// then eight link arrays, so the stream stays aligned for the next block.
					stream.Seek(pos, SeekOrigin.Begin);

					for (var j = 0; j < nodeCnt; j++)	// node
					{
						nodePresArr[j] = reader.ReadSingle() * flowFactor;	// pressure
						nodePresSumArr[j] += nodePresArr[j];

						// The first step in the range seeds both min and max; afterwards a value
						// above the max cannot also be below the min, so else-if is enough.
						if (i == p_Start)
						{
							nodeSummaryArr[j, 0] = nodePresArr[j];
							nodeSummaryArr[j, 1] = nodePresArr[j];
						}
						else if (nodeSummaryArr[j, 1] < nodePresArr[j])
						{
							nodeSummaryArr[j, 1] = nodePresArr[j];
						}
						else if (nodeSummaryArr[j, 0] > nodePresArr[j])
						{
							nodeSummaryArr[j, 0] = nodePresArr[j];
						}
						// The mean is written once, on the last step, from the running sum divided
						// by the full range length.
						if (i == p_End)
						{
							nodeSummaryArr[j, 8] = nodePresSumArr[j] / avgCnt;
						}
					}

					for (var j = 0; j < nodeCnt; j++)	// node
					{
						nodeDemandArr[j] = reader.ReadSingle();	// demand
						nodeDemandSumArr[j] += nodeDemandArr[j];

						if (i == p_Start)
						{
							nodeSummaryArr[j, 2] = nodeDemandArr[j];
							nodeSummaryArr[j, 3] = nodeDemandArr[j];
						}
						else if (nodeSummaryArr[j, 3] < nodeDemandArr[j])
						{
							nodeSummaryArr[j, 3] = nodeDemandArr[j];
						}
						else if (nodeSummaryArr[j, 2] > nodeDemandArr[j])
						{
							nodeSummaryArr[j, 2] = nodeDemandArr[j];
						}
						if (i == p_End)
						{
							nodeSummaryArr[j, 9] = nodeDemandSumArr[j] / avgCnt;
						}
					}

					for (var j = 0; j < nodeCnt; j++) // node
					{
						nodeHeadArr[j] = reader.ReadSingle();	// head
						nodeHeadSumArr[j] += nodeHeadArr[j];

						if (i == p_Start)
						{
							nodeSummaryArr[j, 4] = nodeHeadArr[j];
							nodeSummaryArr[j, 5] = nodeHeadArr[j];
						}
						else if (nodeSummaryArr[j, 5] < nodeHeadArr[j])
						{
							nodeSummaryArr[j, 5] = nodeHeadArr[j];
						}
						else if (nodeSummaryArr[j, 4] > nodeHeadArr[j])
						{
							nodeSummaryArr[j, 4] = nodeHeadArr[j];
						}
						if (i == p_End)
						{
							nodeSummaryArr[j, 10] = nodeHeadSumArr[j] / avgCnt;
						}
					}
					for (var j = 0; j < nodeCnt; j++) // node
					{
						nodeQualityArr[j] = reader.ReadSingle();	// quality
						nodeQualitySumArr[j] += nodeQualityArr[j];

						if (i == p_Start)
						{
							nodeSummaryArr[j, 6] = nodeQualityArr[j];
							nodeSummaryArr[j, 7] = nodeQualityArr[j];
						}
						else if (nodeSummaryArr[j, 7] < nodeQualityArr[j])
						{
							nodeSummaryArr[j, 7] = nodeQualityArr[j];
						}
						else if (nodeSummaryArr[j, 6] > nodeQualityArr[j])
						{
							nodeSummaryArr[j, 6] = nodeQualityArr[j];
						}
						if (i == p_End)
						{
							nodeSummaryArr[j, 11] = nodeQualitySumArr[j] / avgCnt;
						}
					}

                    for (var j = 0; j < linkCnt; j++)	// link
                    {
                        linkFlowArr[j] = reader.ReadSingle() * lengthFactor;	// link flow
						// Flow direction is dropped, so a flow of -5 counts as 5 in the min, max
						// and mean.
						if (linkFlowArr[j] < 0) linkFlowArr[j] = -linkFlowArr[j];
						linkFlowSumArr[j] += linkFlowArr[j];

                        if (i == p_Start)
                        {
							linkSummaryArr[j, 0] = linkFlowArr[j];
							linkSummaryArr[j, 1] = linkFlowArr[j];
						}
						else if (linkSummaryArr[j, 1] < linkFlowArr[j])
						{
							linkSummaryArr[j, 1] = linkFlowArr[j];
                        }
						else if (linkSummaryArr[j, 0] > linkFlowArr[j])
						{
							linkSummaryArr[j, 0] = linkFlowArr[j];
						}
						if (i == p_End)
						{
							linkSummaryArr[j, 10] = linkFlowSumArr[j] / avgCnt;
						}
					}

					for (var j = 0; j < linkCnt; j++)	// link
					{
						linkUnitSpRateArr[j] = reader.ReadSingle();	// link unit specific rate
						linkUnitSpRateSumArr[j] += linkUnitSpRateArr[j];

						if (i == p_Start)
						{
							linkSummaryArr[j, 2] = linkUnitSpRateArr[j];
							linkSummaryArr[j, 3] = linkUnitSpRateArr[j];
						}
						else if (linkSummaryArr[j, 3] < linkUnitSpRateArr[j])
						{
							linkSummaryArr[j, 3] = linkUnitSpRateArr[j];
						}
						else if (linkSummaryArr[j, 2] > linkUnitSpRateArr[j])
						{
							linkSummaryArr[j, 2] = linkUnitSpRateArr[j];
						}
						if (i == p_End)
						{
							linkSummaryArr[j, 11] = linkUnitSpRateSumArr[j] / avgCnt;
						}
					}

					for (var j = 0; j < linkCnt; j++)	// link
					{
						linkHeadLossArr[j] = reader.ReadSingle();	// link head loss
						linkHeadLossSumArr[j] += linkHeadLossArr[j];

						if (i == p_Start)
						{
							linkSummaryArr[j, 4] = linkHeadLossArr[j];
							linkSummaryArr[j, 5] = linkHeadLossArr[j];
						}
						else if (linkSummaryArr[j, 5] < linkHeadLossArr[j])
						{
							linkSummaryArr[j, 5] = linkHeadLossArr[j];
						}
						else if (linkSummaryArr[j, 4] > linkHeadLossArr[j])
						{
							linkSummaryArr[j, 4] = linkHeadLossArr[j];
						}
						if (i == p_End)
						{
							linkSummaryArr[j, 12] = linkHeadLossSumArr[j] / avgCnt;
						}
					}

                    for (var j = 0; j < linkCnt; j++)	// link
                    {
                        regimeArr[j] = reader.ReadSingle();	// pump flows
						regimeSumArr[j] += regimeArr[j];

                        if (i == p_Start)
						{
							linkSummaryArr[j, 8] = regimeArr[j];
							linkSummaryArr[j, 9] = regimeArr[j];
						}
						else if (linkSummaryArr[j, 9] < regimeArr[j])
						{
							linkSummaryArr[j, 9] = regimeArr[j];
						}
						else if (linkSummaryArr[j, 8] > regimeArr[j])
						{
							linkSummaryArr[j, 8] = regimeArr[j];
						}
						if (i == p_End)
						{
							linkSummaryArr[j, 14] = regimeSumArr[j] / avgCnt;
						}
					}

					for (var j = 0; j < linkCnt; j++)	// link
					{
						linkPumpFlowArr[j] = reader.ReadSingle();
					}

					for (var j = 0; j < linkCnt; j++)	// link
					{
						linkPumpPowerUsageArr[j] = reader.ReadSingle();
					}

					for (var j = 0; j < linkCnt; j++)	// link
					{
						linkPumpEnergyArr[j] = reader.ReadSingle();
					}

					for (var j = 0; j < linkCnt; j++)	// link
					{
						linkPumpTotalEnergyArr[j] = reader.ReadSingle();
					}

					for (var j = 0; j < linkCnt; j++) // link
					{
						// Start at zero so a link whose end index is 0 or beyond nodeCnt
						// contributes 0 for that end.
						float upFlow = 0;
						float downFlow = 0;
						float flow = 0;
						// Note that index nodeCnt itself is included, so a link to the last node
						// uses that node's head.
						if (linkIndexFrom[j] > 0 && linkIndexFrom[j] <= nodeCnt)
						{
							upFlow = nodeHeadArr[linkIndexFrom[j] - 1];
						}
						if (linkIndexTo[j] > 0 && linkIndexTo[j] <= nodeCnt)
						{
							downFlow = nodeHeadArr[linkIndexTo[j] - 1];
						}

						// Average of the two end-node heads for this step; heads 40 and 30 give
						// 35.
						flow = (upFlow + downFlow) / 2;
						regimeFreqSumArr[j] += flow;

						if (i == p_Start)
						{
							linkSummaryArr[j, 6] = flow;
							linkSummaryArr[j, 7] = flow;
						}
						else if (linkSummaryArr[j, 7] < flow)
						{
							linkSummaryArr[j, 7] = flow;
						}
						else if (linkSummaryArr[j, 6] > flow)
						{
							linkSummaryArr[j, 6] = flow;
						}
						if (i == p_End)
						{
							linkSummaryArr[j, 13] = regimeFreqSumArr[j] / avgCnt;
						}
					}
				}

				// Elements are matched by NetworkIndex, 1-based in the node table; inactive or
				// out-of-range elements are skipped and keep whatever Summary they had.
				if (model.Junctions != null)
				{
					foreach (var junction in model.Junctions)
					{
						if (!junction.Active) continue;

						var index = junction.NetworkIndex - 1;
						if (index >= nodeCnt || index < 0) continue;
						junction.Summary = new double[12];
						for (var i = 0; i < 12; i++)
						{
							// Columns 0, 1 and 8 are rounded to nFlowPrecision, every other column
							// to nOutputPrecision.
							if (i == 8 || i == 0 || i == 1)
								junction.Summary[i] = Math.Round(nodeSummaryArr[index, i], nFlowPrecision);
							else
								junction.Summary[i] = Math.Round(nodeSummaryArr[index, i], nOutputPrecision);
						}
					}
				}

				if (model.Tanks != null)
				{
					foreach (var tank in model.Tanks)
					{
						if (!tank.Active) continue;

						var index = tank.NetworkIndex - 1;
						if (index >= nodeCnt || index < 0) continue;
						tank.Summary = new double[12];
						for (var i = 0; i < 12; i++)
						{
							if (i == 8 || i == 0 || i == 1)
								tank.Summary[i] = Math.Round(nodeSummaryArr[index, i], nFlowPrecision);
							else
								tank.Summary[i] = Math.Round(nodeSummaryArr[index, i], nOutputPrecision);
						}
					}
				}

				if (model.Reservoirs != null)
				{
					foreach (var reservoir in model.Reservoirs)
					{
						if (!reservoir.Active) continue;

						var index = reservoir.NetworkIndex - 1;
						if (index >= nodeCnt || index < 0) continue;
						reservoir.Summary = new double[12];
						for (var i = 0; i < 12; i++)
						{
							if (i == 8 || i == 0 || i == 1)
								reservoir.Summary[i] = Math.Round(nodeSummaryArr[index, i], nFlowPrecision);
							else
								reservoir.Summary[i] = Math.Round(nodeSummaryArr[index, i], nOutputPrecision);
						}
					}
				}

				// Pumps, valves and pipes all index the one link table, each taking the 15 link
				// columns.
				if (model.Pumps != null)
				{
					foreach (var pump in model.Pumps)
					{
						if (!pump.Active) continue;

						var index = pump.NetworkIndex - 1;
						if (index >= linkCnt || index < 0) continue;
						pump.Summary = new double[15];
						for (var i = 0; i < 15; i++)
						{
							// Link columns 0, 1 and 10 (flow min, max, mean) use nFlowPrecision.
							if (i == 10 || i == 0 || i == 1)
								pump.Summary[i] = Math.Round(linkSummaryArr[index, i], nFlowPrecision);
							else pump.Summary[i] = Math.Round(linkSummaryArr[index, i], nOutputPrecision);
						}
					}
				}

				if (model.Valves != null)
				{
					foreach (var valve in model.Valves)
					{
						if (!valve.Active) continue;

						var index = valve.NetworkIndex - 1;
						if (index >= linkCnt || index < 0) continue;
						valve.Summary = new double[15];
						for (var i = 0; i < 15; i++)
						{
							if (i == 10 || i == 0 || i == 1)
								valve.Summary[i] = Math.Round(linkSummaryArr[index, i], nFlowPrecision);
							else valve.Summary[i] = Math.Round(linkSummaryArr[index, i], nOutputPrecision);
						}
					}
				}

				if (model.Pipes != null)
				{
					foreach (var pipe in model.Pipes)
					{
						if (!pipe.Active) continue;
						var index = pipe.NetworkIndex - 1;
						if (index >= linkCnt || index < 0) continue;
						pipe.Summary = new double[15];
						for (var i = 0; i < 15; i++)
						{
							if (i == 10 || i == 0 || i == 1)
								pipe.Summary[i] = Math.Round(linkSummaryArr[index, i], nFlowPrecision);
							else pipe.Summary[i] = Math.Round(linkSummaryArr[index, i], nOutputPrecision);
						}
					}
				}

				// Also reached when the step loop stopped early on a truncated file.
				return true;

			}

			catch (Exception ex)

			{

				// Any read past the end, bad seek or arithmetic error ends up here as a false
				// return with the exception text.
				sErrMessage = ex.Message;

				return false;

			}

			finally

			{

				reader.Close();

				stream.Close();

			}
		}

		/// <summary>
		/// Reads a surge results file and sets the surge head, flow and force fields on elements
		/// whose AssetId matches a name in the file; returns false with sErrMessage on any failure.
		/// </summary>
		public bool ReadSurgeOutputSummary(string sOutputFile, ref string sErrMessage, int nFlowPrecision = 2, int nOuputPrecision = 2, UnitInfo[]? pUnitInfos = null)
		{
			sErrMessage = "";
			if (!File.Exists(sOutputFile))
			{
				sErrMessage = "Output file doesn't exist.";
				return false;
			}

			var model = this;

			if (model == null) return false;

			var stream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			var reader = new BinaryReader(stream);

			try
			{

				var streamLen = stream.Length;

				// The header is four 4-byte integers followed by three 8-byte doubles, 40 bytes in
				// all, which is where the name tables begin.
				long reportStepInSurge = reader.ReadInt32();
				long nodeCnt = reader.ReadInt32();
				long linkCnt = reader.ReadInt32();
				long tankCnt = reader.ReadInt32();
				var startTime = reader.ReadDouble();
				var endTime = reader.ReadDouble();
				var reportStepLength = reader.ReadDouble();

				// A zero or negative reporting step length rejects the file before anything else
				// is read.
				if (reportStepLength <= 0)
				{
					sErrMessage = "Invalid reporting time step.";
					return false;
				}
				var flowFactor = (float)1;

				if (pUnitInfos != null)
				{
					// Only element 1 of pUnitInfos is used here, as the factor applied to the
					// three flow arrays.
					flowFactor = (float)pUnitInfos![1].Factor;
				}

				float[]? maxH = null;
				float[]? minH = null;
				float[]? avgH = null;
				string[]? nodeNames = null;
				// Arrays are created only for positive counts; with zero nodes every node loop
				// below runs zero times, so the null arrays are never touched.
				if (nodeCnt > 0)
				{
					maxH = new float[nodeCnt];
					minH = new float[nodeCnt];
					avgH = new float[nodeCnt];
					nodeNames = new string[nodeCnt];
				}

				float[]? maxFlow = null;
				float[]? minFlow = null;
				float[]? avgFlow = null;
				float[]? maxForce = null;
				float[]? minForce = null;
				float[]? avgForce = null;
				string[]? linkNames = null;
				if (linkCnt > 0)
				{
					maxFlow = new float[linkCnt];
					minFlow = new float[linkCnt];
					avgFlow = new float[linkCnt];
					maxForce = new float[linkCnt];
					minForce = new float[linkCnt];
					avgForce = new float[linkCnt];
					linkNames = new string[linkCnt];
				}

				// Name-keyed lookups used for matching elements by AssetId.
				var pNodeSummaryDic = new Dictionary<string, (float maxH, float minH, float avgH)>();
				var pLinkSummaryDic = new Dictionary<string, (float maxFlow, float minFlow, float avgFlow, float maxForce, float minForce, float avgForce)>();

				// Each name occupies a fixed 64-character field padded with NUL characters, which
				// TrimEnd removes.
				stream.Seek(40, SeekOrigin.Begin);
				for (var j = 0; j < nodeCnt; j++)
				{
					var temp = string.Concat(reader.ReadChars(64));
					temp = temp.TrimEnd('\0');
					nodeNames![j] = temp;
				}

				// Re-seeks to the computed start of the link names instead of relying on where the
				// previous reads left the stream.
				stream.Seek(40 + 64 * nodeCnt, SeekOrigin.Begin);
				for (var j = 0; j < linkCnt; j++)
				{
					var temp = string.Concat(reader.ReadChars(64));
					temp = temp.TrimEnd('\0');
					linkNames![j] = temp;
				}



				// End of the name tables; 64 bytes per node, link and tank, so tank names are
				// skipped here.
				var lastPos_in_bytes = 40 + 64 * (nodeCnt + linkCnt + tankCnt) ;
				//					bytes for surge reports	  + bytes prior to the last set of results
				var pos = lastPos_in_bytes + (8 * nodeCnt + 12 * linkCnt + 24 * tankCnt) * reportStepInSurge;
				// Each report step takes 8 bytes per node, 12 per link and 24 per tank; 3 nodes, 4
				// links, 1 tank and 100 steps give 552 + 96 * 100 = 10152.
				stream.Seek(pos, SeekOrigin.Begin);

				// The summary block stores whole arrays one after another: node max, min and mean
				// head, then the six link arrays.
				for (var i = 0; i < nodeCnt; i++)
				{
					maxH![i] = reader.ReadSingle();
					maxH![i] = (float)Math.Round(maxH[i], nOuputPrecision);
				}
				for (var i = 0; i < nodeCnt; i++)
				{
					minH![i] = reader.ReadSingle();
					minH![i] = (float)Math.Round(minH[i], nOuputPrecision);
				}
				for (var i = 0; i < nodeCnt; i++)
				{
					avgH![i] = reader.ReadSingle();
					avgH![i] = (float)Math.Round(avgH[i], nOuputPrecision);
				}
				for (var i = 0; i < nodeCnt; i++)
				{
					// Dictionary.Add throws on a repeated name, so duplicate node or link names
					// make the whole call return false.
					pNodeSummaryDic.Add(nodeNames![i], (maxH![i], minH![i], avgH![i]));
				}

				for (var i = 0; i < linkCnt; i++)
				{
					// Flows are scaled before rounding: 1.23456 with a factor of 1000 becomes
					// 1234.56 at two decimals.
					maxFlow![i] = reader.ReadSingle() * flowFactor;
					maxFlow![i] = (float) Math.Round(maxFlow[i], nFlowPrecision);
				}
				for (var i = 0; i < linkCnt; i++)
				{
					minFlow![i] = reader.ReadSingle() * flowFactor;
					minFlow![i] = (float)Math.Round(minFlow[i], nFlowPrecision);
				}
				for (var i = 0; i < linkCnt; i++)
				{
					avgFlow![i] = reader.ReadSingle() * flowFactor;
					avgFlow![i] = (float)Math.Round(avgFlow[i], nFlowPrecision);
				}
				for (var i = 0; i < linkCnt; i++)
				{
					maxForce![i] = reader.ReadSingle();
					maxForce![i] = (float)Math.Round(maxForce[i], nOuputPrecision);
				}
				for (var i = 0; i < linkCnt; i++)
				{
					minForce![i] = reader.ReadSingle();
					minForce![i] = (float)Math.Round(minForce[i], nOuputPrecision);
				}
				for (var i = 0; i < linkCnt; i++)
				{
					avgForce![i] = reader.ReadSingle();
					avgForce![i] = (float)Math.Round(avgForce[i], nOuputPrecision);
				}
				for (var i = 0; i < linkCnt; i++)
				{
					pLinkSummaryDic.Add(linkNames![i], (maxFlow![i], minFlow![i], avgFlow![i], maxForce![i], minForce![i], avgForce![i]));
				}

				// Elements with an empty AssetId or one not found in the file are skipped and keep
				// their previous values.
				if (model.Junctions != null && model.Junctions.Count > 0)
				{
					foreach (var junction in model.Junctions)
					{
						if (string.IsNullOrEmpty(junction.AssetId)) continue;
						if (!pNodeSummaryDic.ContainsKey(junction.AssetId)) continue;
						junction.SMaxHead = pNodeSummaryDic[junction.AssetId].maxH;
						junction.SMinHead = pNodeSummaryDic[junction.AssetId].minH;
						junction.SAvgHead = pNodeSummaryDic[junction.AssetId].avgH;
					}
				}
				if (model.Tanks != null && model.Tanks.Count > 0)
				{
					foreach (var tank in model.Tanks)
					{
						if (string.IsNullOrEmpty(tank.AssetId)) continue;
						if (!pNodeSummaryDic.ContainsKey(tank.AssetId)) continue;
						tank.SMaxHead = pNodeSummaryDic[tank.AssetId].maxH;
						tank.SMinHead = pNodeSummaryDic[tank.AssetId].minH;
						tank.SAvgHead = pNodeSummaryDic[tank.AssetId].avgH;
					}
				}
				if (model.Reservoirs != null && model.Reservoirs.Count > 0)
				{
					foreach (var reservoir in model.Reservoirs)
					{
						if (string.IsNullOrEmpty(reservoir.AssetId)) continue;
						if (!pNodeSummaryDic.ContainsKey(reservoir.AssetId)) continue;
						reservoir.SMaxHead = pNodeSummaryDic[reservoir.AssetId].maxH;
						reservoir.SMinHead = pNodeSummaryDic[reservoir.AssetId].minH;
						reservoir.SAvgHead = pNodeSummaryDic[reservoir.AssetId].avgH;
					}
				}

				if (model.Pipes != null && model.Pipes.Count > 0)
				{
					foreach (var pipe in model.Pipes)
					{
						if (string.IsNullOrEmpty(pipe.AssetId)) continue;
						if (!pLinkSummaryDic.ContainsKey(pipe.AssetId)) continue;
						pipe.SMaxFlow = pLinkSummaryDic[pipe.AssetId].maxFlow;
						pipe.SMinFlow = pLinkSummaryDic[pipe.AssetId].minFlow;
						pipe.SAvgFlow = pLinkSummaryDic[pipe.AssetId].avgFlow;
						pipe.SMaxForce = pLinkSummaryDic[pipe.AssetId].maxForce;
						pipe.SMinForce = pLinkSummaryDic[pipe.AssetId].minForce;
						pipe.SAvgForce = pLinkSummaryDic[pipe.AssetId].avgForce;
					}
				}
				// Pumps receive only the three flow values; pipes and valves also receive the
				// three force values.
				if (model.Pumps != null && model.Pumps.Count > 0)
				{
					foreach (var pump in model.Pumps)
					{
						if (string.IsNullOrEmpty(pump.AssetId)) continue;
						if (!pLinkSummaryDic.ContainsKey(pump.AssetId)) continue;
						pump.SMaxFlow = pLinkSummaryDic[pump.AssetId].maxFlow;
						pump.SMinFlow = pLinkSummaryDic[pump.AssetId].minFlow;
						pump.SAvgFlow = pLinkSummaryDic[pump.AssetId].avgFlow;
					}
				}
				if (model.Valves != null && model.Valves.Count > 0)
				{
					foreach (var valve in model.Valves)
					{
						if (string.IsNullOrEmpty(valve.AssetId)) continue;
						if (!pLinkSummaryDic.ContainsKey(valve.AssetId)) continue;
						valve.SMaxFlow = pLinkSummaryDic[valve.AssetId].maxFlow;
						valve.SMinFlow = pLinkSummaryDic[valve.AssetId].minFlow;
						valve.SAvgFlow = pLinkSummaryDic[valve.AssetId].avgFlow;
						valve.SMaxForce = pLinkSummaryDic[valve.AssetId].maxForce;
						valve.SMinForce = pLinkSummaryDic[valve.AssetId].minForce;
						valve.SAvgForce = pLinkSummaryDic[valve.AssetId].avgForce;
					}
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

				reader.Close();

				stream.Close();

			}
		}
        /// <summary>
        /// Handles one tab-separated report line: the first field selects the record kind and the
        /// later fields are read left to right, each TrimFirstToken stepping past one field.
        /// </summary>
        private void ReadAdditionRptData(string line, Dictionary<string, Pipe> pPipeDict, Dictionary<string, Tank> pTankDict)
        {
            string strLine = line;

            if(string.IsNullOrWhiteSpace(strLine)) return;
            // Returns early when the model has neither tanks nor pipes.
            if (Tanks == null && Pipes == null) return;

            // Used both to ignore blank lines and to pick which branch parses the rest of the
            // line.
            var token = line.GetFirstToken("\t");
            if(string.IsNullOrWhiteSpace(token)) return;
            if(token == "EPS-Leaking") return;

            // Sets a model-level time rounded to two decimals; the later fields on the line are
            // not read.
            if(token == "TimeofCriticalPressure")
            {
                strLine = strLine.TrimFirstToken("\t");
                var rTime = strLine.GetFirstToken("\t").Str2Dbl();
				rTime = Math.Round(rTime, 2);
				OutageMinPressTime = rTime;

            }
            else if (token == "TransportedVolume")
            {
                // Fields after the token: pipe id, volume, direction change count.
                strLine = strLine.TrimFirstToken("\t");

                var id = strLine.GetFirstToken("\t");
				if (string.IsNullOrWhiteSpace(id)) return;
                if(!pPipeDict.ContainsKey(id)) return;

                var pipe = pPipeDict[id];
                if (pipe == null) return;
				// Cleared before the Active check, so an inactive pipe ends with a null volume.
				pipe.Vol = null;
                if(!pipe.Active) return;

                strLine = strLine.TrimFirstToken("\t");
                var vol = strLine.GetFirstToken("\t").Str2Dbl();
                // The volume is kept only for metered pipes, while DirectionChanges below is set
                // for every active pipe.
                if(pipe.Meter) pipe.Vol = vol;

                strLine = strLine.TrimFirstToken("\t");
                pipe.DirectionChanges = strLine.GetFirstToken("\t").Str2Int();
			}
			else if (token == "QuakeAnalysis")
			{
				strLine = strLine.TrimFirstToken("\t");

				var id = strLine.GetFirstToken("\t");
				if(string.IsNullOrWhiteSpace(id)) return;
				if(!pPipeDict.ContainsKey(id)) return;
				var pipe = pPipeDict[id];
				if (pipe == null) return;

				// Three fields after the id are stepped past before the leak value.
				strLine = strLine.TrimFirstToken("\t");
				strLine = strLine.TrimFirstToken("\t");
				strLine = strLine.TrimFirstToken("\t");

				var localSt = strLine.GetFirstToken("\t").Str2Dbl();
				// Negative leak values are raised to zero; the break value after it is stored as
				// read.
				if (localSt < 0) localSt = 0;
				pipe.QuakeLeak = localSt;

				strLine = strLine.TrimFirstToken("\t");
				localSt = strLine.GetFirstToken("\t").Str2Dbl();
				pipe.QuakeBreak = localSt;
			}
			else if (token == "TankQuakeAnalysis")
			{
				strLine = strLine.TrimFirstToken("\t");

				var id = strLine.GetFirstToken("\t");
				if (string.IsNullOrWhiteSpace(id)) return;
				if (!pTankDict.ContainsKey(id)) return;
				var tank = pTankDict[id];
				if (tank == null) return;

				strLine = strLine.TrimFirstToken("\t");
				var tokenOutage = strLine.GetFirstToken("\t");
				// True only when the field is exactly "Out"; any other text, including a missing
				// field, gives false.
				tank.QuakeOut = tokenOutage == "Out";

			}
			else
            {
                // All remaining kinds are tank records with the tank id followed by a numeric
                // value.
                strLine = strLine.TrimFirstToken("\t");

                var id = strLine.GetFirstToken("\t");
                if(string.IsNullOrWhiteSpace(id)) return;
                if(!pTankDict.ContainsKey(id)) return;
                var tank = pTankDict[id];
                if (tank == null) return;

                strLine = strLine.TrimFirstToken("\t");
                var val = strLine.GetFirstToken("\t").Str2Dbl();

                // A kind not listed here reads the id and value but changes nothing.
                switch (token)
                {
                    case "TurnOver":
						val = Math.Round(val, 2);
						tank.Turnover = val;
                        break;
                    case "TotalTank-overflow":
						val = Math.Round(val, 2);
						tank.TotalOFlow = val;
                        break;
                    case "TankSupplyduringOutage":
						// Outage volume keeps three decimals, unlike the two used for the other
						// tank values.
						val = Math.Round(val, 3);
						tank.OutageVol = val;
                        break;
                    case "TankEmptyingStartandEndTime":
						// Here val is the start time; one further field is stepped past before the
						// end time is read.
						strLine = strLine.TrimFirstToken("\t");
						strLine = strLine.TrimFirstToken("\t");
						var rEndTime = strLine.GetFirstToken("\t").Str2Dbl();
						// Start 4.5 and end 10.25 give 5.75; an end before the start gives 0.
						val = rEndTime - val;
						if (val < 0) val = 0;
						val = Math.Round(val, 2);
						tank.OutageEmpty = val;
                        break;
                }
            }
		}
		#endregion
	}
}
