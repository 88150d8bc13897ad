/*
 * Builds a one-page flooding outage report in DevExpress. The layout, built by the constructor,
 * stacks a title bar, an asset header table, an "Outage Data" bar, an outage table and a map image
 * in the Detail band, with a logo and contact lines in the page footer. After construction the
 * caller must call Init, which writes plain text into the value cells. Init draws on three
 * sources: the shared asset registration object from AssetService, the project folder from
 * ProjectService, and the flow unit from ModelWrapper. If the report info or asset info is
 * missing, Init returns false and the designer placeholder texts remain.
 */
using DevExpress.XtraReports.UI;
using System.IO;
using System;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Report
{
    /// <summary>
    /// The class of SWMM Outage report
    /// </summary>
    public class RptSWMMOutage : DevExpress.XtraReports.UI.XtraReport
    {
        private DetailBand Detail;
        private TopMarginBand TopMargin;
        private BottomMarginBand BottomMargin;
        /// <summary>
        /// Holds three header rows: the captions, the ID/serial/date values, and a location row.
        /// </summary>
        private XRTable invoiceInfoTable;
        private XRTableRow invoiceInfoTableRow2;
        private XRTableRow invoiceInfoTableRow3;
        private XRTableCell xrTableCell1;
        private XRTableCell xrTableCell2;
        private XRTableCell lblID;
        private XRTableCell lblDate;
        /// <summary>
        /// Title bar placed at the top of the Detail band.
        /// </summary>
        private XRTable xrTable4;
        private XRTableRow xrTableRow15;
        private XRTableCell lblTitle;
        private PageFooterBand PageFooter;
        private XRPictureBox picLogo;
        private XRTableCell xrTableCell12;
        private XRTableCell lblSerialNumber;
        /// <summary>
        /// Footer block holding the address, phone and web lines, set to the right of picLogo.
        /// </summary>
        private XRTable xrTable5;
        private XRTableRow xrTableRow14;
        private XRTableCell lblAddress;
        private XRTableRow xrTableRow16;
        private XRTableCell lblPhone;
        private XRTableRow xrTableRow17;
        private XRTableCell lblWeb;
        /// <summary>
        /// Blue "Outage Data" bar between the header table and the outage table.
        /// </summary>
        private XRTable xrTable2;
        private XRTableRow xrTableRow2;
        private XRTableCell xrTableCell4;
        private XRTableRow xrTableRow19;
        private XRTableCell xrTableCell5;
        private XRTableCell lblLocation;
        /// <summary>
        /// Outage table with a caption row and a value row, plus a two-cell row for the
        /// flooded-junction count.
        /// </summary>
        private XRTable xrTable6;
        private XRTableRow xrTableRow20;
        /// <summary>
        /// These four cells are fixed captions over the value cells of row 21, whatever their names
        /// say.
        /// </summary>
        private XRTableCell lblStaticPressure;
        private XRTableCell lblResPressure;
        private XRTableCell lblReqFireflow;
        private XRTableCell lblMinPressure;
        private XRTableRow xrTableRow21;
        private XRTableCell lblTime;
        private XRTableCell lblDuration;
        private XRTableCell lblMaxFlooding;
        private XRTableCell lblWorstFloodedJunction;
        private XRTableRow xrTableRow22;
        /// <summary>
        /// Fixed caption "Number of Flooded Junctions" placed left of lblFloodedJunctions.
        /// </summary>
        private XRTableCell lblAvailableFlow;
        private XRTableCell lblFloodedJunctions;
        /// <summary>
        /// Fills the lower Detail area below the tables and zooms the image to fit the box.
        /// </summary>
        private XRPictureBox picMap;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// constructor
        /// </summary>
        public RptSWMMOutage()
        {
            // Every cell field is null until this runs, so Init depends on the constructor having
            // built the layout first.
            InitializeComponent();
        }

        private void AddExpressBinding(XRTableCell xRTableCell, string sField)
        {
            // The expression sField is evaluated on the cell's BeforePrint event, and its result
            // becomes the cell's Text.
            xRTableCell.ExpressionBindings.Add(new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "Text", sField));
        }

        /// <summary>
        /// Init report with asset information.
        /// </summary>
        /// <param name="sAssetID">Asset ID string</param>
        /// <param name="pReportInfo">Outage report information.</param>
        public bool Init(string sAssetID, SWMMOutageReportInfo pReportInfo)
        {
            // Returns false before touching any cell, so a failed call leaves the designer
            // placeholder texts in place.
            if (pReportInfo == null || pReportInfo.SWMMOutageInfo == null)
                return false;

            // This is the shared asset object, so the OnePageInfo written below is visible to its
            // other users.
            AssetRegInfo pAssetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            // The empty OnePageInfo is assigned onto pAssetRegInfo itself, not a local, so the
            // reads below never hit null and the object keeps it afterwards.
            if (pAssetRegInfo.OnePageInfo == null)
                pAssetRegInfo.OnePageInfo = new OnePageInfo();

            // An empty asset logo falls back to the application logo. Either path is used only if
            // the file exists.
            string sLogoPath = pAssetRegInfo.LogoImage;
            if (string.IsNullOrEmpty(sLogoPath))
                sLogoPath = CyneTra.Application.AppService.GetInstance().GetLogoFile();

            // File.Exists returns false for a null or empty path, so a missing logo leaves picLogo
            // blank instead of throwing.
            if (System.IO.File.Exists(sLogoPath))
                this.picLogo.ImageUrl = sLogoPath;

            // Printed under the "Conduit ID" caption, as given.
            this.lblID.Text = sAssetID;

            // Single Page Information
            this.lblSerialNumber.Text = pAssetRegInfo.OnePageInfo.SerialNo;
            // This is the date the report is filled, not the outage time.
            this.lblDate.Text = DateTime.Now.Date.ToString("yyyy-MM-dd");
            // The location cell's weight, about 5.92, equals the serial and date weights combined
            // (2.96 + 2.96), so it spans both columns.
            this.lblLocation.Text = pAssetRegInfo.OnePageInfo.Location;
            this.lblAddress.Text = pAssetRegInfo.OnePageInfo.Address;
            this.lblPhone.Text = pAssetRegInfo.OnePageInfo.Phone;
            this.lblWeb.Text = pAssetRegInfo.OnePageInfo.Web;

            string sProjectLocation = CyneTra.Application.ProjectService.GetInstance().GetProjectLocation();
            // The map is read from "Map.png" in the project folder. If that file is missing,
            // picMap stays blank. Path.Combine throws if the project location is null.
            string mapImagePath = Path.Combine(sProjectLocation, "Map.png");
            if (System.IO.File.Exists(mapImagePath))
            {
                this.picMap.ImageUrl = mapImagePath;
            }

            // Unit
            CyneTra.Core.SWMM.SWMMFlowUnit flowUnit = ModelWrapper.GetSWMMFlowUnit();
            // The returned label is appended to the flood value below, so the flood figure follows
            // the model's active flow unit.
            string sFlowUnit = CyneTra.Core.SWMM.SWMMModelInfo.GetUnitLabel(flowUnit, "Flow", null, "", pAssetRegInfo.SWMMUnitInfos, true);

            // OutageTime is already text and is copied without formatting.
            this.lblTime.Text = pReportInfo.SWMMOutageInfo.OutageTime;
            // The unit is always "hrs", so Duration 2.5 prints as "2.5 hrs" in the current
            // culture.
            this.lblDuration.Text = pReportInfo.SWMMOutageInfo.Duration.ToString() + " hrs";
            // For example, WorstFlood 12.3 prints as "12.3 " followed by the unit label from the
            // model's current flow unit.
            this.lblMaxFlooding.Text = pReportInfo.WorstFlood.ToString() + " " + sFlowUnit;
            this.lblWorstFloodedJunction.Text = pReportInfo.WorstJunction;
            // Printed in the separate two-cell row, not in the four-column row above.
            this.lblFloodedJunctions.Text = pReportInfo.FloodedJunctions.ToString();

            // The value cells are filled at this point, but picMap and picLogo may still be blank
            // if their files were absent.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose and when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Always called, so the base report releases its bands and controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cell weights are relative widths, so caption and value rows use matching weights to keep
        /// their columns aligned.
        /// </summary>
        private void InitializeComponent()
        {
            this.Detail = new DetailBand();
            this.picMap = new XRPictureBox();
            this.xrTable6 = new XRTable();
            this.xrTableRow20 = new XRTableRow();
            this.lblStaticPressure = new XRTableCell();
            this.lblResPressure = new XRTableCell();
            this.lblReqFireflow = new XRTableCell();
            this.lblMinPressure = new XRTableCell();
            this.xrTableRow21 = new XRTableRow();
            this.lblTime = new XRTableCell();
            this.lblDuration = new XRTableCell();
            this.lblMaxFlooding = new XRTableCell();
            this.lblWorstFloodedJunction = new XRTableCell();
            this.xrTableRow22 = new XRTableRow();
            this.lblAvailableFlow = new XRTableCell();
            this.lblFloodedJunctions = new XRTableCell();
            this.xrTable2 = new XRTable();
            this.xrTableRow2 = new XRTableRow();
            this.xrTableCell4 = new XRTableCell();
            this.invoiceInfoTable = new XRTable();
            this.invoiceInfoTableRow2 = new XRTableRow();
            this.xrTableCell1 = new XRTableCell();
            this.xrTableCell12 = new XRTableCell();
            this.xrTableCell2 = new XRTableCell();
            this.invoiceInfoTableRow3 = new XRTableRow();
            this.lblID = new XRTableCell();
            this.lblSerialNumber = new XRTableCell();
            this.lblDate = new XRTableCell();
            this.xrTableRow19 = new XRTableRow();
            this.xrTableCell5 = new XRTableCell();
            this.lblLocation = new XRTableCell();
            this.xrTable4 = new XRTable();
            this.xrTableRow15 = new XRTableRow();
            this.lblTitle = new XRTableCell();
            this.TopMargin = new TopMarginBand();
            this.BottomMargin = new BottomMarginBand();
            this.PageFooter = new PageFooterBand();
            this.xrTable5 = new XRTable();
            this.xrTableRow14 = new XRTableRow();
            this.lblAddress = new XRTableCell();
            this.xrTableRow16 = new XRTableRow();
            this.lblPhone = new XRTableCell();
            this.xrTableRow17 = new XRTableRow();
            this.lblWeb = new XRTableCell();
            this.picLogo = new XRPictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.invoiceInfoTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Detail
            // 
            this.Detail.Controls.AddRange(new XRControl[] {
            this.picMap,
            this.xrTable6,
            this.xrTable2,
            this.invoiceInfoTable,
            this.xrTable4});
            this.Detail.HeightF = 839.8595F;
            this.Detail.Name = "Detail";
            this.Detail.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.Detail.PageBreak = PageBreak.BeforeBandExceptFirstEntry;
            this.Detail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // picMap
            // 
            this.picMap.BorderColor = System.Drawing.Color.Gray;
            this.picMap.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.picMap.LocationFloat = new DevExpress.Utils.PointFloat(0F, 233.1197F);
            this.picMap.Name = "picMap";
            this.picMap.SizeF = new System.Drawing.SizeF(698.0001F, 605.151F);
            this.picMap.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            this.picMap.StylePriority.UseBorderColor = false;
            this.picMap.StylePriority.UseBorders = false;
            // 
            // xrTable6
            // 
            this.xrTable6.BackColor = System.Drawing.Color.FromArgb(229, 224, 220);
            this.xrTable6.LocationFloat = new DevExpress.Utils.PointFloat(0F, 149.8931F);
            this.xrTable6.Name = "xrTable6";
            this.xrTable6.Rows.AddRange(new XRTableRow[] {
            this.xrTableRow20,
            this.xrTableRow21,
            this.xrTableRow22});
            this.xrTable6.SizeF = new System.Drawing.SizeF(698F, 83.22652F);
            this.xrTable6.StylePriority.UseBackColor = false;
            // 
            // xrTableRow20
            // 
            this.xrTableRow20.Cells.AddRange(new XRTableCell[] {
            this.lblStaticPressure,
            this.lblResPressure,
            this.lblReqFireflow,
            this.lblMinPressure});
            this.xrTableRow20.Name = "xrTableRow20";
            this.xrTableRow20.Weight = 0.4305545043945313D;
            // 
            // lblStaticPressure
            // 
            this.lblStaticPressure.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblStaticPressure.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.lblStaticPressure.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.lblStaticPressure.ForeColor = System.Drawing.Color.Gray;
            this.lblStaticPressure.Multiline = true;
            this.lblStaticPressure.Name = "lblStaticPressure";
            this.lblStaticPressure.StylePriority.UseBackColor = false;
            this.lblStaticPressure.StylePriority.UseBorderColor = false;
            this.lblStaticPressure.StylePriority.UseBorders = false;
            this.lblStaticPressure.StylePriority.UseFont = false;
            this.lblStaticPressure.StylePriority.UseForeColor = false;
            this.lblStaticPressure.StylePriority.UseTextAlignment = false;
            this.lblStaticPressure.Text = "Outage Time";
            this.lblStaticPressure.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblStaticPressure.Weight = 2.9092176749986214D;
            // 
            // lblResPressure
            // 
            this.lblResPressure.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblResPressure.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.lblResPressure.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.lblResPressure.ForeColor = System.Drawing.Color.Gray;
            this.lblResPressure.Multiline = true;
            this.lblResPressure.Name = "lblResPressure";
            this.lblResPressure.StylePriority.UseBackColor = false;
            this.lblResPressure.StylePriority.UseBorderColor = false;
            this.lblResPressure.StylePriority.UseBorders = false;
            this.lblResPressure.StylePriority.UseFont = false;
            this.lblResPressure.StylePriority.UseForeColor = false;
            this.lblResPressure.StylePriority.UseTextAlignment = false;
            this.lblResPressure.Text = "Outage Duration";
            this.lblResPressure.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblResPressure.Weight = 2.9121435925686536D;
            // 
            // lblReqFireflow
            // 
            this.lblReqFireflow.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblReqFireflow.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.lblReqFireflow.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.lblReqFireflow.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFireflow.Multiline = true;
            this.lblReqFireflow.Name = "lblReqFireflow";
            this.lblReqFireflow.StylePriority.UseBackColor = false;
            this.lblReqFireflow.StylePriority.UseBorderColor = false;
            this.lblReqFireflow.StylePriority.UseBorders = false;
            this.lblReqFireflow.StylePriority.UseFont = false;
            this.lblReqFireflow.StylePriority.UseForeColor = false;
            this.lblReqFireflow.StylePriority.UseTextAlignment = false;
            this.lblReqFireflow.Text = "Max. Flood Flow";
            this.lblReqFireflow.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFireflow.Weight = 3.007383438771226D;
            // 
            // lblMinPressure
            // 
            this.lblMinPressure.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblMinPressure.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.lblMinPressure.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.lblMinPressure.ForeColor = System.Drawing.Color.Gray;
            this.lblMinPressure.Multiline = true;
            this.lblMinPressure.Name = "lblMinPressure";
            this.lblMinPressure.StylePriority.UseBackColor = false;
            this.lblMinPressure.StylePriority.UseBorderColor = false;
            this.lblMinPressure.StylePriority.UseBorders = false;
            this.lblMinPressure.StylePriority.UseFont = false;
            this.lblMinPressure.StylePriority.UseForeColor = false;
            this.lblMinPressure.StylePriority.UseTextAlignment = false;
            this.lblMinPressure.Text = "Worst Flooded Junction";
            this.lblMinPressure.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinPressure.Weight = 3.131108907673915D;
            // 
            // xrTableRow21
            // 
            this.xrTableRow21.Cells.AddRange(new XRTableCell[] {
            this.lblTime,
            this.lblDuration,
            this.lblMaxFlooding,
            this.lblWorstFloodedJunction});
            this.xrTableRow21.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTableRow21.Name = "xrTableRow21";
            this.xrTableRow21.StylePriority.UseFont = false;
            this.xrTableRow21.Weight = 0.41666778564453133D;
            // 
            // lblTime
            // 
            this.lblTime.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblTime.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTime.Multiline = true;
            this.lblTime.Name = "lblTime";
            this.lblTime.StylePriority.UseBackColor = false;
            this.lblTime.StylePriority.UseBorderColor = false;
            this.lblTime.StylePriority.UseBorders = false;
            this.lblTime.StylePriority.UseFont = false;
            this.lblTime.StylePriority.UseTextAlignment = false;
            this.lblTime.Text = "lblTime";
            this.lblTime.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblTime.Weight = 2.9092176749986214D;
            // 
            // lblDuration
            // 
            this.lblDuration.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblDuration.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblDuration.Multiline = true;
            this.lblDuration.Name = "lblDuration";
            this.lblDuration.StylePriority.UseBackColor = false;
            this.lblDuration.StylePriority.UseBorderColor = false;
            this.lblDuration.StylePriority.UseBorders = false;
            this.lblDuration.StylePriority.UseFont = false;
            this.lblDuration.StylePriority.UseTextAlignment = false;
            this.lblDuration.Text = "lblDuration";
            this.lblDuration.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblDuration.Weight = 2.9121446383731437D;
            // 
            // lblMaxFlooding
            // 
            this.lblMaxFlooding.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblMaxFlooding.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMaxFlooding.Multiline = true;
            this.lblMaxFlooding.Name = "lblMaxFlooding";
            this.lblMaxFlooding.StylePriority.UseBackColor = false;
            this.lblMaxFlooding.StylePriority.UseBorderColor = false;
            this.lblMaxFlooding.StylePriority.UseBorders = false;
            this.lblMaxFlooding.StylePriority.UseFont = false;
            this.lblMaxFlooding.StylePriority.UseTextAlignment = false;
            this.lblMaxFlooding.Text = "lblMaxFlooding";
            this.lblMaxFlooding.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblMaxFlooding.Weight = 3.007382392966736D;
            // 
            // lblWorstFloodedJunction
            // 
            this.lblWorstFloodedJunction.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblWorstFloodedJunction.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblWorstFloodedJunction.Multiline = true;
            this.lblWorstFloodedJunction.Name = "lblWorstFloodedJunction";
            this.lblWorstFloodedJunction.StylePriority.UseBackColor = false;
            this.lblWorstFloodedJunction.StylePriority.UseBorderColor = false;
            this.lblWorstFloodedJunction.StylePriority.UseBorders = false;
            this.lblWorstFloodedJunction.StylePriority.UseFont = false;
            this.lblWorstFloodedJunction.StylePriority.UseTextAlignment = false;
            this.lblWorstFloodedJunction.Text = "lblWorstFloodedJunction";
            this.lblWorstFloodedJunction.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblWorstFloodedJunction.Weight = 3.131108907673915D;
            // 
            // xrTableRow22
            // 
            this.xrTableRow22.Cells.AddRange(new XRTableCell[] {
            this.lblAvailableFlow,
            this.lblFloodedJunctions});
            this.xrTableRow22.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTableRow22.Name = "xrTableRow22";
            this.xrTableRow22.StylePriority.UseFont = false;
            this.xrTableRow22.Weight = 0.41666778564453133D;
            // 
            // lblAvailableFlow
            // 
            this.lblAvailableFlow.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblAvailableFlow.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblAvailableFlow.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.lblAvailableFlow.ForeColor = System.Drawing.Color.Gray;
            this.lblAvailableFlow.Multiline = true;
            this.lblAvailableFlow.Name = "lblAvailableFlow";
            this.lblAvailableFlow.StylePriority.UseBackColor = false;
            this.lblAvailableFlow.StylePriority.UseBorderColor = false;
            this.lblAvailableFlow.StylePriority.UseBorders = false;
            this.lblAvailableFlow.StylePriority.UseFont = false;
            this.lblAvailableFlow.StylePriority.UseForeColor = false;
            this.lblAvailableFlow.StylePriority.UseTextAlignment = false;
            this.lblAvailableFlow.Text = "Number of Flooded Junctions";
            this.lblAvailableFlow.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblAvailableFlow.Weight = 4.380719248406073D;
            // 
            // lblFloodedJunctions
            // 
            this.lblFloodedJunctions.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblFloodedJunctions.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblFloodedJunctions.Multiline = true;
            this.lblFloodedJunctions.Name = "lblFloodedJunctions";
            this.lblFloodedJunctions.StylePriority.UseBackColor = false;
            this.lblFloodedJunctions.StylePriority.UseBorderColor = false;
            this.lblFloodedJunctions.StylePriority.UseBorders = false;
            this.lblFloodedJunctions.StylePriority.UseFont = false;
            this.lblFloodedJunctions.StylePriority.UseTextAlignment = false;
            this.lblFloodedJunctions.Text = "lblFloodedJunctions";
            this.lblFloodedJunctions.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblFloodedJunctions.Weight = 4.619370588485281D;
            // 
            // xrTable2
            // 
            this.xrTable2.BackColor = System.Drawing.Color.FromArgb(74, 183, 222);
            this.xrTable2.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9.75F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTable2.ForeColor = System.Drawing.Color.White;
            this.xrTable2.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 116.5598F);
            this.xrTable2.Name = "xrTable2";
            this.xrTable2.Rows.AddRange(new XRTableRow[] {
            this.xrTableRow2});
            this.xrTable2.SizeF = new System.Drawing.SizeF(698.0001F, 33.33333F);
            this.xrTable2.StylePriority.UseBackColor = false;
            this.xrTable2.StylePriority.UseFont = false;
            this.xrTable2.StylePriority.UseForeColor = false;
            this.xrTable2.StylePriority.UsePadding = false;
            // 
            // xrTableRow2
            // 
            this.xrTableRow2.Cells.AddRange(new XRTableCell[] {
            this.xrTableCell4});
            this.xrTableRow2.Name = "xrTableRow2";
            this.xrTableRow2.Weight = 9.865481810287296D;
            // 
            // xrTableCell4
            // 
            this.xrTableCell4.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F, DevExpress.Drawing.DXFontStyle.Bold, DevExpress.Drawing.DXGraphicsUnit.Point, new DevExpress.Drawing.DXFontAdditionalProperty[] {
            new DevExpress.Drawing.DXFontAdditionalProperty("GdiCharSet", ((byte)(0)))});
            this.xrTableCell4.Name = "xrTableCell4";
            this.xrTableCell4.Padding = new DevExpress.XtraPrinting.PaddingInfo(20, 0, 0, 0, 100F);
            this.xrTableCell4.StylePriority.UseBackColor = false;
            this.xrTableCell4.StylePriority.UseFont = false;
            this.xrTableCell4.StylePriority.UseForeColor = false;
            this.xrTableCell4.StylePriority.UsePadding = false;
            this.xrTableCell4.StylePriority.UseTextAlignment = false;
            this.xrTableCell4.Text = "Outage Data";
            this.xrTableCell4.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.xrTableCell4.Weight = 0.9712109039873456D;
            // 
            // invoiceInfoTable
            // 
            this.invoiceInfoTable.BackColor = System.Drawing.Color.FromArgb(229, 224, 220);
            this.invoiceInfoTable.LocationFloat = new DevExpress.Utils.PointFloat(0F, 33.33333F);
            this.invoiceInfoTable.Name = "invoiceInfoTable";
            this.invoiceInfoTable.Rows.AddRange(new XRTableRow[] {
            this.invoiceInfoTableRow2,
            this.invoiceInfoTableRow3,
            this.xrTableRow19});
            this.invoiceInfoTable.SizeF = new System.Drawing.SizeF(698F, 83.22652F);
            this.invoiceInfoTable.StylePriority.UseBackColor = false;
            // 
            // invoiceInfoTableRow2
            // 
            this.invoiceInfoTableRow2.Cells.AddRange(new XRTableCell[] {
            this.xrTableCell1,
            this.xrTableCell12,
            this.xrTableCell2});
            this.invoiceInfoTableRow2.Name = "invoiceInfoTableRow2";
            this.invoiceInfoTableRow2.Weight = 0.4305545043945313D;
            // 
            // xrTableCell1
            // 
            this.xrTableCell1.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.xrTableCell1.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell1.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell1.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell1.Multiline = true;
            this.xrTableCell1.Name = "xrTableCell1";
            this.xrTableCell1.StylePriority.UseBackColor = false;
            this.xrTableCell1.StylePriority.UseBorderColor = false;
            this.xrTableCell1.StylePriority.UseBorders = false;
            this.xrTableCell1.StylePriority.UseFont = false;
            this.xrTableCell1.StylePriority.UseForeColor = false;
            this.xrTableCell1.StylePriority.UseTextAlignment = false;
            this.xrTableCell1.Text = "Conduit ID";
            this.xrTableCell1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell1.Weight = 3.080562282649229D;
            // 
            // xrTableCell12
            // 
            this.xrTableCell12.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.xrTableCell12.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell12.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell12.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell12.Multiline = true;
            this.xrTableCell12.Name = "xrTableCell12";
            this.xrTableCell12.StylePriority.UseBackColor = false;
            this.xrTableCell12.StylePriority.UseBorderColor = false;
            this.xrTableCell12.StylePriority.UseBorders = false;
            this.xrTableCell12.StylePriority.UseFont = false;
            this.xrTableCell12.StylePriority.UseForeColor = false;
            this.xrTableCell12.StylePriority.UseTextAlignment = false;
            this.xrTableCell12.Text = "Serial Number";
            this.xrTableCell12.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell12.Weight = 2.9597637771210623D;
            // 
            // xrTableCell2
            // 
            this.xrTableCell2.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.xrTableCell2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell2.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell2.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell2.Multiline = true;
            this.xrTableCell2.Name = "xrTableCell2";
            this.xrTableCell2.StylePriority.UseBackColor = false;
            this.xrTableCell2.StylePriority.UseBorderColor = false;
            this.xrTableCell2.StylePriority.UseBorders = false;
            this.xrTableCell2.StylePriority.UseFont = false;
            this.xrTableCell2.StylePriority.UseForeColor = false;
            this.xrTableCell2.StylePriority.UseTextAlignment = false;
            this.xrTableCell2.Text = "Date";
            this.xrTableCell2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell2.Weight = 2.9597637771210623D;
            // 
            // invoiceInfoTableRow3
            // 
            this.invoiceInfoTableRow3.Cells.AddRange(new XRTableCell[] {
            this.lblID,
            this.lblSerialNumber,
            this.lblDate});
            this.invoiceInfoTableRow3.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold);
            this.invoiceInfoTableRow3.Name = "invoiceInfoTableRow3";
            this.invoiceInfoTableRow3.StylePriority.UseFont = false;
            this.invoiceInfoTableRow3.Weight = 0.41666778564453133D;
            // 
            // lblID
            // 
            this.lblID.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblID.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblID.Multiline = true;
            this.lblID.Name = "lblID";
            this.lblID.StylePriority.UseBackColor = false;
            this.lblID.StylePriority.UseBorderColor = false;
            this.lblID.StylePriority.UseBorders = false;
            this.lblID.StylePriority.UseFont = false;
            this.lblID.StylePriority.UseTextAlignment = false;
            this.lblID.Text = "lblID";
            this.lblID.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblID.Weight = 3.080562282649229D;
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblSerialNumber.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblSerialNumber.Multiline = true;
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.StylePriority.UseBackColor = false;
            this.lblSerialNumber.StylePriority.UseBorderColor = false;
            this.lblSerialNumber.StylePriority.UseBorders = false;
            this.lblSerialNumber.StylePriority.UseFont = false;
            this.lblSerialNumber.StylePriority.UseTextAlignment = false;
            this.lblSerialNumber.Text = "lblSerialNumber";
            this.lblSerialNumber.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblSerialNumber.Weight = 2.9597637771210623D;
            // 
            // lblDate
            // 
            this.lblDate.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblDate.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblDate.Multiline = true;
            this.lblDate.Name = "lblDate";
            this.lblDate.StylePriority.UseBackColor = false;
            this.lblDate.StylePriority.UseBorderColor = false;
            this.lblDate.StylePriority.UseBorders = false;
            this.lblDate.StylePriority.UseFont = false;
            this.lblDate.StylePriority.UseTextAlignment = false;
            this.lblDate.Text = "lblDate";
            this.lblDate.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblDate.Weight = 2.9597637771210623D;
            // 
            // xrTableRow19
            // 
            this.xrTableRow19.Cells.AddRange(new XRTableCell[] {
            this.xrTableCell5,
            this.lblLocation});
            this.xrTableRow19.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTableRow19.Name = "xrTableRow19";
            this.xrTableRow19.StylePriority.UseFont = false;
            this.xrTableRow19.Weight = 0.41666778564453133D;
            // 
            // xrTableCell5
            // 
            this.xrTableCell5.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.xrTableCell5.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell5.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9F);
            this.xrTableCell5.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell5.Multiline = true;
            this.xrTableCell5.Name = "xrTableCell5";
            this.xrTableCell5.StylePriority.UseBackColor = false;
            this.xrTableCell5.StylePriority.UseBorderColor = false;
            this.xrTableCell5.StylePriority.UseBorders = false;
            this.xrTableCell5.StylePriority.UseFont = false;
            this.xrTableCell5.StylePriority.UseForeColor = false;
            this.xrTableCell5.StylePriority.UseTextAlignment = false;
            this.xrTableCell5.Text = "Location";
            this.xrTableCell5.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell5.Weight = 3.080562282649229D;
            // 
            // lblLocation
            // 
            this.lblLocation.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            this.lblLocation.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblLocation.Multiline = true;
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.StylePriority.UseBackColor = false;
            this.lblLocation.StylePriority.UseBorderColor = false;
            this.lblLocation.StylePriority.UseBorders = false;
            this.lblLocation.StylePriority.UseFont = false;
            this.lblLocation.StylePriority.UseTextAlignment = false;
            this.lblLocation.Text = "lblLocation";
            this.lblLocation.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblLocation.Weight = 5.919527554242125D;
            // 
            // xrTable4
            // 
            this.xrTable4.BackColor = System.Drawing.Color.FromArgb(74, 183, 222);
            this.xrTable4.Font = new DevExpress.Drawing.DXFont("Segoe UI", 9.75F, DevExpress.Drawing.DXFontStyle.Bold);
            this.xrTable4.ForeColor = System.Drawing.Color.White;
            this.xrTable4.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.xrTable4.Name = "xrTable4";
            this.xrTable4.Rows.AddRange(new XRTableRow[] {
            this.xrTableRow15});
            this.xrTable4.SizeF = new System.Drawing.SizeF(698.0001F, 33.33333F);
            this.xrTable4.StylePriority.UseBackColor = false;
            this.xrTable4.StylePriority.UseFont = false;
            this.xrTable4.StylePriority.UseForeColor = false;
            this.xrTable4.StylePriority.UsePadding = false;
            // 
            // xrTableRow15
            // 
            this.xrTableRow15.Cells.AddRange(new XRTableCell[] {
            this.lblTitle});
            this.xrTableRow15.Name = "xrTableRow15";
            this.xrTableRow15.Weight = 9.865481810287296D;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new DevExpress.Drawing.DXFont("Segoe UI", 12F, DevExpress.Drawing.DXFontStyle.Bold, DevExpress.Drawing.DXGraphicsUnit.Point, new DevExpress.Drawing.DXFontAdditionalProperty[] {
            new DevExpress.Drawing.DXFontAdditionalProperty("GdiCharSet", ((byte)(0)))});
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new DevExpress.XtraPrinting.PaddingInfo(20, 0, 0, 0, 100F);
            this.lblTitle.StylePriority.UseBackColor = false;
            this.lblTitle.StylePriority.UseFont = false;
            this.lblTitle.StylePriority.UseForeColor = false;
            this.lblTitle.StylePriority.UsePadding = false;
            this.lblTitle.StylePriority.UseTextAlignment = false;
            this.lblTitle.Text = "Outage Report";
            this.lblTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblTitle.Weight = 0.9712109039873456D;
            // 
            // TopMargin
            // 
            this.TopMargin.HeightF = 30.66667F;
            this.TopMargin.Name = "TopMargin";
            this.TopMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.TopMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // BottomMargin
            // 
            this.BottomMargin.HeightF = 29F;
            this.BottomMargin.Name = "BottomMargin";
            this.BottomMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.BottomMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // PageFooter
            // 
            this.PageFooter.Controls.AddRange(new XRControl[] {
            this.xrTable5,
            this.picLogo});
            this.PageFooter.Name = "PageFooter";
            // 
            // xrTable5
            // 
            this.xrTable5.LocationFloat = new DevExpress.Utils.PointFloat(355.9798F, 0F);
            this.xrTable5.Name = "xrTable5";
            this.xrTable5.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            this.xrTable5.Rows.AddRange(new XRTableRow[] {
            this.xrTableRow14,
            this.xrTableRow16,
            this.xrTableRow17});
            this.xrTable5.SizeF = new System.Drawing.SizeF(342.0201F, 90F);
            // 
            // xrTableRow14
            // 
            this.xrTableRow14.Cells.AddRange(new XRTableCell[] {
            this.lblAddress});
            this.xrTableRow14.Name = "xrTableRow14";
            this.xrTableRow14.Weight = 1D;
            // 
            // lblAddress
            // 
            this.lblAddress.Multiline = true;
            this.lblAddress.Name = "lblAddress";
            this.lblAddress.StylePriority.UseTextAlignment = false;
            this.lblAddress.Text = "lblAddress";
            this.lblAddress.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.lblAddress.Weight = 1D;
            // 
            // xrTableRow16
            // 
            this.xrTableRow16.Cells.AddRange(new XRTableCell[] {
            this.lblPhone});
            this.xrTableRow16.Name = "xrTableRow16";
            this.xrTableRow16.Weight = 1D;
            // 
            // lblPhone
            // 
            this.lblPhone.Multiline = true;
            this.lblPhone.Name = "lblPhone";
            this.lblPhone.StylePriority.UseTextAlignment = false;
            this.lblPhone.Text = "lblPhone";
            this.lblPhone.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.lblPhone.Weight = 1D;
            // 
            // xrTableRow17
            // 
            this.xrTableRow17.Cells.AddRange(new XRTableCell[] {
            this.lblWeb});
            this.xrTableRow17.Name = "xrTableRow17";
            this.xrTableRow17.Weight = 1D;
            // 
            // lblWeb
            // 
            this.lblWeb.Multiline = true;
            this.lblWeb.Name = "lblWeb";
            this.lblWeb.StylePriority.UseTextAlignment = false;
            this.lblWeb.Text = "lblWeb";
            this.lblWeb.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.lblWeb.Weight = 1D;
            // 
            // picLogo
            // 
            this.picLogo.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 0F);
            this.picLogo.Name = "picLogo";
            this.picLogo.SizeF = new System.Drawing.SizeF(339.7456F, 90F);
            this.picLogo.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            // 
            // RptSWMMOutage
            // 
            this.Bands.AddRange(new Band[] {
            this.Detail,
            this.TopMargin,
            this.BottomMargin,
            this.PageFooter});
            this.Margins = new DevExpress.Drawing.DXMargins(91F, 61F, 31F, 29F);
            this.Version = "22.1";
            ((System.ComponentModel.ISupportInitialize)(this.xrTable6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.invoiceInfoTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
    }
}
