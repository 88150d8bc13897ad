using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Small helpers the forms share for their lists, combos, trees and grids, and the host's
    /// main window as a dialog owner.
    /// </summary>
    public static class WinControl
    {
        /// <summary>
        /// The host program's main window, as owner for dialogs; null when there is none.
        /// </summary>
        public static IWin32Window GetMainWindow()
        {
            // Where WPF is not installed (Mono) there is no host window: the WPF types load only
            // when MainWindowHandle is compiled, so the missing assembly surfaces here.
            nint hWnd;
            try { hWnd = MainWindowHandle(); }
            catch (System.IO.FileNotFoundException) { return null; }
            return hWnd == 0 ? null : new Win32Window(hWnd);
        }

        private static nint MainWindowHandle()
        {
            System.Windows.Window pMain = System.Windows.Application.Current?.MainWindow;
            return pMain == null ? 0 : new System.Windows.Interop.WindowInteropHelper(pMain).Handle;
        }

        /// <summary>
        /// Index of the item whose text is sValue or, with a separator, starts with sValue and
        /// the separator ("ID, description"); -1 when none matches.
        /// </summary>
        public static int GetComboItemIndex(ComboBox pCombo, string sValue, string sSeparator = "")
        {
            return FindItem(pCombo.Items.Cast<object>(), sValue, sSeparator);
        }

        /// <summary>Selects the matching item; false (and the selection unchanged) when none matches.</summary>
        public static bool SelectComboItem(this ComboBox pCombo, string sValue, string sSeparator = "")
        {
            int nIndex = GetComboItemIndex(pCombo, sValue, sSeparator);
            if (nIndex < 0)
                return false;
            pCombo.SelectedIndex = nIndex;
            return true;
        }

        public static bool SelectComboItem(ToolStripComboBox pCombo, string sValue, string sSeparator = "")
        {
            int nIndex = FindItem(pCombo.Items.Cast<object>(), sValue, sSeparator);
            if (nIndex < 0)
                return false;
            pCombo.SelectedIndex = nIndex;
            return true;
        }

        public static bool SelectComboItem(DevExpress.XtraEditors.LookUpEdit pCombo, string sValue, string sSeparator = "")
        {
            if (string.IsNullOrEmpty(sValue))
                return false;
            pCombo.EditValue = sValue;
            return true;
        }

        /// <summary>Selects the time step shown as sTime in a time combo.</summary>
        public static bool SelectComboTime(ToolStripComboBox pCombo, string sTime)
        {
            return SelectComboItem(pCombo, sTime?.Trim());
        }

        /// <summary>Selects the matching list item; false when none matches.</summary>
        public static bool SelectListItem(ListBox pList, string sValue, string sSeparator = "")
        {
            int nIndex = FindItem(pList.Items.Cast<object>(), sValue, sSeparator);
            if (nIndex < 0)
                return false;
            pList.SelectedIndex = nIndex;
            return true;
        }

        /// <summary>Text of the selected list item, or "" when nothing is selected.</summary>
        public static string GetSelectedItem(ListBox pList)
        {
            return pList.SelectedItem?.ToString() ?? "";
        }

        /// <summary>Moves the selected item one place up (-1) or down (1), keeping it selected and checked.</summary>
        public static void MoveItem(int nDirection, ListBox pList)
        {
            int nIndex = pList.SelectedIndex;
            int nNew = nIndex + nDirection;
            if (nIndex < 0 || nNew < 0 || nNew >= pList.Items.Count)
                return;
            object pItem = pList.Items[nIndex];
            bool bChecked = pList is CheckedListBox pChecked && pChecked.GetItemChecked(nIndex);
            pList.Items.RemoveAt(nIndex);
            pList.Items.Insert(nNew, pItem);
            if (pList is CheckedListBox pCheckedList)
                pCheckedList.SetItemChecked(nNew, bChecked);
            pList.SelectedIndex = nNew;
        }

        /// <summary>The node and all nodes below it, depth first.</summary>
        public static List<TreeNode> GetAllNodes(TreeNode pNode)
        {
            List<TreeNode> pList = new List<TreeNode>();
            if (pNode == null)
                return pList;
            pList.Add(pNode);
            foreach (TreeNode pChild in pNode.Nodes)
                pList.AddRange(GetAllNodes(pChild));
            return pList;
        }

        /// <summary>Copies the grid's selected rows (all rows with bSelectAll) to the clipboard.</summary>
        public static void CopyGridView(GridView pView, bool bSelectAll)
        {
            if (pView == null)
                return;
            if (bSelectAll)
                pView.SelectAll();
            pView.CopyToClipboard();
        }

        private static int FindItem(IEnumerable<object> pItems, string sValue, string sSeparator)
        {
            if (sValue == null)
                return -1;
            int nIndex = 0;
            foreach (object pItem in pItems)
            {
                string sText = pItem?.ToString() ?? "";
                if (sText == sValue || (!string.IsNullOrEmpty(sSeparator) && sText.StartsWith(sValue + sSeparator, StringComparison.Ordinal)))
                    return nIndex;
                nIndex++;
            }
            return -1;
        }
    }
}
