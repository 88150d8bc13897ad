using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Renames pounds (the areas a valve closure isolates) of a valve criticality result: one row
    /// an ID, the selected ones or else all. OK renames them in the pounds, pipes and valves of
    /// the result, once every new ID is filled in and no two pounds would share one.
    /// </summary>
    public class frmChangeID : frmGridValuesEditor
    {
        private ValveCriticalityInfo m_pDataInfo;
        public bool m_bOK = false;

        public frmChangeID()
        {
            Name = "frmChangeID";
            Text = "Change Pound ID";
            SetColumns("Current ID", "New ID");
            splitContainer.Panel1Collapsed = true;
            colX.ReadOnly = true;
            gridValues.AllowUserToAddRows = false;
            gridValues.AllowUserToDeleteRows = false;
        }

        /// <summary>pIDs lists the pounds to rename; null offers them all.</summary>
        public bool Init(ValveCriticalityInfo pDataInfo, List<string> pIDs)
        {
            if (pDataInfo?.PoundInfos == null || pDataInfo.PoundInfos.Count < 1) return false;
            m_pDataInfo = pDataInfo;
            gridValues.Rows.Clear();
            foreach (string sID in pIDs ?? pDataInfo.PoundInfos.Where(p => p != null).Select(p => p.PoundID).ToList())
                gridValues.Rows.Add(sID, sID);
            return gridValues.Rows.Count > 0;
        }

        protected override void OnOK()
        {
            gridValues.EndEdit();
            var pChanges = new Dictionary<string, string>();
            foreach (DataGridViewRow pRow in gridValues.Rows)
            {
                string sOld = Convert.ToString(pRow.Cells[colX.Index].Value) ?? "";
                string sNew = Convert.ToString(pRow.Cells[colY.Index].Value)?.Trim() ?? "";
                if (sNew.Length == 0)
                {
                    ServiceModule.ShowMsg($"Please enter the new ID of '{sOld}'.", MessageCategory.Warning);
                    return;
                }
                if (sNew != sOld) pChanges[sOld] = sNew;
            }

            var pAfter = m_pDataInfo.PoundInfos.Where(p => p != null)
                .Select(p => pChanges.TryGetValue(p.PoundID, out string s) ? s : p.PoundID).ToList();
            string sDuplicate = pAfter.GroupBy(s => s).FirstOrDefault(g => g.Count() > 1)?.Key;
            if (sDuplicate != null)
            {
                ServiceModule.ShowMsg($"The ID '{sDuplicate}' would be used by more than one pound.", MessageCategory.Warning);
                return;
            }

            m_pDataInfo.ChangePoundedIDs(pChanges);
            m_bOK = true;
            Close();
        }

    }
}
