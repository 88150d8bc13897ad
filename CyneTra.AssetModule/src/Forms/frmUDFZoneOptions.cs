#nullable disable
using CyneTra.Application;
using CyneTra.Core.UDF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Options of a UDF (unidirectional flushing) zone: the hydrant operation and the velocity,
    /// volume, length, pressure and shear stress limits of its sequences. The edited zone is
    /// m_pUDFZoneInfo on OK. The same limits can be applied to every other zone of the project.
    /// The MCP host drives the dialog through ReadSemanticState, SetSemanticValueAsync and
    /// InvokeSemanticCommandAsync.
    /// </summary>
    public partial class frmUDFZoneOptions : Form
    {
        static readonly string[] OptionNames = { "HydrantOperationMethod", "MinVel", "MaxSysVel", "MaxVol", "MaxLen", "MinResPress", "MinSysPress", "MinShearStress" };

        OptionsPropertyView m_pView = null;
        List<string> m_pPreviewZones = null;
        public UDFZoneInfo m_pUDFZoneInfo = null;
        public bool m_bOK = false;

        public frmUDFZoneOptions()
        {
            InitializeComponent();
        }

        public bool Init(UDFZoneInfo pZoneInfo)
        {
            if (pZoneInfo == null)
                return false;
            m_pUDFZoneInfo = pZoneInfo;
            m_pView = new OptionsPropertyView(pZoneInfo, OptionNames);
            propertyGrid1.SelectedObject = m_pView;
            Text = "UDF Zone Options - " + pZoneInfo.Name;
            m_bOK = false;
            return true;
        }

        /// <summary>
        /// The names of the project's other UDF zones (the folders of the UDF data path).
        /// </summary>
        private List<string> OtherZoneNames()
        {
            string sPath = AssetService.GetInstance().GetUDFDataPath(false);
            if (string.IsNullOrEmpty(sPath) || !Directory.Exists(sPath))
                return new List<string>();
            return Directory.GetDirectories(sPath).Select(Path.GetFileName)
                .Where(n => !string.IsNullOrWhiteSpace(n) && !string.Equals(n, m_pUDFZoneInfo.Name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>
        /// Writes the shown limits to every other zone and saves those zones. Returns the names
        /// of the zones saved.
        /// </summary>
        private List<string> ApplyToOtherZones()
        {
            propertyGrid1.Refresh();
            List<string> pSaved = new List<string>();
            PropertyDescriptorCollection pProperties = m_pView.GetProperties();
            foreach (string sName in OtherZoneNames())
            {
                UDFZoneInfo pZone = AssetService.GetInstance().GetUDFZoneInfo(sName);
                if (pZone == null)
                    continue;
                foreach (PropertyDescriptor pProperty in pProperties)
                    pProperty.SetValue(pZone, pProperty.GetValue(m_pView.Copy));
                if (AssetService.GetInstance().SaveUDFZoneInfoToDB(pZone))
                    pSaved.Add(sName);
            }
            return pSaved;
        }

        private void btnApplyOthers_Click(object sender, EventArgs e)
        {
            List<string> pZones = OtherZoneNames();
            if (pZones.Count == 0)
            {
                MessageBox.Show("There are no other UDF zones.", Text);
                return;
            }
            if (MessageBox.Show("Apply these options to " + pZones.Count + " other zones?", Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            List<string> pSaved = ApplyToOtherZones();
            MessageBox.Show("The options were applied to " + pSaved.Count + " zones.", Text);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            m_pView.Apply();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        public IReadOnlyDictionary<string, object> ReadSemanticState()
        {
            GridItem pItem = propertyGrid1.SelectedGridItem;
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["title"] = Text,
                ["surfaceKind"] = "udfZoneOptions",
                ["zoneName"] = m_pUDFZoneInfo?.Name,
                ["properties"] = m_pView?.GetProperties().Cast<PropertyDescriptor>()
                    .Select(p => new { name = p.Name, value = Convert.ToString(p.GetValue(m_pView.Copy), System.Globalization.CultureInfo.InvariantCulture) })
                    .Cast<object>().ToArray() ?? Array.Empty<object>(),
                ["selectedProperty"] = pItem?.PropertyDescriptor?.Name,
                ["selectedPropertyValue"] = pItem?.Value == null ? null : Convert.ToString(pItem.Value, System.Globalization.CultureInfo.InvariantCulture),
                ["otherZonesPreview"] = m_pPreviewZones?.ToArray(),
                ["confirmed"] = m_bOK
            };
        }

        public Task SetSemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "selectedProperty":
                    string sName = Convert.ToString(value);
                    GridItem pItem = FindGridItem(sName) ?? throw new InvalidOperationException("Unknown UDF zone option '" + sName + "'.");
                    pItem.Select();
                    break;
                case "selectedPropertyValue":
                    PropertyDescriptor pProperty = propertyGrid1.SelectedGridItem?.PropertyDescriptor
                        ?? throw new InvalidOperationException("No UDF zone option is selected.");
                    object converted = value is string s
                        ? pProperty.Converter.ConvertFromInvariantString(s)
                        : pProperty.Converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                    pProperty.SetValue(m_pView.Copy, converted);
                    propertyGrid1.Refresh();
                    break;
                default:
                    throw new InvalidOperationException("Unknown UDF zone options element '" + elementId + "'.");
            }
            return Task.CompletedTask;
        }

        public Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "previewApplyOtherZones": m_pPreviewZones = OtherZoneNames(); break;
                case "applyOtherZones": m_pPreviewZones = ApplyToOtherZones(); break;
                case "saveClose":
                    okButton_Click(okButton, EventArgs.Empty);
                    // Opened by the host alone, nothing else saves the zone.
                    if (!AssetService.GetInstance().SaveUDFZoneInfoToDB(m_pUDFZoneInfo))
                        throw new InvalidOperationException("UDF zone '" + m_pUDFZoneInfo.Name + "' could not be saved.");
                    break;
                case "discardClose":
                case "closeCancel":
                case "close":
                    DialogResult = DialogResult.Cancel;
                    Close();
                    break;
                default:
                    throw new InvalidOperationException("Unknown UDF zone options command '" + elementId + "'.");
            }
            return Task.CompletedTask;
        }

        private GridItem FindGridItem(string sName)
        {
            GridItem pRoot = propertyGrid1.SelectedGridItem;
            while (pRoot?.Parent != null)
                pRoot = pRoot.Parent;
            return pRoot == null ? null : Flatten(pRoot).FirstOrDefault(i => i.PropertyDescriptor?.Name == sName);
        }

        private static IEnumerable<GridItem> Flatten(GridItem pItem)
        {
            yield return pItem;
            foreach (GridItem pChild in pItem.GridItems)
                foreach (GridItem pDescendant in Flatten(pChild))
                    yield return pDescendant;
        }
    }
}
