/*
 * Names a reference to one parameter of one asset for use in rules. GetAssetType converts its
 * asset kind into the shared ConditionAssetType numbering, giving the same results as
 * RuleCondition.
 */
using System;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A simple Rule based Control Variable.
    /// </summary>
    [Serializable]
    public class RuleVariable
    {
        public string Name { get; set; }

        public RuleVariableAssetType DataType { get; set; }

        public string AssetID { get; set; }

        public string Parameter { get; set; }

        /// <summary>
        /// Junction and Node both give the Node code, and Pipe and Link both give the Link code. An
        /// unlisted DataType returns -1, which callers must treat as unknown.
        /// </summary>
        public int GetAssetType()
        {
            int assetType = -1;
            switch(this.DataType)
            {
                case RuleVariableAssetType.Junction:
                    assetType = (int)ConditionAssetType.Node;
                    break;
                case RuleVariableAssetType.Tank:
                    assetType = (int)ConditionAssetType.Tank;
                    break;
                case RuleVariableAssetType.Reservoir:
                    assetType = (int)ConditionAssetType.Reservoir;
                    break;
                case RuleVariableAssetType.Pump:
                    assetType = (int)ConditionAssetType.Pump;
                    break;
                case RuleVariableAssetType.Valve:
                    assetType = (int)ConditionAssetType.Valve;
                    break;
                case RuleVariableAssetType.Pipe:
                    assetType = (int)ConditionAssetType.Link;
                    break;
                case RuleVariableAssetType.Node:
                    assetType = (int)ConditionAssetType.Node;
                    break;
                case RuleVariableAssetType.Link:
                    assetType = (int)ConditionAssetType.Link;
                    break;
            }
            return assetType;
        }
    }
}
