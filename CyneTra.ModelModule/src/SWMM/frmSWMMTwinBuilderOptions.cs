/*
 * Shows the visibility flags and display-unit setting of an AssetRegInfo as check boxes and writes
 * them back when OK is pressed. Init stores the object and fills the boxes; okButton_Click saves
 * the boxes into m_pRegInfo, sets m_bOK and closes. Cancel closes through its DialogResult without
 * saving, so m_bOK stays false.
 */
namespace CyneTra.ModelModule.SWMM
{
	using System;
	using System.Windows.Forms;
	using CyneTra.Core.Info;

	internal partial class frmSWMMTwinBuilderOptions : Form
	{
		#region Field
		AssetRegInfo m_pRegInfo;
		/// <summary>
		/// The caller reads this after the dialog closes; it is true only after OK has saved the
		/// settings.
		/// </summary>
		public bool m_bOK = false;
		#endregion

		public frmSWMMTwinBuilderOptions()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Must be called before the form is shown, because ReadData dereferences m_pRegInfo.
		/// </summary>
		public bool Init(AssetRegInfo pRefInfo)
		{
			this.m_pRegInfo = pRefInfo;
			this.m_bOK = false;

			return this.ReadData();
		}

		// Read data
		private bool ReadData()
		{
			this.chkGeometry.Checked = this.m_pRegInfo.WaterCategaryVisible[0];
			this.chkHydraulic.Checked = this.m_pRegInfo.WaterCategaryVisible[1];
			this.chkQuality.Checked = this.m_pRegInfo.WaterCategaryVisible[2];
			this.chk2DConnect.Checked = this.m_pRegInfo.WaterCategaryVisible[3];

			// Index 4 has no check box, so its value is neither shown nor changed.
			this.chkOutput.Checked = this.m_pRegInfo.WaterCategaryVisible[5];
			this.chkSummary.Checked = this.m_pRegInfo.WaterCategaryVisible[6];
			this.chkRunoff.Checked = this.m_pRegInfo.WaterCategaryVisible[7];
			this.chkDisplayUnit.Checked = this.m_pRegInfo.DisplayUnit;

			return true;
		}

		// Save data
		private bool SaveData()
		{
			this.m_pRegInfo.WaterCategaryVisible[0] = this.chkGeometry.Checked;
			this.m_pRegInfo.WaterCategaryVisible[1] = this.chkHydraulic.Checked;
			this.m_pRegInfo.WaterCategaryVisible[2] = this.chkQuality.Checked;
			this.m_pRegInfo.WaterCategaryVisible[3] = this.chk2DConnect.Checked;

			this.m_pRegInfo.WaterCategaryVisible[5] = this.chkOutput.Checked;
			this.m_pRegInfo.WaterCategaryVisible[6] = this.chkSummary.Checked;
			this.m_pRegInfo.WaterCategaryVisible[7] = this.chkRunoff.Checked;
			this.m_pRegInfo.DisplayUnit = this.chkDisplayUnit.Checked;
			return true;
		}
		
		private void okButton_Click(object sender, EventArgs e)
		{
			if (this.SaveData() == true)
			{
				this.m_bOK = true;
				this.Close(); 
			}
		}
	}
}
