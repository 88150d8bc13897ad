using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.AssetModule.ServiceInspection;
using System;
using System.Data;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    internal sealed class frmInspectionValueResolution : Form
    {
        private readonly ComboBox choices = new() { DropDownStyle=ComboBoxStyle.DropDownList, Width=280 };
        private readonly TextBox value = new() { Width=280 };
        private readonly CheckBox matching = new() { Text="Apply this value to matching unresolved features", Width=280 };
        private readonly InspectionAssetUpdateWorkflow.ResolutionOptions options;
        public object Replacement { get; private set; }
        public bool ApplyToMatching { get => matching.Checked; }
        private void Confirm()
        {
            try
            {
                // With a coded domain, only a listed choice is accepted; this throw reuses the
                // warning path below.
                if (options.HasCodedDomain && !(choices.SelectedItem is InspectionAssetUpdateWorkflow.DomainChoice)) throw new ArgumentException("Choose an allowed domain value.");
                // Coded domains supply the choice's Code rather than typed text.
                object raw = options.HasCodedDomain ? ((InspectionAssetUpdateWorkflow.DomainChoice)choices.SelectedItem).Code : value.Text;
                Replacement = InspectionAssetUpdatePlan.ConvertReplacement(raw, options.Field);
                // Set only after conversion succeeds; any caught exception leaves the dialog open
                // so the user can correct the input.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                // Only argument, cast, format and overflow errors become warnings; other
                // exceptions still propagate.
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        private void OnConfirmClick(object sender, EventArgs e) => Confirm();
    }
}
