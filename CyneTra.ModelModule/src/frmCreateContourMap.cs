/*
 * Lets the user pick a node field and a scope for a contour map, then asks the contour map service
 * to build it. Init must run before the form is used: it stores the shared AssetRegInfo, fills the
 * combo with the service's supported fields, preselects the saved field and reads the hydraulic
 * selection count. Create Map writes the chosen field back into AssetRegInfo, then builds a
 * request whose scope follows the selection checkbox.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.ModelModule.ContourMap;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule
{
	internal partial class frmCreateContourMap : System.Windows.Forms.Form
	{
		private AssetRegInfo m_pAssetRegInfo = null;
		/// <summary>
		/// Hydraulic selection count; zero disables the checkbox, so the map covers all junctions.
		/// </summary>
		private int m_nSelCount = 0;

		public frmCreateContourMap()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false on null info, otherwise the outcome of filling the controls and reading
		/// the data.
		/// </summary>
		public async Task<bool> Init(AssetRegInfo pAssetRegInfo)
		{
			m_pAssetRegInfo = pAssetRegInfo;
			if (m_pAssetRegInfo == null)
				return false;

			if (!InitControls())
				return false;

			return await ReadDataAsync();
		}

		private bool InitControls()
		{
			cmbNodeField.Items.Clear();
			foreach (string field in ContourMapService.SupportedFields)
				cmbNodeField.Items.Add(field);

			return true;
		}

		private async Task<bool> ReadDataAsync()
		{
			WinControl.SelectComboItem(cmbNodeField, m_pAssetRegInfo.ContourMapField, "");

			// With 3 selected, the box is checked and its text ends "(3 selected).".
			m_nSelCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Hydraulic);
			chkSelection.Checked = m_nSelCount > 0;
			chkSelection.Enabled = m_nSelCount > 0;

			if (m_nSelCount > 0)
				chkSelection.Text = "Apply to selected junctions only (" + m_nSelCount + " selected).";

			return true;
		}

		private bool SaveData()
		{
			m_pAssetRegInfo.ContourMapField = cmbNodeField.Text;
			return true;
		}

		private void btnCreateMap_Click(object sender, EventArgs e)
		{
			if (!SaveData())
				return;

			UseWaitCursor = true;
			CreateContourMap();
			UseWaitCursor = false;
		}

		private async void CreateContourMap()
		{
			try
			{
				// Stays empty when scope is All or when the selection lookup returns null.
				IReadOnlyCollection<string> selectedJunctionIds = System.Array.Empty<string>();
				var scope = ContourMapScope.All;
				// Checking Enabled keeps a disabled box from switching to Selection scope.
				if (chkSelection.Enabled && chkSelection.Checked)
				{
					scope = ContourMapScope.Selection;
					var ids = await ModelWrapper.GetSelectionIDListAsync(0);
					if (ids != null)
						selectedJunctionIds = ids;
				}

				var request = new ContourMapCreateRequest
				{
					Field = cmbNodeField.Text,
					Scope = scope,
					PersistField = true
				};

				// As async void, this method has no caller to catch errors, so both result
				// failures and exceptions become server error messages.
				var result = await new ContourMapService().CreateAsync(request, selectedJunctionIds);
				if (!result.Success)
					ServiceModule.ShowMsg(result.FailureReason, MessageCategory.eMESSAGE_SERVERERR);
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg(ex.Message, MessageCategory.eMESSAGE_SERVERERR);
			}
		}

		private void btnHideMap_Click(object sender, EventArgs e)
		{
			if (!SaveData())
				return;
		}

		private void frmCreateContourMap_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.F1)
				AssetModule.AssetModule.ShowHelp(this, 53);
		}
	}
}
