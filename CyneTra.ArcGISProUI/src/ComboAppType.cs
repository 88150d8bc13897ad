/*
 * A fixed list of four application types for a ComboBox; GetComboText exposes the current text of
 * the latest instance to other code through a static field. Selecting an item has no effect beyond
 * the null and empty checks.
 */
using System.Linq;

using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ComboAppType : ComboBox
    {
        private bool _isInitialized = false;

        /// <summary>
        /// The most recently constructed combo is kept here; GetComboText reads it.
        /// </summary>
        private static ComboAppType? _instance;
        public ComboAppType()
        {
            UpdateCombo();
            _instance = this;
        }

        public static string GetComboText()
        {
            // "Failure Prediction" is returned before any combo has been constructed, which
            // matches the first list item.
            string sType = "Failure Prediction";
            if (_instance != null)
            {
                sType = _instance.Text;
            }
            return sType;
        }

        private void UpdateCombo()
        {
            // The constructor is the only caller, and _isInitialized starts false there, so this
            // branch and the fill below run once per instance.
            if (_isInitialized)
                this.SelectedItem = this.ItemCollection.FirstOrDefault();

            if (!_isInitialized)
            {
                this.Clear();
                this.Add(new ComboBoxItem("Failure Prediction"));
                this.Add(new ComboBoxItem("Demand Forecast"));
                this.Add(new ComboBoxItem("Anomaly Detection"));
                this.Add(new ComboBoxItem("TS Pattern Prediction"));
                _isInitialized = true;
            }

            this.Enabled = true;
            this.SelectedItem = this.ItemCollection.FirstOrDefault();
        }

        protected override void OnSelectionChange(ComboBoxItem item)
        {
            // These checks lead to no action, so a selection change is only stored as the combo's
            // text.
            if (item == null) return;
            if (string.IsNullOrEmpty(item.Text)) return;
        }
    }
}
