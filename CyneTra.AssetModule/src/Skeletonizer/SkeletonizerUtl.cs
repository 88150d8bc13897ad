/*
 * Entry points for two network tools. Each checks sewer license eligibility and shows a warning
 * and stops when it fails; otherwise it initializes its form asynchronously and shows it modally
 * only if initialization returned true.
 */
using CyneTra.Core.Info;
using TelraTec.Model;
using System;

namespace CyneTra.AssetModule.Skeletonizer
{
    public class SkeletonizerUtl
    {
        /// <summary>
        /// async void, so callers cannot await completion, and exceptions after the first await do
        /// not reach the caller.
        /// </summary>
        public static async void ReduceNetwork()
        {
            if (!AssetModule.IsSewerLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Sewer license.",
                    Core.Common.MessageCategory.MSG_WARNING);
                return;
            }

            frmReduceBranch frm = new frmReduceBranch();

            if (await frm.InitAsync() == false)
                return ;

            frm.ShowDialog();
        }

        public static async void MergeConduit()
        {
            if (!AssetModule.IsSewerLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg(
                    "This function requires an AquaTwin Sewer license.",
                    Core.Common.MessageCategory.MSG_WARNING);
                return;
            }

            frmMergeConduit frm = new frmMergeConduit();

            if (await frm.InitAsync() == false)
                return;

            frm.ShowDialog();
        }
    }
}
