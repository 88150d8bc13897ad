/*
 * Stores a named set of map display options and can save them as JSON. The options cover which
 * result fields to show for nodes, links and subcatchments, label and unit visibility, decimal
 * places, flow arrow size, heat map and symbology names. The constructor fills in the display
 * defaults, and SaveData writes the whole object.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    public class MapDisplayInfo
    {
        public string SavedSelection { get; set; } = "";

        // Basic Info
        public string Name { get; set; }
        public string Comment { get; set; }
        public string Tag { get; set; }


        //*** Display Parameters ***
        public string NodeField { get; set; }
        public string LinkField { get; set; }
        public string SubcatchField { get; set; }
        public bool ShowFlowDirection { get; set; }
        public bool ShowCurrentTimeStepOnly { get; set; }
        public bool ShowNodeLabel { get; set; }
        public bool ShowNodeUnit { get; set; }
        public int NodeDecimalPlaces { get; set; }
        public bool ShowLinkLabel { get; set; }
        public bool ShowLinkUnit { get; set; }
        public int LinkDecimalPlaces { get; set; }
        public bool ShowSubcatchLabel { get; set; }
        public bool ShowSubcatchUnit { get; set; }
        public int SubcatchDecimalPlaces { get; set; }
        public int FlowArrowSize { get; set; }
        public bool DisplayHeatMap { get; set; }
        public string NodeSymbology { get; set; }
        public string LinkSymbology { get; set; }

        public string SubcatchSymbology { get; set; }

        /// <summary>
        /// By default nodes show pressure and links show flow, each with one decimal place. Labels
        /// and units are hidden, only the current time step is shown and arrow size is 6. The
        /// symbology names stay null.
        /// </summary>
        public MapDisplayInfo()
        {
            NodeField = "Pressure";
            LinkField = "Flow";
            SubcatchField = "";
            ShowFlowDirection = false;
            ShowCurrentTimeStepOnly = true;
            ShowNodeLabel = false;
            ShowNodeUnit = false;
            NodeDecimalPlaces = 1;
            ShowLinkLabel = false;
            ShowLinkUnit = false;
            LinkDecimalPlaces = 1;
            ShowSubcatchLabel = false;
            ShowSubcatchUnit = false;
            SubcatchDecimalPlaces = 1;
            FlowArrowSize = 6;
            DisplayHeatMap = false;

        }

        /// <summary>
        /// Serializes every public property with Newtonsoft.Json as indented JSON and overwrites
        /// sFile. Any exception from serializing or writing is caught and reported only as false.
        /// </summary>
        public bool SaveData(string sFile)
        {
            try
            {
                // Serialize the object to a JSON string
                string jsonString = JsonConvert.SerializeObject(this, Formatting.Indented);

                // Save the JSON string to a file
                File.WriteAllText(sFile, jsonString);
            }
            catch (Exception)
            {                
                return false;
            }

            return true;
        }


    }
}
