/*
 * Gives automation a string-keyed way to drive the manhole inspection import dialog without
 * clicking through the UI. ReadPacpMdbSemanticState returns a dictionary snapshot of the dialog.
 * SetPacpMdbSemanticValueAsync writes the MDB path list, the defect-code standard or the CSV
 * export directory. The two command dispatchers run import, validation, survey import, CSV export,
 * save, cancel and close. These members share state through m_pInspectionInfo, the m_semantic*
 * fields, m_bDirty and the Save button, and the latest import, export and validation results are
 * echoed back in the snapshot. The expected order is to set paths before "import" and a directory
 * before "exportCsv", then "save" or "cancel", because "close" throws while changes are unsaved.
 */
using System.Linq;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon.FormButtonPanel;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.Tile;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Utils.Drawing;
using CyneTra.Core;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.AssetModule.Risk;
using System.Text.Json;
using CyneTra.ArcGISNative;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using System.Web;
using DevExpress.XtraBars.Alerter;

using CyneTra.Application;
using System.Threading.Tasks;

namespace CyneTra.AssetModule;

public partial class frmManholeInspection : System.Windows.Forms.Form
{
    /// <summary>
    /// Builds a fresh snapshot on every call, fetching the standards list from AssetService with
    /// argument 0 each time. When Resolve finds no match, the standard ID falls back to the ID
    /// stored on the inspection and the revision falls back to the stored one, then to 0. The same
    /// options object is published under both option keys.
    /// </summary>
    public System.Collections.Generic.IReadOnlyDictionary<string, object> ReadPacpMdbSemanticState()
    {
        var standards = CyneTra.Application.AssetService.GetInstance().GetDefectCodeStandards(0);
        var selectedStandard = m_pInspectionInfo == null
            ? null
            : ManholeInspectionDefectCodeStandardSelection.Resolve(m_pInspectionInfo, standards);
        var standardOptions = ManholeInspectionDefectCodeStandardSelection.CreateOptions(standards);
        // Sums conditions over all inspections, skipping those whose condition list is null. For
        // example, inspections holding 2, null and 5 conditions give 7, and a missing inspection
        // info gives 0.
        var conditionCount = m_pInspectionInfo?.Inspections?.Where(inspection => inspection?.Conditions != null)
            .Sum(inspection => inspection.Conditions.Count) ?? 0;
        return new System.Collections.Generic.Dictionary<string, object>
        {
            ["title"] = Text,
            ["assetKind"] = "manhole",
            ["inspectionName"] = m_pInspectionInfo?.Name ?? string.Empty,
            ["defectCodeStandardId"] = selectedStandard?.Id ?? m_pInspectionInfo?.DefectCodeStandardId ?? string.Empty,
            ["defectCodeStandardIdOptions"] = standardOptions,
            ["defectCodeStandardName"] = selectedStandard?.Name ?? string.Empty,
            ["defectCodeStandardRevision"] = selectedStandard?.Revision ?? m_pInspectionInfo?.DefectCodeStandardRevision ?? 0,
            ["availableDefectCodeStandards"] = standardOptions,
            ["mdbPaths"] = m_semanticPacpMdbPaths.ToArray(),
            ["importReady"] = m_semanticPacpMdbPaths.Count > 0,
            ["isDirty"] = m_bDirty,
            ["readOnly"] = m_bReadOnly,
            ["readOnlyReason"] = m_bReadOnly ? "Inspection dialog is read-only" : null,
            ["inspectionCount"] = m_pInspectionInfo?.Inspections?.Count ?? 0,
            ["conditionCount"] = conditionCount,
            ["exportDirectory"] = m_semanticCsvExportDirectory,
            ["exportReady"] = !string.IsNullOrWhiteSpace(m_semanticCsvExportDirectory)
                && (m_pInspectionInfo?.Inspections?.Count ?? 0) > 0
                && conditionCount > 0,
            ["lastImport"] = m_semanticPacpImportResult,
            ["lastExport"] = m_semanticCsvExportResult,
            ["lastValidation"] = m_semanticValidationResult
        };
    }

