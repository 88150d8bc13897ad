#nullable disable
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Signs in to t4 Vault with an access token and reads the first page of its PACP
    /// inspections. m_pData holds that page (entries and metadata) as parsed JSON and m_sToken the
    /// token, so the caller can fetch the remaining pages; m_bOK is set when the page was read.
    /// </summary>
    public partial class frmInspectionImport : Form
    {
        private const string FirstPageUrl = "https://api.vault.t4spatial.com:443/v2/inspections/pacp?page=1&page_size=10";
        public bool m_bOK = false;
        public dynamic m_pData = null;
        public string m_sToken = "";

        public frmInspectionImport()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            m_bOK = false;
            m_pData = null;
            m_sToken = "";
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string sToken = txtToken.Text.Trim();
            if (string.IsNullOrEmpty(sToken))
            {
                MessageBox.Show("Please enter the t4 Vault access token.", Text);
                return;
            }

            Cursor = Cursors.WaitCursor;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FirstPageUrl);
                request.Accept = "application/json";
                request.Headers["Authorization"] = "Bearer " + sToken;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    string sResult = sr.ReadToEnd();
                    if (string.IsNullOrEmpty(sResult))
                    {
                        MessageBox.Show("t4 Vault returned no inspection data.", Text);
                        return;
                    }
                    m_pData = JsonConvert.DeserializeObject(sResult);
                }

                m_sToken = sToken;
                m_bOK = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not read t4 Vault inspections. " + ex.Message, Text);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
