using CyneTra.Core.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Settings for one graph. SaveData writes the whole object as JSON, and workspaces embed it,
    /// so renaming a property changes the saved format.
    /// </summary>
    public class GraphInfo
    {
        public string Name { get; set; }
        public string Comment { get; set; }
        public string Tag { get; set; }
        public GraphType GraphType { get; set; }
        public int AssetType { get; set; }      // the AssetID below can be NodeId or LinkId
        public string AssetId { get; set; }

        public string StartNode { get; set; }      // for ScenarioCompare only
        public string EndNode { get; set; }      // for ScenarioCompare only

        // the asset list here can be NodeIds or LinkIds
        // if here is any asset in the list, only display the series of assets in the list
        // otherwise, just by display the select asset, “Here, the assets** can be Links or Nodes. 
        // If the list of the select nodes (if asset type is Nodes) or the selected links ( if asset type is Links), 
        // only display the node parameters of the select links or select links . 
        // Otherwise only display the node parameter of the select nodes.**” 
        public List<string> AssetList { get; set; }

        // For Mesh Profile
        public List<MeshObject> MeshList { get; set; }

        public string Parameter {get;set;}

        public int CompareAssetType { get; set; }   // this AssetId can be Node Id or Link ID
        public string CompareAssetId { get; set; }
        public string CompareParameter { get; set; }

        public bool CompareScenario { get; set; } = false;
        public List<string> Scenarios { get; set; }    // the selected scenarios (ids) 


        public bool SurgeRange { get; set; } = true;    // true->Range, false->Envelope
        public bool WorstCase { get; set; } = false;


        public bool SurgeTank { get; set; } = false;


        public bool ShowSCADAData { get; set; } = false;    // show SCADA or history data
        public bool ShowATLive { get; set; } = false;       // show realtime data

        public bool ApplySelection { get; set; } = false;

        public bool PumpShowPrefer { get; set; } = false;
        public bool PumpShowAllow { get; set; } = false;
        public double PumpMinSpeed { get; set; } = 0.8;
        public double PumpMaxSpeed { get; set; } = 1.2;
        public bool PumpScatterPlot { get; set; } = false;

        public string NodeLabelFld { get; set; }

        public bool LinkIDLabel { get; set; }
        public string LinkLabelFld { get; set; }

        public bool DisplayHGL { get; set; } // for Profile
        public int? TimeStep { get; set; }
        public List<CyneTra.Core.Common.Vertix> Points { get; set; }  // Start, Intermediate and End Points. (Point1/Node1, Point2/Node2------, Point/Node n)

        /// <summary>
        /// Null by default, not an empty list.
        /// </summary>
        public List<Link> ReferenceLinks { get; set; } = null;

        public GraphOptionInfo Options { get; set; }
        public string ChartLayout { get; set; }

        /// <summary>
        /// Writes indented JSON and replaces sFile. Any exception gives false, so callers learn
        /// only that the save failed, not why.
        /// </summary>
        public bool SaveData(string sFile)
        {
            try
            {
                string output = JsonConvert.SerializeObject(this, Formatting.Indented);
                File.WriteAllText(sFile, output);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Axis and display options for a graph. A nullable member means the option is not set.
    /// ApplyMissingDefaults fills only those, so a value saved with the graph wins over project
    /// defaults.
    /// </summary>
    public class GraphOptionInfo
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Interval { get; set; }

        public double MinX { get; set; }
        public double MaxX { get; set; }

        public bool? AbsoluteValues { get; set; }
        public GraphLegendLabelField? LegendLabelField { get; set; }
        public TimeLabelOption? TimeLabel { get; set; }
        public bool? SnapScadaToOutputRange { get; set; }
        public bool? ShowProfileGround { get; set; }
        public string ElevationLayer { get; set; }
        public bool? ShowProfileHglWaterDepth { get; set; }
        public bool? ShowProfileDualDrainage { get; set; }
        public bool? ShowProfileSurfaceWater { get; set; }

        public bool? ShowProfileDefects { get; set; }

        public bool? LabelProfileDefects { get; set; }

        public string BuildingLayer { get; set; }
        public double? BuildingHeight { get; set; }

        public bool? ShowProfile1D { get; set; }

        public static GraphOptionInfo FromSavedOrDefaults(GraphOptionInfo saved, AssetRegInfo projectDefaults)
        {
            // Works on a copy, so filling defaults never changes the caller's saved options. With
            // nothing saved, every option starts unset.
            var options = saved?.Copy() ?? new GraphOptionInfo();
            options.ApplyMissingDefaults(projectDefaults);
            return options;
        }

        public void ApplyMissingDefaults(AssetRegInfo defaults)
        {
            // These three fall back to false whatever the project defaults are. They are set
            // before the null check, so they are filled even without defaults.
            AbsoluteValues ??= false;
            ShowProfileDefects ??= false;
            LabelProfileDefects ??= false;

            // Without project defaults the remaining options stay null.
            if (defaults == null) return;

            // ??= assigns only when the value is null. Example: ShowProfileGround saved as false
            // stays false even if the project default is true.
            LegendLabelField ??= defaults.GraphLegendLabelField;
            TimeLabel ??= defaults.GraphTimeLabel;
            SnapScadaToOutputRange ??= defaults.GraphSnapSCADA;
            ShowProfileGround ??= defaults.ShowProfileGround;
            ElevationLayer ??= defaults.ElevationLayer;
            ShowProfileHglWaterDepth ??= defaults.ShowProfileHGLWaterDepth;
            ShowProfileDualDrainage ??= defaults.ShowProfileDualDrainage;
            ShowProfileSurfaceWater ??= defaults.ShowProfileSurfaceWater;
            BuildingLayer ??= defaults.BuildingLayer;
            BuildingHeight ??= defaults.BuildingHeight;
            ShowProfile1D ??= defaults.ShowProfile1D;
        }

        /// <summary>
        /// A new option property must be added here too, or Copy drops it and FromSavedOrDefaults
        /// replaces it with the project default.
        /// </summary>
        public GraphOptionInfo Copy() =>
            new GraphOptionInfo
            {
                Min = Min,
                Max = Max,
                Interval = Interval,
                MinX = MinX,
                MaxX = MaxX,
                AbsoluteValues = AbsoluteValues,
                LegendLabelField = LegendLabelField,
                TimeLabel = TimeLabel,
                SnapScadaToOutputRange = SnapScadaToOutputRange,
                ShowProfileGround = ShowProfileGround,
                ElevationLayer = ElevationLayer,
                ShowProfileHglWaterDepth = ShowProfileHglWaterDepth,
                ShowProfileDualDrainage = ShowProfileDualDrainage,
                ShowProfileSurfaceWater = ShowProfileSurfaceWater,
                ShowProfileDefects = ShowProfileDefects,
                LabelProfileDefects = LabelProfileDefects,
                BuildingLayer = BuildingLayer,
                BuildingHeight = BuildingHeight,
                ShowProfile1D = ShowProfile1D
            };
    }
}
