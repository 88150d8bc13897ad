/*
 * Exposes the pipe inspection dialog through string-keyed element and command IDs, so a caller can
 * read a state snapshot, set values and run commands without driving the controls. The shared
 * state lives in form fields: the MDB path list, the CSV export directory, the last import and
 * export results, and the dirty and read-only flags. A typical run sets mdbPaths, invokes import
 * to load PACP records into the inspection and refresh the grid, then invokes save or cancel.
 * Close is refused while changes are unsaved. CSV export needs exportDirectory set first, and the
 * snapshot reports readiness through importReady and exportReady.
 */
#nullable disable
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Survey;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.AssetModule.Risk;

namespace CyneTra.AssetModule
{
	public partial class frmPipeInspection : Form
	{
		/// <summary>
		/// Builds a fresh snapshot on each call. The same options list is published under both
		/// defectCodeStandardIdOptions and availableDefectCodeStandards. Inspections whose
		/// Conditions is null are skipped in the count: inspections with 3 conditions and with null
		/// Conditions give conditionCount 3.
		/// </summary>
		public IReadOnlyDictionary<string, object> ReadPacpMdbSemanticState()
		{
			List<DefectCodeStandard> standards = CyneTra.Application.AssetService.GetInstance().GetDefectCodeStandards((int)SewerAssetType.Conduit);
			// With no inspection loaded nothing is resolved, and the id, name and revision fall
			// back to empty strings or 0.
			DefectCodeStandard selected = m_pInspectionInfo == null ? null : PipeInspectionDefectCodeStandardSelection.Resolve(m_pInspectionInfo, standards);
			IReadOnlyList<PipeInspectionDefectCodeStandardOption> standardOptions =
				PipeInspectionDefectCodeStandardSelection.CreateOptions(standards);
			// exportReady needs a directory, at least one inspection and at least one condition in
			// total. Two inspections with empty condition lists still report false.
			return new Dictionary<string, object>
			{
				["title"] = Text,
				["assetKind"] = "pipe",
				["inspectionName"] = m_pInspectionInfo?.Name ?? string.Empty,
				["defectCodeStandardId"] = selected?.Id ?? m_pInspectionInfo?.DefectCodeStandardId ?? string.Empty,
				["defectCodeStandardIdOptions"] = standardOptions,
				["defectCodeStandardName"] = selected?.Name ?? string.Empty,
				["defectCodeStandardRevision"] = selected?.Revision ?? m_pInspectionInfo?.DefectCodeStandardRevision ?? 0,
				["availableDefectCodeStandards"] = standardOptions,
				["mdbPaths"] = m_semanticPacpMdbPaths.ToArray(),
				["importReady"] = m_semanticPacpMdbPaths.Count > 0,
				["isDirty"] = m_bDirty,
				["readOnly"] = m_bReadOnly,
				["readOnlyReason"] = m_bReadOnly ? "Inspection dialog is read-only" : null,
				["inspectionCount"] = m_pInspectionInfo?.Inspections?.Count ?? 0,
				["conditionCount"] = m_pInspectionInfo?.Inspections?.Where(inspection => inspection?.Conditions != null).Sum(inspection => inspection.Conditions.Count) ?? 0,
				["exportDirectory"] = m_semanticCsvExportDirectory,
				["exportReady"] = !string.IsNullOrWhiteSpace(m_semanticCsvExportDirectory)
					&& m_pInspectionInfo?.Inspections?.Count > 0
					&& m_pInspectionInfo.Inspections.Where(inspection => inspection?.Conditions != null).Sum(inspection => inspection.Conditions.Count) > 0,
				["lastImport"] = m_semanticPacpImportResult,
				["lastExport"] = m_semanticCsvExportResult
			};
		}

