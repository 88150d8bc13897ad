/*
 * Runs a modal dialog that edits an `XSection` in place. `Init` stores the object, builds a table
 * of field captions for each shape, fills the list and combo boxes, and then copies the stored
 * values into the controls. Selecting a shape in the list reads that table to relabel, show or
 * hide the four dimension inputs and the extra ID combo. OK writes every control back into the
 * same object and sets `m_bOK`, while Cancel only closes. The list item index, image index and
 * numeric `XsectType` value are used as the same number throughout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CyneTra.Editor.SWMM
{
    internal partial class frmXSection : Form
    {
        /// <summary>
        /// The object handed to `Init`; OK changes it directly, so the caller's instance is the
        /// result.
        /// </summary>
        public XSection m_pValue = null;
        /// <summary>
        /// Becomes true only in `btnOK_Click`; closing by Cancel or the window's close box leaves
        /// it false.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// One caption set per shape, indexed by the numeric shape value; indices up to 28 are
        /// written directly in `Init`.
        /// </summary>
        private XSectionFieldCaption[] m_pFieldCaption = new XSectionFieldCaption[29];

        public frmXSection()
        {
            InitializeComponent();
        }

        public bool Init(XSection pValue)
        {
            m_pValue = pValue;
            m_bOK = false;
            // Every shape starts with only G1 captioned "Maximum height"; G2–G4 and `Additional`
            // stay null, which hides them unless set below.
            for (XsectType i = XsectType.CIRCULAR; i <= XsectType.SPRUNG_ARCH; i++)
            {
                m_pFieldCaption[(int)i] = new XSectionFieldCaption();

                m_pFieldCaption[(int)i].G1 = "Maximum height";
            }

            //caption
            m_pFieldCaption[1].G2 = "Filled depth";
            m_pFieldCaption[2].G2 = "Bottom width";
            m_pFieldCaption[3].G2 = "Bottom width";
            m_pFieldCaption[4].G2 = "Bottom width";
            m_pFieldCaption[4].G3 = "Left slope";
            m_pFieldCaption[4].G4 = "Right slope";
            m_pFieldCaption[5].G2 = "Top width";
            m_pFieldCaption[6].G2 = "Top width";
            m_pFieldCaption[7].G2 = "Top width";
            m_pFieldCaption[7].G3 = "Power";
            m_pFieldCaption[8].G2 = "Top width";
            m_pFieldCaption[8].G3 = "Triangle height";
            m_pFieldCaption[9].G2 = "Top width";
            m_pFieldCaption[9].G3 = "Bottom radius";
            m_pFieldCaption[10].G2 = "Top width";
            m_pFieldCaption[11].G2 = "Maximum width";
            m_pFieldCaption[11].G3 = "Side code";
            m_pFieldCaption[12].G2 = "Maximum width";
            m_pFieldCaption[12].G3 = "Side code";
            m_pFieldCaption[13].G2 = "Maximum width";
            m_pFieldCaption[13].G3 = "Side code";

            // An empty caption hides its input just as null does, so these shapes show only the
            // height field.
            m_pFieldCaption[14].G2 = "";
            m_pFieldCaption[15].G2 = "";
            m_pFieldCaption[16].G2 = "";
            m_pFieldCaption[17].G2 = "";
            m_pFieldCaption[18].G2 = "";
            m_pFieldCaption[19].G2 = "";
            m_pFieldCaption[20].G2 = "";

            m_pFieldCaption[21].G2 = "Roughness";

            // Shapes 22 and 23 drop the height field and show only a labelled ID combo; shape 24
            // keeps height but swaps the width field for a curve combo.
            m_pFieldCaption[22].G1 = "";
            m_pFieldCaption[22].Additional = "Transect ID:";
            m_pFieldCaption[23].G1 = "";
            m_pFieldCaption[23].Additional = "Street section ID:";
            m_pFieldCaption[24].G2 = "";
            m_pFieldCaption[24].Additional = "Shape curve ID:";
            // Shape 25 blanks G1, so no dimension input is shown at all.
            m_pFieldCaption[25].G1 = "";
            m_pFieldCaption[26].G2 = "Maximum width";
            m_pFieldCaption[27].G2 = "Maximum width";
            m_pFieldCaption[28].G2 = "Sprung height";
            m_pFieldCaption[28].G3 = "Maximum width";

            // `InitControls` must run first, because `ReadData` selects a list item by index and
            // the items exist only after the list is filled.
            if (InitControls() == false) return false;
            return ReadData();
        }

        private bool InitControls()
        {
            listView1.View = View.LargeIcon;
            listView1.LargeImageList = imageList1;
            listView1.Items.Clear();

            // Each item gets image index `(int)i`, which keeps item position, picture and shape
            // value aligned; `btnOK_Click` and the selection handler rely on this.
            for (XsectType i = XsectType.CIRCULAR; i <= XsectType.SPRUNG_ARCH; i++)
            {
                listView1.Items.Add(XSection.GetShapeCaption(i), (int)i);
            }

            //barrel value
            cmbBarrel.Items.Clear();
            // Offers 1 to 10 barrels; the combo keeps its default editable style, so its `Text`
            // may hold other typed values.
            for (int i = 1; i <= 10; i++)
                cmbBarrel.Items.Add(i);

            //Transect
            List<string> lstTsect = EditorComboData.GetComboValueList(ComboDataType.Transect);
            // Each combo is cleared and refilled from `EditorComboData`; a null or empty list
            // leaves it empty, but text can still be typed.
            cmbTransect.Items.Clear();
            if (lstTsect is not null && lstTsect.Count > 0)
            {
                foreach (string tmp in lstTsect)
                {
                    cmbTransect.Items.Add(tmp);
                }
            }

            //Streets
            List<string> lstStreet = EditorComboData.GetComboValueList(ComboDataType.Street);
            cmbStreet.Items.Clear();
            if (lstStreet is not null && lstStreet.Count > 0)
            {
                foreach (string tmp in lstStreet)
                {
                    cmbStreet.Items.Add(tmp);
                }
            }

            //Curves
            List<string> lstCurve = EditorComboData.GetComboValueList(ComboDataType.Curve);
            cmbCurve.Items.Clear();
            if (lstCurve is not null && lstCurve.Count > 0)
            {
                foreach (string tmp in lstCurve)
                {
                    cmbCurve.Items.Add(tmp);
                }
            }
            return true;
        }

        private bool ReadData()
        {
            int shape = (int)m_pValue.Shape;

            // A negative stored shape falls back to the first item.
            if (shape < 0) shape = 0;
            listView1.Items[shape].Selected = true;
            // Gives the list focus so the selected shape is highlighted.
            listView1.Select();

            cmbBarrel.Text = m_pValue.Barrels.ToString();

            txtG1.Text = m_pValue.G1.ToString();
            txtG2.Text = m_pValue.G2.ToString();
            txtG3.Text = m_pValue.G3.ToString();
            txtG4.Text = m_pValue.G4.ToString();

            // All three ID combos are loaded whatever the shape, and OK writes all three back, so
            // IDs for hidden combos are kept.
            cmbCurve.Text = m_pValue.Curve;
            cmbStreet.Text = m_pValue.Street;
            cmbTransect.Text = m_pValue.Tsect;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int shape = 0;

            // With no selected item the shape falls back to 0.
            if (listView1.SelectedItems is not null && listView1.SelectedItems.Count > 0)
                shape = listView1.SelectedItems[0].Index;

            m_pValue.Shape = (XsectType)shape;
            m_pValue.Barrels = StringHandling.Str2Int(cmbBarrel.Text, 0);

            // Hidden inputs are still read and stored, so numbers typed for a previously selected
            // shape stay in the object.
            m_pValue.G1 = StringHandling.Str2Dbl(txtG1.Text, 0);
            m_pValue.G2 = StringHandling.Str2Dbl(txtG2.Text, 0);
            m_pValue.G3 = StringHandling.Str2Dbl(txtG3.Text, 0);
            m_pValue.G4 = StringHandling.Str2Dbl(txtG4.Text, 0);

            m_pValue.Curve = cmbCurve.Text;
            m_pValue.Street = cmbStreet.Text;
            m_pValue.Tsect = cmbTransect.Text;

            m_bOK = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on every selection change; while the selection moves there is briefly no selected
        /// item, and shape 0's captions show until the new item is selected.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int shape = 0;

            if (listView1.SelectedItems is not null && listView1.SelectedItems.Count > 0)
                shape = listView1.SelectedItems[0].Index;

            lblG1.Text = m_pFieldCaption[shape].G1;
            // The label and the text box are both hidden whenever the caption is null or empty.
            lblG1.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G1);
            txtG1.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G1);
            lblG2.Text = m_pFieldCaption[shape].G2;
            lblG2.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G2);
            txtG2.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G2);
            lblG3.Text = m_pFieldCaption[shape].G3;
            lblG3.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G3);
            txtG3.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G3);
            lblG4.Text = m_pFieldCaption[shape].G4;
            lblG4.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G4);
            txtG4.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].G4);

            lblAdditional.Text = m_pFieldCaption[shape].Additional;
            lblAdditional.Visible = !string.IsNullOrEmpty(m_pFieldCaption[shape].Additional);

            // The three ID combos share one position, so at most one is visible, chosen by the
            // shape's enum value rather than by its caption.
            cmbCurve.Visible = shape == (int)XsectType.CUSTOM;
            cmbStreet.Visible = shape == (int)XsectType.STREET;
            cmbTransect.Visible = shape == (int)XsectType.IRREGULAR;

            // Barrels are hidden for the transect, street and dummy shapes.
            lblBarrel.Visible = !(shape == (int)XsectType.IRREGULAR || shape == (int)XsectType.STREET || shape == (int)XsectType.DUMMY);
            cmbBarrel.Visible = !(shape == (int)XsectType.IRREGULAR || shape == (int)XsectType.STREET || shape == (int)XsectType.DUMMY);

            // The title shows the selected shape's caption from the list.
            this.Text = "Cross Section - " + listView1.Items[shape].Text;
        }

        /// <summary>
        /// Holds the labels for one shape; a null or empty entry hides the matching input.
        /// </summary>
        private class XSectionFieldCaption
        {
            public string G1 { get; set; }
            public string G2 { get; set; }
            public string G3 { get; set; }
            public string G4 { get; set; }
            public string Additional { get; set; }

            public XSectionFieldCaption()
            {
            }
        }
    }
}
