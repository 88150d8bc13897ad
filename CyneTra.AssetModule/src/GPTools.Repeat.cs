/*
 * These static methods each open one tool dialog. Each method creates its form and calls Init, or
 * InitAsync for the two async entries. It shows the form modally only when that call returns true,
 * so a false result returns silently without showing anything. The methods share no state, and
 * each call builds a new form.
 */
#nullable disable
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule.SubcatchmentTool;
using System;

namespace CyneTra.AssetModule
{
    public class GPTools
    {
        public static void FillSink()
        {
            var frmFillSink = new frmFillSink();
            // A false result from Init means the form cannot run, so the dialog is never shown.
            if (!frmFillSink.Init())
                return;
            frmFillSink.ShowDialog();
        }

        public static void FlowDirection()
        {
            var frmFlowDirection = new frmFlowDirection();
            if (!frmFlowDirection.Init())
                return;
            frmFlowDirection.ShowDialog();
        }

        public static void FlowAccumulation()
        {
            var frmFlowAccumulation = new frmFlowAccumulation();
            if (!frmFlowAccumulation.Init())
                return;
            frmFlowAccumulation.ShowDialog();
        }

        /// <summary>
        /// As an async void method it returns to its caller at the first await, so the caller
        /// cannot wait for the dialog or catch exceptions from InitAsync.
        /// </summary>
        public static async void CreatePourPoints()
        {
            var frm = new frmSnapOutlet();
            if (!await frm.InitAsync())
                return;
            frm.ShowDialog();
        }

        public static void Watershed()
        {
            var frm = new frmWatershed();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }

        public static void CalculateWidth()
        {
            var frm = new frmCalculateWidth();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }

        public static void CalculateSlope()
        {
            var frm = new frmCalculateSlope();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Same flow as CreatePourPoints: the modal dialog opens only after InitAsync completes and
        /// returns true.
        /// </summary>
        public static async void AssignOutlet()
        {
            var frm = new frmAssignOutlet();
            if (!await frm.InitAsync())
                return;
            frm.ShowDialog();
        }
    }
}
