/*
 * Lets the user edit a comma-separated list of manhole defect codes and a split distance, then
 * splits the active inspection into two at that distance. The caller must set m_pActiveInsp,
 * m_pInspections and m_rDistance before calling Init, which fills the list box from the asset
 * registry codes and shows the distance. Split saves the edited codes back to the registry object
 * and sorts the conditions by distance. Conditions before the split stay on the active inspection,
 * and later ones move to a deep copy that is added to m_pInspections, with distances rebased to
 * the split point. m_bOK reports whether the split ran before the form closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Info;
using Newtonsoft.Json;
using CyneTra.Core.Utl;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule
{
    internal partial class frmPipeSplitInspection : Form
    {
        AssetRegInfo m_pAssetRegInfo;
        public bool m_bOK = false;

        public Inspection m_pActiveInsp;
        public List<Inspection> m_pInspections;
        public double m_rDistance;

        public frmPipeSplitInspection()
        {
            InitializeComponent();
        }

        public bool Init(AssetRegInfo pAssetRegInfo)
        {
            // Both inspection fields must be assigned first, or Init returns false without loading
            // anything.
            if (m_pActiveInsp == null || m_pInspections == null) return false;
            m_pAssetRegInfo = pAssetRegInfo;
            return ReadData();
        }

        bool ReadData()
        {
            string sManholeCodes = m_pAssetRegInfo.ManholeCodes;

            lstCodes.Items.Clear();

            // Reads the string one comma token at a time; tokens that come back empty are not
            // listed.
            while (!string.IsNullOrEmpty(sManholeCodes))
            {
                string sCode = StringHandling.GetFirstToken(sManholeCodes, ",");
                if (!string.IsNullOrEmpty(sCode))
                    lstCodes.Items.Add(sCode);
                sManholeCodes = StringHandling.TrimFirstToken(sManholeCodes, ",");
            }

            txtDistance.Text = m_rDistance.ToString();

            return true;
        }

        bool SaveData()
        {
            string sManholeCodes = "";
            // Joins the listed items with commas in display order, so "A" and "B" give "A,B"; an
            // empty list gives "".
            if (lstCodes.Items.Count > 0)
            {
                foreach (var item in lstCodes.Items)
                {
                    if (string.IsNullOrEmpty(sManholeCodes))
                        sManholeCodes = item.ToString();
                    else
                        sManholeCodes = sManholeCodes + "," + item.ToString();
                }
            }

            double Distance = StringHandling.Str2Dbl(txtDistance.Text, 0);
            // The distance must lie strictly between 0 and the surveyed length: for a 50 m survey,
            // 0 and 50 are rejected and 49.9 is accepted.
            if (Distance <= 0)
            {
                MessageBox.Show("Split distance should be greater than 0.", "Inspection");
                return false;
            }
            if (Distance >= m_pActiveInsp.Length_Surveyed)
            {
                MessageBox.Show("Split distance should be less than survey length.", "Inspection");
                return false;
            }

            // Codes and distance are stored only after both checks pass, so a rejected distance
            // leaves the registry codes as they were.
            m_rDistance = Distance;
            m_pAssetRegInfo.ManholeCodes = sManholeCodes;

            return true;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            m_bOK = false;
            this.Close();
        }

        /// <summary>
        /// Returns true when any condition other than the first and the last has a code in pList;
        /// with fewer than three conditions the loop never runs.
        /// </summary>
        private bool CanBeSplitted(List<String> pList, List<Condition> pConditons)
        {
            if (pConditons == null || pConditons.Count < 1) return false;

            for (int i = 1; i < pConditons.Count - 1; i++)
            {
                if (pList.Contains(pConditons[i].PACP_Code))
                    return true;
            }

            return false;
        }

        private async void btnSplit_Click(object sender, EventArgs e)
        {
            if (m_pActiveInsp == null) return;
            if (m_pActiveInsp.Conditions == null || m_pActiveInsp.Conditions.Count < 1)
            {
                MessageBox.Show("Condition records are empty in the selected inspection.", "Inspection");
                return;
            }

            // On a validation failure the form stays open; on success the stored codes are read
            // back just below.
            if (!SaveData()) return;

            // Splits the stored string, so an empty code string gives a list that holds one empty
            // string.
            List<string> pList = m_pAssetRegInfo.ManholeCodes.Split(',').ToList();
            if (pList == null)
                pList = new List<string>();

            // Sorting by distance keeps both resulting condition lists in ascending order.
            List<Condition> pConditons = m_pActiveInsp.Conditions.OrderBy(p => p.Distance).ToList();

            if (SplitInspection(pConditons, m_rDistance, pList))
            {
                MessageBox.Show("The selected inspection has been split.", "Inspection");
            }

            m_bOK = true;
            this.Close();
        }

        bool SplitInspection(List<Condition> pConditons, double rSplitDistance, List<string> pMonholeCodeList)
        {
            if (pConditons == null)
                return false;

            var itemCnt = pConditons.Count;

            var conditionItems1 = new List<Condition>();
            var conditionItems2 = new List<Condition>();
            // The JSON round trip produces separate objects, so changes to the new inspection do
            // not reach the active one.
            var pNewInsp = JsonConvert.DeserializeObject<Inspection>(JsonConvert.SerializeObject(m_pActiveInsp));

            double rDistance = 0;

            for (int i = 0; i < itemCnt; i++)
            {
                rDistance = pConditons[i].Distance;
                // A condition within 0.1 of the split counts as lying at the split. A manhole code
                // goes to both halves, with the copy at distance 0. Any other code goes to the new
                // half only when it lies past the split: with a split at 20.0, a condition at
                // 20.05 moves at distance 0, and one at 19.95 stays.
                if (Math.Abs(rSplitDistance - rDistance) < 0.1)
                {
                    var pItem = JsonConvert.DeserializeObject<Condition>(JsonConvert.SerializeObject(pConditons[i]));
                    pItem.Distance = 0;
                    if (pMonholeCodeList.Contains(pConditons[i].PACP_Code))
                    {
                        conditionItems2.Add(pItem);
                        conditionItems1.Add(pConditons[i]);
                    }
                    else
                    {
                        if (rDistance > rSplitDistance)
                        {
                            conditionItems2.Add(pItem);
                        }
                        else
                        {
                            conditionItems1.Add(pConditons[i]);
                        }
                    }
                }
                else if (rDistance > rSplitDistance)
                {
                    var pItem = JsonConvert.DeserializeObject<Condition>(JsonConvert.SerializeObject(pConditons[i]));
                    // Rebases later conditions to the new start: with a split at 20, a condition
                    // at 35.5 becomes 15.5.
                    pItem.Distance = rDistance - rSplitDistance;
                    conditionItems2.Add(pItem);
                }
                else
                {
                    conditionItems1.Add(pConditons[i]);
                }
            }

            // The direction counts as upstream when it is "Upstream" or "U" in any letter case.
            bool bUpstream = StringHandling.StrMatch(m_pActiveInsp.Direction, "Upstream", StringComparison.OrdinalIgnoreCase) ||
                     StringHandling.StrMatch(m_pActiveInsp.Direction, "U", StringComparison.OrdinalIgnoreCase);

            // The candidate ID comes from the active one, so 42 becomes 42001; if that ID is
            // taken, the largest existing ID plus one is used instead.
            pNewInsp.InspectionID = m_pActiveInsp.InspectionID * 1000 + 1;

            if (m_pInspections.Any(p => p.InspectionID == pNewInsp.InspectionID))
            {
                var maxID = m_pInspections.Max(p => p.InspectionID);
                pNewInsp.InspectionID = maxID + 1;
            }


            pNewInsp.Conditions = conditionItems2;
            // Both lengths are rounded to 0.1: a 50.0 survey split at 20.0 gives 30.0 for the new
            // inspection and 20.0 for the active one.
            pNewInsp.Length_Surveyed = Math.Round((m_pActiveInsp.Length_Surveyed - rSplitDistance), 1);

            // The halves clear opposite manhole references: for an upstream survey the new
            // inspection loses Downstream_MH and the active one loses Upstream_MH, and the reverse
            // otherwise.
            if (bUpstream) pNewInsp.Downstream_MH = "";
            else pNewInsp.Upstream_MH = "";

            m_pInspections.Add(pNewInsp);

            m_pActiveInsp.Conditions = conditionItems1;
            if (bUpstream) m_pActiveInsp.Upstream_MH = "";
            else m_pActiveInsp.Downstream_MH = "";

            m_pActiveInsp.Length_Surveyed = Math.Round(rSplitDistance, 1);

            return true;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {

            var txt = txtCode.Text;
            // Empty input is ignored; otherwise the trimmed text is added unless a
            // case-insensitive match is already listed, so "ab" is skipped when "AB" exists.
            if (string.IsNullOrEmpty(txt)) return;
            txt = txt.Trim();

            foreach (var item in lstCodes.Items)
            {
                if (item == null || string.IsNullOrEmpty(item.ToString())) continue;
                if (txt.ToUpper() == item.ToString().ToUpper())
                    return;
            }

            lstCodes.Items.Add(txt);
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Removes only the selected code; it does nothing when the list is empty or nothing is
            // selected.
            if (lstCodes.Items.Count < 1) return;
            if (lstCodes.SelectedIndex < 0) return;

            lstCodes.Items.RemoveAt(lstCodes.SelectedIndex);
        }
    }
}
