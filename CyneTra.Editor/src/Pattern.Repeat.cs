/*
 * Stores patterns as arrays of multipliers and converts them to and from a flat table of ID,
 * sequence and multiplier rows. GetList flattens each pattern's Values into rows numbered from 0.
 * SaveData does the reverse: it clears the Values of every pattern, then refills them from rows
 * grouped by ID and ordered by Seq. A pattern with no matching rows ends with null Values.
 */
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
	public class Pattern
	{
		public string AssetId { get; set; }

		public string Description { get; set; }

		public string Tag { get; set; }

		public PatternFormat Type { get; set; }

		[Browsable(false)]
		public float[] Values { get; set; }

		[JsonIgnore]
		[Browsable(false)]
		public string Multipliers
		{
			// Joins the values with ", " for display, e.g. {1, 0.5} gives "1, 0.5". Null Values
			// gives an empty string, and the text is left out of JSON since it is derived.
			get
			{
				if (Values == null) return "";
				return string.Join(", ", Values);
			}
		}

		/// <summary>
		/// Values is replaced by a new array one element longer rather than grown in place.
		/// </summary>
		public void AddPoint(float rY)
		{
			if (Values == null) Values = new float[] { rY };
			else Values = Values.Concat(new float[] { rY }).ToArray();
		}

		public void AddPoint(float[] rYs)
		{
			// When Values is null, the given array itself is stored rather than a copy, so later
			// changes to rYs show in the pattern.
			if (Values == null) Values = rYs;
			else Values = Values.Concat(rYs).ToArray();
		}

		/// <summary>
		/// Builds an HOURLY pattern holding 24 copies of the same temperature.
		/// </summary>
		public static Pattern GetConstantTempPattern(string sAssetId, float rTemperature)
		{
			Pattern pData = new Pattern();
			pData.AssetId = sAssetId;
			pData.Type = PatternFormat.HOURLY;
			pData.Values = new float[] { rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature,
			                             rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature, rTemperature };
			return pData;
		}
	}

	public class PatternDataRec
	{
		public string ID { get; set; }
		public int Seq { get; set; }
		public float Multiplier { get; set; }

		public static List<PatternDataRec> GetList(List<Pattern> pList)
		{
			List<PatternDataRec> pRecList = new List<PatternDataRec>();
			if (pList != null)
			{
				foreach (Pattern pPattern in pList)
				{
					AddRec(pRecList, pPattern);
				}
			}

			return pRecList;
		}

		private static void AddRec(List<PatternDataRec> pList, Pattern pPattern)
		{
			// Patterns that are null or have null Values add no rows. Seq restarts at 0 for each
			// pattern, so values {2, 3} become rows (id, 0, 2) and (id, 1, 3).
			if (pPattern == null || pPattern.Values == null) return;
			int index = 0;
			foreach (var item in pPattern.Values)
			{
				pList.Add(new PatternDataRec()
				{
					ID = pPattern.AssetId,
					Seq = index,
					Multiplier = item
				});
				index++;
			}
		}

		public static void SaveData(List<Pattern> pList, List<PatternDataRec> pRecList)
		{
			// With no patterns to fill, nothing is changed, not even cleared.
			if (pList == null || pList.Count < 1) return;

			// Values are cleared first so that a pattern with no rows ends up null instead of
			// keeping old data.
			pList.ForEach(p => p.Values = null);
			if (pRecList == null || pRecList.Count < 1) return;

			// Sorting by ID, then Seq, puts each pattern's rows together in order. Rows that share
			// both ID and Seq all stay, so duplicates become extra values.
			List<PatternDataRec> sortedPointList = pRecList.OrderBy(p => p.ID).ThenBy(p => p.Seq).ToList();
			string sID = "";
			List<float> pItems = new List<float>();

			foreach (var item in sortedPointList)
			{
				// Rows with a blank ID are skipped.
				if (string.IsNullOrWhiteSpace(item.ID)) continue;
				// When the ID changes, the collected values go to the previous pattern, and they
				// are dropped if no pattern has that AssetId. For example, rows A/0, A/1, B/0
				// store two values in A at the switch to B.
				if (!string.IsNullOrEmpty(sID) && sID != item.ID)
				{
					var pPattern = pList.FirstOrDefault(p => p.AssetId == sID);
					if (pPattern != null)
					{
						pPattern.Values = pItems.ToArray();
					}

					pItems = new List<float>();
				}

				pItems.Add((float)item.Multiplier);
				sID = item.ID;
			}

			// The last group has no ID change after it, so it is stored here.
			if (!string.IsNullOrEmpty(sID) && pItems.Count > 0)
			{
				var pPattern = pList.FirstOrDefault(p => p.AssetId == sID);
				if (pPattern != null)
				{
					pPattern.Values = pItems.ToArray();
				}

				pItems = new List<float>();
			}
		}
	}
}
