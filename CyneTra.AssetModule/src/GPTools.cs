/*
 * Static launchers for a set of tool dialogs. Each method creates its form and runs the form's own
 * initialisation. It opens the form modally only when that initialisation returns true, so a
 * failed setup skips the dialog without any message here. CreatePourPoints and AssignOutlet await
 * an asynchronous initialisation instead. Because they are async void, control returns to the
 * caller at the first await, the dialog appears later, and the caller cannot await either one.
 */
using CyneTra.AssetModule.SubcatchmentTool;

namespace CyneTra.AssetModule
{
    public class GPTools
    {        
        public static void FillSink()
        {
            var frm = new frmFillSink();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }
        public static void FlowDirection()
        {
            var frm = new frmFlowDirection();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }
        public static void FlowAccumulation()
        {
            var frm = new frmFlowAccumulation();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }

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



        public static async void AssignOutlet()
        {
            var frm = new frmAssignOutlet();
            if (!await frm.InitAsync())
                return;
            frm.ShowDialog();
        }




    }
}
