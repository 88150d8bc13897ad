/*
 * Init checks that the SWMM model info has conduits and fills the datasource list. Choosing a
 * datasource fills both field lists with the same names. Calculate reads each row's ID and
 * population and keeps only active model junctions with a positive population. The totals from
 * JunctionPopulation.AggregatUpstreamPopulation are then looked up by each active conduit's
 * from-node ID. The Feature layer / Table option decides where names are listed and where they are
 * looked up, both when fields load and when rows are read.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Population coverage calculator: reads the population of each junction from a layer or
    /// table, carries it downstream through the network, and sets each active conduit's
    /// PopCoverage to the population draining to its upstream node.
    /// </summary>
    public partial class frmPopCoverageCalculator : Form
    {
        public frmPopCoverageCalculator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, with the option and lists left unset, when the model info is missing or
        /// has no conduits.
        /// </summary>
        public bool Init()
        {
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
            {
                ServiceModule.ShowMsg("Conduit digital twin data is empty.");
                return false;
            }

            // CheckedChanged fires only when the value actually changes, so the direct call below
            // still fills the list when the option was already checked.
            optFeatureLayer.Checked = true;
            ResetDatasourceCombox();
            return true;
        }

        private void ResetDatasourceCombox()
        {
            // Layer names when the feature layer option is on, otherwise standalone table names; a
            // null list leaves the combo empty.
            var pNames = optFeatureLayer.Checked ? LayerWrapper.GetLayerList() : LayerWrapper.GetTableList();
            cmbTable.Items.Clear();
            cmbTable.Text = "";
            if (pNames == null) return;
            foreach (string s in pNames)
                cmbTable.Items.Add(s);
        }

        private async Task ResetFieldsCombo()
        {
            string sLayer = cmbTable.Text;
            // Both field lists are cleared before any early return, so fields from a previous
            // datasource never remain after an empty or unmatched choice.
            cmbIDField.Items.Clear();
            cmbPopulationFld.Items.Clear();
            if (string.IsNullOrEmpty(sLayer)) return;

            string[] sFields = null;
            if (optFeatureLayer.Checked)
            {
                // Layers are found by name, including nested layers, and the first feature layer
                // wins; a name that matches nothing leaves both field lists empty.
                var layer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
                if (layer != null) sFields = await LayerWrapper.GetGISFieldArray(layer);
            }
            else
            {
                var table = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (table != null) sFields = await LayerWrapper.GetGISFieldArray(table);
            }

            if (sFields == null) return;
            foreach (string s in sFields)
            {
                cmbIDField.Items.Add(s);
                cmbPopulationFld.Items.Add(s);
            }
        }

        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e) => ResetDatasourceCombox();

        private async void cmbTable_SelectedIndexChanged(object sender, EventArgs e) => await ResetFieldsCombo();

        private async void btnCalculate_Click(object sender, EventArgs e)
        {
            // The wait cursor is reset in finally, so it clears even when CalculateAsync throws;
            // any exception is shown as a message and not rethrown.
            UseWaitCursor = true;
            try
            {
                await CalculateAsync(cmbTable.Text, cmbIDField.Text, cmbPopulationFld.Text);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        private async Task<bool> CalculateAsync(string sTable, string sIDField, string sPopulationFld)
        {
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // All three selections must be non-empty before the datasource is opened.
            if (string.IsNullOrEmpty(sTable) || string.IsNullOrEmpty(sIDField) || string.IsNullOrEmpty(sPopulationFld))
            {
                ServiceModule.ShowMsg("Please select the datasource, its ID field and its population field.");
                return false;
            }

            ArcGIS.Core.Data.RowCursor pGISCursor = null;
            // The option is read again here, so rows come from the same kind of source that
            // ResetFieldsCombo listed fields for.
            if (optFeatureLayer.Checked)
            {
                var layer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sTable, true).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
                if (layer != null) pGISCursor = await LayerWrapper.Search(layer);
            }
            else
            {
                var table = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindStandaloneTables(sTable).FirstOrDefault();
                if (table != null) pGISCursor = await LayerWrapper.Search(table);
            }
            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.");
                return false;
            }

            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sIDField);
            int nPopFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sPopulationFld);
            // FindFieldAsync gives a negative index for a name the cursor lacks.
            if (nIDFieldIndex < 0 || nPopFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate the ID or population field in the datasource.");
                return false;
            }

            var pJunctionDict = pModelInfo.GetJunctionDictionary(false);
            var pPopDict = new Dictionary<string, JunctionPopulation>();
            // Rows are read inside QueuedTask.Run, the ArcGIS Pro worker thread that row access
            // runs on.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                while (pGISCursor.MoveNext())
                {
                    var pRow = pGISCursor.Current;
                    string sAssetID = pRow[nIDFieldIndex].DBObj2Str();
                    // Rows are skipped when the ID is empty, is not a model junction, or belongs
                    // to an inactive junction. A population of 0 or -5 is skipped below.
                    if (string.IsNullOrEmpty(sAssetID) || !pJunctionDict.ContainsKey(sAssetID) || !pJunctionDict[sAssetID].Active)
                        continue;
                    double rPopulation = pRow[nPopFieldIndex].DBObj2Dbl();
                    if (rPopulation <= 0) continue;
                    // A repeated ID keeps the last row read.
                    pPopDict[sAssetID] = new JunctionPopulation { AssetId = sAssetID, Population = rPopulation };
                }
            });

            var pCoverage = JunctionPopulation.AggregatUpstreamPopulation(pModelInfo, pPopDict);
            int nCount = 0;
            foreach (var pConduit in pModelInfo.Conduits.Where(p => p.Active))
            {
                // A null from node is looked up as "", and a missing key leaves rPopulation at 0.
                // The conduit is then set to 0 rather than keeping its old value. Inactive
                // conduits are not touched.
                pCoverage.TryGetValue(pConduit.FromNodeId ?? "", out double rPopulation);
                // Math.Round uses round-half-to-even, so 123.46 becomes 123.5 and 0.25 becomes
                // 0.2.
                pConduit.PopCoverage = Math.Round(rPopulation, 1);
                // The count uses the unrounded value, so 0.04 is counted even though 0.0 is
                // stored.
                if (rPopulation > 0) nCount++;
            }

            ServiceModule.ShowMsg("Population coverage set on " + nCount.ToString() + " conduit(s).");
            return true;
        }
    }
}
