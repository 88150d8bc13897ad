/*
 * Applies one bulk edit to the demands of the junctions passed to Init: it recalculates, appends
 * or removes base and category demands, selected by pattern or by category name. Init fills the
 * three pattern lists and calls ReadData for defaults, and each change of the method radio buttons
 * runs SetControls to show the matching inputs. OK runs SaveData's check and then CalculateField,
 * which changes the Junction objects in place and uses CalculateValue for the arithmetic. Init
 * must run before the form is shown, because CalculateField returns false while no list is held.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FeatureLayer = ArcGIS.Desktop.Mapping.FeatureLayer;
using MapView = ArcGIS.Desktop.Mapping.MapView;

namespace CyneTra.ModelModule
{
    internal partial class frmCalculateDemand : Form
    {
        public frmCalculateDemand()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Init resets this to false, and SaveData sets it to true once validation passes, before
        /// CalculateField runs, so it does not report whether the calculation itself succeeded.
        /// </summary>
        public bool m_bOK = false;
        
        /// <summary>
        /// Holds the caller's list reference, so CalculateField edits the caller's own Junction
        /// objects.
        /// </summary>
        private List<Junction> m_pData = null;

        /// <summary>
        /// Clearing the three combos before filling them keeps a repeated Init from duplicating
        /// entries. Every combo gets the same pattern list, and the result is ReadData's, which is
        /// always true.
        /// </summary>
        public bool Init(List<Junction> pData)
        {
            m_pData = pData;

            m_bOK = false;
            cmbPattern.Items.Clear();
            cmbNewPattern.Items.Clear();
            cmbRemovePattern.Items.Clear();
            List<string> rSource = EditorComboData.GetComboValueList(ComboDataType.JunctionPatterns);
            if (rSource !=null && rSource.Count>0)
            {
                foreach (string rValue in rSource)
                {
                    cmbPattern.Items.Add(rValue);
                    cmbNewPattern.Items.Add(rValue);
                    cmbRemovePattern.Items.Add(rValue);
                }
            }
            // If the source list is empty, no item is selected, so the pattern filters compare
            // against whatever text the combo holds.
            if (cmbPattern.Items.Count > 0) cmbPattern.SelectedIndex = 0;
            if (cmbNewPattern.Items.Count > 0) cmbNewPattern.SelectedIndex = 0;
            if (cmbRemovePattern.Items.Count > 0) cmbRemovePattern.SelectedIndex = 0;

            return ReadData();          
        }

        private void PopulateSystemValveLayerCombo()
        {
            var pMap = MapView.Active;
            if (pMap == null)
                return;

            var pLayers = pMap.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

        }

        /// <summary>
        /// The item order must follow the CalculateFieldOperation values, because SaveData and
        /// CalculateField cast SelectedIndex straight to that enum. The defaults, "X" with value 1,
        /// leave demands unchanged if OK is pressed at once. Setting optAllDemand.Checked fires its
        /// CheckedChanged and so SetControls whenever it was unchecked.
        /// </summary>
        private bool ReadData()
        {
            cmbOperation.Items.Clear();
            cmbOperation.Items.Add("=");
            cmbOperation.Items.Add("+");
            cmbOperation.Items.Add("-");
            cmbOperation.Items.Add("X");
            cmbOperation.Items.Add("/");
            cmbOperation.Items.Add("Base Demand X");
            cmbOperation.SelectedIndex = 3;
            txtValue.Text = "1";
            txtNewDemand.Text = "1";
            optAllDemand.Checked = true;
            return true;
        }

        /// <summary>
        /// Only division is validated: a value that Str2Dbl reads as 0.0 would otherwise produce
        /// infinities in CalculateValue. Other operations accept any text.
        /// </summary>
        private bool SaveData()
        {
            if (cmbOperation.SelectedIndex == (int)CalculateFieldOperation.Divide)
            {
                if (StringHandling.Str2Dbl(txtValue.Text) == 0.0)
                {
                    MessageBox.Show(this, "Value can not be 0 or empty.", "Calculate Field");
                    return false;
                }
            }
            m_bOK = true;
            return true;
        }

        /// <summary>
        /// okButton has no DialogResult, so the form closes only through Close here; after a failed
        /// calculation it stays open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                if (!CalculateField())
                {
                    ServiceModule.ShowMsg("Could not calculate demand field properly.", MessageCategory.Error);
                }
                else this.Close();
            }
        }

        /// <summary>
        /// Returns false only when Init stored no list. The selected radio button decides which
        /// single filter, pattern or category, is read, and value and nDemand are parsed even when
        /// the chosen branch ignores them.
        /// </summary>
        private bool CalculateField()
        {
            if (m_pData == null) return false;

            double value = StringHandling.Str2Dbl(txtValue.Text);
            float nDemand = (float)StringHandling.Str2Dbl(txtNewDemand.Text);
            string pattern = "";
            string category = "";
            if (optPattern.Checked)
            {
                pattern = cmbPattern.Text;
            }
            else if (optNew.Checked)
            {
                pattern = cmbNewPattern.Text;
                category = txtNewCategory.Text;
            }
            else if (optRemove.Checked)
            {
                pattern = cmbRemovePattern.Text;
            }
            else if (optUpdateCategory.Checked)
            {
                category = txtUpdateCategory.Text;
            }
            else if (optRemoveCategory.Checked)
            {
                category = txtRemoveCategory.Text;
            }

            CalculateFieldOperation operate = (CalculateFieldOperation)cmbOperation.SelectedIndex;
            foreach (Junction pJunction in m_pData)
            {
                // BaseDemand is replaced before the categories are processed, so "Base Demand X"
                // gives them the new base. For example, with base 2 and value 3, the base becomes
                // 6 and each category becomes 6 × 3 = 18.
                if (optAllDemand.Checked)
                {
                    pJunction.BaseDemand = CalculateValue(pJunction.BaseDemand, value, operate, pJunction.BaseDemand);
                    if (pJunction.Category != null && pJunction.Category.Count > 0)
                    {
                        foreach (Category ct in pJunction.Category)
                        {
                            ct.Demand = CalculateValue(ct.Demand, value, operate, pJunction.BaseDemand);
                        }
                    }
                }
                else if (optPattern.Checked)
                {
                    // The base demand and the categories are matched separately, so a junction can
                    // have only its categories changed, and a category's "Base Demand X" still
                    // uses the base demand.
                    if(pJunction.Pattern == pattern)
                    {
                        pJunction.BaseDemand = CalculateValue(pJunction.BaseDemand, value, operate, pJunction.BaseDemand);
                    }
                    if (pJunction.Category != null && pJunction.Category.Count > 0)
                    {
                        foreach (Category ct in pJunction.Category)
                        {
                            if (ct.Pattern == pattern) ct.Demand = CalculateValue(ct.Demand, value, operate, pJunction.BaseDemand);
                        }
                    }
                }
                else if (optNew.Checked)
                {
                    // An empty base slot (zero demand and no pattern) takes the new demand, with
                    // its category stored as BaseDemandName. Otherwise a Category entry is
                    // appended, and the list is created first if it is null.
                    if (pJunction.BaseDemand == 0.0 && string.IsNullOrEmpty(pJunction.Pattern))
                    {
                        pJunction.BaseDemand = nDemand;
                        pJunction.Pattern = pattern;
                        pJunction.BaseDemandName = category;
                    }
                    else
                    {
                        if (pJunction.Category == null) pJunction.Category = new List<Category>();
                        pJunction.Category.Add(new Category() { Demand = nDemand, Pattern = pattern, Name = category });
                    }
                }
                else if (optRemove.Checked)
                {
                    if (pJunction.Pattern == pattern)
                    {
                        pJunction.BaseDemand = 0.0f;
                        pJunction.Pattern = "";
                    }
                    if (pJunction.Category != null && pJunction.Category.Count > 0)
                    {
                        // The loop runs backwards so that RemoveAt does not shift entries that
                        // have not yet been checked. With matches at 1 and 2, index 2 goes first
                        // and index 1 still points at its entry.
                        for(int nIndex= pJunction.Category.Count - 1; nIndex >=0; nIndex--)
                        {
                            if (pJunction.Category[nIndex].Pattern == pattern)
                            {
                                pJunction.Category.RemoveAt(nIndex);
                            }
                        }
                    }
                }
                else if (optUpdateCategory.Checked)
                {
                    if (pJunction.BaseDemandName == category)
                    {
                        pJunction.BaseDemand = CalculateValue(pJunction.BaseDemand, value, operate, pJunction.BaseDemand);
                    }
                    if (pJunction.Category != null && pJunction.Category.Count > 0)
                    {
                        foreach (Category ct in pJunction.Category)
                        {
                            if (ct.Name == category) ct.Demand = CalculateValue(ct.Demand, value, operate, pJunction.BaseDemand);
                        }
                    }
                }
                else if (optRemoveCategory.Checked)
                {
                    // A base demand whose name matches is zeroed and its Pattern is cleared.
                    // Categories are then removed by Name, not by Pattern.
                    if (pJunction.BaseDemandName == category)
                    {
                        pJunction.BaseDemand = 0.0f;
                        pJunction.Pattern = "";
                    }
                    if (pJunction.Category != null && pJunction.Category.Count > 0)
                    {
                        for (int nIndex = pJunction.Category.Count - 1; nIndex >= 0; nIndex--)
                        {
                            if (pJunction.Category[nIndex].Name == category)
                            {
                                pJunction.Category.RemoveAt(nIndex);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Works in double starting from rValue, so an operation not listed returns rValue
        /// unchanged. For example, Substraction with 5 and 2 gives 3, and BaseDemandMultiplication
        /// ignores rValue and gives rBaseDemand × rCalValue.
        /// </summary>
        private float CalculateValue(float rValue, double rCalValue, CalculateFieldOperation nOperate, float rBaseDemand)
        {
            double pRtnValue = (float)rValue;
            switch (nOperate)
            {
                
                case CalculateFieldOperation.Assignment:
                    pRtnValue = rCalValue; break;
                case CalculateFieldOperation.Addition:
                    pRtnValue += rCalValue; break;
                case CalculateFieldOperation.Substraction:
                    pRtnValue -= rCalValue; break;
                case CalculateFieldOperation.Multiplication:
                    pRtnValue *= rCalValue; break;
                case CalculateFieldOperation.Divide:
                    pRtnValue /= rCalValue; break;
                case CalculateFieldOperation.BaseDemandMultiplication:
                    pRtnValue = rBaseDemand * rCalValue; break;
            }
            // The result is narrowed back to float, which is the type the Junction and Category
            // demand fields receive.
            return Convert.ToSingle(pRtnValue);
        }

        private void optAllDemand_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void optPattern_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void optNew_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void optRemove_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        /// <summary>
        /// Reached through the CheckedChanged events of four radio buttons. The operation and value
        /// inputs are hidden for the append and remove methods, which do not use them, and the
        /// new-demand inputs are shown only for append.
        /// </summary>
        private void SetControls()
        {
            cmbPattern.Enabled = optPattern.Checked;
            lblNewDemand.Visible = optNew.Checked;
            txtNewDemand.Visible = optNew.Checked;
            lblNewPattern.Visible = optNew.Checked;
            cmbNewPattern.Visible = optNew.Checked;
            lblCategory.Visible = optNew.Checked;
            txtNewCategory.Visible = optNew.Checked;

            cmbRemovePattern.Enabled = optRemove.Checked;

            cmbOperation.Visible = !optRemove.Checked && !optRemoveCategory.Checked && !optNew.Checked;
            txtValue.Visible = !optRemove.Checked && !optRemoveCategory.Checked && !optNew.Checked;
            lblOperation.Visible = !optRemove.Checked && !optRemoveCategory.Checked && !optNew.Checked;
            lblValue.Visible = !optRemove.Checked && !optRemoveCategory.Checked && !optNew.Checked;
        }

    }
}
