/*
 * Builds one grid row per field of RunOptionsService.Sections and keeps m_pRows as a parallel list
 * of each row's section, field and original text, in the same order. SaveData depends on that
 * order: grid row i matches m_pRows[i], which holds because users cannot add or delete rows and
 * Init clears both lists together. On OK only rows whose text differs from the original are
 * converted, then grouped by section and prepared before anything is applied. m_bOK tells the
 * caller whether OK saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Edits the water model's run options (hydraulics, quality, reactions, times, energy), one
    /// row an option. OK checks every changed value through RunOptionsService and writes them all
    /// only when each section accepts its changes; the twin is then marked changed.
    /// </summary>
    public partial class frmRunOptions : Form
    {
        /// <summary>
        /// Taken from ModelService in Init; SaveData prepares and applies changes against this same
        /// instance.
        /// </summary>
        private WaterModelInfo m_pModelInfo;
        private readonly List<(string Section, RunOptionField Field, string Text)> m_pRows = new();
        /// <summary>
        /// Set only after a successful save; Init resets it, so a reused form starts false.
        /// </summary>
        public bool m_bOK = false;

        public frmRunOptions()
        {
            InitializeComponent();
        }

        public Task<bool> Init(AssetRegInfo pRegInfo)
        {
            m_bOK = false;
            m_pModelInfo = ModelService.GetInstance().ModelInfo;
            // A non-water model is refused with the same message as a missing one.
            if (pRegInfo == null || m_pModelInfo == null || !m_pModelInfo.IsWater)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return Task.FromResult(false);
            }

            // Cleared together so the grid and m_pRows stay index-aligned when Init runs again.
            gridOptions.Rows.Clear();
            m_pRows.Clear();
            var pValues = RunOptionsService.Read(m_pModelInfo);
            foreach (var pSection in RunOptionsService.Sections)
            {
                foreach (var pField in pSection.Value)
                {
                    // Uses the same FormatValue as SaveData, so an unedited row yields exactly the
                    // stored text and counts as unchanged.
                    string sText = FormatValue(pValues[pSection.Key][pField.Name]);
                    int nRow = gridOptions.Rows.Add(pSection.Key, pField.DisplayName, sText);
                    var pRow = gridOptions.Rows[nRow];
                    pRow.Cells[colOption.Index].ToolTipText = pField.Description + " (" + pField.Expected + ")";
                    // Bool and enum fields get a drop-down; bool items are bool.TrueString and
                    // bool.FalseString, which bool.TryParse in TryConvert accepts.
                    if (pField.EnumValues.Count > 0 || pField.NativeType == typeof(bool))
                    {
                        var pCombo = new DataGridViewComboBoxCell();
                        if (pField.NativeType == typeof(bool)) pCombo.Items.AddRange(bool.TrueString, bool.FalseString);
                        else pCombo.Items.AddRange(pField.EnumValues.Cast<object>().ToArray());
                        // A combo cell whose value is not among its items raises a DataGridView
                        // data error, so an unlisted current value is added.
                        if (!pCombo.Items.Contains(sText)) pCombo.Items.Add(sText);
                        pRow.Cells[colValue.Index] = pCombo;
                        pCombo.Value = sText;
                    }
                    m_pRows.Add((pSection.Key, pField, sText));
                }
            }
            return Task.FromResult(true);
        }

        private static string FormatValue(object pValue)
        {
            // A null cell value gives an empty string; a float 0.5 under a culture with a comma
            // decimal separator gives "0,5".
            return Convert.ToString(pValue, CultureInfo.CurrentCulture) ?? "";
        }

        /// <summary>Turns the typed text into the option's native value; false when it is not one.</summary>
        internal static bool TryConvert(RunOptionField pField, string sText, out object pValue)
        {
            pValue = null;
            sText = sText?.Trim() ?? "";
            Type pType = pField.NativeType;
            // Empty text on a nullable non-string field succeeds with pValue null; a string field
            // instead keeps the empty string.
            if (sText.Length == 0 && pField.Nullable && pType != typeof(string)) return true;
            if (pType == typeof(string)) { pValue = sText; return true; }
            if (pType.IsEnum)
            {
                // Matching ignores case, then parses the listed spelling, so typed "abc" matches a
                // listed "ABC".
                string sName = pField.EnumValues.FirstOrDefault(n => string.Equals(n, sText, StringComparison.OrdinalIgnoreCase));
                if (sName == null) return false;
                pValue = Enum.Parse(pType, sName);
                return true;
            }
            // Each branch sets pValue even when parsing fails (0 or false), so only the return
            // value says whether it is usable.
            if (pType == typeof(bool)) { bool bOK = bool.TryParse(sText, out bool b); pValue = b; return bOK; }
            if (pType == typeof(int)) { bool bOK = int.TryParse(sText, NumberStyles.Integer, CultureInfo.CurrentCulture, out int n); pValue = n; return bOK; }
            if (pType == typeof(float)) { bool bOK = GridValues.TryParseCell(sText, out float r); pValue = r; return bOK; }
            // Any other native type is refused.
            return false;
        }

        private bool SaveData()
        {
            // Commits the cell still being edited, so its value is compared too.
            gridOptions.EndEdit();
            var pChanges = new Dictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
            for (int i = 0; i < m_pRows.Count; i++)
            {
                var (sSection, pField, sOld) = m_pRows[i];
                string sText = FormatValue(gridOptions.Rows[i].Cells[colValue.Index].Value);
                // Unchanged rows are skipped, so a value already invalid in the model is never
                // rechecked.
                if (sText == sOld) continue;
                if (!TryConvert(pField, sText, out object pValue))
                {
                    ServiceModule.ShowMsg($"{pField.DisplayName}: '{sText}' is not valid. Expected {pField.Expected}.", MessageCategory.Warning);
                    // The first bad value stops the save before any section is prepared or
                    // written.
                    return false;
                }
                // Changes are grouped per section with ordinal keys, so names must match exactly
                // as read from Sections.
                if (!pChanges.TryGetValue(sSection, out var pSection)) pChanges[sSection] = pSection = new Dictionary<string, object>(StringComparer.Ordinal);
                pSection[pField.Name] = pValue;
            }

            // Every section is checked before any is written, so a refused value changes nothing.
            var pMutations = new List<RunOptionsMutation>();
            foreach (var pSection in pChanges)
            {
                if (!RunOptionsService.TryPrepare(m_pModelInfo, pSection.Key, pSection.Value.ToDictionary(p => p.Key, p => (object?)p.Value), out var pMutation, out var pError))
                {
                    ServiceModule.ShowMsg($"{pError.Field}: {pError.Message} Expected {pError.Expected}.", MessageCategory.Warning);
                    return false;
                }
                pMutations.Add(pMutation);
            }
            foreach (var pMutation in pMutations)
                RunOptionsService.Apply(pMutation, () => AssetService.GetInstance().IsDigitalTwinDirty = true);
            // Logs only when some section changed; an OK with no edits still returns true and
            // closes.
            if (pMutations.Count > 0)
                Logger.AddLog(LogArea.Hydraulic, LogAction.Edit, "Run Options", "", "Edit Run Options.");
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // On failure the dialog stays open with the user's edits still in the grid.
            if (!SaveData()) return;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves m_bOK false and writes nothing.
            Close();
        }
    }
}
