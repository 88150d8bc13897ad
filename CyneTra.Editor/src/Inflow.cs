/*
 * Models all external inflows to a node: Inflow bundles direct time-series inflows, dry weather
 * flows and an RDII definition. InflowEditor opens no form itself; it wraps the Inflow in an
 * EditorCmdInfo and hands it to the EditorCallback singleton, taking the command's DataObject back
 * only when the call reports success. CombineInflow merges a second Inflow into this one by
 * summing the baselines of matching entries, and InflowRec pairs an asset ID with an Inflow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
    public class InflowEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            var inflow = value as Inflow;
            if (service != null)
            {
                // When a service is present, a null value is replaced by an empty Inflow, so the
                // grid gets a non-null object back even if the command fails.
                if (inflow == null)
                {
                    inflow = new Inflow();
                }

                // The command carries the same instance the grid holds; no copy is made before the
                // callback.
                var cmd = new EditorCmdInfo { EditorCmdType = EditorCmdType.Inflow, DataObject = inflow };
                if (EditorCallback.GetInstance().InvokeEditorCmd(cmd))
                {
                    // The explicit cast throws if the callback leaves a non-Inflow object in
                    // DataObject.
                    inflow = (Inflow)cmd.DataObject;
                }
            }
            return inflow;
        }
    }

    [Editor(typeof(InflowEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class Inflow
    {
        public List<InflowItem>? Inflows { get; set; }

        public List<DWF>? DWFs { get; set; }

        public RDII? RDII { get; set; }
 
        /// <summary>
        /// A non-empty inflow or DWF list, or an RDII with a positive sewershed area or a UH group,
        /// gives "Yes"; otherwise the empty string leaves the grid cell blank.
        /// </summary>
        public override string ToString()
        {
            if (Inflows != null && Inflows.Count > 0)
                return "Yes";
            else if (DWFs != null && DWFs.Count > 0)
                return "Yes";
            else if (this.RDII != null && (this.RDII.SewerArea > 0 || !string.IsNullOrEmpty(this.RDII.UHgroup)))
                    return "Yes";

            return string.Empty;
        }

        /// <summary>
        /// pInflow must not be null: a null serializes to JSON null, deserializes back to null, and
        /// the member access that follows then throws.
        /// </summary>
        public void CombineInflow(Inflow pInflow)
        {
            // Working on a JSON copy means the lists and items taken over from pInflow are never
            // shared with it.
            var inf = JsonConvert.DeserializeObject<Inflow>(JsonConvert.SerializeObject(pInflow));

            if (inf.Inflows != null && inf.Inflows.Count > 0)
            {
                if (this.Inflows == null)
                {
                    this.Inflows = inf.Inflows;
                }
                else
                {
                    // This list is concatenated first, so each group's first item comes from this
                    // Inflow and its Sfactor, Mfactor and Descript win. Example: this has FLOW/T1
                    // with Base 2 and Sfactor 1, and the other has FLOW/T1 with Base 3 and Sfactor
                    // 2; the result holds one FLOW/T1 item with Base 5 and Sfactor 1. Duplicates
                    // already inside one list collapse as well, and groups keep the order in which
                    // their key first appears.
                    var list = this.Inflows.Concat(inf.Inflows)
                                     .GroupBy(i => new
                                     {
                                         i.Pollut,
                                         i.Pat,
                                         i.Tseries,
                                         i.Type
                                     })
                                     .Select(g => new InflowItem
                                     {
                                         Pollut = g.Key.Pollut,
                                         Pat = g.Key.Pat,
                                         Tseries = g.Key.Tseries,
                                         Type = g.Key.Type,
                                         Base = g.Sum(x => x.Base),
                                         Sfactor = g.First().Sfactor,
                                         Mfactor = g.First().Mfactor,
                                         Descript = g.First().Descript
                                     }).ToList();
                    this.Inflows = list;
                }
            }

            if (inf.DWFs != null && inf.DWFs.Count > 0)
            {
                if (this.DWFs == null)
                {
                    this.DWFs = inf.DWFs;
                }
                else
                {
                    // Same merge for dry weather flow, keyed on the constituent and all four
                    // patterns: averages add up and the first description is kept.
                    var list = this.DWFs.Concat(inf.DWFs)
                                     .GroupBy(d => new
                                     {
                                         d.Pollut,
                                         d.Pat1,
                                         d.Pat2,
                                         d.Pat3,
                                         d.Pat4
                                     })
                                     .Select(g => new DWF
                                     {
                                         Pollut = g.Key.Pollut,
                                         Pat1 = g.Key.Pat1,
                                         Pat2 = g.Key.Pat2,
                                         Pat3 = g.Key.Pat3,
                                         Pat4 = g.Key.Pat4,
                                         Base = g.Sum(x => x.Base),
                                         Descript = g.First().Descript
                                     }).ToList();
                    this.DWFs = list;
                }
            }

            // An incoming RDII counts only when its area is positive. When both sides have one,
            // the areas add (10 + 5 = 15) while this side's UH group and description are kept.
            if (inf.RDII != null && inf.RDII.SewerArea > 0)
            {
                if (this.RDII == null)
                {
                    this.RDII = inf.RDII;
                }
                else
                {
                    this.RDII.SewerArea += inf.RDII.SewerArea;
                }
            }
        }
    }

    public class InflowRec
    {
        /// <summary>
        /// ReadOnly stops the asset ID from being edited in the grid.
        /// </summary>
        [ReadOnly(true)]
        [DisplayName("Asset ID")]
        public string AssetId { get; set; }
        public Inflow Inflows { get; set; }

        public InflowRec()
        { }

        public InflowRec(string sID)
        {
            AssetId = sID;
        }
        public InflowRec(string sID, Inflow pInflow)
        {
            AssetId = sID;
            Inflows = pInflow;
        }
    }

    public class InflowItem
    {
        [DisplayName("Description")]
        public string? Descript { get; set; }

        /// <summary>
        /// The defaults describe a flow inflow: constituent "FLOW", scale factor 1, concentration
        /// type and units factor 1.
        /// </summary>
        [DisplayName("Constituent")]
        public string Pollut { get; set; } = "FLOW";

        [DisplayName("Time Series")]
        public string? Tseries { get; set; }

        [DisplayName("Scale Factor")]
        public double Sfactor { get; set; } = 1.0d;

        [DisplayName("Baseline")]
        public double Base { get; set; }

        [DisplayName("Baseline Pattern")]
        public string? Pat { get; set; }

        [DisplayName("Pollutant Type")]
        public InflowPollutType Type { get; set; } = InflowPollutType.CONCEN;

        [DisplayName("Pollutant Units Factor")]
        public double Mfactor { get; set; } = 1.0d;
    }

    public class DWF
    {
        [DisplayName("Description")]
        public string? Descript { get; set; }

        [DisplayName("Constituent")]
        public string Pollut { get; set; } = "FLOW";

        /// <summary>
        /// Base appears as "Average" in the grid, and CombineInflow sums it across matching DWF
        /// entries.
        /// </summary>
        [DisplayName("Average")]
        public double Base { get; set; }

        [DisplayName("Pattern 1")]
        public string? Pat1 { get; set; }

        [DisplayName("Pattern 2")]
        public string? Pat2 { get; set; }

        [DisplayName("Pattern 3")]
        public string? Pat3 { get; set; }

        [DisplayName("Pattern 4")]
        public string? Pat4 { get; set; }
}

    public class RDII
    {
        [DisplayName("Description")]
        public string? Descript { get; set; }

        [DisplayName("UH Group")]
        public string? UHgroup { get; set; }

        [DisplayName("Sewershed Area (ac or ha)")]
        public double SewerArea { get; set; }
   }
}
