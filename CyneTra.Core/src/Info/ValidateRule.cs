/*
 * Defines a selectable validation rule and two factories that build the default rule sets for the
 * water model and for the SWMM model. A rule carries a string code, a short message, a longer
 * description and an Error or Warning severity. Each factory builds a fresh list on every call, so
 * callers can toggle Selected on their copy without affecting later calls. Every seeded rule
 * starts selected, and only Selected is left editable for attribute-driven editors, since the
 * other properties carry ReadOnly(true).
 */
using System.Collections.Generic;
using System.ComponentModel;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class ValidateRule
    {
        /// <summary>
        /// Code is kept as a string rather than a number, so codes such as "03", "10a" and "203a"
        /// stay distinct from "3", "10" and "203".
        /// </summary>
        [ReadOnly(true)]
        public string Code { get; set; }
        /// <summary>
        /// Selected is the only property without ReadOnly(true), so it is the one a bound editor
        /// lets the user change to turn a rule on or off.
        /// </summary>
        public bool Selected { get; set; }
        [ReadOnly(true)]
        public WarningType MessageType { get; set; }
        [ReadOnly(true)]
        public string Message { get; set; }
        [ReadOnly(true)]
        public string Description { get; set; }
        /// <summary>
        /// The defaults make a rule selected and of Error severity, and seed entries pass the extra
        /// arguments only when they differ. The parameter order is code, message, description, so
        /// swapping the two strings would show the long text as the message.
        /// </summary>
        public ValidateRule(string sCode, string sMsg, string sDescipt, bool bSelected = true, WarningType nType = WarningType.Error) {
            this.Code = sCode;
            this.Selected = bSelected;
            this.MessageType = nType;
            this.Message = sMsg;
            this.Description = sDescipt;
        }
        /// <summary>
        /// Returns the eight water-model rules, all built with the constructor defaults, so each is
        /// selected and of Error severity.
        /// </summary>
        public static List<ValidateRule> GetWaterValidationSeeds()
        {
            List<ValidateRule> lstSeeds = new List<ValidateRule>();
            lstSeeds.Add(new ValidateRule("203", "Undefined from/to node for pipe", "From/to node of a pipe is empty or could not be found."));
            // "203a" compares distance against a connectivity buffer, while "203" covers a node
            // that is empty or missing. By their descriptions, a node that cannot be found falls
            // under both codes.
            lstSeeds.Add(new ValidateRule("203a", "Nodes not spatially connected for pipe", "From/to node of a pipe is far away (distance > connectivity buffer) or could not be found."));
            lstSeeds.Add(new ValidateRule("205", "Undefined time pattern found in junction", "The ID of a time pattern could not be found."));
            lstSeeds.Add(new ValidateRule("206", "Undefined curve for pump", "The pump curve ID is empty or the ID of a curve could not be found."));
            lstSeeds.Add(new ValidateRule("208", "Reference was made to an undefined node in control", "Reference was made to an undefined node in a simple control statement."));
            lstSeeds.Add(new ValidateRule("210", "Reference was made to an undefined link in control", "Reference was made to an undefined link in a simple control statement."));
            lstSeeds.Add(new ValidateRule("219", "Illegally connected to a reservoir or tank for valve", "A valve is illegally connected to a reservoir or tank. A PRV, PSV or FCV cannot be directly connected to a reservoir or tank.Use a length of pipe to separate the two."));
            lstSeeds.Add(new ValidateRule("233", "Unconnected node", "Unconnected junction, tank or reservoir."));
            return lstSeeds;
        }
        /// <summary>
        /// Returns the SWMM rule set in two groups: three-digit codes first, then nine shorter
        /// codes starting at "03". Entries that pass WarningType.Warning are warnings, and the rest
        /// fall back to Error.
        /// </summary>
        public static List<ValidateRule> GetSWMMValidationSeeds()
        {
            List<ValidateRule> lstSeeds = new List<ValidateRule>();
            lstSeeds.Add(new ValidateRule("108", "Ambiguous outlet ID name for Subcatchment", "The ID of the element identified as the outlet of a subcatchment belongs to both a node and a subcatchment."));
            lstSeeds.Add(new ValidateRule("109", "Invalid parameter values for Aquifer", "The properties entered for an aquifer object were either invalid numbers or were inconsistent with one another(e.g., the soil field capacity was higher than the porosity)."));
            lstSeeds.Add(new ValidateRule("110", "Ground elevation is below water table for Subcatchment", "The ground elevation assigned to a subcatchment’s groundwater parameters cannot be below the initial water table elevation of the aquifer object used by the subcatchment."));
            lstSeeds.Add(new ValidateRule("111", "Invalid length for Conduit", "Conduits cannot have zero or negative lengths."));
            // Passing true as bSelected restates the default. It is given only so that nType can
            // be reached positionally.
            lstSeeds.Add(new ValidateRule("112", "Elevation drop exceeds length for Conduit", "The elevation drop across the ends of a conduit cannot be greater than the conduit's length. Check for errors in the length and in both the invert elevations and offsets at the conduit's upstream and downstream nodes.", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("113", "Invalid roughness for Conduit", "Conduits cannot have zero or negative roughness values."));
            lstSeeds.Add(new ValidateRule("114", "Invalid number of barrels for Conduit", "Conduits must consist of one or more barrels."));
            // An empty description is allowed; here and for several later codes, only the message
            // carries text.
            lstSeeds.Add(new ValidateRule("115", "Adverse slope for Conduit", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("117", "No cross-section defined for Link", "Cross-section geometry was never defined for the specified link."));
            lstSeeds.Add(new ValidateRule("119", "Invalid cross-section for Link", "Either an invalid shape or invalid set of dimensions was specified for a link's crosssection."));
            lstSeeds.Add(new ValidateRule("121", "Missing or invalid pump curve assigned to Pump", "Either no pump curve or an invalid type of curve was specified for a pump."));
            lstSeeds.Add(new ValidateRule("122", "Startup depth not higher than shutoff depth for Pump", "Automatic startup for a pump always occurs at a wet well water level that is higher than its automatic shutoff level."));
            lstSeeds.Add(new ValidateRule("133", "Node has more than one outlet link.", "Under Steady and Kinematic Wave flow routing, a junction node can have only a single outlet link.", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("135", "Divider does not have two outlet links.", "Flow divider nodes must have two outlet links connected to them.", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("138", "Node has initial depth greater than maximum depth.", "", true, WarningType.Warning));
            // WarningType.Error equals the default, so this entry behaves the same as one that
            // leaves the argument out.
            lstSeeds.Add(new ValidateRule("141", "Outfall has more than 1 inlet link or an outlet link.", "An outfall node is only permitted to have one link attached to it.", true, WarningType.Error));
            // Supplying only bSelected leaves the severity at its Error default. The same holds
            // for codes 155 through 231 and for 402 and 403.
            lstSeeds.Add(new ValidateRule("144", "Drainage system has no acceptable outlet nodes.", "Under Dynamic Wave flow routing, there must be at least one node designated as an outfall.", true));
            lstSeeds.Add(new ValidateRule("155", "Invalid sewer area for RDII at Node", "The sewer area contributing RDII inflow to a node cannot be a negative number.", true));
            lstSeeds.Add(new ValidateRule("156", "Ambiguous station ID for Rain Gage", "If two Rain Gages use files for their data sources and have the same Station IDs then they must also use the same data files. ", true));
            lstSeeds.Add(new ValidateRule("187", "LID area exceeds total area for Subcatchment", "The area of the LID controls placed within the subcatchment is greater than that of the subcatchment itself.", true));
            lstSeeds.Add(new ValidateRule("188", "LID capture area exceeds total impervious area for Subcatchment", "The amount of impervious area assigned to be treated by LID controls in the subcatchment exceeds the total amount of impervious area available.", true));
            lstSeeds.Add(new ValidateRule("191", "Simulation start date comes after ending date.", "", true));
            lstSeeds.Add(new ValidateRule("193", "Report start date comes after ending date.", "", true));
            lstSeeds.Add(new ValidateRule("195", "Reporting time step is less than routing time step.", "", true));
            lstSeeds.Add(new ValidateRule("223", "Transect has too few stations", "A transect for an irregular cross-section must have at least 2 stations.", true));
            lstSeeds.Add(new ValidateRule("225", "Transect has too many stations.", "A transect cannot have more than 1500 stations defined for it.", true));
            lstSeeds.Add(new ValidateRule("227", "Transect has no Manning's N.", "No Manning’s N was specified for a transect.", true));
            lstSeeds.Add(new ValidateRule("229", "Transect has invalid overbank locations.", "The distance values specified for either the left or right overbank locations of a transect do not match any of the distances listed for the transect's stations.", true));
            lstSeeds.Add(new ValidateRule("231", "Transect has no depth.", "All of the stations for a transect were assigned the same elevation.", true));
            // Codes 400 to 409 mix severities: 400, 401 and 408 are warnings, while 402, 403, 407
            // and 409 are errors.
            lstSeeds.Add(new ValidateRule("400", "Maximum depth value is missing for Node", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("401", "Invert elevation value is missing for Node", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("402", "Height value is missing for Weir", ""));
            lstSeeds.Add(new ValidateRule("403", "Width value is missing for Weir", ""));
            lstSeeds.Add(new ValidateRule("407", "Assigned transect ID for Conduit is invalid.", "", true, WarningType.Error));
            lstSeeds.Add(new ValidateRule("408", "Depth of Conduit is greater than maximum depth of connected junction.", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("409", "Pattern ID assigned to Junction is invalid.", "", true, WarningType.Error));

            // The short-code group is mostly warnings; only "15" and "16" keep the Error default.
            lstSeeds.Add(new ValidateRule("03", "negative offset ignored for Link", "The link’s stipulated offset was below the connecting node's invert so its actual offset was set to 0.", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("04", "Minimum elevation drop used for Conduit", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("05", "minimum slope used for Conduit", "The conduit's computed slope was below the user-specified Minimum Conduit Slope so the latter value was used instead.", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("10a", "crest elevation is below downstream invert for regulator Link", "For Kinematic Wave or Steady Flow routing, the height of the opening on an orifice, weir, or outlet at a storage node is below the invert elevation of its downstream node.Users should check to see if the regulator's offset height or the downstream node's invert elevation is in error.", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("12", "Node has inflow conduit flow area greater than outflow conduit flow area.", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("13", "Node has outlet conduit invert elevation higher than inlet conduit invert elevation.", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("14", "Subcatchment and its assigned outlet junction both have RDII inflow.", "", true, WarningType.Warning));
            lstSeeds.Add(new ValidateRule("15", "Undefined from/to node for conduit", "From/to node of a conduit is empty or could not be found."));
            // Message text alone does not identify a rule, because this entry shares "Unconnected
            // node" with water rule "233" while its Code and Description differ.
            lstSeeds.Add(new ValidateRule("16", "Unconnected node", "Unconnected junction, outfall, divider or storage."));

            return lstSeeds;
        }
    }
}
