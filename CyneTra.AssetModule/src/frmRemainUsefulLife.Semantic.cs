/*
 * Exposes the Remaining Useful Life form to a non-visual caller by reading and writing the same
 * controls and definition object that the interactive form uses. ReadSemanticState takes a
 * snapshot of the control values and definition counts. SetSemanticValueAsync routes each element
 * id to a setter that checks the value, updates the control or definition, and marks the form
 * dirty only when something actually changed. InvokeSemanticCommandAsync maps command ids onto the
 * run, report, save, asset-group and close paths. Unlike the toolbar handlers, these paths report
 * failures by throwing instead of showing message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyneTra.AssetModule.Risk;

namespace CyneTra.AssetModule
{
    /// <summary>Native-canonical Remaining Useful Life semantic parameter snapshots.</summary>
    public partial class frmRemainUsefulLife
    {
        /// <summary>
        /// Builds a new dictionary on each call, so callers get a snapshot that later edits do not
        /// change. "selectionOnly" is true only when the box is both checked and enabled, which
        /// matches what a save stores. Missing definition data shows up as empty strings or zero
        /// counts.
        /// </summary>
        public IReadOnlyDictionary<string, object?> ReadSemanticState()
        {
            // "lofDataSource" falls back to "gis" whenever the ML option is not checked, including
            // when neither radio button is checked.
            return new Dictionary<string, object?>
            {
                ["title"] = Text,
                ["name"] = m_pRULInfo?.Name ?? string.Empty,
                ["lofDataSource"] = optML.Checked ? "ml" : "gis",
                ["lofDataSourceOptions"] = new[] { "gis", "ml" },
                ["installYearField"] = cmbInstallYearField.Text,
                ["installYearFieldOptions"] = ComboOptions(cmbInstallYearField),
                ["defaultLife"] = txtDefaultLife.Text,
                ["selectionOnly"] = chkSelection.Checked && chkSelection.Enabled,
                ["selectionEnabled"] = chkSelection.Enabled,
                ["selectionLabel"] = chkSelection.Text,
                ["groupField"] = m_pRULInfo?.GroupFld ?? string.Empty,
                ["groupFieldOptions"] = ComboOptions(cmbInstallYearField),
                ["assetGroupCount"] = m_pRULInfo?.AssetGroups?.Count ?? 0,
                ["resultCount"] = m_pRULInfo?.RULResults?.Count ?? 0,
                ["isDirty"] = m_bDirty
            };
        }

        public Task SetSemanticValueAsync(string elementId, object? value)
        {
            // Each known id is handled in place. Any other id throws with an attached diagnostic,
            // so a typo is never ignored silently.
            switch (elementId)
            {
                case "lofDataSource":
                    SetLofDataSource(ToStringValue(value));
                    break;
                case "installYearField":
                    // The text is captured first because SelectComboValue may leave the text
                    // unchanged. In that case no dirty mark is needed.
                    string previousYearField = cmbInstallYearField.Text;
                    SelectComboValue(cmbInstallYearField, value);
                    if (!string.Equals(cmbInstallYearField.Text, previousYearField, StringComparison.Ordinal))
                        MarkDirty();
                    break;
                case "defaultLife":
                    string defaultLife = ToStringValue(value);
                    // The comparison is ordinal, so a change that differs only in letter case
                    // still counts as an edit and marks the form dirty.
                    if (!string.Equals(txtDefaultLife.Text, defaultLife, StringComparison.Ordinal))
                    {
                        txtDefaultLife.Text = defaultLife;
                        MarkDirty();
                    }
                    break;
                case "selectionOnly":
                    SetSelectionOnly(ToBoolean(value));
                    break;
                case "groupField":
                    SetGroupField(ToStringValue(value));
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException($"Unknown Remaining Useful Life element '{elementId}'."),
                        "invalidValue",
                        "elementId",
                        "a registered Remaining Useful Life element",
                        System.Text.Json.JsonSerializer.Serialize(elementId));
            }
            return Task.CompletedTask;
        }

        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            // "run" passes false so a failed run throws. After a successful run the definition is
            // saved at once, which clears the dirty flag that the run set.
            switch (elementId)
            {
                case "run":
                    if (await RunRulCalculationAsync(false))
                    {
                        SaveSemanticDefinition();
                    }
                    break;
                case "report":
                    // With false, an empty result set throws instead of showing a warning.
                    ShowRulReport(false);
                    break;
                case "assetGroups":
                    await OpenAssetGroupsSemanticAsync();
                    break;
                case "save":
                    SaveSemanticDefinition();
                    break;
                case "cancel":
                    DiscardAndCloseSemantic();
                    break;
                case "close":
                    TryCloseSemantic();
                    break;
                default:
                    throw new InvalidOperationException($"Unknown Remaining Useful Life command '{elementId}'.");
            }
        }

        /// <summary>
        /// Turns the boolean failures of SaveData into exceptions so a semantic caller cannot miss
        /// them.
        /// </summary>
        private void SaveSemanticDefinition()
        {
            if (m_pRULInfo == null)
            {
                throw new InvalidOperationException("Remaining Useful Life definition is not initialized.");
            }

            if (!SaveData())
            {
                throw new InvalidOperationException("Remaining Useful Life data could not be saved.");
            }
        }

        public async Task<frmRULAssetGroup> OpenAssetGroupsSemanticAsync()
        {
            if (m_pRULInfo == null)
            {
                throw new InvalidOperationException("Remaining Useful Life definition is not initialized.");
            }

            // Reuses an asset-group window this form already owns, even a hidden one, so repeated
            // calls never stack several windows. Disposed forms are skipped because they cannot be
            // shown again.
            frmRULAssetGroup? existing = OwnedForms.OfType<frmRULAssetGroup>().FirstOrDefault(form => !form.IsDisposed);
            if (existing != null)
            {
                if (!existing.Visible)
                {
                    existing.Show(this);
                }
                existing.Activate();
                return existing;
            }

            frmRULAssetGroup form = await CreateAssetGroupFormAsync();
            // Show(this) makes the new window owned by this form. That ownership is what lets the
            // OwnedForms lookup find it next time. The window is modeless, unlike the toolbar
            // button's modal dialog.
            form.Show(this);
            form.Activate();
            return form;
        }

        private void SetLofDataSource(string source)
        {
            bool previousChecked = optML.Checked;
            // Normalize makes the match ignore case, underscores, hyphens, slashes and outer
            // whitespace. For example, "AI/ML_Results" becomes "aimlresults" and selects the ML
            // option.
            switch (Normalize(source))
            {
                case "gis":
                case "gisdata":
                    // Both radio buttons sit in the same group box, so checking one unchecks the
                    // other.
                    optGIS.Checked = true;
                    break;
                case "ml":
                case "ai":
                case "aiml":
                case "aimlresults":
                    optML.Checked = true;
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException($"Unknown Remaining Useful Life LOF data source '{source}'."),
                        "invalidValue",
                        "value",
                        "gis/gisData or ml/ai/aiMl/aiMlResults",
                        System.Text.Json.JsonSerializer.Serialize(source),
                        "Use a native source name; case, underscore, hyphen and slash normalization remains unchanged.");
            }
            // Compares the ML state before and after the change, so picking the source that is
            // already active leaves the dirty flag alone.
            if (optML.Checked != previousChecked)
                MarkDirty();
        }

        private void SetSelectionOnly(bool selectionOnly)
        {
            // Turning selection mode on needs an enabled box. Turning it off is always allowed.
            if (selectionOnly && !chkSelection.Enabled)
            {
                throw new InvalidOperationException("Selection-only RUL mode is disabled because the active asset layer has no selected assets.");
            }

            if (chkSelection.Checked != selectionOnly)
            {
                chkSelection.Checked = selectionOnly;
                MarkDirty();
            }
        }

        private void SetGroupField(string fieldName)
        {
            if (m_pRULInfo == null)
            {
                throw new InvalidOperationException("Remaining Useful Life definition is not initialized.");
            }
            // A blank name is accepted and clears the group field. A non-blank name must match one
            // of the listed field names, ignoring case.
            if (!string.IsNullOrWhiteSpace(fieldName) &&
                !ComboOptions(cmbInstallYearField).Contains(fieldName, StringComparer.OrdinalIgnoreCase))
            {
                throw ScoringInputDiagnostic.Attach(
                    new InvalidOperationException($"Unknown Remaining Useful Life group field '{fieldName}'."),
                    "invalidValue",
                    "value",
                    "a current Remaining Useful Life group field",
                    System.Text.Json.JsonSerializer.Serialize(fieldName));
            }
            // The stored name keeps the caller's exact casing. A change that differs only in case
            // is still written and marks the form dirty.
            if (!string.Equals(m_pRULInfo.GroupFld, fieldName, StringComparison.Ordinal))
            {
                m_pRULInfo.GroupFld = fieldName;
                MarkDirty();
            }
        }

        private static IReadOnlyList<string> ComboOptions(System.Windows.Forms.ComboBox combo)
        {
            // Converts each item to a string and drops null or empty entries.
            return combo.Items.Cast<object>().Select(Convert.ToString).Where(item => !string.IsNullOrEmpty(item)).ToArray()!;
        }

        private static void SelectComboValue(System.Windows.Forms.ComboBox combo, object? value)
        {
            string selected = ToStringValue(value);
            // FindStringExact ignores case, so "installdate" selects an item listed as
            // "InstallDate". A value that matches no item is typed in as free text instead.
            int exactIndex = combo.FindStringExact(selected);
            if (exactIndex >= 0)
            {
                // Assigns only when the value differs, so no needless change events fire.
                if (combo.SelectedIndex != exactIndex)
                {
                    combo.SelectedIndex = exactIndex;
                }
            }
            else if (!string.Equals(combo.Text, selected, StringComparison.Ordinal))
            {
                combo.Text = selected;
            }
        }

        /// <summary>
        /// Never returns null, so later string calls such as Normalize can rely on a real string. A
        /// null value becomes an empty string.
        /// </summary>
        private static string ToStringValue(object? value) => Convert.ToString(value) ?? string.Empty;

        private static bool ToBoolean(object? value)
        {
            try
            {
                // Real booleans pass through unchanged. Text such as "True" or " false " is parsed
                // by bool.TryParse. Anything else goes to Convert.ToBoolean, where for example 1
                // gives true, 0 gives false and null gives false.
                return value switch
                {
                    bool boolean => boolean,
                    string text when bool.TryParse(text, out bool parsed) => parsed,
                    _ => Convert.ToBoolean(value)
                };
            }
            catch (FormatException exception)
            {
                // Only a FormatException, for example from unparsable text such as "yes", gets a
                // diagnostic attached. It is then rethrown with its original stack trace.
                ScoringInputDiagnostic.Attach(
                    exception,
                    "wrongType",
                    "value",
                    "Boolean, Boolean text, or a value supported by Convert.ToBoolean",
                    ScoringInputDiagnostic.Describe(value),
                    "Use true/false or Boolean text; numeric and null conversions remain native.");
                throw;
            }
        }

        private static string Normalize(string value)
        {
            // Separators are removed before trimming and lower-casing. Whitespace inside the
            // string is kept.
            return value.Replace("_", string.Empty, StringComparison.Ordinal)
                .Replace("-", string.Empty, StringComparison.Ordinal)
                .Replace("/", string.Empty, StringComparison.Ordinal)
                .Trim()
                .ToLowerInvariant();
        }
    }
}
