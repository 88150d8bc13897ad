/*
 * Lets the user set how peaking factors are computed and applies them to the active SWMM model's
 * junctions. The settings live in the shared PeakingFactorInfo on the AssetRegInfo passed to
 * InitAsync. ReadDataAsync copies them into the controls, and the Calculate button runs SaveData
 * to validate and copy them back. It then either gives every active junction the same flow factor
 * and exponent, or reads a population per junction from a GIS layer or table and turns it into a
 * factor through GetFactor. The tabular grid and the property grid are bound straight to objects
 * inside PeakingFactorInfo, so their edits change the settings in place. The radio handlers only
 * switch which group or panel is visible.
 */
using DevExpress.Data.Filtering;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using NetTopologySuite.Operation.Union;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    internal partial class frmPeakingFactorCalculator : Form
    {
        /// <summary>
        /// Set true only after Calculate finishes without throwing, and reset to false by
        /// InitAsync, so the caller can check it once the dialog closes.
        /// </summary>
        public bool m_bImport = false;
        private AssetRegInfo m_pRegInfo;
        public frmPeakingFactorCalculator()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be called before the form is shown, with a non-null pRegInfo, since ReadDataAsync
        /// dereferences it at once. InitControl runs first so the radio handlers have filled the
        /// datasource list before saved values are selected.
        /// </summary>
        public async Task<bool> InitAsync(AssetRegInfo pRegInfo)
        {
            m_pRegInfo = pRegInfo;
            m_bImport = false;

            if (!InitControl()) return false;

            return await ReadDataAsync();
        }

        private bool InitControl()
        {
            // Checking the radio raises its CheckedChanged handler, which fills cmbTable with map
            // layer names.
            optFeatureLayer.Checked = true;
            optPopulationBased.Checked = true;
           
            return true;
        }
        private async Task<bool> ReadDataAsync()
        {
            // Creates the settings object on first use, so every later step and SaveData can
            // dereference it without null checks.
            if (m_pRegInfo.PeakingFactorInfo == null) m_pRegInfo.PeakingFactorInfo = new PeakingFactorInfo();

            if (m_pRegInfo.PeakingFactorInfo.FactorType == PeakingFactorType.FlowBased)
            {
                optFlowBased.Checked = true;
            }
            else
            {
                optPopulationBased.Checked = true;
            }
            txtPeakingFactor.Text = m_pRegInfo.PeakingFactorInfo.FlowFactor.ToString();
            txtPeakingExponent.Text = m_pRegInfo.PeakingFactorInfo.FlowExponent.ToString();

            // The datasource type is stored as an int and compared against the cast enum value.
            // Checking optTable rebuilds cmbTable with table names before the saved name is
            // selected.
            if (m_pRegInfo.PeakingFactorInfo.DatasourceType == (int)RoughnessDataSourceType.Table)
            {
                optTable.Checked = true;
            }
            else
            {
                optFeatureLayer.Checked = true;
            }
            // Has to come after the datasource radio is set, because a radio change clears
            // cmbTable and its text.
            WinControl.SelectComboItem(cmbTable, m_pRegInfo.PeakingFactorInfo.Table);
          
            // Awaited so both field lists exist before the saved ID and population fields are
            // selected. ResetFieldsCombo reads cmbTable.Text, so the table selection must already
            // be made.
            await ResetFieldsCombo();
            WinControl.SelectComboItem(cmbIDField, m_pRegInfo.PeakingFactorInfo.IDField);
            WinControl.SelectComboItem(cmbPopulationFld, m_pRegInfo.PeakingFactorInfo.PopField);

            chkAggregateUpstream.Checked = m_pRegInfo.PeakingFactorInfo.AggregateUpstream;

            if (m_pRegInfo.PeakingFactorInfo.Method == PeakingFactorMethod.Equation)
                optEquation.Checked = true;
            else if (m_pRegInfo.PeakingFactorInfo.Method == PeakingFactorMethod.Harmon)
                optHarmon.Checked = true;
            else
                optTabular.Checked = true;

            txtMultiplier.Text = m_pRegInfo.PeakingFactorInfo.HarmanMultiplier.ToString();

            // A null or empty list is replaced with defaults, so the tabular grid never opens with
            // no rows.
            if (m_pRegInfo.PeakingFactorInfo.Factors == null || m_pRegInfo.PeakingFactorInfo.Factors.Count < 1)
            {
                m_pRegInfo.PeakingFactorInfo.Factors = PopulationFactor.GetDefault();
            }

            // The grid is bound to the same list object, so grid edits write directly into
            // PeakingFactorInfo.Factors.
            gridControl1.DataSource = m_pRegInfo.PeakingFactorInfo.Factors;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.RefreshData();

            if (m_pRegInfo.PeakingFactorInfo.Equation == null) m_pRegInfo.PeakingFactorInfo.Equation = new PeakingEquation();
            // The property grid edits the Equation object in place, so SaveData needs no extra
            // copy step for it.
            propertyGrid1.SelectedObject = m_pRegInfo.PeakingFactorInfo.Equation;

            return true;
        }
        /// <summary>
        /// Validates only when the population-based type is selected, then writes every control
        /// value back, so flow and population settings are both stored whatever type is chosen.
        /// Grid and property grid edits are already in the object even when this returns false.
        /// </summary>
        private bool SaveData()
        {
            if (optPopulationBased.Checked)
            {
                string sLayer = cmbTable.Text;
                if (string.IsNullOrEmpty(sLayer))
                {
                    ServiceModule.ShowMsg("Please select a datasource.");
                    return false;
                }

                string sIDField = cmbIDField.Text;
                if (string.IsNullOrEmpty(sIDField))
                {
                    ServiceModule.ShowMsg("Please select an ID field.");
                    return false;
                }

                string sDemandFld = cmbPopulationFld.Text;
                if (string.IsNullOrEmpty(sDemandFld))
                {
                    ServiceModule.ShowMsg("Please select a population field.");
                    return false;
                }

                if (optTabular.Checked && (m_pRegInfo.PeakingFactorInfo.Factors == null || m_pRegInfo.PeakingFactorInfo.Factors.Count < 1))
                {
                    MessageBox.Show("Peaking factor is empty.", "Peaking Factor");
                    return false;
                }

                // With both c3 and m2 at zero and a positive e2, the denominator c3 + (m2·P)^e2 in
                // GetFactor is zero for any population.
                if (optEquation.Checked && m_pRegInfo.PeakingFactorInfo.Equation.c3 == 0 && m_pRegInfo.PeakingFactorInfo.Equation.m2 == 0)
                {
                    MessageBox.Show("Invalid c3 and m2 values.", "Peaking Factor");
                    return false;
                }

            }

            m_pRegInfo.PeakingFactorInfo.FactorType = optFlowBased.Checked ? PeakingFactorType.FlowBased : PeakingFactorType.PopulationBased;
            m_pRegInfo.PeakingFactorInfo.FlowFactor = txtPeakingFactor.Text.Str2Dbl();
            m_pRegInfo.PeakingFactorInfo.FlowExponent = txtPeakingExponent.Text.Str2Dbl();
            m_pRegInfo.PeakingFactorInfo.DatasourceType = optTable.Checked ? (int)RoughnessDataSourceType.Table : (int)RoughnessDataSourceType.FeatureLayer;
            m_pRegInfo.PeakingFactorInfo.Table = cmbTable.Text;
            m_pRegInfo.PeakingFactorInfo.IDField = cmbIDField.Text;
            m_pRegInfo.PeakingFactorInfo.PopField = cmbPopulationFld.Text;
            m_pRegInfo.PeakingFactorInfo.AggregateUpstream = chkAggregateUpstream.Checked;

            if (optTabular.Checked)
                m_pRegInfo.PeakingFactorInfo.Method = PeakingFactorMethod.Tabular;
            else if (optEquation.Checked)
                m_pRegInfo.PeakingFactorInfo.Method = PeakingFactorMethod.Equation;
            else
                m_pRegInfo.PeakingFactorInfo.Method = PeakingFactorMethod.Harmon;

            m_pRegInfo.PeakingFactorInfo.HarmanMultiplier = txtMultiplier.Text.Str2Dbl();
           
            // GetFactor's tabular lookup takes the first row whose Population is at or above the
            // input and falls back to the last row, so it depends on this ascending order.
            // OrderBy/ToList builds a new list, so the grid is rebound to it.
            if (m_pRegInfo.PeakingFactorInfo.Factors != null && m_pRegInfo.PeakingFactorInfo.Factors.Count > 0)
            {
                m_pRegInfo.PeakingFactorInfo.Factors = m_pRegInfo.PeakingFactorInfo.Factors.OrderBy(pf => pf.Population).ToList();
                gridControl1.DataSource = m_pRegInfo.PeakingFactorInfo.Factors;
            }

            return true;
        }
        /// <summary>
        /// Clears the list and the typed text, so any earlier datasource selection is lost. The
        /// list is then refilled with layer names or table names, depending on the radio.
        /// </summary>
        private void ResetDatasourceCombox()
        {
            string[] sArray = null;

            if (optFeatureLayer.Checked)
                sArray = LayerWrapper.GetLayerList().ToArray();
            else
                sArray = LayerWrapper.GetTableList().ToArray();

            cmbTable.Items.Clear();
            cmbTable.Text = "";
            if (sArray == null) return;
            foreach (string s in sArray)
            {
                cmbTable.Items.Add(s);
            }
        }
        /// <summary>
        /// Returns without touching the field lists when no datasource name is set. Otherwise it
        /// clears both lists and fills each with the same field names of the first matching feature
        /// layer or standalone table in the active map. The lists stay empty if nothing matches.
        /// </summary>
        private async Task ResetFieldsCombo()
        {
            string sLayer = cmbTable.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            string[] sFields = null;

            if (optFeatureLayer.Checked)
            {
                var layer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();

                if (layer != null) sFields = await LayerWrapper.GetGISFieldArray(layer);
            }
            else
            {
                var table = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();

                if (table != null) sFields = await LayerWrapper.GetGISFieldArray(table);
            }

            cmbIDField.Items.Clear();
            cmbPopulationFld.Items.Clear();

            if (sFields == null) return;
            foreach (string s in sFields)
            {
                cmbIDField.Items.Add(s);
                cmbPopulationFld.Items.Add(s);
            }
        }

        /// <summary>
        /// Switching between the two datasource radios raises both handlers, so the list is rebuilt
        /// twice with the same result.
        /// </summary>
        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e)
        {
            ResetDatasourceCombox();
        }

        private void optTable_CheckedChanged(object sender, EventArgs e)
        {
            ResetDatasourceCombox();
        }
        /// <summary>
        /// Converts a population into a peaking factor by the configured method. Equation: c1 + (c2
        /// + (m1·P)^e1) / (c3 + (m2·P)^e2), returning 1 when the denominator is 0. Harmon: 1 +
        /// 14/(4 + √(P/1000)) times the multiplier, so P = 16000 gives √16 = 4, then 1 + 14/8 =
        /// 2.75. Tabular: with rows (1000, 2.5), (5000, 2.0), (10000, 1.8), P = 1000 gives 2.5, P =
        /// 3000 gives 2.0, P = 20000 gives the last row's 1.8, and no rows gives 1.
        /// </summary>
        public double GetFactor(PeakingFactorInfo pPKInfo, double rPopulation)
        {
            double rFactor = 1;
            if (pPKInfo.Method == PeakingFactorMethod.Equation)
            {
                double rTemp = pPKInfo.Equation.c3 + Math.Pow(pPKInfo.Equation.m2 * rPopulation, pPKInfo.Equation.e2);
                if (rTemp == 0) return rFactor;

                rFactor = pPKInfo.Equation.c1 +
                    (pPKInfo.Equation.c2 + Math.Pow(pPKInfo.Equation.m1 * rPopulation, pPKInfo.Equation.e1)) / rTemp;
            }
            else if (pPKInfo.Method == PeakingFactorMethod.Harmon)
            {
                rFactor = 1 + 14 / (4 + Math.Sqrt(rPopulation / 1000));
                rFactor *= pPKInfo.HarmanMultiplier;
            }
            else
            {
                if (pPKInfo.Factors ==null || pPKInfo.Factors.Count < 1) return rFactor;
                int nCount = pPKInfo.Factors.Count;
                double rLargestFactor = pPKInfo.Factors[nCount - 1].Factor;
                rFactor = rLargestFactor;
                for (int i = 0; i < nCount; i++)
                {
                    if (rPopulation <= pPKInfo.Factors[i].Population)
                    {
                        rFactor = pPKInfo.Factors[i].Factor;
                        break;
                    }
                }
            }
            return rFactor;
        }
        /// <summary>
        /// Gives the same k and e to every active junction and skips inactive ones. The message
        /// reports how many were assigned.
        /// </summary>
        private void CalculateFlowBasedPeakingFactors(double rPeakingFactor, double rPeakingExponent)
        {
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Junction digital twin data is empty.");
                return;
            }

            int nTotal = 0;
           
            foreach (var pObj in pModelInfo.Junctions)
            {
                if (!pObj.Active) continue;
   
                pObj.PeakFactor = rPeakingFactor;
                pObj.PeakExponent = rPeakingExponent;
                nTotal++;
            }
            ServiceModule.ShowMsg("Total assigned records: " + nTotal.ToString());
        }
        /// <summary>
        /// SaveData runs first so PeakingFactorInfo holds the current control values before either
        /// calculation reads them. Any exception is caught and shown, and leaves m_bImport false.
        /// The wait cursor is cleared in both cases because nothing escapes the catch.
        /// </summary>
        private async void btnImport_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            UseWaitCursor = true;
            try
            {
                if (optFlowBased.Checked)
                {
                    CalculateFlowBasedPeakingFactors(m_pRegInfo.PeakingFactorInfo.FlowFactor, m_pRegInfo.PeakingFactorInfo.FlowExponent);
                }
                else
                {
                    // Starts from Table and switches to FeatureLayer only when that radio is
                    // checked, matching how SaveData stores the type.
                    int nDSType = (int)RoughnessDataSourceType.Table;

                    if (optFeatureLayer.Checked) nDSType = (int)RoughnessDataSourceType.FeatureLayer;
                    string sTable = cmbTable.Text;
                    string sIDField = cmbIDField.Text;
                    string sDemandFld = cmbPopulationFld.Text;

                    await ImportGISDataAsync(nDSType, sTable, sIDField, sDemandFld, m_pRegInfo.PeakingFactorInfo);
                }

                m_bImport = true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
                m_bImport = false;
            }

            UseWaitCursor = false;
        }
        private void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the field lists are filled after this handler
            // returns, once the lookup completes.
            ResetFieldsCombo();
        }

        /// <summary>
        /// Reads ID and population per row from the chosen GIS source, keeps rows that match an
        /// active model junction and have a positive population, and writes a rounded factor with
        /// exponent 1 to each such junction. Each failed precondition shows a message and returns
        /// false.
        /// </summary>
        private async Task<bool> ImportGISDataAsync(int nDatasourceType, string sTable, string sIDField, string sPopulationFld, PeakingFactorInfo pPFInfo)
        {
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Junction digital twin data is empty.");
                return false;
            }

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (string.IsNullOrEmpty(sTable))
            {
                ServiceModule.ShowMsg("Datasource is empty.");
                return false;
            }

            if (string.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("ID field is empty.");
                return false;
            }

            if (string.IsNullOrEmpty(sPopulationFld))
            {
                ServiceModule.ShowMsg("Population field is empty.");
                return false;
            }
           
            ArcGIS.Core.Data.RowCursor pGISCursor = null;
            if (nDatasourceType == (int)RoughnessDataSourceType.FeatureLayer)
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
            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + sIDField + " in the datasource.");
                return false;
            }
            int nPopFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sPopulationFld);
            if (nPopFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate population field " + sPopulationFld + " in the datasource.");
                return false;
            }

            // The model junctions are looked up by the string value of the ID field, so that field
            // must hold the junction asset IDs.
            var pJunctionDict = pModelInfo.GetJunctionDictionary(false);

            Dictionary<string, JunctionPopulation> pJunctionPopDict = new Dictionary<string, JunctionPopulation>();

            int nTotal = 0;

            // The cursor is read inside QueuedTask.Run, since ArcGIS Pro data access runs on its
            // queued worker thread.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
            {
                while (pGISCursor.MoveNext())
                {
                    var pRow = pGISCursor.Current;

                    string sAssetID = pRow[nIDFieldIndex].DBObj2Str();
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    // A message is shown for every row whose ID matches no junction, so a source
                    // with many unmatched rows produces many messages.
                    if (!pJunctionDict.ContainsKey(sAssetID))
                    {
                        ServiceModule.ShowMsg("Junction " + sAssetID + " does not exist.");
                        continue;
                    }

                    if (!pJunctionDict[sAssetID].Active)
                    {
                        continue;
                    }
               
                    double rPopulation = 0;       
                    rPopulation = pRow[nPopFieldIndex].DBObj2Dbl();
                    // Rows with zero or negative population are reported one by one and left out,
                    // so those junctions keep their current factor.
                    if (rPopulation <= 0)
                    {
                        ServiceModule.ShowMsg("Record " + sAssetID + "'s population is 0 or less than 0.");
                        continue;
                    }

                    JunctionPopulation pJntPop = new JunctionPopulation();
                    pJntPop.AssetId = sAssetID;
                    pJntPop.Population = rPopulation;

                    // Assignment by key means a repeated asset ID replaces the earlier row's
                    // population rather than adding to it, while nTotal still counts both rows.
                    pJunctionPopDict[sAssetID] = pJntPop;

                    nTotal++;
                }
            });

            int nJunctionCount = 0;

            if (pJunctionPopDict != null && pJunctionPopDict.Count > 0)
            {
                // The flag is read from m_pRegInfo, not from pPFInfo. The Calculate button passes
                // m_pRegInfo.PeakingFactorInfo as pPFInfo, so both refer to the same settings
                // there.
                if (m_pRegInfo.PeakingFactorInfo.AggregateUpstream)
                {
                    // The results are used as junction ID to population pairs. Entries with no
                    // positive population or no matching junction are skipped.
                    var results = JunctionPopulation.AggregatUpstreamPopulation(pModelInfo, pJunctionPopDict);
                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            if (result.Value <= 0) continue;

                            if (!pJunctionDict.ContainsKey(result.Key)) continue;

                            var pObj = pJunctionDict[result.Key];
                            double rFactor = GetFactor(pPFInfo, result.Value);
                            
                            // Rounded to three decimals, so a computed 2.74986 is stored as 2.75.
                            // The exponent is fixed at 1 for population-based factors.
                            pObj.PeakFactor = Math.Round(rFactor, 3);
                            pObj.PeakExponent = 1;
                            nJunctionCount++;
                        }
                    }
                }
                else
                {
                    foreach (var pair in pJunctionPopDict)
                    {
                        if (pair.Value.Population <= 0) continue;

                        if (!pJunctionDict.ContainsKey(pair.Key)) continue;

                        var pObj = pJunctionDict[pair.Key];

                        double rFactor = GetFactor(pPFInfo, pair.Value.Population);

                        pObj.PeakFactor = Math.Round(rFactor, 3);
                        pObj.PeakExponent = 1;
                        nJunctionCount++;
                    }
                }
            }
            ServiceModule.ShowMsg("Total updated records: " + nJunctionCount.ToString());

            return true;
        }

        /// <summary>
        /// Shows exactly the controls of the checked method: grid and its toolbar for Tabular,
        /// property grid and pictureBox1 for Equation, panelHarmon for Harmon.
        /// </summary>
        private void SetMethodControls()
        {
            gridControl1.Visible = optTabular.Checked;
            toolStrip2.Visible = optTabular.Checked;
            propertyGrid1.Visible = optEquation.Checked;
            pictureBox1.Visible = optEquation.Checked; 
            panelHarmon.Visible = optHarmon.Checked;

        }

        private void optTabular_CheckedChanged(object sender, EventArgs e)
        {
            SetMethodControls();
        }

        private void optEquation_CheckedChanged(object sender, EventArgs e)
        {
            SetMethodControls();
        }
        /// <summary>
        /// Appends a row 100 above the current largest population with factor 1.5, so a table
        /// ending at 5000 gains (5100, 1.5), and an empty table starts at 100. Because the new
        /// population is the largest, an ascending list stays ascending.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo.PeakingFactorInfo == null) m_pRegInfo.PeakingFactorInfo = new PeakingFactorInfo();
            if (m_pRegInfo.PeakingFactorInfo.Factors == null) m_pRegInfo.PeakingFactorInfo.Factors = new List<PopulationFactor>();

            double rPopulation = 100;
            if (m_pRegInfo.PeakingFactorInfo.Factors.Count > 0)
            {
                rPopulation = m_pRegInfo.PeakingFactorInfo.Factors.Max(p => p.Population) + 100;
            }

            PopulationFactor pObj = new PopulationFactor(rPopulation, 1.5);
            m_pRegInfo.PeakingFactorInfo.Factors.Add(pObj);

            gridView1.RefreshData();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Leaves the list unchanged when no row is focused or the focused row is not a
            // PopulationFactor.
            if (gridView1.GetFocusedRow() == null) return;

            if (!(gridView1.GetFocusedRow() is PopulationFactor focusedRow)) return;

            if (m_pRegInfo.PeakingFactorInfo != null && m_pRegInfo.PeakingFactorInfo.Factors != null)
            {
                m_pRegInfo.PeakingFactorInfo.Factors.Remove(focusedRow);
                gridView1.RefreshData();
            }
        }

        /// <summary>
        /// Empties the bound list in place. SaveData then rejects the Tabular method as empty, and
        /// ReadDataAsync puts the defaults back the next time the form is initialised.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo.PeakingFactorInfo != null && m_pRegInfo.PeakingFactorInfo.Factors != null)
            {
                m_pRegInfo.PeakingFactorInfo.Factors.Clear();
                gridView1.RefreshData();
            }
        }

        /// <summary>
        /// Both type handlers set both groups from the current radio states, so the visible group
        /// is right whichever handler fires last.
        /// </summary>
        private void optFlowBased_CheckedChanged(object sender, EventArgs e)
        {
            groupFlowBased.Visible = optFlowBased.Checked;
            groupPopulationBased.Visible = optPopulationBased.Checked;
        }

        private void optPopulationBased_CheckedChanged(object sender, EventArgs e)
        {
            groupFlowBased.Visible = optFlowBased.Checked;
            groupPopulationBased.Visible = optPopulationBased.Checked;

        }

        private void optHarmon_CheckedChanged(object sender, EventArgs e)
        {
            SetMethodControls();
        }
    }
}
