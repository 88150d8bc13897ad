using System;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// The two-column value editor the data dialogs share (curves, transects, conduit capacity, pound
    /// IDs): header values in the property grid, value pairs in the table. OK runs the dialog's own
    /// OnOK; Cancel closes without changes.
    /// </summary>
    public partial class frmGridValuesEditor : Form
    {
        public frmGridValuesEditor()
        {
            InitializeComponent();
        }

        /// <summary>Sets the table's column headings.</summary>
        protected void SetColumns(string sX, string sY)
        {
            colX.HeaderText = sX;
            colY.HeaderText = sY;
        }

        protected virtual void OnOK()
        {
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            OnOK();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
