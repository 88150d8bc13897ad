/*
 * Exposes the risk-definition wizard to outside callers as named semantic elements and commands,
 * so its settings can be read, set and acted on without clicking through the pages.
 * ReadSemanticState snapshots the controls into a keyed dictionary, SetSemanticValueAsync writes
 * one key back into its control, and InvokeSemanticCommand closes, saves or runs the definition.
 * Save and run first copy the control state into m_pRiskInfo, then save the matrix, then persist
 * or compute. Risk matrix rows can arrive as typed objects or JSON; they are parsed into fresh
 * RiskMatrix rows, with a JSON path to the offending element on any error. Rejected values throw
 * before the form is changed.
 */
using DevExpress.Data.Helpers;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using System.Data;
using System.Globalization;
using System.Text.Json;
using CyneTra.AssetModule.Risk;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Risk;

namespace CyneTra.AssetModule
{
    public partial class frmCreateAssetRisk
    {

        /// <summary>
        /// Builds a new dictionary on each call, so callers get a snapshot rather than a live view.
        /// Text boxes are returned as raw strings with no number parsing, and choice keys are
        /// paired with an "...Options" key listing the valid values. Radio groups collapse to one
        /// word: for example, lofDataSource is "ml" only when optML is checked and "gis" otherwise.
        /// </summary>
        public IReadOnlyDictionary<string, object?> ReadSemanticState()
        {
            return new Dictionary<string, object?>
            {
                ["title"] = Text,
                ["activePage"] = wizd.SelectedPage?.Name ?? string.Empty,
                ["pageOptions"] = wizd.Pages.Cast<DevExpress.XtraWizard.BaseWizardPage>().Select(page => page.Name).ToArray(),
                ["riskName"] = m_pRiskInfo?.Name ?? string.Empty,
                ["scope"] = CurrentScope(),
                ["savedSelection"] = cmbSelection.Text,
                ["savedSelectionOptions"] = ComboOptions(cmbSelection),
                ["savedQuery"] = cmbQuery.Text,
                ["savedQueryOptions"] = ComboOptions(cmbQuery),
                ["lofDataSource"] = optML.Checked ? "ml" : "gis",
                ["lofUsePeakValue"] = chkPeakLOF.Checked,
                ["cofUsePeakValue"] = chkPeakCOF.Checked,
                ["lofItems"] = EnabledItemNames(m_pLOFItems),
                ["lofItemsOptions"] = ItemNames(m_pLOFItems),
                ["cofItems"] = EnabledItemNames(m_pCOFItems),
                ["cofItemsOptions"] = ItemNames(m_pCOFItems),
                ["riskCalculationMethod"] = CurrentRiskCalculationMethod(),
                ["riskMatrixType"] = cmbRiskMatrix.Text,
                ["riskMatrixTypeOptions"] = ComboOptions(cmbRiskMatrix),
                ["riskMatrixRows"] = RiskMatrixRows(m_pRiskInfo?.RiskMatrices),
                ["riskLevelOptions"] = Enum.GetNames(typeof(RiskLevel)),
                ["dividerMode"] = optDivideByValue.Checked ? "value" : "percentage",
                ["lofVeryLowDivider"] = txtLOFVeryLow.Text,
                ["lofLowDivider"] = txtLOFLow.Text,
                ["lofHighDivider"] = txtLOFHigh.Text,
                ["lofVeryHighDivider"] = txtLOFVeryHigh.Text,
                ["cofVeryLowDivider"] = txtCOFVeryLow.Text,
                ["cofLowDivider"] = txtCOFLow.Text,
                ["cofHighDivider"] = txtCOFHigh.Text,
                ["cofVeryHighDivider"] = txtCOFVeryHigh.Text,
                ["lofVeryLowBreaker"] = txtLOFVeryLowBreaker.Text,
                ["lofLowBreaker"] = txtLOFLowBreaker.Text,
                ["lofHighBreaker"] = txtLOFHighBreaker.Text,
                ["lofVeryHighBreaker"] = txtLOFVeryHighBreaker.Text,
                ["cofVeryLowBreaker"] = txtCOFVeryLowBreaker.Text,
                ["cofLowBreaker"] = txtCOFLowBreaker.Text,
                ["cofHighBreaker"] = txtCOFHighBreaker.Text,
                ["cofVeryHighBreaker"] = txtCOFVeryHighBreaker.Text,
                ["applyRiskWeighting"] = chkApplyRiskWeighting.Checked,
                ["lofTotalWeighting"] = txtLOFWeight.Text,
                ["cofTotalWeighting"] = txtCOFWeight.Text,
                ["riskRatingUseAbsoluteValues"] = chkAbsoluteScore.Checked,
                ["riskCategory1"] = txtCat1.Text,
                ["riskCategory2"] = txtCat2.Text,
                ["riskCategory3"] = txtCat3.Text,
                ["riskCategory4"] = txtCat4.Text,
                ["riskBreaker1"] = txtBreaker1.Text,
                ["riskBreaker2"] = txtBreaker2.Text,
                ["riskBreaker3"] = txtBreaker3.Text,
                ["riskBreaker4"] = txtBreaker4.Text,
            };
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. Keys are matched exactly and
        /// case-sensitively. The read-only keys from ReadSemanticState, such as title, riskName,
        /// pageOptions and every "...Options" list, have no case here, so they fall to the default
        /// branch and throw.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object? value)
        {
            // Text-box keys copy the converted string straight into the control with no range or
            // number check; validation is left to the form's own logic.
            switch (elementId)
            {
                case "activePage":
                    SelectPage(ToStringValue(value));
                    break;
                case "scope":
                    SetScope(ToStringValue(value));
                    break;
                case "savedSelection":
                    SelectComboValue(cmbSelection, value);
                    break;
                case "savedQuery":
                    SelectComboValue(cmbQuery, value);
                    break;
                case "lofDataSource":
                    SetLofDataSource(ToStringValue(value));
                    break;
                case "lofUsePeakValue":
                    chkPeakLOF.Checked = ToBoolean(value);
                    break;
                case "cofUsePeakValue":
                    chkPeakCOF.Checked = ToBoolean(value);
                    break;
                // After the Enable flags change in the bound item list, the grid is refreshed so
                // its check boxes show the new state.
                case "lofItems":
                    SetEnabledItems(m_pLOFItems, value, "LOF");
                    gridLOFSetup.RefreshDataSource();
                    break;
                case "cofItems":
                    SetEnabledItems(m_pCOFItems, value, "COF");
                    gridCOFSetup.RefreshDataSource();
                    break;
                case "riskCalculationMethod":
                    SetRiskCalculationMethod(ToStringValue(value));
                    break;
                case "riskMatrixType":
                    SelectComboValue(cmbRiskMatrix, value);
                    break;
                case "riskMatrixRows":
                    SetRiskMatrixRows(value);
                    break;
                case "dividerMode":
                    SetDividerMode(ToStringValue(value));
                    break;
                case "lofVeryLowDivider":
                    txtLOFVeryLow.Text = ToStringValue(value);
                    break;
                case "lofLowDivider":
                    txtLOFLow.Text = ToStringValue(value);
                    break;
                case "lofHighDivider":
                    txtLOFHigh.Text = ToStringValue(value);
                    break;
                case "lofVeryHighDivider":
                    txtLOFVeryHigh.Text = ToStringValue(value);
                    break;
                case "cofVeryLowDivider":
                    txtCOFVeryLow.Text = ToStringValue(value);
                    break;
                case "cofLowDivider":
                    txtCOFLow.Text = ToStringValue(value);
                    break;
                case "cofHighDivider":
                    txtCOFHigh.Text = ToStringValue(value);
                    break;
                case "cofVeryHighDivider":
                    txtCOFVeryHigh.Text = ToStringValue(value);
                    break;
                case "lofVeryLowBreaker":
                    txtLOFVeryLowBreaker.Text = ToStringValue(value);
                    break;
                case "lofLowBreaker":
                    txtLOFLowBreaker.Text = ToStringValue(value);
                    break;
                case "lofHighBreaker":
                    txtLOFHighBreaker.Text = ToStringValue(value);
                    break;
                case "lofVeryHighBreaker":
                    txtLOFVeryHighBreaker.Text = ToStringValue(value);
                    break;
                case "cofVeryLowBreaker":
                    txtCOFVeryLowBreaker.Text = ToStringValue(value);
                    break;
                case "cofLowBreaker":
                    txtCOFLowBreaker.Text = ToStringValue(value);
                    break;
                case "cofHighBreaker":
                    txtCOFHighBreaker.Text = ToStringValue(value);
                    break;
                case "cofVeryHighBreaker":
                    txtCOFVeryHighBreaker.Text = ToStringValue(value);
                    break;
                // The CheckedChanged handler is called directly after the assignment, so the
                // controls it updates are brought into line even when Checked already held the new
                // value.
                case "applyRiskWeighting":
                    chkApplyRiskWeighting.Checked = ToBoolean(value);
                    chkApplyRiskWeighting_CheckedChanged(this, EventArgs.Empty);
                    break;
                case "lofTotalWeighting":
                    txtLOFWeight.Text = ToStringValue(value);
                    break;
                case "cofTotalWeighting":
                    txtCOFWeight.Text = ToStringValue(value);
                    break;
                // As with weighting, the handler is called explicitly so the dependent controls
                // follow the new value.
                case "riskRatingUseAbsoluteValues":
                    chkAbsoluteScore.Checked = ToBoolean(value);
                    chkAbsoluteScore_CheckedChanged(this, EventArgs.Empty);
                    break;
                case "riskCategory1":
                    txtCat1.Text = ToStringValue(value);
                    break;
                case "riskCategory2":
                    txtCat2.Text = ToStringValue(value);
                    break;
                case "riskCategory3":
                    txtCat3.Text = ToStringValue(value);
                    break;
                case "riskCategory4":
                    txtCat4.Text = ToStringValue(value);
                    break;
                case "riskBreaker1":
                    txtBreaker1.Text = ToStringValue(value);
                    break;
                case "riskBreaker2":
                    txtBreaker2.Text = ToStringValue(value);
                    break;
                case "riskBreaker3":
                    txtBreaker3.Text = ToStringValue(value);
                    break;
                case "riskBreaker4":
                    txtBreaker4.Text = ToStringValue(value);
                    break;
                default:
                    // An unknown key adds no state change; the message and diagnostic carry the
                    // key as received, serialized to JSON.
                    throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown risk element '{elementId}'."), "invalidValue", "elementId", "a registered risk element", JsonSerializer.Serialize(elementId));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Commands are matched exactly. close and cancel only close; save persists and then
        /// closes; run computes results and leaves the form open.
        /// </summary>
        public void InvokeSemanticCommand(string elementId)
        {
            switch (elementId)
            {
                case "close":
                case "cancel":
                    // The flag is set before Close so that ShouldSkipSemanticClosePrompt already
                    // returns true while the form is closing.
                    m_bSemanticCloseWithoutPrompt = true;
                    Close();
                    break;
                case "save":
                    // If saving throws, the flag and Close below are never reached, so the form
                    // stays open with its current state.
                    SaveSemanticDefinition();
                    m_bSemanticCloseWithoutPrompt = true;
                    Close();
                    break;
                case "run":
                    RunSemanticRisk();
                    break;
                default:
                    throw new InvalidOperationException($"Unknown risk command '{elementId}'.");
            }
        }

        /// <summary>
        /// Returns true once a semantic close, cancel or save command has started closing the form.
        /// </summary>
        private bool ShouldSkipSemanticClosePrompt()
        {
            return m_bSemanticCloseWithoutPrompt;
        }

        /// <summary>
        /// Order matters: control state is copied into m_pRiskInfo and the matrix is saved before
        /// the whole object goes to the database. m_bOK is set only when all three steps return
        /// without throwing.
        /// </summary>
        private void SaveSemanticDefinition()
        {
            ApplySemanticDefinitionToRiskInfo();
            SaveRiskMatrix();
            AssetService.GetInstance().SaveRiskInfoToDB(m_pRiskInfo!, false);
            m_bOK = true;
        }

        /// <summary>
        /// Copies the definition and run scope into m_pRiskInfo and saves the matrix, then calls
        /// the run service with the updated object.
        /// </summary>
        private void RunSemanticRisk()
        {
            ApplySemanticDefinitionToRiskInfo();
            ApplySemanticRunScope();
            SaveRiskMatrix();

            var runResult = AssetAnalysisRunService.RunRisk(AssetService.GetInstance(), m_pRiskInfo!);
            // A failed run throws with the service's message before any field is touched, so
            // earlier LOF, COF and risk results stay as they were.
            if (!runResult.Success)
            {
                throw new InvalidOperationException(runResult.Message);
            }

            // The result sequences are copied into new lists. The risk grid is then bound to the
            // risk info's own list and made read-only.
            m_pLOFResult = runResult.LofResults.ToList();
            m_pCOFResult = runResult.CofResults.ToList();
            m_pRiskInfo.RiskResults = runResult.RiskResults.ToList();
            gridRisk.DataSource = m_pRiskInfo.RiskResults;
            gridViewRisk.OptionsBehavior.Editable = false;
            m_bOK = true;
        }

        /// <summary>
        /// Maps controls onto m_pRiskInfo. LOFDataSource is stored as 1 when GIS is checked and 0
        /// otherwise.
        /// </summary>
        private void ApplySemanticDefinitionToRiskInfo()
        {
            m_pRiskInfo!.LOFDataSource = optGIS.Checked ? 1 : 0;
            m_pRiskInfo.LOFUsePeakValue = chkPeakLOF.Checked;
            m_pRiskInfo.COFUsePeakValue = chkPeakCOF.Checked;
            // Only enabled items with a non-blank name are stored, as plain name lists.
            m_pRiskInfo.LOFList = EnabledItemNames(m_pLOFItems).ToList();
            m_pRiskInfo.COFList = EnabledItemNames(m_pCOFItems).ToList();

            // Scope is chosen in the order selection, saved selection, saved query. If none of
            // those is checked it is All, without reading optScopeAllAssets itself.
            if (optScopeSelection.Checked)
                m_pRiskInfo.RiskScope = RiskScope.Selected;
            else if (optScopeSavedSelection.Checked)
                m_pRiskInfo.RiskScope = RiskScope.SavedSelection;
            else if (optScopeSavedQuery.Checked)
                m_pRiskInfo.RiskScope = RiskScope.SavedQuery;
            else
                m_pRiskInfo.RiskScope = RiskScope.All;

            // Both saved names are copied whatever the scope, so a name typed for an unused scope
            // is stored too.
            m_pRiskInfo.SavedSelection = cmbSelection.Text;
            m_pRiskInfo.SavedQuery = cmbQuery.Text;
        }

        /// <summary>
        /// Reapplies peak-value flags, scope and saved names just before a run. With the ML source
        /// it also moves the wizard to the LOF results page.
        /// </summary>
        private void ApplySemanticRunScope()
        {
            if (optML.Checked)
            {
                wizd.SelectedPage = wizardPageLOFResults;
            }

            m_pRiskInfo!.LOFUsePeakValue = chkPeakLOF.Checked;
            m_pRiskInfo.COFUsePeakValue = chkPeakCOF.Checked;

            // Uses the same scope precedence as ApplySemanticDefinitionToRiskInfo.
            if (optScopeSelection.Checked)
                m_pRiskInfo.RiskScope = RiskScope.Selected;
            else if (optScopeSavedSelection.Checked)
                m_pRiskInfo.RiskScope = RiskScope.SavedSelection;
            else if (optScopeSavedQuery.Checked)
                m_pRiskInfo.RiskScope = RiskScope.SavedQuery;
            else
                m_pRiskInfo.RiskScope = RiskScope.All;

            m_pRiskInfo.SavedSelection = cmbSelection.Text;
            m_pRiskInfo.SavedQuery = cmbQuery.Text;
        }

        /// <summary>
        /// Recomputes risk results from the LOF and COF results already held in the form. The
        /// matrix is saved first so that the calculation sees the current grid rows.
        /// </summary>
        private void BuildSemanticRiskResults()
        {
            SaveRiskMatrix();
            // Both weights default to 1 and are replaced by the stored totals only when weighting
            // is on. For example, with weighting off the call receives 1 and 1 whatever the totals
            // hold.
            float lofWeight = 1;
            float cofWeight = 1;
            if (m_pRiskInfo!.ApplyRiskWeighting)
            {
                lofWeight = (float)m_pRiskInfo.LOFTotalWeighting;
                cofWeight = (float)m_pRiskInfo.COFTotalWeighting;
            }

            // optGIS.Checked tells the calculation which LOF source the results came from.
            m_pRiskInfo.RiskResults = AssetModule.CalculateRisk(optGIS.Checked, m_pLOFResult, m_pCOFResult, m_pRiskInfo, lofWeight, cofWeight, false);
            gridRisk.DataSource = m_pRiskInfo.RiskResults;
            gridViewRisk.OptionsBehavior.Editable = false;
        }

        private void SelectPage(string pageName)
        {
            // Page names are compared ordinally and case-sensitively against each page's Name, the
            // same values listed in pageOptions.
            var page = wizd.Pages.Cast<DevExpress.XtraWizard.BaseWizardPage>().FirstOrDefault(item => string.Equals(item.Name, pageName, StringComparison.Ordinal));
            if (page == null)
            {
                // An unknown name throws and leaves the current page unchanged.
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown risk wizard page '{pageName}'."), "invalidValue", "value", "a current risk wizard page name", JsonSerializer.Serialize(pageName));
            }

            wizd.SelectedPage = page;
        }

        /// <summary>
        /// Checks run in a fixed order and fall back to "all". The returned words are the spellings
        /// SetScope accepts after normalization.
        /// </summary>
        private string CurrentScope()
        {
            if (optScopeSelection.Checked) return "selection";
            if (optScopeSavedSelection.Checked) return "savedSelection";
            if (optScopeSavedQuery.Checked) return "savedQuery";
            return "all";
        }

        private void SetScope(string scope)
        {
            // The case labels are lowercase, so a match relies on Normalize turning, for example,
            // "savedSelection" into "savedselection".
            switch (Normalize(scope))
            {
                case "selection":
                    optScopeSelection.Checked = true;
                    break;
                case "savedselection":
                    optScopeSavedSelection.Checked = true;
                    break;
                case "savedquery":
                    optScopeSavedQuery.Checked = true;
                    break;
                case "all":
                    optScopeAllAssets.Checked = true;
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown scope '{scope}'."), "invalidValue", "value", "all, selection, savedSelection or savedQuery", JsonSerializer.Serialize(scope), "Use a native scope name; case, underscore and hyphen normalization remains unchanged.");
            }

            // Runs only after a valid scope is applied, so the related controls follow the new
            // radio choice.
            CheckScopeStatus();
        }

        /// <summary>
        /// Falls back to "riskRating" when neither normalization nor classification is checked.
        /// </summary>
        private string CurrentRiskCalculationMethod()
        {
            if (optNormalization.Checked) return "normalization";
            if (optClassification.Checked) return "classification";
            return "riskRating";
        }

        private void SetRiskCalculationMethod(string method)
        {
            switch (Normalize(method))
            {
                case "normalization":
                    optNormalization.Checked = true;
                    break;
                case "classification":
                    optClassification.Checked = true;
                    break;
                case "riskrating":
                    optRiskRating.Checked = true;
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown risk calculation method '{method}'."), "invalidValue", "value", "normalization, classification or riskRating", JsonSerializer.Serialize(method));
            }
        }

        private void SetLofDataSource(string source)
        {
            switch (Normalize(source))
            {
                case "gis":
                    optGIS.Checked = true;
                    break;
                case "ml":
                    // ML can only be chosen when its radio button is enabled for the current asset
                    // type. Otherwise this throws a plain exception with no diagnostic attached.
                    if (!optML.Enabled)
                    {
                        throw new InvalidOperationException("ML LOF data source is not enabled for the active asset type.");
                    }

                    optML.Checked = true;
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown LOF data source '{source}'."), "invalidValue", "value", "gis or ml", JsonSerializer.Serialize(source));
            }
        }

        private void SetDividerMode(string mode)
        {
            switch (Normalize(mode))
            {
                case "percentage":
                    optDivideByPercentage.Checked = true;
                    break;
                case "value":
                    optDivideByValue.Checked = true;
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown divider mode '{mode}'."), "invalidValue", "value", "percentage or value", JsonSerializer.Serialize(mode));
            }

            // Called after the radio changes so the divider inputs shown match the chosen mode.
            SetDividerVisibility();
        }

        private void SetRiskMatrixRows(object? value)
        {
            var rows = ParseRiskMatrixRows(value);
            // An empty result, including an empty string, is rejected and the existing matrix is
            // kept.
            if (rows.Count < 1)
            {
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException("Risk matrix rows cannot be empty."), "invalidValue", "value", "at least one risk matrix row", "empty rows");
            }

            // The whole matrix list is replaced, not merged. The grid is rebound and refreshed to
            // show the new rows.
            m_pRiskInfo!.RiskMatrices = rows;
            gridMatrix.DataSource = m_pRiskInfo.RiskMatrices;
            gridViewMatrix.RefreshData();
        }

        /// <summary>
        /// Projects matrix rows into anonymous objects with each level turned to its enum name by
        /// ToString, the form that riskLevelOptions lists. A null input gives an empty array.
        /// </summary>
        private static IReadOnlyList<object> RiskMatrixRows(IEnumerable<RiskMatrix>? rows)
        {
            return rows?.Select(row => new
            {
                id = row.ID,
                cofLevel = row.COFLevel ?? string.Empty,
                veryLowLof = row.VeryLowLOF.ToString(),
                lowLof = row.LowLOF.ToString(),
                mediumLof = row.MediumLOF.ToString(),
                highLof = row.HighLOF.ToString(),
                veryHighLof = row.VeryHighLOF.ToString(),
            }).Cast<object>().ToArray() ?? Array.Empty<object>();
        }

        /// <summary>
        /// Accepts typed rows, a JsonElement, or text holding JSON. Typed rows are copied so the
        /// form does not share row objects with the caller.
        /// </summary>
        private static List<RiskMatrix> ParseRiskMatrixRows(object? value)
        {
            if (value is IEnumerable<RiskMatrix> typedRows)
            {
                return typedRows.Select(CopyRiskMatrixRow).ToList();
            }

            // JsonElement input goes through the overload that passes no hint, so its errors carry
            // paths rooted at "value".
            if (value is JsonElement jsonElement)
            {
                return ParseRiskMatrixRows(jsonElement);
            }

            // Blank text returns an empty list here. SetRiskMatrixRows is what turns that into an
            // error.
            var text = ToStringValue(value).Trim();
            if (string.IsNullOrEmpty(text))
            {
                return new List<RiskMatrix>();
            }

            try
            {
                // The document is disposed at the end of this block. That is safe because the core
                // parser builds independent RiskMatrix objects before returning.
                using var document = JsonDocument.Parse(text);
                return ParseRiskMatrixRowsCore(document.RootElement, "value", MatrixJsonPathHint);
            }
            catch (JsonException ex)
            {
                // Only JSON syntax errors are wrapped here. The wrong-type exceptions from the
                // core parser are InvalidOperationException, so they pass through with their own
                // path.
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException("Invalid risk matrix JSON. " + ex.Message, ex), "invalidJson", "value", "valid risk matrix JSON", "malformed JSON text", "Path refers to the JSON text parsed from the supplied value. Supply a JSON array of risk matrix row objects.");
            }
        }

        private static List<RiskMatrix> ParseRiskMatrixRows(JsonElement element) => ParseRiskMatrixRowsCore(element, "value");

        /// <summary>
        /// Unwraps one object level: a "value" property wins over "riskMatrixRows", and the path
        /// grows to match. Nesting deeper than that is not unwrapped.
        /// </summary>
        private static List<RiskMatrix> ParseRiskMatrixRowsCore(JsonElement element, string path, string? hint = null)
        {
            var jsonElement = element;
            if (jsonElement.ValueKind == JsonValueKind.Object)
            {
                if (jsonElement.TryGetProperty("value", out var nestedValue))
                {
                    jsonElement = nestedValue;
                    path += ".value";
                }
                else if (jsonElement.TryGetProperty("riskMatrixRows", out var nestedRows))
                {
                    jsonElement = nestedRows;
                    path += ".riskMatrixRows";
                }
            }

            // After unwrapping, anything other than an array throws with the path reached and the
            // JSON kind actually found.
            if (jsonElement.ValueKind != JsonValueKind.Array)
            {
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException("Risk matrix rows must be a JSON array."), "wrongType", path, "a JSON array", jsonElement.ValueKind.ToString(), hint);
            }

            var rows = new List<RiskMatrix>();
            foreach (var row in jsonElement.EnumerateArray())
            {
                // The index comes from rows.Count before the add, so the third element gets a path
                // such as "value.riskMatrixRows[2]".
                rows.Add(ParseRiskMatrixRowCore(row, path + "[" + rows.Count.ToString(CultureInfo.InvariantCulture) + "]", hint));
            }

            return rows;
        }