		/// <summary>
		/// All work runs synchronously and the returned task is already complete. Unknown IDs throw
		/// with diagnostic details attached.
		/// </summary>
		public Task SetPacpMdbSemanticValueAsync(string elementId, object value)
		{
			switch (elementId)
			{
				// Both IDs replace the whole list rather than appending. The read-only flag is not
				// checked here, only when importing.
				case "mdbPath":
				case "mdbPaths":
					m_semanticPacpMdbPaths.Clear();
					m_semanticPacpMdbPaths.AddRange(ToSemanticPathList(value));
					break;

				case "defectCodeStandardId":
					SetSemanticDefectCodeStandard(value);
					break;

				case "exportDirectory":
					// A null value converts to null and fails the blank check below.
					string exportDirectory = Convert.ToString(value)?.Trim();
					if (string.IsNullOrWhiteSpace(exportDirectory))
					{
						throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Pipe inspection CSV export requires an output directory."),
							"empty", "value", "nonempty output directory", JsonSerializer.Serialize(exportDirectory),
							"Supply a nonblank absolute path for the CSV export directory.");
					}
					if (!System.IO.Path.IsPathRooted(exportDirectory))
					{
						throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Pipe inspection CSV export directory must be an absolute path."),
							"invalidValue", "value", "absolute directory path", JsonSerializer.Serialize(exportDirectory),
							"Use an absolute directory path rather than a relative path.");
					}
					// A new directory clears the previous export result, so lastExport never
					// describes output from a different directory.
					m_semanticCsvExportDirectory = System.IO.Path.GetFullPath(exportDirectory);
					m_semanticCsvExportResult = null;
					break;

				default:
					throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown pipe PACP import element '{elementId}'."),
						"unknown", "elementId", "mdbPath, mdbPaths, defectCodeStandardId or exportDirectory", JsonSerializer.Serialize(elementId),
						"Use one of the writable PACP import element IDs: mdbPath, mdbPaths, defectCodeStandardId or exportDirectory.");
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Needs a loaded, writable inspection. The change is delegated to
		/// PipeInspectionDefectCodeStandardSelection.Apply against the current conduit standards.
		/// </summary>
		private void SetSemanticDefectCodeStandard(object value)
		{
			if (m_pInspectionInfo == null)
			{
				throw new InvalidOperationException("Pipe inspection is not initialized.");
			}
			if (m_bReadOnly)
			{
				throw new InvalidOperationException("Pipe inspection is read-only.");
			}

			// Id and revision are captured before the change so that a real change can be detected
			// afterwards.
			string previousStandardId = m_pInspectionInfo.DefectCodeStandardId;
			int previousRevision = m_pInspectionInfo.DefectCodeStandardRevision;
			List<DefectCodeStandard> standards = CyneTra.Application.AssetService.GetInstance().GetDefectCodeStandards((int)SewerAssetType.Conduit);
			try
			{
				PipeInspectionDefectCodeStandardSelection.Apply(
					m_pInspectionInfo, Convert.ToString(value) ?? string.Empty, standards);
			}
			catch (InvalidOperationException error)
				when (error.Data[typeof(PipeInspectionDefectCodeStandardSelection)] is string requestedId)
			{
				ScoringInputDiagnostic.Attach(error, "invalidValue", "value", "an available defect-code standard ID",
					JsonSerializer.Serialize(requestedId),
					"Select an ID from the current defectCodeStandardId options returned by the interaction state.");
				// A bare throw keeps the original stack, and the diagnostics attached above travel
				// with it.
				throw;
			}

			// Reselecting the current id and revision leaves the dirty flag and Save button as
			// they are.
			if (!string.Equals(previousStandardId, m_pInspectionInfo.DefectCodeStandardId, StringComparison.Ordinal)
				|| previousRevision != m_pInspectionInfo.DefectCodeStandardRevision)
			{
				InitializeStandardsDropdown();
				m_bDirty = true;
				btnSave.Enabled = true;
			}
		}

