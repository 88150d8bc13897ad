/*
 * A modal dialog that lets the user replace one inspection value that failed a check. It shows the
 * asset, the field, the original value, the problem text and, when a bound is set, the allowed
 * range. With a coded domain the user picks from a drop-down of choices; otherwise they edit the
 * original value as text. OK runs Confirm, which converts the input for the field and sets
 * Replacement and DialogResult only when conversion succeeds. The caller reads Replacement and
 * ApplyToMatching after ShowDialog returns OK, and Cancel closes without setting Replacement.
 */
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
        /// <summary>
        /// Filled from options.Choices and shown only for a coded domain. DropDownList stops free
        /// typing, so SelectedItem stays null until the user picks an entry, and Confirm then
        /// rejects it.
        /// </summary>
        private readonly ComboBox choices = new() { DropDownStyle=ComboBoxStyle.DropDownList, Width=280 };
        /// <summary>
        /// Shown only when there is no coded domain; it starts with the inspection value as text,
        /// so pressing OK unchanged converts the original value.
        /// </summary>
        private readonly TextBox value = new() { Width=280 };
        private readonly CheckBox matching = new() { Text="Apply this value to matching unresolved features", Width=280 };
        private readonly InspectionAssetUpdateWorkflow.ResolutionOptions options;
        /// <summary>
        /// Stays null until Confirm converts the input, so after a cancelled dialog it reads as
        /// null.
        /// </summary>
        public object Replacement { get; private set; }
        /// <summary>
        /// Read straight from the check box, so it gives the box's state at the moment the caller
        /// asks, normally after the dialog has closed.
        /// </summary>
        public bool ApplyToMatching { get => matching.Checked; }

        public frmInspectionValueResolution(InspectionAssetChange change, InspectionAssetUpdateWorkflow.ResolutionOptions options, int matchingCount)
        {
            this.options = options;
            Text = "Resolve Inspection Value";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10), AutoSize = true };
            layout.Controls.Add(new Label { AutoSize = true, Text = $"Asset {change.Conduit}, field {change.Field}" });
            layout.Controls.Add(new Label { AutoSize = true, Text = "Inspection value: " + Convert.ToString(change.InspectionValue) });
            layout.Controls.Add(new Label { AutoSize = true, Text = "Problem: " + change.Description });
            // The range label appears when either bound is set, and an unset bound prints as blank
            // text in the interpolated string.
            if (options.MinimumValue != null || options.MaximumValue != null)
                layout.Controls.Add(new Label { AutoSize = true, Text = $"Allowed range: {options.MinimumValue} to {options.MaximumValue}" });
            if (options.HasCodedDomain)
            {
                choices.Items.AddRange(options.Choices.ToArray());
                layout.Controls.Add(choices);
            }
            else
            {
                value.Text = Convert.ToString(change.InspectionValue);
                layout.Controls.Add(value);
            }
            // The count tells how many unresolved entries the value would also go to.
            matching.Text += $" ({matchingCount})";
            layout.Controls.Add(matching);
            var buttons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Width = 280 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so clicking it never closes the form by itself;
            // the form closes only when Confirm sets DialogResult after a successful conversion.
            var ok = new Button { Text = "OK" };
            ok.Click += OnConfirmClick;
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            layout.Controls.Add(buttons);
            Controls.Add(layout);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Enter goes through the same Confirm path as clicking OK, and Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }
        private void Confirm()
        {
            try
            {
                // With a coded domain, only a listed choice is accepted; this throw reuses the
                // warning path below.
                if (options.HasCodedDomain && !(choices.SelectedItem is InspectionAssetUpdateWorkflow.DomainChoice)) throw new ArgumentException("Choose an allowed domain value.");
                // Coded domains supply the choice's Code rather than typed text.
                object raw = options.HasCodedDomain ? ((InspectionAssetUpdateWorkflow.DomainChoice)choices.SelectedItem).Code : value.Text;
                // Conversion to the field's type is done by ConvertReplacement with the field from
                // options; its argument, cast, format and overflow errors are caught below.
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
