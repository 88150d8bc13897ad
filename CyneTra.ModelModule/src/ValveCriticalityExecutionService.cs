/*
 * Runs a valve criticality analysis: it finds, for each pipe, the "pound" of pipes left shut off
 * when that pipe breaks and the surrounding closable valves are closed. RunAsync copies the
 * settings, gets a model (built from GIS or taken from the shared model service), splits its
 * pipes, and passes the split model to CalculatePounds. For model-based runs with pounds, it then
 * exports an EPANET input file and runs a simulation to fill in customer and low-pressure results.
 * Every stage checks both the cancellation token and the optional callback. IsIsolationSuccessful
 * then judges a result against the pipe IDs that RunAsync reports as evaluated.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.ModelModule;

public static class ValveCriticalityExecutionService
{
    /// <summary>
    /// Succeeds only if at least one non-empty pound is a proper subset of the network. With
    /// network {A,B,C}, a pound {A,B} passes; a pound {A,B,C} fails because it isolates everything;
    /// a pound holding a pipe outside the network fails too. An empty network or null PoundInfos
    /// returns false.
    /// </summary>
    public static bool IsIsolationSuccessful(ValveCriticalityInfo result, IEnumerable<string>? evaluatedPipeIds = null)
    {
        // Falls back to the active pipes of the result's own model when the caller passes no
        // evaluated IDs; if both are missing, the set is empty and the check fails.
        IEnumerable<string> pipeIds = evaluatedPipeIds
            ?? result.ModelInfo?.Pipes?.Where(pipe => pipe.Active).Select(pipe => pipe.AssetId)
            ?? Enumerable.Empty<string>();
        HashSet<string> network = new(pipeIds, StringComparer.Ordinal);
        return network.Count > 0
            && result.PoundInfos != null
            && result.PoundInfos.Any(pound =>
                pound.PipeIDs != null && pound.PipeIDs.Count > 0 &&
                pound.PipeIDs.IsProperSubsetOf(network));
    }

    public static async Task<(ValveCriticalityInfo Result, IReadOnlyList<string> EvaluatedPipeIds)> RunAsync(
        AssetRegInfo registration, OptionBreakConsequence consequence,
        CancellationToken cancellationToken = default, bool headless = true,
        bool requestScoped = false, Action? checkCancellation = null,
        Action<int, int, string>? reportProgress = null)
    {
        if (registration is null) throw new ArgumentNullException(nameof(registration));
        if (consequence is null) throw new ArgumentNullException(nameof(consequence));
        // A JSON round trip gives a separate copy of the settings, so later reads and edits in
        // this run never touch the caller's registration object.
        AssetRegInfo request = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetRegInfo>(
            Newtonsoft.Json.JsonConvert.SerializeObject(registration)) ??
            throw new InvalidOperationException("Could not copy Valve Criticality settings.");
        OptionBreakConsequence? effectiveConsequence = Newtonsoft.Json.JsonConvert.DeserializeObject<OptionBreakConsequence>(
            Newtonsoft.Json.JsonConvert.SerializeObject(consequence));
        CheckCancellation(cancellationToken, checkCancellation);

        // A GIS run builds a new model that respects the pipe-selection flag; any other run reuses
        // the model already loaded in the model service.
        WaterModelInfo? model = request.IsolationBasedOn == IsolationBased.GIS
            ? await new ModelBuilder().CreateWaterModelAsync(request.IsolationApplyPipeSelection, request, cancellationToken, checkCancellation)
            : ModelService.GetInstance().ModelInfo;
        CheckCancellation(cancellationToken, checkCancellation);
        if (model?.Pipes == null || model.Pipes.Count == 0)
            throw new InvalidOperationException(request.IsolationBasedOn == IsolationBased.GIS
                ? "Could not build GIS connectivity." : "The digital twin is empty.");

        // In closable-pipe mode the named selection must exist and hold IDs, or the run stops
        // here; in other modes the set stays null and the plain split path is chosen below.
        HashSet<string>? closableSelection = request.IsolationMethod == ValveIsolationMethod.ClosablePipe
            ? ReadSelection(request.IsolationClosablePipes) : null;
        if (request.IsolationMethod == ValveIsolationMethod.ClosablePipe && (closableSelection == null || closableSelection.Count == 0))
            throw new InvalidOperationException("Closable pipe selection set is empty.");
        // Both dictionaries start empty and are handed to the split call; CalculatePounds later
        // reads valve sizes from valveDict, and the customer steps read categoryCustomerDict.
        Dictionary<string, double> valveDict = new();
        Dictionary<string, Dictionary<string, CustomerCount>> categoryCustomerDict = new();
        WaterModelInfo? splitModel = closableSelection == null
            ? await IsolationUtl.GetPipeSplitModel(null, null, model, request.IsolationApplyPipeSelection, valveDict, categoryCustomerDict, null, request, cancellationToken, checkCancellation, reportProgress, headless)
            : await IsolationUtl.GetPipeSplitModelByClosablePipes(null, null, model, request.IsolationApplyPipeSelection, closableSelection, valveDict, categoryCustomerDict, request, cancellationToken, checkCancellation, reportProgress, headless);
        CheckCancellation(cancellationToken, checkCancellation);
        if (splitModel == null) throw new InvalidOperationException("Could not split the pipes.");

        HashSet<string>? selectedPipes = null;
        if (request.IsolationApplyPipeSelection)
        {
            // Each selected ID is widened with its "_PART2" and "_PART3" forms, so pipe pieces
            // with those suffixed IDs in the split model still count as selected.
            List<string>? selectedSplitPipes = await ModelWrapper.GetSelectionIDListAsync(5);
            if (selectedSplitPipes != null && selectedSplitPipes.Count > 0)
                selectedPipes = new(selectedSplitPipes.SelectMany(id => new[] { id, id + "_PART2", id + "_PART3" }));
        }
        // These IDs are returned next to the result so that IsIsolationSuccessful can compare
        // pounds against exactly the pipes this run considered.
        string[] evaluatedPipeIds = splitModel.Pipes.Where(pipe =>
            pipe.Active && (selectedPipes == null || selectedPipes.Contains(pipe.AssetId)))
            .Select(pipe => pipe.AssetId).ToArray();
        // Passes requestScoped through. When it is false, CalculatePounds throws instead of
        // returning an empty result if there are no closable valves or no model-based pounds.
        ValveCriticalityInfo result = CalculatePounds(
            request, effectiveConsequence, splitModel, selectedPipes, closableSelection, valveDict,
            ReadSelection(request.IsolationTransmSel), ReadSelection(request.IsolationTargetSel),
            cancellationToken, checkCancellation, reportProgress, requestScoped);
        // The hydraulic simulation runs only for model-based isolation with at least one pound;
        // otherwise only the categorized customer counts are computed.
        if (request.IsolationBasedOn == IsolationBased.Model && result.PoundInfos.Count > 0)
        {
            // Elevation data is collected only when there are categorized customers to check for
            // low pressure; otherwise null is passed to the simulation.
            Dictionary<string, List<string>>? pipeElevations = categoryCustomerDict.Count > 0 ? new Dictionary<string, List<string>>() : null;
            string? temp = null;
            try
            {
                // The assignment inside the ternary records the temporary folder in temp, so the
                // finally block deletes only folders made for request-scoped runs and never the
                // shared data path.
                string valveCriticalityDataPath = requestScoped
                    ? temp = Path.Combine(Path.GetTempPath(), "AquaTwin-ValveCriticality-" + Guid.NewGuid().ToString("N"))
                    : AssetService.GetInstance().GetValveCriticalityDataPath(true);
                Directory.CreateDirectory(valveCriticalityDataPath);
                string inpFile = Path.Combine(valveCriticalityDataPath, "Base.inp");
                splitModel.ExportEPANETInpFile(inpFile, null, null, null, -1);
                if (!File.Exists(inpFile)) throw new InvalidOperationException("Could not export the Valve Criticality model.");
                CheckCancellation(cancellationToken, checkCancellation);
                string errorMessage = string.Empty;
                // errorMessage is filled by reference and becomes the detail of the
                // "simulationFailed" exception when the run reports failure.
                if (!ModelService.GetInstance().RunValveCriticality(inpFile, result, pipeElevations, ref errorMessage,
                    string.Empty, headless, cancellationToken, checkCancellation, reportProgress))
                    throw new ValveCriticalityExecutionException("simulationFailed", errorMessage);
                CheckCancellation(cancellationToken, checkCancellation);
                // Low-pressure counts come after the simulation, which has had the chance to fill
                // pipeElevations.
                result.CalculateCategorizedCustomers(categoryCustomerDict);
                result.CalculateLowPressureCustomers(categoryCustomerDict, pipeElevations);
            }
            finally
            {
                if (temp != null && Directory.Exists(temp)) Directory.Delete(temp, true);
            }
        }
        else result.CalculateCategorizedCustomers(categoryCustomerDict);
        CheckCancellation(cancellationToken, checkCancellation);
        return (result, evaluatedPipeIds);
    }

    /// <summary>
    /// The token is checked first, then the caller's callback, so either one can abort the work by
    /// throwing.
    /// </summary>
    private static void CheckCancellation(CancellationToken token, Action? checkCancellation)
    {
        token.ThrowIfCancellationRequested();
        checkCancellation?.Invoke();
    }

    /// <summary>
    /// A null or empty name means "no selection" and yields null, which callers treat as "no
    /// filter" rather than "empty filter".
    /// </summary>
    private static HashSet<string>? ReadSelection(string? name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        return AssetService.GetInstance().GetSelectionInfo(name)?.GetAssetIDs(5);
    }

    /// <summary>
    /// Used when there is nothing to evaluate, so callers always get non-null collections.
    /// </summary>
    private static ValveCriticalityInfo EmptyResult(WaterModelInfo model, OptionBreakConsequence consequence) => new()
    { ModelInfo = model, BreakConsequenceOption = consequence, PoundInfos = new(), ValvePoundInfos = new(), PipePoundInfos = new() };

    /// <summary>
    /// Pipes missing from the dictionary add nothing; a pound {P1,P2} whose descriptions read "4"
    /// and "7" gives 11.
    /// </summary>
    private static int GetPondedAffectedCustomers(HashSet<string> pPipeSet,
        Dictionary<string, Pipe> pPipeDict, CancellationToken cancellationToken, Action? checkCancellation)
    {
        if (pPipeSet == null) return 0;
        int customerCount = 0;
        foreach (string pipeId in pPipeSet)
        {
            CheckCancellation(cancellationToken, checkCancellation);
            if (!pPipeDict.ContainsKey(pipeId)) continue;
            customerCount += GetPipeAffectedCustomers(pPipeDict[pipeId]);
        }
        return customerCount;
    }

    /// <summary>
    /// The sum is rounded to one decimal: lengths 12.34 and 5.08 give 17.42, returned as 17.4.
    /// </summary>
    private static double GetPondedPipeLength(HashSet<string> pPipeSet,
        Dictionary<string, Pipe> pPipeDict, CancellationToken cancellationToken, Action? checkCancellation)
    {
        if (pPipeSet == null) return 0.0;
        double length = 0.0;
        foreach (string pipeId in pPipeSet)
        {
            CheckCancellation(cancellationToken, checkCancellation);
            if (!pPipeDict.ContainsKey(pipeId)) continue;
            length += pPipeDict[pipeId].Length;
        }
        return Math.Round(length, 1);
    }

    /// <summary>
    /// The customer count is read from the pipe's Description text; a null pipe or empty
    /// description counts as zero.
    /// </summary>
    private static int GetPipeAffectedCustomers(Pipe pPipe)
    {
        if (pPipe == null) return 0;
        if (string.IsNullOrEmpty(pPipe.Description)) return 0;
        return StringHandling.Str2Int(pPipe.Description);
    }

    /// <summary>
    /// Both counters are reset before any early return, so callers never see stale values. A valve
    /// is small when its size is at or below the cutoff: with a cutoff of 300, a 300 valve is small
    /// and a 305 valve is large. Valves absent from the size dictionary count in neither group.
    /// </summary>
    private static void CategorizeValves(HashSet<string> pValveSet, Dictionary<string, double> pValveDict,
        double rSizeCutoff, ref int nSmallValves, ref int nLargeValve, CancellationToken cancellationToken, Action? checkCancellation)
    {
        nSmallValves = 0;
        nLargeValve = 0;
        if (pValveSet == null || pValveDict == null || pValveDict.Count < 1) return;

        foreach (string valveId in pValveSet)
        {
            CheckCancellation(cancellationToken, checkCancellation);
            if (!pValveDict.ContainsKey(valveId)) continue;
            if (pValveDict[valveId] <= rSizeCutoff)
                nSmallValves++;
            else
                nLargeValve++;
        }
    }

    /// <summary>
    /// Walks every pipe and treats it as broken. The pipe set and the closed valves found for it
    /// form one pound, with numbered IDs, customer and length totals, and demand pipes. Each pond
    /// pipe is then mapped to its pound, and each closed valve to all pounds it helps close.
    /// </summary>
    public static ValveCriticalityInfo CalculatePounds(AssetRegInfo pRegInfo, OptionBreakConsequence consequence,
        WaterModelInfo pModelInfo, HashSet<string> pSelectedPipeSet = null,
        HashSet<string> pValvePipeSet = null, Dictionary<string, double> pValveDict = null,
        HashSet<string>? pTransmissionPipes = null, HashSet<string>? pTargetPipes = null,
        CancellationToken cancellationToken = default, Action? checkCancellation = null,
        Action<int, int, string>? reportProgress = null, bool requestScoped = true)
    {
        ArgumentNullException.ThrowIfNull(pRegInfo);
        ArgumentNullException.ThrowIfNull(pModelInfo);
        CheckCancellation(cancellationToken, checkCancellation);
        // With no pipes there is nothing to evaluate; an empty result comes back whatever the
        // requestScoped setting.
        if (pModelInfo.Pipes == null) return EmptyResult(pModelInfo, consequence);

        int nPipeCount = pModelInfo.Pipes.Count;
        if (nPipeCount < 1) return EmptyResult(pModelInfo, consequence);

        Dictionary<string, string> closableValveNodeDict = IsolationUtl.GetClosableValveNodeDict(pModelInfo);
        // Without closable valves no pound can form; scoped requests get an empty result, and
        // others get an error.
        if (closableValveNodeDict == null || closableValveNodeDict.Count < 1)
        {
            if (!requestScoped) throw new InvalidOperationException("No valve criticality has been calculated.");
            return EmptyResult(pModelInfo, consequence);
        }

        // The graph and the three lookups are built once and shared by every pipe iteration below.
        Map? map = Map.BuildModelMap(pModelInfo);
        if (map == null) throw new InvalidOperationException("Could not build the Valve Criticality graph.");
        Dictionary<string, Node> nodeDict = map.GetNodeDictionary();
        Dictionary<string, Pipe> pipeDict = pModelInfo.GetPipeDictionary(false);
        Dictionary<string, Junction> juncDict = pModelInfo.GetJunctionDictionary();

        ValveCriticalityInfo valveCrit = new ValveCriticalityInfo();
        valveCrit.PoundInfos = new List<PoundInfo>();
        valveCrit.ValvePoundInfos = new Dictionary<string, ValvePoundInfo>();
        valveCrit.PipePoundInfos = new Dictionary<string, PipePoundInfo>();
        valveCrit.BreakConsequenceOption = consequence;
        int nPoundCount = 0;
        int nProgressValue = 0;

        reportProgress?.Invoke(0, nPipeCount, "Obtaining valve criticality information...");

        foreach (Pipe pipe in pModelInfo.Pipes)
        {
            CheckCancellation(cancellationToken, checkCancellation);
            // Progress is reported before any skip, so the counter reaches nPipeCount even when
            // many pipes are filtered out.
            reportProgress?.Invoke(++nProgressValue, nPipeCount, "Obtaining valve criticality information...");

            if (!pipe.Active) continue;
            string pipeID = StringHandling.DBObj2Str(pipe.AssetId);

            if (string.IsNullOrWhiteSpace(pipeID)) continue;
            // Filters apply in order: inactive, blank ID, outside the selection, outside the
            // target set, already in an earlier pound, or a valve pipe.
            if (pSelectedPipeSet != null && !pSelectedPipeSet.Contains(pipeID)) continue;

            if (pTargetPipes != null)
            {
                if (!pTargetPipes.Contains(pipeID)) continue;
            }

            // A pipe already placed in an earlier pound is not isolated again; each pipe keeps the
            // first pound it was found in.
            if (valveCrit.PipePoundInfos.ContainsKey(pipeID)) continue;
            if (pValvePipeSet != null && pValvePipeSet.Contains(pipeID)) continue; // Valve pipes are not evaluated alone

            HashSet<string> brokenPipeClosedValveIdSet = new HashSet<string>();
            // The call fills brokenPipeClosedValveIdSet as a side effect; the returned set is
            // taken as the pond pipes.
            HashSet<string> pondedPipeIdSet = IsolationUtl.IsolateBrokenPipeWithoughtSource(pipe, pTransmissionPipes, map,
                nodeDict, brokenPipeClosedValveIdSet, closableValveNodeDict, "", pSelectedPipeSet, cancellationToken, checkCancellation);
            if (pondedPipeIdSet == null || pondedPipeIdSet.Count < 1) continue;
            // A pound is recorded only when at least one valve had to close, so pound IDs run "1",
            // "2", ... with no gaps.
            if (brokenPipeClosedValveIdSet.Count > 0)
            {
                //alookup each unique valve shut off
                //connected customers
                nPoundCount++;
                //calcualte the total number of affected customers
                int nCustomerCount = GetPondedAffectedCustomers(pondedPipeIdSet, pipeDict, cancellationToken, checkCancellation);
                //cal total affected length
                double pipeLength = GetPondedPipeLength(pondedPipeIdSet, pipeDict, cancellationToken, checkCancellation);

                //poundInfos
                PoundInfo poundInfo = new PoundInfo();
                // Both counts stay zero unless a valve size field is configured.
                int smallValveCnt = 0;
                int largeValveCnt = 0;

                poundInfo.PoundID = nPoundCount.ToString();
                // The pound keeps the same set objects; pipes added to PipeIDs further down also
                // show up through pondedPipeIdSet.
                poundInfo.ValveIDs = brokenPipeClosedValveIdSet;
                if (!string.IsNullOrEmpty(pRegInfo.IsolationValveSizeFld))
                    CategorizeValves(brokenPipeClosedValveIdSet, pValveDict, pRegInfo.IsolationValveSizeCutoff, ref smallValveCnt, ref largeValveCnt, cancellationToken, checkCancellation);
                poundInfo.SmallValves = smallValveCnt;
                poundInfo.LargeValves = largeValveCnt;
                poundInfo.PipeIDs = pondedPipeIdSet;
                poundInfo.CustomerCount = nCustomerCount;
                poundInfo.PipeLength = pipeLength;

                valveCrit.PoundInfos.Add(poundInfo);

                //each pond pipe checking
                foreach (string tmpPipeID in pondedPipeIdSet)
                {
                    CheckCancellation(cancellationToken, checkCancellation);
                    if (string.IsNullOrEmpty(tmpPipeID)) continue;
                    if (!pipeDict.ContainsKey(tmpPipeID)) continue;
                    if (valveCrit.PipePoundInfos.ContainsKey(tmpPipeID)) continue;
                    Pipe tmpPipe = pipeDict[tmpPipeID];
                    if (tmpPipe == null) continue;

                    // Only pipes with no pound yet get an entry here, so a pipe shared by two
                    // pounds keeps the earlier pound ID.
                    valveCrit.PipePoundInfos[tmpPipeID] = new PipePoundInfo();
                    valveCrit.PipePoundInfos[tmpPipeID].AssetID = tmpPipeID;
                    valveCrit.PipePoundInfos[tmpPipeID].PoundID = poundInfo.PoundID;
                    valveCrit.PipePoundInfos[tmpPipeID].ConnectedCustomers = GetPipeAffectedCustomers(tmpPipe); ;
                }
                //demand pipes
                foreach (string tmpValveID in brokenPipeClosedValveIdSet)
                {
                    CheckCancellation(cancellationToken, checkCancellation);
                    if (string.IsNullOrEmpty(tmpValveID)) continue;
                    if (!closableValveNodeDict.ContainsKey(tmpValveID)) continue;
                    string closableValveNodeID = closableValveNodeDict[tmpValveID];
                    if (string.IsNullOrEmpty(closableValveNodeID)) continue;
                    // For a closed valve whose node is a junction with demand, each pipe joined to
                    // that node but not in the pound is recorded as a demand pipe, once only.
                    if (juncDict.ContainsKey(closableValveNodeID))
                    {
                        if (juncDict[closableValveNodeID].HasDemand())
                        {
                            if (nodeDict.ContainsKey(closableValveNodeID))
                            {
                                Node tmpNode = nodeDict[closableValveNodeID];
                                if (tmpNode != null && tmpNode.Connections != null)
                                {
                                    foreach (Edge tmpEdge in tmpNode.Connections)
                                    {
                                        CheckCancellation(cancellationToken, checkCancellation);
                                        if (poundInfo.PipeIDs != null && poundInfo.PipeIDs.Contains(tmpEdge.Name)) continue;

                                        if (poundInfo.DemandPipes == null) poundInfo.DemandPipes = new HashSet<string>();
                                        if (poundInfo.DemandPipes.Contains(tmpEdge.Name)) continue;
                                        poundInfo.DemandPipes.Add(tmpEdge.Name);
                                    }
                                }
                            }

                        }
                    }
                    // The "ATVALVE_" prefix is removed before keying valve entries, so a valve
                    // gets its totals under the ID without the prefix.
                    closableValveNodeID = closableValveNodeID.Replace("ATVALVE_", "");
                    //valve poundInfos
                    if (!valveCrit.ValvePoundInfos.ContainsKey(closableValveNodeID))
                    {
                        valveCrit.ValvePoundInfos[closableValveNodeID] = new ValvePoundInfo();
                        valveCrit.ValvePoundInfos[closableValveNodeID].AssetID = closableValveNodeID;
                    }
                    // A valve closed by several pounds gathers all their IDs and adds up their
                    // pipe counts, lengths and customers; the length is re-rounded to one decimal
                    // after each addition.
                    if (valveCrit.ValvePoundInfos[closableValveNodeID].PoundIDs == null) valveCrit.ValvePoundInfos[closableValveNodeID].PoundIDs = new List<string>();
                    valveCrit.ValvePoundInfos[closableValveNodeID].PoundIDs.Add(poundInfo.PoundID);
                    valveCrit.ValvePoundInfos[closableValveNodeID].PipeCount = valveCrit.ValvePoundInfos[closableValveNodeID].PipeCount + poundInfo.PipeCount;
                    valveCrit.ValvePoundInfos[closableValveNodeID].PipeLength = valveCrit.ValvePoundInfos[closableValveNodeID].PipeLength + poundInfo.PipeLength;
                    valveCrit.ValvePoundInfos[closableValveNodeID].PipeLength = Math.Round(valveCrit.ValvePoundInfos[closableValveNodeID].PipeLength, 1);
                    valveCrit.ValvePoundInfos[closableValveNodeID].CustomerCount = valveCrit.ValvePoundInfos[closableValveNodeID].CustomerCount + poundInfo.CustomerCount;

                } //foreach (string tmpValveID in brokenPipeClosedValveIdSet)

                //for valve criticality, pound id is attached for pipes. In addition to that, we also consider the pipes of closed valves, which are considered part of pound
                if (pValvePipeSet != null && poundInfo.PipeIDs != null)// if the pipe is closed valve, handle the connected pipes together. This is not for consequence of fail
                {
                    // Only in closable-pipe mode is the valve node ID also looked up as a pipe,
                    // and that pipe is folded into the pound, adding its customers and length.
                    foreach (string tmpValveID in brokenPipeClosedValveIdSet)
                    {
                        CheckCancellation(cancellationToken, checkCancellation);
                        if (string.IsNullOrEmpty(tmpValveID)) continue;
                        if (!closableValveNodeDict.ContainsKey(tmpValveID)) continue;
                        string closableValveNodeID = closableValveNodeDict[tmpValveID];

                        if (string.IsNullOrEmpty(closableValveNodeID)) continue;
                        if (!pipeDict.ContainsKey(closableValveNodeID)) continue; //why pipe,because the valve node is recogonized as valve too.  
                        if (poundInfo.PipeIDs.Contains(closableValveNodeID)) continue;
                        Pipe pipe1 = pipeDict[closableValveNodeID];
                        if (pipe1 == null) continue;
                        int nCustomerCount1 = 0;
                        // A valve pipe that already belongs to a pound gets this pound's ID
                        // appended after a comma, for example "3,7", and its stored customer count
                        // is reused rather than recomputed.
                        if (valveCrit.PipePoundInfos.ContainsKey(closableValveNodeID))// if the pipe has known the closed valve, it means the pipe is contained in the other pound which generrates this known closed valve
                        {
                            valveCrit.PipePoundInfos[closableValveNodeID].PoundID += "," + poundInfo.PoundID;
                            nCustomerCount1 = valveCrit.PipePoundInfos[closableValveNodeID].ConnectedCustomers;
                        }
                        else  //group the pipe of close valve
                        {
                            valveCrit.PipePoundInfos[closableValveNodeID] = new PipePoundInfo();
                            valveCrit.PipePoundInfos[closableValveNodeID].AssetID = closableValveNodeID;
                            valveCrit.PipePoundInfos[closableValveNodeID].PoundID = poundInfo.PoundID;
                            nCustomerCount1 = GetPipeAffectedCustomers(pipe1);
                            valveCrit.PipePoundInfos[closableValveNodeID].ConnectedCustomers = nCustomerCount1;
                        }
                        poundInfo.CustomerCount += nCustomerCount1;
                        poundInfo.PipeLength = poundInfo.PipeLength + pipe1.Length;
                        poundInfo.PipeIDs.Add(closableValveNodeID);
                    }
                }


                //End  for valve criticality, pound id is attached for pipes. In addition to that, we also consider the pipes of closed valves, which are considered part of pound

            }
        }

        CheckCancellation(cancellationToken, checkCancellation);

        valveCrit.ModelInfo = pModelInfo;
        // Scoped requests accept an empty outcome; other model-based runs treat zero pounds as a
        // failure.
        if (!requestScoped)
        {
            if (pRegInfo.IsolationBasedOn == IsolationBased.Model && valveCrit.PoundInfos.Count == 0)
                throw new InvalidOperationException("Could not run Valve Criticality simulation. Pound information is empty.");
        }
        return valveCrit;
    }
}