		/// <summary>
		/// Handles the synchronous commands, and InvokePacpMdbSemanticCommandAsync falls back to
		/// it.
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
					// Unsaved changes block close, so a caller must choose save or cancel
					// explicitly.
					if (m_bDirty)
					{
						throw new InvalidOperationException("Pipe inspection import has unsaved changes. Invoke save or cancel before close.");
					}
					Close();
					break;
				case "cancel":
					// Cancel discards the dirty state and disables Save before closing.
					m_bDirty = false;
					btnSave.Enabled = false;
					Close();
					break;
				default:
					throw new InvalidOperationException($"Unknown pipe PACP import command '{elementId}'.");
			}
		}

		/// <summary>
		/// Tests for the four commands that need awaiting first, using ordinal comparison, and
		/// sends every other ID to the synchronous dispatcher.
		/// </summary>
		public async Task InvokePacpMdbSemanticCommandAsync(string elementId)
		{
			if (string.Equals(elementId, "openSurveyDataImport", StringComparison.Ordinal))
			{
				await OpenSurveyDataImportSemanticAsync();
				return;
			}
			if (string.Equals(elementId, "drawDefects", StringComparison.Ordinal))
			{
				var completion = await DrawDefectsSemanticAsync();
				// A drawing run that does not succeed becomes an exception here rather than a
				// returned status.
				completion.ThrowIfNotSuccessful();
				return;
			}
			if (string.Equals(elementId, "validate", StringComparison.Ordinal))
			{
				await InvokeValidateCommandAsync();
				return;
			}
			if (string.Equals(elementId, "exportCsv", StringComparison.Ordinal))
			{
				ExportCsvSemantic();
				return;
			}
			InvokePacpMdbSemanticCommand(elementId);
		}

		/// <summary>
		/// Writes the pair of CSV files into the directory set through exportDirectory and keeps
		/// the result for lastExport in the snapshot.
		/// </summary>
		public PipeInspectionCsvExportResult ExportCsvSemantic()
		{
			if (m_pInspectionInfo?.Inspections == null)
			{
				throw new InvalidOperationException("Pipe inspection is not initialized.");
			}

			m_semanticCsvExportResult = new PipeInspectionCsvExportService().ExportPair(
				m_pInspectionInfo.Inspections, m_pInspectionInfo.Name, m_semanticCsvExportDirectory);
			return m_semanticCsvExportResult;
		}

		/// <summary>
		/// Shows the import dialog modeless and returns it. The caller later passes the finished
		/// form to ApplySurveyDataImportSemanticResult.
		/// </summary>
		public async Task<frmImportSurveyData> OpenSurveyDataImportSemanticAsync()
		{
			if (m_pInspectionInfo == null)
			{
				throw new InvalidOperationException("Pipe inspection is not initialized.");
			}
			if (m_bReadOnly)
			{
				throw new InvalidOperationException("Pipe inspection is read-only.");
			}

			// Re-focus an already-open survey import form instead of stacking a second one.
			frmImportSurveyData existingImportForm = OwnedForms
				.OfType<frmImportSurveyData>()
				.FirstOrDefault(a => !a.IsDisposed);
			if (existingImportForm != null)
			{
				if (!existingImportForm.Visible)
				{
					existingImportForm.Show(this);
				}
				existingImportForm.Activate();
				return existingImportForm;
			}

			// A missing settings object is created and stored on the inspection, so the dialog
			// edits an object the inspection already owns.
			m_pInspectionInfo.ImportSettings ??= new SurveyImportSettings();

			frmImportSurveyData form = new frmImportSurveyData();
			// A form that fails to initialize is disposed before throwing, so no hidden owned form
			// is left for the reuse check above to find.
			if (!await form.InitAsync(m_pInspectionInfo.ImportSettings))
			{
				form.Dispose();
				throw new InvalidOperationException("Pipe survey import dialog could not initialize.");
			}

			form.Show(this);
			form.Activate();
			return form;
		}

		/// <summary>
		/// Only a dialog whose m_bImport flag is set counts as completed. A null or cancelled form
		/// throws before any data changes.
		/// </summary>
		public void ApplySurveyDataImportSemanticResult(frmImportSurveyData importForm)
		{
			if (importForm == null || !importForm.m_bImport)
			{
				throw new InvalidOperationException("Pipe survey import did not produce a completed result.");
			}

			ImportData(importForm.m_pInspections, importForm.m_pConditions);
			// The settings the dialog finished with replace the inspection's settings, so they are
			// saved with it.
			m_pInspectionInfo.ImportSettings = importForm.m_pImportSettings;

			m_bDirty = true;
			btnSave.Enabled = true;
			m_pLogger.AddLogItem(LogArea.Survey, LogAction.New, "Pipe Inspection", m_pInspectionInfo.Name, "Import inspection data.");
		}

		/// <summary>
		/// Checks read-only and an empty path list before importing. A failed result is turned into
		/// an exception whose message joins all result messages with spaces.
		/// </summary>
		private void ImportSemanticPacpMdb()
		{
			if (m_bReadOnly)
			{
				throw new InvalidOperationException("Pipe inspection is read-only.");
			}
			if (m_semanticPacpMdbPaths.Count < 1)
			{
				throw new InvalidOperationException("At least one MDB path is required.");
			}

			PacpMdbInspectionImportResult result = ImportPacpMdbPaths(m_semanticPacpMdbPaths);
			if (!result.Succeeded)
			{
				throw new InvalidOperationException(string.Join(" ", result.Messages));
			}
		}

		private PacpMdbInspectionImportResult ImportPacpMdbPaths(IEnumerable<string> mdbPaths)
		{
			// ToList copies the paths before Clear runs. The callers pass m_semanticPacpMdbPaths
			// itself, and clearing it first would empty the source.
			List<string> paths = mdbPaths.Where(path => !string.IsNullOrWhiteSpace(path)).ToList();
			m_semanticPacpMdbPaths.Clear();
			m_semanticPacpMdbPaths.AddRange(paths);

			var service = new PacpMdbInspectionImportService();
			PacpMdbInspectionImportResult result =
				service.ImportPipe(m_pInspectionInfo, m_semanticPacpMdbPaths, AssetService.GetInstance().AssetRegInfo);
			m_semanticPacpImportResult = result;
			// A run with no imported records still records its result for lastImport but leaves
			// the grid, the dirty flag and the log unchanged.
			if (!result.HasImportedRecords)
			{
				return result;
			}

			InitializeStandardsDropdown();
			m_bDirty = true;
			btnSave.Enabled = true;
			// Rebinding the grid to the inspection list shows the newly imported rows.
			grid.DataSource = m_pInspectionInfo.Inspections;
			gridMaster.RefreshData();
			m_pLogger.AddLogItem(LogArea.Survey, LogAction.New, "Pipe Inspection", m_pInspectionInfo.Name, "Import PACP database.");
			return result;
		}

		/// <summary>
		/// When nothing is dirty it returns without saving, and m_bOK stays unchanged.
		/// </summary>
		private void SaveSemanticPacpMdbImport()
		{
			Validate();
			if (!m_bDirty)
			{
				return;
			}
			// A failed database save throws before the dirty flag is cleared, so the changes still
			// count as unsaved.
			if (!AssetService.GetInstance().SavePipeInspectionInfoToDB(m_pInspectionInfo))
			{
				throw new InvalidOperationException("Pipe inspection data could not be saved.");
			}
			SaveLayout();
			UpdateLogs();
			m_bDirty = false;
			btnSave.Enabled = false;
			m_bOK = true;
		}

		/// <summary>
		/// The string test must come before the IEnumerable test, because a string is also an
		/// enumerable of characters and would otherwise split into single-character paths.
		/// </summary>
		private static List<string> ToSemanticPathList(object value)
		{
			if (value == null)
			{
				return new List<string>();
			}

			if (value is string text)
			{
				return ParsePathText(text);
			}

			if (value is System.Collections.IEnumerable enumerable)
			{
				return enumerable.Cast<object>()
					.Select(item => item?.ToString() ?? string.Empty)
					.Where(item => !string.IsNullOrWhiteSpace(item))
					.ToList();
			}

			return ParsePathText(value.ToString() ?? string.Empty);
		}

		/// <summary>
		/// Accepts a JSON array or a delimited list. '["a.mdb",""]' yields one path, and "a.mdb;
		/// b.mdb" yields two. A string that starts with "[" but is not valid JSON falls through to
		/// splitting.
		/// </summary>
		private static List<string> ParsePathText(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return new List<string>();
			}

			string trimmed = text.Trim();
			if (trimmed.StartsWith("[", StringComparison.Ordinal))
			{
				try
				{
					List<string> values = JsonSerializer.Deserialize<List<string>>(trimmed);
					if (values != null)
					{
						return values.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
					}
				}
				catch
				{
				}
			}

			// Splits on semicolons and line breaks, then trims each entry and drops the blank
			// ones.
			return trimmed.Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(item => item.Trim())
				.Where(item => !string.IsNullOrWhiteSpace(item))
				.ToList();
		}
	}
}
