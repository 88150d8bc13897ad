/*
 * Two entry points open the reduce-branch and merge-conduit dialogs. Each checks license
 * eligibility first and shows an error instead if that fails, then awaits the form's
 * initialization before showing it modally.
 */
namespace CyneTra.AssetModule.Skeletonizer
{
    public class SkeletonizerUtl
    {
        public static async void ReduceNetwork()
        {
            if (!AssetModule.IsSewerLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            frmReduceBranch frm = new frmReduceBranch();
            // If initialization returns false, the method ends here and the dialog is never shown.
            if (!await frm.InitAsync()) return;

            frm.ShowDialog();
        }

        public static async void MergeConduit()
        {
            if (!AssetModule.IsSewerLicenseEligible())
            {
                CyneTra.Application.ServiceModule.ShowMsg("This function requires an AquaTwin Sewer license.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            frmMergeConduit frm = new frmMergeConduit();
            // Same gate as ReduceNetwork: the dialog opens only after InitAsync returns true.
            if (!await frm.InitAsync()) return;

            frm.ShowDialog();
        }
    }


}
