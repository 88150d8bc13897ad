/*
 * Sets borders, fonts, placeholder texts and width weights for the cells of four eight-cell report
 * table rows.
 */
#pragma warning disable CS8618


namespace CyneTra.AssetModule.UDF
{
    public partial class RptFlushBook : DevExpress.XtraReports.UI.XtraReport
    {
        #region Methods
        private void InitializeComponentPart3()
        {
            this.lblAvailableFlowField1.Name = "lblAvailableFlowField1";
            this.lblAvailableFlowField1.StylePriority.UseBackColor = false;
            this.lblAvailableFlowField1.StylePriority.UseBorderColor = false;
            this.lblAvailableFlowField1.StylePriority.UseBorders = false;
            this.lblAvailableFlowField1.StylePriority.UseFont = false;
            this.lblAvailableFlowField1.StylePriority.UseForeColor = false;
            this.lblAvailableFlowField1.StylePriority.UseTextAlignment = false;
            this.lblAvailableFlowField1.Text = "NA";
            this.lblAvailableFlowField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblAvailableFlowField1.Weight = 0.36054708500211242D;
            // 
            // lblAvailableFlowModel2
            // 
            this.lblAvailableFlowModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblAvailableFlowModel2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblAvailableFlowModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowModel2.Multiline = true;
            this.lblAvailableFlowModel2.Name = "lblAvailableFlowModel2";
            this.lblAvailableFlowModel2.StylePriority.UseBackColor = false;
            this.lblAvailableFlowModel2.StylePriority.UseBorderColor = false;
            this.lblAvailableFlowModel2.StylePriority.UseBorders = false;
            this.lblAvailableFlowModel2.StylePriority.UseFont = false;
            this.lblAvailableFlowModel2.StylePriority.UseForeColor = false;
            this.lblAvailableFlowModel2.StylePriority.UseTextAlignment = false;
            this.lblAvailableFlowModel2.Text = "lblAvailableFlowModel2";
            this.lblAvailableFlowModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblAvailableFlowModel2.Weight = 0.37494455433729123D;
            // 
            // lblAvailableFlowField2
            // 
            this.lblAvailableFlowField2.BackColor = System.Drawing.Color.White;
            this.lblAvailableFlowField2.BorderColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblAvailableFlowField2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblAvailableFlowField2.ForeColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowField2.Multiline = true;
            this.lblAvailableFlowField2.Name = "lblAvailableFlowField2";
            this.lblAvailableFlowField2.StylePriority.UseBackColor = false;
            this.lblAvailableFlowField2.StylePriority.UseBorderColor = false;
            this.lblAvailableFlowField2.StylePriority.UseBorders = false;
            this.lblAvailableFlowField2.StylePriority.UseFont = false;
            this.lblAvailableFlowField2.StylePriority.UseForeColor = false;
            this.lblAvailableFlowField2.StylePriority.UseTextAlignment = false;
            this.lblAvailableFlowField2.Text = "NA";
            this.lblAvailableFlowField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblAvailableFlowField2.Weight = 0.37960711785168989D;
            // 
            // xrTableCell35
            // 
            this.xrTableCell35.BackColor = System.Drawing.Color.White;
            this.xrTableCell35.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell35.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell35.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell35.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell35.Multiline = true;
            this.xrTableCell35.Name = "xrTableCell35";
            this.xrTableCell35.StylePriority.UseBackColor = false;
            this.xrTableCell35.StylePriority.UseBorderColor = false;
            this.xrTableCell35.StylePriority.UseBorders = false;
            this.xrTableCell35.StylePriority.UseFont = false;
            this.xrTableCell35.StylePriority.UseForeColor = false;
            this.xrTableCell35.StylePriority.UseTextAlignment = false;
            this.xrTableCell35.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell35.Weight = 0.39460205763039552D;
            // 
            // xrTableCell36
            // 
            this.xrTableCell36.BackColor = System.Drawing.Color.White;
            this.xrTableCell36.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell36.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell36.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell36.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell36.Multiline = true;
            this.xrTableCell36.Name = "xrTableCell36";
            this.xrTableCell36.StylePriority.UseBackColor = false;
            this.xrTableCell36.StylePriority.UseBorderColor = false;
            this.xrTableCell36.StylePriority.UseBorders = false;
            this.xrTableCell36.StylePriority.UseFont = false;
            this.xrTableCell36.StylePriority.UseForeColor = false;
            this.xrTableCell36.StylePriority.UseTextAlignment = false;
            this.xrTableCell36.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell36.Weight = 0.21841609948780309D;
            // 
            // xrTableCell37
            // 
            this.xrTableCell37.BackColor = System.Drawing.Color.White;
            this.xrTableCell37.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell37.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell37.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell37.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell37.Multiline = true;
            this.xrTableCell37.Name = "xrTableCell37";
            this.xrTableCell37.StylePriority.UseBackColor = false;
            this.xrTableCell37.StylePriority.UseBorderColor = false;
            this.xrTableCell37.StylePriority.UseBorders = false;
            this.xrTableCell37.StylePriority.UseFont = false;
            this.xrTableCell37.StylePriority.UseForeColor = false;
            this.xrTableCell37.StylePriority.UseTextAlignment = false;
            this.xrTableCell37.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell37.Weight = 0.20089324744945083D;
            // 
            // xrTableRow10
            // 
            this.xrTableRow10.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblMinTimeField,
            this.lblMinTimeModel1,
            this.lblMinTimeField1,
            this.lblMinTimeModel2,
            this.lblMinTimeField2,
            this.xrTableCell41,
            this.xrTableCell42,
            this.xrTableCell43});
            this.xrTableRow10.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow10.ForeColor = System.Drawing.Color.Black;
            this.xrTableRow10.Name = "xrTableRow10";
            this.xrTableRow10.StylePriority.UseFont = false;
            this.xrTableRow10.StylePriority.UseForeColor = false;
            this.xrTableRow10.Weight = 0.41666778564453133D;
            // 
            // lblMinTimeField
            // 
            this.lblMinTimeField.BorderColor = System.Drawing.Color.Gray;
            this.lblMinTimeField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinTimeField.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinTimeField.ForeColor = System.Drawing.Color.Gray;
            this.lblMinTimeField.Multiline = true;
            this.lblMinTimeField.Name = "lblMinTimeField";
            this.lblMinTimeField.StylePriority.UseBackColor = false;
            this.lblMinTimeField.StylePriority.UseBorderColor = false;
            this.lblMinTimeField.StylePriority.UseBorders = false;
            this.lblMinTimeField.StylePriority.UseFont = false;
            this.lblMinTimeField.StylePriority.UseForeColor = false;
            this.lblMinTimeField.StylePriority.UseTextAlignment = false;
            this.lblMinTimeField.Text = "Min Flush Time";
            this.lblMinTimeField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinTimeField.Weight = 0.81623968082893723D;
            // 
            // lblMinTimeModel1
            // 
            this.lblMinTimeModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblMinTimeModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinTimeModel1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinTimeModel1.ForeColor = System.Drawing.Color.Black;
            this.lblMinTimeModel1.Multiline = true;
            this.lblMinTimeModel1.Name = "lblMinTimeModel1";
            this.lblMinTimeModel1.StylePriority.UseBackColor = false;
            this.lblMinTimeModel1.StylePriority.UseBorderColor = false;
            this.lblMinTimeModel1.StylePriority.UseBorders = false;
            this.lblMinTimeModel1.StylePriority.UseFont = false;
            this.lblMinTimeModel1.StylePriority.UseForeColor = false;
            this.lblMinTimeModel1.StylePriority.UseTextAlignment = false;
            this.lblMinTimeModel1.Text = "lblMinTimeModel1";
            this.lblMinTimeModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinTimeModel1.Weight = 0.45569212885605829D;
            // 
            // lblMinTimeField1
            // 
            this.lblMinTimeField1.BackColor = System.Drawing.Color.White;
            this.lblMinTimeField1.BorderColor = System.Drawing.Color.Gray;
            this.lblMinTimeField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinTimeField1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinTimeField1.ForeColor = System.Drawing.Color.Black;
            this.lblMinTimeField1.Multiline = true;
            this.lblMinTimeField1.Name = "lblMinTimeField1";
            this.lblMinTimeField1.StylePriority.UseBackColor = false;
            this.lblMinTimeField1.StylePriority.UseBorderColor = false;
            this.lblMinTimeField1.StylePriority.UseBorders = false;
            this.lblMinTimeField1.StylePriority.UseFont = false;
            this.lblMinTimeField1.StylePriority.UseForeColor = false;
            this.lblMinTimeField1.StylePriority.UseTextAlignment = false;
            this.lblMinTimeField1.Text = "lblMinTimeField1";
            this.lblMinTimeField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinTimeField1.Weight = 0.3605469209022373D;
            // 
            // lblMinTimeModel2
            // 
            this.lblMinTimeModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblMinTimeModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinTimeModel2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinTimeModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblMinTimeModel2.Multiline = true;
            this.lblMinTimeModel2.Name = "lblMinTimeModel2";
            this.lblMinTimeModel2.StylePriority.UseBackColor = false;
            this.lblMinTimeModel2.StylePriority.UseBorderColor = false;
            this.lblMinTimeModel2.StylePriority.UseBorders = false;
            this.lblMinTimeModel2.StylePriority.UseFont = false;
            this.lblMinTimeModel2.StylePriority.UseForeColor = false;
            this.lblMinTimeModel2.StylePriority.UseTextAlignment = false;
            this.lblMinTimeModel2.Text = "lblMinTimeModel2";
            this.lblMinTimeModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinTimeModel2.Weight = 0.37494496334941287D;
            // 
            // lblMinTimeField2
            // 
            this.lblMinTimeField2.BackColor = System.Drawing.Color.White;
            this.lblMinTimeField2.BorderColor = System.Drawing.Color.Gray;
            this.lblMinTimeField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinTimeField2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinTimeField2.ForeColor = System.Drawing.Color.Gray;
            this.lblMinTimeField2.Multiline = true;
            this.lblMinTimeField2.Name = "lblMinTimeField2";
            this.lblMinTimeField2.StylePriority.UseBackColor = false;
            this.lblMinTimeField2.StylePriority.UseBorderColor = false;
            this.lblMinTimeField2.StylePriority.UseBorders = false;
            this.lblMinTimeField2.StylePriority.UseFont = false;
            this.lblMinTimeField2.StylePriority.UseForeColor = false;
            this.lblMinTimeField2.StylePriority.UseTextAlignment = false;
            this.lblMinTimeField2.Text = "lblMinTimeField2";
            this.lblMinTimeField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinTimeField2.Weight = 0.37960697790183479D;
            // 
            // xrTableCell41
            // 
            this.xrTableCell41.BackColor = System.Drawing.Color.White;
            this.xrTableCell41.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell41.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell41.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell41.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell41.Multiline = true;
            this.xrTableCell41.Name = "xrTableCell41";
            this.xrTableCell41.StylePriority.UseBackColor = false;
            this.xrTableCell41.StylePriority.UseBorderColor = false;
            this.xrTableCell41.StylePriority.UseBorders = false;
            this.xrTableCell41.StylePriority.UseFont = false;
            this.xrTableCell41.StylePriority.UseForeColor = false;
            this.xrTableCell41.StylePriority.UseTextAlignment = false;
            this.xrTableCell41.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell41.Weight = 0.39460204318047069D;
            // 
            // xrTableCell42
            // 
            this.xrTableCell42.BackColor = System.Drawing.Color.White;
            this.xrTableCell42.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell42.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell42.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell42.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell42.Multiline = true;
            this.xrTableCell42.Name = "xrTableCell42";
            this.xrTableCell42.StylePriority.UseBackColor = false;
            this.xrTableCell42.StylePriority.UseBorderColor = false;
            this.xrTableCell42.StylePriority.UseBorders = false;
            this.xrTableCell42.StylePriority.UseFont = false;
            this.xrTableCell42.StylePriority.UseForeColor = false;
            this.xrTableCell42.StylePriority.UseTextAlignment = false;
            this.xrTableCell42.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell42.Weight = 0.21841637329989874D;
            // 
            // xrTableCell43
            // 
            this.xrTableCell43.BackColor = System.Drawing.Color.White;
            this.xrTableCell43.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell43.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell43.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell43.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell43.Multiline = true;
            this.xrTableCell43.Name = "xrTableCell43";
            this.xrTableCell43.StylePriority.UseBackColor = false;
            this.xrTableCell43.StylePriority.UseBorderColor = false;
            this.xrTableCell43.StylePriority.UseBorders = false;
            this.xrTableCell43.StylePriority.UseFont = false;
            this.xrTableCell43.StylePriority.UseForeColor = false;
            this.xrTableCell43.StylePriority.UseTextAlignment = false;
            this.xrTableCell43.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell43.Weight = 0.20089295309981606D;
            // 
            // xrTableRow11
            // 
            this.xrTableRow11.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblMinFlushVolField,
            this.lblMinFlushVolModel1,
            this.lblMinFlushVolField1,
            this.lblMinFlushVolModel2,
            this.lblMinFlushVolField2,
            this.xrTableCell45,
            this.xrTableCell46,
            this.xrTableCell47});
            this.xrTableRow11.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow11.ForeColor = System.Drawing.Color.Black;
            this.xrTableRow11.Name = "xrTableRow11";
            this.xrTableRow11.StylePriority.UseFont = false;
            this.xrTableRow11.StylePriority.UseForeColor = false;
            this.xrTableRow11.Weight = 0.41666778564453133D;
            // 
            // lblMinFlushVolField
            // 
            this.lblMinFlushVolField.BorderColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinFlushVolField.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinFlushVolField.ForeColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolField.Multiline = true;
            this.lblMinFlushVolField.Name = "lblMinFlushVolField";
            this.lblMinFlushVolField.StylePriority.UseBackColor = false;
            this.lblMinFlushVolField.StylePriority.UseBorderColor = false;
            this.lblMinFlushVolField.StylePriority.UseBorders = false;
            this.lblMinFlushVolField.StylePriority.UseFont = false;
            this.lblMinFlushVolField.StylePriority.UseForeColor = false;
            this.lblMinFlushVolField.StylePriority.UseTextAlignment = false;
            this.lblMinFlushVolField.Text = "Min Flush Vol.";
            this.lblMinFlushVolField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinFlushVolField.Weight = 0.81623964395220258D;
            // 
            // lblMinFlushVolModel1
            // 
            this.lblMinFlushVolModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinFlushVolModel1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinFlushVolModel1.ForeColor = System.Drawing.Color.Black;
            this.lblMinFlushVolModel1.Multiline = true;
            this.lblMinFlushVolModel1.Name = "lblMinFlushVolModel1";
            this.lblMinFlushVolModel1.StylePriority.UseBackColor = false;
            this.lblMinFlushVolModel1.StylePriority.UseBorderColor = false;
            this.lblMinFlushVolModel1.StylePriority.UseBorders = false;
            this.lblMinFlushVolModel1.StylePriority.UseFont = false;
            this.lblMinFlushVolModel1.StylePriority.UseForeColor = false;
            this.lblMinFlushVolModel1.StylePriority.UseTextAlignment = false;
            this.lblMinFlushVolModel1.Text = "lblMinFlushVolModel1";
            this.lblMinFlushVolModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinFlushVolModel1.Weight = 0.45569210357046753D;
            // 
            // lblMinFlushVolField1
            // 
            this.lblMinFlushVolField1.BackColor = System.Drawing.Color.White;
            this.lblMinFlushVolField1.BorderColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinFlushVolField1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinFlushVolField1.ForeColor = System.Drawing.Color.Black;
            this.lblMinFlushVolField1.Multiline = true;
            this.lblMinFlushVolField1.Name = "lblMinFlushVolField1";
            this.lblMinFlushVolField1.StylePriority.UseBackColor = false;
            this.lblMinFlushVolField1.StylePriority.UseBorderColor = false;
            this.lblMinFlushVolField1.StylePriority.UseBorders = false;
            this.lblMinFlushVolField1.StylePriority.UseFont = false;
            this.lblMinFlushVolField1.StylePriority.UseForeColor = false;
            this.lblMinFlushVolField1.StylePriority.UseTextAlignment = false;
            this.lblMinFlushVolField1.Text = "lblMinFlushVolField1";
            this.lblMinFlushVolField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinFlushVolField1.Weight = 0.36054704719252695D;
            // 
            // lblMinFlushVolModel2
            // 
            this.lblMinFlushVolModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinFlushVolModel2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinFlushVolModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolModel2.Multiline = true;
            this.lblMinFlushVolModel2.Name = "lblMinFlushVolModel2";
            this.lblMinFlushVolModel2.StylePriority.UseBackColor = false;
            this.lblMinFlushVolModel2.StylePriority.UseBorderColor = false;
            this.lblMinFlushVolModel2.StylePriority.UseBorders = false;
            this.lblMinFlushVolModel2.StylePriority.UseFont = false;
            this.lblMinFlushVolModel2.StylePriority.UseForeColor = false;
            this.lblMinFlushVolModel2.StylePriority.UseTextAlignment = false;
            this.lblMinFlushVolModel2.Text = "lblMinFlushVolModel2";
            this.lblMinFlushVolModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinFlushVolModel2.Weight = 0.37494521262601144D;
            // 
            // lblMinFlushVolField2
            // 
            this.lblMinFlushVolField2.BackColor = System.Drawing.Color.White;
            this.lblMinFlushVolField2.BorderColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblMinFlushVolField2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblMinFlushVolField2.ForeColor = System.Drawing.Color.Gray;
            this.lblMinFlushVolField2.Multiline = true;
            this.lblMinFlushVolField2.Name = "lblMinFlushVolField2";
            this.lblMinFlushVolField2.StylePriority.UseBackColor = false;
            this.lblMinFlushVolField2.StylePriority.UseBorderColor = false;
            this.lblMinFlushVolField2.StylePriority.UseBorders = false;
            this.lblMinFlushVolField2.StylePriority.UseFont = false;
            this.lblMinFlushVolField2.StylePriority.UseForeColor = false;
            this.lblMinFlushVolField2.StylePriority.UseTextAlignment = false;
            this.lblMinFlushVolField2.Text = "lblMinFlushVolField2";
            this.lblMinFlushVolField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblMinFlushVolField2.Weight = 0.3796064114690061D;
            // 
            // xrTableCell45
            // 
            this.xrTableCell45.BackColor = System.Drawing.Color.White;
            this.xrTableCell45.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell45.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell45.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell45.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell45.Multiline = true;
            this.xrTableCell45.Name = "xrTableCell45";
            this.xrTableCell45.StylePriority.UseBackColor = false;
            this.xrTableCell45.StylePriority.UseBorderColor = false;
            this.xrTableCell45.StylePriority.UseBorders = false;
            this.xrTableCell45.StylePriority.UseFont = false;
            this.xrTableCell45.StylePriority.UseForeColor = false;
            this.xrTableCell45.StylePriority.UseTextAlignment = false;
            this.xrTableCell45.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell45.Weight = 0.39460200701001824D;
            // 
            // xrTableCell46
            // 
            this.xrTableCell46.BackColor = System.Drawing.Color.White;
            this.xrTableCell46.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell46.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell46.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell46.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell46.Multiline = true;
            this.xrTableCell46.Name = "xrTableCell46";
            this.xrTableCell46.StylePriority.UseBackColor = false;
            this.xrTableCell46.StylePriority.UseBorderColor = false;
            this.xrTableCell46.StylePriority.UseBorders = false;
            this.xrTableCell46.StylePriority.UseFont = false;
            this.xrTableCell46.StylePriority.UseForeColor = false;
            this.xrTableCell46.StylePriority.UseTextAlignment = false;
            this.xrTableCell46.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell46.Weight = 0.21841637684888385D;
            // 
            // xrTableCell47
            // 
            this.xrTableCell47.BackColor = System.Drawing.Color.White;
            this.xrTableCell47.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell47.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell47.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell47.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell47.Multiline = true;
            this.xrTableCell47.Name = "xrTableCell47";
            this.xrTableCell47.StylePriority.UseBackColor = false;
            this.xrTableCell47.StylePriority.UseBorderColor = false;
            this.xrTableCell47.StylePriority.UseBorders = false;
            this.xrTableCell47.StylePriority.UseFont = false;
            this.xrTableCell47.StylePriority.UseForeColor = false;
            this.xrTableCell47.StylePriority.UseTextAlignment = false;
            this.xrTableCell47.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell47.Weight = 0.20089299102906533D;
            // 
            // xrTableRow12
            // 
            this.xrTableRow12.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblReqFlushTimeField,
            this.lblReqFlushTimeModel1,
            this.lblReqFlushTimeField1,
            this.lblReqFlushTimeModel2,
            this.lblReqFlushTimeField2,
            this.xrTableCell49,
            this.xrTableCell50,
            this.xrTableCell51});
            this.xrTableRow12.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow12.ForeColor = System.Drawing.Color.Black;
            this.xrTableRow12.Name = "xrTableRow12";
            this.xrTableRow12.StylePriority.UseFont = false;
            this.xrTableRow12.StylePriority.UseForeColor = false;
            this.xrTableRow12.Weight = 0.41666778564453133D;
            // 
            // lblReqFlushTimeField
            // 
            this.lblReqFlushTimeField.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushTimeField.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushTimeField.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeField.Multiline = true;
            this.lblReqFlushTimeField.Name = "lblReqFlushTimeField";
            this.lblReqFlushTimeField.StylePriority.UseBackColor = false;
            this.lblReqFlushTimeField.StylePriority.UseBorderColor = false;
            this.lblReqFlushTimeField.StylePriority.UseBorders = false;
            this.lblReqFlushTimeField.StylePriority.UseFont = false;
            this.lblReqFlushTimeField.StylePriority.UseForeColor = false;
            this.lblReqFlushTimeField.StylePriority.UseTextAlignment = false;
            this.lblReqFlushTimeField.Text = "Req. Flush Time";
            this.lblReqFlushTimeField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushTimeField.Weight = 0.81623938887614695D;
            // 
            // lblReqFlushTimeModel1
            // 
            this.lblReqFlushTimeModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushTimeModel1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushTimeModel1.ForeColor = System.Drawing.Color.Black;
            this.lblReqFlushTimeModel1.Multiline = true;
            this.lblReqFlushTimeModel1.Name = "lblReqFlushTimeModel1";
            this.lblReqFlushTimeModel1.StylePriority.UseBackColor = false;
            this.lblReqFlushTimeModel1.StylePriority.UseBorderColor = false;
            this.lblReqFlushTimeModel1.StylePriority.UseBorders = false;
            this.lblReqFlushTimeModel1.StylePriority.UseFont = false;
            this.lblReqFlushTimeModel1.StylePriority.UseForeColor = false;
            this.lblReqFlushTimeModel1.StylePriority.UseTextAlignment = false;
            this.lblReqFlushTimeModel1.Text = "lblReqFlushTimeModel1";
            this.lblReqFlushTimeModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushTimeModel1.Weight = 0.45569228578413862D;
            // 
            // lblReqFlushTimeField1
            // 
            this.lblReqFlushTimeField1.BackColor = System.Drawing.Color.White;
            this.lblReqFlushTimeField1.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushTimeField1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushTimeField1.ForeColor = System.Drawing.Color.Black;
            this.lblReqFlushTimeField1.Multiline = true;
            this.lblReqFlushTimeField1.Name = "lblReqFlushTimeField1";
            this.lblReqFlushTimeField1.StylePriority.UseBackColor = false;
            this.lblReqFlushTimeField1.StylePriority.UseBorderColor = false;
            this.lblReqFlushTimeField1.StylePriority.UseBorders = false;
            this.lblReqFlushTimeField1.StylePriority.UseFont = false;
            this.lblReqFlushTimeField1.StylePriority.UseForeColor = false;
            this.lblReqFlushTimeField1.StylePriority.UseTextAlignment = false;
            this.lblReqFlushTimeField1.Text = "lblReqFlushTimeField1";
            this.lblReqFlushTimeField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushTimeField1.Weight = 0.36054687646047334D;
            // 
            // lblReqFlushTimeModel2
            // 
            this.lblReqFlushTimeModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushTimeModel2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushTimeModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeModel2.Multiline = true;
            this.lblReqFlushTimeModel2.Name = "lblReqFlushTimeModel2";
            this.lblReqFlushTimeModel2.StylePriority.UseBackColor = false;
            this.lblReqFlushTimeModel2.StylePriority.UseBorderColor = false;
            this.lblReqFlushTimeModel2.StylePriority.UseBorders = false;
            this.lblReqFlushTimeModel2.StylePriority.UseFont = false;
            this.lblReqFlushTimeModel2.StylePriority.UseForeColor = false;
            this.lblReqFlushTimeModel2.StylePriority.UseTextAlignment = false;
            this.lblReqFlushTimeModel2.Text = "lblReqFlushTimeModel2";
            this.lblReqFlushTimeModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushTimeModel2.Weight = 0.37494546870539596D;
            // 
            // lblReqFlushTimeField2
            // 
            this.lblReqFlushTimeField2.BackColor = System.Drawing.Color.White;
            this.lblReqFlushTimeField2.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushTimeField2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushTimeField2.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFlushTimeField2.Multiline = true;
            this.lblReqFlushTimeField2.Name = "lblReqFlushTimeField2";
            this.lblReqFlushTimeField2.StylePriority.UseBackColor = false;
            this.lblReqFlushTimeField2.StylePriority.UseBorderColor = false;
            this.lblReqFlushTimeField2.StylePriority.UseBorders = false;
            this.lblReqFlushTimeField2.StylePriority.UseFont = false;
            this.lblReqFlushTimeField2.StylePriority.UseForeColor = false;
            this.lblReqFlushTimeField2.StylePriority.UseTextAlignment = false;
            this.lblReqFlushTimeField2.Text = "lblReqFlushTimeField2";
            this.lblReqFlushTimeField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushTimeField2.Weight = 0.3796063841501559D;
            // 
            // xrTableCell49
            // 
            this.xrTableCell49.BackColor = System.Drawing.Color.White;
            this.xrTableCell49.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell49.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell49.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell49.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell49.Multiline = true;
            this.xrTableCell49.Name = "xrTableCell49";
            this.xrTableCell49.StylePriority.UseBackColor = false;
            this.xrTableCell49.StylePriority.UseBorderColor = false;
            this.xrTableCell49.StylePriority.UseBorders = false;
            this.xrTableCell49.StylePriority.UseFont = false;
            this.xrTableCell49.StylePriority.UseForeColor = false;
            this.xrTableCell49.StylePriority.UseTextAlignment = false;
            this.xrTableCell49.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell49.Weight = 0.39460200612277674D;
            // 
            // xrTableCell50
            // 
            this.xrTableCell50.BackColor = System.Drawing.Color.White;
            this.xrTableCell50.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell50.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell50.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell50.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell50.Multiline = true;
            this.xrTableCell50.Name = "xrTableCell50";
            this.xrTableCell50.StylePriority.UseBackColor = false;
            this.xrTableCell50.StylePriority.UseBorderColor = false;
            this.xrTableCell50.StylePriority.UseBorders = false;
            this.xrTableCell50.StylePriority.UseFont = false;
            this.xrTableCell50.StylePriority.UseForeColor = false;
            this.xrTableCell50.StylePriority.UseTextAlignment = false;
            this.xrTableCell50.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell50.Weight = 0.21841634452316369D;
            // 
            // xrTableCell51
            // 
            this.xrTableCell51.BackColor = System.Drawing.Color.White;
            this.xrTableCell51.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell51.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell51.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.xrTableCell51.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell51.Multiline = true;
            this.xrTableCell51.Name = "xrTableCell51";
            this.xrTableCell51.StylePriority.UseBackColor = false;
            this.xrTableCell51.StylePriority.UseBorderColor = false;
            this.xrTableCell51.StylePriority.UseBorders = false;
            this.xrTableCell51.StylePriority.UseFont = false;
            this.xrTableCell51.StylePriority.UseForeColor = false;
            this.xrTableCell51.StylePriority.UseTextAlignment = false;
            this.xrTableCell51.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell51.Weight = 0.20089285328556847D;
            // 
            // xrTableRow13
            // 
            this.xrTableRow13.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblReqFlushVolField,
            this.lblReqFlushVolModel1,
            this.lblReqFlushVolField1,
            this.lblReqFlushVolModel2,
            this.lblReqFlushVolField2,
            this.xrTableCell53,
            this.xrTableCell54,
            this.xrTableCell55});
            this.xrTableRow13.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow13.ForeColor = System.Drawing.Color.Black;
            this.xrTableRow13.Name = "xrTableRow13";
            this.xrTableRow13.StylePriority.UseFont = false;
            this.xrTableRow13.StylePriority.UseForeColor = false;
            this.xrTableRow13.Weight = 0.41666778564453133D;
            // 
            // lblReqFlushVolField
            // 
            this.lblReqFlushVolField.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushVolField.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushVolField.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolField.Multiline = true;
            this.lblReqFlushVolField.Name = "lblReqFlushVolField";
            this.lblReqFlushVolField.StylePriority.UseBackColor = false;
            this.lblReqFlushVolField.StylePriority.UseBorderColor = false;
            this.lblReqFlushVolField.StylePriority.UseBorders = false;
            this.lblReqFlushVolField.StylePriority.UseFont = false;
            this.lblReqFlushVolField.StylePriority.UseForeColor = false;
            this.lblReqFlushVolField.StylePriority.UseTextAlignment = false;
            this.lblReqFlushVolField.Text = "Req. Flush Vol.";
            this.lblReqFlushVolField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushVolField.Weight = 0.8162392489263107D;
            // 
            // lblReqFlushVolModel1
            // 
            this.lblReqFlushVolModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushVolModel1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushVolModel1.ForeColor = System.Drawing.Color.Black;
            this.lblReqFlushVolModel1.Multiline = true;
            this.lblReqFlushVolModel1.Name = "lblReqFlushVolModel1";
            this.lblReqFlushVolModel1.StylePriority.UseBackColor = false;
            this.lblReqFlushVolModel1.StylePriority.UseBorderColor = false;
            this.lblReqFlushVolModel1.StylePriority.UseBorders = false;
            this.lblReqFlushVolModel1.StylePriority.UseFont = false;
            this.lblReqFlushVolModel1.StylePriority.UseForeColor = false;
            this.lblReqFlushVolModel1.StylePriority.UseTextAlignment = false;
            this.lblReqFlushVolModel1.Text = "lblReqFlushVolModel1";
            this.lblReqFlushVolModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushVolModel1.Weight = 0.45569242573397449D;
            // 
            // lblReqFlushVolField1
            // 
            this.lblReqFlushVolField1.BackColor = System.Drawing.Color.White;
            this.lblReqFlushVolField1.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushVolField1.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushVolField1.ForeColor = System.Drawing.Color.Black;
            this.lblReqFlushVolField1.Multiline = true;
            this.lblReqFlushVolField1.Name = "lblReqFlushVolField1";
            this.lblReqFlushVolField1.StylePriority.UseBackColor = false;
            this.lblReqFlushVolField1.StylePriority.UseBorderColor = false;
            this.lblReqFlushVolField1.StylePriority.UseBorders = false;
            this.lblReqFlushVolField1.StylePriority.UseFont = false;
            this.lblReqFlushVolField1.StylePriority.UseForeColor = false;
            this.lblReqFlushVolField1.StylePriority.UseTextAlignment = false;
            this.lblReqFlushVolField1.Text = "lblReqFlushVolField1";
            this.lblReqFlushVolField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushVolField1.Weight = 0.3605468909103601D;
            // 
            // lblReqFlushVolModel2
            // 
            this.lblReqFlushVolModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushVolModel2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushVolModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolModel2.Multiline = true;
            this.lblReqFlushVolModel2.Name = "lblReqFlushVolModel2";
            this.lblReqFlushVolModel2.StylePriority.UseBackColor = false;
            this.lblReqFlushVolModel2.StylePriority.UseBorderColor = false;
            this.lblReqFlushVolModel2.StylePriority.UseBorders = false;
            this.lblReqFlushVolModel2.StylePriority.UseFont = false;
            this.lblReqFlushVolModel2.StylePriority.UseForeColor = false;
            this.lblReqFlushVolModel2.StylePriority.UseTextAlignment = false;
            this.lblReqFlushVolModel2.Text = "lblReqFlushVolModel2";
            this.lblReqFlushVolModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushVolModel2.Weight = 0.37494549646791142D;
            // 
            // lblReqFlushVolField2
            // 
            this.lblReqFlushVolField2.BackColor = System.Drawing.Color.White;
            this.lblReqFlushVolField2.BorderColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblReqFlushVolField2.Font = new System.Drawing.Font("Segoe UI", 9, System.Drawing.FontStyle.Regular);
            this.lblReqFlushVolField2.ForeColor = System.Drawing.Color.Gray;
            this.lblReqFlushVolField2.Multiline = true;
            this.lblReqFlushVolField2.Name = "lblReqFlushVolField2";
            this.lblReqFlushVolField2.StylePriority.UseBackColor = false;
            this.lblReqFlushVolField2.StylePriority.UseBorderColor = false;
            this.lblReqFlushVolField2.StylePriority.UseBorders = false;
            this.lblReqFlushVolField2.StylePriority.UseFont = false;
            #endregion
        }
    }
}
