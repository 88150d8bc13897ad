namespace CyneTra.AssetModule.UDF
{
    partial class RptFlushBook2
    {
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Detail = new DevExpress.XtraReports.UI.DetailBand();
            xrTable3 = new DevExpress.XtraReports.UI.XRTable();
            xrTableRow17 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell14 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow18 = new DevExpress.XtraReports.UI.XRTableRow();
            lblFlushingSeq = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell27 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow19 = new DevExpress.XtraReports.UI.XRTableRow();
            lblFlushedSeq = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell28 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow20 = new DevExpress.XtraReports.UI.XRTableRow();
            lblOpenValveSym = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell29 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow21 = new DevExpress.XtraReports.UI.XRTableRow();
            lblClosedValveSym = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell30 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTable2 = new DevExpress.XtraReports.UI.XRTable();
            xrTableRow14 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell38 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow16 = new DevExpress.XtraReports.UI.XRTableRow();
            lblComments = new DevExpress.XtraReports.UI.XRTableCell();
            invoiceInfoTable = new DevExpress.XtraReports.UI.XRTable();
            invoiceInfoTableRow2 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell1 = new DevExpress.XtraReports.UI.XRTableCell();
            totalCaption2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell2 = new DevExpress.XtraReports.UI.XRTableCell();
            accuracyCaption = new DevExpress.XtraReports.UI.XRTableCell();
            invoiceInfoTableRow3 = new DevExpress.XtraReports.UI.XRTableRow();
            lblZone = new DevExpress.XtraReports.UI.XRTableCell();
            lblSequence = new DevExpress.XtraReports.UI.XRTableCell();
            lblDateTime = new DevExpress.XtraReports.UI.XRTableCell();
            lblHydrants = new DevExpress.XtraReports.UI.XRTableCell();
            xrTable4 = new DevExpress.XtraReports.UI.XRTable();
            xrTableRow15 = new DevExpress.XtraReports.UI.XRTableRow();
            lblTitle = new DevExpress.XtraReports.UI.XRTableCell();
            picMap = new DevExpress.XtraReports.UI.XRPictureBox();
            xrTable1 = new DevExpress.XtraReports.UI.XRTable();
            xrTableRow28 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell37 = new DevExpress.XtraReports.UI.XRTableCell();
            lblPipes = new DevExpress.XtraReports.UI.XRTableCell();
            rowValveOpen = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell4 = new DevExpress.XtraReports.UI.XRTableCell();
            lblValveOpen = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow1 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell8 = new DevExpress.XtraReports.UI.XRTableCell();
            lblValveClose = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow4 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell3 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell6 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell15 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow5 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell7 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell11 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell10 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell12 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell13 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow6 = new DevExpress.XtraReports.UI.XRTableRow();
            lblStaticPressureField = new DevExpress.XtraReports.UI.XRTableCell();
            lblStaticPressureModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblStaticPressureField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblStaticPressureModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblStaticPressureField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow7 = new DevExpress.XtraReports.UI.XRTableRow();
            lblResPressureField = new DevExpress.XtraReports.UI.XRTableCell();
            lblResPressureModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblResPressureField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblResPressureModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblResPressureField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow8 = new DevExpress.XtraReports.UI.XRTableRow();
            lblFlowField = new DevExpress.XtraReports.UI.XRTableCell();
            lblFlowModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblFlowField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblFlowModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblFlowField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow9 = new DevExpress.XtraReports.UI.XRTableRow();
            lblAvailableFlowField = new DevExpress.XtraReports.UI.XRTableCell();
            lblAvailableFlowModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblAvailableFlowField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblAvailableFlowModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblAvailableFlowField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow10 = new DevExpress.XtraReports.UI.XRTableRow();
            lblMinTimeField = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinTimeModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinTimeField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinTimeModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinTimeField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow11 = new DevExpress.XtraReports.UI.XRTableRow();
            lblMinFlushVolField = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinFlushVolModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinFlushVolField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinFlushVolModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblMinFlushVolField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow12 = new DevExpress.XtraReports.UI.XRTableRow();
            lblReqFlushTimeField = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushTimeModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushTimeField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushTimeModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushTimeField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow13 = new DevExpress.XtraReports.UI.XRTableRow();
            lblReqFlushVolField = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushVolModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushVolField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushVolModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblReqFlushVolField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow22 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell9 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell21 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell22 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow23 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell18 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell20 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell16 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow25 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell24 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell25 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell26 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow24 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell17 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell19 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell23 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow26 = new DevExpress.XtraReports.UI.XRTableRow();
            xrTableCell32 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell33 = new DevExpress.XtraReports.UI.XRTableCell();
            TopMargin = new DevExpress.XtraReports.UI.TopMarginBand();
            BottomMargin = new DevExpress.XtraReports.UI.BottomMarginBand();
            PageFooter = new DevExpress.XtraReports.UI.PageFooterBand();
            picLogo = new DevExpress.XtraReports.UI.XRPictureBox();
            xrTableRow2 = new DevExpress.XtraReports.UI.XRTableRow();
            lblTargetFlushFlowField = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushFlowModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushFlowField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushFlowModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushFlowField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableRow3 = new DevExpress.XtraReports.UI.XRTableRow();
            lblTargetFlushDurationField = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushDurationModel1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushDurationField1 = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushDurationModel2 = new DevExpress.XtraReports.UI.XRTableCell();
            lblTargetFlushDurationField2 = new DevExpress.XtraReports.UI.XRTableCell();
            xrTableCell31 = new DevExpress.XtraReports.UI.XRTableCell();
            ((System.ComponentModel.ISupportInitialize)(xrTable3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(xrTable2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(invoiceInfoTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(xrTable4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(xrTable1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // Detail
            // 
            Detail.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] { xrTable3, xrTable2, invoiceInfoTable, xrTable4, picMap, xrTable1 });
            Detail.HeightF = 677.2911F;
            Detail.Name = "Detail";
            Detail.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            Detail.PageBreak = DevExpress.XtraReports.UI.PageBreak.BeforeBandExceptFirstEntry;
            Detail.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // xrTable3
            // 
            xrTable3.LocationFloat = new DevExpress.Utils.PointFloat(0F, 539.0152F);
            xrTable3.Name = "xrTable3";
            xrTable3.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            xrTable3.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] { xrTableRow17, xrTableRow18, xrTableRow19, xrTableRow20, xrTableRow21 });
            xrTable3.SizeF = new System.Drawing.SizeF(217.168F, 113.5633F);
            // 
            // xrTableRow17
            // 
            xrTableRow17.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell14 });
            xrTableRow17.Name = "xrTableRow17";
            xrTableRow17.Weight = 0.7692284253785997D;
            // 
            // xrTableCell14
            // 
            xrTableCell14.BorderColor = System.Drawing.Color.Gray;
            xrTableCell14.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            xrTableCell14.ForeColor = System.Drawing.Color.Gray;
            xrTableCell14.Multiline = true;
            xrTableCell14.Name = "xrTableCell14";
            xrTableCell14.StylePriority.UseBorderColor = false;
            xrTableCell14.StylePriority.UseBorders = false;
            xrTableCell14.StylePriority.UseForeColor = false;
            xrTableCell14.StylePriority.UseTextAlignment = false;
            xrTableCell14.Text = "Legend:";
            xrTableCell14.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            xrTableCell14.Weight = 4.3470685759538919D;
            // 
            // xrTableRow18
            // 
            xrTableRow18.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblFlushingSeq, xrTableCell27 });
            xrTableRow18.Name = "xrTableRow18";
            xrTableRow18.Weight = 0.7692284253785997D;
            // 
            // lblFlushingSeq
            // 
            lblFlushingSeq.BorderColor = System.Drawing.Color.Gray;
            lblFlushingSeq.Borders = DevExpress.XtraPrinting.BorderSide.Left;
            lblFlushingSeq.ForeColor = System.Drawing.Color.Gray;
            lblFlushingSeq.Multiline = true;
            lblFlushingSeq.Name = "lblFlushingSeq";
            lblFlushingSeq.StylePriority.UseBorderColor = false;
            lblFlushingSeq.StylePriority.UseBorders = false;
            lblFlushingSeq.StylePriority.UseForeColor = false;
            lblFlushingSeq.StylePriority.UseTextAlignment = false;
            lblFlushingSeq.Text = "lblFlushingSeq";
            lblFlushingSeq.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblFlushingSeq.Weight = 1.1121710228870211D;
            // 
            // xrTableCell27
            // 
            xrTableCell27.BorderColor = System.Drawing.Color.Gray;
            xrTableCell27.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell27.ForeColor = System.Drawing.Color.Gray;
            xrTableCell27.Multiline = true;
            xrTableCell27.Name = "xrTableCell27";
            xrTableCell27.StylePriority.UseBorderColor = false;
            xrTableCell27.StylePriority.UseBorders = false;
            xrTableCell27.StylePriority.UseForeColor = false;
            xrTableCell27.StylePriority.UseTextAlignment = false;
            xrTableCell27.Text = "Flushing sequence";
            xrTableCell27.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            xrTableCell27.Weight = 3.2348975530668707D;
            // 
            // xrTableRow19
            // 
            xrTableRow19.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblFlushedSeq, xrTableCell28 });
            xrTableRow19.Name = "xrTableRow19";
            xrTableRow19.Weight = 0.7692284253785997D;
            // 
            // lblFlushedSeq
            // 
            lblFlushedSeq.BorderColor = System.Drawing.Color.Gray;
            lblFlushedSeq.Borders = DevExpress.XtraPrinting.BorderSide.Left;
            lblFlushedSeq.ForeColor = System.Drawing.Color.Gray;
            lblFlushedSeq.Multiline = true;
            lblFlushedSeq.Name = "lblFlushedSeq";
            lblFlushedSeq.StylePriority.UseBorderColor = false;
            lblFlushedSeq.StylePriority.UseBorders = false;
            lblFlushedSeq.StylePriority.UseForeColor = false;
            lblFlushedSeq.StylePriority.UseTextAlignment = false;
            lblFlushedSeq.Text = "lblFlushedSeq";
            lblFlushedSeq.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblFlushedSeq.Weight = 1.1121710228870211D;
            // 
            // xrTableCell28
            // 
            xrTableCell28.BorderColor = System.Drawing.Color.Gray;
            xrTableCell28.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell28.ForeColor = System.Drawing.Color.Gray;
            xrTableCell28.Multiline = true;
            xrTableCell28.Name = "xrTableCell28";
            xrTableCell28.StylePriority.UseBorderColor = false;
            xrTableCell28.StylePriority.UseBorders = false;
            xrTableCell28.StylePriority.UseForeColor = false;
            xrTableCell28.StylePriority.UseTextAlignment = false;
            xrTableCell28.Text = "Flushed sequence";
            xrTableCell28.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            xrTableCell28.Weight = 3.2348975530668707D;
            // 
            // xrTableRow20
            // 
            xrTableRow20.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblOpenValveSym, xrTableCell29 });
            xrTableRow20.Name = "xrTableRow20";
            xrTableRow20.Weight = 0.7692284253785997D;
            // 
            // lblOpenValveSym
            // 
            lblOpenValveSym.BorderColor = System.Drawing.Color.Gray;
            lblOpenValveSym.Borders = DevExpress.XtraPrinting.BorderSide.Left;
            lblOpenValveSym.ForeColor = System.Drawing.Color.Gray;
            lblOpenValveSym.Multiline = true;
            lblOpenValveSym.Name = "lblOpenValveSym";
            lblOpenValveSym.StylePriority.UseBorderColor = false;
            lblOpenValveSym.StylePriority.UseBorders = false;
            lblOpenValveSym.StylePriority.UseForeColor = false;
            lblOpenValveSym.StylePriority.UseTextAlignment = false;
            lblOpenValveSym.Text = "lblOpenValveSym";
            lblOpenValveSym.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblOpenValveSym.Weight = 1.1121710228870211D;
            // 
            // xrTableCell29
            // 
            xrTableCell29.BorderColor = System.Drawing.Color.Gray;
            xrTableCell29.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell29.ForeColor = System.Drawing.Color.Gray;
            xrTableCell29.Multiline = true;
            xrTableCell29.Name = "xrTableCell29";
            xrTableCell29.StylePriority.UseBorderColor = false;
            xrTableCell29.StylePriority.UseBorders = false;
            xrTableCell29.StylePriority.UseForeColor = false;
            xrTableCell29.StylePriority.UseTextAlignment = false;
            xrTableCell29.Text = "Valve to open";
            xrTableCell29.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            xrTableCell29.Weight = 3.2348975530668707D;
            // 
            // xrTableRow21
            // 
            xrTableRow21.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblClosedValveSym, xrTableCell30 });
            xrTableRow21.Name = "xrTableRow21";
            xrTableRow21.Weight = 0.7692284253785997D;
            // 
            // lblClosedValveSym
            // 
            lblClosedValveSym.BorderColor = System.Drawing.Color.Gray;
            lblClosedValveSym.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblClosedValveSym.ForeColor = System.Drawing.Color.Gray;
            lblClosedValveSym.Multiline = true;
            lblClosedValveSym.Name = "lblClosedValveSym";
            lblClosedValveSym.StylePriority.UseBorderColor = false;
            lblClosedValveSym.StylePriority.UseBorders = false;
            lblClosedValveSym.StylePriority.UseForeColor = false;
            lblClosedValveSym.StylePriority.UseTextAlignment = false;
            lblClosedValveSym.Text = "lblClosedValveSym";
            lblClosedValveSym.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblClosedValveSym.Weight = 1.1121710228870211D;
            // 
            // xrTableCell30
            // 
            xrTableCell30.BorderColor = System.Drawing.Color.Gray;
            xrTableCell30.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell30.ForeColor = System.Drawing.Color.Gray;
            xrTableCell30.Multiline = true;
            xrTableCell30.Name = "xrTableCell30";
            xrTableCell30.StylePriority.UseBorderColor = false;
            xrTableCell30.StylePriority.UseBorders = false;
            xrTableCell30.StylePriority.UseForeColor = false;
            xrTableCell30.StylePriority.UseTextAlignment = false;
            xrTableCell30.Text = "Valve to close";
            xrTableCell30.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            xrTableCell30.Weight = 3.2348975530668707D;
            // 
            // xrTable2
            // 
            xrTable2.LocationFloat = new DevExpress.Utils.PointFloat(217.1679F, 539.0152F);
            xrTable2.Name = "xrTable2";
            xrTable2.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 96F);
            xrTable2.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] { xrTableRow14, xrTableRow16 });
            xrTable2.SizeF = new System.Drawing.SizeF(412.7792F, 113.5633F);
            // 
            // xrTableRow14
            // 
            xrTableRow14.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell38 });
            xrTableRow14.Name = "xrTableRow14";
            xrTableRow14.Weight = 1D;
            // 
            // xrTableCell38
            // 
            xrTableCell38.BorderColor = System.Drawing.Color.Gray;
            xrTableCell38.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell38.ForeColor = System.Drawing.Color.Gray;
            xrTableCell38.Multiline = true;
            xrTableCell38.Name = "xrTableCell38";
            xrTableCell38.StylePriority.UseBorderColor = false;
            xrTableCell38.StylePriority.UseBorders = false;
            xrTableCell38.StylePriority.UseForeColor = false;
            xrTableCell38.StylePriority.UseTextAlignment = false;
            xrTableCell38.Text = "Comments:";
            xrTableCell38.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            xrTableCell38.Weight = 4.7107357788085938D;
            // 
            // xrTableRow16
            // 
            xrTableRow16.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblComments });
            xrTableRow16.Name = "xrTableRow16";
            xrTableRow16.Weight = 4.281257295619653D;
            // 
            // lblComments
            // 
            lblComments.BorderColor = System.Drawing.Color.Gray;
            lblComments.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblComments.Multiline = true;
            lblComments.Name = "lblComments";
            lblComments.StylePriority.UseBorderColor = false;
            lblComments.StylePriority.UseBorders = false;
            lblComments.Text = "lblComments";
            lblComments.Weight = 4.7107357788085938D;
            // 
            // invoiceInfoTable
            // 
            invoiceInfoTable.BackColor = System.Drawing.Color.FromArgb(229, 224, 220);
            invoiceInfoTable.LocationFloat = new DevExpress.Utils.PointFloat(629.9471F, 33.33332F);
            invoiceInfoTable.Name = "invoiceInfoTable";
            invoiceInfoTable.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] { invoiceInfoTableRow2, invoiceInfoTableRow3 });
            invoiceInfoTable.SizeF = new System.Drawing.SizeF(416.0523F, 81.12254F);
            invoiceInfoTable.StylePriority.UseBackColor = false;
            // 
            // invoiceInfoTableRow2
            // 
            invoiceInfoTableRow2.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell1, totalCaption2, xrTableCell2, accuracyCaption });
            invoiceInfoTableRow2.Name = "invoiceInfoTableRow2";
            invoiceInfoTableRow2.Weight = 0.26784619966202317D;
            // 
            // xrTableCell1
            // 
            xrTableCell1.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            xrTableCell1.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell1.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell1.ForeColor = System.Drawing.Color.Gray;
            xrTableCell1.Multiline = true;
            xrTableCell1.Name = "xrTableCell1";
            xrTableCell1.StylePriority.UseBackColor = false;
            xrTableCell1.StylePriority.UseBorderColor = false;
            xrTableCell1.StylePriority.UseBorders = false;
            xrTableCell1.StylePriority.UseFont = false;
            xrTableCell1.StylePriority.UseForeColor = false;
            xrTableCell1.StylePriority.UseTextAlignment = false;
            xrTableCell1.Text = "Zone";
            xrTableCell1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell1.Weight = 1.2742762187724921D;
            // 
            // totalCaption2
            // 
            totalCaption2.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            totalCaption2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            totalCaption2.Font = new System.Drawing.Font("Segoe UI", 9F);
            totalCaption2.ForeColor = System.Drawing.Color.Gray;
            totalCaption2.Name = "totalCaption2";
            totalCaption2.StylePriority.UseBackColor = false;
            totalCaption2.StylePriority.UseBorderColor = false;
            totalCaption2.StylePriority.UseBorders = false;
            totalCaption2.StylePriority.UseFont = false;
            totalCaption2.StylePriority.UseForeColor = false;
            totalCaption2.StylePriority.UseTextAlignment = false;
            totalCaption2.Text = "Sequence";
            totalCaption2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            totalCaption2.Weight = 1.3700381194777926D;
            // 
            // xrTableCell2
            // 
            xrTableCell2.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            xrTableCell2.Borders = DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell2.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell2.ForeColor = System.Drawing.Color.Gray;
            xrTableCell2.Multiline = true;
            xrTableCell2.Name = "xrTableCell2";
            xrTableCell2.StylePriority.UseBackColor = false;
            xrTableCell2.StylePriority.UseBorderColor = false;
            xrTableCell2.StylePriority.UseBorders = false;
            xrTableCell2.StylePriority.UseFont = false;
            xrTableCell2.StylePriority.UseForeColor = false;
            xrTableCell2.StylePriority.UseTextAlignment = false;
            xrTableCell2.Text = "Date & Time";
            xrTableCell2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell2.Weight = 1.2317139777466328D;
            // 
            // accuracyCaption
            // 
            accuracyCaption.Font = new System.Drawing.Font("Segoe UI", 9F);
            accuracyCaption.ForeColor = System.Drawing.Color.Gray;
            accuracyCaption.Name = "accuracyCaption";
            accuracyCaption.StylePriority.UseBackColor = false;
            accuracyCaption.StylePriority.UseFont = false;
            accuracyCaption.StylePriority.UseForeColor = false;
            accuracyCaption.StylePriority.UseTextAlignment = false;
            accuracyCaption.Text = "Flushing Hydrant(s)";
            accuracyCaption.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            accuracyCaption.TextFormatString = "{0}";
            accuracyCaption.Weight = 2.1642977437733743D;
            // 
            // invoiceInfoTableRow3
            // 
            invoiceInfoTableRow3.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblZone, lblSequence, lblDateTime, lblHydrants });
            invoiceInfoTableRow3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            invoiceInfoTableRow3.Name = "invoiceInfoTableRow3";
            invoiceInfoTableRow3.StylePriority.UseFont = false;
            invoiceInfoTableRow3.Weight = 0.57937609037703951D;
            // 
            // lblZone
            // 
            lblZone.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblZone.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblZone.Multiline = true;
            lblZone.Name = "lblZone";
            lblZone.StylePriority.UseBackColor = false;
            lblZone.StylePriority.UseBorderColor = false;
            lblZone.StylePriority.UseBorders = false;
            lblZone.StylePriority.UseFont = false;
            lblZone.StylePriority.UseTextAlignment = false;
            lblZone.Text = "lblZone";
            lblZone.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblZone.Weight = 1.2742762187724921D;
            // 
            // lblSequence
            // 
            lblSequence.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblSequence.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblSequence.Name = "lblSequence";
            lblSequence.StylePriority.UseBackColor = false;
            lblSequence.StylePriority.UseBorderColor = false;
            lblSequence.StylePriority.UseBorders = false;
            lblSequence.StylePriority.UseFont = false;
            lblSequence.StylePriority.UseTextAlignment = false;
            lblSequence.Text = "lblSequence";
            lblSequence.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblSequence.TextFormatString = "{0}";
            lblSequence.Weight = 1.3700381194777926D;
            // 
            // lblDateTime
            // 
            lblDateTime.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblDateTime.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblDateTime.Multiline = true;
            lblDateTime.Name = "lblDateTime";
            lblDateTime.StylePriority.UseBackColor = false;
            lblDateTime.StylePriority.UseBorderColor = false;
            lblDateTime.StylePriority.UseBorders = false;
            lblDateTime.StylePriority.UseFont = false;
            lblDateTime.StylePriority.UseTextAlignment = false;
            lblDateTime.Text = "lblDateTime";
            lblDateTime.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblDateTime.Weight = 1.2317139777466328D;
            // 
            // lblHydrants
            // 
            lblHydrants.BorderColor = System.Drawing.Color.FromArgb(211, 203, 200);
            lblHydrants.Borders = DevExpress.XtraPrinting.BorderSide.Bottom;
            lblHydrants.Name = "lblHydrants";
            lblHydrants.StylePriority.UseBackColor = false;
            lblHydrants.StylePriority.UseBorderColor = false;
            lblHydrants.StylePriority.UseBorders = false;
            lblHydrants.StylePriority.UseFont = false;
            lblHydrants.StylePriority.UseTextAlignment = false;
            lblHydrants.Text = "lblHydrants";
            lblHydrants.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblHydrants.TextFormatString = "{0:0.00%}";
            lblHydrants.Weight = 2.1642977437733743D;
            // 
            // xrTable4
            // 
            xrTable4.BackColor = System.Drawing.Color.FromArgb(74, 183, 222);
            xrTable4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            xrTable4.ForeColor = System.Drawing.Color.White;
            xrTable4.LocationFloat = new DevExpress.Utils.PointFloat(629.9471F, 0F);
            xrTable4.Name = "xrTable4";
            xrTable4.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] { xrTableRow15 });
            xrTable4.SizeF = new System.Drawing.SizeF(416.0529F, 33.33334F);
            xrTable4.StylePriority.UseBackColor = false;
            xrTable4.StylePriority.UseFont = false;
            xrTable4.StylePriority.UseForeColor = false;
            xrTable4.StylePriority.UsePadding = false;
            // 
            // xrTableRow15
            // 
            xrTableRow15.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblTitle });
            xrTableRow15.Name = "xrTableRow15";
            xrTableRow15.Weight = 9.8654818102872962D;
            // 
            // lblTitle
            // 
            lblTitle.Name = "lblTitle";
            lblTitle.Padding = new DevExpress.XtraPrinting.PaddingInfo(20, 0, 0, 0, 100F);
            lblTitle.StylePriority.UseBackColor = false;
            lblTitle.StylePriority.UseFont = false;
            lblTitle.StylePriority.UseForeColor = false;
            lblTitle.StylePriority.UsePadding = false;
            lblTitle.StylePriority.UseTextAlignment = false;
            lblTitle.Text = "AquaTwin Uni-Directional Flushing Program";
            lblTitle.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            lblTitle.Weight = 0.97121090398734563D;
            // 
            // picMap
            // 
            picMap.BorderColor = System.Drawing.Color.Gray;
            picMap.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            picMap.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 0F);
            picMap.Name = "picMap";
            picMap.SizeF = new System.Drawing.SizeF(629.947F, 539.0152F);
            picMap.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            picMap.StylePriority.UseBorderColor = false;
            picMap.StylePriority.UseBorders = false;
            // 
            // xrTable1
            // 
            xrTable1.BackColor = System.Drawing.Color.FromArgb(229, 224, 220);
            xrTable1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTable1.BorderWidth = 1F;
            xrTable1.LocationFloat = new DevExpress.Utils.PointFloat(629.9472F, 114.4559F);
            xrTable1.Name = "xrTable1";
            xrTable1.Rows.AddRange(new DevExpress.XtraReports.UI.XRTableRow[] { xrTableRow28, rowValveOpen, xrTableRow1, xrTableRow4, xrTableRow5, xrTableRow6, xrTableRow7, xrTableRow8, xrTableRow9, xrTableRow10, xrTableRow11, xrTableRow12, xrTableRow13, xrTableRow2, xrTableRow3, xrTableRow22, xrTableRow23, xrTableRow25, xrTableRow24, xrTableRow26 });
            xrTable1.SizeF = new System.Drawing.SizeF(416.0529F, 538.1226F);
            xrTable1.StylePriority.UseBackColor = false;
            xrTable1.StylePriority.UseBorders = false;
            xrTable1.StylePriority.UseBorderWidth = false;
            // 
            // xrTableRow28
            // 
            xrTableRow28.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell37, lblPipes });
            xrTableRow28.Name = "xrTableRow28";
            xrTableRow28.Weight = 0.67861725783532365D;
            // 
            // xrTableCell37
            // 
            xrTableCell37.BorderColor = System.Drawing.Color.Gray;
            xrTableCell37.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell37.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell37.ForeColor = System.Drawing.Color.Gray;
            xrTableCell37.Multiline = true;
            xrTableCell37.Name = "xrTableCell37";
            xrTableCell37.StylePriority.UseBackColor = false;
            xrTableCell37.StylePriority.UseBorderColor = false;
            xrTableCell37.StylePriority.UseBorders = false;
            xrTableCell37.StylePriority.UseFont = false;
            xrTableCell37.StylePriority.UseForeColor = false;
            xrTableCell37.StylePriority.UseTextAlignment = false;
            xrTableCell37.Text = "Pipes";
            xrTableCell37.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell37.Weight = 0.78859423788294864D;
            // 
            // lblPipes
            // 
            lblPipes.BorderColor = System.Drawing.Color.Gray;
            lblPipes.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblPipes.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblPipes.ForeColor = System.Drawing.Color.Black;
            lblPipes.Multiline = true;
            lblPipes.Name = "lblPipes";
            lblPipes.StylePriority.UseBackColor = false;
            lblPipes.StylePriority.UseBorderColor = false;
            lblPipes.StylePriority.UseBorders = false;
            lblPipes.StylePriority.UseFont = false;
            lblPipes.StylePriority.UseForeColor = false;
            lblPipes.StylePriority.UseTextAlignment = false;
            lblPipes.Text = "lblPipes";
            lblPipes.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            lblPipes.Weight = 2.0443456374536093D;
            // 
            // rowValveOpen
            // 
            rowValveOpen.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell4, lblValveOpen });
            rowValveOpen.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            rowValveOpen.Name = "rowValveOpen";
            rowValveOpen.StylePriority.UseFont = false;
            rowValveOpen.Weight = 0.65552539466302943D;
            // 
            // xrTableCell4
            // 
            xrTableCell4.BorderColor = System.Drawing.Color.Gray;
            xrTableCell4.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell4.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell4.ForeColor = System.Drawing.Color.Gray;
            xrTableCell4.Multiline = true;
            xrTableCell4.Name = "xrTableCell4";
            xrTableCell4.StylePriority.UseBackColor = false;
            xrTableCell4.StylePriority.UseBorderColor = false;
            xrTableCell4.StylePriority.UseBorders = false;
            xrTableCell4.StylePriority.UseFont = false;
            xrTableCell4.StylePriority.UseForeColor = false;
            xrTableCell4.StylePriority.UseTextAlignment = false;
            xrTableCell4.Text = "Valves to Open";
            xrTableCell4.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell4.Weight = 0.78859424282746395D;
            // 
            // lblValveOpen
            // 
            lblValveOpen.BorderColor = System.Drawing.Color.Gray;
            lblValveOpen.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblValveOpen.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblValveOpen.Multiline = true;
            lblValveOpen.Name = "lblValveOpen";
            lblValveOpen.StylePriority.UseBackColor = false;
            lblValveOpen.StylePriority.UseBorderColor = false;
            lblValveOpen.StylePriority.UseBorders = false;
            lblValveOpen.StylePriority.UseFont = false;
            lblValveOpen.StylePriority.UseTextAlignment = false;
            lblValveOpen.Text = "lblValveOpen";
            lblValveOpen.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            lblValveOpen.Weight = 2.044345632509094D;
            // 
            // xrTableRow1
            // 
            xrTableRow1.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell8, lblValveClose });
            xrTableRow1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow1.Name = "xrTableRow1";
            xrTableRow1.StylePriority.UseFont = false;
            xrTableRow1.Weight = 0.65552539466302943D;
            // 
            // xrTableCell8
            // 
            xrTableCell8.BorderColor = System.Drawing.Color.Gray;
            xrTableCell8.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell8.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell8.ForeColor = System.Drawing.Color.Gray;
            xrTableCell8.Multiline = true;
            xrTableCell8.Name = "xrTableCell8";
            xrTableCell8.StylePriority.UseBackColor = false;
            xrTableCell8.StylePriority.UseBorderColor = false;
            xrTableCell8.StylePriority.UseBorders = false;
            xrTableCell8.StylePriority.UseFont = false;
            xrTableCell8.StylePriority.UseForeColor = false;
            xrTableCell8.StylePriority.UseTextAlignment = false;
            xrTableCell8.Text = "Valves to Close";
            xrTableCell8.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell8.Weight = 0.78859424282746395D;
            // 
            // lblValveClose
            // 
            lblValveClose.BorderColor = System.Drawing.Color.Gray;
            lblValveClose.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblValveClose.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblValveClose.Multiline = true;
            lblValveClose.Name = "lblValveClose";
            lblValveClose.StylePriority.UseBackColor = false;
            lblValveClose.StylePriority.UseBorderColor = false;
            lblValveClose.StylePriority.UseBorders = false;
            lblValveClose.StylePriority.UseFont = false;
            lblValveClose.StylePriority.UseTextAlignment = false;
            lblValveClose.Text = "lblValveClose";
            lblValveClose.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            lblValveClose.Weight = 2.044345632509094D;
            // 
            // xrTableRow4
            // 
            xrTableRow4.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell3, xrTableCell6, xrTableCell15 });
            xrTableRow4.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow4.Name = "xrTableRow4";
            xrTableRow4.StylePriority.UseFont = false;
            xrTableRow4.Weight = 0.41666778564453133D;
            // 
            // xrTableCell3
            // 
            xrTableCell3.BorderColor = System.Drawing.Color.Gray;
            xrTableCell3.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell3.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell3.ForeColor = System.Drawing.Color.Gray;
            xrTableCell3.Multiline = true;
            xrTableCell3.Name = "xrTableCell3";
            xrTableCell3.StylePriority.UseBackColor = false;
            xrTableCell3.StylePriority.UseBorderColor = false;
            xrTableCell3.StylePriority.UseBorders = false;
            xrTableCell3.StylePriority.UseFont = false;
            xrTableCell3.StylePriority.UseForeColor = false;
            xrTableCell3.StylePriority.UseTextAlignment = false;
            xrTableCell3.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell3.Weight = 1.0439349525151638D;
            // 
            // xrTableCell6
            // 
            xrTableCell6.BorderColor = System.Drawing.Color.Gray;
            xrTableCell6.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell6.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell6.Multiline = true;
            xrTableCell6.Name = "xrTableCell6";
            xrTableCell6.StylePriority.UseBackColor = false;
            xrTableCell6.StylePriority.UseBorderColor = false;
            xrTableCell6.StylePriority.UseBorders = false;
            xrTableCell6.StylePriority.UseFont = false;
            xrTableCell6.StylePriority.UseTextAlignment = false;
            xrTableCell6.Text = "Primary Hydrant";
            xrTableCell6.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell6.Weight = 0.9242412045941267D;
            // 
            // xrTableCell15
            // 
            xrTableCell15.BorderColor = System.Drawing.Color.Gray;
            xrTableCell15.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell15.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell15.Multiline = true;
            xrTableCell15.Name = "xrTableCell15";
            xrTableCell15.StylePriority.UseBackColor = false;
            xrTableCell15.StylePriority.UseBorderColor = false;
            xrTableCell15.StylePriority.UseBorders = false;
            xrTableCell15.StylePriority.UseFont = false;
            xrTableCell15.StylePriority.UseTextAlignment = false;
            xrTableCell15.Text = "Secondary Hydrant";
            xrTableCell15.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            xrTableCell15.Weight = 0.8647637182272675D;
            // 
            // xrTableRow5
            // 
            xrTableRow5.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell7, xrTableCell11, xrTableCell10, xrTableCell12, xrTableCell13 });
            xrTableRow5.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow5.Name = "xrTableRow5";
            xrTableRow5.StylePriority.UseFont = false;
            xrTableRow5.Weight = 0.41666778564453133D;
            // 
            // xrTableCell7
            // 
            xrTableCell7.BorderColor = System.Drawing.Color.Gray;
            xrTableCell7.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell7.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell7.ForeColor = System.Drawing.Color.Gray;
            xrTableCell7.Multiline = true;
            xrTableCell7.Name = "xrTableCell7";
            xrTableCell7.StylePriority.UseBackColor = false;
            xrTableCell7.StylePriority.UseBorderColor = false;
            xrTableCell7.StylePriority.UseBorders = false;
            xrTableCell7.StylePriority.UseFont = false;
            xrTableCell7.StylePriority.UseForeColor = false;
            xrTableCell7.StylePriority.UseTextAlignment = false;
            xrTableCell7.Text = "Parameters";
            xrTableCell7.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell7.Weight = 0.8596011877899041D;
            // 
            // xrTableCell11
            // 
            xrTableCell11.BorderColor = System.Drawing.Color.Gray;
            xrTableCell11.Borders = DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell11.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell11.ForeColor = System.Drawing.Color.Gray;
            xrTableCell11.Multiline = true;
            xrTableCell11.Name = "xrTableCell11";
            xrTableCell11.StylePriority.UseBackColor = false;
            xrTableCell11.StylePriority.UseBorderColor = false;
            xrTableCell11.StylePriority.UseBorders = false;
            xrTableCell11.StylePriority.UseFont = false;
            xrTableCell11.StylePriority.UseForeColor = false;
            xrTableCell11.StylePriority.UseTextAlignment = false;
            xrTableCell11.Text = "Model";
            xrTableCell11.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell11.Weight = 0.41874686775128776D;
            // 
            // xrTableCell10
            // 
            xrTableCell10.BorderColor = System.Drawing.Color.Gray;
            xrTableCell10.Borders = DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell10.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell10.ForeColor = System.Drawing.Color.Gray;
            xrTableCell10.Multiline = true;
            xrTableCell10.Name = "xrTableCell10";
            xrTableCell10.StylePriority.UseBackColor = false;
            xrTableCell10.StylePriority.UseBorderColor = false;
            xrTableCell10.StylePriority.UseBorders = false;
            xrTableCell10.StylePriority.UseFont = false;
            xrTableCell10.StylePriority.UseForeColor = false;
            xrTableCell10.StylePriority.UseTextAlignment = false;
            xrTableCell10.Text = "Field";
            xrTableCell10.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell10.Weight = 0.34229398476229339D;
            // 
            // xrTableCell12
            // 
            xrTableCell12.BorderColor = System.Drawing.Color.Gray;
            xrTableCell12.Borders = DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell12.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell12.ForeColor = System.Drawing.Color.Gray;
            xrTableCell12.Multiline = true;
            xrTableCell12.Name = "xrTableCell12";
            xrTableCell12.StylePriority.UseBackColor = false;
            xrTableCell12.StylePriority.UseBorderColor = false;
            xrTableCell12.StylePriority.UseBorders = false;
            xrTableCell12.StylePriority.UseFont = false;
            xrTableCell12.StylePriority.UseForeColor = false;
            xrTableCell12.StylePriority.UseTextAlignment = false;
            xrTableCell12.Text = "Model";
            xrTableCell12.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell12.Weight = 0.3867814877270445D;
            // 
            // xrTableCell13
            // 
            xrTableCell13.BorderColor = System.Drawing.Color.Gray;
            xrTableCell13.Borders = DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right;
            xrTableCell13.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell13.ForeColor = System.Drawing.Color.Gray;
            xrTableCell13.Multiline = true;
            xrTableCell13.Name = "xrTableCell13";
            xrTableCell13.StylePriority.UseBackColor = false;
            xrTableCell13.StylePriority.UseBorderColor = false;
            xrTableCell13.StylePriority.UseBorders = false;
            xrTableCell13.StylePriority.UseFont = false;
            xrTableCell13.StylePriority.UseForeColor = false;
            xrTableCell13.StylePriority.UseTextAlignment = false;
            xrTableCell13.Text = "Field";
            xrTableCell13.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell13.Weight = 0.32528508722024113D;
            // 
            // xrTableRow6
            // 
            xrTableRow6.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblStaticPressureField, lblStaticPressureModel1, lblStaticPressureField1, lblStaticPressureModel2, lblStaticPressureField2 });
            xrTableRow6.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow6.Name = "xrTableRow6";
            xrTableRow6.StylePriority.UseFont = false;
            xrTableRow6.Weight = 0.41666778564453133D;
            // 
            // lblStaticPressureField
            // 
            lblStaticPressureField.BorderColor = System.Drawing.Color.Gray;
            lblStaticPressureField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblStaticPressureField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblStaticPressureField.ForeColor = System.Drawing.Color.Gray;
            lblStaticPressureField.Multiline = true;
            lblStaticPressureField.Name = "lblStaticPressureField";
            lblStaticPressureField.StylePriority.UseBackColor = false;
            lblStaticPressureField.StylePriority.UseBorderColor = false;
            lblStaticPressureField.StylePriority.UseBorders = false;
            lblStaticPressureField.StylePriority.UseFont = false;
            lblStaticPressureField.StylePriority.UseForeColor = false;
            lblStaticPressureField.StylePriority.UseTextAlignment = false;
            lblStaticPressureField.Text = "Statics Pressure";
            lblStaticPressureField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblStaticPressureField.Weight = 0.85959983072302182D;
            // 
            // lblStaticPressureModel1
            // 
            lblStaticPressureModel1.BorderColor = System.Drawing.Color.Gray;
            lblStaticPressureModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblStaticPressureModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblStaticPressureModel1.ForeColor = System.Drawing.Color.Black;
            lblStaticPressureModel1.Multiline = true;
            lblStaticPressureModel1.Name = "lblStaticPressureModel1";
            lblStaticPressureModel1.StylePriority.UseBackColor = false;
            lblStaticPressureModel1.StylePriority.UseBorderColor = false;
            lblStaticPressureModel1.StylePriority.UseBorders = false;
            lblStaticPressureModel1.StylePriority.UseFont = false;
            lblStaticPressureModel1.StylePriority.UseForeColor = false;
            lblStaticPressureModel1.StylePriority.UseTextAlignment = false;
            lblStaticPressureModel1.Text = "lblStaticPressureModel1";
            lblStaticPressureModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblStaticPressureModel1.Weight = 0.4187489567438214D;
            // 
            // lblStaticPressureField1
            // 
            lblStaticPressureField1.BackColor = System.Drawing.Color.White;
            lblStaticPressureField1.BorderColor = System.Drawing.Color.Gray;
            lblStaticPressureField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblStaticPressureField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblStaticPressureField1.ForeColor = System.Drawing.Color.Black;
            lblStaticPressureField1.Multiline = true;
            lblStaticPressureField1.Name = "lblStaticPressureField1";
            lblStaticPressureField1.StylePriority.UseBackColor = false;
            lblStaticPressureField1.StylePriority.UseBorderColor = false;
            lblStaticPressureField1.StylePriority.UseBorders = false;
            lblStaticPressureField1.StylePriority.UseFont = false;
            lblStaticPressureField1.StylePriority.UseForeColor = false;
            lblStaticPressureField1.StylePriority.UseTextAlignment = false;
            lblStaticPressureField1.Text = "lblStaticPressureField1";
            lblStaticPressureField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblStaticPressureField1.Weight = 0.3422927916175787D;
            // 
            // lblStaticPressureModel2
            // 
            lblStaticPressureModel2.BorderColor = System.Drawing.Color.Gray;
            lblStaticPressureModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblStaticPressureModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblStaticPressureModel2.ForeColor = System.Drawing.Color.Gray;
            lblStaticPressureModel2.Multiline = true;
            lblStaticPressureModel2.Name = "lblStaticPressureModel2";
            lblStaticPressureModel2.StylePriority.UseBackColor = false;
            lblStaticPressureModel2.StylePriority.UseBorderColor = false;
            lblStaticPressureModel2.StylePriority.UseBorders = false;
            lblStaticPressureModel2.StylePriority.UseFont = false;
            lblStaticPressureModel2.StylePriority.UseForeColor = false;
            lblStaticPressureModel2.StylePriority.UseTextAlignment = false;
            lblStaticPressureModel2.Text = "lblStaticPressureModel2";
            lblStaticPressureModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblStaticPressureModel2.Weight = 0.38678215887089019D;
            // 
            // lblStaticPressureField2
            // 
            lblStaticPressureField2.BackColor = System.Drawing.Color.White;
            lblStaticPressureField2.BorderColor = System.Drawing.Color.Gray;
            lblStaticPressureField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblStaticPressureField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblStaticPressureField2.ForeColor = System.Drawing.Color.Gray;
            lblStaticPressureField2.Multiline = true;
            lblStaticPressureField2.Name = "lblStaticPressureField2";
            lblStaticPressureField2.StylePriority.UseBackColor = false;
            lblStaticPressureField2.StylePriority.UseBorderColor = false;
            lblStaticPressureField2.StylePriority.UseBorders = false;
            lblStaticPressureField2.StylePriority.UseFont = false;
            lblStaticPressureField2.StylePriority.UseForeColor = false;
            lblStaticPressureField2.StylePriority.UseTextAlignment = false;
            lblStaticPressureField2.Text = "lblStaticPressureField2";
            lblStaticPressureField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblStaticPressureField2.Weight = 0.32528440820985094D;
            // 
            // xrTableRow7
            // 
            xrTableRow7.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblResPressureField, lblResPressureModel1, lblResPressureField1, lblResPressureModel2, lblResPressureField2 });
            xrTableRow7.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow7.Name = "xrTableRow7";
            xrTableRow7.StylePriority.UseFont = false;
            xrTableRow7.Weight = 0.41666778564453133D;
            // 
            // lblResPressureField
            // 
            lblResPressureField.BorderColor = System.Drawing.Color.Gray;
            lblResPressureField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblResPressureField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblResPressureField.ForeColor = System.Drawing.Color.Gray;
            lblResPressureField.Multiline = true;
            lblResPressureField.Name = "lblResPressureField";
            lblResPressureField.StylePriority.UseBackColor = false;
            lblResPressureField.StylePriority.UseBorderColor = false;
            lblResPressureField.StylePriority.UseBorders = false;
            lblResPressureField.StylePriority.UseFont = false;
            lblResPressureField.StylePriority.UseForeColor = false;
            lblResPressureField.StylePriority.UseTextAlignment = false;
            lblResPressureField.Text = "Res. Pressure";
            lblResPressureField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblResPressureField.Weight = 0.85960051435819722D;
            // 
            // lblResPressureModel1
            // 
            lblResPressureModel1.BorderColor = System.Drawing.Color.Gray;
            lblResPressureModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblResPressureModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblResPressureModel1.ForeColor = System.Drawing.Color.Black;
            lblResPressureModel1.Multiline = true;
            lblResPressureModel1.Name = "lblResPressureModel1";
            lblResPressureModel1.StylePriority.UseBackColor = false;
            lblResPressureModel1.StylePriority.UseBorderColor = false;
            lblResPressureModel1.StylePriority.UseBorders = false;
            lblResPressureModel1.StylePriority.UseFont = false;
            lblResPressureModel1.StylePriority.UseForeColor = false;
            lblResPressureModel1.StylePriority.UseTextAlignment = false;
            lblResPressureModel1.Text = "lblResPressureModel1";
            lblResPressureModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblResPressureModel1.Weight = 0.41874820863571227D;
            // 
            // lblResPressureField1
            // 
            lblResPressureField1.BackColor = System.Drawing.Color.White;
            lblResPressureField1.BorderColor = System.Drawing.Color.Gray;
            lblResPressureField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblResPressureField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblResPressureField1.ForeColor = System.Drawing.Color.Black;
            lblResPressureField1.Multiline = true;
            lblResPressureField1.Name = "lblResPressureField1";
            lblResPressureField1.StylePriority.UseBackColor = false;
            lblResPressureField1.StylePriority.UseBorderColor = false;
            lblResPressureField1.StylePriority.UseBorders = false;
            lblResPressureField1.StylePriority.UseFont = false;
            lblResPressureField1.StylePriority.UseForeColor = false;
            lblResPressureField1.StylePriority.UseTextAlignment = false;
            lblResPressureField1.Text = "lblResPressureField1";
            lblResPressureField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblResPressureField1.Weight = 0.34229285580558344D;
            // 
            // lblResPressureModel2
            // 
            lblResPressureModel2.BorderColor = System.Drawing.Color.Gray;
            lblResPressureModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblResPressureModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblResPressureModel2.ForeColor = System.Drawing.Color.Gray;
            lblResPressureModel2.Multiline = true;
            lblResPressureModel2.Name = "lblResPressureModel2";
            lblResPressureModel2.StylePriority.UseBackColor = false;
            lblResPressureModel2.StylePriority.UseBorderColor = false;
            lblResPressureModel2.StylePriority.UseBorders = false;
            lblResPressureModel2.StylePriority.UseFont = false;
            lblResPressureModel2.StylePriority.UseForeColor = false;
            lblResPressureModel2.StylePriority.UseTextAlignment = false;
            lblResPressureModel2.Text = "lblResPressureModel2";
            lblResPressureModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblResPressureModel2.Weight = 0.3867821501246163D;
            // 
            // lblResPressureField2
            // 
            lblResPressureField2.BackColor = System.Drawing.Color.White;
            lblResPressureField2.BorderColor = System.Drawing.Color.Gray;
            lblResPressureField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblResPressureField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblResPressureField2.ForeColor = System.Drawing.Color.Gray;
            lblResPressureField2.Multiline = true;
            lblResPressureField2.Name = "lblResPressureField2";
            lblResPressureField2.StylePriority.UseBackColor = false;
            lblResPressureField2.StylePriority.UseBorderColor = false;
            lblResPressureField2.StylePriority.UseBorders = false;
            lblResPressureField2.StylePriority.UseFont = false;
            lblResPressureField2.StylePriority.UseForeColor = false;
            lblResPressureField2.StylePriority.UseTextAlignment = false;
            lblResPressureField2.Text = "lblResPressureField2";
            lblResPressureField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblResPressureField2.Weight = 0.3252844053864407D;
            // 
            // xrTableRow8
            // 
            xrTableRow8.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblFlowField, lblFlowModel1, lblFlowField1, lblFlowModel2, lblFlowField2 });
            xrTableRow8.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow8.Name = "xrTableRow8";
            xrTableRow8.StylePriority.UseFont = false;
            xrTableRow8.Weight = 0.41666778564453133D;
            // 
            // lblFlowField
            // 
            lblFlowField.BorderColor = System.Drawing.Color.Gray;
            lblFlowField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblFlowField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblFlowField.ForeColor = System.Drawing.Color.Gray;
            lblFlowField.Multiline = true;
            lblFlowField.Name = "lblFlowField";
            lblFlowField.StylePriority.UseBackColor = false;
            lblFlowField.StylePriority.UseBorderColor = false;
            lblFlowField.StylePriority.UseBorders = false;
            lblFlowField.StylePriority.UseFont = false;
            lblFlowField.StylePriority.UseForeColor = false;
            lblFlowField.StylePriority.UseTextAlignment = false;
            lblFlowField.Text = "Flow";
            lblFlowField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblFlowField.Weight = 0.85960085400648148D;
            // 
            // lblFlowModel1
            // 
            lblFlowModel1.BorderColor = System.Drawing.Color.Gray;
            lblFlowModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblFlowModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblFlowModel1.ForeColor = System.Drawing.Color.Black;
            lblFlowModel1.Multiline = true;
            lblFlowModel1.Name = "lblFlowModel1";
            lblFlowModel1.StylePriority.UseBackColor = false;
            lblFlowModel1.StylePriority.UseBorderColor = false;
            lblFlowModel1.StylePriority.UseBorders = false;
            lblFlowModel1.StylePriority.UseFont = false;
            lblFlowModel1.StylePriority.UseForeColor = false;
            lblFlowModel1.StylePriority.UseTextAlignment = false;
            lblFlowModel1.Text = "lblFlowModel1";
            lblFlowModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblFlowModel1.Weight = 0.41874779586551036D;
            // 
            // lblFlowField1
            // 
            lblFlowField1.BackColor = System.Drawing.Color.White;
            lblFlowField1.BorderColor = System.Drawing.Color.Gray;
            lblFlowField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblFlowField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblFlowField1.ForeColor = System.Drawing.Color.Black;
            lblFlowField1.Multiline = true;
            lblFlowField1.Name = "lblFlowField1";
            lblFlowField1.StylePriority.UseBackColor = false;
            lblFlowField1.StylePriority.UseBorderColor = false;
            lblFlowField1.StylePriority.UseBorders = false;
            lblFlowField1.StylePriority.UseFont = false;
            lblFlowField1.StylePriority.UseForeColor = false;
            lblFlowField1.StylePriority.UseTextAlignment = false;
            lblFlowField1.Text = "lblFlowField1";
            lblFlowField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblFlowField1.Weight = 0.34229286736103803D;
            // 
            // lblFlowModel2
            // 
            lblFlowModel2.BorderColor = System.Drawing.Color.Gray;
            lblFlowModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblFlowModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblFlowModel2.ForeColor = System.Drawing.Color.Gray;
            lblFlowModel2.Multiline = true;
            lblFlowModel2.Name = "lblFlowModel2";
            lblFlowModel2.StylePriority.UseBackColor = false;
            lblFlowModel2.StylePriority.UseBorderColor = false;
            lblFlowModel2.StylePriority.UseBorders = false;
            lblFlowModel2.StylePriority.UseFont = false;
            lblFlowModel2.StylePriority.UseForeColor = false;
            lblFlowModel2.StylePriority.UseTextAlignment = false;
            lblFlowModel2.Text = "lblFlowModel2";
            lblFlowModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblFlowModel2.Weight = 0.3867821489411142D;
            // 
            // lblFlowField2
            // 
            lblFlowField2.BackColor = System.Drawing.Color.White;
            lblFlowField2.BorderColor = System.Drawing.Color.Gray;
            lblFlowField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblFlowField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblFlowField2.ForeColor = System.Drawing.Color.Gray;
            lblFlowField2.Multiline = true;
            lblFlowField2.Name = "lblFlowField2";
            lblFlowField2.StylePriority.UseBackColor = false;
            lblFlowField2.StylePriority.UseBorderColor = false;
            lblFlowField2.StylePriority.UseBorders = false;
            lblFlowField2.StylePriority.UseFont = false;
            lblFlowField2.StylePriority.UseForeColor = false;
            lblFlowField2.StylePriority.UseTextAlignment = false;
            lblFlowField2.Text = "lblFlowField2";
            lblFlowField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblFlowField2.Weight = 0.32528442938952958D;
            // 
            // xrTableRow9
            // 
            xrTableRow9.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblAvailableFlowField, lblAvailableFlowModel1, lblAvailableFlowField1, lblAvailableFlowModel2, lblAvailableFlowField2 });
            xrTableRow9.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow9.ForeColor = System.Drawing.Color.Black;
            xrTableRow9.Name = "xrTableRow9";
            xrTableRow9.StylePriority.UseFont = false;
            xrTableRow9.StylePriority.UseForeColor = false;
            xrTableRow9.Weight = 0.41666778564453133D;
            // 
            // lblAvailableFlowField
            // 
            lblAvailableFlowField.BorderColor = System.Drawing.Color.Gray;
            lblAvailableFlowField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblAvailableFlowField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblAvailableFlowField.ForeColor = System.Drawing.Color.Gray;
            lblAvailableFlowField.Multiline = true;
            lblAvailableFlowField.Name = "lblAvailableFlowField";
            lblAvailableFlowField.StylePriority.UseBackColor = false;
            lblAvailableFlowField.StylePriority.UseBorderColor = false;
            lblAvailableFlowField.StylePriority.UseBorders = false;
            lblAvailableFlowField.StylePriority.UseFont = false;
            lblAvailableFlowField.StylePriority.UseForeColor = false;
            lblAvailableFlowField.StylePriority.UseTextAlignment = false;
            lblAvailableFlowField.Text = "Available Flow";
            lblAvailableFlowField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblAvailableFlowField.Weight = 0.85960148642162034D;
            // 
            // lblAvailableFlowModel1
            // 
            lblAvailableFlowModel1.BorderColor = System.Drawing.Color.Gray;
            lblAvailableFlowModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblAvailableFlowModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblAvailableFlowModel1.ForeColor = System.Drawing.Color.Black;
            lblAvailableFlowModel1.Multiline = true;
            lblAvailableFlowModel1.Name = "lblAvailableFlowModel1";
            lblAvailableFlowModel1.StylePriority.UseBackColor = false;
            lblAvailableFlowModel1.StylePriority.UseBorderColor = false;
            lblAvailableFlowModel1.StylePriority.UseBorders = false;
            lblAvailableFlowModel1.StylePriority.UseFont = false;
            lblAvailableFlowModel1.StylePriority.UseForeColor = false;
            lblAvailableFlowModel1.StylePriority.UseTextAlignment = false;
            lblAvailableFlowModel1.Text = "lblAvailableFlowModel1";
            lblAvailableFlowModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblAvailableFlowModel1.Weight = 0.41874757726607514D;
            // 
            // lblAvailableFlowField1
            // 
            lblAvailableFlowField1.BackColor = System.Drawing.Color.White;
            lblAvailableFlowField1.BorderColor = System.Drawing.Color.Gray;
            lblAvailableFlowField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblAvailableFlowField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblAvailableFlowField1.ForeColor = System.Drawing.Color.Black;
            lblAvailableFlowField1.Multiline = true;
            lblAvailableFlowField1.Name = "lblAvailableFlowField1";
            lblAvailableFlowField1.StylePriority.UseBackColor = false;
            lblAvailableFlowField1.StylePriority.UseBorderColor = false;
            lblAvailableFlowField1.StylePriority.UseBorders = false;
            lblAvailableFlowField1.StylePriority.UseFont = false;
            lblAvailableFlowField1.StylePriority.UseForeColor = false;
            lblAvailableFlowField1.StylePriority.UseTextAlignment = false;
            lblAvailableFlowField1.Text = "NA";
            lblAvailableFlowField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblAvailableFlowField1.Weight = 0.34229293628265667D;
            // 
            // lblAvailableFlowModel2
            // 
            lblAvailableFlowModel2.BorderColor = System.Drawing.Color.Gray;
            lblAvailableFlowModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblAvailableFlowModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblAvailableFlowModel2.ForeColor = System.Drawing.Color.Gray;
            lblAvailableFlowModel2.Multiline = true;
            lblAvailableFlowModel2.Name = "lblAvailableFlowModel2";
            lblAvailableFlowModel2.StylePriority.UseBackColor = false;
            lblAvailableFlowModel2.StylePriority.UseBorderColor = false;
            lblAvailableFlowModel2.StylePriority.UseBorders = false;
            lblAvailableFlowModel2.StylePriority.UseFont = false;
            lblAvailableFlowModel2.StylePriority.UseForeColor = false;
            lblAvailableFlowModel2.StylePriority.UseTextAlignment = false;
            lblAvailableFlowModel2.Text = "lblAvailableFlowModel2";
            lblAvailableFlowModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblAvailableFlowModel2.Weight = 0.38678151902897445D;
            // 
            // lblAvailableFlowField2
            // 
            lblAvailableFlowField2.BackColor = System.Drawing.Color.White;
            lblAvailableFlowField2.BorderColor = System.Drawing.Color.Gray;
            lblAvailableFlowField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblAvailableFlowField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblAvailableFlowField2.ForeColor = System.Drawing.Color.Gray;
            lblAvailableFlowField2.Multiline = true;
            lblAvailableFlowField2.Name = "lblAvailableFlowField2";
            lblAvailableFlowField2.StylePriority.UseBackColor = false;
            lblAvailableFlowField2.StylePriority.UseBorderColor = false;
            lblAvailableFlowField2.StylePriority.UseBorders = false;
            lblAvailableFlowField2.StylePriority.UseFont = false;
            lblAvailableFlowField2.StylePriority.UseForeColor = false;
            lblAvailableFlowField2.StylePriority.UseTextAlignment = false;
            lblAvailableFlowField2.Text = "NA";
            lblAvailableFlowField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblAvailableFlowField2.Weight = 0.3252850841248896D;
            // 
            // xrTableRow10
            // 
            xrTableRow10.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblMinTimeField, lblMinTimeModel1, lblMinTimeField1, lblMinTimeModel2, lblMinTimeField2 });
            xrTableRow10.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow10.ForeColor = System.Drawing.Color.Black;
            xrTableRow10.Name = "xrTableRow10";
            xrTableRow10.StylePriority.UseFont = false;
            xrTableRow10.StylePriority.UseForeColor = false;
            xrTableRow10.Weight = 0.41666778564453133D;
            // 
            // lblMinTimeField
            // 
            lblMinTimeField.BorderColor = System.Drawing.Color.Gray;
            lblMinTimeField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinTimeField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinTimeField.ForeColor = System.Drawing.Color.Gray;
            lblMinTimeField.Multiline = true;
            lblMinTimeField.Name = "lblMinTimeField";
            lblMinTimeField.StylePriority.UseBackColor = false;
            lblMinTimeField.StylePriority.UseBorderColor = false;
            lblMinTimeField.StylePriority.UseBorders = false;
            lblMinTimeField.StylePriority.UseFont = false;
            lblMinTimeField.StylePriority.UseForeColor = false;
            lblMinTimeField.StylePriority.UseTextAlignment = false;
            lblMinTimeField.Text = "Min Flush Time";
            lblMinTimeField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinTimeField.Weight = 0.85959982762688506D;
            // 
            // lblMinTimeModel1
            // 
            lblMinTimeModel1.BorderColor = System.Drawing.Color.Gray;
            lblMinTimeModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinTimeModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinTimeModel1.ForeColor = System.Drawing.Color.Black;
            lblMinTimeModel1.Multiline = true;
            lblMinTimeModel1.Name = "lblMinTimeModel1";
            lblMinTimeModel1.StylePriority.UseBackColor = false;
            lblMinTimeModel1.StylePriority.UseBorderColor = false;
            lblMinTimeModel1.StylePriority.UseBorders = false;
            lblMinTimeModel1.StylePriority.UseFont = false;
            lblMinTimeModel1.StylePriority.UseForeColor = false;
            lblMinTimeModel1.StylePriority.UseTextAlignment = false;
            lblMinTimeModel1.Text = "lblMinTimeModel1";
            lblMinTimeModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinTimeModel1.Weight = 0.41874952597511381D;
            // 
            // lblMinTimeField1
            // 
            lblMinTimeField1.BackColor = System.Drawing.Color.White;
            lblMinTimeField1.BorderColor = System.Drawing.Color.Gray;
            lblMinTimeField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinTimeField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinTimeField1.ForeColor = System.Drawing.Color.Black;
            lblMinTimeField1.Multiline = true;
            lblMinTimeField1.Name = "lblMinTimeField1";
            lblMinTimeField1.StylePriority.UseBackColor = false;
            lblMinTimeField1.StylePriority.UseBorderColor = false;
            lblMinTimeField1.StylePriority.UseBorders = false;
            lblMinTimeField1.StylePriority.UseFont = false;
            lblMinTimeField1.StylePriority.UseForeColor = false;
            lblMinTimeField1.StylePriority.UseTextAlignment = false;
            lblMinTimeField1.Text = "lblMinTimeField1";
            lblMinTimeField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinTimeField1.Weight = 0.3422921902962891D;
            // 
            // lblMinTimeModel2
            // 
            lblMinTimeModel2.BorderColor = System.Drawing.Color.Gray;
            lblMinTimeModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinTimeModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinTimeModel2.ForeColor = System.Drawing.Color.Gray;
            lblMinTimeModel2.Multiline = true;
            lblMinTimeModel2.Name = "lblMinTimeModel2";
            lblMinTimeModel2.StylePriority.UseBackColor = false;
            lblMinTimeModel2.StylePriority.UseBorderColor = false;
            lblMinTimeModel2.StylePriority.UseBorders = false;
            lblMinTimeModel2.StylePriority.UseFont = false;
            lblMinTimeModel2.StylePriority.UseForeColor = false;
            lblMinTimeModel2.StylePriority.UseTextAlignment = false;
            lblMinTimeModel2.Text = "lblMinTimeModel2";
            lblMinTimeModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinTimeModel2.Weight = 0.38678215003835738D;
            // 
            // lblMinTimeField2
            // 
            lblMinTimeField2.BackColor = System.Drawing.Color.White;
            lblMinTimeField2.BorderColor = System.Drawing.Color.Gray;
            lblMinTimeField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinTimeField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinTimeField2.ForeColor = System.Drawing.Color.Gray;
            lblMinTimeField2.Multiline = true;
            lblMinTimeField2.Name = "lblMinTimeField2";
            lblMinTimeField2.StylePriority.UseBackColor = false;
            lblMinTimeField2.StylePriority.UseBorderColor = false;
            lblMinTimeField2.StylePriority.UseBorders = false;
            lblMinTimeField2.StylePriority.UseFont = false;
            lblMinTimeField2.StylePriority.UseForeColor = false;
            lblMinTimeField2.StylePriority.UseTextAlignment = false;
            lblMinTimeField2.Text = "lblMinTimeField2";
            lblMinTimeField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinTimeField2.Weight = 0.3252844053864406D;
            // 
            // xrTableRow11
            // 
            xrTableRow11.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblMinFlushVolField, lblMinFlushVolModel1, lblMinFlushVolField1, lblMinFlushVolModel2, lblMinFlushVolField2 });
            xrTableRow11.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow11.ForeColor = System.Drawing.Color.Black;
            xrTableRow11.Name = "xrTableRow11";
            xrTableRow11.StylePriority.UseFont = false;
            xrTableRow11.StylePriority.UseForeColor = false;
            xrTableRow11.Weight = 0.41666778564453133D;
            // 
            // lblMinFlushVolField
            // 
            lblMinFlushVolField.BorderColor = System.Drawing.Color.Gray;
            lblMinFlushVolField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinFlushVolField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinFlushVolField.ForeColor = System.Drawing.Color.Gray;
            lblMinFlushVolField.Multiline = true;
            lblMinFlushVolField.Name = "lblMinFlushVolField";
            lblMinFlushVolField.StylePriority.UseBackColor = false;
            lblMinFlushVolField.StylePriority.UseBorderColor = false;
            lblMinFlushVolField.StylePriority.UseBorders = false;
            lblMinFlushVolField.StylePriority.UseFont = false;
            lblMinFlushVolField.StylePriority.UseForeColor = false;
            lblMinFlushVolField.StylePriority.UseTextAlignment = false;
            lblMinFlushVolField.Text = "Min Flush Vol.";
            lblMinFlushVolField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinFlushVolField.Weight = 0.85960041735926128D;
            // 
            // lblMinFlushVolModel1
            // 
            lblMinFlushVolModel1.BorderColor = System.Drawing.Color.Gray;
            lblMinFlushVolModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinFlushVolModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinFlushVolModel1.ForeColor = System.Drawing.Color.Black;
            lblMinFlushVolModel1.Multiline = true;
            lblMinFlushVolModel1.Name = "lblMinFlushVolModel1";
            lblMinFlushVolModel1.StylePriority.UseBackColor = false;
            lblMinFlushVolModel1.StylePriority.UseBorderColor = false;
            lblMinFlushVolModel1.StylePriority.UseBorders = false;
            lblMinFlushVolModel1.StylePriority.UseFont = false;
            lblMinFlushVolModel1.StylePriority.UseForeColor = false;
            lblMinFlushVolModel1.StylePriority.UseTextAlignment = false;
            lblMinFlushVolModel1.Text = "lblMinFlushVolModel1";
            lblMinFlushVolModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinFlushVolModel1.Weight = 0.418749869686739D;
            // 
            // lblMinFlushVolField1
            // 
            lblMinFlushVolField1.BackColor = System.Drawing.Color.White;
            lblMinFlushVolField1.BorderColor = System.Drawing.Color.Gray;
            lblMinFlushVolField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinFlushVolField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinFlushVolField1.ForeColor = System.Drawing.Color.Black;
            lblMinFlushVolField1.Multiline = true;
            lblMinFlushVolField1.Name = "lblMinFlushVolField1";
            lblMinFlushVolField1.StylePriority.UseBackColor = false;
            lblMinFlushVolField1.StylePriority.UseBorderColor = false;
            lblMinFlushVolField1.StylePriority.UseBorders = false;
            lblMinFlushVolField1.StylePriority.UseFont = false;
            lblMinFlushVolField1.StylePriority.UseForeColor = false;
            lblMinFlushVolField1.StylePriority.UseTextAlignment = false;
            lblMinFlushVolField1.Text = "lblMinFlushVolField1";
            lblMinFlushVolField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinFlushVolField1.Weight = 0.34229154176207965D;
            // 
            // lblMinFlushVolModel2
            // 
            lblMinFlushVolModel2.BorderColor = System.Drawing.Color.Gray;
            lblMinFlushVolModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinFlushVolModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinFlushVolModel2.ForeColor = System.Drawing.Color.Gray;
            lblMinFlushVolModel2.Multiline = true;
            lblMinFlushVolModel2.Name = "lblMinFlushVolModel2";
            lblMinFlushVolModel2.StylePriority.UseBackColor = false;
            lblMinFlushVolModel2.StylePriority.UseBorderColor = false;
            lblMinFlushVolModel2.StylePriority.UseBorders = false;
            lblMinFlushVolModel2.StylePriority.UseFont = false;
            lblMinFlushVolModel2.StylePriority.UseForeColor = false;
            lblMinFlushVolModel2.StylePriority.UseTextAlignment = false;
            lblMinFlushVolModel2.Text = "lblMinFlushVolModel2";
            lblMinFlushVolModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinFlushVolModel2.Weight = 0.38678217853312851D;
            // 
            // lblMinFlushVolField2
            // 
            lblMinFlushVolField2.BackColor = System.Drawing.Color.White;
            lblMinFlushVolField2.BorderColor = System.Drawing.Color.Gray;
            lblMinFlushVolField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblMinFlushVolField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblMinFlushVolField2.ForeColor = System.Drawing.Color.Gray;
            lblMinFlushVolField2.Multiline = true;
            lblMinFlushVolField2.Name = "lblMinFlushVolField2";
            lblMinFlushVolField2.StylePriority.UseBackColor = false;
            lblMinFlushVolField2.StylePriority.UseBorderColor = false;
            lblMinFlushVolField2.StylePriority.UseBorders = false;
            lblMinFlushVolField2.StylePriority.UseFont = false;
            lblMinFlushVolField2.StylePriority.UseForeColor = false;
            lblMinFlushVolField2.StylePriority.UseTextAlignment = false;
            lblMinFlushVolField2.Text = "lblMinFlushVolField2";
            lblMinFlushVolField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblMinFlushVolField2.Weight = 0.32528438194618087D;
            // 
            // xrTableRow12
            // 
            xrTableRow12.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblReqFlushTimeField, lblReqFlushTimeModel1, lblReqFlushTimeField1, lblReqFlushTimeModel2, lblReqFlushTimeField2 });
            xrTableRow12.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow12.ForeColor = System.Drawing.Color.Black;
            xrTableRow12.Name = "xrTableRow12";
            xrTableRow12.StylePriority.UseFont = false;
            xrTableRow12.StylePriority.UseForeColor = false;
            xrTableRow12.Weight = 0.41666778564453133D;
            // 
            // lblReqFlushTimeField
            // 
            lblReqFlushTimeField.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushTimeField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushTimeField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushTimeField.ForeColor = System.Drawing.Color.Gray;
            lblReqFlushTimeField.Multiline = true;
            lblReqFlushTimeField.Name = "lblReqFlushTimeField";
            lblReqFlushTimeField.StylePriority.UseBackColor = false;
            lblReqFlushTimeField.StylePriority.UseBorderColor = false;
            lblReqFlushTimeField.StylePriority.UseBorders = false;
            lblReqFlushTimeField.StylePriority.UseFont = false;
            lblReqFlushTimeField.StylePriority.UseForeColor = false;
            lblReqFlushTimeField.StylePriority.UseTextAlignment = false;
            lblReqFlushTimeField.Text = "Req. Flush Time";
            lblReqFlushTimeField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushTimeField.Weight = 0.85960033509229107D;
            // 
            // lblReqFlushTimeModel1
            // 
            lblReqFlushTimeModel1.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushTimeModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushTimeModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushTimeModel1.ForeColor = System.Drawing.Color.Black;
            lblReqFlushTimeModel1.Multiline = true;
            lblReqFlushTimeModel1.Name = "lblReqFlushTimeModel1";
            lblReqFlushTimeModel1.StylePriority.UseBackColor = false;
            lblReqFlushTimeModel1.StylePriority.UseBorderColor = false;
            lblReqFlushTimeModel1.StylePriority.UseBorders = false;
            lblReqFlushTimeModel1.StylePriority.UseFont = false;
            lblReqFlushTimeModel1.StylePriority.UseForeColor = false;
            lblReqFlushTimeModel1.StylePriority.UseTextAlignment = false;
            lblReqFlushTimeModel1.Text = "lblReqFlushTimeModel1";
            lblReqFlushTimeModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushTimeModel1.Weight = 0.41875065191134808D;
            // 
            // lblReqFlushTimeField1
            // 
            lblReqFlushTimeField1.BackColor = System.Drawing.Color.White;
            lblReqFlushTimeField1.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushTimeField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushTimeField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushTimeField1.ForeColor = System.Drawing.Color.Black;
            lblReqFlushTimeField1.Multiline = true;
            lblReqFlushTimeField1.Name = "lblReqFlushTimeField1";
            lblReqFlushTimeField1.StylePriority.UseBackColor = false;
            lblReqFlushTimeField1.StylePriority.UseBorderColor = false;
            lblReqFlushTimeField1.StylePriority.UseBorders = false;
            lblReqFlushTimeField1.StylePriority.UseFont = false;
            lblReqFlushTimeField1.StylePriority.UseForeColor = false;
            lblReqFlushTimeField1.StylePriority.UseTextAlignment = false;
            lblReqFlushTimeField1.Text = "lblReqFlushTimeField1";
            lblReqFlushTimeField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushTimeField1.Weight = 0.34229085320402924D;
            // 
            // lblReqFlushTimeModel2
            // 
            lblReqFlushTimeModel2.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushTimeModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushTimeModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushTimeModel2.ForeColor = System.Drawing.Color.Gray;
            lblReqFlushTimeModel2.Multiline = true;
            lblReqFlushTimeModel2.Name = "lblReqFlushTimeModel2";
            lblReqFlushTimeModel2.StylePriority.UseBackColor = false;
            lblReqFlushTimeModel2.StylePriority.UseBorderColor = false;
            lblReqFlushTimeModel2.StylePriority.UseBorders = false;
            lblReqFlushTimeModel2.StylePriority.UseFont = false;
            lblReqFlushTimeModel2.StylePriority.UseForeColor = false;
            lblReqFlushTimeModel2.StylePriority.UseTextAlignment = false;
            lblReqFlushTimeModel2.Text = "lblReqFlushTimeModel2";
            lblReqFlushTimeModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushTimeModel2.Weight = 0.38678217961848638D;
            // 
            // lblReqFlushTimeField2
            // 
            lblReqFlushTimeField2.BackColor = System.Drawing.Color.White;
            lblReqFlushTimeField2.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushTimeField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushTimeField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushTimeField2.ForeColor = System.Drawing.Color.Gray;
            lblReqFlushTimeField2.Multiline = true;
            lblReqFlushTimeField2.Name = "lblReqFlushTimeField2";
            lblReqFlushTimeField2.StylePriority.UseBackColor = false;
            lblReqFlushTimeField2.StylePriority.UseBorderColor = false;
            lblReqFlushTimeField2.StylePriority.UseBorders = false;
            lblReqFlushTimeField2.StylePriority.UseFont = false;
            lblReqFlushTimeField2.StylePriority.UseForeColor = false;
            lblReqFlushTimeField2.StylePriority.UseTextAlignment = false;
            lblReqFlushTimeField2.Text = "lblReqFlushTimeField2";
            lblReqFlushTimeField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushTimeField2.Weight = 0.32528435778031195D;
            // 
            // xrTableRow13
            // 
            xrTableRow13.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblReqFlushVolField, lblReqFlushVolModel1, lblReqFlushVolField1, lblReqFlushVolModel2, lblReqFlushVolField2 });
            xrTableRow13.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow13.ForeColor = System.Drawing.Color.Black;
            xrTableRow13.Name = "xrTableRow13";
            xrTableRow13.StylePriority.UseFont = false;
            xrTableRow13.StylePriority.UseForeColor = false;
            xrTableRow13.Weight = 0.41666778564453133D;
            // 
            // lblReqFlushVolField
            // 
            lblReqFlushVolField.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushVolField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushVolField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushVolField.ForeColor = System.Drawing.Color.Gray;
            lblReqFlushVolField.Multiline = true;
            lblReqFlushVolField.Name = "lblReqFlushVolField";
            lblReqFlushVolField.StylePriority.UseBackColor = false;
            lblReqFlushVolField.StylePriority.UseBorderColor = false;
            lblReqFlushVolField.StylePriority.UseBorders = false;
            lblReqFlushVolField.StylePriority.UseFont = false;
            lblReqFlushVolField.StylePriority.UseForeColor = false;
            lblReqFlushVolField.StylePriority.UseTextAlignment = false;
            lblReqFlushVolField.Text = "Req. Flush Vol.";
            lblReqFlushVolField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushVolField.Weight = 0.85960205051603689D;
            // 
            // lblReqFlushVolModel1
            // 
            lblReqFlushVolModel1.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushVolModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushVolModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushVolModel1.ForeColor = System.Drawing.Color.Black;
            lblReqFlushVolModel1.Multiline = true;
            lblReqFlushVolModel1.Name = "lblReqFlushVolModel1";
            lblReqFlushVolModel1.StylePriority.UseBackColor = false;
            lblReqFlushVolModel1.StylePriority.UseBorderColor = false;
            lblReqFlushVolModel1.StylePriority.UseBorders = false;
            lblReqFlushVolModel1.StylePriority.UseFont = false;
            lblReqFlushVolModel1.StylePriority.UseForeColor = false;
            lblReqFlushVolModel1.StylePriority.UseTextAlignment = false;
            lblReqFlushVolModel1.Text = "lblReqFlushVolModel1";
            lblReqFlushVolModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushVolModel1.Weight = 0.41874756937415934D;
            // 
            // lblReqFlushVolField1
            // 
            lblReqFlushVolField1.BackColor = System.Drawing.Color.White;
            lblReqFlushVolField1.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushVolField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushVolField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushVolField1.ForeColor = System.Drawing.Color.Black;
            lblReqFlushVolField1.Multiline = true;
            lblReqFlushVolField1.Name = "lblReqFlushVolField1";
            lblReqFlushVolField1.StylePriority.UseBackColor = false;
            lblReqFlushVolField1.StylePriority.UseBorderColor = false;
            lblReqFlushVolField1.StylePriority.UseBorders = false;
            lblReqFlushVolField1.StylePriority.UseFont = false;
            lblReqFlushVolField1.StylePriority.UseForeColor = false;
            lblReqFlushVolField1.StylePriority.UseTextAlignment = false;
            lblReqFlushVolField1.Text = "lblReqFlushVolField1";
            lblReqFlushVolField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushVolField1.Weight = 0.3422922363588799D;
            // 
            // lblReqFlushVolModel2
            // 
            lblReqFlushVolModel2.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushVolModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushVolModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushVolModel2.ForeColor = System.Drawing.Color.Gray;
            lblReqFlushVolModel2.Multiline = true;
            lblReqFlushVolModel2.Name = "lblReqFlushVolModel2";
            lblReqFlushVolModel2.StylePriority.UseBackColor = false;
            lblReqFlushVolModel2.StylePriority.UseBorderColor = false;
            lblReqFlushVolModel2.StylePriority.UseBorders = false;
            lblReqFlushVolModel2.StylePriority.UseFont = false;
            lblReqFlushVolModel2.StylePriority.UseForeColor = false;
            lblReqFlushVolModel2.StylePriority.UseTextAlignment = false;
            lblReqFlushVolModel2.Text = "lblReqFlushVolModel2";
            lblReqFlushVolModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushVolModel2.Weight = 0.3867822057894806D;
            // 
            // lblReqFlushVolField2
            // 
            lblReqFlushVolField2.BackColor = System.Drawing.Color.White;
            lblReqFlushVolField2.BorderColor = System.Drawing.Color.Gray;
            lblReqFlushVolField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblReqFlushVolField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblReqFlushVolField2.ForeColor = System.Drawing.Color.Gray;
            lblReqFlushVolField2.Multiline = true;
            lblReqFlushVolField2.Name = "lblReqFlushVolField2";
            lblReqFlushVolField2.StylePriority.UseBackColor = false;
            lblReqFlushVolField2.StylePriority.UseBorderColor = false;
            lblReqFlushVolField2.StylePriority.UseBorders = false;
            lblReqFlushVolField2.StylePriority.UseFont = false;
            lblReqFlushVolField2.StylePriority.UseForeColor = false;
            lblReqFlushVolField2.StylePriority.UseTextAlignment = false;
            lblReqFlushVolField2.Text = "lblReqFlushVolField2";
            lblReqFlushVolField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblReqFlushVolField2.Weight = 0.32528438178341578D;
            // 
            // xrTableRow22
            // 
            xrTableRow22.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell9, xrTableCell21, xrTableCell22 });
            xrTableRow22.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow22.ForeColor = System.Drawing.Color.Black;
            xrTableRow22.Name = "xrTableRow22";
            xrTableRow22.StylePriority.UseFont = false;
            xrTableRow22.StylePriority.UseForeColor = false;
            xrTableRow22.Weight = 0.41666778564453133D;
            // 
            // xrTableCell9
            // 
            xrTableCell9.BorderColor = System.Drawing.Color.Black;
            xrTableCell9.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell9.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell9.ForeColor = System.Drawing.Color.Gray;
            xrTableCell9.Multiline = true;
            xrTableCell9.Name = "xrTableCell9";
            xrTableCell9.StylePriority.UseBackColor = false;
            xrTableCell9.StylePriority.UseBorderColor = false;
            xrTableCell9.StylePriority.UseBorders = false;
            xrTableCell9.StylePriority.UseFont = false;
            xrTableCell9.StylePriority.UseForeColor = false;
            xrTableCell9.StylePriority.UseTextAlignment = false;
            xrTableCell9.Text = "Water Quality";
            xrTableCell9.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell9.Weight = 1.2783485881023442D;
            // 
            // xrTableCell21
            // 
            xrTableCell21.BorderColor = System.Drawing.Color.Black;
            xrTableCell21.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell21.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell21.ForeColor = System.Drawing.Color.Gray;
            xrTableCell21.Multiline = true;
            xrTableCell21.Name = "xrTableCell21";
            xrTableCell21.StylePriority.UseBackColor = false;
            xrTableCell21.StylePriority.UseBorderColor = false;
            xrTableCell21.StylePriority.UseBorders = false;
            xrTableCell21.StylePriority.UseFont = false;
            xrTableCell21.StylePriority.UseForeColor = false;
            xrTableCell21.StylePriority.UseTextAlignment = false;
            xrTableCell21.Text = "Initial";
            xrTableCell21.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell21.Weight = 0.5291854512798986D;
            // 
            // xrTableCell22
            // 
            xrTableCell22.BorderColor = System.Drawing.Color.Black;
            xrTableCell22.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell22.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell22.ForeColor = System.Drawing.Color.Gray;
            xrTableCell22.Multiline = true;
            xrTableCell22.Name = "xrTableCell22";
            xrTableCell22.StylePriority.UseBackColor = false;
            xrTableCell22.StylePriority.UseBorderColor = false;
            xrTableCell22.StylePriority.UseBorders = false;
            xrTableCell22.StylePriority.UseFont = false;
            xrTableCell22.StylePriority.UseForeColor = false;
            xrTableCell22.StylePriority.UseTextAlignment = false;
            xrTableCell22.Text = "Final";
            xrTableCell22.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell22.Weight = 0.52517440443972926D;
            // 
            // xrTableRow23
            // 
            xrTableRow23.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell18, xrTableCell20, xrTableCell16 });
            xrTableRow23.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow23.ForeColor = System.Drawing.Color.Black;
            xrTableRow23.Name = "xrTableRow23";
            xrTableRow23.StylePriority.UseFont = false;
            xrTableRow23.StylePriority.UseForeColor = false;
            xrTableRow23.Weight = 0.41666778564453133D;
            // 
            // xrTableCell18
            // 
            xrTableCell18.BackColor = System.Drawing.Color.White;
            xrTableCell18.BorderColor = System.Drawing.Color.Gray;
            xrTableCell18.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell18.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell18.ForeColor = System.Drawing.Color.Black;
            xrTableCell18.Multiline = true;
            xrTableCell18.Name = "xrTableCell18";
            xrTableCell18.StylePriority.UseBackColor = false;
            xrTableCell18.StylePriority.UseBorderColor = false;
            xrTableCell18.StylePriority.UseBorders = false;
            xrTableCell18.StylePriority.UseFont = false;
            xrTableCell18.StylePriority.UseForeColor = false;
            xrTableCell18.StylePriority.UseTextAlignment = false;
            xrTableCell18.Text = "Color";
            xrTableCell18.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell18.Weight = 1.2783502885656635D;
            // 
            // xrTableCell20
            // 
            xrTableCell20.BackColor = System.Drawing.Color.White;
            xrTableCell20.BorderColor = System.Drawing.Color.Gray;
            xrTableCell20.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell20.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell20.ForeColor = System.Drawing.Color.Gray;
            xrTableCell20.Multiline = true;
            xrTableCell20.Name = "xrTableCell20";
            xrTableCell20.StylePriority.UseBackColor = false;
            xrTableCell20.StylePriority.UseBorderColor = false;
            xrTableCell20.StylePriority.UseBorders = false;
            xrTableCell20.StylePriority.UseFont = false;
            xrTableCell20.StylePriority.UseForeColor = false;
            xrTableCell20.StylePriority.UseTextAlignment = false;
            xrTableCell20.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell20.Weight = 0.52918374036509339D;
            // 
            // xrTableCell16
            // 
            xrTableCell16.BackColor = System.Drawing.Color.White;
            xrTableCell16.BorderColor = System.Drawing.Color.Gray;
            xrTableCell16.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell16.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell16.ForeColor = System.Drawing.Color.Gray;
            xrTableCell16.Multiline = true;
            xrTableCell16.Name = "xrTableCell16";
            xrTableCell16.StylePriority.UseBackColor = false;
            xrTableCell16.StylePriority.UseBorderColor = false;
            xrTableCell16.StylePriority.UseBorders = false;
            xrTableCell16.StylePriority.UseFont = false;
            xrTableCell16.StylePriority.UseForeColor = false;
            xrTableCell16.StylePriority.UseTextAlignment = false;
            xrTableCell16.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell16.Weight = 0.52517441489121524D;
            // 
            // xrTableRow25
            // 
            xrTableRow25.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell24, xrTableCell25, xrTableCell26 });
            xrTableRow25.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow25.ForeColor = System.Drawing.Color.Black;
            xrTableRow25.Name = "xrTableRow25";
            xrTableRow25.StylePriority.UseFont = false;
            xrTableRow25.StylePriority.UseForeColor = false;
            xrTableRow25.Weight = 0.41666778564453133D;
            // 
            // xrTableCell24
            // 
            xrTableCell24.BackColor = System.Drawing.Color.White;
            xrTableCell24.BorderColor = System.Drawing.Color.Gray;
            xrTableCell24.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell24.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell24.ForeColor = System.Drawing.Color.Black;
            xrTableCell24.Multiline = true;
            xrTableCell24.Name = "xrTableCell24";
            xrTableCell24.StylePriority.UseBackColor = false;
            xrTableCell24.StylePriority.UseBorderColor = false;
            xrTableCell24.StylePriority.UseBorders = false;
            xrTableCell24.StylePriority.UseFont = false;
            xrTableCell24.StylePriority.UseForeColor = false;
            xrTableCell24.StylePriority.UseTextAlignment = false;
            xrTableCell24.Text = "Disinfectant Residual";
            xrTableCell24.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell24.Weight = 1.273676392413203D;
            // 
            // xrTableCell25
            // 
            xrTableCell25.BackColor = System.Drawing.Color.White;
            xrTableCell25.BorderColor = System.Drawing.Color.Gray;
            xrTableCell25.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell25.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell25.ForeColor = System.Drawing.Color.Gray;
            xrTableCell25.Multiline = true;
            xrTableCell25.Name = "xrTableCell25";
            xrTableCell25.StylePriority.UseBackColor = false;
            xrTableCell25.StylePriority.UseBorderColor = false;
            xrTableCell25.StylePriority.UseBorders = false;
            xrTableCell25.StylePriority.UseFont = false;
            xrTableCell25.StylePriority.UseForeColor = false;
            xrTableCell25.StylePriority.UseTextAlignment = false;
            xrTableCell25.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell25.Weight = 0.533857636517554D;
            // 
            // xrTableCell26
            // 
            xrTableCell26.BackColor = System.Drawing.Color.White;
            xrTableCell26.BorderColor = System.Drawing.Color.Gray;
            xrTableCell26.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell26.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell26.ForeColor = System.Drawing.Color.Gray;
            xrTableCell26.Multiline = true;
            xrTableCell26.Name = "xrTableCell26";
            xrTableCell26.StylePriority.UseBackColor = false;
            xrTableCell26.StylePriority.UseBorderColor = false;
            xrTableCell26.StylePriority.UseBorders = false;
            xrTableCell26.StylePriority.UseFont = false;
            xrTableCell26.StylePriority.UseForeColor = false;
            xrTableCell26.StylePriority.UseTextAlignment = false;
            xrTableCell26.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell26.Weight = 0.52517441489121524D;
            // 
            // xrTableRow24
            // 
            xrTableRow24.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell17, xrTableCell19, xrTableCell23 });
            xrTableRow24.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow24.ForeColor = System.Drawing.Color.Black;
            xrTableRow24.Name = "xrTableRow24";
            xrTableRow24.StylePriority.UseFont = false;
            xrTableRow24.StylePriority.UseForeColor = false;
            xrTableRow24.Weight = 0.41666778564453133D;
            // 
            // xrTableCell17
            // 
            xrTableCell17.BackColor = System.Drawing.Color.White;
            xrTableCell17.BorderColor = System.Drawing.Color.Gray;
            xrTableCell17.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell17.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell17.ForeColor = System.Drawing.Color.Black;
            xrTableCell17.Multiline = true;
            xrTableCell17.Name = "xrTableCell17";
            xrTableCell17.StylePriority.UseBackColor = false;
            xrTableCell17.StylePriority.UseBorderColor = false;
            xrTableCell17.StylePriority.UseBorders = false;
            xrTableCell17.StylePriority.UseFont = false;
            xrTableCell17.StylePriority.UseForeColor = false;
            xrTableCell17.StylePriority.UseTextAlignment = false;
            xrTableCell17.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell17.Weight = 1.2736757079943786D;
            // 
            // xrTableCell19
            // 
            xrTableCell19.BackColor = System.Drawing.Color.White;
            xrTableCell19.BorderColor = System.Drawing.Color.Gray;
            xrTableCell19.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell19.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell19.ForeColor = System.Drawing.Color.Gray;
            xrTableCell19.Multiline = true;
            xrTableCell19.Name = "xrTableCell19";
            xrTableCell19.StylePriority.UseBackColor = false;
            xrTableCell19.StylePriority.UseBorderColor = false;
            xrTableCell19.StylePriority.UseBorders = false;
            xrTableCell19.StylePriority.UseFont = false;
            xrTableCell19.StylePriority.UseForeColor = false;
            xrTableCell19.StylePriority.UseTextAlignment = false;
            xrTableCell19.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell19.Weight = 0.53385832093637852D;
            // 
            // xrTableCell23
            // 
            xrTableCell23.BackColor = System.Drawing.Color.White;
            xrTableCell23.BorderColor = System.Drawing.Color.Gray;
            xrTableCell23.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell23.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell23.ForeColor = System.Drawing.Color.Gray;
            xrTableCell23.Multiline = true;
            xrTableCell23.Name = "xrTableCell23";
            xrTableCell23.StylePriority.UseBackColor = false;
            xrTableCell23.StylePriority.UseBorderColor = false;
            xrTableCell23.StylePriority.UseBorders = false;
            xrTableCell23.StylePriority.UseFont = false;
            xrTableCell23.StylePriority.UseForeColor = false;
            xrTableCell23.StylePriority.UseTextAlignment = false;
            xrTableCell23.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell23.Weight = 0.52517441489121524D;
            // 
            // xrTableRow26
            // 
            xrTableRow26.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { xrTableCell31, xrTableCell32, xrTableCell33 });
            xrTableRow26.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow26.ForeColor = System.Drawing.Color.Black;
            xrTableRow26.Name = "xrTableRow26";
            xrTableRow26.StylePriority.UseFont = false;
            xrTableRow26.StylePriority.UseForeColor = false;
            xrTableRow26.Weight = 0.41666778564453133D;
            // 
            // xrTableCell32
            // 
            xrTableCell32.BackColor = System.Drawing.Color.White;
            xrTableCell32.BorderColor = System.Drawing.Color.Gray;
            xrTableCell32.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell32.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell32.ForeColor = System.Drawing.Color.Gray;
            xrTableCell32.Multiline = true;
            xrTableCell32.Name = "xrTableCell32";
            xrTableCell32.StylePriority.UseBackColor = false;
            xrTableCell32.StylePriority.UseBorderColor = false;
            xrTableCell32.StylePriority.UseBorders = false;
            xrTableCell32.StylePriority.UseFont = false;
            xrTableCell32.StylePriority.UseForeColor = false;
            xrTableCell32.StylePriority.UseTextAlignment = false;
            xrTableCell32.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell32.Weight = 0.53385866314579077D;
            // 
            // xrTableCell33
            // 
            xrTableCell33.BackColor = System.Drawing.Color.White;
            xrTableCell33.BorderColor = System.Drawing.Color.Gray;
            xrTableCell33.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell33.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell33.ForeColor = System.Drawing.Color.Gray;
            xrTableCell33.Multiline = true;
            xrTableCell33.Name = "xrTableCell33";
            xrTableCell33.StylePriority.UseBackColor = false;
            xrTableCell33.StylePriority.UseBorderColor = false;
            xrTableCell33.StylePriority.UseBorders = false;
            xrTableCell33.StylePriority.UseFont = false;
            xrTableCell33.StylePriority.UseForeColor = false;
            xrTableCell33.StylePriority.UseTextAlignment = false;
            xrTableCell33.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell33.Weight = 0.52517441489121524D;
            // 
            // TopMargin
            // 
            TopMargin.HeightF = 43.16667F;
            TopMargin.Name = "TopMargin";
            TopMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            TopMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // BottomMargin
            // 
            BottomMargin.HeightF = 29F;
            BottomMargin.Name = "BottomMargin";
            BottomMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            BottomMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // PageFooter
            // 
            PageFooter.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] { picLogo });
            PageFooter.HeightF = 54.54107F;
            PageFooter.Name = "PageFooter";
            // 
            // picLogo
            // 
            picLogo.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 0F);
            picLogo.Name = "picLogo";
            picLogo.SizeF = new System.Drawing.SizeF(177.9898F, 47.00002F);
            picLogo.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            // 
            // xrTableRow2
            // 
            xrTableRow2.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblTargetFlushFlowField, lblTargetFlushFlowModel1, lblTargetFlushFlowField1, lblTargetFlushFlowModel2, lblTargetFlushFlowField2 });
            xrTableRow2.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow2.ForeColor = System.Drawing.Color.Black;
            xrTableRow2.Name = "xrTableRow2";
            xrTableRow2.StylePriority.UseFont = false;
            xrTableRow2.StylePriority.UseForeColor = false;
            xrTableRow2.Weight = 0.41666778564453133D;
            // 
            // lblTargetFlushFlowField
            // 
            lblTargetFlushFlowField.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushFlowField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushFlowField.ForeColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowField.Multiline = true;
            lblTargetFlushFlowField.Name = "lblTargetFlushFlowField";
            lblTargetFlushFlowField.StylePriority.UseBackColor = false;
            lblTargetFlushFlowField.StylePriority.UseBorderColor = false;
            lblTargetFlushFlowField.StylePriority.UseBorders = false;
            lblTargetFlushFlowField.StylePriority.UseFont = false;
            lblTargetFlushFlowField.StylePriority.UseForeColor = false;
            lblTargetFlushFlowField.StylePriority.UseTextAlignment = false;
            lblTargetFlushFlowField.Text = "Target Flow Flow";
            lblTargetFlushFlowField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushFlowField.Weight = 0.85960205051603689D;
            // 
            // lblTargetFlushFlowModel1
            // 
            lblTargetFlushFlowModel1.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushFlowModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushFlowModel1.ForeColor = System.Drawing.Color.Black;
            lblTargetFlushFlowModel1.Multiline = true;
            lblTargetFlushFlowModel1.Name = "lblTargetFlushFlowModel1";
            lblTargetFlushFlowModel1.StylePriority.UseBackColor = false;
            lblTargetFlushFlowModel1.StylePriority.UseBorderColor = false;
            lblTargetFlushFlowModel1.StylePriority.UseBorders = false;
            lblTargetFlushFlowModel1.StylePriority.UseFont = false;
            lblTargetFlushFlowModel1.StylePriority.UseForeColor = false;
            lblTargetFlushFlowModel1.StylePriority.UseTextAlignment = false;
            lblTargetFlushFlowModel1.Text = "lblTargetFlushFlowModel1";
            lblTargetFlushFlowModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushFlowModel1.Weight = 0.41874756937415934D;
            // 
            // lblTargetFlushFlowField1
            // 
            lblTargetFlushFlowField1.BackColor = System.Drawing.Color.White;
            lblTargetFlushFlowField1.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushFlowField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushFlowField1.ForeColor = System.Drawing.Color.Black;
            lblTargetFlushFlowField1.Multiline = true;
            lblTargetFlushFlowField1.Name = "lblTargetFlushFlowField1";
            lblTargetFlushFlowField1.StylePriority.UseBackColor = false;
            lblTargetFlushFlowField1.StylePriority.UseBorderColor = false;
            lblTargetFlushFlowField1.StylePriority.UseBorders = false;
            lblTargetFlushFlowField1.StylePriority.UseFont = false;
            lblTargetFlushFlowField1.StylePriority.UseForeColor = false;
            lblTargetFlushFlowField1.StylePriority.UseTextAlignment = false;
            lblTargetFlushFlowField1.Text = "lblTargetFlushFlowField1";
            lblTargetFlushFlowField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushFlowField1.Weight = 0.3422922363588799D;
            // 
            // lblTargetFlushFlowModel2
            // 
            lblTargetFlushFlowModel2.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushFlowModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushFlowModel2.ForeColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowModel2.Multiline = true;
            lblTargetFlushFlowModel2.Name = "lblTargetFlushFlowModel2";
            lblTargetFlushFlowModel2.StylePriority.UseBackColor = false;
            lblTargetFlushFlowModel2.StylePriority.UseBorderColor = false;
            lblTargetFlushFlowModel2.StylePriority.UseBorders = false;
            lblTargetFlushFlowModel2.StylePriority.UseFont = false;
            lblTargetFlushFlowModel2.StylePriority.UseForeColor = false;
            lblTargetFlushFlowModel2.StylePriority.UseTextAlignment = false;
            lblTargetFlushFlowModel2.Text = "lblTargetFlushFlowModel2";
            lblTargetFlushFlowModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushFlowModel2.Weight = 0.3867822057894806D;
            // 
            // lblTargetFlushFlowField2
            // 
            lblTargetFlushFlowField2.BackColor = System.Drawing.Color.White;
            lblTargetFlushFlowField2.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushFlowField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushFlowField2.ForeColor = System.Drawing.Color.Gray;
            lblTargetFlushFlowField2.Multiline = true;
            lblTargetFlushFlowField2.Name = "lblTargetFlushFlowField2";
            lblTargetFlushFlowField2.StylePriority.UseBackColor = false;
            lblTargetFlushFlowField2.StylePriority.UseBorderColor = false;
            lblTargetFlushFlowField2.StylePriority.UseBorders = false;
            lblTargetFlushFlowField2.StylePriority.UseFont = false;
            lblTargetFlushFlowField2.StylePriority.UseForeColor = false;
            lblTargetFlushFlowField2.StylePriority.UseTextAlignment = false;
            lblTargetFlushFlowField2.Text = "lblTargetFlushFlowField2";
            lblTargetFlushFlowField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushFlowField2.Weight = 0.32528438178341578D;
            // 
            // xrTableRow3
            // 
            xrTableRow3.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] { lblTargetFlushDurationField, lblTargetFlushDurationModel1, lblTargetFlushDurationField1, lblTargetFlushDurationModel2, lblTargetFlushDurationField2 });
            xrTableRow3.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            xrTableRow3.ForeColor = System.Drawing.Color.Black;
            xrTableRow3.Name = "xrTableRow3";
            xrTableRow3.StylePriority.UseFont = false;
            xrTableRow3.StylePriority.UseForeColor = false;
            xrTableRow3.Weight = 0.41666778564453133D;
            // 
            // lblTargetFlushDurationField
            // 
            lblTargetFlushDurationField.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushDurationField.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushDurationField.ForeColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationField.Multiline = true;
            lblTargetFlushDurationField.Name = "lblTargetFlushDurationField";
            lblTargetFlushDurationField.StylePriority.UseBackColor = false;
            lblTargetFlushDurationField.StylePriority.UseBorderColor = false;
            lblTargetFlushDurationField.StylePriority.UseBorders = false;
            lblTargetFlushDurationField.StylePriority.UseFont = false;
            lblTargetFlushDurationField.StylePriority.UseForeColor = false;
            lblTargetFlushDurationField.StylePriority.UseTextAlignment = false;
            lblTargetFlushDurationField.Text = "Target Flush Duration";
            lblTargetFlushDurationField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushDurationField.Weight = 0.85960205051603689D;
            // 
            // lblTargetFlushDurationModel1
            // 
            lblTargetFlushDurationModel1.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushDurationModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushDurationModel1.ForeColor = System.Drawing.Color.Black;
            lblTargetFlushDurationModel1.Multiline = true;
            lblTargetFlushDurationModel1.Name = "lblTargetFlushDurationModel1";
            lblTargetFlushDurationModel1.StylePriority.UseBackColor = false;
            lblTargetFlushDurationModel1.StylePriority.UseBorderColor = false;
            lblTargetFlushDurationModel1.StylePriority.UseBorders = false;
            lblTargetFlushDurationModel1.StylePriority.UseFont = false;
            lblTargetFlushDurationModel1.StylePriority.UseForeColor = false;
            lblTargetFlushDurationModel1.StylePriority.UseTextAlignment = false;
            lblTargetFlushDurationModel1.Text = "lblTargetFlushDurationModel1";
            lblTargetFlushDurationModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushDurationModel1.Weight = 0.41874756937415934D;
            // 
            // lblTargetFlushDurationField1
            // 
            lblTargetFlushDurationField1.BackColor = System.Drawing.Color.White;
            lblTargetFlushDurationField1.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushDurationField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushDurationField1.ForeColor = System.Drawing.Color.Black;
            lblTargetFlushDurationField1.Multiline = true;
            lblTargetFlushDurationField1.Name = "lblTargetFlushDurationField1";
            lblTargetFlushDurationField1.StylePriority.UseBackColor = false;
            lblTargetFlushDurationField1.StylePriority.UseBorderColor = false;
            lblTargetFlushDurationField1.StylePriority.UseBorders = false;
            lblTargetFlushDurationField1.StylePriority.UseFont = false;
            lblTargetFlushDurationField1.StylePriority.UseForeColor = false;
            lblTargetFlushDurationField1.StylePriority.UseTextAlignment = false;
            lblTargetFlushDurationField1.Text = "lblTargetFlushDurationField1";
            lblTargetFlushDurationField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushDurationField1.Weight = 0.3422922363588799D;
            // 
            // lblTargetFlushDurationModel2
            // 
            lblTargetFlushDurationModel2.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushDurationModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushDurationModel2.ForeColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationModel2.Multiline = true;
            lblTargetFlushDurationModel2.Name = "lblTargetFlushDurationModel2";
            lblTargetFlushDurationModel2.StylePriority.UseBackColor = false;
            lblTargetFlushDurationModel2.StylePriority.UseBorderColor = false;
            lblTargetFlushDurationModel2.StylePriority.UseBorders = false;
            lblTargetFlushDurationModel2.StylePriority.UseFont = false;
            lblTargetFlushDurationModel2.StylePriority.UseForeColor = false;
            lblTargetFlushDurationModel2.StylePriority.UseTextAlignment = false;
            lblTargetFlushDurationModel2.Text = "lblTargetFlushDurationModel2";
            lblTargetFlushDurationModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushDurationModel2.Weight = 0.3867822057894806D;
            // 
            // lblTargetFlushDurationField2
            // 
            lblTargetFlushDurationField2.BackColor = System.Drawing.Color.White;
            lblTargetFlushDurationField2.BorderColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            lblTargetFlushDurationField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            lblTargetFlushDurationField2.ForeColor = System.Drawing.Color.Gray;
            lblTargetFlushDurationField2.Multiline = true;
            lblTargetFlushDurationField2.Name = "lblTargetFlushDurationField2";
            lblTargetFlushDurationField2.StylePriority.UseBackColor = false;
            lblTargetFlushDurationField2.StylePriority.UseBorderColor = false;
            lblTargetFlushDurationField2.StylePriority.UseBorders = false;
            lblTargetFlushDurationField2.StylePriority.UseFont = false;
            lblTargetFlushDurationField2.StylePriority.UseForeColor = false;
            lblTargetFlushDurationField2.StylePriority.UseTextAlignment = false;
            lblTargetFlushDurationField2.Text = "lblTargetFlushDurationField2";
            lblTargetFlushDurationField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            lblTargetFlushDurationField2.Weight = 0.32528438178341578D;
            // 
            // xrTableCell31
            // 
            xrTableCell31.BackColor = System.Drawing.Color.White;
            xrTableCell31.BorderColor = System.Drawing.Color.Gray;
            xrTableCell31.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            xrTableCell31.Font = new System.Drawing.Font("Segoe UI", 9F);
            xrTableCell31.ForeColor = System.Drawing.Color.Black;
            xrTableCell31.Multiline = true;
            xrTableCell31.Name = "xrTableCell31";
            xrTableCell31.StylePriority.UseBackColor = false;
            xrTableCell31.StylePriority.UseBorderColor = false;
            xrTableCell31.StylePriority.UseBorders = false;
            xrTableCell31.StylePriority.UseFont = false;
            xrTableCell31.StylePriority.UseForeColor = false;
            xrTableCell31.StylePriority.UseTextAlignment = false;
            xrTableCell31.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            xrTableCell31.Weight = 1.2736753657849662D;
            // 
            // Root
            // 
            Bands.AddRange(new DevExpress.XtraReports.UI.Band[] { Detail, TopMargin, BottomMargin, PageFooter });
            Landscape = true;
            Margins = new System.Drawing.Printing.Margins(24, 30, 43, 29);
            PageHeight = 850;
            PageWidth = 1100;
            Version = "22.1";
            ((System.ComponentModel.ISupportInitialize)(xrTable3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(xrTable2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(invoiceInfoTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(xrTable4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(xrTable1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

        #endregion
    }
}