    /// <summary>
    /// Returns an already completed task, so callers see either immediate success or a synchronous
    /// throw. Unknown element IDs fail with diagnostic details attached.
    /// </summary>
    public System.Threading.Tasks.Task SetPacpMdbSemanticValueAsync(string elementId, object value)
    {
        switch (elementId)
        {
            // Both IDs replace the whole list rather than appending to it, so a null value clears
            // it.
            case "mdbPath":
            case "mdbPaths":
                m_semanticPacpMdbPaths.Clear();
                m_semanticPacpMdbPaths.AddRange(ToSemanticPathList(value));
                break;
            case "defectCodeStandardId":
                SetSemanticDefectCodeStandard(value);
                break;
            case "exportDirectory":
                var semanticExportDirectory = System.Convert.ToString(value)?.Trim();
                // Blank or whitespace-only input is rejected before any state changes.
                if (string.IsNullOrWhiteSpace(semanticExportDirectory))
                {
                    throw ScoringInputDiagnostic.Attach(
                        new System.InvalidOperationException("Manhole inspection CSV export requires an output directory."),
                        code: "empty",
                        path: "value",
                        expected: "nonempty output directory",
                        actual: JsonSerializer.Serialize(semanticExportDirectory),
                        hint: "Supply a nonblank absolute path for the CSV export directory.");
                }

                // Relative paths are refused rather than resolved against the process working
                // directory. GetFullPath then only normalises the path, so for example
                // C:\out\..\csv is stored as C:\csv.
                if (!System.IO.Path.IsPathRooted(semanticExportDirectory))
                {
                    throw ScoringInputDiagnostic.Attach(
                        new System.InvalidOperationException("Manhole inspection CSV export directory must be an absolute path."),
                        code: "invalidValue",
                        path: "value",
                        expected: "absolute directory path",
                        actual: JsonSerializer.Serialize(semanticExportDirectory),
                        hint: "Use an absolute directory path rather than a relative path.");
                }

                m_semanticCsvExportDirectory = System.IO.Path.GetFullPath(semanticExportDirectory);
                // Drops the previous export result so the snapshot does not report an export made
                // to a different directory.
                m_semanticCsvExportResult = null;
                break;
            default:
                throw ScoringInputDiagnostic.Attach(
                    new System.InvalidOperationException($"Unknown manhole PACP import element '{elementId}'."),
                    code: "unknown",
                    path: "elementId",
                    expected: "mdbPath, mdbPaths, defectCodeStandardId or exportDirectory",
                    actual: JsonSerializer.Serialize(elementId),
                    hint: "Use one of the writable PACP import element IDs: mdbPath, mdbPaths, defectCodeStandardId or exportDirectory.");
        }

        return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Both guards throw before anything is touched. The previous ID and revision are captured so
    /// that only a real change marks the form dirty.
    /// </summary>
    private void SetSemanticDefectCodeStandard(object value)
    {
        if (m_pInspectionInfo == null)
            throw new System.InvalidOperationException("Manhole inspection is not initialized.");
        if (m_bReadOnly)
            throw new System.InvalidOperationException("Manhole inspection is read-only.");

        var previousStandardId = m_pInspectionInfo.DefectCodeStandardId;
        var previousRevision = m_pInspectionInfo.DefectCodeStandardRevision;
        var standards = CyneTra.Application.AssetService.GetInstance().GetDefectCodeStandards(0);
        try
        {
            // An empty string is passed when the value converts to null, so Apply decides how to
            // reject it.
            ManholeInspectionDefectCodeStandardSelection.Apply(m_pInspectionInfo,
                System.Convert.ToString(value) ?? string.Empty,
                standards);
        }
        catch (System.InvalidOperationException exception)
            when (exception.Data[typeof(ManholeInspectionDefectCodeStandardSelection)] is string failureReason)
        {
            ScoringInputDiagnostic.Attach(
                exception,
                code: "invalidValue",
                path: "value",
                expected: "an available defect-code standard ID",
                actual: JsonSerializer.Serialize(failureReason),
                hint: "Select an ID from the current defectCodeStandardId options returned by the interaction state.");
            throw;
        }
        // The ID comparison is ordinal and case-sensitive. Re-selecting the current standard and
        // revision leaves the form clean and the dropdown untouched.
        if (!string.Equals(previousStandardId, m_pInspectionInfo.DefectCodeStandardId, System.StringComparison.Ordinal) ||
            previousRevision != m_pInspectionInfo.DefectCodeStandardRevision)
        {
            InitializeStandardsDropdown();
            m_bDirty = true;
            btnSave.Enabled = true;
        }
    }

    /// <summary>
    /// Handles the synchronous commands. It is also the fallback for the async dispatcher, so
    /// unknown IDs from either entry point end in the default throw here.
    /// </summary>
    public void InvokePacpMdbSemanticCommand(string elementId)
    {
        switch (elementId)
        {
            case "import":
                ImportSemanticPacpMdb();
                break;
            case "save":
                SaveSemanticPacpMdbImport();
                break;
            case "close":
                if (m_bDirty)
                    throw new System.InvalidOperationException("Manhole inspection import has unsaved changes. Invoke save or cancel before close.");
                Close();
                break;
            case "cancel":
                // Clearing the dirty flag first lets the close go ahead. The in-memory inspection
                // data is not restored here.
                m_bDirty = false;
                btnSave.Enabled = false;
                Close();
                break;
            default:
                throw new System.InvalidOperationException($"Unknown manhole PACP import command '{elementId}'.");
        }
    }

    /// <summary>
    /// Three commands are handled here and everything else is delegated to the synchronous
    /// dispatcher.
    /// </summary>
    public async System.Threading.Tasks.Task InvokePacpMdbSemanticCommandAsync(string elementId)
    {
        switch (elementId)
        {
            case "openSurveyDataImport":
                await OpenSurveyDataImportSemanticAsync();
                break;
            case "validate":
                await ValidateSemanticAsync();
                break;
            case "exportCsv":
                // Runs synchronously. The return value is dropped here but kept in
                // m_semanticCsvExportResult for the state snapshot.
                ExportCsvSemantic();
                break;
            default:
                InvokePacpMdbSemanticCommand(elementId);
                break;
        }
    }

    /// <summary>
    /// Exports the inspections under the inspection name into whatever directory was last set. No
    /// directory check happens at this point, unlike the exportReady flag.
    /// </summary>
    public CyneTra.AssetModule.ServiceInspection.ManholeInspectionCsvExportResult ExportCsvSemantic()
    {
        if (m_pInspectionInfo?.Inspections == null)
            throw new System.InvalidOperationException("Manhole inspection is not initialized.");
        m_semanticCsvExportResult = new CyneTra.AssetModule.ServiceInspection.ManholeInspectionCsvExportService()
            .ExportPair(m_pInspectionInfo.Inspections, m_pInspectionInfo.Name, m_semanticCsvExportDirectory);
        return m_semanticCsvExportResult;
    }

    private async System.Threading.Tasks.Task ValidateSemanticAsync()
    {
        if (m_pInspectionInfo?.Inspections == null)
            throw new System.InvalidOperationException("Manhole inspection is not initialized.");

        // Once validation has been awaited, the form is marked dirty and Save is enabled. A
        // validate run therefore has to be followed by save or cancel before close will succeed.
        await ValidateInspectionAsync(m_pInspectionInfo.Inspections);
        m_bDirty = true;
        btnSave.Enabled = true;
        // An inspection counts as linked when its AssetId is not blank. For example, four
        // inspections with two blank AssetIds give LinkedAssetCount 2 and list the other two
        // InspectionIDs as unlinked.
        m_semanticValidationResult = new ManholeInspectionValidationResult
        {
            InspectionCount = m_pInspectionInfo.Inspections.Count,
            LinkedAssetCount = m_pInspectionInfo.Inspections.Count(inspection => !string.IsNullOrWhiteSpace(inspection?.AssetId)),
            UnlinkedInspectionIds = m_pInspectionInfo.Inspections
                .Where(inspection => string.IsNullOrWhiteSpace(inspection?.AssetId))
                .Select(inspection => inspection.InspectionID)
                .ToArray()
        };
    }

    /// <summary>
    /// Returns an already completed task. An undisposed import form owned by this dialog is reused,
    /// shown again if hidden and activated, so repeated calls return the same dialog instead of
    /// stacking new ones.
    /// </summary>
    public System.Threading.Tasks.Task<frmManholeImportSurveyData> OpenSurveyDataImportSemanticAsync()
    {
        if (m_pInspectionInfo == null)
        {
            throw new System.InvalidOperationException("Manhole inspection is not initialized.");
        }
        if (m_bReadOnly)
        {
            throw new System.InvalidOperationException("Manhole inspection is read-only.");
        }

        var importForm = OwnedForms.OfType<frmManholeImportSurveyData>()
            .FirstOrDefault(form => !form.IsDisposed);
        if (importForm != null)
        {
            if (!importForm.Visible)
            {
                importForm.Show(this);
            }
            importForm.Activate();
            return System.Threading.Tasks.Task.FromResult(importForm);
        }

        importForm = new frmManholeImportSurveyData();
        // A form whose Init fails is disposed before the throw, so no half-initialised window
        // stays owned by this dialog.
        if (!importForm.Init())
        {
            importForm.Dispose();
            throw new System.InvalidOperationException("Manhole survey import dialog could not initialize.");
        }

        importForm.Show(this);
        importForm.Activate();
        return System.Threading.Tasks.Task.FromResult(importForm);
    }

    /// <summary>
    /// Expects the form returned by OpenSurveyDataImportSemanticAsync after it finished. A null
    /// form, or one whose m_bImport flag is false, is rejected before any data is merged.
    /// </summary>
    public void ApplySurveyDataImportSemanticResult(frmManholeImportSurveyData importForm)
    {
        if (importForm == null || !importForm.m_bImport)
        {
            throw new System.InvalidOperationException("Manhole survey import did not produce a completed result.");
        }

        // Passes null as the third argument to ImportData, and marks the form dirty only after the
        // merge returns.
        ImportData(importForm.m_pInspections, importForm.m_pConditions, null);
        m_bDirty = true;
        btnSave.Enabled = true;
    }

    private void ImportSemanticPacpMdb()
    {
        if (m_semanticPacpMdbPaths.Count == 0)
        {
            throw new System.InvalidOperationException("At least one MDB path is required.");
        }

        // On failure, all result messages are joined with spaces into one exception message.
        var result = ImportPacpMdbPaths(m_semanticPacpMdbPaths);
        if (!result.Succeeded)
            throw new System.InvalidOperationException(string.Join(" ", result.Messages));
    }

    private CyneTra.AssetModule.ServiceInspection.PacpMdbInspectionImportResult ImportPacpMdbPaths(System.Collections.Generic.IEnumerable<string> mdbPaths)
    {
        // Blank entries are dropped and the cleaned list is written back to the field, so the
        // snapshot shows exactly the paths that were imported.
        var paths = mdbPaths.Where(path => !string.IsNullOrWhiteSpace(path)).ToList();
        m_semanticPacpMdbPaths.Clear();
        m_semanticPacpMdbPaths.AddRange(paths);
        var result = new CyneTra.AssetModule.ServiceInspection.PacpMdbInspectionImportService().ImportManhole(
            m_pInspectionInfo,
            m_semanticPacpMdbPaths,
            CyneTra.Application.AssetService.GetInstance().AssetRegInfo);
        // The result is stored whether or not it succeeded, so lastImport also reports failed
        // attempts.
        m_semanticPacpImportResult = result;

        // The dropdown, the dirty flag and the grid binding are only refreshed when records
        // actually came in.
        if (result.HasImportedRecords)
        {
            InitializeStandardsDropdown();

            m_bDirty = true;
            btnSave.Enabled = true;

            grid.DataSource = m_pInspectionInfo.Inspections;
            gridMaster.RefreshData();
        }

        return result;
    }

    private void SaveSemanticPacpMdbImport()
    {
        // Form.Validate runs first to commit pending control edits. If the form is still clean,
        // the method returns without touching the database.
        Validate();
        if (!m_bDirty)
            return;

        // A failed save throws and leaves the dirty flag and the Save button as they were, so save
        // can be retried.
        if (!CyneTra.Application.AssetService.GetInstance().SaveManholeInspectionInfoToDB(m_pInspectionInfo))
        {
            throw new System.InvalidOperationException("Manhole inspection data could not be saved.");
        }

        m_bDirty = false;
        btnSave.Enabled = false;
        m_bOK = true;
    }

    /// <summary>
    /// Null becomes an empty list. Strings are tested before IEnumerable because a string is itself
    /// an enumerable of chars. Other enumerables are converted item by item with blanks dropped,
    /// and anything else is parsed from its ToString text.
    /// </summary>
    private static System.Collections.Generic.List<string> ToSemanticPathList(object value)
    {
        if (value == null)
        {
            return new System.Collections.Generic.List<string>();
        }
        if (value is string text)
        {
            return ParsePathText(text);
        }
        if (value is System.Collections.IEnumerable values)
        {
            return values.Cast<object>().Select(item => item?.ToString() ?? string.Empty)
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .ToList();
        }
        return ParsePathText(value.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Text starting with "[" is first tried as a JSON string array. Malformed JSON, or JSON that
    /// deserialises to null, falls through to splitting on semicolons and line breaks. For example,
    /// "C:\a.mdb; C:\b.mdb\n" yields two trimmed paths.
    /// </summary>
    private static System.Collections.Generic.List<string> ParsePathText(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return new System.Collections.Generic.List<string>();
        }

        var trimmed = text.Trim();
        if (trimmed.StartsWith("[", System.StringComparison.Ordinal))
        {
            try
            {
                var paths = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(trimmed);
                if (paths != null)
                {
                    return paths.Where(path => !string.IsNullOrWhiteSpace(path)).ToList();
                }
            }
            catch
            {
            }
        }

        return trimmed.Split(new[] { ';', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)
            .Select(item => item.Trim())
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .ToList();
    }
}

/// <summary>
/// Summary stored by ValidateSemanticAsync and returned as lastValidation. UnlinkedInspectionIds
/// defaults to an empty array rather than null.
/// </summary>
public sealed class ManholeInspectionValidationResult
{
    public int InspectionCount { get; init; }
    public int LinkedAssetCount { get; init; }
    public long[] UnlinkedInspectionIds { get; init; } = System.Array.Empty<long>();
}
