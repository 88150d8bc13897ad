/*
 * Sets up a wizard dialog that configures a risk calculation for one asset type. InitAsync stores
 * the RiskInfo and any preloaded LOF/COF item lists and resolves the asset type. It then awaits
 * InitControlAsync, which checks that the asset layer is in the active map and copies the RiskInfo
 * settings into the wizard's controls: scope, LOF data source, setup grids, risk matrix, dividers,
 * breakers, weights and rating categories. ReadData runs only when control setup succeeds, and the
 * window title is set only when both succeed. The setup grids and the matrix grid are bound to the
 * same list objects these fields hold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using DevExpress.XtraCharts;
using DevExpress.XtraGrid.Columns;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.AssetModule.Risk;

namespace CyneTra.AssetModule
{
    public partial class frmCreateAssetRisk : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null until InitAsync has stored a RiskInfo, because of the null-conditional access.
        /// </summary>
        public string RiskName { get { return m_pRiskInfo?.Name; } }

        /// <summary>
        /// Stays -1 until InitAsync resolves the asset type.
        /// </summary>
        public int AssetType { get { return m_nAssetType; } }

        /// <summary>
        /// Assigned as the LOF setup grid's DataSource in InitControlAsync; it is set to an empty
        /// list when no items are available, so it is not null once that step is reached.
        /// </summary>
        private List<COFItemInfo> m_pLOFItems;
        /// <summary>
        /// Same role as the LOF list, bound to the COF setup grid.
        /// </summary>
        private List<COFItemInfo> m_pCOFItems;
        /// <summary>
        /// Asset registry taken from the AssetService singleton in InitAsync. It supplies the layer
        /// mapping, the asset type names and the active asset type.
        /// </summary>
        private AssetRegInfo m_pAssetReginfo;
        /// <summary>
        /// Risk definition that is shown and edited. InitControlAsync reads it and may store a
        /// seeded matrix list back on it.
        /// </summary>
        private RiskInfo m_pRiskInfo = null;
        List<RiskResult> m_pLOFResult = null;
        List<RiskResult> m_pCOFResult = null;
        /// <summary>
        /// Any negative value passed to InitAsync is treated as "not given" and replaced by the
        /// registry's active asset type.
        /// </summary>
        private int m_nAssetType = -1;
        /// <summary>
        /// Caller-supplied item lists. When non-null they are used instead of lists built from the
        /// RiskInfo.
        /// </summary>
        private List<COFItemInfo> m_pPreloadedLOFItems = null;
        private List<COFItemInfo> m_pPreloadedCOFItems = null;

        /// <summary>
        /// Reset to false each time InitAsync runs.
        /// </summary>
        public bool m_bOK = false;
        private bool m_bSemanticCloseWithoutPrompt = false;
        private const string MatrixJsonPathHint = "Path refers to the JSON text parsed from the supplied value.";

        /// <summary>
        /// Only builds the controls. The fields stay empty until InitAsync is awaited.
        /// </summary>
        public frmCreateAssetRisk()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false if the asset layer cannot be found, if control setup throws, or if
        /// ReadData reports failure. Each step runs only when the previous one returned true.
        /// </summary>
        public async Task<bool> InitAsync(RiskInfo pRiskInfo,
            List<COFItemInfo> pLOFItems = null, List<COFItemInfo> pCOFItems = null, int nAssetType = -1)
        {
            m_pRiskInfo = pRiskInfo;
            m_pPreloadedLOFItems = pLOFItems;
            m_pPreloadedCOFItems = pCOFItems;
            m_bOK = false;
            // Read before the asset type is resolved, because the fallback type comes from this
            // registry.
            m_pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            // For example, nAssetType = 3 is used as given, while the default -1 takes
            // GetActiveAssetType().
            m_nAssetType = nAssetType >= 0 ? nAssetType : m_pAssetReginfo.GetActiveAssetType();
            
            // Controls are filled before ReadData, so ReadData runs against a form whose grids
            // already have their data sources.
            bool bOK = await InitControlAsync();

            if (bOK)
            {
                bOK = ReadData();
            }
            if (bOK)
            {
                // Produces a title such as "Risk - <asset type name> - <risk name>".
                this.Text = "Risk - " + m_pAssetReginfo.GetAssetTypeName(m_nAssetType) + " - " + m_pRiskInfo.Name;
            }

            return bOK;
        }

        /// <summary>
        /// Returns false with an error message when the layer name is empty or the layer is not in
        /// the active map. Any exception thrown during setup also returns false, but without a
        /// message.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            try
            {
                //Intro
                welcomeWizardPage1.IntroductionText = "This wizard will guide you to calculate the likelihood of failure, the consequence of failure and the risk of your assets.";
                //Scene
                string sLayer = "";
                string sAssetIDFld = "";

                // The layer name and the ID field both come from the mapping for the resolved
                // asset type. The ID field is read here but not used further in this method.
                sLayer = m_pAssetReginfo.LayerMappingInfo(m_nAssetType).LayerName;
                sAssetIDFld = m_pAssetReginfo.LayerMappingInfo(m_nAssetType).IDField;

                // An empty layer name stops setup before the map is searched.
                if (string.IsNullOrEmpty(sLayer))
                {
                    CyneTra.Application.ServiceModule.ShowMsg(m_pAssetReginfo.GetAssetTypeName(m_nAssetType) + " layer is empty.", MessageCategory.ERROR);
                    return false;
                }

                // Only the existence of a feature layer with this name matters here. The recursive
                // search also finds it inside group layers, and the first match is taken.
                var layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>()
                    .FirstOrDefault();
                if (layer == null)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not find layer " + sLayer + ".", MessageCategory.ERROR);
                    return false;
                }

                // Any RiskScope other than Selection, SavedSelection or Query selects the
                // all-assets option.
                if (m_pRiskInfo.RiskScope == RiskScope.Selection)
                {
                    optScopeSelection.Checked = true;
                }
                else if (m_pRiskInfo.RiskScope == RiskScope.SavedSelection)
                {
                    optScopeSavedSelection.Checked = true;
                }
                else if (m_pRiskInfo.RiskScope == RiskScope.Query)
                {
                    optScopeSavedQuery.Checked = true;
                }
                else
                {
                    optScopeAllAssets.Checked = true;
                }

                // Lists each selection file by its name without extension. A null array leaves the
                // combo empty, and entries whose name comes out empty are skipped.
                cmbSelection.Items.Clear();
                string[] filePaths = CyneTra.Application.AssetService.GetInstance().GetSelectionFiles();
                if(filePaths != null)
                {
                    foreach (string filePath in filePaths)
                    {
                        string sName = Path.GetFileNameWithoutExtension(filePath);
                        if (string.IsNullOrEmpty(sName))
                        {
                            continue;
                        }
                        cmbSelection.Items.Add(sName);
                    }
                }
                // The saved selection is chosen only after the list is filled, so the stored name
                // can be matched.
                WinControl.SelectComboItem(cmbSelection, m_pRiskInfo.SavedSelection);

                cmbQuery.Items.Clear();
                // Only queries for the current asset type are offered. Unnamed queries are
                // skipped.
                List<QueryInfo> pQueryInfos = CyneTra.Application.AssetService.GetInstance().GetQueryInfos(m_nAssetType);
                if (pQueryInfos != null && pQueryInfos.Count > 0)
                {
                    foreach (QueryInfo pQueryInfo in pQueryInfos)
                    {
                        string sName = pQueryInfo.Name;
                        if (string.IsNullOrEmpty(sName))
                        {
                            continue;
                        }

                        cmbQuery.Items.Add(sName);
                    }
                }
                WinControl.SelectComboItem(cmbQuery, m_pRiskInfo.SavedQuery);

                // ML is offered only when the ML prediction asset type equals this asset type. A
                // stored LOFDataSource of 0 therefore falls back to GIS when the types differ.
                int nMLAssetType = CyneTra.Application.AssetService.GetInstance().GetMLPredictionAssetType();
                optML.Enabled = nMLAssetType == m_nAssetType;
                if (m_pRiskInfo.LOFDataSource == 0 && optML.Enabled)
                {
                    optML.Checked = true;
                }
                else
                {
                    optGIS.Checked = true;
                }

                chkPeakLOF.Checked = m_pRiskInfo.LOFUsePeakValue;
                chkPeakCOF.Checked = m_pRiskInfo.COFUsePeakValue;

                // Preloaded items take priority. A null result from RiskUtl becomes an empty list,
                // so the grid is always bound to a list.
                m_pLOFItems = m_pPreloadedLOFItems ?? RiskUtl.GetLOFCOFInfoList(true, m_pRiskInfo.LOFList, false, m_nAssetType);
                if (m_pLOFItems == null) m_pLOFItems = new List<COFItemInfo>();
                gridLOFSetup.DataSource = m_pLOFItems;
                // ForceInitialize creates the grid columns now, so the index-based column access
                // below can run.
                gridLOFSetup.ForceInitialize();

                m_pCOFItems = m_pPreloadedCOFItems ?? RiskUtl.GetLOFCOFInfoList(false, m_pRiskInfo.COFList, false, m_nAssetType);
                if (m_pCOFItems == null) m_pCOFItems = new List<COFItemInfo>();
                gridCOFSetup.DataSource = m_pCOFItems;
                gridCOFSetup.ForceInitialize();

                //Setup
                //LOF
                gridViewLOFSetup.OptionsView.ShowGroupPanel = false;
                // Columns are addressed by position, so the bound item type must yield at least 15
                // columns. A shorter set throws, and the catch then returns false. Column 3 is
                // shown, 4 and 6–8 are read-only, and column 5 stays editable.
                gridViewLOFSetup.Columns[0].Visible = false;
                gridViewLOFSetup.Columns[1].Visible = false;
                gridViewLOFSetup.Columns[2].Visible = false;
                gridViewLOFSetup.Columns[3].Visible = true;
                gridViewLOFSetup.Columns[9].Visible = false;
                gridViewLOFSetup.Columns[10].Visible = false;
                gridViewLOFSetup.Columns[11].Visible = false;
                gridViewLOFSetup.Columns[12].Visible = false;
                gridViewLOFSetup.Columns[13].Visible = false;
                gridViewLOFSetup.Columns[14].Visible = false;
                gridViewLOFSetup.Columns[4].OptionsColumn.AllowEdit = false;

                gridViewLOFSetup.Columns[6].Caption = "LOF Type";
                gridViewLOFSetup.Columns[6].OptionsColumn.AllowEdit = false;
                gridViewLOFSetup.Columns[7].OptionsColumn.AllowEdit = false;
                gridViewLOFSetup.Columns[8].OptionsColumn.AllowEdit = false;

                //COF               
                gridViewCOFSetup.OptionsView.ShowGroupPanel = false;
                // The COF grid uses the same column layout as the LOF grid, except that column 6
                // keeps its default caption.
                gridViewCOFSetup.Columns[0].Visible = false;
                gridViewCOFSetup.Columns[1].Visible = false;
                gridViewCOFSetup.Columns[2].Visible = false;
                gridViewCOFSetup.Columns[3].Visible = true;
                gridViewCOFSetup.Columns[9].Visible = false;
                gridViewCOFSetup.Columns[10].Visible = false;
                gridViewCOFSetup.Columns[11].Visible = false;
                gridViewCOFSetup.Columns[12].Visible = false;
                gridViewCOFSetup.Columns[13].Visible = false;
                gridViewCOFSetup.Columns[14].Visible = false;
                gridViewCOFSetup.Columns[4].OptionsColumn.AllowEdit = false;
                gridViewCOFSetup.Columns[6].OptionsColumn.AllowEdit = false;
                gridViewCOFSetup.Columns[7].OptionsColumn.AllowEdit = false;
                gridViewCOFSetup.Columns[8].OptionsColumn.AllowEdit = false;

                //Risk Matrix
                cmbRiskMatrix.Items.Clear();
                // Item order matters: indices 0, 1 and 2 line up with RiskMatrixType when
                // SelectedIndex is set below.
                cmbRiskMatrix.Items.Add("3 X 3");
                cmbRiskMatrix.Items.Add("4 X 4");
                cmbRiskMatrix.Items.Add("5 X 5");

                // A seed matrix is created when none exists and stored on the RiskInfo itself, so
                // the grid edits the object that gets saved.
                if (m_pRiskInfo.RiskMatrices == null)
                {
                    m_pRiskInfo.RiskMatrices = RiskMatrix.GetRiskMatrixSeed();
                }
                gridMatrix.DataSource = m_pRiskInfo.RiskMatrices;
                // ForceInitialize is needed before the matrix columns are accessed by index.
                gridMatrix.ForceInitialize();
                this.gridViewMatrix.OptionsCustomization.AllowSort = false;
                this.gridViewMatrix.RowHeight = 40;
                this.gridViewMatrix.Columns[0].Visible = false;
                this.gridViewMatrix.Columns[1].Caption = " ";
                this.gridViewMatrix.OptionsView.ShowGroupPanel = false;
                this.gridViewMatrix.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;

                // RiskMatrixType must be -1, 0, 1 or 2. A larger value makes SelectedIndex throw,
                // and setup then returns false.
                cmbRiskMatrix.SelectedIndex = m_pRiskInfo.RiskMatrixType;
                // 0 selects normalization, 1 selects classification, and any other value selects
                // risk rating.
                if (m_pRiskInfo.RiskCaculationMethod == 0)
                {
                    optNormalization.Checked = true;
                }
                else if (m_pRiskInfo.RiskCaculationMethod == 1)
                {
                    optClassification.Checked = true;
                }
                else
                {
                    optRiskRating.Checked = true;
                }

                // The two divide options are always set to opposite states from the single
                // DividedByValue flag.
                optDivideByPercentage.Checked = !m_pRiskInfo.DividedByValue;
                optDivideByValue.Checked = m_pRiskInfo.DividedByValue;

                // The "p" numeric mask edits and displays the value in percent format. The same
                // mask setup repeats for every divider, weight and category box below, while the
                // text comes from the stored value's ToString.
                txtLOFVeryLow.Properties.Mask.EditMask = "p";
                txtLOFVeryLow.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtLOFVeryLow.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtLOFVeryLow.Text = m_pRiskInfo.LOFVeryLowDivider.ToString();


                txtLOFLow.Properties.Mask.EditMask = "p";
                txtLOFLow.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtLOFLow.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtLOFLow.Text = m_pRiskInfo.LOFLowDivider.ToString();

                txtLOFHigh.Properties.Mask.EditMask = "p";
                txtLOFHigh.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtLOFHigh.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtLOFHigh.Text = m_pRiskInfo.LOFHighDivider.ToString();

                txtLOFVeryHigh.Properties.Mask.EditMask = "p";
                txtLOFVeryHigh.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtLOFVeryHigh.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtLOFVeryHigh.Text = m_pRiskInfo.LOFVeryHighDivider.ToString();

                txtCOFVeryLow.Properties.Mask.EditMask = "p";
                txtCOFVeryLow.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCOFVeryLow.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCOFVeryLow.Text = m_pRiskInfo.COFVeryLowDivider.ToString();


                txtCOFLow.Properties.Mask.EditMask = "p";
                txtCOFLow.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCOFLow.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCOFLow.Text = m_pRiskInfo.COFLowDivider.ToString();

                txtCOFHigh.Properties.Mask.EditMask = "p";
                txtCOFHigh.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCOFHigh.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCOFHigh.Text = m_pRiskInfo.COFHighDivider.ToString();

                txtCOFVeryHigh.Properties.Mask.EditMask = "p";
                txtCOFVeryHigh.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCOFVeryHigh.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCOFVeryHigh.Text = m_pRiskInfo.COFVeryHighDivider.ToString();

                // Breaker boxes get no mask and show the raw stored value.
                txtLOFVeryLowBreaker.Text = m_pRiskInfo.LOFVeryLowBreaker.ToString();
                txtLOFLowBreaker.Text = m_pRiskInfo.LOFLowBreaker.ToString();
                txtLOFHighBreaker.Text = m_pRiskInfo.LOFHighBreaker.ToString();
                txtLOFVeryHighBreaker.Text = m_pRiskInfo.LOFVeryHighBreaker.ToString();


                txtCOFVeryLowBreaker.Text = m_pRiskInfo.COFVeryLowBreaker.ToString();
                txtCOFLowBreaker.Text = m_pRiskInfo.COFLowBreaker.ToString();
                txtCOFHighBreaker.Text = m_pRiskInfo.COFHighBreaker.ToString();
                txtCOFVeryHighBreaker.Text = m_pRiskInfo.COFVeryHighBreaker.ToString();


                // The checkbox is set before the weight boxes are filled; the handler is called
                // once they are.
                chkApplyRiskWeighting.Checked = m_pRiskInfo.ApplyRiskWeighting;

                txtLOFWeight.Properties.Mask.EditMask = "p";
                txtLOFWeight.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtLOFWeight.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtLOFWeight.Text = m_pRiskInfo.LOFTotalWeighting.ToString();

                txtCOFWeight.Properties.Mask.EditMask = "p";
                txtCOFWeight.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCOFWeight.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCOFWeight.Text = m_pRiskInfo.COFTotalWeighting.ToString();

                // Called directly because setting Checked to its current value raises no
                // CheckedChanged event. This keeps the dependent controls in step with the loaded
                // value.
                chkApplyRiskWeighting_CheckedChanged(null, null);
                
                // The handler call at the end of the method brings the rating controls into step
                // with this value.
                chkAbsoluteScore.Checked = m_pRiskInfo.RiskRatingUseAbsoluteValues;
                txtCat1.Properties.Mask.EditMask = "p";
                txtCat1.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCat1.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCat1.Text = m_pRiskInfo.RiskCategory1.ToString();

                txtCat2.Properties.Mask.EditMask = "p";
                txtCat2.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCat2.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCat2.Text = m_pRiskInfo.RiskCategory2.ToString();

                txtCat3.Properties.Mask.EditMask = "p";
                txtCat3.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCat3.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCat3.Text = m_pRiskInfo.RiskCategory3.ToString();

                txtCat4.Properties.Mask.EditMask = "p";
                txtCat4.Properties.Mask.MaskType =
                    DevExpress.XtraEditors.Mask.MaskType.Numeric;
                txtCat4.Properties.Mask.UseMaskAsDisplayFormat = true;
                txtCat4.Text = m_pRiskInfo.RiskCategory4.ToString();

                // The overall risk breakers are shown as plain unmasked text, like the LOF and COF
                // breakers.
                txtBreaker1.Text = m_pRiskInfo.RiskBreaker1.ToString();
                txtBreaker2.Text = m_pRiskInfo.RiskBreaker2.ToString();
                txtBreaker3.Text = m_pRiskInfo.RiskBreaker3.ToString();
                txtBreaker4.Text = m_pRiskInfo.RiskBreaker4.ToString();

                // Same direct call as the weighting handler, for the same reason.
                chkAbsoluteScore_CheckedChanged(null, null);

                
                // Reached only after every control has been filled without an exception.
                return true;

            }
            catch (Exception)
            {
                // Failures are silent here, unlike the layer checks above, which show a message.
                return false;
            }
        }

        /// <summary>
        /// Controls of the wizard pages. The grid views among them are configured by column index
        /// in InitControlAsync.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Wizard that holds the welcome, setup, results, matrix and completion pages declared
        /// below.
        /// </summary>
        private DevExpress.XtraWizard.WizardControl wizd;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPageCOFResults;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private DevExpress.XtraWizard.WizardPage wizardPageRiskMatrix;
        private DevExpress.XtraGrid.GridControl gridCOFResults;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewCOFResults;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// These radio buttons, together with optRiskRating, reflect RiskCaculationMethod 1, 0 and
        /// 2 in that order.
        /// </summary>
        private System.Windows.Forms.RadioButton optClassification;
        private System.Windows.Forms.RadioButton optNormalization;
        private DevExpress.XtraGrid.GridControl gridRisk;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewRisk;
        private System.Windows.Forms.GroupBox groupBox2;
        /// <summary>
        /// Data source choice for LOF. optML is enabled only for the ML prediction asset type.
        /// </summary>
        private System.Windows.Forms.RadioButton optGIS;
        private System.Windows.Forms.RadioButton optML;
        private DevExpress.XtraWizard.WizardPage wizardPageCOFSetup;
        private DevExpress.XtraGrid.GridControl gridCOFSetup;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewCOFSetup;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnCOFAdd;
        private System.Windows.Forms.ToolStripButton btnCOFDelete;
        private System.Windows.Forms.ToolStripButton btnCOFClassify;
        private DevExpress.XtraWizard.WizardPage wizardPageLOFSetup;
        private DevExpress.XtraGrid.GridControl gridLOFSetup;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLOFSetup;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnLOFAdd;
        private System.Windows.Forms.ToolStripButton btnLOFDelete;
        private System.Windows.Forms.ToolStripButton btnLOFClassify;
        private DevExpress.XtraWizard.WizardPage wizardPageLOFResults;
        private DevExpress.XtraGrid.GridControl gridLOFResults;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLOFResults;
        private System.Windows.Forms.ToolStripButton btnCOFEdit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnLOFEdit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnZoom;
        /// <summary>
        /// Matrix size picker whose item index is stored as RiskMatrixType.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbRiskMatrix;
        private System.Windows.Forms.Label lblRiskMatrix;
        private System.Windows.Forms.RadioButton optRiskRating;
        /// <summary>
        /// Weight boxes use the percent mask and come from the total LOF and COF weightings.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit txtCOFWeight;
        private DevExpress.XtraEditors.TextEdit txtLOFWeight;
        private System.Windows.Forms.Label lblCOF;
        private System.Windows.Forms.Label lblLOF;
        private System.Windows.Forms.CheckBox chkApplyRiskWeighting;
        private System.Windows.Forms.Panel panelClassification;
        /// <summary>
        /// Divider boxes for the classification method, all set up with the percent mask.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit txtCOFVeryHigh;
        private DevExpress.XtraEditors.TextEdit txtLOFVeryHigh;
        private System.Windows.Forms.Label lblVeryHigh;
        private DevExpress.XtraEditors.TextEdit txtCOFVeryLow;
        private DevExpress.XtraEditors.TextEdit txtLOFVeryLow;
        private System.Windows.Forms.Label lblVeryLow;
        private DevExpress.XtraEditors.TextEdit txtCOFHigh;
        private DevExpress.XtraEditors.TextEdit txtCOFLow;
        private DevExpress.XtraEditors.TextEdit txtLOFHigh;
        private DevExpress.XtraEditors.TextEdit txtLOFLow;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Matrix grid bound to RiskInfo.RiskMatrices, with its first column hidden and fixed
        /// 40-pixel rows.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridMatrix;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewMatrix;
        private System.Windows.Forms.Panel panelRiskRating;
        private System.Windows.Forms.CheckBox chkAbsoluteScore;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label9;
        /// <summary>
        /// Category boxes for the risk rating method, filled from RiskCategory1 to RiskCategory4.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit txtCat4;
        private System.Windows.Forms.Label label8;
        private DevExpress.XtraEditors.TextEdit txtCat3;
        private System.Windows.Forms.Label label7;
        private DevExpress.XtraEditors.TextEdit txtCat2;
        private System.Windows.Forms.Label label6;
        private DevExpress.XtraEditors.TextEdit txtCat1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label lblRiskScore;
        private System.Windows.Forms.Label lblRating;
        /// <summary>
        /// Overall risk breakers, filled from RiskBreaker1 to RiskBreaker4 without a mask.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit txtBreaker4;
        private DevExpress.XtraEditors.TextEdit txtBreaker3;
        private DevExpress.XtraEditors.TextEdit txtBreaker2;
        private DevExpress.XtraEditors.TextEdit txtBreaker1;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSplitButton btnMap;
        private System.Windows.Forms.ToolStripMenuItem mnuColorCodeLOF;
        private System.Windows.Forms.ToolStripMenuItem mnuColorCodeCOF;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem mnuResetMap;
        /// <summary>
        /// Set as a pair from DividedByValue, with the percentage option checked when that flag is
        /// false.
        /// </summary>
        private System.Windows.Forms.RadioButton optDivideByValue;
        private System.Windows.Forms.RadioButton optDivideByPercentage;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// LOF and COF breaker boxes, which have no mask, unlike the divider boxes.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit txtCOFVeryHighBreaker;
        private DevExpress.XtraEditors.TextEdit txtCOFVeryLowBreaker;
        private DevExpress.XtraEditors.TextEdit txtCOFHighBreaker;
        private DevExpress.XtraEditors.TextEdit txtCOFLowBreaker;
        private DevExpress.XtraEditors.TextEdit txtLOFVeryHighBreaker;
        private DevExpress.XtraEditors.TextEdit txtLOFHighBreaker;
        private DevExpress.XtraEditors.TextEdit txtLOFLowBreaker;
        private DevExpress.XtraEditors.TextEdit txtLOFVeryLowBreaker;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label lblRest;
        private System.Windows.Forms.GroupBox groupBox3;
        /// <summary>
        /// One of four scope options, chosen from RiskScope in InitControlAsync.
        /// </summary>
        private System.Windows.Forms.RadioButton optScopeSelection;
        private System.Windows.Forms.RadioButton optScopeAllAssets;
        private System.Windows.Forms.GroupBox groupBox4;
        /// <summary>
        /// Mirror LOFUsePeakValue and COFUsePeakValue from the RiskInfo.
        /// </summary>
        private System.Windows.Forms.CheckBox chkPeakLOF;
        private System.Windows.Forms.CheckBox chkPeakCOF;
        private System.Windows.Forms.RadioButton optScopeSavedSelection;
        /// <summary>
        /// Holds selection file names without extension. The entry matching RiskInfo.SavedSelection
        /// is preselected.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbSelection;
        private System.Windows.Forms.ToolStripButton btnLOFSelectAll;
        private System.Windows.Forms.ToolStripButton btnCOFSelectAll;
        /// <summary>
        /// Holds the names of queries for the current asset type. The entry matching
        /// RiskInfo.SavedQuery is preselected.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbQuery;
        private System.Windows.Forms.RadioButton optScopeSavedQuery;
    }
}
