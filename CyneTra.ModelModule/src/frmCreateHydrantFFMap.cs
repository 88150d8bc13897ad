/*
 * Collects display settings for a hydrant fire-flow map, saves them into the shared
 * FireflowOption, and then builds that map on a background worker. Init fills the combo boxes,
 * ReadData copies the stored options into the controls, and ControlStatus keeps the dependent
 * controls enabled or disabled as the user edits. The Create button calls SaveData, checks the
 * hydrant layer and ID field, and starts a progress form whose worker runs DoWorkCreateMap. That
 * method reads control values on the UI dispatcher and blocks on CreateHydrantsAsync.
 * CreateHydrantsAsync refills the HydrantDisplay layer with hydrants that have fire-flow records
 * and picks a renderer, using ColorCodeBooleanField for the critical node and pipe fields.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;

using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.AssetModule;
using CyneTra.AquaView.Contracts;

using App = CyneTra.Application;

namespace CyneTra.ModelModule
{
    internal class frmCreateHydrantFFMap : Form
    {
        /// <summary>
        /// Supplies both the options, which are read and written back, and the fire-flow results in
        /// FireflowRecords; it is assigned only in Init, so Init must run before the form is used.
        /// </summary>
        private FireflowZoneInfo m_pDataInfo;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.CheckBox chkUnit;
        private System.Windows.Forms.CheckBox chkLabel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cmbDecimal;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox cmbPressureField;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// True from the start of Init until ReadData has pushed the stored options into the
        /// controls.
        /// </summary>
        private bool m_bInit = false;
        private System.ComponentModel.IContainer? components = null;
        public frmCreateHydrantFFMap()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be called before showing the form; it returns ReadData's result, which is always
        /// true.
        /// </summary>
        public bool Init(FireflowZoneInfo pDataInfo)
        {
            m_bInit = true;
            m_pDataInfo = pDataInfo;

            // Only 0, 1 and 2 decimals are offered; ReadData writes the stored value as text and
            // SaveData parses it back.
            cmbDecimal.Items.Clear();
            cmbDecimal.Items.Add("0");
            cmbDecimal.Items.Add("1");
            cmbDecimal.Items.Add("2");

            // Item order is load-bearing: SelectedIndex is cast directly to FireflowDisplayField,
            // and the trailing names are the enum names that CreateHydrantsAsync compares against
            // and uses as field names, so any reorder or insert must match the enum.
            cmbPressureField.Items.Clear();
            cmbPressureField.Items.Add("Safety Rating");//SafetyRating
            cmbPressureField.Items.Add("Fireflow Required");//FireflowRequired
            cmbPressureField.Items.Add("Available Fireflow");//AvailableFireflow
            cmbPressureField.Items.Add("Precent Required");//PrecentRequired
            cmbPressureField.Items.Add("Static Pressure");//StaticPressure
            cmbPressureField.Items.Add("Residual Pressure");//ResidualPressure
            cmbPressureField.Items.Add("Max Fireflow");//MaxFireflow            
            cmbPressureField.Items.Add("Critical Node");//CriticalNode
            cmbPressureField.Items.Add("Critical Pressure");//CriticalPressure
            cmbPressureField.Items.Add("Critical Pipe");//CriticalPipe
            cmbPressureField.Items.Add("Critical Velocity");//CriticalVelocity

            return ReadData();
        }
        private bool ReadData()
        {
            // A missing option set gets a default one, so the reads below and the later SaveData
            // and click handler never meet a null FireflowOption.
            if (m_pDataInfo.FireflowOption == null)
                m_pDataInfo.FireflowOption = new FireflowOption();

            // Setting SelectedIndex raises SelectedIndexChanged, and changing Checked raises
            // CheckedChanged, so ControlStatus runs here and the enabled states match the loaded
            // options; the stored value must lie in 0..10 to be a valid index.
            cmbPressureField.SelectedIndex = (int)m_pDataInfo.FireflowOption.DisplayField;
            chkLabel.Checked = m_pDataInfo.FireflowOption.Label;
            chkUnit.Checked = m_pDataInfo.FireflowOption.Unit;
            cmbDecimal.Text = m_pDataInfo.FireflowOption.Decimal.ToString();
            m_bInit = false;

            return true;
        }
        private bool SaveData()
        {
            // Writes straight back into the shared FireflowOption, so the choices persist even if
            // the checks in okButton_Click then stop the map run.
            m_pDataInfo.FireflowOption.DisplayField = (FireflowDisplayField)cmbPressureField.SelectedIndex;
            m_pDataInfo.FireflowOption.Label = chkLabel.Checked;
            m_pDataInfo.FireflowOption.Unit = chkUnit.Checked;
            // Unparsable text falls back to 0 decimals; for example "2" later rounds 12.345 to
            // 12.35.
            m_pDataInfo.FireflowOption.Decimal = CyneTra.Core.Utl.StringHandling.Str2Int(cmbDecimal.Text, 0);

            return true;
        }
        /// <summary>
        /// SaveData runs before the checks so settings are kept even when validation fails; the
        /// hydrant layer and ID field are not edited on this form and come from the stored options.
        /// </summary>
        private async void okButton_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            if (string.IsNullOrEmpty(this.m_pDataInfo.FireflowOption.HydrantLayer))
            {
                MessageBox.Show("Hydrant layer is empty.", "Hydrant Fire Flow Map");
                return;
            }
            if (string.IsNullOrEmpty(this.m_pDataInfo.FireflowOption.HydrantIDFld))
            {
                MessageBox.Show("Hydrant ID Field is empty.", "Hydrant Fire Flow Map");
                return;
            }

            // Cancelable lets the user stop the run; the insert loop in CreateHydrantsAsync polls
            // CancellationPending.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Meter Pressure Map Status");
            pProgressInfo.Cancelable = true;

            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // The work handler is attached before frm.Init so it is in place whenever the progress
            // form starts its worker; the form is shown modeless and this handler returns at once.
            frm.BackgroundWorker.DoWork += DoWorkCreateMap;
            if (!frm.Init(pProgressInfo, true))
                return;

            frm.Show();
        }
        /// <summary>
        /// Runs on the BackgroundWorker thread, so it gathers control values and the layer through
        /// the WPF dispatcher, then blocks until the map is built.
        /// </summary>
        private void DoWorkCreateMap(object sender, DoWorkEventArgs e)
        {
            try
            {
                string sLayer = this.m_pDataInfo.FireflowOption.HydrantLayer;
                string sHydrantIDFld = this.m_pDataInfo.FireflowOption.HydrantIDFld;
                bool bLabel = false;
                bool bUnit = false;
                FireflowDisplayField nDisplayFld = this.m_pDataInfo.FireflowOption.DisplayField;

                FeatureLayer pDemandLayer = null;
                // Invoke is synchronous, so bLabel, bUnit, pDemandLayer and nDisplayFld are set
                // before the code below continues; the return inside only leaves the lambda.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    bLabel = this.chkLabel.Checked;
                    bUnit = this.chkUnit.Checked;
                    pDemandLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pDemandLayer == null)
                    {
                        App.ServiceModule.ShowMsg("Could not find the hydrant layer.", MessageCategory.Error);
                        return;
                    }

                    // Re-reads the display field from the combo, overriding the value taken from
                    // FireflowOption above.
                    nDisplayFld = (FireflowDisplayField)this.cmbPressureField.SelectedIndex;            
                }));

                BackgroundWorker worker = sender as BackgroundWorker;
                // The progress form's shared status object receives the worker and event args so
                // CreateHydrantsAsync can report progress and flag cancellation.
                ProgressStatusInfo pStatus = CyneTra.AssetModule.frmCreateProgressStatus.GetInstance().StatusInfo;
                pStatus.Worker = worker;
                pStatus.WorkEventArgs = e;
                pStatus.Message = "Creating hydrant fire flow map...";

                Task t = this.CreateHydrantsAsync(pDemandLayer, sHydrantIDFld, nDisplayFld, bLabel,bUnit, this.m_pDataInfo.FireflowOption.Decimal, pStatus);
                // Polls every 100 ms and pumps WinForms messages while waiting; an exception from
                // the task surfaces from Wait and is shown by the catch below.
                while(t.Wait(100)==false)
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                App.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }
        /// <summary>
        /// Copies each hydrant with a fire-flow record into HydrantDisplay, rounding numeric
        /// results to nDecimal places, then symbolizes and optionally labels that layer by
        /// nDisplayField. It returns quietly when there is no asset registration or active map
        /// view, and shows a message when there are no results.
        /// </summary>
        private async Task CreateHydrantsAsync(FeatureLayer pHydrantLayer, string sHydrantIDFld, FireflowDisplayField nDisplayField, bool bLabel, bool bUnit, int nDecimal, ProgressStatusInfo? pStatusInfo = null)
        {
            AssetRegInfo pRegInfo = App.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            MapView mapView = MapView.Active;
            if (mapView == null)
                return;

            string sMessageTitle = "Hydrant Fire Flow Map";
            if (this.m_pDataInfo == null || this.m_pDataInfo.FireflowRecords == null || this.m_pDataInfo.FireflowRecords.Count<1)
            {
                MessageBox.Show("Fire flow results are empty.", sMessageTitle);
                return;
            }

            // Keyed by hydrant ID text; each feature's ID field value, converted by DBObj2Str, is
            // looked up here.
            Dictionary<string, FireflowRecord> pFireflowDict = this.m_pDataInfo.GetFireflowDictionary();
            // Stays -1 only when no ID field name is given; okButton_Click already rejects an
            // empty name, so in this flow it is always resolved or the method exits.
            int nHydrantIDFld = -1;
            if (!string.IsNullOrEmpty(sHydrantIDFld))
            {
                int n = await LayerWrapper.FindFieldAsync(pHydrantLayer, sHydrantIDFld);
                nHydrantIDFld = n;
                if (nHydrantIDFld < 0)
                {
                    App.ServiceModule.ShowMsg("Could not find hydrant ID field '" + sHydrantIDFld + "'.", MessageCategory.Error);
                    return;
                }
            }

            //选中的那部分
            int nTotal = 0;
            // If the layer has a selection, only the selected hydrants are processed, and nTotal
            // is the selection count used for progress.
            RowCursor? pAssetCursor = null;
            await QueuedTask.Run(async () => {
                            
                Selection pSelection = pHydrantLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            });

            // With no selection, the whole layer is searched and its full row count becomes
            // nTotal.
            if (pAssetCursor == null)
            {
                long total = await LayerWrapper.GetCount(pHydrantLayer);
                nTotal = (int)total;

                RowCursor c = await LayerWrapper.Search(pHydrantLayer);
                pAssetCursor = c;
            }
            // An empty layer leaves any existing HydrantDisplay contents untouched.
            if (nTotal < 1 || pAssetCursor == null)
                return;

            // Unit system and flow unit are read here for the optional unit text on labels.
            bool bIsUSUnit = ModelWrapper.IsUSUnit();
            FlowUnit nFlowUnit = ModelWrapper.GetFlowUnit();

            try
            {
                int nCounter = 0;

                await QueuedTask.Run(async () =>
                {
                    // An existing HydrantDisplay layer is reused; otherwise a geodatabase named
                    // after the project key plus ".gdb" is created in the map's spatial reference
                    // and the layer is added from it. Any failure returns without drawing.
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("HydrantDisplay");
                    if (pLayer == null)
                    {
                        string sPath = App.ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath))
                            return;
                        sPath += ".gdb";

                        if (!GISTools.CreateHydrantGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                            return;

                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + @"\HydrantDisplay", "HydrantDisplay");
                    }
                    if (pLayer == null)
                        return;

                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    // An empty QueryFilter matches every row, so each run replaces the previous
                    // output instead of appending.
                    pFeatureClass.DeleteRows(new QueryFilter());

                    // A single row buffer is reused for every insert; every field it has is
                    // overwritten on each pass, and fields missing from the class are skipped by
                    // the FindField checks.
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                if (pStatusInfo.Worker.CancellationPending)//cancelled by user
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }
                                // nCounter counts every cursor row, including skipped ones; for
                                // example 37 of 150 gives 3700/150 = 24, and progress is reported
                                // only when it passes the highest value so far.
                                int nPercentComplete = 100 * nCounter / nTotal;
                                if (nPercentComplete > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = nPercentComplete;
                                    pStatusInfo.Worker.ReportProgress(nPercentComplete);
                                }
                                nCounter++;
                            }

                            // Hydrants with an empty ID, no matching record, or a null record are
                            // skipped and do not appear in the display layer.
                            Feature pF = (Feature)pAssetCursor.Current;
                            string sHydrantId = StringHandling.DBObj2Str(pF[nHydrantIDFld]);
                            if (string.IsNullOrEmpty(sHydrantId))
                            { continue; }

                            if (!pFireflowDict.ContainsKey(sHydrantId))
                            {
                                continue;
                            }
                            FireflowRecord? pFFRec = pFireflowDict[sHydrantId];
                            if (pFFRec == null)
                            {
                                continue;
                            }

                            Geometry pHydrantPoint = pF.GetShape();
                            rowBuffer["Shape"] = pHydrantPoint;
                            if (rowBuffer.FindField("HydrantID") >= 0)
                                rowBuffer["HydrantID"] = sHydrantId;

                            if (rowBuffer.FindField("SafetyRating") >= 0)
                                rowBuffer["SafetyRating"] = pFFRec.FireSaftyRating;
                            if (rowBuffer.FindField("FireflowRequired") >= 0)
                                rowBuffer["FireflowRequired"] = Math.Round((double)pFFRec.FireflowDemand, nDecimal);

                            if (rowBuffer.FindField("AvailableFireflow") >= 0)
                                rowBuffer["AvailableFireflow"] = Math.Round((double)pFFRec.FireAvailableFlow, nDecimal);

                            if (rowBuffer.FindField("PrecentRequired") >= 0)
                                rowBuffer["PrecentRequired"] = Math.Round((double)pFFRec.FFPercent, nDecimal);

                            if (rowBuffer.FindField("StaticPressure") >= 0)
                                rowBuffer["StaticPressure"] = Math.Round((double)pFFRec.StaticPressure, nDecimal);

                            if (rowBuffer.FindField("ResidualPressure") >= 0)
                                rowBuffer["ResidualPressure"] = Math.Round((double)pFFRec.ResPress, nDecimal);

                            if (rowBuffer.FindField("MaxFireflow") >= 0)
                                rowBuffer["MaxFireflow"] = Math.Round((double)(pFFRec.MFFlow == null ? 0 : pFFRec.MFFlow), nDecimal);

                            if (rowBuffer.FindField("CriticalNode") >= 0)
                                rowBuffer["CriticalNode"] = pFFRec.CJnt;

                            if (rowBuffer.FindField("CriticalPressure") >= 0)
                                rowBuffer["CriticalPressure"] = Math.Round((double)pFFRec.CPress, nDecimal);
                            if (rowBuffer.FindField("CriticalPipe") >= 0)
                                rowBuffer["CriticalPipe"] = pFFRec.CPipe;

                            if (rowBuffer.FindField("CriticalVelocity") >= 0)
                                rowBuffer["CriticalVelocity"] = Math.Round((double)pFFRec.CVel, nDecimal);

                            insertCursor.Insert(rowBuffer);
                        }
                        // Flush commits the buffered inserts before the renderer and labels are
                        // applied to the layer.
                        insertCursor.Flush();
                    }

                    CIMSymbolReference pDefaultSymRef = UDFMapping.GetDefaultHydrantSymbolRef(null);
                    // The enum name doubles as the HydrantDisplay field name and as the attribute
                    // in the Arcade label expression, so the two must match.
                    string sDisplayFld = nDisplayField.ToString();
                    // SafetyRating uses the system-safety coloring by layer name, critical node
                    // and pipe use the empty-versus-nonempty renderer, StaticPressure uses fixed
                    // pressure class breaks, and every other field uses ClassBreakRendererAsync.
                    if (sDisplayFld == "SafetyRating")
                    {
                        MappingTool.ColorCodeSystemSafety(true, "HydrantDisplay", sDisplayFld, pDefaultSymRef);
                    }
                    else if (sDisplayFld == "CriticalNode")
                    {
                        ColorCodeBooleanField(true, pLayer, sDisplayFld, bLabel, pDefaultSymRef);
                    }
                    else if (sDisplayFld == "CriticalPipe")
                    {
                        ColorCodeBooleanField(false, pLayer, sDisplayFld, bLabel, pDefaultSymRef);
                    }
                    else
                    {
                        if (sDisplayFld == "StaticPressure")
                        {
                            // Manual graduated-color breaks come from
                            // MappingTool.GetPressureClassBreaks on the default hydrant symbol.
                            CIMClassBreaksRenderer cimClassBreakRenderer = new CIMClassBreaksRenderer
                            {
                                ClassBreakType = ClassBreakType.GraduatedColor,
                                ClassificationMethod = ArcGIS.Core.CIM.ClassificationMethod.Manual,
                                Field = sDisplayFld,
                                Breaks = MappingTool.GetPressureClassBreaks(pDefaultSymRef!).ToArray(),
                                MinimumBreak = -9999999999.0,
                            };

                            pLayer?.SetRenderer(cimClassBreakRenderer);
                        }
                        else
                        {
                            await MappingTool.ClassBreakRendererAsync(pLayer!, sDisplayFld, pDefaultSymRef);
                        }

                        // Turning labels off returns from the lambda here, so the redraw below is
                        // not reached on this path.
                        if (bLabel == false)
                        {
                            pLayer!.SetLabelVisibility(false);
                            return;
                        }
                        else
                        {
                            string sUnit = "";
                            if (bUnit)
                            {
                                // The unit text depends on the display field, US or metric units,
                                // and the lower-cased flow unit name.
                                sUnit = FireflowOption.GetUnitLabel(nDisplayField, bIsUSUnit, nFlowUnit.ToString().ToLower());
                            }

                            pLayer!.SetLabelVisibility(true);
                            try
                            {
                                CIMFeatureLayer? lyrDefn = pLayer.GetDefinition() as CIMFeatureLayer;
                                if (lyrDefn == null)
                                    return;
                                // Only the first label class is rewritten; a layer with none keeps
                                // its labels unchanged.
                                List<CIMLabelClass> listLabelClasses = lyrDefn.LabelClasses.ToList();
                                CIMLabelClass? theLabelClass = listLabelClasses.FirstOrDefault();
                                if (theLabelClass == null)
                                    return;
                                if (string.IsNullOrEmpty(sUnit))
                                {
                                    theLabelClass.Expression = "return $feature." + sDisplayFld + ";";
                                }
                                else
                                {
                                    // For field AvailableFireflow and unit text U this builds
                                    // "return $feature.AvailableFireflow + ' U';".
                                    theLabelClass.Expression = "return $feature." + sDisplayFld + " + ' " + sUnit + "';";
                                }
                                pLayer.SetDefinition(lyrDefn);
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                    // Reached after the SafetyRating and critical-field branches, and after labels
                    // are set up when labelling is on.
                    mapView.RedrawAsync(true);
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the QueuedTask surface here as a single error message.
                App.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }
        /// <summary>
        /// Builds a unique-value renderer on sField in which only an empty-string value gets the
        /// green "No Critical" class and any other value falls to the red default "Has Critical"
        /// symbol, then shows or hides labels. It runs on the QueuedTask and returns that task; it
        /// does nothing when the field is missing or the layer is empty.
        /// </summary>
        private Task ColorCodeBooleanField(bool bCriticalNode, FeatureLayer featureLayer, string sField, bool bLabel = false, CIMSymbolReference? pDefaultSymRef = null)
        {

            Task t = QueuedTask.Run(async () =>
            {

                int nField = await LayerWrapper.FindFieldAsync(featureLayer, sField);
                if (nField < 0)
                    return;

                long total = await LayerWrapper.GetCount(featureLayer);
                if (total < 1)
                    return;

                // A null symbol falls back to the default hydrant symbol, so SetSymbolColor always
                // gets a base symbol.
                CIMSymbolReference? pSymbol = pDefaultSymRef;
                if (pSymbol == null)
                    pSymbol = UDFMapping.GetDefaultHydrantSymbolRef(null);

                List<CIMUniqueValue> listUniqueValuesNo = new List<CIMUniqueValue>
                {
                    new CIMUniqueValue { FieldValues = new[] { "" } }
                };
                CIMUniqueValueClass uniqueValueClassNo = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "No Critical " + (bCriticalNode ? "Nodes" : "Pipes"),
                    Patch = PatchShape.Default,
                    Symbol = MappingTool.SetSymbolColor(pSymbol!, ColorFactory.Instance.GreenRGB),
                    Visible = true,
                    Values = listUniqueValuesNo.ToArray()
                };

                List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassNo };

                CIMUniqueValueGroup uvg = new CIMUniqueValueGroup { Classes = listUniqueValueClasses.ToArray() };
                List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                // UseDefaultSymbol is what makes every value other than the empty string draw red;
                // without it those features would not be drawn.
                CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "Has Critical " + (bCriticalNode ? "Nodes" : "Pipes"),
                    DefaultSymbol = MappingTool.SetSymbolColor(pSymbol!, ColorFactory.Instance.RedRGB),
                    Groups = listUniqueValueGroups.ToArray(),
                    Fields = new[] { sField },
                };

                featureLayer.SetRenderer(uvr);

                if (bLabel == false)
                {
                    featureLayer.SetLabelVisibility(false);
                    return;
                }
                else
                {
                    featureLayer.SetLabelVisibility(true);

                    CIMFeatureLayer? lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
                    if (lyrDefn == null)
                        return;
                    List<CIMLabelClass> listLabelClasses = lyrDefn.LabelClasses.ToList();
                    CIMLabelClass? theLabelClass = listLabelClasses.FirstOrDefault();
                    if (theLabelClass == null)
                        return;
                    // Labels show the raw field value with no unit text, matching ControlStatus
                    // disabling the unit box for these fields.
                    theLabelClass.Expression = "return $feature." + sField + ";";
                    featureLayer.SetDefinition(lyrDefn);
                }
            });

            return t;
        }
        /// <summary>
        /// Labels are disabled only for SafetyRating; unit and decimal are disabled for
        /// SafetyRating, CriticalNode and CriticalPipe and otherwise follow chkLabel.Checked, so
        /// for Static Pressure with labels unchecked both stay disabled. Disabling a box does not
        /// clear its checked state.
        /// </summary>
        private void ControlStatus()
        {
            FireflowDisplayField nDisplayFld = (FireflowDisplayField)this.cmbPressureField.SelectedIndex;
            chkLabel.Enabled = nDisplayFld != FireflowDisplayField.SafetyRating;

            chkUnit.Enabled = (nDisplayFld == FireflowDisplayField.SafetyRating || nDisplayFld == FireflowDisplayField.CriticalNode || nDisplayFld == FireflowDisplayField.CriticalPipe) ? false : chkLabel.Checked;
            cmbDecimal.Enabled = (nDisplayFld == FireflowDisplayField.SafetyRating || nDisplayFld == FireflowDisplayField.CriticalNode || nDisplayFld == FireflowDisplayField.CriticalPipe) ? false : chkLabel.Checked;
        }
        private void chkLabel_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
        }
        private void cmbPressureField_SelectedIndexChanged(object sender, EventArgs e)
        {
            ControlStatus();
        }
        /// <summary>
        /// Releases designer components only on an explicit dispose, then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout; it also wires the handlers for okButton, chkLabel and cmbPressureField,
        /// and cmbPressureField is DropDownList so it accepts only its listed items.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.chkUnit = new System.Windows.Forms.CheckBox();
            this.chkLabel = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cmbDecimal = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cmbPressureField = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(261, 187);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "Create";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // chkUnit
            // 
            this.chkUnit.AutoSize = true;
            this.chkUnit.Location = new System.Drawing.Point(227, 76);
            this.chkUnit.Name = "chkUnit";
            this.chkUnit.Size = new System.Drawing.Size(102, 24);
            this.chkUnit.TabIndex = 42;
            this.chkUnit.Text = "Show units";
            this.chkUnit.UseVisualStyleBackColor = true;
            // 
            // chkLabel
            // 
            this.chkLabel.AutoSize = true;
            this.chkLabel.Location = new System.Drawing.Point(18, 76);
            this.chkLabel.Name = "chkLabel";
            this.chkLabel.Size = new System.Drawing.Size(123, 24);
            this.chkLabel.TabIndex = 41;
            this.chkLabel.Text = "Display labels";
            this.chkLabel.UseVisualStyleBackColor = true;
            this.chkLabel.CheckedChanged += new System.EventHandler(this.chkLabel_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(18, 114);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(67, 20);
            this.label5.TabIndex = 70;
            this.label5.Text = "Decimal:";
            // 
            // cmbDecimal
            // 
            this.cmbDecimal.FormattingEnabled = true;
            this.cmbDecimal.Location = new System.Drawing.Point(144, 111);
            this.cmbDecimal.Name = "cmbDecimal";
            this.cmbDecimal.Size = new System.Drawing.Size(67, 28);
            this.cmbDecimal.TabIndex = 69;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cmbPressureField);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.chkLabel);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.chkUnit);
            this.groupBox2.Controls.Add(this.cmbDecimal);
            this.groupBox2.Location = new System.Drawing.Point(16, 17);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(356, 150);
            this.groupBox2.TabIndex = 71;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Display Settings";
            // 
            // cmbPressureField
            // 
            this.cmbPressureField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPressureField.FormattingEnabled = true;
            this.cmbPressureField.Location = new System.Drawing.Point(145, 35);
            this.cmbPressureField.Name = "cmbPressureField";
            this.cmbPressureField.Size = new System.Drawing.Size(200, 28);
            this.cmbPressureField.TabIndex = 71;
            this.cmbPressureField.SelectedIndexChanged += new System.EventHandler(this.cmbPressureField_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(95, 20);
            this.label2.TabIndex = 72;
            this.label2.Text = "Display field:";
            // 
            // frmCreateHydrantFFMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(388, 240);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateHydrantFFMap";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Hydrant Fire Flow Map";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
