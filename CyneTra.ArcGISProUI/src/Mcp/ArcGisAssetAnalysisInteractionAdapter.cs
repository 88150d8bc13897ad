/*
 * Lets an MCP host open, read, edit and drive ArcGIS Pro asset-analysis dialogs as sessions of
 * semantic fields and commands. These dialogs cover inspection options and imports, LOF/COF
 * definitions and scoring, result reports, risk definitions and remaining useful life. Open checks
 * the arguments, then either attaches to an already visible form through
 * ArcGisMcpVisibleSurfaceResolver or builds and initializes a new one, and records it under an
 * interaction id in a lock-guarded dictionary. GetState, SetElement and InvokeElement look that id
 * up, run on the UI thread, and call the form's state, set-value and command delegates held by
 * AssetAnalysisDialogSession. Every reply rebuilds the element list from a fresh state snapshot,
 * and a session is dropped when its form closes or is found hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using WinForms = System.Windows.Forms;

namespace CyneTra.ArcGISProUI.Mcp
{
    /// <summary>
    /// Host adapter whose only instance state is the session map and its lock; every other helper
    /// is static and reads the form, the asset service or the request arguments.
    /// </summary>
    internal sealed class ArcGisAssetAnalysisInteractionAdapter : IHostInteractionAdapter
    {
        /// <summary>
        /// Compared case-insensitively in CanOpen and written into every returned session, so
        /// "ArcGIS" and "arcgis" both match.
        /// </summary>
        private const string HostKind = "arcgis";
        /// <summary>
        /// Starts each freshly generated interaction id and is handed to the resolver when
        /// attaching, so ids from both paths share one shape.
        /// </summary>
        private const string InteractionPrefix = "assetAnalysis:";
        /// <summary>
        /// The thirteen capability ids this adapter answers for, matched ordinally after trimming,
        /// so a differently cased id is treated as unknown; each id has its own branch in
        /// CreateFormSessionAsync.
        /// </summary>
        private static readonly HashSet<string> HandledCapabilityIds = new(StringComparer.Ordinal)
        {
            "asset.inspection.options.open",
            "asset.inspection.pacpMdb.import.open",
            "asset.inspection.surveyData.import.open",
            "asset.lof.definition.open",
            "asset.cof.definition.open",
            "asset.lof.scoring.open",
            "asset.cof.scoring.open",
            "asset.lof.result.open",
            "asset.cof.result.open",
            "asset.risk.definition.open",
            "asset.risk.result.open",
            "asset.rehab.result.open",
            "asset.rul.definition.open",
        };

        /// <summary>
        /// Guards only the dictionary; UI work and resolver calls happen outside the lock so a slow
        /// dialog never holds it.
        /// </summary>
        private readonly object _gate = new();
        /// <summary>
        /// Keyed by the trimmed interaction id; entries are added by RegisterSession (directly or
        /// when TryGetSession adopts a registered RUL asset-group form) and removed on FormClosed
        /// or when GetState finds the form disposed or hidden.
        /// </summary>
        private readonly Dictionary<string, AssetAnalysisDialogSession> _sessions = new(StringComparer.Ordinal);

        /// <summary>
        /// Unknown ids get a fixed Unavailable answer without touching the UI; known ids are
        /// checked on the UI thread, and any exception from that check or from the dispatch itself
        /// becomes Unavailable with the exception message appended.
        /// </summary>
        public static CapabilityAvailability GetAvailability(string capabilityId)
        {
            var normalized = Normalize(capabilityId);
            if (!HandledCapabilityIds.Contains(normalized))
            {
                return CapabilityAvailability.Unavailable("Asset analysis visible interaction is source-backed in the MCP contract but requires a concrete ArcGIS host interaction adapter before open_interaction can attach to the dialog.");
            }

            try
            {
                // There is no request token for this static probe, so it runs with
                // CancellationToken.None and cannot be cancelled.
                return RunOnUiThread(System.Threading.CancellationToken.None, () => EvaluateAvailability(normalized));
            }
            catch (Exception exception)
            {
                return CapabilityAvailability.Unavailable("Asset analysis visible interaction is not ready. " + exception.Message);
            }
        }

        /// <summary>
        /// Pure check with no UI access: " asset.lof.result.open " with host "ArcGIS" returns true,
        /// while any id outside HandledCapabilityIds or any other host kind returns false.
        /// </summary>
        public bool CanOpen(string capabilityId, string hostKind)
        {
            return HandledCapabilityIds.Contains(Normalize(capabilityId))
                && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Besides sessions already in the map, this claims any id the shared resolver has
        /// registered for an frmRULAssetGroup form; such forms are only turned into sessions later,
        /// when TryGetSession adopts them.
        /// </summary>
        public bool CanHandleInteraction(string interactionId)
        {
            var normalizedInteractionId = Normalize(interactionId);
            if (ArcGisMcpVisibleSurfaceResolver.Shared.TryGetRegisteredForm(normalizedInteractionId, out var registeredForm)
                && registeredForm is CyneTra.AssetModule.frmRULAssetGroup)
            {
                return true;
            }

            lock (_gate)
            {
                return _sessions.ContainsKey(normalizedInteractionId);
            }
        }

        /// <summary>
        /// Rejects unsupported capability or host first, then runs the whole open sequence on the
        /// UI thread and maps failures to results.
        /// </summary>
        public HostInteractionResult Open(HostInteractionOpenRequest request)
        {
            if (!CanOpen(request.CapabilityId, request.HostKind))
            {
                return HostInteractionResult.NotSupported(request.CapabilityId);
            }

            try
            {
                // Blocks the caller until OpenCoreAsync finishes; exceptions thrown inside it
                // surface here unwrapped, which is what lets the typed catch clauses below match.
                return RunOnUiThreadAsync(request.CancellationToken, () => OpenCoreAsync(request));
            }
            catch (OperationCanceledException)
            {
                // Cancellation of the request is rethrown instead of becoming a NotReady result.
                throw;
            }
            catch (Exception exception)
            {
                // CapabilityId cannot be null here because CanOpen already required it to be in
                // the handled set. A structured diagnostic is built only for the LOF, risk, RUL
                // definition and inspection-import open families, all through the LOF arguments
                // helper; every other capability gets a null diagnostic.
                return HostInteractionResult.NotReady(request.CapabilityId, "Asset analysis dialog failed to open. " + exception.Message, null, AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.OwnsOpen(request.CapabilityId) || AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.OwnsOpen(request.CapabilityId) || request.CapabilityId.Trim() == "asset.rul.definition.open" || AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.OwnsOpen(request.CapabilityId) ? AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.GetDiagnostic(exception) : null);
            }
        }

        /// <summary>
        /// Unknown ids answer NotSupported with an empty capability because no session exists to
        /// name one.
        /// </summary>
        public HostInteractionResult GetState(HostInteractionStateRequest request)
        {
            if (!TryGetSession(request.InteractionId, out var session))
            {
                return HostInteractionResult.NotSupported(string.Empty);
            }

            return RunOnUiThread(request.CancellationToken, () =>
            {
                // A hidden form counts as closed as well as a disposed one, so the session is
                // forgotten and the caller must open again.
                if (IsClosed(session))
                {
                    RemoveSession(request.InteractionId);
                    return HostInteractionResult.NotSupported(session.CapabilityId);
                }

                // GetState is the one read path that includes value schemas and command
                // descriptions, which SetElement omits to keep its reply small.
                return HostInteractionResult.Success(
                    session.CapabilityId,
                    nameof(ArcGisAssetAnalysisInteractionAdapter),
                    CreateSession(request.InteractionId, session, includeDescriptions: true));
            });
        }

        /// <summary>
        /// The incoming JSON is unwrapped by ToSemanticValue, so 5 and {"value":5} set the same
        /// thing; the form delegate does the actual write and the reply carries a fresh state
        /// snapshot without descriptions.
        /// </summary>
        public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        {
            if (!TryGetSession(request.InteractionId, out var session))
            {
                return HostInteractionResult.NotSupported(string.Empty);
            }

            try
            {
                return RunOnUiThreadAsync(request.CancellationToken, async () =>
                {
                    await session.SetValueAsync(request.ElementId, ToSemanticValue(request.Value));
                    return HostInteractionResult.Success(
                        session.CapabilityId,
                        nameof(ArcGisAssetAnalysisInteractionAdapter),
                        CreateSession(request.InteractionId, session, includeDescriptions: false),
                        "Asset analysis element was updated.");
                });
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (InvalidOperationException exception)
            {
                // The listed surface kinds cover the definition, scoring, RUL, inspection-options
                // and import dialogs; the four result-report kinds are absent, so their read-only
                // setter's InvalidOperationException becomes InvalidRequest with no diagnostic.
                return HostInteractionResult.InvalidRequest(session.CapabilityId, exception.Message, session.SurfaceKind is "lofScoring" or "lofDefinition" or "cofScoring" or "cofDefinition" or "riskDefinition" or "rulDefinition" or "rulAssetGroups" or "pipePacpMdbImport" or "manholePacpMdbImport" or "pipeSurveyDataImport" or "manholeSurveyDataImport" or "inspectionOptions" ? AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.GetDiagnostic(exception, request.Value) : null);
            }
            catch (Exception exception)
            {
                // Any other failure is reported as NotReady with the same surface-kind rule
                // deciding whether a diagnostic is attached.
                return HostInteractionResult.NotReady(session.CapabilityId, "Asset analysis element update failed. " + exception.Message, null, session.SurfaceKind is "lofScoring" or "lofDefinition" or "cofScoring" or "cofDefinition" or "riskDefinition" or "rulDefinition" or "rulAssetGroups" or "pipePacpMdbImport" or "manholePacpMdbImport" or "pipeSurveyDataImport" or "manholeSurveyDataImport" or "inspectionOptions" ? AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.GetDiagnostic(exception, request.Value) : null);
            }
        }

        /// <summary>
        /// The command id is trimmed and matched ordinally against the session's fixed list; an
        /// unknown id is answered before any UI work with the list of valid ids.
        /// </summary>
        public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        {
            if (!TryGetSession(request.InteractionId, out var session))
            {
                return HostInteractionResult.NotSupported(string.Empty);
            }

            var elementId = Normalize(request.ElementId);
            if (!session.TryGetCommand(elementId, out var command))
            {
                return HostInteractionResult.InvalidRequest(
                    session.CapabilityId,
                    $"Unknown asset analysis command '{elementId}'. Valid commands: {string.Join(", ", session.CommandIds)}.");
            }

            try
            {
                return RunOnUiThreadAsync(request.CancellationToken, async () =>
                {
                    // The disabled reason is computed from state read inside the UI call, so it
                    // reflects the form at the moment of invocation rather than whatever state an
                    // earlier reply showed.
                    var disabledReason = command.GetDisabledReason(session.ReadState());
                    if (!string.IsNullOrWhiteSpace(disabledReason))
                    {
                        return HostInteractionResult.InvalidRequest(session.CapabilityId, disabledReason);
                    }

                    // After the command completes the state is read again for the reply, so counts
                    // or flags the command changed are visible to the caller immediately.
                    await session.InvokeAsync(elementId);
                    return HostInteractionResult.Success(
                        session.CapabilityId,
                        nameof(ArcGisAssetAnalysisInteractionAdapter),
                        CreateSession(request.InteractionId, session),
                        "Asset analysis command was executed.");
                });
            }
            catch (AssetModule.ProgressOperationCancelledException cancellation)
            {
                return HostInteractionResult.Cancelled(session.CapabilityId, nameof(ArcGisAssetAnalysisInteractionAdapter), new { state = "cancelled", errorCount = 0 }, cancellation.Message);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (AssetModule.ProgressOperationFailedException failure)
            {
                return HostInteractionResult.NotReady(session.CapabilityId, failure.Message, new { state = "failed", errorCount = 0 });
            }
            catch (InvalidOperationException exception)
            {
                // Code that throws can attach an ArgumentValidationError to exception.Data under
                // that type as key, for example RequiredName or the unsafe dataset check; when
                // none was attached, the lookup yields null and no diagnostic is sent.
                return HostInteractionResult.InvalidRequest(session.CapabilityId, exception.Message, exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
            }
            catch (Exception exception)
            {
                return HostInteractionResult.NotReady(session.CapabilityId, "Asset analysis command failed. " + exception.Message, null, exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
            }
        }

        /// <summary>
        /// First match wins, going from exact ids to broader family helpers, with the LOF helper as
        /// last fallback; a capability no helper claims gets null.
        /// </summary>
        private static ArgumentValidationError? DescribeOpenSurfaceFailure(string capabilityId, JsonElement arguments, string message)
        {
            if (capabilityId == "asset.inspection.options.open")
            {
                return AquaTwinAPI.Domain.SecondaryData.AssetInspectionOptionsArguments.DescribeSurfaceFailure(arguments, message);
            }

            if (AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.OwnsOpen(capabilityId))
            {
                return AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.DescribeSurfaceFailure(arguments, message, capabilityId);
            }

            if (capabilityId == "asset.rul.definition.open")
            {
                return AquaTwinAPI.Domain.SecondaryData.AssetRulArguments.DescribeSelectorFailure(arguments, "surfaceId", message, schemaConstrained: false);
            }

            if (capabilityId == "asset.rehab.result.open")
            {
                return AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.DescribeRehabSurfaceFailure(arguments, message);
            }

            if (AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.OwnsOpen(capabilityId))
            {
                return AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.DescribeSurfaceFailure(arguments, message);
            }

            if (capabilityId is "asset.cof.definition.open" or "asset.cof.scoring.open" or "asset.cof.result.open")
            {
                return AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.DescribeCofSurfaceFailure(arguments, message);
            }

            return AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.OwnsOpen(capabilityId)
                ? AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.DescribeSurfaceFailure(arguments, message)
                : null;
        }

        /// <summary>
        /// The order is fixed: argument checks, then an attempt to attach to an existing visible
        /// form, then creation of a new form, then show, activate, apply initial MDB paths and
        /// register. A surfaceId that attaches nothing ends the call instead of silently opening a
        /// new dialog.
        /// </summary>
        private async Task<HostInteractionResult> OpenCoreAsync(HostInteractionOpenRequest request)
        {
            var capabilityId = Normalize(request.CapabilityId);
            // A surfaceId that is present but not a non-empty string is rejected; when absent or
            // null it stays null and simply does not restrict attachment.
            var surfaceIdError = ReadOptionalNonEmptyStringArgument(request.Arguments, "surfaceId", out var surfaceId);
            if (!string.IsNullOrWhiteSpace(surfaceIdError))
            {
                return HostInteractionResult.InvalidRequest(capabilityId, surfaceIdError, DescribeOpenSurfaceFailure(capabilityId, request.Arguments, surfaceIdError));
            }

            var rulIdentityError = GetRulIdentityValidationError(capabilityId, request.Arguments, out var rulValidation);
            if (!string.IsNullOrWhiteSpace(rulIdentityError))
            {
                return HostInteractionResult.InvalidRequest(capabilityId, rulIdentityError, rulValidation);
            }

            // For example "asset.lof.result.open" yields "assetAnalysis:asset:lof:result:open:"
            // followed by 32 hex digits from the "N" GUID format; this id is discarded if an
            // attachment supplies its own.
            var interactionId = InteractionPrefix + capabilityId.Replace('.', ':') + ":" + Guid.NewGuid().ToString("N");
            // Each attach helper returns null at once for capabilities it does not own, so at most
            // one can attach; the second runs only when the first returned null, and in that case
            // the first left its out values as null and empty.
            var formSession = TryAttachPacpMdbImportSession(capabilityId, request.Arguments, out var attachedInteractionId, out var validationMessages);
            formSession ??= TryAttachRulDefinitionSession(capabilityId, request.Arguments, out attachedInteractionId, out validationMessages);
            if (formSession == null && !string.IsNullOrWhiteSpace(surfaceId))
            {
                var message = $"Visible surface '{surfaceId}' could not be attached for capability '{capabilityId}'. Refresh the visible-surface registry and use an attachable surfaceId for that capability.";
                return HostInteractionResult.InvalidRequest(capabilityId, message, DescribeOpenSurfaceFailure(capabilityId, request.Arguments, message));
            }

            // CreateFormSessionAsync throws InvalidOperationException when a form cannot be built
            // or initialized, which Open turns into NotReady.
            formSession ??= await CreateFormSessionAsync(capabilityId, request.Arguments);

            var wasAttached = !string.IsNullOrWhiteSpace(attachedInteractionId);
            if (wasAttached)
            {
                interactionId = attachedInteractionId!;
            }

            // An attached form may already be visible, so Show runs only when needed; Activate
            // always runs to bring the dialog to the front.
            if (!formSession.Form.Visible)
            {
                formSession.Form.Show();
            }

            formSession.Form.Activate();
            // Runs before RegisterSession, so an exception while applying paths leaves the
            // interaction id unregistered and Open reports NotReady.
            await ApplyInitialMdbPathsAsync(formSession, request.Arguments);
            RegisterSession(interactionId, formSession);
            return HostInteractionResult.Success(
                capabilityId,
                nameof(ArcGisAssetAnalysisInteractionAdapter),
                CreateSession(interactionId, formSession, validationMessages, includeDescriptions: true),
                wasAttached ? "Asset analysis dialog attached to an existing visible surface." : "Asset analysis dialog was opened.");
        }

        /// <summary>
        /// One branch per capability id. Definition dialogs start from a blank, named info object
        /// when nothing is stored under that name, whereas scoring dialogs throw when the
        /// definition is missing. A failed Init always becomes an InvalidOperationException.
        /// </summary>
        private static async Task<AssetAnalysisDialogSession> CreateFormSessionAsync(string capabilityId, JsonElement arguments)
        {
            if (string.Equals(capabilityId, "asset.inspection.options.open", StringComparison.Ordinal))
            {
                // Inspection options only needs the asset registry; without it the dialog is not
                // built.
                var regInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                if (regInfo == null)
                {
                    throw new InvalidOperationException("Asset registry is not available.");
                }

                var form = new AssetModule.frmInspectionOptions();
                if (!form.Init(regInfo))
                {
                    throw new InvalidOperationException("Inspection Options dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "inspectionOptions", form);
            }

            if (string.Equals(capabilityId, "asset.inspection.surveyData.import.open", StringComparison.Ordinal))
            {
                // inspectionName falls back to "name"; assetKind defaults to "pipe", and only
                // manhole or junction spellings take the manhole path.
                var inspectionName = RequiredName(arguments, "inspectionName", capabilityId, fallbackPropertyName: "name");
                var assetKind = OptionalString(arguments, "assetKind") ?? "pipe";
                if (IsManholeAssetKind(assetKind))
                {
                    // Reuses an open, undisposed manhole inspection form whose semantic state
                    // reports the same inspection name, compared case-insensitively;
                    // Convert.ToString turns a null or non-string entry into text that simply
                    // fails the match.
                    var manholeForm = WinForms.Application.OpenForms.OfType<AssetModule.frmManholeInspection>()
                        .FirstOrDefault(form => !form.IsDisposed && string.Equals(Convert.ToString(form.ReadPacpMdbSemanticState()["inspectionName"]), inspectionName, StringComparison.OrdinalIgnoreCase));
                    if (manholeForm == null)
                    {
                        // An inspection not found by the asset service becomes an empty one with
                        // the requested name and no inspections.
                        var info = CyneTra.Application.AssetService.GetInstance().GetManholeInspectionInfo(inspectionName) ?? new CyneTra.Core.Survey.ManholeInspectionInfo
                        {
                            Name = inspectionName,
                            Inspections = new List<CyneTra.Core.Survey.ManholeInspection>()
                        };
                        manholeForm = new AssetModule.frmManholeInspection();
                        // A new form that fails Init is disposed before throwing because it was
                        // never shown or registered anywhere.
                        if (!manholeForm.Init(info, -1, false, false))
                        {
                            manholeForm.Dispose();
                            throw new InvalidOperationException("Manhole inspection dialog could not initialize.");
                        }

                        // The parent inspection form is shown first; the session then wraps the
                        // import dialog it opens, and ApplySurveyDataImportSemanticResult hands a
                        // completed import back to this parent.
                        manholeForm.Show();
                    }

                    var manholeImportForm = await manholeForm.OpenSurveyDataImportSemanticAsync();
                    return AssetAnalysisDialogSession.Create(capabilityId, "manholeSurveyDataImport", manholeImportForm, manholeForm.ApplySurveyDataImportSemanticResult);
                }

                {
                    // Every asset kind that is not manhole or junction, including unrecognized
                    // ones, takes the pipe path.
                    var pipeForm = WinForms.Application.OpenForms.OfType<AssetModule.frmPipeInspection>()
                        .FirstOrDefault(form => !form.IsDisposed && string.Equals(Convert.ToString(form.ReadPacpMdbSemanticState()["inspectionName"]), inspectionName, StringComparison.OrdinalIgnoreCase));
                    if (pipeForm == null)
                    {
                        var info = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionInfo(inspectionName) ?? new CyneTra.Core.Survey.PipeInspectionInfo
                        {
                            Name = inspectionName,
                            Inspections = new List<CyneTra.Core.Survey.Inspection>()
                        };
                        pipeForm = new AssetModule.frmPipeInspection();
                        if (!pipeForm.Init(info, -1, false, false, ""))
                        {
                            pipeForm.Dispose();
                            throw new InvalidOperationException("Pipe inspection dialog could not initialize.");
                        }

                        pipeForm.Show();
                    }

                    var pipeImportForm = await pipeForm.OpenSurveyDataImportSemanticAsync();
                    return AssetAnalysisDialogSession.Create(capabilityId, "pipeSurveyDataImport", pipeImportForm, pipeForm.ApplySurveyDataImportSemanticResult);
                }
            }

            // Here the session wraps the inspection form itself rather than a separate import
            // dialog. Reuse of an open form was already tried by TryAttachPacpMdbImportSession, so
            // this branch always builds a new form, and OpenCoreAsync shows it.
            if (string.Equals(capabilityId, "asset.inspection.pacpMdb.import.open", StringComparison.Ordinal))
            {
                var assetKind = OptionalString(arguments, "assetKind") ?? "pipe";
                var inspectionName = RequiredName(arguments, "inspectionName", capabilityId, fallbackPropertyName: "name");
                if (IsManholeAssetKind(assetKind))
                {
                    var info = CyneTra.Application.AssetService.GetInstance().GetManholeInspectionInfo(inspectionName) ?? new CyneTra.Core.Survey.ManholeInspectionInfo
                    {
                        Name = inspectionName,
                        Inspections = new List<CyneTra.Core.Survey.ManholeInspection>()
                    };
                    var form = new AssetModule.frmManholeInspection();
                    if (!form.Init(info, -1, false, false))
                    {
                        throw new InvalidOperationException("Manhole inspection dialog could not initialize.");
                    }

                    return AssetAnalysisDialogSession.Create(capabilityId, "manholePacpMdbImport", form);
                }

                {
                    var info = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionInfo(inspectionName) ?? new CyneTra.Core.Survey.PipeInspectionInfo
                    {
                        Name = inspectionName,
                        Inspections = new List<CyneTra.Core.Survey.Inspection>()
                    };
                    var form = new AssetModule.frmPipeInspection();
                    if (!form.Init(info, -1, false, false, ""))
                    {
                        throw new InvalidOperationException("Pipe inspection dialog could not initialize.");
                    }

                    return AssetAnalysisDialogSession.Create(capabilityId, "pipePacpMdbImport", form);
                }
            }

            // The LOF and COF definition branches share one form type; the LOF branch passes false
            // and the COF branch passes true as the first InitAsync argument, and a missing
            // definition becomes a new COFItemInfo carrying only the name.
            if (capabilityId == "asset.lof.definition.open")
            {
                var name = RequiredName(arguments, "name", capabilityId);
                var definition = CyneTra.Application.AssetService.GetInstance().GetLOFInfo(name) ?? new CyneTra.Core.Risk.COFItemInfo { Name = name };
                var form = new AssetModule.frmCreateAssetCOFLOF();
                if (!await form.InitAsync(false, false, definition))
                {
                    throw new InvalidOperationException("LOF dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "lofDefinition", form);
            }

            if (capabilityId == "asset.cof.definition.open")
            {
                var name = RequiredName(arguments, "name", capabilityId);
                var definition = CyneTra.Application.AssetService.GetInstance().GetCOFInfo(name) ?? new CyneTra.Core.Risk.COFItemInfo { Name = name };
                var form = new AssetModule.frmCreateAssetCOFLOF();
                if (!await form.InitAsync(true, false, definition))
                {
                    throw new InvalidOperationException("COF dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "cofDefinition", form);
            }

            // Scoring needs a stored definition, so a missing name throws instead of creating one;
            // the session's isCof flag decides how the classification is saved after a successful
            // save command.
            if (capabilityId == "asset.lof.scoring.open")
            {
                var name = RequiredName(arguments, "name", capabilityId);
                var definition = CyneTra.Application.AssetService.GetInstance().GetLOFInfo(name) ?? throw new InvalidOperationException($"LOF definition '{name}' was not found.");
                var form = new AssetModule.frmClassify();
                if (!await form.Init(definition, false))
                {
                    throw new InvalidOperationException("LOF scoring dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "lofScoring", form, false);
            }

            if (capabilityId == "asset.cof.scoring.open")
            {
                var name = RequiredName(arguments, "name", capabilityId);
                var definition = CyneTra.Application.AssetService.GetInstance().GetCOFInfo(name) ?? throw new InvalidOperationException($"COF definition '{name}' was not found.");
                var form = new AssetModule.frmClassify();
                if (!await form.Init(definition, false))
                {
                    throw new InvalidOperationException("COF scoring dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "cofScoring", form, true);
            }

            // Result reports need a datasetId that passes GetUnsafeDatasetIdReason before any form
            // is created; a rejected id throws with its diagnostic stored in exception.Data.
            if (TryGetResultReport(capabilityId, out var reportType, out var surfaceKind))
            {
                var datasetId = RequiredName(arguments, "datasetId", capabilityId);
                var unsafeReason = AquaTwinAPI.Domain.SecondaryData.AssetAnalysisNameArguments.GetUnsafeDatasetIdReason(datasetId);
                if (unsafeReason != null)
                {
                    var unsafeException = new InvalidOperationException(unsafeReason);
                    if (capabilityId is "asset.lof.result.open" or "asset.cof.result.open" or "asset.risk.result.open" or "asset.rehab.result.open") unsafeException.Data[typeof(ArgumentValidationError)] = AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.DescribeUnsafeResultName(arguments, unsafeReason);
                    throw unsafeException;
                }

                // A null report from the factory means the dataset could not be loaded and is
                // reported by name.
                var form = await AssetModule.AssetModule.CreateAssetRiskDetailReportAsync(reportType, null, datasetId)
                    ?? throw new InvalidOperationException($"Result dataset '{datasetId}' is not available.");
                return AssetAnalysisDialogSession.Create(capabilityId, surfaceKind, form, datasetId);
            }

            if (string.Equals(capabilityId, "asset.risk.definition.open", StringComparison.Ordinal))
            {
                // riskName falls back to "name"; an unknown risk opens as a blank RiskInfo with
                // that name.
                var riskName = RequiredName(arguments, "riskName", capabilityId, fallbackPropertyName: "name");
                var riskInfo = CyneTra.Application.AssetService.GetInstance().GetRiskInfo(riskName) ?? new CyneTra.Core.Risk.RiskInfo
                {
                    Name = riskName
                };
                var form = new AssetModule.frmCreateAssetRisk();
                if (!await form.InitAsync(riskInfo, null, null))
                {
                    throw new InvalidOperationException("Risk dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "riskDefinition", form);
            }

            // The RUL dialog is always the "Base" variant, whatever the arguments say;
            // GetRulIdentityValidationError has already rejected any other semanticKey.
            if (string.Equals(capabilityId, "asset.rul.definition.open", StringComparison.Ordinal))
            {
                var variant = "Base";
                var info = CyneTra.Application.AssetService.GetInstance().GetRULInfo(variant) ?? new CyneTra.Core.Rehab.RULInfo
                {
                    Name = variant
                };
                var form = new AssetModule.frmRemainUsefulLife();
                if (!await form.InitAsync(info))
                {
                    throw new InvalidOperationException("Remaining Useful Life dialog could not initialize.");
                }

                return AssetAnalysisDialogSession.Create(capabilityId, "rulDefinition", form);
            }

            // Every id in HandledCapabilityIds has a branch above, and OpenCoreAsync runs only
            // after CanOpen, so this throw guards ids outside that set.
            throw new InvalidOperationException($"Unsupported asset analysis capability '{capabilityId}'.");
        }

        /// <summary>
        /// Maps the four result capability ids to the report type for
        /// CreateAssetRiskDetailReportAsync and the surface kind used for the session; any other id
        /// yields default values and false.
        /// </summary>
        private static bool TryGetResultReport(string capabilityId, out AssetModule.Report.DetailReportType reportType, out string surfaceKind)
        {
            switch (capabilityId)
            {
                case "asset.lof.result.open":
                    reportType = AssetModule.Report.DetailReportType.LOFResult;
                    surfaceKind = "lofResult";
                    return true;
                case "asset.cof.result.open":
                    reportType = AssetModule.Report.DetailReportType.COFResult;
                    surfaceKind = "cofResult";
                    return true;
                case "asset.risk.result.open":
                    reportType = AssetModule.Report.DetailReportType.RiskResult;
                    surfaceKind = "riskResult";
                    return true;
                case "asset.rehab.result.open":
                    reportType = AssetModule.Report.DetailReportType.RehabResult;
                    surfaceKind = "rehabResult";
                    return true;
                default:
                    reportType = default;
                    surfaceKind = string.Empty;
                    return false;
            }
        }

        /// <summary>
        /// Acts only for the PACP MDB import capability. The asset kind comes from assetKind, else
        /// from the semanticKey prefix, else defaults to pipe. Without a surfaceId or semanticKey,
        /// a key such as "pipe:North" is built from the inspection name, and a missing name throws
        /// through RequiredName.
        /// </summary>
        private static AssetAnalysisDialogSession? TryAttachPacpMdbImportSession(
            string capabilityId,
            JsonElement arguments,
            out string? interactionId,
            out IReadOnlyList<HostInteractionValidationMessage> validationMessages)
        {
            interactionId = null;
            validationMessages = Array.Empty<HostInteractionValidationMessage>();
            if (!string.Equals(capabilityId, "asset.inspection.pacpMdb.import.open", StringComparison.Ordinal))
            {
                return null;
            }

            var assetKind = OptionalString(arguments, "assetKind");
            var semanticKey = OptionalString(arguments, "semanticKey");
            var effectiveAssetKind = assetKind ?? InferAssetKindFromSemanticKey(semanticKey) ?? "pipe";
            var inspectionName = OptionalString(arguments, "inspectionName")
                ?? OptionalString(arguments, "name");
            var surfaceId = OptionalString(arguments, "surfaceId");
            // With a surfaceId present the key is left null, so only the surfaceId is passed for
            // matching; without one, a blank inspection name makes RequiredName throw, which Open
            // turns into NotReady.
            semanticKey ??= string.IsNullOrWhiteSpace(surfaceId)
                ? BuildPacpMdbSemanticKey(effectiveAssetKind, string.IsNullOrWhiteSpace(inspectionName)
                    ? RequiredName(arguments, "inspectionName", capabilityId, fallbackPropertyName: "name")
                    : inspectionName)
                : null;

            if (IsManholeAssetKind(effectiveAssetKind))
            {
                var attached = ArcGisMcpVisibleSurfaceResolver.Shared.TryAttachExisting<AssetModule.frmManholeInspection>(capabilityId, "manholePacpMdbImport", surfaceId, semanticKey, InteractionPrefix);
                if (attached == null)
                {
                    return null;
                }

                interactionId = attached.InteractionId;
                validationMessages = attached.ValidationMessages;
                return AssetAnalysisDialogSession.Create(capabilityId, "manholePacpMdbImport", attached.Form);
            }

            // A pipe attach is tried first for any non-manhole kind; if it fails while a surfaceId
            // was given and the caller named no asset kind, the same surface is retried as a
            // manhole form because the pipe default was only a guess.
            var attachedPipe = ArcGisMcpVisibleSurfaceResolver.Shared.TryAttachExisting<AssetModule.frmPipeInspection>(capabilityId, "pipePacpMdbImport", surfaceId, semanticKey, InteractionPrefix);
            if (attachedPipe == null)
            {
                if (!string.IsNullOrWhiteSpace(surfaceId) && string.IsNullOrWhiteSpace(assetKind))
                {
                    var attachedManhole = ArcGisMcpVisibleSurfaceResolver.Shared.TryAttachExisting<AssetModule.frmManholeInspection>(capabilityId, "manholePacpMdbImport", surfaceId, semanticKey, InteractionPrefix);
                    if (attachedManhole != null)
                    {
                        interactionId = attachedManhole.InteractionId;
                        validationMessages = attachedManhole.ValidationMessages;
                        return AssetAnalysisDialogSession.Create(capabilityId, "manholePacpMdbImport", attachedManhole.Form);
                    }
                }

                return null;
            }

            interactionId = attachedPipe.InteractionId;
            validationMessages = attachedPipe.ValidationMessages;
            return AssetAnalysisDialogSession.Create(capabilityId, "pipePacpMdbImport", attachedPipe.Form);
        }

        /// <summary>
        /// The RUL dialog is a singleton keyed "Base", so a surfaceId is optional for attaching to
        /// it; the asset-group form is tried only when a surfaceId names it explicitly.
        /// </summary>
        private static AssetAnalysisDialogSession? TryAttachRulDefinitionSession(
            string capabilityId,
            JsonElement arguments,
            out string? interactionId,
            out IReadOnlyList<HostInteractionValidationMessage> validationMessages)
        {
            interactionId = null;
            validationMessages = Array.Empty<HostInteractionValidationMessage>();
            if (!string.Equals(capabilityId, "asset.rul.definition.open", StringComparison.Ordinal))
            {
                return null;
            }

            var surfaceId = OptionalString(arguments, "surfaceId");
            const string semanticKey = "Base";
            var attachedRul = ArcGisMcpVisibleSurfaceResolver.Shared.TryAttachExisting<AssetModule.frmRemainUsefulLife>(capabilityId, "rulDefinition", surfaceId, semanticKey, InteractionPrefix);
            if (attachedRul != null)
            {
                interactionId = attachedRul.InteractionId;
                validationMessages = attachedRul.ValidationMessages;
                return AssetAnalysisDialogSession.Create(capabilityId, "rulDefinition", attachedRul.Form);
            }

            if (string.IsNullOrWhiteSpace(surfaceId))
            {
                return null;
            }

            var attachedAssetGroup = ArcGisMcpVisibleSurfaceResolver.Shared.TryAttachExisting<AssetModule.frmRULAssetGroup>(capabilityId, "rulAssetGroups", surfaceId, semanticKey, InteractionPrefix);
            if (attachedAssetGroup == null)
            {
                return null;
            }

            interactionId = attachedAssetGroup.InteractionId;
            validationMessages = attachedAssetGroup.ValidationMessages;
            return AssetAnalysisDialogSession.Create(capabilityId, "rulAssetGroups", attachedAssetGroup.Form);
        }

        /// <summary>
        /// Runs only for the RUL definition capability. The target name must resolve, and a
        /// semanticKey, if given, must be a non-empty string equal to "Base" ignoring case: "base"
        /// passes, "Alt" fails with schemaConstrained true, and a number fails with
        /// schemaConstrained false.
        /// </summary>
        private static string? GetRulIdentityValidationError(string capabilityId, JsonElement arguments, out ArgumentValidationError? validation)
        {
            validation = null;
            if (!string.Equals(capabilityId, "asset.rul.definition.open", StringComparison.Ordinal))
            {
                return null;
            }

            try
            {
                // The resolved name is discarded; the call is made only so its
                // AssetAnalysisInvalidRequestException can be turned into a message and
                // diagnostic.
                AquaTwinAPI.Domain.SecondaryData.AssetAnalysisMcpActionHandler.ResolveRulBaseTargetName(arguments);
            }
            catch (AquaTwinAPI.Domain.SecondaryData.AssetAnalysisInvalidRequestException exception)
            {
                validation = AquaTwinAPI.Domain.SecondaryData.AssetLofActionArguments.GetDiagnostic(exception);
                return exception.Message;
            }
            var semanticKeyError = ReadOptionalNonEmptyStringArgument(arguments, "semanticKey", out var semanticKey);
            if (!string.IsNullOrWhiteSpace(semanticKeyError))
            {
                validation = AquaTwinAPI.Domain.SecondaryData.AssetRulArguments.DescribeSelectorFailure(arguments, "semanticKey", semanticKeyError, schemaConstrained: false);
                return semanticKeyError;
            }

            if (!string.IsNullOrWhiteSpace(semanticKey) && !string.Equals(semanticKey, "Base", StringComparison.OrdinalIgnoreCase))
            {
                const string semanticKeyMessage = "Remaining Useful Life is singleton; only Base is supported.";
                validation = AquaTwinAPI.Domain.SecondaryData.AssetRulArguments.DescribeSelectorFailure(arguments, "semanticKey", semanticKeyMessage, schemaConstrained: true);
                return semanticKeyMessage;
            }

            return null;
        }

        /// <summary>
        /// For example ("Junction", " A1 ") gives "manhole:A1", and any other kind gives "pipe:A1";
        /// the prefix spelling matches what InferAssetKindFromSemanticKey reads back.
        /// </summary>
        private static string BuildPacpMdbSemanticKey(string assetKind, string inspectionName)
        {
            return (IsManholeAssetKind(assetKind) ? "manhole" : "pipe") + ":" + inspectionName.Trim();
        }

        /// <summary>
        /// Reads the text before the first colon: "manhole:A1" and "junction" both give "manhole",
        /// while "pipe:A1" gives null so the caller falls through to its pipe default.
        /// </summary>
        private static string? InferAssetKindFromSemanticKey(string? semanticKey)
        {
            if (string.IsNullOrWhiteSpace(semanticKey))
            {
                return null;
            }

            var separator = semanticKey.IndexOf(':');
            var assetKind = separator >= 0 ? semanticKey[..separator] : semanticKey;
            return IsManholeAssetKind(assetKind) ? "manhole" : null;
        }

        /// <summary>
        /// Checks run in order and the first failure is returned. The registry is always required,
        /// but inspection options needs nothing else. Every other capability also needs an active
        /// map and an active asset layer, scoring needs definitions of its kind, and risk
        /// definition needs both LOF and COF definitions.
        /// </summary>
        private static CapabilityAvailability EvaluateAvailability(string capabilityId)
        {
            var assetService = CyneTra.Application.AssetService.GetInstance();
            var registry = assetService?.AssetRegInfo;
            if (registry == null)
            {
                return CapabilityAvailability.Unavailable("Asset registry is not available.");
            }

            if (string.Equals(capabilityId, "asset.inspection.options.open", StringComparison.Ordinal))
            {
                return CapabilityAvailability.Available();
            }

            if (ArcGIS.Desktop.Mapping.MapView.Active?.Map == null)
            {
                return CapabilityAvailability.Unavailable("Active ArcGIS map is not available.");
            }

            if (string.IsNullOrWhiteSpace(registry.GetActiveAssetLayer()))
            {
                return CapabilityAvailability.Unavailable("Active asset layer is not configured.");
            }

            if (string.Equals(capabilityId, "asset.lof.scoring.open", StringComparison.Ordinal) && !HasAnalysisDefinitions(isLof: true))
            {
                return CapabilityAvailability.Unavailable("No LOF definitions are available for scoring.");
            }

            if (string.Equals(capabilityId, "asset.cof.scoring.open", StringComparison.Ordinal) && !HasAnalysisDefinitions(isLof: false))
            {
                return CapabilityAvailability.Unavailable("No COF definitions are available for scoring.");
            }

            if (string.Equals(capabilityId, "asset.risk.definition.open", StringComparison.Ordinal)
                && (!HasAnalysisDefinitions(isLof: true) || !HasAnalysisDefinitions(isLof: false)))
            {
                return CapabilityAvailability.Unavailable("Risk definition requires at least one LOF definition and one COF definition.");
            }

            return CapabilityAvailability.Available();
        }

        /// <summary>
        /// State is read once so field values and command enablement in one reply come from the
        /// same snapshot.
        /// </summary>
        private static HostInteractionSession CreateSession(string interactionId, AssetAnalysisDialogSession session, IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null, bool includeDescriptions = false)
        {
            var state = session.ReadState();
            return new HostInteractionSession
            {
                InteractionId = Normalize(interactionId),
                CapabilityId = session.CapabilityId,
                HostKind = HostKind,
                ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
                Elements = CreateElements(session.SurfaceKind, state, session.Commands, includeDescriptions)
            };
        }

        /// <summary>
        /// Every state key becomes a field element except keys ending in "Options", which are
        /// folded into their sibling's value. For example {"unit":"ft","unitOptions":["ft","m"]}
        /// gives one element "unit" whose Value is {value:"ft", options:[...]}. Command elements
        /// follow the fields. Schemas and descriptions come from the first of five argument helpers
        /// that knows the surface kind and id, and only when includeDescriptions is set.
        /// </summary>
        private static IReadOnlyList<HostInteractionElement> CreateElements(string surfaceKind, IReadOnlyDictionary<string, object?> state, IReadOnlyList<AssetAnalysisCommandDescriptor> commands, bool includeDescriptions)
        {
            var elements = new List<HostInteractionElement>();
            foreach (var item in state)
            {
                if (item.Key.EndsWith("Options", StringComparison.Ordinal))
                {
                    continue;
                }

                var optionsKey = item.Key + "Options";
                // When there is no sibling options key, or its value is null, the element value
                // stays the plain state value.
                state.TryGetValue(optionsKey, out var options);
                elements.Add(new HostInteractionElement
                {
                    ElementId = item.Key,
                    DisplayName = ToDisplayName(item.Key),
                    Description = $"{surfaceKind} field '{item.Key}'.",
                    ElementType = "semanticUi",
                    Mode = IsReadOnlyElement(item.Key) ? "view" : "assist",
                    IsEnabled = !IsReadOnlyElement(item.Key) && IsStateElementEnabled(item.Key, state),
                    IsVisible = true,
                    Value = options == null ? item.Value : new { value = item.Value, options },
                    SetValueSchema = includeDescriptions
                        ? (AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.GetValueSchema(surfaceKind, item.Key)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.GetValueSchema(surfaceKind, item.Key)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetRulArguments.GetValueSchema(surfaceKind, item.Key)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.GetValueSchema(surfaceKind, item.Key)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetInspectionOptionsArguments.GetValueSchema(surfaceKind, item.Key))
                        : null
                });
            }

            // A command that requires confirmation is marked execute mode and advertises the
            // confirmationToken argument; it counts as enabled exactly when GetDisabledReason
            // returns blank.
            foreach (var command in commands)
            {
                var requiresConfirmation = command.RequiresConfirmation(state);
                elements.Add(new HostInteractionElement
                {
                    ElementId = command.Id,
                    DisplayName = ToDisplayName(command.Id),
                    Description = $"{surfaceKind} command '{command.Id}'" + (requiresConfirmation ? " (requires confirmationToken)." : "."),
                    ElementType = "semanticUi",
                    Mode = requiresConfirmation ? "execute" : "assist",
                    IsEnabled = string.IsNullOrWhiteSpace(command.GetDisabledReason(state)),
                    IsVisible = true,
                    Value = new { requiresConfirmation, confirmationArgument = requiresConfirmation ? "confirmationToken" : null },
                    SupportedCommands = new[] { "invoke" },
                    CommandDescriptions = includeDescriptions
                        ? (AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.DescribeCommand(surfaceKind, command.Id, requiresConfirmation)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.DescribeCommand(surfaceKind, command.Id, requiresConfirmation)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetRulArguments.DescribeCommand(surfaceKind, command.Id, requiresConfirmation)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.DescribeCommand(surfaceKind, command.Id, requiresConfirmation)
                            ?? AquaTwinAPI.Domain.SecondaryData.AssetInspectionOptionsArguments.DescribeCommand(surfaceKind, command.Id, requiresConfirmation))
                        : null
                });
            }

            return elements;
        }

        /// <summary>
        /// Fixed, surface-independent list of state keys the caller may read but not set, such as
        /// counts, flags and source or target field lists.
        /// </summary>
        private static bool IsReadOnlyElement(string elementId)
        {
            return elementId switch
            {
                "title" or "datasetId" or "totalCount" or "selectedCount" or "name" or "nameEditable" or "riskName" or "inspectionName"
                    or "assetKind" or "importReady" or "isDirty" or "lastImport" or "lastExport" or "inspectionCount" or "conditionCount" or "exportReady" or "importedInspectionCount" or "importedConditionCount"
                    or "readOnly" or "readOnlyReason" or "valueRangeAvailable" or "selectionEnabled" or "selectionLabel" or "assetGroups" or "assetGroupCount" or "resultCount"
                    or "inspectionSourceFields" or "conditionSourceFields" or "inspectionTargetFields" or "conditionTargetFields" or "inspectionMappingCount" or "conditionMappingCount" or "canAutoMapInspections" or "canAutoMapConditions"
                    or "canImport" or "importInProgress" or "importValidationErrors" or "importCompleted" or "defectCodeStandardName" or "defectCodeStandardRevision" or "availableDefectCodeStandards" => true,
                _ => false
            };
        }

        /// <summary>
        /// defectCodeStandardId is disabled on a read-only dialog, and selectionOnly follows
        /// selectionEnabled when that reads as a boolean. Any other field is disabled only by a
        /// companion "&lt;id&gt;Enabled" key that reads as false, so "mdbPathEnabled":"false"
        /// disables mdbPath while a missing or unparsable companion leaves it enabled.
        /// </summary>
        private static bool IsStateElementEnabled(string elementId, IReadOnlyDictionary<string, object?> state)
        {
            if (string.Equals(elementId, "defectCodeStandardId", StringComparison.Ordinal) && IsReadOnlyState(state))
            {
                return false;
            }

            if (string.Equals(elementId, "selectionOnly", StringComparison.Ordinal)
                && TryGetBooleanStateValue(state, "selectionEnabled", out var selectionEnabled))
            {
                return selectionEnabled;
            }

            return !TryGetBooleanStateValue(state, elementId + "Enabled", out var enabled) || enabled;
        }

        /// <summary>
        /// Accepts a bool or a string bool.TryParse understands, such as "True"; integers, other
        /// strings and null report not found with value false.
        /// </summary>
        private static bool TryGetBooleanStateValue(IReadOnlyDictionary<string, object?> state, string key, out bool value)
        {
            if (state.TryGetValue(key, out var raw) && raw is not null)
            {
                switch (raw)
                {
                    case bool b:
                        value = b;
                        return true;
                    case string s when bool.TryParse(s, out var parsed):
                        value = parsed;
                        return true;
                }
            }

            value = false;
            return false;
        }

        private static bool IsReadOnlyState(IReadOnlyDictionary<string, object?> state)
        {
            return state.TryGetValue("readOnly", out var value) && IsTrueStateValue(value);
        }

        /// <summary>
        /// Only a true bool or a string that parses to true counts; 1, "yes" and null count as
        /// false.
        /// </summary>
        private static bool IsTrueStateValue(object? value)
        {
            return value switch
            {
                bool b => b,
                string s => bool.TryParse(s, out var parsed) && parsed,
                _ => false,
            };
        }

        /// <summary>
        /// Integral values up to long and numeric strings are read, so "12" gives 12; a missing
        /// key, null or any other type gives 0.
        /// </summary>
        private static long GetLongStateValue(IReadOnlyDictionary<string, object?> state, string key)
        {
            if (!state.TryGetValue(key, out var value) || value is null)
            {
                return 0;
            }

            return value switch
            {
                byte b => b,
                short s => s,
                int i => i,
                long l => l,
                string s when long.TryParse(s, out var parsed) => parsed,
                _ => 0,
            };
        }

        /// <summary>
        /// A null or empty definition list both count as none available.
        /// </summary>
        private static bool HasAnalysisDefinitions(bool isLof)
        {
            var definitions = CyneTra.AssetModule.Risk.RiskUtl.GetLOFCOFInfoList(isLof);
            return definitions is { Count: > 0 };
        }

        /// <summary>
        /// Applies only to PACP MDB import surfaces with object arguments; mdbPaths wins when both
        /// keys are present. Through ToSemanticValue a JSON array arrives as its raw JSON text, not
        /// as a list.
        /// </summary>
        private static async Task ApplyInitialMdbPathsAsync(AssetAnalysisDialogSession session, JsonElement arguments)
        {
            if (!IsPacpMdbImportSurfaceKind(session.SurfaceKind))
            {
                return;
            }

            if (arguments.ValueKind != JsonValueKind.Object)
            {
                return;
            }

            if (arguments.TryGetProperty("mdbPaths", out var paths))
            {
                await session.SetValueAsync("mdbPaths", ToSemanticValue(paths));
            }
            else if (arguments.TryGetProperty("mdbPath", out var path))
            {
                await session.SetValueAsync("mdbPath", ToSemanticValue(path));
            }
        }

        private static bool IsPacpMdbImportSurfaceKind(string surfaceKind)
            => string.Equals(surfaceKind, "pipePacpMdbImport", StringComparison.Ordinal) || string.Equals(surfaceKind, "manholePacpMdbImport", StringComparison.Ordinal);

        /// <summary>
        /// Strips underscores and hyphens and ignores case, so "Man-hole", "man_hole" and
        /// "JUNCTION" all count as manhole.
        /// </summary>
        private static bool IsManholeAssetKind(string assetKind)
        {
            var normalized = assetKind.Replace("_", string.Empty).Replace("-", string.Empty).Trim();
            return string.Equals(normalized, "manhole", StringComparison.OrdinalIgnoreCase) || string.Equals(normalized, "junction", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The primary property is read first and the fallback only when it is blank; the trimmed
        /// value is returned. On failure the message names the primary property, and the diagnostic
        /// in exception.Data comes from the first of the risk, inspection-import or LOF families
        /// that owns the capability.
        /// </summary>
        private static string RequiredName(JsonElement arguments, string propertyName, string capabilityId, string? fallbackPropertyName = null)
        {
            var value = OptionalString(arguments, propertyName);
            if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(fallbackPropertyName))
            {
                value = OptionalString(arguments, fallbackPropertyName);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                var exception = new InvalidOperationException($"Capability '{capabilityId}' requires argument '{propertyName}'.");
                if (AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.OwnsOpen(capabilityId)) exception.Data[typeof(ArgumentValidationError)] = AquaTwinAPI.Domain.SecondaryData.AssetRiskInteractionArguments.DescribeRequiredNameFailure(arguments, propertyName, exception.Message);
                else if (AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.OwnsOpen(capabilityId)) exception.Data[typeof(ArgumentValidationError)] = AquaTwinAPI.Domain.SecondaryData.AssetInspectionImportArguments.DescribeRequiredOpenName(arguments, exception.Message, capabilityId);
                else if (AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.OwnsOpen(capabilityId)) exception.Data[typeof(ArgumentValidationError)] = AquaTwinAPI.Domain.SecondaryData.AssetLofInteractionArguments.DescribeRequiredNameFailure(arguments, propertyName, exception.Message);
                throw exception;
            }

            return value.Trim();
        }

        /// <summary>
        /// The map is checked under the lock; the lock is released before asking the resolver,
        /// which may hold a registered RUL asset-group form that is then adopted as a
        /// rulAssetGroups session under the RUL definition capability.
        /// </summary>
        private bool TryGetSession(string? interactionId, out AssetAnalysisDialogSession session)
        {
            var key = Normalize(interactionId);
            lock (_gate)
            {
                if (_sessions.TryGetValue(key, out session!))
                {
                    return true;
                }
            }

            if (ArcGisMcpVisibleSurfaceResolver.Shared.TryGetRegisteredForm(key, out var registeredForm)
                && registeredForm is AssetModule.frmRULAssetGroup registeredAssetGroup)
            {
                session = AssetAnalysisDialogSession.Create("asset.rul.definition.open", "rulAssetGroups", registeredAssetGroup);
                RegisterSession(key, session);
                return true;
            }

            session = null!;
            return false;
        }

        /// <summary>
        /// Removing an id that is not present does nothing, so the FormClosed handler and GetState
        /// may both run it safely.
        /// </summary>
        private void RemoveSession(string? interactionId)
        {
            lock (_gate)
            {
                _sessions.Remove(Normalize(interactionId));
            }
        }

        /// <summary>
        /// The normalized id is captured by the FormClosed handler so the right entry is removed
        /// later; an existing entry with the same id is replaced.
        /// </summary>
        private void RegisterSession(string interactionId, AssetAnalysisDialogSession session)
        {
            var normalizedInteractionId = Normalize(interactionId);
            session.Form.FormClosed += (_, _) => RemoveSession(normalizedInteractionId);
            ArcGisMcpVisibleSurfaceResolver.Shared.RegisterInteraction(normalizedInteractionId, session.Form);
            lock (_gate)
            {
                _sessions[normalizedInteractionId] = session;
            }
        }

        private static bool IsClosed(AssetAnalysisDialogSession session)
            => session.Form.IsDisposed || !session.Form.Visible;

        /// <summary>
        /// Uses the WPF application's dispatcher, which is null when no Application exists; what
        /// happens then is up to ArcGisUiDispatcher.
        /// </summary>
        private static T RunOnUiThread<T>(System.Threading.CancellationToken cancellationToken, Func<T> action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            return ArcGisUiDispatcher.Invoke(dispatcher, cancellationToken, action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Blocks synchronously on the async dispatch; GetAwaiter().GetResult rethrows the original
        /// exception rather than an AggregateException, so callers can catch specific exception
        /// types.
        /// </summary>
        private static T RunOnUiThreadAsync<T>(System.Threading.CancellationToken cancellationToken, Func<Task<T>> action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            return ArcGisUiDispatcher.InvokeAsync(dispatcher, cancellationToken, action, DispatcherPriority.Normal).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Objects with a "value" property are unwrapped recursively, so {"value":{"value":3}}
        /// gives 3. Numbers become int when they fit and double otherwise (3 gives 3, 3000000000
        /// and 3.5 give doubles), null and undefined give null, and arrays or other objects give
        /// their raw JSON text.
        /// </summary>
        private static object? ToSemanticValue(JsonElement value)
        {
            if (value.ValueKind == JsonValueKind.Object && value.TryGetProperty("value", out var nested))
            {
                return ToSemanticValue(nested);
            }

            return value.ValueKind switch
            {
                JsonValueKind.String => value.GetString(),
                JsonValueKind.Number => value.TryGetInt32(out var integer) ? integer : value.TryGetDouble(out var number) ? number : value.ToString(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                _ => value.ToString()
            };
        }

        /// <summary>
        /// Only string-typed properties count, so {"name":42} or a non-object argument payload
        /// reads as missing.
        /// </summary>
        private static string? OptionalString(JsonElement arguments, string propertyName)
        {
            return arguments.ValueKind == JsonValueKind.Object
                   && arguments.TryGetProperty(propertyName, out var value)
                   && value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        }

        /// <summary>
        /// Returns an error message instead of throwing: absent or null is fine with a null value,
        /// present but non-string or blank is an error, and anything else comes back trimmed.
        /// </summary>
        private static string? ReadOptionalNonEmptyStringArgument(JsonElement arguments, string propertyName, out string? value)
        {
            value = null;
            if (arguments.ValueKind != JsonValueKind.Object
                || !arguments.TryGetProperty(propertyName, out var raw)
                || raw.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            {
                return null;
            }

            if (raw.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(raw.GetString()))
            {
                return $"Argument '{propertyName}' must be a non-empty string when supplied.";
            }

            value = raw.GetString()!.Trim();
            return null;
        }

        /// <summary>
        /// Capitalizes the first character and puts a space before each later uppercase letter:
        /// "selectedCount" gives "Selected Count" and "autoMapInspections" gives "Auto Map
        /// Inspections".
        /// </summary>
        private static string ToDisplayName(string elementId)
        {
            if (string.IsNullOrWhiteSpace(elementId))
            {
                return string.Empty;
            }

            var characters = new List<char> { char.ToUpperInvariant(elementId[0]) };
            for (var index = 1; index < elementId.Length; index++)
            {
                if (char.IsUpper(elementId[index]))
                {
                    characters.Add(' ');
                }

                characters.Add(elementId[index]);
            }

            return new string(characters.ToArray());
        }

        /// <summary>
        /// Null becomes the empty string, so lookups with a null id miss instead of throwing.
        /// </summary>
        private static string Normalize(string? value) => value?.Trim() ?? string.Empty;

        /// <summary>
        /// Metadata for one command on one surface kind, derived only from its id; confirmation and
        /// disabled state are recomputed from each state snapshot rather than stored.
        /// </summary>
        private sealed class AssetAnalysisCommandDescriptor
        {
            private readonly string _surfaceKind;
            private readonly bool _mutatesState;
            private readonly bool _alwaysRequiresConfirmation;

            private AssetAnalysisCommandDescriptor(string surfaceKind, string id)
            {
                _surfaceKind = surfaceKind;
                Id = id;
                // exportCsv needs confirmation but is not in the mutating list, so a read-only
                // dialog still allows it while save, run, import and the other listed writes are
                // blocked.
                _alwaysRequiresConfirmation = id is "save" or "run" or "reclassify" or "add" or "delete" or "clear" or "load" or "import" or "validate" or "drawDefects" or "exportCsv";
                _mutatesState = id is "save" or "run" or "reclassify" or "add" or "delete" or "clear" or "load" or "import" or "validate" or "drawDefects";
            }

            public string Id { get; }

            public static AssetAnalysisCommandDescriptor Create(string surfaceKind, string id)
                => new(surfaceKind, id);

            /// <summary>
            /// Listed commands always need confirmation; on the RUL definition surface, cancel also
            /// needs it when isDirty reads true, so unsaved work is not dropped unconfirmed.
            /// </summary>
            public bool RequiresConfirmation(IReadOnlyDictionary<string, object?> state)
            {
                return _alwaysRequiresConfirmation
                    || (string.Equals(_surfaceKind, "rulDefinition", StringComparison.Ordinal)
                        && string.Equals(Id, "cancel", StringComparison.Ordinal)
                        && IsDirtyState(state));
            }

            /// <summary>
            /// Checks run in order and the first match wins; null means enabled. On a read-only
            /// dialog a mutating command reports readOnlyReason, or "the dialog is read-only" when
            /// that is blank.
            /// </summary>
            public string? GetDisabledReason(IReadOnlyDictionary<string, object?> state)
            {
                if (_mutatesState && IsReadOnlyState(state))
                {
                    state.TryGetValue("readOnlyReason", out var reason);
                    var message = reason?.ToString();
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = "the dialog is read-only";
                    }

                    return $"Asset analysis command '{Id}' is disabled because {message}.";
                }

                // Auto-mapping is allowed only when the matching canAutoMap flag reads true; a
                // missing flag blocks it.
                if (string.Equals(Id, "autoMapInspections", StringComparison.Ordinal) && !IsTrueStateValue(state.TryGetValue("canAutoMapInspections", out var canAutoMapInspections) ? canAutoMapInspections : null))
                {
                    return "Asset analysis command 'autoMapInspections' requires an inspection datasource with fields.";
                }

                if (string.Equals(Id, "autoMapConditions", StringComparison.Ordinal) && !IsTrueStateValue(state.TryGetValue("canAutoMapConditions", out var canAutoMapConditions) ? canAutoMapConditions : null))
                {
                    return "Asset analysis command 'autoMapConditions' requires a condition datasource with fields.";
                }

                // Import is blocked only when a canImport key exists and is not true; messages
                // from importValidationErrors are appended, so a dialog without canImport never
                // blocks import here.
                if (string.Equals(Id, "import", StringComparison.Ordinal) && state.ContainsKey("canImport") && !IsTrueStateValue(state["canImport"]))
                {
                    var messages = ReadStateMessages(state, "importValidationErrors");
                    return messages.Count > 0 ? "Asset analysis command 'import' is not ready. " + string.Join(" ", messages) : "Asset analysis command 'import' is not ready.";
                }

                // drawDefects and exportCsv need inspectionCount of at least 1; exportCsv also
                // needs a conditionCount of at least 1.
                if (string.Equals(Id, "drawDefects", StringComparison.Ordinal) && GetLongStateValue(state, "inspectionCount") < 1)
                {
                    return "Asset analysis command 'drawDefects' requires at least one inspection record.";
                }

                if (string.Equals(Id, "exportCsv", StringComparison.Ordinal))
                {
                    if (GetLongStateValue(state, "inspectionCount") < 1)
                    {
                        return "Asset analysis command 'exportCsv' requires at least one inspection record.";
                    }

                    if (GetLongStateValue(state, "conditionCount") < 1)
                    {
                        return "Asset analysis command 'exportCsv' requires at least one condition record.";
                    }

                    // A missing, null or blank exportDirectory blocks the export.
                    if (!state.TryGetValue("exportDirectory", out var exportDirectory) || string.IsNullOrWhiteSpace(Convert.ToString(exportDirectory)))
                    {
                        return "Asset analysis command 'exportCsv' requires an absolute exportDirectory.";
                    }
                }

                // On the RUL definition surface, report needs at least one result, and close is
                // refused while isDirty is true so the caller must save or confirm cancel first.
                if (string.Equals(_surfaceKind, "rulDefinition", StringComparison.Ordinal)
                    && string.Equals(Id, "report", StringComparison.Ordinal)
                    && GetLongStateValue(state, "resultCount") < 1)
                {
                    return "Asset analysis command 'report' requires at least one Remaining Useful Life result.";
                }

                return string.Equals(_surfaceKind, "rulDefinition", StringComparison.Ordinal)
                    && string.Equals(Id, "close", StringComparison.Ordinal)
                    && IsDirtyState(state)
                    ? "Remaining Useful Life has unsaved changes. Invoke 'save' or confirmed 'cancel' before closing."
                    : null;
            }

            /// <summary>
            /// The string case is tested before IEnumerable because a string is itself enumerable
            /// and would otherwise be split into characters; list items are stringified and blanks
            /// dropped, and any other type gives no messages.
            /// </summary>
            private static IReadOnlyList<string> ReadStateMessages(IReadOnlyDictionary<string, object?> state, string key)
            {
                if (!state.TryGetValue(key, out var value) || value is null)
                {
                    return Array.Empty<string>();
                }

                if (value is string single)
                {
                    return string.IsNullOrWhiteSpace(single) ? Array.Empty<string>() : new[] { single };
                }

                if (value is IEnumerable enumerable)
                {
                    return enumerable.Cast<object>().Select(Convert.ToString).Where(item => !string.IsNullOrWhiteSpace(item)).Cast<string>().ToArray();
                }

                return Array.Empty<string>();
            }

            private static bool IsDirtyState(IReadOnlyDictionary<string, object?> state)
            {
                return state.TryGetValue("isDirty", out var value) && IsTrueStateValue(value);
            }
        }

        /// <summary>
        /// Binds one form to its capability, surface kind, fixed command list and read, set and
        /// invoke delegates; each Create overload chooses the list and wiring for one form type.
        /// </summary>
        private sealed class AssetAnalysisDialogSession
        {
            private readonly Func<IReadOnlyDictionary<string, object?>> _readState;
            private readonly Func<string, object?, Task> _setValue;
            private readonly Func<string, Task> _invoke;

            private AssetAnalysisDialogSession(
                string capabilityId,
                string surfaceKind,
                WinForms.Form form,
                IReadOnlyList<string> commandIds,
                Func<IReadOnlyDictionary<string, object?>> readState,
                Func<string, object?, Task> setValue,
                Func<string, Task> invoke)
            {
                CapabilityId = capabilityId;
                SurfaceKind = surfaceKind;
                Form = form;
                CommandIds = commandIds;
                // Descriptors are built once, in the same order as the ids, so command elements
                // keep a stable order across replies.
                Commands = commandIds.Select(commandId => AssetAnalysisCommandDescriptor.Create(surfaceKind, commandId)).ToArray();
                _readState = readState;
                _setValue = setValue;
                _invoke = invoke;
            }

            public string CapabilityId { get; }

            public string SurfaceKind { get; }

            public WinForms.Form Form { get; }

            public IReadOnlyList<string> CommandIds { get; }

            public IReadOnlyList<AssetAnalysisCommandDescriptor> Commands { get; }

            /// <summary>
            /// Exact ordinal match on an id the caller has already trimmed; returns false with a
            /// null command when nothing matches.
            /// </summary>
            public bool TryGetCommand(string commandId, out AssetAnalysisCommandDescriptor command)
            {
                command = Commands.FirstOrDefault(candidate => string.Equals(candidate.Id, commandId, StringComparison.Ordinal))!;
                return command != null;
            }

            public IReadOnlyDictionary<string, object?> ReadState() => _readState();

            public Task SetValueAsync(string elementId, object? value) => _setValue(elementId, value);

            public Task InvokeAsync(string elementId) => _invoke(elementId);

            /// <summary>
            /// The synchronous command call is wrapped in a completed Task to fit the async
            /// delegate shape.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmInspectionOptions form)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "save", "close", "cancel" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    commandId =>
                    {
                        form.InvokeSemanticCommand(commandId);
                        return Task.CompletedTask;
                    });
            }

            /// <summary>
            /// After the import command, the parent form's apply callback runs only if the dialog's
            /// m_bImport flag is set; a null callback is skipped.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmImportSurveyData form, Action<AssetModule.frmImportSurveyData>? applyImport = null)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "save", "autoMapInspections", "autoMapConditions", "import", "close", "cancel" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    async commandId =>
                    {
                        await form.InvokeSemanticCommandAsync(commandId);
                        if (string.Equals(commandId, "import", StringComparison.Ordinal) && form.m_bImport)
                        {
                            applyImport?.Invoke(form);
                        }
                    });
            }

            /// <summary>
            /// Same wiring as the pipe survey import, but without a save command.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmManholeImportSurveyData form, Action<AssetModule.frmManholeImportSurveyData>? applyImport = null)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "autoMapInspections", "autoMapConditions", "import", "close", "cancel" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    async commandId =>
                    {
                        await form.InvokeSemanticCommandAsync(commandId);
                        if (string.Equals(commandId, "import", StringComparison.Ordinal) && form.m_bImport)
                        {
                            applyImport?.Invoke(form);
                        }
                    });
            }

            /// <summary>
            /// The pipe inspection surface also offers drawDefects, which the manhole surface does
            /// not; the form's own async semantic methods are bound directly.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmPipeInspection form)
            {
                var commands = new[] { "import", "openSurveyDataImport", "exportCsv", "validate", "save", "drawDefects", "close", "cancel" };
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    commands,
                    form.ReadPacpMdbSemanticState,
                    form.SetPacpMdbSemanticValueAsync,
                    form.InvokePacpMdbSemanticCommandAsync);
            }

            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmManholeInspection form)
            {
                var commands = new[] { "import", "openSurveyDataImport", "exportCsv", "validate", "save", "close", "cancel" };
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    commands,
                    form.ReadPacpMdbSemanticState,
                    form.SetPacpMdbSemanticValueAsync,
                    form.InvokePacpMdbSemanticCommandAsync);
            }

            /// <summary>
            /// Definition dialogs invoke commands synchronously, wrapped as a completed Task.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmCreateAssetCOFLOF form)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "save", "close", "cancel", "run" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    commandId =>
                    {
                        form.InvokeSemanticCommand(commandId);
                        return Task.CompletedTask;
                    });
            }

            /// <summary>
            /// Only a save that leaves m_bOK set writes m_pClassifyInfo to the database, with isCof
            /// choosing COF or LOF storage; other commands persist nothing here.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmClassify form, bool isCof)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "save", "close", "cancel", "add", "delete", "copy", "reclassify" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    async commandId =>
                    {
                        await form.InvokeSemanticCommandAsync(commandId);
                        if (string.Equals(commandId, "save", StringComparison.Ordinal) && form.m_bOK)
                        {
                            CyneTra.Application.AssetService.GetInstance().SaveLOFCOFInfoToDB(isCof, form.m_pClassifyInfo);
                        }
                    });
            }

            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmCreateAssetRisk form)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "save", "close", "cancel", "run" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    commandId =>
                    {
                        form.InvokeSemanticCommand(commandId);
                        return Task.CompletedTask;
                    });
            }

            /// <summary>
            /// State is built from the report form's title and counts plus the requested datasetId;
            /// every set throws InvalidOperationException, and close is the only command.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.Report.frmAssetDetailReport form, string datasetId)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "close" },
                    () => new Dictionary<string, object?>
                    {
                        ["title"] = form.Text,
                        ["datasetId"] = datasetId,
                        ["totalCount"] = form.m_nTotalCount,
                        ["selectedCount"] = form.m_nSelectCount,
                    },
                    (elementId, _) => throw new InvalidOperationException($"Result report element '{elementId}' is read-only."),
                    commandId =>
                    {
                        // Unreachable through InvokeElement, which accepts only listed ids, but
                        // still rejects direct calls with any other command id.
                        if (!string.Equals(commandId, "close", StringComparison.Ordinal))
                        {
                            throw new InvalidOperationException($"Unknown result report command '{commandId}'.");
                        }

                        form.Close();
                        return Task.CompletedTask;
                    });
            }

            /// <summary>
            /// RUL definition commands include report and assetGroups; GetDisabledReason adds the
            /// result-count and unsaved-changes rules for this surface kind.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmRemainUsefulLife form)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "run", "report", "assetGroups", "save", "close", "cancel" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    form.InvokeSemanticCommandAsync);
            }

            /// <summary>
            /// load and clear are in the mutating list, so a read-only asset-group dialog blocks
            /// them.
            /// </summary>
            public static AssetAnalysisDialogSession Create(string capabilityId, string surfaceKind, AssetModule.frmRULAssetGroup form)
            {
                return new AssetAnalysisDialogSession(
                    capabilityId,
                    surfaceKind,
                    form,
                    new[] { "load", "clear", "close", "cancel" },
                    form.ReadSemanticState,
                    form.SetSemanticValueAsync,
                    form.InvokeSemanticCommandAsync);
            }
        }
    }
}
