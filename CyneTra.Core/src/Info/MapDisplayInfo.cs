/*
 * Keeps map display options for model results. These cover which node, link and subcatchment
 * fields are labelled, whether labels and units are shown and with how many decimals, flow arrows,
 * a heat map, a saved selection and the paths of symbology files. The constructor sets the
 * defaults, and SaveData writes the whole object to a file as indented JSON.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Info
{
    public class MapDisplayInfo //only save/load specific attributes
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public string Tag { get; set; }

        public string NodeField { get; set; } //"Pressure"
        public string LinkField { get; set; } //"Flow"
        public string SubcatchField { get; set; }
        public bool ShowFlowDirection { get; set; }
        public bool ShowCurrentTimeStepOnly { get; set; }
        //for nodes
        public bool ShowNodeLabel { get; set; }
        public bool ShowNodeUnit { get; set; }
        public int NodeDecimalPlaces { get; set; }
        //for links
        public bool ShowLinkLabel { get; set; }
        public bool ShowLinkUnit { get; set; }
        public int LinkDecimalPlaces { get; set; }
        //for subcatchments
        public bool ShowSubcatchLabel { get; set; }
        public bool ShowSubcatchUnit { get; set; }
        public int SubcatchDecimalPlaces { get; set; }
        public int FlowArrowSize { get; set; } //how arrow display
        public bool DisplayHeatMap { get; set; } //display focus result in heat-map

        //predefined selection set in <SelectionID1, SelectionID2, ..> form
        public string SavedSelection { get; set; } = "";

        //associated files (currently not asked by user)
        public string NodeSymbology { get; set; }
        public string LinkSymbology { get; set; }
        public string SubcatchSymbology { get; set; }

        /// <summary>
        /// Name, Comment, Tag and the three symbology paths are not set here and stay null.
        /// SubcatchField starts empty, so no subcatchment field is preselected.
        /// </summary>
        public MapDisplayInfo()
        {
            NodeField = "Pressure";
            LinkField = "Flow";
            SubcatchField = "";
            ShowFlowDirection = false;
            ShowCurrentTimeStepOnly = true;
            //for nodes
            ShowNodeLabel = false;
            ShowNodeUnit = false;
            NodeDecimalPlaces = 1;
            //for links
            ShowLinkLabel = false;
            ShowLinkUnit = false;
            LinkDecimalPlaces = 1;
            //for subcatchments
            ShowSubcatchLabel = false;
            ShowSubcatchUnit = false;
            SubcatchDecimalPlaces = 1;
            FlowArrowSize = 6;
            DisplayHeatMap = false; //for Isolation
        }

        //Save to json file
        public bool SaveData(string sFile)
        {
            try
            {
                // Newtonsoft serializes every public property, including null ones, and
                // WriteAllText replaces any existing file.
                string sJson = JsonConvert.SerializeObject(this, Formatting.Indented);
                File.WriteAllText(sFile, sJson);
            }
            catch (Exception)
            {
                // Any failure, such as a bad path, a null path or denied access, is reported only
                // as false, with the exception discarded.
                return false;
            }
            return true;
        }
    }
}
