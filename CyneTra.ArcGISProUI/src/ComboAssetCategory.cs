/*
 * A Water/Sewer combo that keeps the asset registry's category in step with the user's choice.
 * When the category changes, it points the project service at a category-specific sibling path of
 * the Pro project and refreshes the module states and the data and property windows. Other code
 * reads the choice through the static GetComboText and sets it through SetAssetCategory; both go
 * through the latest instance held in _instance.
 */
using System.Linq;

using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;

namespace CyneTra.ArcGISProUI
{
    internal class ComboAssetCategory : ComboBox
    {
        private bool _isInitialized = false;

        private static ComboAssetCategory? _instance;
        public ComboAssetCategory()
        {
            UpdateCombo();
            _instance = this;
        }

        public static string GetComboText()
        {
            // "Water" is returned before any combo has been constructed.
            string sType = "Water";
            if (_instance != null)
            {
                sType = _instance.Text;
            }
            return sType;
        }

        public static void SetAssetCategory(AssetCategory nCategory)
        {
            // This call is ignored until a combo instance exists.
            if (_instance == null) return;

            switch (nCategory)
            {
                // Every category other than Sewer is shown as Water.
                default:
                    _instance.Text = "Water";
                    break;
                case AssetCategory.Sewer:
                    _instance.Text = "Sewer";
                    break;
            }
        }

        private void UpdateCombo()
        {
            if (_isInitialized)
                this.SelectedItem = this.ItemCollection.FirstOrDefault();

            if (!_isInitialized)
            {
                this.Clear();
                this.Add(new ComboBoxItem("Water"));
                this.Add(new ComboBoxItem("Sewer"));
                _isInitialized = true;
            }

            this.Enabled = true;

            // Index 1 is "Sewer" only because of the add order above; when AssetService or its
            // registry info is missing, the first item (Water) is selected instead.
            if (AssetService.GetInstance() != null &&
                AssetService.GetInstance().AssetRegInfo != null &&
                AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                this.SelectedItem = this.ItemCollection[1];
            else
                this.SelectedItem = this.ItemCollection.FirstOrDefault();
        }

        protected override void OnSelectionChange(ComboBoxItem item)
        {
            if (item == null) return;
            if (string.IsNullOrEmpty(item.Text)) return;
            if (AssetService.GetInstance() == null) return;
            if (AssetService.GetInstance().AssetRegInfo == null) return;

            if (item.Text == "Sewer")
            {
                // This early return skips the path and state refresh when the chosen text already
                // matches the registry. That covers the selection that UpdateCombo makes from the
                // registry itself.
                if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer) return;
                AssetService.GetInstance().AssetRegInfo.AssetCategory = AssetCategory.Sewer;
            }
            else
            {
                if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Water) return;
                AssetService.GetInstance().AssetRegInfo.AssetCategory = AssetCategory.Water;
            }

            // When the project has no URI, the category is still changed but no path, state or
            // window refresh happens.
            string sURI = Project.Current.URI;
            if (!string.IsNullOrEmpty(sURI))
            {
                // Example: a URI of D:\Work\Plant.aprx gives folder D:\Work and file Plant, so the
                // path becomes D:\Work\Plant.Sewer or D:\Work\Plant.Water.
                string sFolder = System.IO.Path.GetDirectoryName(sURI);
                string sFile = System.IO.Path.GetFileNameWithoutExtension(sURI);

                if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                    ProjectService.GetInstance().SetProjectPath(sFolder + "\\" + sFile + ".Sewer");
                else
                    ProjectService.GetInstance().SetProjectPath(sFolder + "\\" + sFile + ".Water");

                // These state refreshes run after SetProjectPath, so they see the new category
                // path.
                MainModule.SetProjectState();
                MainModule.SetTwinWaterEligibleState();
                MainModule.SetTwinSewerEligibleState();
                MainModule.SetDigitalTWinEligibleState();
                MainModule.SetTwinFaultViewEligibleState(true);
                
                // Each document window is refreshed only if its singleton already exists.
                if (DocWinData.Instance != null)
                {
                    DocWinData.Instance.UpdateWindow();
                }

                if (DocWinProperty.Instance != null)
                {
                    DocWinProperty.Instance.UpdateWindow();
                }

            }
        }
    }
}
