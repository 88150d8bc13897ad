#nullable disable
namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name of the twin sets created at once for all types, from the whole model
    /// (bGlobal) or from the selected assets (the dialog of frmCreateAlternative, without the
    /// selection choice). The name is m_sID. Its Twin Sets kind is "multiTypeNameInput".
    /// </summary>
    public class frmCreateSelectionAlternative : frmCreateAlternative
    {
        public string m_sID = "";

        public bool Init(bool bIsWater, bool bGlobal)
        {
            m_bOK = false;
            m_sID = "";
            m_sChildKind = "multiTypeNameInput";
            m_sMode = bGlobal ? "createGlobal" : "createFromSelection";
            m_sTypeId = "all";
            chkApplySelection.Visible = false;
            Text = bGlobal ? "New Twin Sets for All Types" : "New Twin Sets from Selection";
            return true;
        }

        protected override void Accept(string sName)
        {
            m_sID = sName;
        }
    }
}
