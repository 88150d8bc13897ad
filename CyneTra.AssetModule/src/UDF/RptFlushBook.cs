/*
 * Fills a DevExpress report that prints one detail section per UDFSequencePrint record, under a
 * header with a title, a zone name, a logo and a legend of colored symbols. The constructor builds
 * the bands, tables and cells held in the fields, and Init must be called after it. Init sets the
 * fixed header text and legend from its arguments and options, assigns the record list as the
 * report's data source and attaches expression bindings to the cells. Values reach the bound cells
 * only when the report is rendered, as each binding evaluates its field against the current record
 * just before the cell prints.
 */
using DevExpress.XtraCharts;
using DevExpress.XtraReports.UI;
using CyneTra.Application;
using CyneTra.Core.UDF;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace CyneTra.AssetModule.UDF
{
    public partial class RptFlushBook : XtraReport
    {
        /// <summary>
        /// Band that the report repeats once for each item of the list assigned to DataSource in
        /// Init.
        /// </summary>
        private DetailBand Detail;
        private TopMarginBand TopMargin;
        private BottomMarginBand BottomMargin;
        private XRTable invoiceInfoTable;
        private XRTableRow invoiceInfoTableRow2;
        private XRTableCell totalCaption2;
        private XRTableCell accuracyCaption;
        private XRTableRow invoiceInfoTableRow3;
        /// <summary>
        /// Bound in Init to the record's Name field, so whatever text the designer gave it is
        /// replaced at print time by the current record's value.
        /// </summary>
        private XRTableCell lblSequence;
        private XRTableCell lblHydrants;
        private XRTableCell xrTableCell1;
        private XRTableCell xrTableCell2;
        /// <summary>
        /// Set once from the sZone argument and not bound, so it prints the same text for every
        /// record.
        /// </summary>
        private XRTableCell lblZone;
        private XRTableCell lblDateTime;
        /// <summary>
        /// Gets its ImageUrl from each record's Image property through a binding added in Init, so
        /// that property must hold a path or URL the report engine can load, and each record can
        /// show a different picture.
        /// </summary>
        private XRPictureBox picMap;
        private XRTable xrTable4;
        private XRTableRow xrTableRow15;
        private XRTableCell lblTitle;
        private PageFooterBand PageFooter;
        /// <summary>
        /// Keeps whatever image the designer gave it unless Init finds an existing logo file,
        /// because ImageUrl is assigned only after File.Exists succeeds.
        /// </summary>
        private XRPictureBox picLogo;
        private XRTable xrTable2;
        private XRTableRow xrTableRow14;
        private XRTableCell xrTableCell38;
        private XRTable xrTable1;
        private XRTableRow xrTableRow1;
        private XRTableCell xrTableCell4;
        private XRTableCell lblPipes;
        private XRTableRow xrTableRow2;
        private XRTableCell xrTableCell8;
        private XRTableCell lblValveOpen;
        private XRTableRow xrTableRow3;
        private XRTableCell xrTableCell5;
        private XRTableCell lblValveClose;
        private XRTableRow xrTableRow5;
        private XRTableCell xrTableCell7;
        private XRTableCell xrTableCell11;
        private XRTableCell xrTableCell10;
        private XRTableCell xrTableCell12;
        private XRTableCell xrTableCell13;
        private XRTableCell xrTableCell17;
        private XRTableCell xrTableCell18;
        private XRTableCell xrTableCell20;
        /// <summary>
        /// Holds five bound static pressure cells: a field value, then model and field pairs
        /// numbered 1 and 2. The rows that follow repeat this five-cell pattern for the other
        /// quantities.
        /// </summary>
        private XRTableRow xrTableRow6;
        private XRTableCell lblStaticPressureField;
        private XRTableCell lblStaticPressureModel1;
        private XRTableCell lblStaticPressureField1;
        private XRTableCell lblStaticPressureModel2;
        private XRTableCell lblStaticPressureField2;
        private XRTableCell xrTableCell19;
        private XRTableCell xrTableCell21;
        private XRTableCell xrTableCell22;
        private XRTableRow xrTableRow7;
        private XRTableCell lblResPressureField;
        private XRTableCell lblResPressureModel1;
        private XRTableCell lblResPressureField1;
        private XRTableCell lblResPressureModel2;
        private XRTableCell lblResPressureField2;
        private XRTableCell xrTableCell25;
        private XRTableCell xrTableCell23;
        private XRTableCell xrTableCell24;
        private XRTableRow xrTableRow8;
        private XRTableCell lblFlowField;
        private XRTableCell lblFlowModel1;
        private XRTableCell lblFlowField1;
        private XRTableCell lblFlowModel2;
        private XRTableCell lblFlowField2;
        private XRTableCell xrTableCell31;
        private XRTableCell xrTableCell32;
        private XRTableCell xrTableCell33;
        private XRTableRow xrTableRow9;
        private XRTableCell lblAvailableFlowField;
        private XRTableCell lblAvailableFlowModel1;
        private XRTableCell lblAvailableFlowField1;
        private XRTableCell lblAvailableFlowModel2;
        private XRTableCell lblAvailableFlowField2;
        private XRTableCell xrTableCell35;
        private XRTableCell xrTableCell36;
        private XRTableCell xrTableCell37;
        private XRTableRow xrTableRow10;
        private XRTableCell lblMinTimeField;
        private XRTableCell lblMinTimeModel1;
        private XRTableCell lblMinTimeField1;
        private XRTableCell lblMinTimeModel2;
        private XRTableCell lblMinTimeField2;
        private XRTableCell xrTableCell41;
        private XRTableCell xrTableCell42;
        private XRTableCell xrTableCell43;
        private XRTableRow xrTableRow11;
        private XRTableCell lblMinFlushVolField;
        private XRTableCell lblMinFlushVolModel1;
        private XRTableCell lblMinFlushVolField1;
        private XRTableCell lblMinFlushVolModel2;
        private XRTableCell lblMinFlushVolField2;
        private XRTableCell xrTableCell45;
        private XRTableCell xrTableCell46;
        private XRTableCell xrTableCell47;
        private XRTableRow xrTableRow12;
        private XRTableCell lblReqFlushTimeField;
        private XRTableCell lblReqFlushTimeModel1;
        private XRTableCell lblReqFlushTimeField1;
        private XRTableCell lblReqFlushTimeModel2;
        private XRTableCell lblReqFlushTimeField2;
        private XRTableCell xrTableCell49;
        private XRTableCell xrTableCell50;
        private XRTableCell xrTableCell51;
        private XRTableRow xrTableRow13;
        private XRTableCell lblReqFlushVolField;
        private XRTableCell lblReqFlushVolModel1;
        private XRTableCell lblReqFlushVolField1;
        private XRTableCell lblReqFlushVolModel2;
        private XRTableCell lblReqFlushVolField2;
        private XRTableCell xrTableCell53;
        private XRTableCell xrTableCell54;
        private XRTableCell xrTableCell55;
        private XRTable xrTable3;
        private XRTableRow xrTableRow17;
        private XRTableCell xrTableCell14;
        private XRTableRow xrTableRow4;
        private XRTableCell xrTableCell3;
        private XRTableCell xrTableCell6;
        private XRTableCell xrTableCell15;
        private XRTableCell xrTableCell16;
        private XRTableRow xrTableRow18;
        /// <summary>
        /// Legend swatch whose color comes from the options. Init sets its font, glyph and color
        /// together, so a different glyph needs a font that contains it.
        /// </summary>
        private XRTableCell lblFlushingSeq;
        private XRTableCell xrTableCell27;
        private XRTableRow xrTableRow19;
        private XRTableCell lblFlushedSeq;
        private XRTableCell xrTableCell28;
        private XRTableRow xrTableRow16;
        private XRTableCell lblComments;
        private XRTableRow xrTableRow20;
        /// <summary>
        /// Legend glyph with a fixed green color, unlike the two sequence swatches whose colors
        /// come from the options.
        /// </summary>
        private XRTableCell lblOpenValveSym;
        private XRTableCell xrTableCell29;
        private XRTableRow xrTableRow21;
        private XRTableCell lblClosedValveSym;
        private XRTableCell xrTableCell30;
        private XRTableRow xrTableRow22;
        private XRTableCell lblTargetFlushFlowField;
        private XRTableCell lblTargetFlushFlowModel1;
        private XRTableCell lblTargetFlushFlowField1;
        private XRTableCell lblTargetFlushFlowModel2;
        private XRTableCell lblTargetFlushFlowField2;
        private XRTableCell xrTableCell44;
        private XRTableCell xrTableCell48;
        private XRTableCell xrTableCell52;
        private XRTableRow xrTableRow23;
        private XRTableCell lblTargetFlushDurationField;
        private XRTableCell lblTargetFlushDurationModel1;
        private XRTableCell lblTargetFlushDurationField1;
        private XRTableCell lblTargetFlushDurationModel2;
        private XRTableCell lblTargetFlushDurationField2;
        private XRTableCell xrTableCell56;
        private XRTableCell xrTableCell57;
        private XRTableCell xrTableCell58;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates and lays out the bands, tables and cells declared above. Init writes to those
        /// fields, so it only works on an instance built by this constructor.
        /// </summary>
        public RptFlushBook()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends a binding that, on each cell's BeforePrint, evaluates sField against the current
        /// record and writes the result to Text. Each call adds to the collection, so running Init
        /// twice on one instance leaves two bindings on every cell.
        /// </summary>
        private void AddExpressBinding(XRTableCell xRTableCell, string sField)
        {
            xRTableCell.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "Text", sField));
        }

        /// <summary>
        /// Prepares the report for printing and returns false without touching any control when the
        /// list is null or empty. An empty sLogoFile falls back to the application's logo file.
        /// pUDFOptions is dereferenced without a check and must not be null.
        /// </summary>
        public bool Init(string sZone, List<UDFSequencePrint> pPrintList, UDFOptions pUDFOptions, string sLogoFile = "")
        {
            // Checked first so that a report with no records is never given a data source or
            // bindings; the caller decides what to do on false.
            if (pPrintList == null || pPrintList.Count < 1)
                return false;

            string sFile = "";
            // A non-empty sLogoFile overrides the application-wide logo; only null or "" triggers
            // the lookup through AppService.
            if(string.IsNullOrEmpty(sLogoFile))
                sFile = AppService.GetInstance().GetLogoFile();
            else
                sFile = sLogoFile;

            // A missing file is skipped rather than reported, and the designer's logo stays in
            // place.
            if (File.Exists(sFile))
                this.picLogo.ImageUrl = sFile;

            // Title and zone are plain text assignments, so they repeat unchanged on every record
            // rather than coming from the data.
            this.lblTitle.Text = pUDFOptions.FlushBookTitle;
            this.lblZone.Text = sZone;

            // flushing
            this.lblFlushingSeq.Font = new Font("Segoe UI Symbol", 9);
            this.lblFlushingSeq.Text = "▀";
            // Color.FromArgb(int) reads the whole int as alpha, red, green and blue bytes, so the
            // stored option must include an alpha byte. For example 0xFF00FF00 gives opaque green,
            // while 0x0000FF00 has alpha 0 and prints transparent.
            this.lblFlushingSeq.ForeColor = Color.FromArgb(pUDFOptions.FlushingSeqColor);
            // flushed
            this.lblFlushedSeq.Font = new Font("Segoe UI Symbol", 9);
            this.lblFlushedSeq.Text = "▀";
            this.lblFlushedSeq.ForeColor = Color.FromArgb(pUDFOptions.FlushedSeqColor);

            this.lblOpenValveSym.Font = new Font("Segoe UI Symbol", 9);
            this.lblOpenValveSym.Text = "○";
            // Valve legend colors are fixed here and do not follow the options, unlike the two
            // sequence swatches above.
            this.lblOpenValveSym.ForeColor = Color.Green;

            this.lblClosedValveSym.Font = new Font("Segoe UI Symbol", 9);
            this.lblClosedValveSym.Text = "⦻";
            this.lblClosedValveSym.ForeColor = Color.Red;

            // data
            this.DataSource = pPrintList;
            // sequence
            AddExpressBinding(this.lblSequence, "Name");
            // The binding strings are data member names checked only when the report runs, so
            // renaming a UDFSequencePrint property needs the matching string here changed as well.
            AddExpressBinding(this.lblDateTime, "DateTime");
            AddExpressBinding(this.lblHydrants, "Hydrants");
            AddExpressBinding(this.lblPipes, "Pipes");
            AddExpressBinding(this.lblValveOpen, "ValveOpen");
            AddExpressBinding(this.lblValveClose, "ValveClose");
            // Static
            AddExpressBinding(this.lblStaticPressureField, "StaticPressField");
            // Data member names differ from the cell names (StaticPress against StaticPressure,
            // and in later groups MinFlushTime against MinTime), so match on the string and not on
            // the cell name when editing a group.
            AddExpressBinding(this.lblStaticPressureModel1, "StaticPressModel1");
            AddExpressBinding(this.lblStaticPressureField1, "StaticPressField1");
            AddExpressBinding(this.lblStaticPressureModel2, "StaticPressModel2");
            AddExpressBinding(this.lblStaticPressureField2, "StaticPressField2");
            // Res
            AddExpressBinding(this.lblResPressureField, "ResPressField");
            AddExpressBinding(this.lblResPressureModel1, "ResPressModel1");
            AddExpressBinding(this.lblResPressureField1, "ResPressField1");
            AddExpressBinding(this.lblResPressureModel2, "ResPressModel2");
            AddExpressBinding(this.lblResPressureField2, "ResPressField2");
            // flow
            AddExpressBinding(this.lblFlowField, "FlowField");
            AddExpressBinding(this.lblFlowModel1, "FlowModel1");
            AddExpressBinding(this.lblFlowField1, "FlowField1");
            AddExpressBinding(this.lblFlowModel2, "FlowModel2");
            AddExpressBinding(this.lblFlowField2, "FlowField2");
            // available flow
            AddExpressBinding(this.lblAvailableFlowField, "AvailableFlowField");
            AddExpressBinding(this.lblAvailableFlowModel1, "AvailableFlowModel1");
            AddExpressBinding(this.lblAvailableFlowField1, "AvailableFlowField1");
            AddExpressBinding(this.lblAvailableFlowModel2, "AvailableFlowModel2");
            AddExpressBinding(this.lblAvailableFlowField2, "AvailableFlowField2");
            // min flush time
            AddExpressBinding(this.lblMinTimeField, "MinFlushTimeField");
            AddExpressBinding(this.lblMinTimeModel1, "MinFlushTimeModel1");
            AddExpressBinding(this.lblMinTimeField1, "MinFlushTimeField1");
            AddExpressBinding(this.lblMinTimeModel2, "MinFlushTimeModel2");
            AddExpressBinding(this.lblMinTimeField2, "MinFlushTimeField2");
           // required flush time
            AddExpressBinding(this.lblReqFlushTimeField, "ReqFlushTimeField");
            AddExpressBinding(this.lblReqFlushTimeModel1, "ReqFlushTimeModel1");
            AddExpressBinding(this.lblReqFlushTimeField1, "ReqFlushTimeField1");
            AddExpressBinding(this.lblReqFlushTimeModel2, "ReqFlushTimeModel2");
            AddExpressBinding(this.lblReqFlushTimeField2, "ReqFlushTimeField2");
            // min flush volume
            AddExpressBinding(this.lblMinFlushVolField, "MinFlushVolField");
            AddExpressBinding(this.lblMinFlushVolModel1, "MinFlushVolModel1");
            AddExpressBinding(this.lblMinFlushVolField1, "MinFlushVolField1");
            AddExpressBinding(this.lblMinFlushVolModel2, "MinFlushVolModel2");
            AddExpressBinding(this.lblMinFlushVolField2, "MinFlushVolField2");
            // required flush volume
            AddExpressBinding(this.lblReqFlushVolField, "ReqFlushVolField");
            AddExpressBinding(this.lblReqFlushVolModel1, "ReqFlushVolModel1");
            AddExpressBinding(this.lblReqFlushVolField1, "ReqFlushVolField1");
            AddExpressBinding(this.lblReqFlushVolModel2, "ReqFlushVolModel2");
            AddExpressBinding(this.lblReqFlushVolField2, "ReqFlushVolField2");
            // target flush flow
            AddExpressBinding(this.lblTargetFlushFlowField, "TargetFlushFlowField");
            AddExpressBinding(this.lblTargetFlushFlowModel1, "TargetFlushFlowModel1");
            AddExpressBinding(this.lblTargetFlushFlowField1, "TargetFlushFlowField1");
            AddExpressBinding(this.lblTargetFlushFlowModel2, "TargetFlushFlowModel2");
            AddExpressBinding(this.lblTargetFlushFlowField2, "TargetFlushFlowField2");
            // target flush duration
            AddExpressBinding(this.lblTargetFlushDurationField, "TargetFlushDurationField");
            AddExpressBinding(this.lblTargetFlushDurationModel1, "TargetFlushDurationModel1");
            AddExpressBinding(this.lblTargetFlushDurationField1, "TargetFlushDurationField1");
            AddExpressBinding(this.lblTargetFlushDurationModel2, "TargetFlushDurationModel2");
            AddExpressBinding(this.lblTargetFlushDurationField2, "TargetFlushDurationField2");
            // Remarks
            AddExpressBinding(this.lblComments, "Comments");
            // Image
            this.picMap.ExpressionBindings.Add(new ExpressionBinding("BeforePrint", "ImageUrl", "Image"));

            // True only means the data source and bindings were attached; no record value has been
            // checked against its binding.
            return true;
        }

        /// <summary>
        /// Releases the component container when called with disposing true, then passes control to
        /// XtraReport's own Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components starts as null and is only disposed when it was actually created, so the
            // check keeps Dispose from being called on null.
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs whether disposing is true or false, so the base class sees both explicit
            // disposal and finalizer calls.
            base.Dispose(disposing);
        }
    }
}
