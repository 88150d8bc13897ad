/*
 * Stores the inputs for an earthquake damage run. These are the epicentre X and Y, magnitude,
 * symbol size, rock and soil ratios, and the pipe and tank fragility curves with their group
 * mappings. The grouping field for pipes defaults to material. Two factory methods build new
 * default fragility curves. A helper turns the tank group list into a lookup from group name to
 * curve ID.
 */
using CyneTra.Core.Water;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class EarthquakeInfo
    {
        public double X
        {
            get;
            set;
        }

        public double Y
        {
            get;
            set;
        }

        public double Magnitude
        { 
            get; 
            set; 
        } = 5;

        public double SymSize
        {
            get;
            set;
        } = 50;


        /// <summary>
        /// RockRatio and SoilRatio both start at 0.5. Nothing here keeps their sum at 1.
        /// </summary>
        public double RockRatio
        {
            get;
            set;
        } = 0.5;

        public double SoilRatio
        {
            get;
            set;
        } = 0.5;

        public Curve FragilityCurve
        {
            get;
            set;
        }

        public Curve TankCurve
        {
            get;
            set;
        }

        /// <summary>
        /// FragilityCurves and TankCurves have no initializer and start null.
        /// </summary>
        public List<FragilityCurve> FragilityCurves
        {
            get;
            set;
        }

        public List<FragilityCurve> TankCurves
        {
            get;
            set;
        }

        /// <summary>
        /// 分类字段名称： 材料 管径 埋深 管龄 外壁防腐 管箍 内壁防腐 内壁类型 接头型式，
        /// 默认为材料
        /// </summary>
        public string PipeGroupField
        {
            get;
            set;
        } = "Material";

        /// <summary>
        /// Excluded from JSON by JsonIgnore, so it is not saved and comes back null after
        /// deserialization. It has to be rebuilt after loading.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, string> PipeCurveDictionary
        {
            get;
            set;
        }

        /// <summary>
        /// Builds a new group-to-curve-ID map from TankCurves on every call. A null list gives an
        /// empty map.
        /// </summary>
        public Dictionary<string, string> GetTankCurveDictionary()
        {
            var dict = new Dictionary<string, string>();
            if (this.TankCurves!= null)
            {
                foreach(var fc in this.TankCurves)
                {
                    // Uses the indexer, not Add, so a repeated group keeps the last curve instead
                    // of throwing. A null Group still throws, because Dictionary rejects null
                    // keys.
                    dict[fc.Group] = fc.Curve; 
                }
            }
            return dict;
        }

        /// <summary>
        /// Returns a new pipe curve on every call, so a caller can edit it without affecting later
        /// calls. It has 11 points from x = 0 to 1 in steps of 0.1, with y equal to x, for example
        /// (0.3, 0.3). Its type is Generic.
        /// </summary>
        public Curve GetNewPipeFragilityCurve()
        {
            var crv = new Curve();
            crv.ID = "Pipe Fragility Curve";
            crv.Type = WaterCurveType.Generic;
            crv.Values = new float[11][];
            crv.Values[0] = new float[2];
            crv.Values[0][0] = 0;
            crv.Values[0][1] = 0;

            crv.Values[1] = new float[2];
            crv.Values[1][0] = 0.1f;
            crv.Values[1][1] = 0.1f;
            crv.Values[2] = new float[2];
            crv.Values[2][0] = 0.2f;
            crv.Values[2][1] = 0.2f;

            crv.Values[3] = new float[2];
            crv.Values[3][0] = 0.3f;
            crv.Values[3][1] = 0.3f;
            crv.Values[4] = new float[2];
            crv.Values[4][0] = 0.4f;
            crv.Values[4][1] = 0.4f;

            crv.Values[5] = new float[2];
            crv.Values[5][0] = 0.5f;
            crv.Values[5][1] = 0.5f;
            crv.Values[6] = new float[2];
            crv.Values[6][0] = 0.6f;
            crv.Values[6][1] = 0.6f;

            crv.Values[7] = new float[2];
            crv.Values[7][0] = 0.7f;
            crv.Values[7][1] = 0.7f;
            crv.Values[8] = new float[2];
            crv.Values[8][0] = 0.8f;
            crv.Values[8][1] = 0.8f;

            crv.Values[9] = new float[2];
            crv.Values[9][0] = 0.9f;
            crv.Values[9][1] = 0.9f;
            crv.Values[10] = new float[2];
            crv.Values[10][0] = 1f;
            crv.Values[10][1] = 1f;

            return crv;
        }

        /// <summary>
        /// Returns a new tank curve with 11 points at x = 0 to 1 in steps of 0.1. The y values fall
        /// from 5 at x = 0 to 1.05 at x = 1, for example 2 at x = 0.5. Type is not assigned here.
        /// </summary>
        public Curve GetNewTankFragilityCurve()
        {
            var crv = new Curve();
            crv.ID = "Tank Fragility Curve";
            crv.Values = new float[11][];
            crv.Values[0] = new float[2];
            crv.Values[0][0] = 0;
            crv.Values[0][1] = 5;

            crv.Values[1] = new float[2];
            crv.Values[1][0] = 0.1f;
            crv.Values[1][1] = 4;
            crv.Values[2] = new float[2];
            crv.Values[2][0] = 0.2f;
            crv.Values[2][1] = 3.5f;

            crv.Values[3] = new float[2];
            crv.Values[3][0] = 0.3f;
            crv.Values[3][1] = 3;
            crv.Values[4] = new float[2];
            crv.Values[4][0] = 0.4f;
            crv.Values[4][1] = 2.5f;

            crv.Values[5] = new float[2];
            crv.Values[5][0] = 0.5f;
            crv.Values[5][1] = 2;
            crv.Values[6] = new float[2];
            crv.Values[6][0] = 0.6f;
            crv.Values[6][1] = 1.3f;

            crv.Values[7] = new float[2];
            crv.Values[7][0] = 0.7f;
            crv.Values[7][1] = 1.2f;
            crv.Values[8] = new float[2];
            crv.Values[8][0] = 0.8f;
            crv.Values[8][1] = 1.15f;

            crv.Values[9] = new float[2];
            crv.Values[9][0] = 0.9f;
            crv.Values[9][1] = 1.1f;
            crv.Values[10] = new float[2];
            crv.Values[10][0] = 1f;
            crv.Values[10][1] = 1.05f;

            return crv;
        }
    }
}
