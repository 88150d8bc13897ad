#nullable disable
namespace CyneTra.AssetModule
{
    /// <summary>
    /// Edits a free-text note. m_bSave tells whether the user saved; the text is m_sNote.
    /// </summary>
    public class frmNote : frmCreateNewName
    {
        public string m_sNote = "";
        public bool m_bSave = false;

        public frmNote()
        {
            m_bAnalysisName = false;
            Text = "Note";
            label1.Visible = false;
            txtName.Visible = false;
            label2.Text = "Note:";
            okButton.Text = "&Save";
        }

        public bool Init(string sNote)
        {
            m_sNote = sNote ?? "";
            m_bSave = false;
            txtComment.Text = m_sNote;
            return true;
        }

        protected override bool Accept(string sName)
        {
            m_sNote = txtComment.Text;
            m_bSave = true;
            return true;
        }
    }
}
