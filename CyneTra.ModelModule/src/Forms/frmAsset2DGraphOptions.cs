using System;
using System.Globalization;
using System.Windows.Forms;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Options of the 2D profile graph. It is the asset graph options dialog in profile mode, with
    /// the buildings drawn along a 2D profile added: the building layer and the height given to
    /// buildings, written into the options with the others when the dialog closes with OK.
    /// </summary>
    public partial class frmAsset2DGraphOptions : AssetModule.frmAssetGraphOptions
    {
        private GraphOptionInfo m_pOptions;

        public frmAsset2DGraphOptions()
        {
            InitializeBuildingControls();
            FormClosed += frmAsset2DGraphOptions_FormClosed;
        }

        public new bool Init(GraphOptionInfo pOptions, bool bAbsoluteValue, bool bProfile = true)
        {
            if (!base.Init(pOptions, bAbsoluteValue, bProfile)) return false;
            m_pOptions = pOptions;
            txtBuildingLayer.Text = pOptions.BuildingLayer ?? "";
            txtBuildingHeight.Text = pOptions.BuildingHeight?.ToString(CultureInfo.CurrentCulture) ?? "";
            return true;
        }

        private void frmAsset2DGraphOptions_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (!m_bOK || m_pOptions == null) return;
            m_pOptions.BuildingLayer = string.IsNullOrWhiteSpace(txtBuildingLayer.Text) ? null : txtBuildingLayer.Text.Trim();
            m_pOptions.BuildingHeight = GridValues.TryParseCell(txtBuildingHeight.Text, out float rHeight) && rHeight > 0 ? rHeight : (double?)null;
        }
    }
}
