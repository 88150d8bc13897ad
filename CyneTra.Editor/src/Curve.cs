/*
 * Stores a named curve as an array of [x, y] float pairs and can hold an optional list of storage
 * polygon points. CurveData builds a read-only display string from the pairs and is excluded from
 * JSON serialization. AddPoint appends pairs, and SortPoints reorders them by x.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
    public class Curve
    {
        public string AssetId { get; set; }

        public string Description { get; set; }

        public string Tag { get; set; }

        public CurveType Type { get; set; }

        public PumpCurveType PumpType { get; set; }

        [Browsable(false)]
        public float [][] Values { get; set; }

        /// <summary>
        /// Builds the string by joining the points. For example, {{1,2},{3,4}} gives "(1, 2), (3,
        /// 4)". A null Values gives an empty string. Each inner array must have at least two
        /// elements, and the numbers use the current culture's format.
        /// </summary>
        [JsonIgnore]
        public string CurveData
        {
            get
            {
                string strData = "";
                if (Values != null)
                {

                    for (int i = 0; i < Values.Length; i++)
                    {
                        string sData = "(" + Values[i][0].ToString() + ", " + Values[i][1].ToString() + ")";
                        if (string.IsNullOrEmpty(strData))
                            strData = sData;
                        else
                            strData = strData + ", " + sData;
                    }
                }


                return strData;
            }

        }

        /// <summary>
        /// Each call builds a new array one element longer, so adding n points one at a time costs
        /// O(n²) copying.
        /// </summary>
        public void AddPoint(float rX, float rY)
        {
            if (Values == null)
                Values = new float[][] { new float[] { rX, rY } };
            else
                Values = Values.Concat(new float[][] { new float[] { rX, rY } }).ToArray();
        }

        /// <summary>
        /// OrderBy is a stable sort, so points with equal x keep their insertion order.
        /// </summary>
        public void SortPoints()
        {
            if (Values == null || Values.Length == 0)
                return;

            Values = Values.OrderBy(p => p[0]).ToArray();
        }

        [Browsable(false)]
        public List<StoragePoint> ? Polygon { get; set; } = null;
    }

    public class StoragePoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public StoragePoint(double x, double y) 
        { 
            X = x; 
            Y = y;
        }
    }
}
