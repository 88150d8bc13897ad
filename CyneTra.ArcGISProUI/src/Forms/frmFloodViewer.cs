/*
 * Draws the mesh cells of a 2D flood run, each filled in a blue whose depth is scaled to the
 * largest depth shown. LoadFloodData must be called after construction: it computes the plan
 * extent of all mesh points and shows the timeline's current step. ShowStep reads one step's
 * depths, or the run maxima, from the result file into m_pDepths and triggers a repaint. The paint
 * handler then fills mesh i with the colour of depth i. The timeline slider and the max-depth
 * check box both go through ShowStep.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    /// <summary>
    /// Flood viewer of a 2D sewer model run: the mesh cells of the model drawn in plan, shaded by
    /// flood depth at the time step picked on the timeline, or by the maximum depth of the run.
    /// Depths are read from the run's 2D result file named in the launch binding.
    /// </summary>
    internal partial class frmFloodViewer : Form
    {
        private readonly FloodViewerLaunchBinding m_pBinding;
        private readonly SWMMModelInfo m_pReader = new SWMMModelInfo();
        /// <summary>
        /// Parallel to MeshRecords by index. It is empty after a failed read, which leaves every
        /// cell unfilled.
        /// </summary>
        private float[] m_pDepths = Array.Empty<float>();
        /// <summary>
        /// The scale for GetDepthColor. It is 0 when there are no depths.
        /// </summary>
        private float m_rMaxDepth = 0;
        /// <summary>
        /// In model coordinates. It keeps zero size when no mesh has points, and painting is then
        /// skipped.
        /// </summary>
        private RectangleF m_rcExtent;

        internal frmFloodViewer(FloodViewerLaunchBinding pBinding)
        {
            m_pBinding = pBinding ?? throw new ArgumentNullException(nameof(pBinding));
            InitializeComponent();
            Text = "Flood Viewer - " + pBinding.TwoDModelName + " (" + pBinding.ScenarioName + ")";
            int nSteps = pBinding.Timeline?.TotalTimesteps ?? 0;
            trackTime.Minimum = 0;
            // With 0 or 1 steps the slider range is 0 to 0. It is enabled only with two or more
            // steps.
            trackTime.Maximum = Math.Max(0, nSteps - 1);
            trackTime.Enabled = nSteps > 1;
            panelMap.Paint += panelMap_Paint;
            panelMap.Resize += (s, e) => panelMap.Invalidate();
        }

        /// <summary>Reads the first time step and draws it.</summary>
        public void LoadFloodData()
        {
            var pMeshes = m_pBinding.MeshRecords ?? new List<MeshRecord>();
            // Meshes that are null or have no points do not count toward the extent.
            var pPoints = pMeshes.Where(m => m?.Points != null).SelectMany(m => m.Points).ToList();
            if (pPoints.Count > 0)
            {
                double rMinX = pPoints.Min(p => p.X), rMinY = pPoints.Min(p => p.Y);
                m_rcExtent = new RectangleF((float)rMinX, (float)rMinY, (float)(pPoints.Max(p => p.X) - rMinX), (float)(pPoints.Max(p => p.Y) - rMinY));
            }
            ShowStep(trackTime.Value);
        }

        /// <summary>Reads the depths of a time step (or the maxima when chkMaxDepth is on).</summary>
        private bool ShowStep(int nStep)
        {
            string sErr = "";
            bool bMax = chkMaxDepth.Checked;
            // Maximum mode asks for step -1 with the max flag set. On failure the reader's error
            // text is shown and the map is cleared.
            if (!m_pReader.Read2DOutputBinary(m_pBinding.SourceOutputFilePath, bMax ? -1 : nStep, bMax, ref sErr))
            {
                lblStatus.Text = sErr;
                m_pDepths = Array.Empty<float>();
                panelMap.Invalidate();
                return false;
            }
            m_pDepths = m_pReader.MeshResults.Select(r => bMax ? r.MD : r.D).ToArray();
            m_rMaxDepth = m_pDepths.Length > 0 ? m_pDepths.Max() : 0;
            var pLabels = m_pBinding.Timeline?.TimelineLabels;
            // A missing or short label list falls back to a 1-based "Step n".
            string sTime = bMax ? "Maximum depth" : (pLabels != null && nStep < pLabels.Count ? pLabels[nStep] : "Step " + (nStep + 1));
            lblStatus.Text = $"{sTime}   flooded cells: {m_pDepths.Count(d => d > 0)}   max depth: {m_rMaxDepth:0.###}";
            panelMap.Invalidate();
            return true;
        }

        /// <summary>Light blue for shallow water to dark blue at the largest depth shown.</summary>
        internal static Color GetDepthColor(float rDepth, float rMaxDepth)
        {
            if (rDepth <= 0 || rMaxDepth <= 0) return Color.Empty;
            // Depths are clamped to the maximum. At depth = max, t = 1 gives ARGB(220, 0, 80,
            // 175). At half the maximum, t = 0.5 gives (220, 100, 155, 215).
            double t = Math.Min(1, rDepth / rMaxDepth);
            return Color.FromArgb(220, (int)(200 * (1 - t)), (int)(230 - 150 * t), 255 - (int)(80 * t));
        }

        private void panelMap_Paint(object sender, PaintEventArgs e)
        {
            var pMeshes = m_pBinding.MeshRecords;
            if (pMeshes == null || m_rcExtent.Width <= 0 || m_rcExtent.Height <= 0) return;
            // One scale for both axes keeps the cells' shape, with 5 px margins. An extent of 1000
            // × 500 in a 770 × 480 panel gives min(760/1000, 470/500) = 0.76.
            float rScale = Math.Min((panelMap.Width - 10) / m_rcExtent.Width, (panelMap.Height - 10) / m_rcExtent.Height);
            // Y is flipped, so the model's larger Y values are drawn nearer the top.
            PointF ToScreen(Vertix v) => new PointF(5 + (float)(v.X - m_rcExtent.X) * rScale, panelMap.Height - 5 - (float)(v.Y - m_rcExtent.Y) * rScale);

            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using var pOutline = new Pen(Color.Gainsboro);
            for (int i = 0; i < pMeshes.Count; i++)
            {
                var pMesh = pMeshes[i];
                // Meshes with fewer than three points cannot form a polygon and are skipped.
                if (pMesh?.Points == null || pMesh.Points.Count < 3) continue;
                PointF[] pPolygon = pMesh.Points.Select(ToScreen).ToArray();
                Color pColor = i < m_pDepths.Length ? GetDepthColor(m_pDepths[i], m_rMaxDepth) : Color.Empty;
                if (!pColor.IsEmpty)
                    using (var pBrush = new SolidBrush(pColor)) e.Graphics.FillPolygon(pBrush, pPolygon);
                e.Graphics.DrawPolygon(pOutline, pPolygon);
            }
        }

        private void trackTime_Scroll(object sender, EventArgs e) => ShowStep(trackTime.Value);

        private void chkMaxDepth_CheckedChanged(object sender, EventArgs e)
        {
            // In maximum mode the slider is disabled. Maximum > 0 re-enables it only when there
            // are at least two steps.
            trackTime.Enabled = !chkMaxDepth.Checked && trackTime.Maximum > 0;
            ShowStep(trackTime.Value);
        }
    }
}
