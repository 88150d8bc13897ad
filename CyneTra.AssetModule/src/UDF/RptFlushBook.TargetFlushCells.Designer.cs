using System.Drawing;

namespace CyneTra.AssetModule.UDF
{

    public partial class RptFlushBook : DevExpress.XtraReports.UI.XtraReport
    {
        private void InitializeComponentPart4()
        {
            this.lblReqFlushVolField2.StylePriority.UseForeColor = false;
            this.lblReqFlushVolField2.StylePriority.UseTextAlignment = false;
            this.lblReqFlushVolField2.Text = "lblReqFlushVolField2";
            this.lblReqFlushVolField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblReqFlushVolField2.Weight = 0.37960665682488476D;
            // 
            // xrTableCell53
            // 
            this.xrTableCell53.BackColor = Color.White;
            this.xrTableCell53.BorderColor = Color.Gray;
            this.xrTableCell53.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell53.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell53.ForeColor = Color.Gray;
            this.xrTableCell53.Multiline = true;
            this.xrTableCell53.Name = "xrTableCell53";
            this.xrTableCell53.StylePriority.UseBackColor = false;
            this.xrTableCell53.StylePriority.UseBorderColor = false;
            this.xrTableCell53.StylePriority.UseBorders = false;
            this.xrTableCell53.StylePriority.UseFont = false;
            this.xrTableCell53.StylePriority.UseForeColor = false;
            this.xrTableCell53.StylePriority.UseTextAlignment = false;
            this.xrTableCell53.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell53.Weight = 0.3946017056855324D;
            // 
            // xrTableCell54
            // 
            this.xrTableCell54.BackColor = Color.White;
            this.xrTableCell54.BorderColor = Color.Gray;
            this.xrTableCell54.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell54.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell54.ForeColor = Color.Gray;
            this.xrTableCell54.Multiline = true;
            this.xrTableCell54.Name = "xrTableCell54";
            this.xrTableCell54.StylePriority.UseBackColor = false;
            this.xrTableCell54.StylePriority.UseBorderColor = false;
            this.xrTableCell54.StylePriority.UseBorders = false;
            this.xrTableCell54.StylePriority.UseFont = false;
            this.xrTableCell54.StylePriority.UseForeColor = false;
            this.xrTableCell54.StylePriority.UseTextAlignment = false;
            this.xrTableCell54.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell54.Weight = 0.21841663051052132D;
            // 
            // xrTableCell55
            // 
            this.xrTableCell55.BackColor = Color.White;
            this.xrTableCell55.BorderColor = Color.Gray;
            this.xrTableCell55.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell55.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell55.ForeColor = Color.Gray;
            this.xrTableCell55.Multiline = true;
            this.xrTableCell55.Name = "xrTableCell55";
            this.xrTableCell55.StylePriority.UseBackColor = false;
            this.xrTableCell55.StylePriority.UseBorderColor = false;
            this.xrTableCell55.StylePriority.UseBorders = false;
            this.xrTableCell55.StylePriority.UseFont = false;
            this.xrTableCell55.StylePriority.UseForeColor = false;
            this.xrTableCell55.StylePriority.UseTextAlignment = false;
            this.xrTableCell55.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell55.Weight = 0.200892552848324D;
            // 
            // TopMargin
            // 
            this.TopMargin.HeightF = 34F;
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
            this.PageFooter.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.picLogo});
            this.PageFooter.HeightF = 50.78613F;
            this.PageFooter.Name = "PageFooter";
            // 
            // picLogo
            // 
            this.picLogo.LocationFloat = new DevExpress.Utils.PointFloat(0.0001271566F, 0F);
            this.picLogo.Name = "picLogo";
            this.picLogo.SizeF = new System.Drawing.SizeF(177.9898F, 47.00002F);
            this.picLogo.Sizing = DevExpress.XtraPrinting.ImageSizeMode.ZoomImage;
            // 
            // xrTableRow22
            // 
            this.xrTableRow22.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblTargetFlushFlowField,
            this.lblTargetFlushFlowModel1,
            this.lblTargetFlushFlowField1,
            this.lblTargetFlushFlowModel2,
            this.lblTargetFlushFlowField2,
            this.xrTableCell44,
            this.xrTableCell48,
            this.xrTableCell52});
            this.xrTableRow22.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            this.xrTableRow22.ForeColor = Color.Black;
            this.xrTableRow22.Name = "xrTableRow22";
            this.xrTableRow22.StylePriority.UseFont = false;
            this.xrTableRow22.StylePriority.UseForeColor = false;
            this.xrTableRow22.Weight = 0.41666778564453133D;
            // 
            // lblTargetFlushFlowField
            // 
            this.lblTargetFlushFlowField.BorderColor = Color.Gray;
            this.lblTargetFlushFlowField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushFlowField.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushFlowField.ForeColor = Color.Gray;
            this.lblTargetFlushFlowField.Multiline = true;
            this.lblTargetFlushFlowField.Name = "lblTargetFlushFlowField";
            this.lblTargetFlushFlowField.StylePriority.UseBackColor = false;
            this.lblTargetFlushFlowField.StylePriority.UseBorderColor = false;
            this.lblTargetFlushFlowField.StylePriority.UseBorders = false;
            this.lblTargetFlushFlowField.StylePriority.UseFont = false;
            this.lblTargetFlushFlowField.StylePriority.UseForeColor = false;
            this.lblTargetFlushFlowField.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushFlowField.Text = "Target Flush Flow";
            this.lblTargetFlushFlowField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushFlowField.Weight = 0.8162392489263107D;
            // 
            // lblTargetFlushFlowModel1
            // 
            this.lblTargetFlushFlowModel1.BorderColor = Color.Gray;
            this.lblTargetFlushFlowModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushFlowModel1.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushFlowModel1.ForeColor = Color.Black;
            this.lblTargetFlushFlowModel1.Multiline = true;
            this.lblTargetFlushFlowModel1.Name = "lblTargetFlushFlowModel1";
            this.lblTargetFlushFlowModel1.StylePriority.UseBackColor = false;
            this.lblTargetFlushFlowModel1.StylePriority.UseBorderColor = false;
            this.lblTargetFlushFlowModel1.StylePriority.UseBorders = false;
            this.lblTargetFlushFlowModel1.StylePriority.UseFont = false;
            this.lblTargetFlushFlowModel1.StylePriority.UseForeColor = false;
            this.lblTargetFlushFlowModel1.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushFlowModel1.Text = "lblTargetFlushFlowModel1";
            this.lblTargetFlushFlowModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushFlowModel1.Weight = 0.4556924257339745D;
            // 
            // lblTargetFlushFlowField1
            // 
            this.lblTargetFlushFlowField1.BackColor = Color.White;
            this.lblTargetFlushFlowField1.BorderColor = Color.Gray;
            this.lblTargetFlushFlowField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushFlowField1.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushFlowField1.ForeColor = Color.Black;
            this.lblTargetFlushFlowField1.Multiline = true;
            this.lblTargetFlushFlowField1.Name = "lblTargetFlushFlowField1";
            this.lblTargetFlushFlowField1.StylePriority.UseBackColor = false;
            this.lblTargetFlushFlowField1.StylePriority.UseBorderColor = false;
            this.lblTargetFlushFlowField1.StylePriority.UseBorders = false;
            this.lblTargetFlushFlowField1.StylePriority.UseFont = false;
            this.lblTargetFlushFlowField1.StylePriority.UseForeColor = false;
            this.lblTargetFlushFlowField1.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushFlowField1.Text = "lblTargetFlushFlowField1";
            this.lblTargetFlushFlowField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushFlowField1.Weight = 0.3605468909103601D;
            // 
            // lblTargetFlushFlowModel2
            // 
            this.lblTargetFlushFlowModel2.BorderColor = Color.Gray;
            this.lblTargetFlushFlowModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushFlowModel2.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushFlowModel2.ForeColor = Color.Gray;
            this.lblTargetFlushFlowModel2.Multiline = true;
            this.lblTargetFlushFlowModel2.Name = "lblTargetFlushFlowModel2";
            this.lblTargetFlushFlowModel2.StylePriority.UseBackColor = false;
            this.lblTargetFlushFlowModel2.StylePriority.UseBorderColor = false;
            this.lblTargetFlushFlowModel2.StylePriority.UseBorders = false;
            this.lblTargetFlushFlowModel2.StylePriority.UseFont = false;
            this.lblTargetFlushFlowModel2.StylePriority.UseForeColor = false;
            this.lblTargetFlushFlowModel2.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushFlowModel2.Text = "lblTargetFlushFlowModel2";
            this.lblTargetFlushFlowModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushFlowModel2.Weight = 0.37494549646791137D;
            // 
            // lblTargetFlushFlowField2
            // 
            this.lblTargetFlushFlowField2.BackColor = Color.White;
            this.lblTargetFlushFlowField2.BorderColor = Color.Gray;
            this.lblTargetFlushFlowField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushFlowField2.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushFlowField2.ForeColor = Color.Gray;
            this.lblTargetFlushFlowField2.Multiline = true;
            this.lblTargetFlushFlowField2.Name = "lblTargetFlushFlowField2";
            this.lblTargetFlushFlowField2.StylePriority.UseBackColor = false;
            this.lblTargetFlushFlowField2.StylePriority.UseBorderColor = false;
            this.lblTargetFlushFlowField2.StylePriority.UseBorders = false;
            this.lblTargetFlushFlowField2.StylePriority.UseFont = false;
            this.lblTargetFlushFlowField2.StylePriority.UseForeColor = false;
            this.lblTargetFlushFlowField2.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushFlowField2.Text = "lblTargetFlushFlowField2";
            this.lblTargetFlushFlowField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushFlowField2.Weight = 0.37960665682488476D;
            // 
            // xrTableCell44
            // 
            this.xrTableCell44.BackColor = Color.White;
            this.xrTableCell44.BorderColor = Color.Gray;
            this.xrTableCell44.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell44.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell44.ForeColor = Color.Gray;
            this.xrTableCell44.Multiline = true;
            this.xrTableCell44.Name = "xrTableCell44";
            this.xrTableCell44.StylePriority.UseBackColor = false;
            this.xrTableCell44.StylePriority.UseBorderColor = false;
            this.xrTableCell44.StylePriority.UseBorders = false;
            this.xrTableCell44.StylePriority.UseFont = false;
            this.xrTableCell44.StylePriority.UseForeColor = false;
            this.xrTableCell44.StylePriority.UseTextAlignment = false;
            this.xrTableCell44.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell44.Weight = 0.3946017056855324D;
            // 
            // xrTableCell48
            // 
            this.xrTableCell48.BackColor = Color.White;
            this.xrTableCell48.BorderColor = Color.Gray;
            this.xrTableCell48.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell48.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell48.ForeColor = Color.Gray;
            this.xrTableCell48.Multiline = true;
            this.xrTableCell48.Name = "xrTableCell48";
            this.xrTableCell48.StylePriority.UseBackColor = false;
            this.xrTableCell48.StylePriority.UseBorderColor = false;
            this.xrTableCell48.StylePriority.UseBorders = false;
            this.xrTableCell48.StylePriority.UseFont = false;
            this.xrTableCell48.StylePriority.UseForeColor = false;
            this.xrTableCell48.StylePriority.UseTextAlignment = false;
            this.xrTableCell48.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell48.Weight = 0.21841663051052132D;
            // 
            // xrTableCell52
            // 
            this.xrTableCell52.BackColor = Color.White;
            this.xrTableCell52.BorderColor = Color.Gray;
            this.xrTableCell52.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell52.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell52.ForeColor = Color.Gray;
            this.xrTableCell52.Multiline = true;
            this.xrTableCell52.Name = "xrTableCell52";
            this.xrTableCell52.StylePriority.UseBackColor = false;
            this.xrTableCell52.StylePriority.UseBorderColor = false;
            this.xrTableCell52.StylePriority.UseBorders = false;
            this.xrTableCell52.StylePriority.UseFont = false;
            this.xrTableCell52.StylePriority.UseForeColor = false;
            this.xrTableCell52.StylePriority.UseTextAlignment = false;
            this.xrTableCell52.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell52.Weight = 0.200892552848324D;
            // 
            // xrTableRow23
            // 
            this.xrTableRow23.Cells.AddRange(new DevExpress.XtraReports.UI.XRTableCell[] {
            this.lblTargetFlushDurationField,
            this.lblTargetFlushDurationModel1,
            this.lblTargetFlushDurationField1,
            this.lblTargetFlushDurationModel2,
            this.lblTargetFlushDurationField2,
            this.xrTableCell56,
            this.xrTableCell57,
            this.xrTableCell58});
            this.xrTableRow23.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            this.xrTableRow23.ForeColor = Color.Black;
            this.xrTableRow23.Name = "xrTableRow23";
            this.xrTableRow23.StylePriority.UseFont = false;
            this.xrTableRow23.StylePriority.UseForeColor = false;
            this.xrTableRow23.Weight = 0.41666778564453133D;
            // 
            // lblTargetFlushDurationField
            // 
            this.lblTargetFlushDurationField.BorderColor = Color.Gray;
            this.lblTargetFlushDurationField.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushDurationField.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushDurationField.ForeColor = Color.Gray;
            this.lblTargetFlushDurationField.Multiline = true;
            this.lblTargetFlushDurationField.Name = "lblTargetFlushDurationField";
            this.lblTargetFlushDurationField.StylePriority.UseBackColor = false;
            this.lblTargetFlushDurationField.StylePriority.UseBorderColor = false;
            this.lblTargetFlushDurationField.StylePriority.UseBorders = false;
            this.lblTargetFlushDurationField.StylePriority.UseFont = false;
            this.lblTargetFlushDurationField.StylePriority.UseForeColor = false;
            this.lblTargetFlushDurationField.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushDurationField.Text = "Target Flush Duration";
            this.lblTargetFlushDurationField.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushDurationField.Weight = 0.8162392489263107D;
            // 
            // lblTargetFlushDurationModel1
            // 
            this.lblTargetFlushDurationModel1.BorderColor = Color.Gray;
            this.lblTargetFlushDurationModel1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushDurationModel1.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushDurationModel1.ForeColor = Color.Black;
            this.lblTargetFlushDurationModel1.Multiline = true;
            this.lblTargetFlushDurationModel1.Name = "lblTargetFlushDurationModel1";
            this.lblTargetFlushDurationModel1.StylePriority.UseBackColor = false;
            this.lblTargetFlushDurationModel1.StylePriority.UseBorderColor = false;
            this.lblTargetFlushDurationModel1.StylePriority.UseBorders = false;
            this.lblTargetFlushDurationModel1.StylePriority.UseFont = false;
            this.lblTargetFlushDurationModel1.StylePriority.UseForeColor = false;
            this.lblTargetFlushDurationModel1.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushDurationModel1.Text = "lblTargetFlushDurationModel1";
            this.lblTargetFlushDurationModel1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushDurationModel1.Weight = 0.4556924257339745D;
            // 
            // lblTargetFlushDurationField1
            // 
            this.lblTargetFlushDurationField1.BackColor = Color.White;
            this.lblTargetFlushDurationField1.BorderColor = Color.Gray;
            this.lblTargetFlushDurationField1.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushDurationField1.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushDurationField1.ForeColor = Color.Black;
            this.lblTargetFlushDurationField1.Multiline = true;
            this.lblTargetFlushDurationField1.Name = "lblTargetFlushDurationField1";
            this.lblTargetFlushDurationField1.StylePriority.UseBackColor = false;
            this.lblTargetFlushDurationField1.StylePriority.UseBorderColor = false;
            this.lblTargetFlushDurationField1.StylePriority.UseBorders = false;
            this.lblTargetFlushDurationField1.StylePriority.UseFont = false;
            this.lblTargetFlushDurationField1.StylePriority.UseForeColor = false;
            this.lblTargetFlushDurationField1.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushDurationField1.Text = "lblTargetFlushDurationField1";
            this.lblTargetFlushDurationField1.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushDurationField1.Weight = 0.3605468909103601D;
            // 
            // lblTargetFlushDurationModel2
            // 
            this.lblTargetFlushDurationModel2.BorderColor = Color.Gray;
            this.lblTargetFlushDurationModel2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushDurationModel2.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushDurationModel2.ForeColor = Color.Gray;
            this.lblTargetFlushDurationModel2.Multiline = true;
            this.lblTargetFlushDurationModel2.Name = "lblTargetFlushDurationModel2";
            this.lblTargetFlushDurationModel2.StylePriority.UseBackColor = false;
            this.lblTargetFlushDurationModel2.StylePriority.UseBorderColor = false;
            this.lblTargetFlushDurationModel2.StylePriority.UseBorders = false;
            this.lblTargetFlushDurationModel2.StylePriority.UseFont = false;
            this.lblTargetFlushDurationModel2.StylePriority.UseForeColor = false;
            this.lblTargetFlushDurationModel2.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushDurationModel2.Text = "lblTargetFlushDurationModel2";
            this.lblTargetFlushDurationModel2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushDurationModel2.Weight = 0.37494549646791137D;
            // 
            // lblTargetFlushDurationField2
            // 
            this.lblTargetFlushDurationField2.BackColor = Color.White;
            this.lblTargetFlushDurationField2.BorderColor = Color.Gray;
            this.lblTargetFlushDurationField2.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.lblTargetFlushDurationField2.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.lblTargetFlushDurationField2.ForeColor = Color.Gray;
            this.lblTargetFlushDurationField2.Multiline = true;
            this.lblTargetFlushDurationField2.Name = "lblTargetFlushDurationField2";
            this.lblTargetFlushDurationField2.StylePriority.UseBackColor = false;
            this.lblTargetFlushDurationField2.StylePriority.UseBorderColor = false;
            this.lblTargetFlushDurationField2.StylePriority.UseBorders = false;
            this.lblTargetFlushDurationField2.StylePriority.UseFont = false;
            this.lblTargetFlushDurationField2.StylePriority.UseForeColor = false;
            this.lblTargetFlushDurationField2.StylePriority.UseTextAlignment = false;
            this.lblTargetFlushDurationField2.Text = "lblTargetFlushDurationField2";
            this.lblTargetFlushDurationField2.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.lblTargetFlushDurationField2.Weight = 0.37960665682488476D;
            // 
            // xrTableCell56
            // 
            this.xrTableCell56.BackColor = Color.White;
            this.xrTableCell56.BorderColor = Color.Gray;
            this.xrTableCell56.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell56.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell56.ForeColor = Color.Gray;
            this.xrTableCell56.Multiline = true;
            this.xrTableCell56.Name = "xrTableCell56";
            this.xrTableCell56.StylePriority.UseBackColor = false;
            this.xrTableCell56.StylePriority.UseBorderColor = false;
            this.xrTableCell56.StylePriority.UseBorders = false;
            this.xrTableCell56.StylePriority.UseFont = false;
            this.xrTableCell56.StylePriority.UseForeColor = false;
            this.xrTableCell56.StylePriority.UseTextAlignment = false;
            this.xrTableCell56.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell56.Weight = 0.3946017056855324D;
            // 
            // xrTableCell57
            // 
            this.xrTableCell57.BackColor = Color.White;
            this.xrTableCell57.BorderColor = Color.Gray;
            this.xrTableCell57.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell57.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell57.ForeColor = Color.Gray;
            this.xrTableCell57.Multiline = true;
            this.xrTableCell57.Name = "xrTableCell57";
            this.xrTableCell57.StylePriority.UseBackColor = false;
            this.xrTableCell57.StylePriority.UseBorderColor = false;
            this.xrTableCell57.StylePriority.UseBorders = false;
            this.xrTableCell57.StylePriority.UseFont = false;
            this.xrTableCell57.StylePriority.UseForeColor = false;
            this.xrTableCell57.StylePriority.UseTextAlignment = false;
            this.xrTableCell57.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell57.Weight = 0.21841663051052132D;
            // 
            // xrTableCell58
            // 
            this.xrTableCell58.BackColor = Color.White;
            this.xrTableCell58.BorderColor = Color.Gray;
            this.xrTableCell58.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Bottom;
            this.xrTableCell58.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.xrTableCell58.ForeColor = Color.Gray;
            this.xrTableCell58.Multiline = true;
            this.xrTableCell58.Name = "xrTableCell58";
            this.xrTableCell58.StylePriority.UseBackColor = false;
            this.xrTableCell58.StylePriority.UseBorderColor = false;
            this.xrTableCell58.StylePriority.UseBorders = false;
            this.xrTableCell58.StylePriority.UseFont = false;
            this.xrTableCell58.StylePriority.UseForeColor = false;
            this.xrTableCell58.StylePriority.UseTextAlignment = false;
            this.xrTableCell58.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomCenter;
            this.xrTableCell58.Weight = 0.200892552848324D;
            // 
            // RptFlushBook
            // 
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.Detail,
            this.TopMargin,
            this.BottomMargin,
            this.PageFooter});

            this.Margins = new System.Drawing.Printing.Margins(91, 61, 34, 29);
            this.Version = "22.1";
            ((System.ComponentModel.ISupportInitialize)(this.xrTable3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.invoiceInfoTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xrTable1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();

        }
    }
}
