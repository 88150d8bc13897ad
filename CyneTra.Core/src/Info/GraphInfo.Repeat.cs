/*
 * Describes a graph: the asset and parameter, an optional comparison asset and parameter,
 * scenarios, label fields, surge, SCADA and pump display options, and reference links and points.
 * SaveData writes the whole object to a file as indented JSON.
 */
using CyneTra.Core.Common;

namespace CyneTra.Core.Info
{
    public class GraphInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public string Tag { get; set; }
        public GraphType GraphType { get; set; }
        public int AssetType { get; set; }
        public string AssetId { get; set; }
        public string StartNode { get; set; }
        public string EndNode { get; set; }
        public List<string> AssetList { get; set; }
        public List<MeshObject> MeshList { get; set; }
        public string Parameter { get; set; }
        public int CompareAssetType { get; set; }
        public string CompareAssetId { get; set; }
        public string CompareParameter { get; set; }
        public List<string> Scenarios { get; set; }
        public string NodeLabelFld { get; set; }
        public bool LinkIDLabel { get; set; }
        public string LinkLabelFld { get; set; }
        public bool SurgeRange { get; set; } = true;
        public bool SurgeTank { get; set; } = false;
        public bool DisplayHGL { get; set; }
        public bool ShowSCADAData { get; set; } = false;
        public bool ShowATLive { get; set; } = false;
        public bool ApplySelection { get; set; } = false;
        public bool PumpShowPrefer { get; set; } = false;
        public bool PumpShowAllow { get; set; } = false;
        /// <summary>
        /// Pump speed bounds default to 0.8 and 1.2.
        /// </summary>
        public double PumpMinSpeed { get; set; } = 0.8;
        public double PumpMaxSpeed { get; set; } = 1.2;
        public bool PumpScatterPlot { get; set; } = false;

        /// <summary>
        /// ReferenceLinks starts null, and Points has no initializer, so it also starts null until
        /// a caller sets it.
        /// </summary>
        public List<Link> ReferenceLinks { get; set; } = null;
        public List<CyneTra.Core.Common.Vertix> Points { get; set; }

        public bool SaveData(string sFile)
        {
            try
            {
                // Every public property is serialized, so any new public property is written too.
                string output = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sFile, output);
            }
            catch (System.Exception ex)
            {
                // Any serialization or file write failure gives false and the exception is
                // dropped, so callers learn only success or failure.
                return false;
            }
            return true;
        }
    }
}
