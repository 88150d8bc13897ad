/*
 * Configures the report table's header, pressure and flow rows cell by cell.
 */
namespace CyneTra.AssetModule.UDF
{
    public partial class RptFlushBook : DevExpress.XtraReports.UI.XtraReport
    {
        #region Initialize Components
        private void InitializeComponentPart2()
        {
            this.xrTableCell16.Name = "xrTableCell16";
            this.xrTableCell16.StylePriority.UseBackColor = false;
            this.xrTableCell16.StylePriority.UseBorderColor = false;
            this.xrTableCell16.StylePriority.UseBorders = false;
            this.xrTableCell16.StylePriority.UseFont = false;
            this.xrTableCell16.StylePriority.UseTextAlignment = false;
            this.xrTableCell16.Text = "Water Quality";
            this.xrTableCell16.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
            this.xrTableCell16.Weight = 0.72033826448383135D;
            // 
            // xrTableRow5
            // 
            this.xrTableRow5.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.xrTableCell7,
            this.xrTableCell11,
            this.xrTableCell10,
            this.xrTableCell12,
            this.xrTableCell13,
            this.xrTableCell17,
            this.xrTableCell18,
            this.xrTableCell20});
            this.xrTableRow5.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow5.Name = "xrTableRow5";
            this.xrTableRow5.StylePriority.UseFont = false;
            this.xrTableRow5.Weight = 0.41666778564453129D;
            // 
            // xrTableCell7
            // 
            this.xrTableCell7.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell7.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Right;
            this.xrTableCell7.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell7.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell7.Multiline = true;
            this.xrTableCell7.Name = "xrTableCell7";
            this.xrTableCell7.StylePriority.UseBackColor = false;
            this.xrTableCell7.StylePriority.UseBorderColor = false;
            this.xrTableCell7.StylePriority.UseBorders = false;
            this.xrTableCell7.StylePriority.UseFont = false;
            this.xrTableCell7.StylePriority.UseForeColor = false;
            this.xrTableCell7.StylePriority.UseTextAlignment = false;
            this.xrTableCell7.Text = "Parameters";
            this.xrTableCell7.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell7.Weight = 0.81623954087908196D;
            // 
            // xrTableCell11
            // 
            this.xrTableCell11.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell11.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell11.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell11.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell11.Multiline = true;
            this.xrTableCell11.Name = "xrTableCell11";
            this.xrTableCell11.StylePriority.UseBackColor = false;
            this.xrTableCell11.StylePriority.UseBorderColor = false;
            this.xrTableCell11.StylePriority.UseBorders = false;
            this.xrTableCell11.StylePriority.UseFont = false;
            this.xrTableCell11.StylePriority.UseForeColor = false;
            this.xrTableCell11.StylePriority.UseTextAlignment = false;
            this.xrTableCell11.Text = "Model";
            this.xrTableCell11.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell11.Weight = 0.4556918489563482D;
            // 
            // xrTableCell10
            // 
            this.xrTableCell10.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell10.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell10.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell10.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell10.Multiline = true;
            this.xrTableCell10.Name = "xrTableCell10";
            this.xrTableCell10.StylePriority.UseBackColor = false;
            this.xrTableCell10.StylePriority.UseBorderColor = false;
            this.xrTableCell10.StylePriority.UseBorders = false;
            this.xrTableCell10.StylePriority.UseFont = false;
            this.xrTableCell10.StylePriority.UseForeColor = false;
            this.xrTableCell10.StylePriority.UseTextAlignment = false;
            this.xrTableCell10.Text = "Field";
            this.xrTableCell10.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell10.Weight = 0.36054729296513486D;
            // 
            // xrTableCell12
            // 
            this.xrTableCell12.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell12.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell12.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell12.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell12.Multiline = true;
            this.xrTableCell12.Name = "xrTableCell12";
            this.xrTableCell12.StylePriority.UseBackColor = false;
            this.xrTableCell12.StylePriority.UseBorderColor = false;
            this.xrTableCell12.StylePriority.UseBorders = false;
            this.xrTableCell12.StylePriority.UseFont = false;
            this.xrTableCell12.StylePriority.UseForeColor = false;
            this.xrTableCell12.StylePriority.UseTextAlignment = false;
            this.xrTableCell12.Text = "Model";
            this.xrTableCell12.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell12.Weight = 0.37494484522996463D;
            // 
            // xrTableCell13
            // 
            this.xrTableCell13.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell13.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell13.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell13.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell13.Multiline = true;
            this.xrTableCell13.Name = "xrTableCell13";
            this.xrTableCell13.StylePriority.UseBackColor = false;
            this.xrTableCell13.StylePriority.UseBorderColor = false;
            this.xrTableCell13.StylePriority.UseBorders = false;
            this.xrTableCell13.StylePriority.UseFont = false;
            this.xrTableCell13.StylePriority.UseForeColor = false;
            this.xrTableCell13.StylePriority.UseTextAlignment = false;
            this.xrTableCell13.Text = "Field";
            this.xrTableCell13.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell13.Weight = 0.37960741106397654D;
            // 
            // xrTableCell17
            // 
            this.xrTableCell17.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell17.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell17.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell17.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell17.Multiline = true;
            this.xrTableCell17.Name = "xrTableCell17";
            this.xrTableCell17.StylePriority.UseBackColor = false;
            this.xrTableCell17.StylePriority.UseBorderColor = false;
            this.xrTableCell17.StylePriority.UseBorders = false;
            this.xrTableCell17.StylePriority.UseFont = false;
            this.xrTableCell17.StylePriority.UseForeColor = false;
            this.xrTableCell17.StylePriority.UseTextAlignment = false;
            this.xrTableCell17.Text = "Parameters";
            this.xrTableCell17.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell17.Weight = 0.39460175719314629D;
            // 
            // xrTableCell18
            // 
            this.xrTableCell18.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell18.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell18.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell18.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell18.Multiline = true;
            this.xrTableCell18.Name = "xrTableCell18";
            this.xrTableCell18.StylePriority.UseBackColor = false;
            this.xrTableCell18.StylePriority.UseBorderColor = false;
            this.xrTableCell18.StylePriority.UseBorders = false;
            this.xrTableCell18.StylePriority.UseFont = false;
            this.xrTableCell18.StylePriority.UseForeColor = false;
            this.xrTableCell18.StylePriority.UseTextAlignment = false;
            this.xrTableCell18.Text = "Initial";
            this.xrTableCell18.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell18.Weight = 0.21841648739371156D;
            // 
            // xrTableCell20
            // 
            this.xrTableCell20.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell20.Borders = DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
            this.xrTableCell20.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell20.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell20.Multiline = true;
            this.xrTableCell20.Name = "xrTableCell20";
            this.xrTableCell20.StylePriority.UseBackColor = false;
            this.xrTableCell20.StylePriority.UseBorderColor = false;
            this.xrTableCell20.StylePriority.UseBorders = false;
            this.xrTableCell20.StylePriority.UseFont = false;
            this.xrTableCell20.StylePriority.UseForeColor = false;
            this.xrTableCell20.StylePriority.UseTextAlignment = false;
            this.xrTableCell20.Text = "Final";
            this.xrTableCell20.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell20.Weight = 0.2008928577373017D;
            // 
            // xrTableRow6
            // 
            this.xrTableRow6.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblStaticPressureField,
            this.lblStaticPressureModel1,
            this.lblStaticPressureField1,
            this.lblStaticPressureModel2,
            this.lblStaticPressureField2,
            this.xrTableCell19,
            this.xrTableCell21,
            this.xrTableCell22});
            this.xrTableRow6.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow6.Name = "xrTableRow6";
            this.xrTableRow6.StylePriority.UseFont = false;
            this.xrTableRow6.Weight = 0.41666778564453129D;
            // 
            // lblStaticPressureField
            // 
            this.lblStaticPressureField.BorderColor = System.Drawing.Color.Gray;
            this.lblStaticPressureField.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblStaticPressureField.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblStaticPressureField.ForeColor = System.Drawing.Color.Gray;
            this.lblStaticPressureField.Multiline = true;
            this.lblStaticPressureField.Name = "lblStaticPressureField";
            this.lblStaticPressureField.StylePriority.UseBackColor = false;
            this.lblStaticPressureField.StylePriority.UseBorderColor = false;
            this.lblStaticPressureField.StylePriority.UseBorders = false;
            this.lblStaticPressureField.StylePriority.UseFont = false;
            this.lblStaticPressureField.StylePriority.UseForeColor = false;
            this.lblStaticPressureField.StylePriority.UseTextAlignment = false;
            this.lblStaticPressureField.Text = "Statics Pressure";
            this.lblStaticPressureField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblStaticPressureField.Weight = 0.816239680828937D;
            // 
            // lblStaticPressureModel1
            // 
            this.lblStaticPressureModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblStaticPressureModel1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblStaticPressureModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblStaticPressureModel1.ForeColor = System.Drawing.Color.Black;
            this.lblStaticPressureModel1.Multiline = true;
            this.lblStaticPressureModel1.Name = "lblStaticPressureModel1";
            this.lblStaticPressureModel1.StylePriority.UseBackColor = false;
            this.lblStaticPressureModel1.StylePriority.UseBorderColor = false;
            this.lblStaticPressureModel1.StylePriority.UseBorders = false;
            this.lblStaticPressureModel1.StylePriority.UseFont = false;
            this.lblStaticPressureModel1.StylePriority.UseForeColor = false;
            this.lblStaticPressureModel1.StylePriority.UseTextAlignment = false;
            this.lblStaticPressureModel1.Text = "lblStaticPressureModel1";
            this.lblStaticPressureModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblStaticPressureModel1.Weight = 0.45569184895634835D;
            // 
            // lblStaticPressureField1
            // 
            this.lblStaticPressureField1.BackColor = System.Drawing.Color.White;
            this.lblStaticPressureField1.BorderColor = System.Drawing.Color.Gray;
            this.lblStaticPressureField1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblStaticPressureField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblStaticPressureField1.ForeColor = System.Drawing.Color.Black;
            this.lblStaticPressureField1.Multiline = true;
            this.lblStaticPressureField1.Name = "lblStaticPressureField1";
            this.lblStaticPressureField1.StylePriority.UseBackColor = false;
            this.lblStaticPressureField1.StylePriority.UseBorderColor = false;
            this.lblStaticPressureField1.StylePriority.UseBorders = false;
            this.lblStaticPressureField1.StylePriority.UseFont = false;
            this.lblStaticPressureField1.StylePriority.UseForeColor = false;
            this.lblStaticPressureField1.StylePriority.UseTextAlignment = false;
            this.lblStaticPressureField1.Text = "lblStaticPressureField1";
            this.lblStaticPressureField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblStaticPressureField1.Weight = 0.36054736851430374D;
            // 
            // lblStaticPressureModel2
            // 
            this.lblStaticPressureModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblStaticPressureModel2.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblStaticPressureModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblStaticPressureModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblStaticPressureModel2.Multiline = true;
            this.lblStaticPressureModel2.Name = "lblStaticPressureModel2";
            this.lblStaticPressureModel2.StylePriority.UseBackColor = false;
            this.lblStaticPressureModel2.StylePriority.UseBorderColor = false;
            this.lblStaticPressureModel2.StylePriority.UseBorders = false;
            this.lblStaticPressureModel2.StylePriority.UseFont = false;
            this.lblStaticPressureModel2.StylePriority.UseForeColor = false;
            this.lblStaticPressureModel2.StylePriority.UseTextAlignment = false;
            this.lblStaticPressureModel2.Text = "lblStaticPressureModel2";
            this.lblStaticPressureModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblStaticPressureModel2.Weight = 0.37494483965572314D;
            // 
            // lblStaticPressureField2
            // 
            this.lblStaticPressureField2.BackColor = System.Drawing.Color.White;
            this.lblStaticPressureField2.BorderColor = System.Drawing.Color.Gray;
            this.lblStaticPressureField2.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblStaticPressureField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblStaticPressureField2.ForeColor = System.Drawing.Color.Gray;
            this.lblStaticPressureField2.Multiline = true;
            this.lblStaticPressureField2.Name = "lblStaticPressureField2";
            this.lblStaticPressureField2.StylePriority.UseBackColor = false;
            this.lblStaticPressureField2.StylePriority.UseBorderColor = false;
            this.lblStaticPressureField2.StylePriority.UseBorders = false;
            this.lblStaticPressureField2.StylePriority.UseFont = false;
            this.lblStaticPressureField2.StylePriority.UseForeColor = false;
            this.lblStaticPressureField2.StylePriority.UseTextAlignment = false;
            this.lblStaticPressureField2.Text = "lblStaticPressureField2";
            this.lblStaticPressureField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblStaticPressureField2.Weight = 0.37960735373273313D;
            // 
            // xrTableCell19
            // 
            this.xrTableCell19.BackColor = System.Drawing.Color.White;
            this.xrTableCell19.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell19.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell19.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell19.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell19.Multiline = true;
            this.xrTableCell19.Name = "xrTableCell19";
            this.xrTableCell19.StylePriority.UseBackColor = false;
            this.xrTableCell19.StylePriority.UseBorderColor = false;
            this.xrTableCell19.StylePriority.UseBorders = false;
            this.xrTableCell19.StylePriority.UseFont = false;
            this.xrTableCell19.StylePriority.UseForeColor = false;
            this.xrTableCell19.StylePriority.UseTextAlignment = false;
            this.xrTableCell19.Text = "Color";
            this.xrTableCell19.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell19.Weight = 0.39460177773068542D;
            // 
            // xrTableCell21
            // 
            this.xrTableCell21.BackColor = System.Drawing.Color.White;
            this.xrTableCell21.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell21.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell21.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell21.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell21.Multiline = true;
            this.xrTableCell21.Name = "xrTableCell21";
            this.xrTableCell21.StylePriority.UseBackColor = false;
            this.xrTableCell21.StylePriority.UseBorderColor = false;
            this.xrTableCell21.StylePriority.UseBorders = false;
            this.xrTableCell21.StylePriority.UseFont = false;
            this.xrTableCell21.StylePriority.UseForeColor = false;
            this.xrTableCell21.StylePriority.UseTextAlignment = false;
            this.xrTableCell21.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell21.Weight = 0.21841637610947828D;
            // 
            // xrTableCell22
            // 
            this.xrTableCell22.BackColor = System.Drawing.Color.White;
            this.xrTableCell22.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell22.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell22.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell22.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell22.Multiline = true;
            this.xrTableCell22.Name = "xrTableCell22";
            this.xrTableCell22.StylePriority.UseBackColor = false;
            this.xrTableCell22.StylePriority.UseBorderColor = false;
            this.xrTableCell22.StylePriority.UseBorders = false;
            this.xrTableCell22.StylePriority.UseFont = false;
            this.xrTableCell22.StylePriority.UseForeColor = false;
            this.xrTableCell22.StylePriority.UseTextAlignment = false;
            this.xrTableCell22.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell22.Weight = 0.2008927958904567D;
            // 
            // xrTableRow7
            // 
            this.xrTableRow7.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblResPressureField,
            this.lblResPressureModel1,
            this.lblResPressureField1,
            this.lblResPressureModel2,
            this.lblResPressureField2,
            this.xrTableCell25,
            this.xrTableCell23,
            this.xrTableCell24});
            this.xrTableRow7.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow7.Name = "xrTableRow7";
            this.xrTableRow7.StylePriority.UseFont = false;
            this.xrTableRow7.Weight = 0.41666778564453129D;
            // 
            // lblResPressureField
            // 
            this.lblResPressureField.BorderColor = System.Drawing.Color.Gray;
            this.lblResPressureField.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblResPressureField.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblResPressureField.ForeColor = System.Drawing.Color.Gray;
            this.lblResPressureField.Multiline = true;
            this.lblResPressureField.Name = "lblResPressureField";
            this.lblResPressureField.StylePriority.UseBackColor = false;
            this.lblResPressureField.StylePriority.UseBorderColor = false;
            this.lblResPressureField.StylePriority.UseBorders = false;
            this.lblResPressureField.StylePriority.UseFont = false;
            this.lblResPressureField.StylePriority.UseForeColor = false;
            this.lblResPressureField.StylePriority.UseTextAlignment = false;
            this.lblResPressureField.Text = "Res. Pressure";
            this.lblResPressureField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblResPressureField.Weight = 0.816239680828937D;
            // 
            // lblResPressureModel1
            // 
            this.lblResPressureModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblResPressureModel1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblResPressureModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblResPressureModel1.ForeColor = System.Drawing.Color.Black;
            this.lblResPressureModel1.Multiline = true;
            this.lblResPressureModel1.Name = "lblResPressureModel1";
            this.lblResPressureModel1.StylePriority.UseBackColor = false;
            this.lblResPressureModel1.StylePriority.UseBorderColor = false;
            this.lblResPressureModel1.StylePriority.UseBorders = false;
            this.lblResPressureModel1.StylePriority.UseFont = false;
            this.lblResPressureModel1.StylePriority.UseForeColor = false;
            this.lblResPressureModel1.StylePriority.UseTextAlignment = false;
            this.lblResPressureModel1.Text = "lblResPressureModel1";
            this.lblResPressureModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblResPressureModel1.Weight = 0.45569184895634829D;
            // 
            // lblResPressureField1
            // 
            this.lblResPressureField1.BackColor = System.Drawing.Color.White;
            this.lblResPressureField1.BorderColor = System.Drawing.Color.Gray;
            this.lblResPressureField1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblResPressureField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblResPressureField1.ForeColor = System.Drawing.Color.Black;
            this.lblResPressureField1.Multiline = true;
            this.lblResPressureField1.Name = "lblResPressureField1";
            this.lblResPressureField1.StylePriority.UseBackColor = false;
            this.lblResPressureField1.StylePriority.UseBorderColor = false;
            this.lblResPressureField1.StylePriority.UseBorders = false;
            this.lblResPressureField1.StylePriority.UseFont = false;
            this.lblResPressureField1.StylePriority.UseForeColor = false;
            this.lblResPressureField1.StylePriority.UseTextAlignment = false;
            this.lblResPressureField1.Text = "lblResPressureField1";
            this.lblResPressureField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblResPressureField1.Weight = 0.36054736851430374D;
            // 
            // lblResPressureModel2
            // 
            this.lblResPressureModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblResPressureModel2.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblResPressureModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblResPressureModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblResPressureModel2.Multiline = true;
            this.lblResPressureModel2.Name = "lblResPressureModel2";
            this.lblResPressureModel2.StylePriority.UseBackColor = false;
            this.lblResPressureModel2.StylePriority.UseBorderColor = false;
            this.lblResPressureModel2.StylePriority.UseBorders = false;
            this.lblResPressureModel2.StylePriority.UseFont = false;
            this.lblResPressureModel2.StylePriority.UseForeColor = false;
            this.lblResPressureModel2.StylePriority.UseTextAlignment = false;
            this.lblResPressureModel2.Text = "lblResPressureModel2";
            this.lblResPressureModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblResPressureModel2.Weight = 0.37494483062452005D;
            // 
            // lblResPressureField2
            // 
            this.lblResPressureField2.BackColor = System.Drawing.Color.White;
            this.lblResPressureField2.BorderColor = System.Drawing.Color.Gray;
            this.lblResPressureField2.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblResPressureField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblResPressureField2.ForeColor = System.Drawing.Color.Gray;
            this.lblResPressureField2.Multiline = true;
            this.lblResPressureField2.Name = "lblResPressureField2";
            this.lblResPressureField2.StylePriority.UseBackColor = false;
            this.lblResPressureField2.StylePriority.UseBorderColor = false;
            this.lblResPressureField2.StylePriority.UseBorders = false;
            this.lblResPressureField2.StylePriority.UseFont = false;
            this.lblResPressureField2.StylePriority.UseForeColor = false;
            this.lblResPressureField2.StylePriority.UseTextAlignment = false;
            this.lblResPressureField2.Text = "lblResPressureField2";
            this.lblResPressureField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblResPressureField2.Weight = 0.37960697790183484D;
            // 
            // xrTableCell25
            // 
            this.xrTableCell25.BackColor = System.Drawing.Color.White;
            this.xrTableCell25.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell25.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell25.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell25.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell25.Multiline = true;
            this.xrTableCell25.Name = "xrTableCell25";
            this.xrTableCell25.StylePriority.UseBackColor = false;
            this.xrTableCell25.StylePriority.UseBorderColor = false;
            this.xrTableCell25.StylePriority.UseBorders = false;
            this.xrTableCell25.StylePriority.UseFont = false;
            this.xrTableCell25.StylePriority.UseForeColor = false;
            this.xrTableCell25.StylePriority.UseTextAlignment = false;
            this.xrTableCell25.Text = "Disinfect. Res.";
            this.xrTableCell25.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell25.Weight = 0.39460205763039535D;
            // 
            // xrTableCell23
            // 
            this.xrTableCell23.BackColor = System.Drawing.Color.White;
            this.xrTableCell23.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell23.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell23.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell23.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell23.Multiline = true;
            this.xrTableCell23.Name = "xrTableCell23";
            this.xrTableCell23.StylePriority.UseBackColor = false;
            this.xrTableCell23.StylePriority.UseBorderColor = false;
            this.xrTableCell23.StylePriority.UseBorders = false;
            this.xrTableCell23.StylePriority.UseFont = false;
            this.xrTableCell23.StylePriority.UseForeColor = false;
            this.xrTableCell23.StylePriority.UseTextAlignment = false;
            this.xrTableCell23.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell23.Weight = 0.21841608503787831D;
            // 
            // xrTableCell24
            // 
            this.xrTableCell24.BackColor = System.Drawing.Color.White;
            this.xrTableCell24.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell24.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell24.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell24.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell24.Multiline = true;
            this.xrTableCell24.Name = "xrTableCell24";
            this.xrTableCell24.StylePriority.UseBackColor = false;
            this.xrTableCell24.StylePriority.UseBorderColor = false;
            this.xrTableCell24.StylePriority.UseBorders = false;
            this.xrTableCell24.StylePriority.UseFont = false;
            this.xrTableCell24.StylePriority.UseForeColor = false;
            this.xrTableCell24.StylePriority.UseTextAlignment = false;
            this.xrTableCell24.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell24.Weight = 0.200893191924448D;
            // 
            // xrTableRow8
            // 
            this.xrTableRow8.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblFlowField,
            this.lblFlowModel1,
            this.lblFlowField1,
            this.lblFlowModel2,
            this.lblFlowField2,
            this.xrTableCell31,
            this.xrTableCell32,
            this.xrTableCell33});
            this.xrTableRow8.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow8.Name = "xrTableRow8";
            this.xrTableRow8.StylePriority.UseFont = false;
            this.xrTableRow8.Weight = 0.41666778564453129D;
            // 
            // lblFlowField
            // 
            this.lblFlowField.BorderColor = System.Drawing.Color.Gray;
            this.lblFlowField.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblFlowField.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblFlowField.ForeColor = System.Drawing.Color.Gray;
            this.lblFlowField.Multiline = true;
            this.lblFlowField.Name = "lblFlowField";
            this.lblFlowField.StylePriority.UseBackColor = false;
            this.lblFlowField.StylePriority.UseBorderColor = false;
            this.lblFlowField.StylePriority.UseBorders = false;
            this.lblFlowField.StylePriority.UseFont = false;
            this.lblFlowField.StylePriority.UseForeColor = false;
            this.lblFlowField.StylePriority.UseTextAlignment = false;
            this.lblFlowField.Text = "Flow";
            this.lblFlowField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblFlowField.Weight = 0.8162398907537197D;
            // 
            // lblFlowModel1
            // 
            this.lblFlowModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblFlowModel1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblFlowModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblFlowModel1.ForeColor = System.Drawing.Color.Black;
            this.lblFlowModel1.Multiline = true;
            this.lblFlowModel1.Name = "lblFlowModel1";
            this.lblFlowModel1.StylePriority.UseBackColor = false;
            this.lblFlowModel1.StylePriority.UseBorderColor = false;
            this.lblFlowModel1.StylePriority.UseBorders = false;
            this.lblFlowModel1.StylePriority.UseFont = false;
            this.lblFlowModel1.StylePriority.UseForeColor = false;
            this.lblFlowModel1.StylePriority.UseTextAlignment = false;
            this.lblFlowModel1.Text = "lblFlowModel1";
            this.lblFlowModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblFlowModel1.Weight = 0.45569184895634835D;
            // 
            // lblFlowField1
            // 
            this.lblFlowField1.BackColor = System.Drawing.Color.White;
            this.lblFlowField1.BorderColor = System.Drawing.Color.Gray;
            this.lblFlowField1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblFlowField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblFlowField1.ForeColor = System.Drawing.Color.Black;
            this.lblFlowField1.Multiline = true;
            this.lblFlowField1.Name = "lblFlowField1";
            this.lblFlowField1.StylePriority.UseBackColor = false;
            this.lblFlowField1.StylePriority.UseBorderColor = false;
            this.lblFlowField1.StylePriority.UseBorders = false;
            this.lblFlowField1.StylePriority.UseFont = false;
            this.lblFlowField1.StylePriority.UseForeColor = false;
            this.lblFlowField1.StylePriority.UseTextAlignment = false;
            this.lblFlowField1.Text = "lblFlowField1";
            this.lblFlowField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblFlowField1.Weight = 0.36054722495196734D;
            // 
            // lblFlowModel2
            // 
            this.lblFlowModel2.BorderColor = System.Drawing.Color.Gray;
            this.lblFlowModel2.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblFlowModel2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblFlowModel2.ForeColor = System.Drawing.Color.Gray;
            this.lblFlowModel2.Multiline = true;
            this.lblFlowModel2.Name = "lblFlowModel2";
            this.lblFlowModel2.StylePriority.UseBackColor = false;
            this.lblFlowModel2.StylePriority.UseBorderColor = false;
            this.lblFlowModel2.StylePriority.UseBorders = false;
            this.lblFlowModel2.StylePriority.UseFont = false;
            this.lblFlowModel2.StylePriority.UseForeColor = false;
            this.lblFlowModel2.StylePriority.UseTextAlignment = false;
            this.lblFlowModel2.Text = "lblFlowModel2";
            this.lblFlowModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblFlowModel2.Weight = 0.3749447015121087D;
            // 
            // lblFlowField2
            // 
            this.lblFlowField2.BackColor = System.Drawing.Color.White;
            this.lblFlowField2.BorderColor = System.Drawing.Color.Gray;
            this.lblFlowField2.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblFlowField2.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblFlowField2.ForeColor = System.Drawing.Color.Gray;
            this.lblFlowField2.Multiline = true;
            this.lblFlowField2.Name = "lblFlowField2";
            this.lblFlowField2.StylePriority.UseBackColor = false;
            this.lblFlowField2.StylePriority.UseBorderColor = false;
            this.lblFlowField2.StylePriority.UseBorders = false;
            this.lblFlowField2.StylePriority.UseFont = false;
            this.lblFlowField2.StylePriority.UseForeColor = false;
            this.lblFlowField2.StylePriority.UseTextAlignment = false;
            this.lblFlowField2.Text = "lblFlowField2";
            this.lblFlowField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblFlowField2.Weight = 0.37960725057658246D;
            // 
            // xrTableCell31
            // 
            this.xrTableCell31.BackColor = System.Drawing.Color.White;
            this.xrTableCell31.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell31.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell31.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell31.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell31.Multiline = true;
            this.xrTableCell31.Name = "xrTableCell31";
            this.xrTableCell31.StylePriority.UseBackColor = false;
            this.xrTableCell31.StylePriority.UseBorderColor = false;
            this.xrTableCell31.StylePriority.UseBorders = false;
            this.xrTableCell31.StylePriority.UseFont = false;
            this.xrTableCell31.StylePriority.UseForeColor = false;
            this.xrTableCell31.StylePriority.UseTextAlignment = false;
            this.xrTableCell31.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell31.Weight = 0.3946017632807606D;
            // 
            // xrTableCell32
            // 
            this.xrTableCell32.BackColor = System.Drawing.Color.White;
            this.xrTableCell32.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell32.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell32.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell32.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell32.Multiline = true;
            this.xrTableCell32.Name = "xrTableCell32";
            this.xrTableCell32.StylePriority.UseBackColor = false;
            this.xrTableCell32.StylePriority.UseBorderColor = false;
            this.xrTableCell32.StylePriority.UseBorders = false;
            this.xrTableCell32.StylePriority.UseFont = false;
            this.xrTableCell32.StylePriority.UseForeColor = false;
            this.xrTableCell32.StylePriority.UseTextAlignment = false;
            this.xrTableCell32.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell32.Weight = 0.21841609340018864D;
            // 
            // xrTableCell33
            // 
            this.xrTableCell33.BackColor = System.Drawing.Color.White;
            this.xrTableCell33.BorderColor = System.Drawing.Color.Gray;
            this.xrTableCell33.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.xrTableCell33.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.xrTableCell33.ForeColor = System.Drawing.Color.Gray;
            this.xrTableCell33.Multiline = true;
            this.xrTableCell33.Name = "xrTableCell33";
            this.xrTableCell33.StylePriority.UseBackColor = false;
            this.xrTableCell33.StylePriority.UseBorderColor = false;
            this.xrTableCell33.StylePriority.UseBorders = false;
            this.xrTableCell33.StylePriority.UseFont = false;
            this.xrTableCell33.StylePriority.UseForeColor = false;
            this.xrTableCell33.StylePriority.UseTextAlignment = false;
            this.xrTableCell33.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell33.Weight = 0.20089326798698992D;
            // 
            // xrTableRow9
            // 
            this.xrTableRow9.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblAvailableFlowField,
            this.lblAvailableFlowModel1,
            this.lblAvailableFlowField1,
            this.lblAvailableFlowModel2,
            this.lblAvailableFlowField2,
            this.xrTableCell35,
            this.xrTableCell36,
            this.xrTableCell37});
            this.xrTableRow9.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.xrTableRow9.ForeColor = System.Drawing.Color.Black;
            this.xrTableRow9.Name = "xrTableRow9";
            this.xrTableRow9.StylePriority.UseFont = false;
            this.xrTableRow9.StylePriority.UseForeColor = false;
            this.xrTableRow9.Weight = 0.41666778564453129D;
            // 
            // lblAvailableFlowField
            // 
            this.lblAvailableFlowField.BorderColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowField.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblAvailableFlowField.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblAvailableFlowField.ForeColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowField.Multiline = true;
            this.lblAvailableFlowField.Name = "lblAvailableFlowField";
            this.lblAvailableFlowField.StylePriority.UseBackColor = false;
            this.lblAvailableFlowField.StylePriority.UseBorderColor = false;
            this.lblAvailableFlowField.StylePriority.UseBorders = false;
            this.lblAvailableFlowField.StylePriority.UseFont = false;
            this.lblAvailableFlowField.StylePriority.UseForeColor = false;
            this.lblAvailableFlowField.StylePriority.UseTextAlignment = false;
            this.lblAvailableFlowField.Text = "Available Flow";
            this.lblAvailableFlowField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblAvailableFlowField.Weight = 0.81623989075371959D;
            // 
            // lblAvailableFlowModel1
            // 
            this.lblAvailableFlowModel1.BorderColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowModel1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblAvailableFlowModel1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblAvailableFlowModel1.ForeColor = System.Drawing.Color.Black;
            this.lblAvailableFlowModel1.Multiline = true;
            this.lblAvailableFlowModel1.Name = "lblAvailableFlowModel1";
            this.lblAvailableFlowModel1.StylePriority.UseBackColor = false;
            this.lblAvailableFlowModel1.StylePriority.UseBorderColor = false;
            this.lblAvailableFlowModel1.StylePriority.UseBorders = false;
            this.lblAvailableFlowModel1.StylePriority.UseFont = false;
            this.lblAvailableFlowModel1.StylePriority.UseForeColor = false;
            this.lblAvailableFlowModel1.StylePriority.UseTextAlignment = false;
            this.lblAvailableFlowModel1.Text = "lblAvailableFlowModel1";
            this.lblAvailableFlowModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblAvailableFlowModel1.Weight = 0.45569198890620338D;
            // 
            // lblAvailableFlowField1
            // 
            this.lblAvailableFlowField1.BackColor = System.Drawing.Color.White;
            this.lblAvailableFlowField1.BorderColor = System.Drawing.Color.Gray;
            this.lblAvailableFlowField1.Borders = DevExpress.XtraPrinting.BorderSide.All;
            this.lblAvailableFlowField1.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblAvailableFlowField1.ForeColor = System.Drawing.Color.Black;
            this.lblAvailableFlowField1.Multiline = true;
        }
        #endregion
    }
}
