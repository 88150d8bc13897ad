/*
 * Holds the THEN part of a rule: the target link, a status and a setting string. GetAssetType
 * translates the link kind into the shared ConditionAssetType numbering, stored as an int.
 */
using System;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// A simple Rule based Control Action.
    /// </summary>
    [Serializable]
    public class RuleAction
    {
        /*
         * 
            IF PRESSURE JUNC 15 ABOVE 40
            THEN PIPE 330 OPEN 

         */

        public RuleActionLinkType LinkType { get; set; }
        public string LinkID { get; set; }
        public RuleActionStatus Status { get; set; }
        /// <summary>
        /// Kept as text; nothing in this class parses it.
        /// </summary>
        public string Setting { get; set; }

        /// <summary>
        /// Pipe and Link both map to the Link code. Any LinkType outside the four listed cases
        /// returns -1.
        /// </summary>
        public int GetAssetType()
        {
            int assetType = -1;
            switch(this.LinkType)
            {
                case RuleActionLinkType.Pump:
                    assetType = (int)ConditionAssetType.Pump;
                    break;
                case RuleActionLinkType.Valve:
                    assetType = (int)ConditionAssetType.Valve;
                    break;
                case RuleActionLinkType.Pipe:
                    assetType = (int)ConditionAssetType.Link;
                    break;
                case RuleActionLinkType.Link:
                    assetType = (int)ConditionAssetType.Link;
                    break;
            }
            return assetType;
        }
    }
}
