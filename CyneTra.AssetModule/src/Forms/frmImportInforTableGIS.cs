/*
 * Imports fields and records from a map layer's attribute table into an InfoTable. Init stores the
 * table and the asset kind and lists the layers. Choosing a layer loads its fields asynchronously
 * and fills the ID-field list. OK then optionally adds the layer's data fields to TableInfo and
 * optionally reads every feature on the QueuedTask thread, merging the values into ElmInfos by ID.
 * SetControls enables OK only while a layer, an ID field and at least one option are chosen.
 */
#nullable disable
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Imports an information table from the attribute table of a map layer, as
    /// frmImportInforTable does from a DBF file: the layer's attribute fields become fields of
    /// the table (reserved names and the asset's own properties are skipped), and each feature
    /// updates the record of its ID (the chosen ID field) with the values of the defined fields.
    /// m_bOK is true after a successful import.
    /// </summary>
    internal partial class frmImportInforTableGIS : Form
    {
        /// <summary>
        /// These field types are left out of both the ID-field list and the imported columns.
        /// </summary>
        static readonly FieldType[] m_pSkippedTypes = { FieldType.OID, FieldType.Geometry, FieldType.Blob, FieldType.Raster, FieldType.GUID, FieldType.GlobalID, FieldType.XML };
        InfoTable m_pInfoTable;
        /// <summary>
        /// Together with m_nAssetType, selects which asset object's property names are refused as
        /// new field names.
        /// </summary>
        bool m_bIsWater = true;
        int m_nAssetType;
        /// <summary>
        /// Fields of the chosen layer; null until their async load finishes or when no feature
        /// layer matches, and okButton_Click refuses to import while it is null.
        /// </summary>
        IReadOnlyList<Field> m_pFields = null;
        public bool m_bOK = false;

        public frmImportInforTableGIS()
        {
            InitializeComponent();
        }

        public bool Init(InfoTable pInfoTable, bool bIsWater, int nAssetType)
        {
            if (pInfoTable == null)
                return false;
            m_pInfoTable = pInfoTable;
            m_bIsWater = bIsWater;
            m_nAssetType = nAssetType;
            m_bOK = false;
            chkDataStructure.Checked = true;
            chkRecords.Checked = true;
            cmbLayer.Items.Clear();
            foreach (string sLayer in GISTools.GetLayerList())
                cmbLayer.Items.Add(sLayer);
            SetControls();
            return true;
        }

        /// <summary>
        /// The list and m_pFields are cleared first so that a layer switch never keeps the old
        /// layer's fields. While GetFields is awaited the UI stays live.
        /// </summary>
        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmbIDField.Items.Clear();
            m_pFields = null;
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(cmbLayer.Text);
            if (pLayer != null)
            {
                m_pFields = await LayerWrapper.GetFields(pLayer);
                foreach (Field pField in m_pFields ?? new List<Field>())
                    if (!m_pSkippedTypes.Contains(pField.FieldType)) cmbIDField.Items.Add(pField.Name);
                int nID = cmbIDField.Items.IndexOf("ID");
                // An exact "ID" wins, otherwise the first case-insensitive match, e.g. fields Id
                // and NAME select Id. With no match nothing is selected, and OK stays disabled.
                if (nID < 0) nID = cmbIDField.Items.Cast<string>().ToList().FindIndex(s => string.Equals(s, "ID", StringComparison.OrdinalIgnoreCase));
                if (nID >= 0) cmbIDField.SelectedIndex = nID;
            }
            SetControls();
        }

        /// <summary>
        /// Gives AddField a column type: both integer sizes become int, BigInteger becomes long,
        /// both floating types become double, every date kind becomes DateTime, and anything else
        /// becomes string.
        /// </summary>
        private static Type GetFieldType(FieldType nType) => nType switch
        {
            FieldType.SmallInteger or FieldType.Integer => typeof(int),
            FieldType.BigInteger => typeof(long),
            FieldType.Single or FieldType.Double => typeof(double),
            FieldType.Date or FieldType.DateOnly or FieldType.TimestampOffset => typeof(DateTime),
            _ => typeof(string)
        };

        /// <summary>Reads every feature's attributes, keyed by the ID field; later features with the same ID win.</summary>
        private static Task<Dictionary<string, Dictionary<string, object>>> ReadRecordsAsync(FeatureLayer pLayer, string sIDField, List<string> pFieldNames)
        {
            // ArcGIS Pro requires geodatabase cursors to be read on the QueuedTask worker. The
            // caller awaits the finished dictionary.
            return QueuedTask.Run(async () =>
            {
                var pRecords = new Dictionary<string, Dictionary<string, object>>();
                using (RowCursor pCursor = await LayerWrapper.Search(pLayer))
                {
                    while (pCursor != null && pCursor.MoveNext())
                    {
                        using (Row pRow = pCursor.Current)
                        {
                            // Features with an empty ID are skipped. Null attributes are stored as
                            // DBNull.Value, so every record holds every requested name.
                            string sID = StringHandling.DBObj2Str(pRow[sIDField]);
                            if (string.IsNullOrEmpty(sID)) continue;
                            pRecords[sID] = pFieldNames.ToDictionary(s => s, s => pRow[s] ?? DBNull.Value);
                        }
                    }
                }
                return pRecords;
            });
        }

        private async void okButton_Click(object sender, EventArgs e)
        {
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(cmbLayer.Text);
            string sIDField = cmbIDField.Text;
            if (pLayer == null || m_pFields == null || string.IsNullOrEmpty(sIDField))
            {
                MessageBox.Show(this, "Please select a layer and its ID field.", "Import", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (m_pInfoTable.TableInfo == null) m_pInfoTable.TableInfo = new TableInfo();
            if (m_pInfoTable.TableInfo.Fields == null) m_pInfoTable.TableInfo.Fields = new List<FieldInfo>();

            // The ID field only keys the records; it never becomes a column or a stored value.
            List<Field> pDataFields = m_pFields.Where(f => !m_pSkippedTypes.Contains(f.FieldType) && f.Name != sIDField).ToList();
            if (chkDataStructure.Checked)
            {
                // The same names are refused as from a DBF file: the reserved ones and the asset's own properties.
                object pCurAsset = ModelWrapper.GetNewAssetObject(m_bIsWater, m_nAssetType);
                System.Reflection.PropertyInfo[] pMembers = pCurAsset?.GetType().GetProperties();
                foreach (Field pField in pDataFields)
                {
                    string sFieldName = pField.Name;
                    // Reserved names are skipped silently. Names matching an asset property,
                    // ignoring case, each raise an error message and are skipped, and the import
                    // goes on with the rest.
                    if (sFieldName == "ID" || sFieldName == "DESCRIPT" || sFieldName == "ELEVATION") continue;
                    if (pMembers != null && pMembers.Any(p => p.Name.ToUpper() == sFieldName.ToUpper()))
                    {
                        ServiceModule.ShowMsg("Field name '" + sFieldName + "' has existed.", MessageCategory.Error);
                        continue;
                    }
                    m_pInfoTable.TableInfo.AddField(sFieldName, GetFieldType(pField.FieldType));
                }
            }

            if (chkRecords.Checked)
            {
                // Reads only the names that are both defined in the table and present among the
                // layer's data fields. With table fields A and B and layer fields B and C, only B
                // is read, so with structure import off only columns already defined receive
                // values.
                List<string> pDefined = m_pInfoTable.TableInfo.Fields.Select(f => f.Name).Where(s => pDataFields.Any(f => f.Name == s)).ToList();
                Dictionary<string, Dictionary<string, object>> pRecords = await ReadRecordsAsync(pLayer, sIDField, pDefined);
                if (m_pInfoTable.ElmInfos == null) m_pInfoTable.ElmInfos = new Dictionary<string, ElementInfo>();
                // Merges into the table: a missing or null element is created, values of other
                // fields are kept, and each imported value overwrites its own key.
                foreach (var pRecord in pRecords)
                {
                    if (!m_pInfoTable.ElmInfos.TryGetValue(pRecord.Key, out ElementInfo pElement) || pElement == null)
                        m_pInfoTable.ElmInfos[pRecord.Key] = pElement = new ElementInfo();
                    if (pElement.ElmInfo == null) pElement.ElmInfo = new Dictionary<string, object>();
                    foreach (var pValue in pRecord.Value)
                        pElement.ElmInfo[pValue.Key] = pValue.Value;
                }
            }

            // DialogResult is not set here, so m_bOK is what marks success.
            m_bOK = true;
            Close();
        }

        private void SetControls()
        {
            okButton.Enabled = !string.IsNullOrEmpty(cmbLayer.Text) && !string.IsNullOrEmpty(cmbIDField.Text) && (chkDataStructure.Checked || chkRecords.Checked);
        }

        private void Controls_Changed(object sender, EventArgs e)
        {
            SetControls();
        }
    }
}
