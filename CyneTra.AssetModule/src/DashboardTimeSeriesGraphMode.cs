/*
 * Switches a graph form into a reduced dashboard mode and selects a parameter in a combo box.
 * Apply hides and disables named controls anywhere in the form, including the Select and Save
 * buttons on toolStrip2, then centers the form on its parent; names with no match are skipped.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    internal static class DashboardTimeSeriesGraphMode
    {
        internal static void Apply(Form form)
        {
            foreach (var controlName in new[] { "chkOtherAsset", "cmbOtherAssetParameter", "toolStrip3", "lstAssets", "lblOtherAsset", "toolStrip1" })
            {
                foreach (var control in form.Controls.Find(controlName, true))
                {
                    control.Enabled = false;
                    control.Visible = false;
                }
            }
            foreach (var strip in form.Controls.Find("toolStrip2", true).OfType<ToolStrip>())
            {
                foreach (ToolStripItem item in strip.Items)
                    if (item.Name == "btnSelect" || item.Name == "btnSave") { item.Enabled = false; item.Visible = false; }
            }
            form.StartPosition = FormStartPosition.CenterParent;
        }
        internal static void SelectParameter(ComboBox parameter, string preferred)
        {
            // A few long names are first mapped to shorter labels. Then the first item whose
            // letters and digits match, ignoring case, is selected: GroundWaterFlow becomes GW
            // Flow and matches an item reading gw-flow. With no match, the selection is left
            // unchanged.
            preferred = preferred switch{"UpPressure"=>"UpPress","DownPressure"=>"DownPress","Infil"=>"Infiltration","GroundWaterFlow"=>"GW Flow","GroundWaterElv"=>"GW Elv",_=>preferred};
            foreach (var item in parameter.Items) if (string.Equals(NormalizeKey(item.ToString()),NormalizeKey(preferred),StringComparison.OrdinalIgnoreCase)) { parameter.SelectedItem = item; break; }
        }
        internal static string NormalizeKey(string? value) => new string((value??"").Where(char.IsLetterOrDigit).ToArray());
    }
}
