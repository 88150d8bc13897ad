/*
 * Shows and edits the rows of a CSV training table for one of three machine-learning tasks, picked
 * by the MLAppType passed to Init. Init stores the task and the project folder, then ReadData
 * finds the task's CSV file, parses it into a typed list and binds that list directly to the grid.
 * Every toolbar handler gets the same list back by casting grid.DataSource to the task's row type,
 * so Add, Delete, Import, Save and Predict all work on one shared list. Save writes the list to
 * the project folder, and for demand forecast it first moves a random tenth of the rows into a
 * separate test file. Train, Report and F1 hand the current task over to AssetModule.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CsvHelper;
using CsvHelper.Configuration;

using DevExpress.XtraGrid.Views.Grid;

using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule
{ 
    /// <summary>
    /// Init must run before the toolbar is used, because every handler switches on m_nAppType and
    /// expects the list that Init bound to the grid.
    /// </summary>
    public class frmAssetMLModelBuilder : Form
    {
        public frmAssetMLModelBuilder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The selected task. Only Init sets it, and each handler uses it to know which row type
        /// grid.DataSource holds.
        /// </summary>
        private MLAppType m_nAppType;
        /// <summary>
        /// The project folder. It is searched first for the model file, and every saved CSV is
        /// written there by adding a backslash and a fixed file name.
        /// </summary>
        private string m_sProjectPath;

        /// <summary>
        /// Returns ReadData's result, so false means no list is bound and the toolbar handlers find
        /// nothing to cast. Any other task value keeps the plain title, and ReadData's default
        /// branch then fails.
        /// </summary>
        public bool Init(MLAppType nAppType, string sPojectPath)
        {
            m_nAppType = nAppType;
            m_sProjectPath = sPojectPath;

            this.Text = "ML Model Builder";
            switch (nAppType)
            {
                case MLAppType.DemandForcast:
                    this.Text += " - Demand Forecast";
                    break;
                case MLAppType.AnormalyDetection:
                    this.Text += " - Anomaly Detection";
                    break;
                case MLAppType.TimeseriesForecast:
                    this.Text += " - TS Pattern Prediction";
                    break;
            }

            return ReadData();
        }

        List<DFModelInput> ReadDFModel(string sModelFile)
        {
          
            // Each header is lower-cased before it is matched to a DFModelInput property, so
            // headers in any letter case still map to the properties. That includes the header row
            // that ProduceDFCSVFile writes from property names.
            var config = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
            {
                PrepareHeaderForMatch = (PrepareHeaderForMatchArgs args) => args.Header.ToLower()
            };
            using (var reader = new StreamReader(sModelFile))
            using (var csv = new CsvReader(reader, config))
            {
                // ToList reads the whole file while the reader is still open. Parse or IO errors
                // are not caught here; they propagate to ReadData or btnImport_Click, which show
                // the exception message.
                var entities = csv.GetRecords<DFModelInput>().ToList();
                if (entities == null)
                {
                    ServiceModule.ShowMsg("Could not read model file: " + sModelFile, MessageCategory.Error);
                    return null;
                }
                return entities;
            }
        }

        List<ADModelInput> ReadADModel(string sModelFile)
        {
            // This uses CsvHelper's default configuration without the lower-casing rule that
            // demand forecast files get. The false argument is the leaveOpen flag, so the stream
            // is closed together with the CSV reader.
            using (var reader = new StreamReader(sModelFile))
            using (var csv = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture,false))
            {
                var entities = csv.GetRecords<ADModelInput>().ToList();
                if (entities == null)
                {
                    ServiceModule.ShowMsg("Could not read model file: " + sModelFile, MessageCategory.Error);
                    return null;
                }
                return entities;
            }
        }

        List<TSModelInput> ReadTSModel(string sModelFile)
        {
            // Works like ReadADModel, but maps rows to TSModelInput.
            using (var reader = new StreamReader(sModelFile))
            using (var csv = new CsvReader(reader, System.Globalization.CultureInfo.InvariantCulture, false))
            {
                var entities = csv.GetRecords<TSModelInput>().ToList();
                if (entities == null)
                {
                    ServiceModule.ShowMsg("Could not read model file: " + sModelFile, MessageCategory.Error);
                    return null;
                }
                return entities;
            }
        }



        /// <summary>
        /// Looks in three places and loads the first file that exists. For project folder P and
        /// demand forecast it tries P\demand_forecast_model.csv, then the same name in the template
        /// folder under CommonApplicationData, then the one under the per-user ApplicationData. If
        /// none exists, the message names the per-user path, because that was the last one tried.
        /// </summary>
        private bool ReadData()
        {
            try
            {
                string sModelFile = "";
                // The shared template folder is checked before the per-user one, so the shared
                // copy wins when both exist.
                string sCommon = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AquaTwin\Template\";
                string sApp =Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AquaTwin\Template\";


                switch (m_nAppType)
                {
                    case MLAppType.DemandForcast:
                        sModelFile = m_sProjectPath + @"\demand_forecast_model.csv";
                        if (!File.Exists(sModelFile))
                            sModelFile = sCommon + "demand_forecast_model.csv";
                        if (!File.Exists(sModelFile))
                            sModelFile = sApp + "demand_forecast_model.csv";

                        if (!File.Exists(sModelFile))
                        { 
                            ServiceModule.ShowMsg("Could not locate the model file: "+ sModelFile, MessageCategory.Error);
                            return false;
                        }

                        // The parsed list instance itself becomes the data source, which lets Add,
                        // Delete and the demand forecast save change it in place.
                        var dfEntities = ReadDFModel(sModelFile);
                        if (dfEntities == null)
                            return false;
                        grid.DataSource = dfEntities;
                        break;
                    case MLAppType.AnormalyDetection:
                        sModelFile = Path.Combine(m_sProjectPath, "anomaly_detection_model.csv");
                        if (!File.Exists(sModelFile))
                            sModelFile = sCommon + "anomaly_detection_model.csv";
                        if (!File.Exists(sModelFile))
                            sModelFile = sApp + "anomaly_detection_model.csv";

                        if (!File.Exists(sModelFile))
                        {
                            ServiceModule.ShowMsg("Could not locate the model file: " + sModelFile, MessageCategory.Error);
                            return false;
                        }

                        var adEntities = ReadADModel(sModelFile);
                        if (adEntities == null)
                            return false;
                        grid.DataSource = adEntities;
                        break;
                    case MLAppType.TimeseriesForecast:
                        sModelFile = m_sProjectPath + @"\timeseries_forecast_model.csv";
                        if (!File.Exists(sModelFile))
                            sModelFile = sCommon + "timeseries_forecast_model.csv";
                        if (!File.Exists(sModelFile))
                            sModelFile = sApp + "timeseries_forecast_model.csv";

                        if (!File.Exists(sModelFile))
                        {
                            ServiceModule.ShowMsg("Could not locate the model file: " + sModelFile, MessageCategory.Error);
                            return false;
                        }
                        var tsEntities = ReadTSModel(sModelFile);
                        if (tsEntities == null)
                            return false;
                        grid.DataSource = tsEntities;
                        break;
                    
                    // Any other task, including FailurePrediction, binds nothing and reports
                    // failure.
                    default: return false;
                }



                // Makes the grid finish initializing against the new data source before the view
                // options below are set.
                grid.ForceInitialize();

                gridView1.OptionsView.ShowGroupPanel = false;
                // Only demand forecast has a branch in btnPredict_Click, so the button is turned
                // off for the other tasks.
                btnPredict.Enabled = m_nAppType == MLAppType.DemandForcast;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the file checks or CSV parsing end up here. Nothing new is bound
                // in that case.
                ServiceModule.ShowMsg("Could not load data. "+ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Appends a row with default property values to the bound list. A plain List raises no
        /// change events, so the grid shows the new row only after the RefreshData at the end.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            switch (m_nAppType)
            {
                // FailurePrediction has no grid data, so the method returns before the refresh.
                case MLAppType.FailurePrediction: return;
                case MLAppType.DemandForcast:
                    List<DFModelInput> dfEntities = grid.DataSource as List<DFModelInput>;
                    if (dfEntities == null)
                        return;
                    dfEntities.Add(new DFModelInput());
                    break;
                case MLAppType.AnormalyDetection:
                    List<ADModelInput> adEntities = grid.DataSource as List<ADModelInput>;
                    if (adEntities == null)
                        return;
                    adEntities.Add(new ADModelInput());
                    break;
                case MLAppType.TimeseriesForecast:
                    List<TSModelInput> tsEntities = grid.DataSource as List<TSModelInput>;
                    if (tsEntities == null)
                        return;
                    tsEntities.Add(new TSModelInput());
                    break;
            }
            gridView1.RefreshData();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Nothing is focused, for example when the grid is empty.
            if (gridView1.GetFocusedRow() == null)
                return;

            switch (m_nAppType)
            {
                case MLAppType.FailurePrediction: return;
                case MLAppType.DemandForcast:
                    // The focused row object is the same instance held in the bound list, so
                    // Remove by reference deletes exactly that row. A row of another type fails
                    // the cast, and nothing is removed.
                    DFModelInput dfEntityObj = gridView1.GetFocusedRow() as DFModelInput;
                    if (dfEntityObj == null)
                        return;

                    List<DFModelInput> dfEntities = grid.DataSource as List<DFModelInput>;
                    if (dfEntities == null)
                        return;
                    dfEntities.Remove(dfEntityObj);
                    break;
                case MLAppType.AnormalyDetection:
                    ADModelInput adEntityObj = gridView1.GetFocusedRow() as ADModelInput;
                    if (adEntityObj == null)
                        return;

                    List<ADModelInput> adEntities = grid.DataSource as List<ADModelInput>;
                    if (adEntities == null)
                        return;
                    adEntities.Remove(adEntityObj);
                    break;
                case MLAppType.TimeseriesForecast:
                    TSModelInput tsEntityObj = gridView1.GetFocusedRow() as TSModelInput;
                    if (tsEntityObj == null)
                        return;

                    List<TSModelInput> tsEntities = grid.DataSource as List<TSModelInput>;
                    if (tsEntities == null)
                        return;
                    tsEntities.Remove(tsEntityObj);
                    break;
            }
            gridView1.RefreshData();
        }

        /// <summary>
        /// Always saves into the project folder, even when the data came from a template folder.
        /// After a save, ReadData finds the project copy first.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            string sCSVFile = "";
            switch (m_nAppType)
            {
                case MLAppType.FailurePrediction: break;
                case MLAppType.DemandForcast:
                    List<DFModelInput> dfEntities = grid.DataSource as List<DFModelInput>;
                    if (dfEntities == null)
                        return;
                    sCSVFile = m_sProjectPath+ @"\demand_forecast_model.csv";
                    // ProduceDFModel moves the test rows out of the bound list. After a save the
                    // list holds only training rows, and RefreshData makes the grid show that.
                    if (ProduceDFModel(dfEntities, sCSVFile, m_sProjectPath + @"\demand_forecast_testing.csv"))
                    {
                        gridView1.RefreshData();
                        ServiceModule.ShowMsg("Demand forecast model has been saved to " + sCSVFile, MessageCategory.Error);

                    }
                    break;
                case MLAppType.AnormalyDetection:
                    List<ADModelInput> adEntities =grid.DataSource as List<ADModelInput>;
                    if (adEntities == null)
                        return;
                    sCSVFile = m_sProjectPath + @"\anomaly_detection_model.csv";
                    // Anomaly detection and timeseries saves write every row with no test split.
                    // The list does not change, so no refresh follows.
                    if (ProduceADCSVFile(adEntities, sCSVFile))
                    {
                        ServiceModule.ShowMsg("Anomaly detection model has been saved to " + sCSVFile, MessageCategory.Error);

                    }
                    break;
                case MLAppType.TimeseriesForecast:
                    List<TSModelInput> tsEntities = grid.DataSource as List<TSModelInput>;
                    if (tsEntities == null)
                        return;
                    sCSVFile = m_sProjectPath + @"\timeseries_forecast_model.csv";
                    if (ProduceTSCSVFile(tsEntities, sCSVFile))
                    {
                        ServiceModule.ShowMsg("Timeseries forecast model has been saved to " + sCSVFile, MessageCategory.Error);


                    }
                    break;
            }
        }

        /// <summary>
        /// Writes every current row to the prediction input file, with no split and without
        /// touching the list.
        /// </summary>
        private void btnPredict_Click(object sender, EventArgs e)
        {
            string sCSVFile = "";
            switch (m_nAppType)
            {
                case MLAppType.FailurePrediction: break;
                case MLAppType.DemandForcast:
                    List<DFModelInput> entities = grid.DataSource as List<DFModelInput>;
                    if (entities == null)
                        return;
                    sCSVFile = m_sProjectPath + @"\demand_forecast_prediction.csv";
                    if (ProduceDFCSVFile(entities, sCSVFile))
                    {
                        ServiceModule.ShowMsg("Demand forecast prediction input has been saved to " + sCSVFile, MessageCategory.Error);

                    }
                    break;
            }

            
        }

        /// <summary>
        /// Test size is Convert.ToInt32(total * 0.1), which rounds halves to even: 25 rows give
        /// 2.5, so 2 test rows; 35 rows give 3.5, so 4; fewer than 5 rows give 0. The chosen rows
        /// are removed from modelInput, which is the list bound to the grid, so the caller sees
        /// only the training rows afterwards.
        /// </summary>
        private bool ProduceDFModel(List<DFModelInput> modelInput,  string csvFile,string testFile)
        {
            if (modelInput == null || modelInput.Count < 1)
                return false;

            int total = modelInput.Count;
            int test = Convert.ToInt32(total * 0.1);
            List<DFModelInput> testInput = new List<DFModelInput>();
            Random  rnd = new Random();
            int idx = 0;
            // Each pass removes one row, so the loop runs exactly test times and leaves total -
            // test rows in modelInput.
            while(modelInput.Count > total - test)
            {
                // The upper bound of Next is exclusive, so idx is always a valid index into the
                // shrinking list. No row is picked twice.
                idx = rnd.Next(0, modelInput.Count);
                testInput.Add(modelInput[idx]);
                modelInput.RemoveAt(idx);
            }

            // The return values are ignored. With zero test rows the second call writes nothing,
            // so any earlier test file stays as it was, and this method still returns true.
            ProduceDFCSVFile(modelInput, csvFile); 
            ProduceDFCSVFile(testInput, testFile);

            return true;
        }

        /// <summary>
        /// Writes a header of public property names, then one line per row using the same
        /// properties array, so values line up under their headers. A null or empty list writes
        /// nothing and returns false. An existing file is overwritten.
        /// </summary>
        private bool ProduceDFCSVFile(List<DFModelInput> modelInput, string csvFile)
        {

            if (modelInput == null || modelInput.Count < 1)
                return false;
            string strLine = "";

           // The property list comes from the first row's runtime type and is reused for every
           // row.
           var properties= modelInput.First().GetType().GetProperties();

            strLine = String.Join(",", properties.Select(prop => prop.Name));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(strLine);
            foreach(DFModelInput entityObject in modelInput)
            {
                strLine = String.Join(",", properties.Select(prop => ToCsvField(prop.GetValue(entityObject, null))));
                sb.AppendLine(strLine);
            }

            File.WriteAllText(csvFile, sb.ToString());


            return true;
        }


        /// <summary>
        /// Uses the same CSV layout as ProduceDFCSVFile, for ADModelInput rows.
        /// </summary>
        private bool ProduceADCSVFile(List<ADModelInput> modelInput, string csvFile)
        {

            if (modelInput == null || modelInput.Count < 1)
                return false;
            string strLine = "";

            var properties = modelInput.First().GetType().GetProperties();

            strLine = String.Join(",", properties.Select(prop => prop.Name));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(strLine);
            foreach (ADModelInput entityObject in modelInput)
            {
                strLine = String.Join(",", properties.Select(prop => ToCsvField(prop.GetValue(entityObject, null))));
                sb.AppendLine(strLine);
            }

            File.WriteAllText(csvFile, sb.ToString());


            return true;
        }

        /// <summary>
        /// Uses the same CSV layout as ProduceDFCSVFile, for TSModelInput rows.
        /// </summary>
        private bool ProduceTSCSVFile(List<TSModelInput> modelInput, string csvFile)
        {

            if (modelInput == null || modelInput.Count < 1)
                return false;
            string strLine = "";

            var properties = modelInput.First().GetType().GetProperties();

            strLine = String.Join(",", properties.Select(prop => prop.Name));

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(strLine);
            foreach (TSModelInput entityObject in modelInput)
            {
                strLine = String.Join(",", properties.Select(prop => ToCsvField(prop.GetValue(entityObject, null))));
                sb.AppendLine(strLine);
            }

            File.WriteAllText(csvFile, sb.ToString());


            return true;
        }

        /// <summary>
        /// Formats with InvariantCulture, so 3.5 is written as 3.5 in every locale, never as 3,5,
        /// which would split into two fields. A value that contains a comma, quote or line break is
        /// wrapped in quotes, and inner quotes are doubled, so a"b becomes "a""b". A null value
        /// becomes an empty field.
        /// </summary>
        private static string ToCsvField(object value)
        {
            string s = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            if (s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                s = "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }

        /// <summary>
        /// Opens the report for the current task. Tasks without a branch do nothing.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            switch (m_nAppType)
            {
                case MLAppType.DemandForcast:
                    AssetModule.AssetRiskDetailReport(DetailReportType.LoadForecastResult, null, "", -1);
                    break;
                case MLAppType.AnormalyDetection:
                    AssetModule.LaunchAnomalyDetectionReport();
                    break;
                case MLAppType.TimeseriesForecast:
                    AssetModule.LaunchTSForecastReport();
                    break;
            }

        }

        /// <summary>
        /// Replaces the bound list with the rows of the chosen file, parsed as the current task's
        /// row type. The file is not copied to the project folder until Save.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "ML Model File (*.csv)|*.csv";
            if (dlg.ShowDialog() != DialogResult.OK)
                return;

            string sModelFile = dlg.FileName;
            // Checks again that the chosen path exists; if not, the current list stays bound.
            if (!File.Exists(sModelFile))
                return;


            try
            {
            switch (m_nAppType)
            {
                case MLAppType.DemandForcast:
                    var dfEntities = ReadDFModel(sModelFile);
                    if (dfEntities == null)
                        return;
                    grid.DataSource = dfEntities;
                    break;
                case MLAppType.AnormalyDetection:
                    var adEntities = ReadADModel(sModelFile);
                    if (adEntities == null)
                        return;
                    grid.DataSource = adEntities;
                    break;
                case MLAppType.TimeseriesForecast:
                    var tsEntities = ReadTSModel(sModelFile);
                    if (tsEntities == null)
                        return;
                    grid.DataSource = tsEntities;
                    break;
                default: return;

            }
            }
            catch (Exception ex)
            {
                // On a parse error the previous list stays bound, and the method returns before
                // the refresh.
                ServiceModule.ShowMsg("Could not load data. " + ex.Message, MessageCategory.Error);
                return;
            }

            // Reached only after a new list has been bound.
            gridView1.RefreshData();

        }

        /// <summary>
        /// Passes only the task type. No grid data is handed over here.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            switch (m_nAppType)
            {
                case MLAppType.DemandForcast:
                    AssetModule.RunAutoML(MLAppType.DemandForcast);
                    break;
                case MLAppType.AnormalyDetection:
                    AssetModule.RunAutoML(MLAppType.AnormalyDetection);
                    break;
                case MLAppType.TimeseriesForecast:
                    AssetModule.RunAutoML(MLAppType.TimeseriesForecast);
                    break;
            }
        }

        /// <summary>
        /// KeyPreview is set to true in InitializeComponent, so this handler gets F1 even while the
        /// grid has focus.
        /// </summary>
        private void frmAssetMLModelBuilder_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowAssetHelp(this, 7);
        }

        /// <summary>
        /// Its DataSource holds a List of DFModelInput, ADModelInput or TSModelInput rows, set by
        /// ReadData or btnImport_Click and read back by casting in each handler.
        /// </summary>
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnImport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnPredict;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripButton btnRun;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer component container along with the form.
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
        /// Builds the layout. The grid fills the client area under the toolbar, which holds Import,
        /// Add, Delete, Save, Predict, Train and Report in that order, each wired to its handler
        /// above. KeyPreview and the KeyUp handler are set here as well.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetMLModelBuilder));
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnImport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnPredict = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(10, 27);
            this.grid.MainView = this.gridView1;
            this.grid.Margin = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.grid.Name = "grid";
            this.grid.Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            this.grid.Size = new System.Drawing.Size(780, 523);
            this.grid.TabIndex = 12;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.DetailHeight = 437;
            this.gridView1.GridControl = this.grid;
            this.gridView1.Name = "gridView1";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnImport,
            this.toolStripSeparator1,
            this.btnAdd,
            this.btnDelete,
            this.toolStripSeparator2,
            this.btnSave,
            this.btnPredict,
            this.toolStripSeparator3,
            this.btnRun,
            this.btnReport});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(780, 27);
            this.toolStrip1.TabIndex = 11;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnImport
            // 
            this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(78, 24);
            this.btnImport.Text = "Import";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.White;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 24);
            this.btnSave.Text = "Save as Training Model";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnPredict
            // 
            this.btnPredict.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPredict.Image = ((System.Drawing.Image)(resources.GetObject("btnPredict.Image")));
            this.btnPredict.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPredict.Name = "btnPredict";
            this.btnPredict.Size = new System.Drawing.Size(29, 24);
            this.btnPredict.Text = "Create Prediction Input";
            this.btnPredict.Click += new System.EventHandler(this.btnPredict_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(65, 24);
            this.btnRun.Text = "Train";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(78, 24);
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // frmAssetMLModelBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 562);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmAssetMLModelBuilder";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ML Model Builder";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmAssetMLModelBuilder_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
