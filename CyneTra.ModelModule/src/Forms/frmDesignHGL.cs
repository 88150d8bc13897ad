using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Design HGL of the sewer junctions and storage units: one row a node with its invert and
    /// rim elevation, the largest conduit connected to it, the maximum head of the last run, the
    /// highest head it can take (rim plus surcharge depth) and its design head, the one editable
    /// value. OK writes the design heads into the nodes, against which their "Exceed Design HGL"
    /// results are reported.
    /// </summary>
    public partial class frmDesignHGL : Form
    {
        private BindingList<DesignHGL> m_pRows;
        public bool m_bOK = false;

        public frmDesignHGL()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }

            // The largest conduit size at each node, from the conduits that start or end there.
            var pMaxSize = new Dictionary<string, double>();
            foreach (var pConduit in pModelInfo.Conduits ?? new List<Core.SWMM.Conduit>())
            {
                foreach (string sNode in new[] { pConduit.FromNodeId, pConduit.ToNodeId })
                {
                    if (string.IsNullOrEmpty(sNode)) continue;
                    pMaxSize.TryGetValue(sNode, out double rSize);
                    pMaxSize[sNode] = Math.Max(rSize, pConduit.DepthMax);
                }
            }
            double MaxSize(string sID) => pMaxSize.TryGetValue(sID ?? "", out double r) ? r : 0;

            var pRows = new List<DesignHGL>();
            foreach (var pJunction in pModelInfo.Junctions ?? new List<Core.SWMM.Junction>())
                pRows.Add(new DesignHGL(pJunction.AssetId, pJunction.Elevation, pJunction.RimElv, pJunction.GetSummaryValue(2),
                    pJunction.RimElv + pJunction.DepthSur, pJunction.DesignHGL, MaxSize(pJunction.AssetId)));
            foreach (var pStorage in pModelInfo.Storages ?? new List<Core.SWMM.Storage>())
                pRows.Add(new DesignHGL(pStorage.AssetId, pStorage.Elevation, pStorage.RimElv, pStorage.GetSummaryValue(2),
                    pStorage.RimElv + pStorage.DepthSur, pStorage.DesignHGL, MaxSize(pStorage.AssetId)));

            m_pRows = new BindingList<DesignHGL>(pRows) { AllowNew = false, AllowRemove = false };
            gridValues.DataSource = m_pRows;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            gridValues.EndEdit();
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return;
            var pDesign = m_pRows.ToDictionary(r => r.AssetId, r => r.DesignHead);
            foreach (var pJunction in pModelInfo.Junctions ?? new List<Core.SWMM.Junction>())
                if (pDesign.TryGetValue(pJunction.AssetId, out double rHead)) pJunction.DesignHGL = rHead;
            foreach (var pStorage in pModelInfo.Storages ?? new List<Core.SWMM.Storage>())
                if (pDesign.TryGetValue(pStorage.AssetId, out double rHead)) pStorage.DesignHGL = rHead;

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.Model, LogAction.Edit, "Design HGL", "", "Edit design HGL.");
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
