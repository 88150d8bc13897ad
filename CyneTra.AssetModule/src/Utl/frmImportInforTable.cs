/*
 * Dialog that lets the user pick a DBF file and choose whether to import field definitions,
 * records or both into an information table. The caller passes the table, a water/sewer flag and
 * an asset type to Init before showing the form. Browse uses the flag and type to build a file
 * filter naming the expected table. Import hands everything to CommonUtl.ImportDBFInfoTable and
 * stores the outcome in m_bOK for the caller to read. The Import button is enabled only while a
 * path is entered and at least one checkbox is ticked.
 */
namespace CyneTra.AssetModule.Utl
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Font = System.Drawing.Font;
    using Message = System.Windows.Forms.MessageBox;
    using GC = CyneTra.Core.Common;
    using GI = CyneTra.Core.Info;

    internal partial class frmImportInforTable : Form
    {
        private GI.InfoTable m_pInfoTable;
        private bool m_bIsWater = true;
        private int m_nAssetType;

        /// <summary>
        /// Reset to false by Init and then set from the import result; the caller reads it after
        /// the form closes to learn whether the import succeeded.
        /// </summary>
        public bool m_bOK = false;

        public frmImportInforTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the form is shown, because the click handlers use m_pInfoTable and cast
        /// m_nAssetType.
        /// </summary>
        public bool Init(GI.InfoTable pInfoTable, bool bIsWater, int nAssetType)
        {
            m_pInfoTable = pInfoTable;
            m_bIsWater = bIsWater;
            m_nAssetType = nAssetType;
            m_bOK = false;

            if (!InitControls())
                return false;

            return ReadData();
        }

        private bool InitControls()
        {
            // Changing both checks from unchecked raises CheckedChanged, which runs SetControls;
            // with an empty path this leaves Import disabled.
            chkDataStructure.Checked = true;
            chkRecords.Checked = true;

            return true;
        }

        private bool ReadData()
        {
            return true;
        }

        private bool SaveData()
        {
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                string sFile = txtFile.Text;
                // An empty path returns silently, without a message.
                if (string.IsNullOrEmpty(sFile))
                    return;

                if (!File.Exists(sFile))
                {
                    Message.Show(this, "The file does not exist.", "Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Creates a missing TableInfo and Fields list, so the table passed to the importer
                // has both even if it started with neither.
                if (m_pInfoTable.TableInfo == null)
                    m_pInfoTable.TableInfo = new GI.TableInfo();

                if (m_pInfoTable.TableInfo.Fields == null)
                    m_pInfoTable.TableInfo.Fields = new List<GI.FieldInfo>();

                m_bOK = CommonUtl.ImportDBFInfoTable(m_bIsWater, m_nAssetType, m_pInfoTable, sFile, chkDataStructure.Checked, chkRecords.Checked);

                // On failure the dialog stays open so the user can change the file or the options.
                if (m_bOK)
                    Close();
            }
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            string sTable = "";

            // The water Pipe type suggests RES.dbf and the sewer Sewershed type suggests
            // SUBCATCH.dbf; any other type uses its enum member name.
            if (m_bIsWater)
            {
                GC.WaterAssetType eType = (GC.WaterAssetType)m_nAssetType;
                if (eType == GC.WaterAssetType.Pipe)
                    sTable = "RES";
                else
                    sTable = eType.ToString();
            }
            else
            {
                GC.SewerAssetType eType = (GC.SewerAssetType)m_nAssetType;
                if (eType == GC.SewerAssetType.Sewershed)
                    sTable = "SUBCATCH";
                else
                    sTable = eType.ToString();
            }

            OpenFileDialog pBrowseDlg = new OpenFileDialog();
            pBrowseDlg.DefaultExt = ".dbf";
            // The first filter entry matches only the expected file name; the other two widen it
            // to any DBF file or any file.
            pBrowseDlg.Filter = $"Information Table ({sTable}.dbf)|{sTable}.dbf|All DBF Files (*.dbf)|*.dbf|All files (*.*)|*.*";

            DialogResult result = pBrowseDlg.ShowDialog();

            if (result != DialogResult.OK)
                return;

            txtFile.Text = pBrowseDlg.FileName;
        }

        private void SetControls()
        {
            // For example, a filled-in path with both checkboxes cleared still disables Import.
            okButton.Enabled = !string.IsNullOrEmpty(txtFile.Text) && (chkDataStructure.Checked || chkRecords.Checked);
        }

        private void txtFile_TextChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void chkDataStructure_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }

        private void chkRecords_CheckedChanged(object sender, EventArgs e)
        {
            SetControls();
        }
    }
}
