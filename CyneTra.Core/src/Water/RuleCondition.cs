/*
 * Holds the IF part of a rule: an asset kind and ID, a parameter, a comparison operator and a
 * value to compare against. GetAssetType maps the asset kind onto the shared ConditionAssetType
 * numbering as an int.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A simple Rule based Control Condition.
    /// </summary>
    [Serializable]
    public class RuleCondition
    {
        /*
         * 
            IF PRESSURE JUNC 15 > 40
            THEN PIPE 330 OPEN 
         */

        public RuleConditionAssetType DataType { get; set; }
        public string AssetID { get; set; }

        public string Parameter { get; set; }

        public CompareFieldOperation Relation { get; set; }

        /// <summary>
        /// Typed as object, so callers must check or convert it before comparing.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Junction and Node both map to the Node code, and Pipe and Link both map to the Link
        /// code. Tank, Reservoir, Pump and Valve keep their own codes, and any other DataType
        /// returns -1.
        /// </summary>
        public int GetAssetType()
        {
            int assetType = -1;
            switch(this.DataType)
            {
                case RuleConditionAssetType.Junction:
                    assetType = (int)ConditionAssetType.Node;
                    break;
                case RuleConditionAssetType.Tank:
                    assetType = (int)ConditionAssetType.Tank;
                    break;
                case RuleConditionAssetType.Reservoir:
                    assetType = (int)ConditionAssetType.Reservoir;
                    break;
                case RuleConditionAssetType.Pump:
                    assetType = (int)ConditionAssetType.Pump;
                    break;
                case RuleConditionAssetType.Valve:
                    assetType = (int)ConditionAssetType.Valve;
                    break;
                case RuleConditionAssetType.Pipe:
                    assetType = (int)ConditionAssetType.Link;
                    break;
                case RuleConditionAssetType.Node:
                    assetType = (int)ConditionAssetType.Node;
                    break;
                case RuleConditionAssetType.Link:
                    assetType = (int)ConditionAssetType.Link;
                    break;
            }
            return assetType;
        }
    }
}
