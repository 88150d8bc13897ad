/*
 * Toolbar whose window-message result, after normal handling, is replaced by what
 * frmAssetGraphWorkspace.PreserveActivatingMouseClick returns.
 */
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public class ClickThroughToolStrip : ToolStrip
    {
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            m.Result = frmAssetGraphWorkspace.PreserveActivatingMouseClick(m.Msg, m.Result);
        }
    }
}
