/*
 * Fills a DevExpress report with one block per record from a list of sequence-print records. The
 * constructor runs InitializeComponent, and then a caller runs Init, which returns false and does
 * nothing more if the list is null or empty. Otherwise Init sets the header and legend, which are
 * the logo, title, zone and four coloured symbol cells, from its arguments and the options object.
 * It then makes the list the report's DataSource and attaches expression bindings, so the detail
 * cells and the map picture take their values from the current record each time they print.
 * Dispose releases the designer component container before handing off to the base report.
 */
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.UDF;
using CyneTra.Application;
using System.Drawing;

namespace CyneTra.AssetModule.UDF
{
    public partial class RptFlushBook2 : DevExpress.XtraReports.UI.XtraReport
    {
        /// <summary>
        /// Once DataSource is set, the report prints this band once for each record in the list, so
        /// the cells bound in Init repeat for every sequence.
        /// </summary>
        private DevExpress.XtraReports.UI.DetailBand Detail;
        private DevExpress.XtraReports.UI.TopMarginBand TopMargin;
        private DevExpress.XtraReports.UI.BottomMarginBand BottomMargin;
        /// <summary>
        /// These fields have no initializers here, so they stay null until the constructor's
        /// InitializeComponent call assigns them; Init dereferences many of them and would throw if
        /// run on an instance where they were not set.
        /// </summary>
        private DevExpress.XtraReports.UI.XRTable invoiceInfoTable;
        private DevExpress.XtraReports.UI.XRTableRow invoiceInfoTableRow2;
        private DevExpress.XtraReports.UI.XRTableCell totalCaption2;
        private DevExpress.XtraReports.UI.XRTableCell accuracyCaption;
        private DevExpress.XtraReports.UI.XRTableRow invoiceInfoTableRow3;
        private DevExpress.XtraReports.UI.XRTableCell lblSequence;
        private DevExpress.XtraReports.UI.XRTableCell lblHydrants;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell1;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell2;
        private DevExpress.XtraReports.UI.XRTableCell lblZone;
        private DevExpress.XtraReports.UI.XRTableCell lblDateTime;
        /// <summary>
        /// Its ImageUrl is bound in Init to each record's Image field, so every detail block can
        /// show a different picture.
        /// </summary>
        private DevExpress.XtraReports.UI.XRPictureBox picMap;
        private DevExpress.XtraReports.UI.XRTable xrTable4;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow15;
        private DevExpress.XtraReports.UI.XRTableCell lblTitle;
        private DevExpress.XtraReports.UI.PageFooterBand PageFooter;
        private DevExpress.XtraReports.UI.XRPictureBox picLogo;
        private DevExpress.XtraReports.UI.XRTable xrTable2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow14;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell38;
        private DevExpress.XtraReports.UI.XRTable xrTable1;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow5;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell7;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell11;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell10;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell12;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell13;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow6;
        /// <summary>
        /// Each measurement row has five cells in a fixed order: Field, Model1, Field1, Model2 and
        /// Field2. Init binds each cell to the record field with the same suffix, so reordering
        /// cells here without changing the binding names would put values under the wrong columns.
        /// </summary>
        private DevExpress.XtraReports.UI.XRTableCell lblStaticPressureField;
        private DevExpress.XtraReports.UI.XRTableCell lblStaticPressureModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblStaticPressureField1;
        private DevExpress.XtraReports.UI.XRTableCell lblStaticPressureModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblStaticPressureField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow7;
        private DevExpress.XtraReports.UI.XRTableCell lblResPressureField;
        private DevExpress.XtraReports.UI.XRTableCell lblResPressureModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblResPressureField1;
        private DevExpress.XtraReports.UI.XRTableCell lblResPressureModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblResPressureField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow8;
        private DevExpress.XtraReports.UI.XRTableCell lblFlowField;
        private DevExpress.XtraReports.UI.XRTableCell lblFlowModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblFlowField1;
        private DevExpress.XtraReports.UI.XRTableCell lblFlowModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblFlowField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow9;
        private DevExpress.XtraReports.UI.XRTableCell lblAvailableFlowField;
        private DevExpress.XtraReports.UI.XRTableCell lblAvailableFlowModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblAvailableFlowField1;
        private DevExpress.XtraReports.UI.XRTableCell lblAvailableFlowModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblAvailableFlowField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow10;
        private DevExpress.XtraReports.UI.XRTableCell lblMinTimeField;
        private DevExpress.XtraReports.UI.XRTableCell lblMinTimeModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblMinTimeField1;
        private DevExpress.XtraReports.UI.XRTableCell lblMinTimeModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblMinTimeField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow11;
        private DevExpress.XtraReports.UI.XRTableCell lblMinFlushVolField;
        private DevExpress.XtraReports.UI.XRTableCell lblMinFlushVolModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblMinFlushVolField1;
        private DevExpress.XtraReports.UI.XRTableCell lblMinFlushVolModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblMinFlushVolField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow12;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushTimeField;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushTimeModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushTimeField1;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushTimeModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushTimeField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow13;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushVolField;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushVolModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushVolField1;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushVolModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblReqFlushVolField2;
        private DevExpress.XtraReports.UI.XRTable xrTable3;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow17;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell14;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow4;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell3;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell6;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell15;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow18;
        /// <summary>
        /// This cell and the three symbol cells below are legend entries. Init fills them with a
        /// glyph and a colour once, not per record.
        /// </summary>
        private DevExpress.XtraReports.UI.XRTableCell lblFlushingSeq;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell27;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow19;
        private DevExpress.XtraReports.UI.XRTableCell lblFlushedSeq;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell28;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow16;
        private DevExpress.XtraReports.UI.XRTableCell lblComments;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow20;
        private DevExpress.XtraReports.UI.XRTableCell lblOpenValveSym;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell29;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow21;
        private DevExpress.XtraReports.UI.XRTableCell lblClosedValveSym;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell30;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow22;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell9;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell21;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell22;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow23;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell18;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell20;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell16;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow25;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell24;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell25;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell26;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow24;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell17;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell19;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell23;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow26;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell32;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell33;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow28;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell37;
        private DevExpress.XtraReports.UI.XRTableCell lblPipes;
        /// <summary>
        /// The valve-open and valve-close rows are bound per record to ValveOpen and ValveClose in
        /// Init.
        /// </summary>
        private DevExpress.XtraReports.UI.XRTableRow rowValveOpen;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell4;
        private DevExpress.XtraReports.UI.XRTableCell lblValveOpen;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow1;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell8;
        private DevExpress.XtraReports.UI.XRTableCell lblValveClose;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow2;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushFlowField;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushFlowModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushFlowField1;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushFlowModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushFlowField2;
        private DevExpress.XtraReports.UI.XRTableRow xrTableRow3;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushDurationField;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushDurationModel1;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushDurationField1;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushDurationModel2;
        private DevExpress.XtraReports.UI.XRTableCell lblTargetFlushDurationField2;
        private DevExpress.XtraReports.UI.XRTableCell xrTableCell31;
        /// <summary>
        /// The Dispose override releases this designer container. It stays null unless something
        /// assigns it, which is why Dispose checks it first.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Building the controls here must come before Init, because Init writes text, fonts and
        /// bindings into these controls.
        /// </summary>
        public RptFlushBook2()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Adds a binding that re-evaluates sField against the current data record when the cell's
        /// BeforePrint event fires and writes the result into the cell's Text. The string is passed
        /// through unchanged, so it must be an expression the report engine can resolve against the
        /// record. Each call appends another binding, and nothing here clears earlier ones, so
        /// calling Init twice on one instance leaves the cells with two Text bindings.
        /// </summary>
        private void AddExpressBinding(XRTableCell xRTableCell, string sField)
        {
            xRTableCell.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "Text", sField));
        }
        /// <summary>
        /// Returns true once the report is ready to print, and false only when pPrintList is null
        /// or has no items. The empty-list check happens before any control is touched, so a false
        /// result leaves the report as it was constructed. pUDFOptions is dereferenced without a
        /// check, so passing null throws after the logo may already have been set. sLogoFile
        /// defaults to an empty string, which selects the application-wide logo.
        /// </summary>
        public bool Init(string sZone, List<UDFSequencePrint> pPrintList, UDFOptions pUDFOptions, string sLogoFile = "")
        {
            // Rejecting null and empty lists up front means an empty report is never produced with
            // a header but no detail rows.
            if (pPrintList == null || pPrintList.Count < 1)
                return false;

            // Either a caller-supplied path or the application's logo path is used, never both. An
            // explicit sLogoFile takes priority over the AppService value.
            string sLogo = "";
            if (string.IsNullOrEmpty(sLogoFile))
                sLogo = AppService.GetInstance().GetLogoFile();
            else
                sLogo = sLogoFile;

            // If the chosen path does not exist on disk, picLogo keeps whatever image it already
            // had and Init still succeeds.
            if (System.IO.File.Exists(sLogo))
                picLogo.ImageUrl = sLogo;

            // The title comes from options rather than from the records, so it is the same on
            // every page of the report.
            lblTitle.Text = pUDFOptions.FlushBookTitle;
            lblZone.Text = sZone;

            // Each legend symbol gets the same 9-point Segoe UI Symbol font so the glyphs have a
            // consistent size. The colour for the two sequence entries comes from options.
            lblFlushingSeq.Font = new Font("Segoe UI Symbol", 9.0F);
            lblFlushingSeq.Text = "▀";
            // Color.FromArgb(int) reads the option as a packed 32-bit ARGB value, so the top byte
            // is alpha. For example, 0xFF00FF00 gives opaque green, while a stored value of
            // 0x0000FF00 has alpha 0 and would print fully transparent.
            lblFlushingSeq.ForeColor = Color.FromArgb(pUDFOptions.FlushingSeqColor);

            lblFlushedSeq.Font = new Font("Segoe UI Symbol", 9.0F);
            lblFlushedSeq.Text = "▀";
            // Set in the same way as the flushing-sequence entry, but using the separate
            // FlushedSeqColor option, so the two legend entries can differ only by colour.
            lblFlushedSeq.ForeColor = Color.FromArgb(pUDFOptions.FlushedSeqColor);

            lblOpenValveSym.Font = new Font("Segoe UI Symbol", 9.0F);
            lblOpenValveSym.Text = "○";
            // Unlike the sequence entries, the valve symbol colours are fixed, green for open here
            // and red for closed below, and do not come from options.
            lblOpenValveSym.ForeColor = Color.Green;

            lblClosedValveSym.Font = new Font("Segoe UI Symbol", 9.0F);
            lblClosedValveSym.Text = "⦻";
            lblClosedValveSym.ForeColor = Color.Red;

            // Setting the list as DataSource must happen before the report is printed, because the
            // bindings below are evaluated against its current record at print time, not here. The
            // list is taken as given, so record order decides print order.
            this.DataSource = pPrintList;

            // The header cells of each detail block are bound first: sequence name, date and time,
            // hydrants, pipes, and the open and closed valve lists.
            AddExpressBinding(lblSequence, "Name");
            AddExpressBinding(lblDateTime, "DateTime");
            AddExpressBinding(lblHydrants, "Hydrants");
            AddExpressBinding(lblPipes, "Pipes");
            AddExpressBinding(lblValveOpen, "ValveOpen");
            AddExpressBinding(lblValveClose, "ValveClose");

            // The measurement rows follow, grouped one property at a time: static pressure,
            // residual pressure, flow, available flow, minimum flush time, required flush time,
            // minimum and required flush volume, and target flush flow and duration. Each group
            // binds five cells to the record fields with the same five suffixes.
            AddExpressBinding(lblStaticPressureField, "StaticPressField");
            AddExpressBinding(lblStaticPressureModel1, "StaticPressModel1");
            AddExpressBinding(lblStaticPressureField1, "StaticPressField1");
            AddExpressBinding(lblStaticPressureModel2, "StaticPressModel2");
            AddExpressBinding(lblStaticPressureField2, "StaticPressField2");

            AddExpressBinding(lblResPressureField, "ResPressField");
            AddExpressBinding(lblResPressureModel1, "ResPressModel1");
            AddExpressBinding(lblResPressureField1, "ResPressField1");
            AddExpressBinding(lblResPressureModel2, "ResPressModel2");
            AddExpressBinding(lblResPressureField2, "ResPressField2");

            AddExpressBinding(lblFlowField, "FlowField");
            AddExpressBinding(lblFlowModel1, "FlowModel1");
            AddExpressBinding(lblFlowField1, "FlowField1");
            AddExpressBinding(lblFlowModel2, "FlowModel2");
            AddExpressBinding(lblFlowField2, "FlowField2");

            AddExpressBinding(lblAvailableFlowField, "AvailableFlowField");
            AddExpressBinding(lblAvailableFlowModel1, "AvailableFlowModel1");
            AddExpressBinding(lblAvailableFlowField1, "AvailableFlowField1");
            AddExpressBinding(lblAvailableFlowModel2, "AvailableFlowModel2");
            AddExpressBinding(lblAvailableFlowField2, "AvailableFlowField2");

            // The record fields here are named MinFlushTime, while the cells are named lblMinTime.
            // The binding strings, not the cell names, decide which value appears.
            AddExpressBinding(lblMinTimeField, "MinFlushTimeField");
            AddExpressBinding(lblMinTimeModel1, "MinFlushTimeModel1");
            AddExpressBinding(lblMinTimeField1, "MinFlushTimeField1");
            AddExpressBinding(lblMinTimeModel2, "MinFlushTimeModel2");
            AddExpressBinding(lblMinTimeField2, "MinFlushTimeField2");

            AddExpressBinding(lblReqFlushTimeField, "ReqFlushTimeField");
            AddExpressBinding(lblReqFlushTimeModel1, "ReqFlushTimeModel1");
            AddExpressBinding(lblReqFlushTimeField1, "ReqFlushTimeField1");
            AddExpressBinding(lblReqFlushTimeModel2, "ReqFlushTimeModel2");
            AddExpressBinding(lblReqFlushTimeField2, "ReqFlushTimeField2");

            AddExpressBinding(lblMinFlushVolField, "MinFlushVolField");
            AddExpressBinding(lblMinFlushVolModel1, "MinFlushVolModel1");
            AddExpressBinding(lblMinFlushVolField1, "MinFlushVolField1");
            AddExpressBinding(lblMinFlushVolModel2, "MinFlushVolModel2");
            AddExpressBinding(lblMinFlushVolField2, "MinFlushVolField2");

            AddExpressBinding(lblReqFlushVolField, "ReqFlushVolField");
            AddExpressBinding(lblReqFlushVolModel1, "ReqFlushVolModel1");
            AddExpressBinding(lblReqFlushVolField1, "ReqFlushVolField1");
            AddExpressBinding(lblReqFlushVolModel2, "ReqFlushVolModel2");
            // This adds the same BeforePrint Text binding that AddExpressBinding would, written
            // out in full.
            lblReqFlushVolField2.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "Text", "ReqFlushVolField2"));

            AddExpressBinding(lblTargetFlushFlowField, "TargetFlushFlowField");
            AddExpressBinding(lblTargetFlushFlowModel1, "TargetFlushFlowModel1");
            AddExpressBinding(lblTargetFlushFlowField1, "TargetFlushFlowField1");
            AddExpressBinding(lblTargetFlushFlowModel2, "TargetFlushFlowModel2");
            AddExpressBinding(lblTargetFlushFlowField2, "TargetFlushFlowField2");

            AddExpressBinding(lblTargetFlushDurationField, "TargetFlushDurationField");
            AddExpressBinding(lblTargetFlushDurationModel1, "TargetFlushDurationModel1");
            AddExpressBinding(lblTargetFlushDurationField1, "TargetFlushDurationField1");
            AddExpressBinding(lblTargetFlushDurationModel2, "TargetFlushDurationModel2");
            AddExpressBinding(lblTargetFlushDurationField2, "TargetFlushDurationField2");
            // Comments is bound to one cell per record, separate from the five-column measurement
            // grid.
            AddExpressBinding(lblComments, "Comments");

            // Here the binding targets the picture's ImageUrl instead of Text, so the Image value
            // of each record is used as the image location for that detail block.
            this.picMap.ExpressionBindings.Add(new DevExpress.XtraReports.UI.ExpressionBinding("BeforePrint", "ImageUrl", "Image"));

            // Reaching here means every binding has been attached. The report still needs to be
            // printed or exported by the caller to evaluate them.
            return true;
        }

        /// <summary>
        /// Follows the standard disposable pattern. Designer components are released only when
        /// disposing is true, meaning a call from Dispose() and not from a finalizer, and
        /// base.Dispose always runs, whatever the value of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A null components container is skipped, so disposing an instance without designer
            // components does not throw.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // Calling the base class last lets the report release its own bands and resources
            // after the components it owns are gone.
            base.Dispose(disposing);
        }
    }
}