        /// <summary>
        /// Each row must be a JSON object. Its id and five LOF-level fields are read by helpers
        /// that get the row path and hint, so their errors also point at the offending row.
        /// </summary>
        private static RiskMatrix ParseRiskMatrixRowCore(JsonElement row, string path, string? hint = null)
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException("Each risk matrix row must be a JSON object."), "wrongType", path, "a JSON object", row.ValueKind.ToString(), hint);
            }

            return new RiskMatrix
            {
                ID = GetIntCore(row, "id", 0, path, hint),
                COFLevel = GetString(row, "cofLevel"),
                VeryLowLOF = GetRiskLevelCore(row, "veryLowLof", path, hint),
                LowLOF = GetRiskLevelCore(row, "lowLof", path, hint),
                MediumLOF = GetRiskLevelCore(row, "mediumLof", path, hint),
                HighLOF = GetRiskLevelCore(row, "highLof", path, hint),
                VeryHighLOF = GetRiskLevelCore(row, "veryHighLof", path, hint)
            };
        }

        /// <summary>
        /// Copies the seven fields into a new object, so later edits in the grid do not change the
        /// caller's rows.
        /// </summary>
        private static RiskMatrix CopyRiskMatrixRow(RiskMatrix row)
        {
            return new RiskMatrix
            {
                ID = row.ID,
                COFLevel = row.COFLevel,
                VeryLowLOF = row.VeryLowLOF,
                LowLOF = row.LowLOF,
                MediumLOF = row.MediumLOF,
                HighLOF = row.HighLOF,
                VeryHighLOF = row.VeryHighLOF
            };
        }

        /// <summary>
        /// Skips null items and items with blank names; a null list gives an empty array. The
        /// result is a new array of enabled names in item order.
        /// </summary>
        private static IReadOnlyList<string> EnabledItemNames(IEnumerable<COFItemInfo>? items)
        {
            return items?.Where(item => item != null && item.Enable && !string.IsNullOrWhiteSpace(item.Name)).Select(item => item.Name).ToArray() ?? Array.Empty<string>();
        }

        /// <summary>
        /// Lists every non-blank name whatever its Enable flag. These are the valid choices that
        /// SetEnabledItems checks against.
        /// </summary>
        private static IReadOnlyList<string> ItemNames(IEnumerable<COFItemInfo>? items)
        {
            return items?.Where(item => item != null && !string.IsNullOrWhiteSpace(item.Name)).Select(item => item.Name).ToArray() ?? Array.Empty<string>();
        }

        private static void SetEnabledItems(IReadOnlyList<COFItemInfo>? items, object? value, string itemKind)
        {
            // A missing or empty item list is rejected before the value is parsed.
            if (items == null || items.Count < 1)
            {
                throw new InvalidOperationException($"{itemKind} items are not available for this risk definition.");
            }

            var names = ParseNameList(value);
            var availableNames = ItemNames(items);
            // Names are compared case-insensitively. Every unknown name is collected before
            // throwing, so one error lists them all.
            var availableSet = new HashSet<string>(availableNames, StringComparer.OrdinalIgnoreCase);
            var unknown = names.Where(name => !availableSet.Contains(name)).ToArray();
            // Validation ends before any Enable flag is changed, so a bad list leaves the items
            // untouched.
            if (unknown.Length > 0)
            {
                throw ScoringInputDiagnostic.Attach<InvalidOperationException>(new InvalidOperationException($"Unknown {itemKind} item(s): {string.Join(", ", unknown)}. Valid options: {string.Join(", ", availableNames)}."), "invalidValue", "value", "names from the current " + itemKind + " items", string.Join(", ", unknown), "Names shown here follow native trimming and case-insensitive deduplication; use the current item options.");
            }

            // Duplicates collapse in the set. Every item is then set: for example, with items A, B
            // and C and the value ["a","c"], A and C are enabled and B is disabled. An empty list
            // disables all items.
            var selected = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
            foreach (var item in items)
            {
                item.Enable = !string.IsNullOrWhiteSpace(item.Name) && selected.Contains(item.Name);
            }
        }
    }
}
