namespace CyneTra.AssetModule.UDF
{
    public partial class RptFlushBook : DevExpress.XtraReports.UI.XtraReport
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.xrTable3 = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow17 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell14 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow18 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblFlushingSeq = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell27 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow19 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblFlushedSeq = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell28 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow20 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblOpenValveSym = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell29 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow21 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblClosedValveSym = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell30 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTable2 = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow14 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell38 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow16 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblComments = new DevExpress.XtraReports.UI.XRTableCell();
            this.invoiceInfoTable = new DevExpress.XtraReports.UI.XRTable();
            this.invoiceInfoTableRow2 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.totalCaption2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.accuracyCaption = new DevExpress.XtraReports.UI.XRTableCell();
            this.invoiceInfoTableRow3 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblZone = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblSequence = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblDateTime = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblHydrants = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTable4 = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow15 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblTitle = new DevExpress.XtraReports.UI.XRTableCell();
            this.picMap = new DevExpress.XtraReports.UI.XRPictureBox();
            this.xrTable1 = new DevExpress.XtraReports.UI.XRTable();
            this.xrTableRow1 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell4 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblPipes = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow2 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell8 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblValveOpen = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow3 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell5 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblValveClose = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow4 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell3 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell6 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell15 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell16 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow5 = new DevExpress.XtraReports.UI.XRTableRow();
            this.xrTableCell7 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell11 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell10 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell12 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell13 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell17 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell18 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell20 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow6 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblStaticPressureField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblStaticPressureModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblStaticPressureField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblStaticPressureModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblStaticPressureField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell19 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell21 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell22 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow7 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblResPressureField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblResPressureModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblResPressureField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblResPressureModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblResPressureField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell25 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell23 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell24 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow8 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblFlowField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblFlowModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblFlowField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblFlowModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblFlowField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell31 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell32 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell33 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow9 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblAvailableFlowField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblAvailableFlowModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblAvailableFlowField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblAvailableFlowModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblAvailableFlowField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell35 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell36 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell37 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow10 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblMinTimeField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinTimeModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinTimeField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinTimeModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinTimeField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell41 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell42 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell43 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow11 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblMinFlushVolField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinFlushVolModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinFlushVolField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinFlushVolModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblMinFlushVolField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell45 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell46 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell47 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow12 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblReqFlushTimeField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushTimeModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushTimeField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushTimeModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushTimeField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell49 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell50 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell51 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow13 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblReqFlushVolField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushVolModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushVolField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushVolModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblReqFlushVolField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell53 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell54 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell55 = new DevExpress.XtraReports.UI.XRTableCell();
            this.TopMargin = new DevExpress.XtraReports.UI.TopMarginBand();
            this.BottomMargin = new DevExpress.XtraReports.UI.BottomMarginBand();
            this.PageFooter = new DevExpress.XtraReports.UI.PageFooterBand();
            this.picLogo = new DevExpress.XtraReports.UI.XRPictureBox();
            this.xrTableRow22 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblTargetFlushFlowField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushFlowModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushFlowField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushFlowModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushFlowField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell44 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell48 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell52 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableRow23 = new DevExpress.XtraReports.UI.XRTableRow();
            this.lblTargetFlushDurationField = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushDurationModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushDurationField1 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushDurationModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.lblTargetFlushDurationField2 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell56 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell57 = new DevExpress.XtraReports.UI.XRTableCell();
            this.xrTableCell58 = new DevExpress.XtraReports.UI.XRTableCell();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.invoiceInfoTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Detail
            // 
            this.Detail.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.xrTable3,
            this.xrTable2,
            this.invoiceInfoTable,
            this.xrTable4,
            this.picMap,
            this.xrTable1});
            this.Detail.HeightF = 960.4513F;
            this.Detail.Name = "Detail";
            this.Detail.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.Detail.PageBreak = DevExpress.XtraReports.UI.PageBreak.BeforeBandExceptFirstEntry;
            this.Detail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // xrTable3
            // 
            this.xrTable3.LocationFloat = new DevExpress.Utils.PointFloat(520.5181F, 477.6069F);
            this.xrTable3.Name = "xrTable3";
            this.xrTable3.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            this.xrTable3.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.xrTableRow17,
            this.xrTableRow18,
            this.xrTableRow19,
            this.xrTableRow20,
            this.xrTableRow21});
            this.xrTable3.SizeF = new System.Drawing.SizeF(177.4821F, 102.5632F);
            // 
            // xrTableRow17
            // 
            this.xrTableRow17.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell14});
            this.xrTableRow17.Name = "xrTableRow17";
            this.xrTableRow17.Weight = 0.7692284253785997D;
            // 
            // xrTableCell14
            // 
            this.xrTableCell14.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell14.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell14.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell14.Multiline = true;
            this.xrTableCell14.Name = "xrTableCell14";
            this.xrTableCell14.StylePriority.UseBorderColor = false;
            this.xrTableCell14.StylePriority.UseBorders = false;
            this.xrTableCell14.StylePriority.UseForeColor = false;
            this.xrTableCell14.StylePriority.UseTextAlignment = false;
            this.xrTableCell14.Text = "Legend:";
            this.xrTableCell14.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.xrTableCell14.Weight = 4.347068575953892D;
            // 
            // xrTableRow18
            // 
            this.xrTableRow18.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblFlushingSeq,
            this.xrTableCell27});
            this.xrTableRow18.Name = "xrTableRow18";
            this.xrTableRow18.Weight = 0.7692284253785997D;
            // 
            // lblFlushingSeq
            // 
            this.lblFlushingSeq.BorderColor = System.Drawing.Color.Gray;
            this.lblFlushingSeq.ForeColor = System.Drawing.Color.Gray;
            this.lblFlushingSeq.Multiline = true;
            this.lblFlushingSeq.Name = "lblFlushingSeq";
            this.lblFlushingSeq.StylePriority.UseBorderColor = false;
            this.lblFlushingSeq.StylePriority.UseForeColor = false;
            this.lblFlushingSeq.StylePriority.UseTextAlignment = false;
            this.lblFlushingSeq.Text = "lblFlushingSeq";
            this.lblFlushingSeq.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblFlushingSeq.Weight = 1.112171022887021D;
            // 
            // xrTableCell27
            // 
            this.xrTableCell27.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell27.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell27.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell27.Multiline = true;
            this.xrTableCell27.Name = "xrTableCell27";
            this.xrTableCell27.StylePriority.UseBorderColor = false;
            this.xrTableCell27.StylePriority.UseBorders = false;
            this.xrTableCell27.StylePriority.UseForeColor = false;
            this.xrTableCell27.StylePriority.UseTextAlignment = false;
            this.xrTableCell27.Text = "Flushing sequence";
            this.xrTableCell27.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.xrTableCell27.Weight = 3.2348975530668707D;
            // 
            // xrTableRow19
            // 
            this.xrTableRow19.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblFlushedSeq,
            this.xrTableCell28});
            this.xrTableRow19.Name = "xrTableRow19";
            this.xrTableRow19.Weight = 0.7692284253785997D;
            // 
            // lblFlushedSeq
            // 
            this.lblFlushedSeq.BorderColor = System.Drawing.Color.Gray;
            this.lblFlushedSeq.ForeColor = System.Drawing.Color.Gray;
            this.lblFlushedSeq.Multiline = true;
            this.lblFlushedSeq.Name = "lblFlushedSeq";
            this.lblFlushedSeq.StylePriority.UseBorderColor = false;
            this.lblFlushedSeq.StylePriority.UseForeColor = false;
            this.lblFlushedSeq.StylePriority.UseTextAlignment = false;
            this.lblFlushedSeq.Text = "lblFlushedSeq";
            this.lblFlushedSeq.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblFlushedSeq.Weight = 1.112171022887021D;
            // 
            // xrTableCell28
            // 
            this.xrTableCell28.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell28.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell28.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell28.Multiline = true;
            this.xrTableCell28.Name = "xrTableCell28";
            this.xrTableCell28.StylePriority.UseBorderColor = false;
            this.xrTableCell28.StylePriority.UseBorders = false;
            this.xrTableCell28.StylePriority.UseForeColor = false;
            this.xrTableCell28.StylePriority.UseTextAlignment = false;
            this.xrTableCell28.Text = "Flushed sequence";
            this.xrTableCell28.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.xrTableCell28.Weight = 3.2348975530668707D;
            // 
            // xrTableRow20
            // 
            this.xrTableRow20.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblOpenValveSym,
            this.xrTableCell29});
            this.xrTableRow20.Name = "xrTableRow20";
            this.xrTableRow20.Weight = 0.7692284253785997D;
            // 
            // lblOpenValveSym
            // 
            this.lblOpenValveSym.BorderColor = System.Drawing.Color.Gray;
            this.lblOpenValveSym.ForeColor = System.Drawing.Color.Gray;
            this.lblOpenValveSym.Multiline = true;
            this.lblOpenValveSym.Name = "lblOpenValveSym";
            this.lblOpenValveSym.StylePriority.UseBorderColor = false;
            this.lblOpenValveSym.StylePriority.UseForeColor = false;
            this.lblOpenValveSym.StylePriority.UseTextAlignment = false;
            this.lblOpenValveSym.Text = "lblOpenValveSym";
            this.lblOpenValveSym.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblOpenValveSym.Weight = 1.112171022887021D;
            // 
            // xrTableCell29
            // 
            this.xrTableCell29.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell29.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell29.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell29.Multiline = true;
            this.xrTableCell29.Name = "xrTableCell29";
            this.xrTableCell29.StylePriority.UseBorderColor = false;
            this.xrTableCell29.StylePriority.UseBorders = false;
            this.xrTableCell29.StylePriority.UseForeColor = false;
            this.xrTableCell29.StylePriority.UseTextAlignment = false;
            this.xrTableCell29.Text = "Valve to open";
            this.xrTableCell29.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.xrTableCell29.Weight = 3.2348975530668707D;
            // 
            // xrTableRow21
            // 
            this.xrTableRow21.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblClosedValveSym,
            this.xrTableCell30});
            this.xrTableRow21.Name = "xrTableRow21";
            this.xrTableRow21.Weight = 0.7692284253785997D;
            // 
            // lblClosedValveSym
            // 
            this.lblClosedValveSym.BorderColor = System.Drawing.Color.Gray;
            this.lblClosedValveSym.Borders = DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblClosedValveSym.ForeColor = System.Drawing.Color.Gray;
            this.lblClosedValveSym.Multiline = true;
            this.lblClosedValveSym.Name = "lblClosedValveSym";
            this.lblClosedValveSym.StylePriority.UseBorderColor = false;
            this.lblClosedValveSym.StylePriority.UseBorders = false;
            this.lblClosedValveSym.StylePriority.UseForeColor = false;
            this.lblClosedValveSym.StylePriority.UseTextAlignment = false;
            this.lblClosedValveSym.Text = "lblClosedValveSym";
            this.lblClosedValveSym.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblClosedValveSym.Weight = 1.112171022887021D;
            // 
            // xrTableCell30
            // 
            this.xrTableCell30.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell30.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell30.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell30.Multiline = true;
            this.xrTableCell30.Name = "xrTableCell30";
            this.xrTableCell30.StylePriority.UseBorderColor = false;
            this.xrTableCell30.StylePriority.UseBorders = false;
            this.xrTableCell30.StylePriority.UseForeColor = false;
            this.xrTableCell30.StylePriority.UseTextAlignment = false;
            this.xrTableCell30.Text = "Valve to close";
            this.xrTableCell30.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.xrTableCell30.Weight = 3.2348975530668707D;
            // 
            // xrTable2
            // 
            this.xrTable2.LocationFloat = new DevExpress.Utils.PointFloat(0.0001653035F, 477.6069F);
            this.xrTable2.Name = "xrTable2";
            this.xrTable2.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            this.xrTable2.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.xrTableRow14,
            this.xrTableRow16});
            this.xrTable2.SizeF = new System.Drawing.SizeF(520.5178F, 102.5632F);
            // 
            // xrTableRow14
            // 
            this.xrTableRow14.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell38});
            this.xrTableRow14.Name = "xrTableRow14";
            this.xrTableRow14.Weight = 1D;
            // 
            // xrTableCell38
            // 
            this.xrTableCell38.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell38.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell38.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell38.Multiline = true;
            this.xrTableCell38.Name = "xrTableCell38";
            this.xrTableCell38.StylePriority.UseBorderColor = false;
            this.xrTableCell38.StylePriority.UseBorders = false;
            this.xrTableCell38.StylePriority.UseForeColor = false;
            this.xrTableCell38.StylePriority.UseTextAlignment = false;
            this.xrTableCell38.Text = "Comments:";
            this.xrTableCell38.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            this.xrTableCell38.Weight = 4.710735778808594D;
            // 
            // xrTableRow16
            // 
            this.xrTableRow16.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblComments});
            this.xrTableRow16.Name = "xrTableRow16";
            this.xrTableRow16.Weight = 4.281257295619653D;
            // 
            // lblComments
            // 
            this.lblComments.BorderColor = System.Drawing.Color.Gray;
            this.lblComments.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblComments.Multiline = true;
            this.lblComments.Name = "lblComments";
            this.lblComments.StylePriority.UseBorderColor = false;
            this.lblComments.StylePriority.UseBorders = false;
            this.lblComments.Text = "lblComments";
            this.lblComments.Weight = 4.710735778808594D;
            // 
            // invoiceInfoTable
            // 
            this.invoiceInfoTable.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(224)))), ((int)(((byte)(220)))));
            this.invoiceInfoTable.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 33.33333F);
            this.invoiceInfoTable.Name = "invoiceInfoTable";
            this.invoiceInfoTable.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.invoiceInfoTableRow2,
            this.invoiceInfoTableRow3});
            this.invoiceInfoTable.SizeF = new System.Drawing.SizeF(698F, 55.78915F);
            this.invoiceInfoTable.StylePriority.UseBackColor = false;
            // 
            // invoiceInfoTableRow2
            // 
            this.invoiceInfoTableRow2.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell1,
            this.totalCaption2,
            this.xrTableCell2,
            this.accuracyCaption});
            this.invoiceInfoTableRow2.Name = "invoiceInfoTableRow2";
            this.invoiceInfoTableRow2.Weight = 0.4305545043945313D;
            // 
            // xrTableCell1
            // 
            this.xrTableCell1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.xrTableCell1.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell1.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell1.Multiline = true;
            this.xrTableCell1.Name = "xrTableCell1";
            this.xrTableCell1.StylePriority.UseBackColor = false;
            this.xrTableCell1.StylePriority.UseBorderColor = false;
            this.xrTableCell1.StylePriority.UseBorders = false;
            this.xrTableCell1.StylePriority.UseFont = false;
            this.xrTableCell1.StylePriority.UseForeColor = false;
            this.xrTableCell1.StylePriority.UseTextAlignment = false;
            this.xrTableCell1.Text = "Zone";
            this.xrTableCell1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell1.Weight = 1.5402811413246145D;
            // 
            // totalCaption2
            // 
            this.totalCaption2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.totalCaption2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.totalCaption2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.totalCaption2.ForeColor = System.Drawing.Color.Gray;
            this.totalCaption2.Name = "totalCaption2";
            this.totalCaption2.StylePriority.UseBackColor = false;
            this.totalCaption2.StylePriority.UseBorderColor = false;
            this.totalCaption2.StylePriority.UseBorders = false;
            this.totalCaption2.StylePriority.UseFont = false;
            this.totalCaption2.StylePriority.UseForeColor = false;
            this.totalCaption2.StylePriority.UseTextAlignment = false;
            this.totalCaption2.Text = "Sequence";
            this.totalCaption2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.totalCaption2.Weight = 1.5402811413246145D;
            // 
            // xrTableCell2
            // 
            this.xrTableCell2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.xrTableCell2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell2.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell2.Multiline = true;
            this.xrTableCell2.Name = "xrTableCell2";
            this.xrTableCell2.StylePriority.UseBackColor = false;
            this.xrTableCell2.StylePriority.UseBorderColor = false;
            this.xrTableCell2.StylePriority.UseBorders = false;
            this.xrTableCell2.StylePriority.UseFont = false;
            this.xrTableCell2.StylePriority.UseForeColor = false;
            this.xrTableCell2.StylePriority.UseTextAlignment = false;
            this.xrTableCell2.Text = "Date & Time";
            this.xrTableCell2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell2.Weight = 1.5402811413246145D;
            // 
            // accuracyCaption
            // 
            this.accuracyCaption.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.accuracyCaption.ForeColor = System.Drawing.Color.Gray;
            this.accuracyCaption.Name = "accuracyCaption";
            this.accuracyCaption.StylePriority.UseBackColor = false;
            this.accuracyCaption.StylePriority.UseFont = false;
            this.accuracyCaption.StylePriority.UseForeColor = false;
            this.accuracyCaption.StylePriority.UseTextAlignment = false;
            this.accuracyCaption.Text = "Flushing Hydrant(s)";
            this.accuracyCaption.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.accuracyCaption.TextFormatString = "{0}";
            this.accuracyCaption.Weight = 1.419482635796448D;
            // 
            // invoiceInfoTableRow3
            // 
            this.invoiceInfoTableRow3.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblZone,
            this.lblSequence,
            this.lblDateTime,
            this.lblHydrants});
            this.invoiceInfoTableRow3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.invoiceInfoTableRow3.Name = "invoiceInfoTableRow3";
            this.invoiceInfoTableRow3.StylePriority.UseFont = false;
            this.invoiceInfoTableRow3.Weight = 0.41666778564453133D;
            // 
            // lblZone
            // 
            this.lblZone.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblZone.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblZone.Multiline = true;
            this.lblZone.Name = "lblZone";
            this.lblZone.StylePriority.UseBackColor = false;
            this.lblZone.StylePriority.UseBorderColor = false;
            this.lblZone.StylePriority.UseBorders = false;
            this.lblZone.StylePriority.UseFont = false;
            this.lblZone.StylePriority.UseTextAlignment = false;
            this.lblZone.Text = "lblZone";
            this.lblZone.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblZone.Weight = 1.5402811413246145D;
            // 
            // lblSequence
            // 
            this.lblSequence.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblSequence.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblSequence.Name = "lblSequence";
            this.lblSequence.StylePriority.UseBackColor = false;
            this.lblSequence.StylePriority.UseBorderColor = false;
            this.lblSequence.StylePriority.UseBorders = false;
            this.lblSequence.StylePriority.UseFont = false;
            this.lblSequence.StylePriority.UseTextAlignment = false;
            this.lblSequence.Text = "lblSequence";
            this.lblSequence.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblSequence.TextFormatString = "{0}";
            this.lblSequence.Weight = 1.5402811413246145D;
            // 
            // lblDateTime
            // 
            this.lblDateTime.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblDateTime.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblDateTime.Multiline = true;
            this.lblDateTime.Name = "lblDateTime";
            this.lblDateTime.StylePriority.UseBackColor = false;
            this.lblDateTime.StylePriority.UseBorderColor = false;
            this.lblDateTime.StylePriority.UseBorders = false;
            this.lblDateTime.StylePriority.UseFont = false;
            this.lblDateTime.StylePriority.UseTextAlignment = false;
            this.lblDateTime.Text = "lblDateTime";
            this.lblDateTime.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblDateTime.Weight = 1.5402811413246145D;
            // 
            // lblHydrants
            // 
            this.lblHydrants.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(211)))), ((int)(((byte)(203)))), ((int)(((byte)(200)))));
            this.lblHydrants.Borders = DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblHydrants.Name = "lblHydrants";
            this.lblHydrants.StylePriority.UseBackColor = false;
            this.lblHydrants.StylePriority.UseBorderColor = false;
            this.lblHydrants.StylePriority.UseBorders = false;
            this.lblHydrants.StylePriority.UseFont = false;
            this.lblHydrants.StylePriority.UseTextAlignment = false;
            this.lblHydrants.Text = "lblHydrants";
            this.lblHydrants.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter;
            this.lblHydrants.TextFormatString = "{0:0.00%}";
            this.lblHydrants.Weight = 1.419482635796448D;
            // 
            // xrTable4
            // 
            this.xrTable4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(183)))), ((int)(((byte)(222)))));
            this.xrTable4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this.xrTable4.ForeColor = System.Drawing.Color.White;
            this.xrTable4.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.xrTable4.Name = "xrTable4";
            this.xrTable4.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.xrTableRow15});
            this.xrTable4.SizeF = new System.Drawing.SizeF(698.0001F, 33.33333F);
            this.xrTable4.StylePriority.UseBackColor = false;
            this.xrTable4.StylePriority.UseFont = false;
            this.xrTable4.StylePriority.UseForeColor = false;
            this.xrTable4.StylePriority.UsePadding = false;
            // 
            // xrTableRow15
            // 
            this.xrTableRow15.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblTitle});
            this.xrTableRow15.Name = "xrTableRow15";
            this.xrTableRow15.Weight = 9.865481810287296D;
            // 
            // lblTitle
            // 
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Padding = new DevExpress.XtraPrinting.PaddingInfo(20, 0, 0, 0, 100F);
            this.lblTitle.StylePriority.UseBackColor = false;
            this.lblTitle.StylePriority.UseFont = false;
            this.lblTitle.StylePriority.UseForeColor = false;
            this.lblTitle.StylePriority.UsePadding = false;
            this.lblTitle.StylePriority.UseTextAlignment = false;
            this.lblTitle.Text = "AquaTwin Uni-Directional Flushing Program";
            this.lblTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.lblTitle.Weight = 0.9712109039873456D;
            // 
            // picMap
            // 
            this.picMap.BorderColor = System.Drawing.Color.Gray;
            this.picMap.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.picMap.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 89.12248F);
            this.picMap.Name = "picMap";
            this.picMap.SizeF = new System.Drawing.SizeF(698.0001F, 388.4844F);
            this.picMap.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            this.picMap.StylePriority.UseBorderColor = false;
            this.picMap.StylePriority.UseBorders = false;
            // 
            // xrTable1
            // 
            this.xrTable1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(224)))), ((int)(((byte)(220)))));
            this.xrTable1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTable1.BorderWidth = 1F;
            this.xrTable1.LocationFloat = new DevExpress.Utils.PointFloat(0.0001653035F, 580.1701F);
            this.xrTable1.Name = "xrTable1";
            this.xrTable1.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] {
            this.xrTableRow1,
            this.xrTableRow2,
            this.xrTableRow3,
            this.xrTableRow4,
            this.xrTableRow5,
            this.xrTableRow6,
            this.xrTableRow7,
            this.xrTableRow8,
            this.xrTableRow9,
            this.xrTableRow10,
            this.xrTableRow11,
            this.xrTableRow12,
            this.xrTableRow13,
            this.xrTableRow22,
            this.xrTableRow23});
            this.xrTable1.SizeF = new System.Drawing.SizeF(698F, 380.2812F);
            this.xrTable1.StylePriority.UseBackColor = false;
            this.xrTable1.StylePriority.UseBorders = false;
            this.xrTable1.StylePriority.UseBorderWidth = false;
            // 
            // xrTableRow1
            // 
            this.xrTableRow1.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell4,
            this.lblPipes});
            this.xrTableRow1.Name = "xrTableRow1";
            this.xrTableRow1.Weight = 0.4305545043945313D;
            // 
            // xrTableCell4
            // 
            this.xrTableCell4.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell4.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell4.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell4.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell4.Multiline = true;
            this.xrTableCell4.Name = "xrTableCell4";
            this.xrTableCell4.StylePriority.UseBackColor = false;
            this.xrTableCell4.StylePriority.UseBorderColor = false;
            this.xrTableCell4.StylePriority.UseBorders = false;
            this.xrTableCell4.StylePriority.UseFont = false;
            this.xrTableCell4.StylePriority.UseForeColor = false;
            this.xrTableCell4.StylePriority.UseTextAlignment = false;
            this.xrTableCell4.Text = "Pipes";
            this.xrTableCell4.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell4.Weight = 0.4780273777906124D;
            // 
            // lblPipes
            // 
            this.lblPipes.BorderColor = System.Drawing.Color.Gray;
            this.lblPipes.Borders = DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblPipes.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblPipes.ForeColor = System.Drawing.Color.Black;
            this.lblPipes.Name = "lblPipes";
            this.lblPipes.StylePriority.UseBackColor = false;
            this.lblPipes.StylePriority.UseBorderColor = false;
            this.lblPipes.StylePriority.UseBorders = false;
            this.lblPipes.StylePriority.UseFont = false;
            this.lblPipes.StylePriority.UseForeColor = false;
            this.lblPipes.StylePriority.UseTextAlignment = false;
            this.lblPipes.Text = "lblPipes";
            this.lblPipes.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.lblPipes.Weight = 2.3549124975459454D;
            // 
            // xrTableRow2
            // 
            this.xrTableRow2.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell8,
            this.lblValveOpen});
            this.xrTableRow2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow2.Name = "xrTableRow2";
            this.xrTableRow2.StylePriority.UseFont = false;
            this.xrTableRow2.Weight = 0.41666778564453133D;
            // 
            // xrTableCell8
            // 
            this.xrTableCell8.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell8.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell8.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell8.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell8.Multiline = true;
            this.xrTableCell8.Name = "xrTableCell8";
            this.xrTableCell8.StylePriority.UseBackColor = false;
            this.xrTableCell8.StylePriority.UseBorderColor = false;
            this.xrTableCell8.StylePriority.UseBorders = false;
            this.xrTableCell8.StylePriority.UseFont = false;
            this.xrTableCell8.StylePriority.UseForeColor = false;
            this.xrTableCell8.StylePriority.UseTextAlignment = false;
            this.xrTableCell8.Text = "Valves to Open";
            this.xrTableCell8.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell8.Weight = 0.47802712298913064D;
            // 
            // lblValveOpen
            // 
            this.lblValveOpen.BorderColor = System.Drawing.Color.Gray;
            this.lblValveOpen.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblValveOpen.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblValveOpen.Name = "lblValveOpen";
            this.lblValveOpen.StylePriority.UseBackColor = false;
            this.lblValveOpen.StylePriority.UseBorderColor = false;
            this.lblValveOpen.StylePriority.UseBorders = false;
            this.lblValveOpen.StylePriority.UseFont = false;
            this.lblValveOpen.StylePriority.UseTextAlignment = false;
            this.lblValveOpen.Text = "lblValveOpen";
            this.lblValveOpen.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.lblValveOpen.TextFormatString = "{0}";
            this.lblValveOpen.Weight = 2.354912752347427D;
            // 
            // xrTableRow3
            // 
            this.xrTableRow3.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell5,
            this.lblValveClose});
            this.xrTableRow3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow3.Name = "xrTableRow3";
            this.xrTableRow3.StylePriority.UseFont = false;
            this.xrTableRow3.Weight = 0.41666778564453133D;
            // 
            // xrTableCell5
            // 
            this.xrTableCell5.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell5.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell5.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell5.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell5.Multiline = true;
            this.xrTableCell5.Name = "xrTableCell5";
            this.xrTableCell5.StylePriority.UseBackColor = false;
            this.xrTableCell5.StylePriority.UseBorderColor = false;
            this.xrTableCell5.StylePriority.UseBorders = false;
            this.xrTableCell5.StylePriority.UseFont = false;
            this.xrTableCell5.StylePriority.UseForeColor = false;
            this.xrTableCell5.StylePriority.UseTextAlignment = false;
            this.xrTableCell5.Text = "Valves to Close";
            this.xrTableCell5.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell5.Weight = 0.47802712298913064D;
            // 
            // lblValveClose
            // 
            this.lblValveClose.BorderColor = System.Drawing.Color.Gray;
            this.lblValveClose.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblValveClose.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblValveClose.Multiline = true;
            this.lblValveClose.Name = "lblValveClose";
            this.lblValveClose.StylePriority.UseBackColor = false;
            this.lblValveClose.StylePriority.UseBorderColor = false;
            this.lblValveClose.StylePriority.UseBorders = false;
            this.lblValveClose.StylePriority.UseFont = false;
            this.lblValveClose.StylePriority.UseTextAlignment = false;
            this.lblValveClose.Text = "lblValveClose";
            this.lblValveClose.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.lblValveClose.Weight = 2.354912752347427D;
            // 
            // xrTableRow4
            // 
            this.xrTableRow4.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell3,
            this.xrTableCell6,
            this.xrTableCell15,
            this.xrTableCell16});
            this.xrTableRow4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow4.Name = "xrTableRow4";
            this.xrTableRow4.StylePriority.UseFont = false;
            this.xrTableRow4.Weight = 0.41666778564453133D;
            // 
            // xrTableCell3
            // 
            this.xrTableCell3.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell3.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell3.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell3.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell3.Multiline = true;
            this.xrTableCell3.Name = "xrTableCell3";
            this.xrTableCell3.StylePriority.UseBackColor = false;
            this.xrTableCell3.StylePriority.UseBorderColor = false;
            this.xrTableCell3.StylePriority.UseBorders = false;
            this.xrTableCell3.StylePriority.UseFont = false;
            this.xrTableCell3.StylePriority.UseForeColor = false;
            this.xrTableCell3.StylePriority.UseTextAlignment = false;
            this.xrTableCell3.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell3.Weight = 0.7223990259653315D;
            // 
            // xrTableCell6
            // 
            this.xrTableCell6.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell6.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell6.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell6.Multiline = true;
            this.xrTableCell6.Name = "xrTableCell6";
            this.xrTableCell6.StylePriority.UseBackColor = false;
            this.xrTableCell6.StylePriority.UseBorderColor = false;
            this.xrTableCell6.StylePriority.UseBorders = false;
            this.xrTableCell6.StylePriority.UseFont = false;
            this.xrTableCell6.StylePriority.UseTextAlignment = false;
            this.xrTableCell6.Text = "Primary Hydrant";
            this.xrTableCell6.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell6.Weight = 0.7223988461033348D;
            // 
            // xrTableCell15
            // 
            this.xrTableCell15.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell15.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell15.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell15.Multiline = true;
            this.xrTableCell15.Name = "xrTableCell15";
            this.xrTableCell15.StylePriority.UseBackColor = false;
            this.xrTableCell15.StylePriority.UseBorderColor = false;
            this.xrTableCell15.StylePriority.UseBorders = false;
            this.xrTableCell15.StylePriority.UseFont = false;
            this.xrTableCell15.StylePriority.UseTextAlignment = false;
            this.xrTableCell15.Text = "Secondary Hydrant";
            this.xrTableCell15.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell15.Weight = 0.6678037387840601D;
            // 
            // xrTableCell16
            // 
            this.xrTableCell16.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell16.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell16.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell16.Multiline = true;
            this.InitializeComponentPart2();
            this.InitializeComponentPart3();
            this.InitializeComponentPart4();
        }

        #endregion
    }
}
