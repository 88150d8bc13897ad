/*
 * Handles selection, highlighting and cost details for defects and draft rehabs in the profile
 * pane, keeping the defect and draft-rehab lists, the 3D HoloView, the map highlight and the media
 * timeline in step. SelectDefect and SelectDraftRehab each clear the other list's selection, so
 * m_pSelectedDefect and m_pSelectedDraftRehab are not both set by these paths at once. The cost
 * button resolves the rehab's inspection, picks an R&R cost row and builds a readable equation,
 * using a manhole branch when m_bDrawJunction is set. Screen-space hit tests pick the nearest
 * rendered defect or draft rehab under the cursor, and a request counter lets a newer flash
 * animation stop an older one.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using HelixToolkit.Wpf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Point = System.Windows.Point;

namespace CyneTra.ArcGISProUI;

public partial class DocPaneProfileView : UserControl
{
    /// <summary>
    /// Moves the 3D highlight to one defect, or removes it when given null. Passing the
    /// already-selected defect skips the reset and only refreshes the inspection overlay, so
    /// repeated calls do not flicker the visuals.
    /// </summary>
    private void HighlightDefect(CondtionDescription description)
    {
        if (m_pSelectedDefect == description)
        {
            UpdateHighlightedInspectionOverlay();
            return;
        }

        // Every defect visual goes back to its normal look before a new one is highlighted. The
        // highlight and m_pSelectedDefect are set only for a defect that lies inside the pipe
        // tolerance and has a rendered visual state.
        ResetDefectVisualState();
        if (description is not null
            && IsDefectInsidePipeTolerance(description)
            && m_pDefectVisualStates.TryGetValue(description, out DefectVisualState state))
        {
            ApplyHighlightedDefectVisualState(state);
            BringDefectVisualToFront(state);
            if (state.LabelVisual is not null)
            {
                state.LabelVisual.Foreground = Brushes.DodgerBlue;
                // The label grows by at least 2 points or 20 percent, whichever is larger: size 10
                // gives max(12, 12) = 12, and size 20 gives max(22, 24) = 24.
                state.LabelVisual.FontSize = Math.Max(state.LabelFontSize + 2, state.LabelFontSize * 1.2);
            }

            m_pSelectedDefect = description;
        }

        UpdateHighlightedInspectionOverlay();
    }

    /// <summary>
    /// Replaces the cached brush for one score, refreshes the legend buttons, then repaints only
    /// the visuals whose Score matches. Visuals with other scores keep their current brushes.
    /// </summary>
    private void UpdateScoreBrush(int score, Color color)
    {
        m_pDefectScoreBrushes[score] = CreateFrozenBrush(color);
        UpdateDefectLegendButtons();
        foreach (DefectVisualState item in m_pDefectVisualStates.Values.Where((DefectVisualState item) => item.Score == score))
        {
            // Defects drawn as a continuous surface keep the fill on their main visual; only their
            // secondary and extra visuals take the new score brush.
            if (!HasContinuousSurfaceVisual(item))
            {
                ((MeshElement3D)item.Visual).Fill = m_pDefectScoreBrushes[score];
            }

            if (item.SecondaryVisual is not null)
            {
                ((MeshElement3D)item.SecondaryVisual).Fill = m_pDefectScoreBrushes[score];
            }

            if (item.ExtraVisuals is not null)
            {
                foreach (TubeVisual3D extraVisual in item.ExtraVisuals)
                {
                    ((MeshElement3D)extraVisual).Fill = m_pDefectScoreBrushes[score];
                }
            }
        }

        // The repaint above may have overwritten the selected defect's highlight with the plain
        // score brush, so the highlight and its label are reapplied.
        if (m_pSelectedDefect is not null && m_pDefectVisualStates.TryGetValue(m_pSelectedDefect, out DefectVisualState state))
        {
            ApplyHighlightedDefectVisualState(state);
            RefreshSelectedDefectLabel();
        }
    }

    /// <summary>
    /// Pipe HoloView sources and junction drawings need a full redraw that keeps the camera, after
    /// which the selected label is reapplied. In any other case a repaint of the viewport is
    /// enough.
    /// </summary>
    private void RedrawCurrentHoloViewAfterDefectColorChange()
    {
        if (HasPipeHoloSource() || m_bDrawJunction)
        {
            RedrawInspectionPreservingView();
            RefreshSelectedDefectLabel();
        }
        else
        {
            viewPort1?.InvalidateVisual();
        }
    }

    /// <summary>
    /// Returns the listed defect whose Distance is closest to the given distance, or null when even
    /// the closest one is farther away than the tolerance.
    /// </summary>
    private CondtionDescription FindClosestDefect(double distance, double tolerance = 5)
    {
        // Example: defects at 10.0 and 18.0 with distance 14.5 give gaps of 4.5 and 3.5, so 18.0
        // is chosen, and 3.5 <= 5 returns it. With distance 25 the closest gap is 7, so null is
        // returned. On equal gaps the stable orderby keeps list order, so the earlier item wins.
        CondtionDescription condtionDescription = (from CondtionDescription item in lstView.Items.OfType<CondtionDescription>()
                                                   orderby Math.Abs(item.Distance - distance)
                                                   select item).FirstOrDefault();
        if (condtionDescription is null)
        {
            return null;
        }

        return (Math.Abs(condtionDescription.Distance - distance) <= tolerance) ? condtionDescription : null;
    }

    /// <summary>
    /// Selecting null clears the pending timeline sync, the list selection, the 3D highlight, the
    /// distance label and the map highlight.
    /// </summary>
    private void SelectDefect(CondtionDescription defect, bool ensureVisible = true)
    {
        if (defect is null)
        {
            _pendingDefectTimelineSync = null;
            lstView.SelectedItem = null;
            HighlightDefect(null);
            UpdateSelectedDefectDistanceLabel(null);
            HighlightDefectFeatureOnMapAsync(null);
            return;
        }

        // Defects and draft rehab are independent lists, but they share the same
        // pipe map and HoloView surface.  Selecting a defect must clear any
        // draft-rehab selection from the opposite list so the displayed
        // highlight, labels, and record actions always refer to one current item.
        SelectDraftRehab(null, ensureVisible: false, flashMapFeature: false);

        if (ensureVisible)
        {
            lstView.ScrollIntoView(defect);
        }

        // When the defect is not yet the list's selected item, this only sets SelectedItem and
        // returns. The highlight, map, media and timeline steps below run only once the defect is
        // already the selected item.
        if (lstView.SelectedItem != defect)
        {
            lstView.SelectedItem = defect;
            return;
        }

        HighlightDefect(defect);
        UpdateSelectedDefectDistanceLabel(defect);
        HighlightDefectFeatureOnMapAsync(defect);

        // The media-update result tells the queued timeline sync whether the current media belongs
        // to this defect.
        bool hasMediaForCurrentDefect = UpdateInspectionAndMediaFromDefect(defect);
        QueueDefectTimelineSync(defect, hasMediaForCurrentDefect);
    }

    /// <summary>
    /// Makes one draft rehab current, or clears the current one when given null. The null path also
    /// disables the cost button and removes the map highlight.
    /// </summary>
    private void SelectDraftRehab(DraftRehabResult draftRehab, bool ensureVisible = true, bool flashMapFeature = false)
    {
        if (draftRehab is null)
        {
            lstDraftRehab.SelectedItem = null;
            m_pSelectedDraftRehab = null;
            ApplyDraftRehabSelection();
            UpdateDraftRehabCostCalculationButtonState();
            UpdateSelectedDraftRehabDistanceLabel(null);
            ClearHighlightedDraftRehabFeaturesOnMapAsync();
            return;
        }

        // Mirror the defect selection behavior: making a draft rehab active
        // clears defect selection/highlight state.  The defect timeline should
        // no longer drive media playback while a draft-rehab row is selected.
        _pendingDefectTimelineSync = null;
        lstView.SelectedItem = null;
        HighlightDefect(null);
        ClearHighlightedDefectFeaturesOnMapAsync();

        if (ensureVisible)
        {
            lstDraftRehab.ScrollIntoView(draftRehab);
        }

        // A newly set list selection ends the call here unless a map flash was requested. When a
        // flash is requested, the selection state below is applied right away.
        if (lstDraftRehab.SelectedItem != draftRehab)
        {
            lstDraftRehab.SelectedItem = draftRehab;

            if (!flashMapFeature)
            {
                return;
            }
        }

        m_pSelectedDraftRehab = draftRehab;
        ApplyDraftRehabSelection();
        UpdateDraftRehabCostCalculationButtonState();
        UpdateSelectedDraftRehabDistanceLabel(draftRehab);
        // The map feature is highlighted only when flashing is asked for and the display mode is
        // not ComposedModel. A null _holoViewOptions also counts as not ComposedModel.
        if (flashMapFeature && _holoViewOptions?.DraftRehabDisplayMode != HoloViewDraftRehabDisplayMode.ComposedModel)
        {
            HighlightDraftRehabFeatureOnMapAsync(draftRehab);
        }
    }

    /// <summary>
    /// The cost calculation needs a selected draft rehab, so the button is enabled only while
    /// m_pSelectedDraftRehab is set. The null check covers a button that is not present.
    /// </summary>
    private void UpdateDraftRehabCostCalculationButtonState()
    {
        if (btnDraftRehabCostCalculation is null)
        {
            return;
        }

        btnDraftRehabCostCalculation.IsEnabled = m_pSelectedDraftRehab is not null;
    }

    /// <summary>
    /// Opens the cost dialog modally. It is owned by the window hosting this control when one can
    /// be found.
    /// </summary>
    private void btnDraftRehabCostCalculation_Click(object sender, RoutedEventArgs e)
    {
        if (m_pSelectedDraftRehab is null)
        {
            return;
        }

        DraftRehabCostCalculationInfo draftRehabCostInfo = BuildDraftRehabCostCalculationInfo(m_pSelectedDraftRehab);
        DraftRehabCostCalculation dialog = new(draftRehabCostInfo);
        Window owner = Window.GetWindow(this);
        if (owner is not null)
        {
            dialog.Owner = owner;
        }

        dialog.ShowDialog();
    }

    /// <summary>
    /// Builds the cost breakdown for one pipe draft rehab, or defers to the manhole version when
    /// junctions are drawn. If the asset service or registry cannot be read, it falls back to
    /// cost-per-length with no cost rows.
    /// </summary>
    private DraftRehabCostCalculationInfo BuildDraftRehabCostCalculationInfo(DraftRehabResult pDraftRehab)
    {
        if (pDraftRehab is null)
        {
            return null;
        }

        if (m_bDrawJunction)
        {
            return BuildManholeDraftRehabCostCalculationInfo(pDraftRehab);
        }

        RehabCostOption nCostOption = RehabCostOption.CostPerLength;
        List<RehabCost> aCostRecs = null;
        try
        {
            AssetService cAssetService = AssetService.GetInstance();
            AssetRegInfo cAssetReg = cAssetService?.AssetRegInfo;
            if (cAssetReg is not null)
            {
                nCostOption = (RehabCostOption)cAssetReg.DefaultRehabCostMethod;
                aCostRecs = cAssetService.GetRehabCosts(cAssetReg.GetActiveAssetType());
            }
        }
        catch
        {
            // Keep the display usable even when asset metadata is unavailable.
        }

        Inspection pInspection = ResolveDraftRehabInspection(pDraftRehab);
        // Diameter falls back from inspection Width to Height, then to 8 when both are missing or
        // not positive.
        double rDiameter = pInspection?.Width ?? 0;
        if (rDiameter <= 0)
        {
            rDiameter = pInspection?.Height ?? 0;
        }

        if (rDiameter <= 0)
        {
            rDiameter = 8;
        }

        string sMaterial = pInspection?.Material;
        double rDepth = 0;
        // Depth is always 0 here, so the cost-row lookup and the cost use no depth.
        RehabCost pCostRec = CyneTra.AssetModule.AssetModule.GetRehabCostRec(pDraftRehab.DraftRehabMethod, sMaterial, rDiameter, rDepth, aCostRecs);
        // When the row has a positive Combine Distance outside ComposedModel mode, the cost is
        // computed per method only: material becomes empty and diameter 0. A CostPerArea option
        // then gets the "Cost / Each" label and equation because the diameter is 0.
        bool bUseMethodOnlyCost = _holoViewOptions?.DraftRehabDisplayMode != HoloViewDraftRehabDisplayMode.ComposedModel && (pCostRec?.CombineDistance ?? 0) > 0;
        string sCostMaterial = bUseMethodOnlyCost ? string.Empty : sMaterial;
        double rCostDiameter = bUseMethodOnlyCost ? 0 : rDiameter;
        double rCalculatedCost = CyneTra.AssetModule.AssetModule.GetRehabCost(pCostRec, sCostMaterial, rCostDiameter, pDraftRehab.Length, rDepth, nCostOption);
        // A blank InspectionIDs list is replaced by the single InspectionID when it is positive,
        // otherwise by an empty string.
        string sInspectionIDs = string.IsNullOrWhiteSpace(pDraftRehab.InspectionIDs)
            ? (pDraftRehab.InspectionID > 0 ? pDraftRehab.InspectionID.ToString(CultureInfo.InvariantCulture) : string.Empty)
            : pDraftRehab.InspectionIDs;
        string sSummary = pCostRec is null
            ? "No matching R&R cost row was found for this selected draft rehab."
            : $"Cost row '{pCostRec.Name}' was selected from the R&R table using method, material, diameter, and depth rules.";
        if (bUseMethodOnlyCost)
        {
            sSummary += " This merged row uses method-level cost because the R&R row has a Combine Distance.";
        }
        // The recorded material and diameter are the ones used for the cost, not the raw
        // inspection values, so the dialog matches the calculation.
        return new DraftRehabCostCalculationInfo
        {
            DraftRehab = pDraftRehab,
            CostRecord = pCostRec,
            InspectionIDs = sInspectionIDs,
            Material = sCostMaterial,
            Diameter = rCostDiameter,
            Depth = rDepth,
            CostOption = nCostOption,
            CostMethodLabel = GetRehabCostOptionLabel(nCostOption, rCostDiameter, pDraftRehab.Length),
            Equation = BuildDraftRehabCostEquation(pCostRec, nCostOption, rCostDiameter, pDraftRehab.Length, rDepth, rCalculatedCost, pDraftRehab.Cost),
            Summary = sSummary,
            CalculatedCost = rCalculatedCost
        };
    }

    /// <summary>
    /// Manhole version of the cost breakdown. It defaults to cost-each, reads cost rows for the
    /// manhole asset type, and takes material from the wall material.
    /// </summary>
    private DraftRehabCostCalculationInfo BuildManholeDraftRehabCostCalculationInfo(DraftRehabResult pDraftRehab)
    {
        RehabCostOption nCostOption = RehabCostOption.CostEach;
        List<RehabCost> aCostRecs = null;
        try
        {
            AssetService cAssetService = AssetService.GetInstance();
            AssetRegInfo cAssetReg = cAssetService?.AssetRegInfo;
            if (cAssetReg is not null)
            {
                nCostOption = (RehabCostOption)cAssetReg.DefaultRehabCostMethod;
                aCostRecs = cAssetService.GetRehabCosts((int)CyneTra.Core.Common.SewerAssetType.Manhole);
            }
        }
        catch
        {
        }

        // Diameter falls back from Cover_Size to Wall_Diam to Frame_Clear_Open_Diam, then to 8
        // when none is positive.
        ManholeInspection pInspection = ResolveDraftRehabManholeInspection(pDraftRehab);
        double rDiameter = pInspection?.Cover_Size ?? 0;
        if (rDiameter <= 0)
        {
            rDiameter = pInspection?.Wall_Diam ?? 0;
        }

        if (rDiameter <= 0)
        {
            rDiameter = pInspection?.Frame_Clear_Open_Diam ?? 0;
        }

        if (rDiameter <= 0)
        {
            rDiameter = 8;
        }

        string sMaterial = pInspection?.Wall_Material;
        double rDepth = 0;
        RehabCost pCostRec = CyneTra.AssetModule.AssetModule.GetRehabCostRec(pDraftRehab.DraftRehabMethod, sMaterial, rDiameter, rDepth, aCostRecs);
        bool bUseMethodOnlyCost = _holoViewOptions?.DraftRehabDisplayMode != HoloViewDraftRehabDisplayMode.ComposedModel && (pCostRec?.CombineDistance ?? 0) > 0;
        string sCostMaterial = bUseMethodOnlyCost ? string.Empty : sMaterial;
        double rCostDiameter = bUseMethodOnlyCost ? 0 : rDiameter;
        double rCalculatedCost = CyneTra.AssetModule.AssetModule.GetRehabCost(pCostRec, sCostMaterial, rCostDiameter, pDraftRehab.Length, rDepth, nCostOption);
        string sInspectionIDs = string.IsNullOrWhiteSpace(pDraftRehab.InspectionIDs)
            ? (pDraftRehab.InspectionID > 0 ? pDraftRehab.InspectionID.ToString(CultureInfo.InvariantCulture) : string.Empty)
            : pDraftRehab.InspectionIDs;
        string sSummary = pCostRec is null
            ? "No matching manhole R&R cost row was found for this selected draft rehab."
            : $"Manhole cost row '{pCostRec.Name}' was selected from the R&R table using method, material, diameter, and depth rules.";
        if (bUseMethodOnlyCost)
        {
            sSummary += " This merged row uses method-level cost because the R&R row has a Combine Distance.";
        }
        return new DraftRehabCostCalculationInfo
        {
            DraftRehab = pDraftRehab,
            CostRecord = pCostRec,
            InspectionIDs = sInspectionIDs,
            Material = sCostMaterial,
            Diameter = rCostDiameter,
            Depth = rDepth,
            CostOption = nCostOption,
            CostMethodLabel = GetRehabCostOptionLabel(nCostOption, rCostDiameter, pDraftRehab.Length),
            Equation = BuildDraftRehabCostEquation(pCostRec, nCostOption, rCostDiameter, pDraftRehab.Length, rDepth, rCalculatedCost, pDraftRehab.Cost),
            Summary = sSummary,
            CalculatedCost = rCalculatedCost
        };
    }

    /// <summary>
    /// Finds the pipe inspection for a draft rehab. It searches the current pipe's inspections by
    /// ID, then all pipe inspection data by ID, then matches by pipe ID in the same two sources.
    /// </summary>
    private Inspection ResolveDraftRehabInspection(DraftRehabResult pDraftRehab)
    {
        if (pDraftRehab is null)
        {
            return null;
        }

        // The single InspectionID goes first when it is not already listed. Example: InspectionIDs
        // "5,9" with InspectionID 3 gives 3, 5, 9, while InspectionID 9 leaves 5, 9 unchanged.
        List<long> aInspectionIDs = ParsePositiveLongCsv(pDraftRehab.InspectionIDs).ToList();
        if (pDraftRehab.InspectionID > 0 && !aInspectionIDs.Contains(pDraftRehab.InspectionID))
        {
            aInspectionIDs.Insert(0, pDraftRehab.InspectionID);
        }

        foreach (long nInspectionID in aInspectionIDs)
        {
            Inspection pDefectInspection = m_pCurrentPipeInspections?.FirstOrDefault((Inspection p) =>
                p != null && p.InspectionID == nInspectionID);
            if (pDefectInspection is not null)
            {
                return pDefectInspection;
            }
        }

        List<Inspection> aAllInspections = AssetService.GetInstance()?.GetPipeInspectionData();
        foreach (long nInspectionID in aInspectionIDs)
        {
            Inspection pInspection = aAllInspections?.FirstOrDefault((Inspection p) =>
                p != null && p.InspectionID == nInspectionID);
            if (pInspection is not null)
            {
                return pInspection;
            }
        }

        // Pipe ID matching ignores case. A blank AssetID falls back to the pipe currently shown.
        string sPipeID = string.IsNullOrWhiteSpace(pDraftRehab.AssetID) ? GetCurrentPipeId() : pDraftRehab.AssetID;
        return m_pCurrentPipeInspections?.FirstOrDefault((Inspection p) =>
            p != null && StringHandling.StrMatch(p.PipeID, sPipeID, StringComparison.OrdinalIgnoreCase))
            ?? aAllInspections?.FirstOrDefault((Inspection p) =>
                p != null && StringHandling.StrMatch(p.PipeID, sPipeID, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Manhole version of the inspection lookup. Its ID fallback matches either AssetId or
    /// Manhole_Number, ignoring case, first in the current manhole's inspections and then in all
    /// manhole data.
    /// </summary>
    private ManholeInspection ResolveDraftRehabManholeInspection(DraftRehabResult pDraftRehab)
    {
        if (pDraftRehab is null)
        {
            return null;
        }

        List<long> aInspectionIDs = ParsePositiveLongCsv(pDraftRehab.InspectionIDs).ToList();
        if (pDraftRehab.InspectionID > 0 && !aInspectionIDs.Contains(pDraftRehab.InspectionID))
        {
            aInspectionIDs.Insert(0, pDraftRehab.InspectionID);
        }

        foreach (long nInspectionID in aInspectionIDs)
        {
            ManholeInspection pDefectInspection = m_pCurrentManholeInspections?.FirstOrDefault((ManholeInspection p) =>
                p != null && p.InspectionID == nInspectionID);
            if (pDefectInspection is not null)
            {
                return pDefectInspection;
            }
        }

        List<ManholeInspection> aAllInspections = AssetService.GetInstance()?.GetManholeInspectionData();
        foreach (long nInspectionID in aInspectionIDs)
        {
            ManholeInspection pInspection = aAllInspections?.FirstOrDefault((ManholeInspection p) =>
                p != null && p.InspectionID == nInspectionID);
            if (pInspection is not null)
            {
                return pInspection;
            }
        }

        string sManholeID = string.IsNullOrWhiteSpace(pDraftRehab.AssetID) ? GetCurrentManholeId() : pDraftRehab.AssetID;
        return m_pCurrentManholeInspections?.FirstOrDefault((ManholeInspection p) =>
            p != null && (StringHandling.StrMatch(p.AssetId, sManholeID, StringComparison.OrdinalIgnoreCase) || StringHandling.StrMatch(p.Manhole_Number, sManholeID, StringComparison.OrdinalIgnoreCase)))
            ?? aAllInspections?.FirstOrDefault((ManholeInspection p) =>
                p != null && (StringHandling.StrMatch(p.AssetId, sManholeID, StringComparison.OrdinalIgnoreCase) || StringHandling.StrMatch(p.Manhole_Number, sManholeID, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Yields the positive whole numbers from a comma-separated string and skips blanks, negatives,
    /// zero and anything that does not parse. Example: "12, x, -3, 7" yields 12 and 7.
    /// </summary>
    private static IEnumerable<long> ParsePositiveLongCsv(string sValues)
    {
        if (string.IsNullOrWhiteSpace(sValues))
        {
            yield break;
        }

        string[] asValues = sValues.Split(',');
        foreach (string sValue in asValues)
        {
            if (long.TryParse(sValue.Trim(), out long nValue) && nValue > 0)
            {
                yield return nValue;
            }
        }
    }

    /// <summary>
    /// The label follows the same conditions as the equation builder. CostPerArea needs both a
    /// diameter and a length above zero, and CostPerLength needs a length above zero; anything else
    /// is labelled per each.
    /// </summary>
    private static string GetRehabCostOptionLabel(RehabCostOption nOption, double rDiameter, double rLength)
    {
        if (nOption is RehabCostOption.CostPerArea && rDiameter > 0 && rLength > 0)
        {
            return "Cost / (Diameter * Length)";
        }

        if (nOption is RehabCostOption.CostPerLength && rLength > 0)
        {
            return "Cost / Length";
        }

        return "Cost / Each";
    }

    /// <summary>
    /// Writes the chosen rate times its quantities, plus the setup, material and labor costs, and
    /// then the calculated total.
    /// </summary>
    private static string BuildDraftRehabCostEquation(RehabCost pCostRec, RehabCostOption nOption, double rDiameter, double rLength, double rDepth, double rCalculatedCost, double rStoredCost)
    {
        if (pCostRec is null)
        {
            return "No equation is available because no matching R&R cost row was found.";
        }

        double rSetupCost = pCostRec.SetupCost;
        double rMaterialCost = pCostRec.MaterialCost;
        double rLaborCost = pCostRec.LaborCost;
        string sCostPlus = $" + Setup ({FormatEquationNumber(rSetupCost)}) + Material ({FormatEquationNumber(rMaterialCost)}) + Labor ({FormatEquationNumber(rLaborCost)})";
        string sEquation;
        if (nOption == RehabCostOption.CostPerArea && rDiameter > 0 && rLength > 0)
        {
            sEquation = $"Cost = Cost / (Diameter * Length) ({FormatEquationNumber(pCostRec.CostPerSize)}) x Diameter ({FormatEquationNumber(rDiameter)}) x Length ({FormatEquationNumber(rLength)}){sCostPlus}";
        }
        else if (nOption == RehabCostOption.CostPerLength && rLength > 0)
        {
            sEquation = $"Cost = Cost / Length ({FormatEquationNumber(pCostRec.CostPerLength)}) x Length ({FormatEquationNumber(rLength)}){sCostPlus}";
        }
        else
        {
            sEquation = "Cost = Cost each (" + FormatEquationNumber(pCostRec.CostEach) + ")" + sCostPlus;
        }

        sEquation += " = " + FormatEquationNumber(rCalculatedCost);
        // The stored cost is shown only when it differs from the recalculated one by more than
        // 0.01, so rounding noise is hidden.
        if (Math.Abs(rCalculatedCost - rStoredCost) > 0.01)
        {
            sEquation += " (stored draft rehab cost: " + FormatEquationNumber(rStoredCost) + ")";
        }

        // Both callers pass a depth of 0, so this note is not added for them.
        if (rDepth > 0)
        {
            sEquation += " Depth used for row lookup: " + FormatEquationNumber(rDepth) + ".";
        }

        return sEquation;
    }

    /// <summary>
    /// Rounds to at most two decimals with invariant formatting: 12.345 gives "12.35", 3.0 gives
    /// "3", and 1234.5 gives "1234.5".
    /// </summary>
    private static string FormatEquationNumber(double rValue)
    {
        return rValue.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Flashes a rendered draft rehab white four times, 120 ms per phase, for about 960 ms in
    /// total, and leaves it in its selected material. Rehabs without a visual state are ignored.
    /// </summary>
    private async Task FlashDraftRehabOnHoloViewAsync(DraftRehabResult draftRehab)
    {
        if (draftRehab is null || !m_pDraftRehabVisualStates.TryGetValue(draftRehab, out DraftRehabVisualState state))
        {
            return;
        }

        // Each call takes a new request number. An older loop sees the change after any await and
        // stops, so overlapping flashes do not fight over the material.
        int flashRequest = ++_draftRehabFlashRequest;
        SelectDraftRehab(draftRehab, ensureVisible: true, flashMapFeature: false);

        Material flashMaterial = MaterialHelper.CreateMaterial(Color.FromArgb(230, 255, 255, 255));

        for (int i = 0; i < 4; i++)
        {
            // Also stops when the selection has moved to another draft rehab, so a deselected item
            // is not repainted.
            if (flashRequest != _draftRehabFlashRequest || m_pSelectedDraftRehab != draftRehab)
            {
                return;
            }

            SetModelVisualMaterial(state.Visual, flashMaterial);
            BringVisualToFront(state.Visual);
            await Task.Delay((i % 2 == 0) ? 120 : 120);

            if (flashRequest != _draftRehabFlashRequest || m_pSelectedDraftRehab != draftRehab)
            {
                return;
            }

            SetModelVisualMaterial(state.Visual, state.SelectedMaterial);
            BringVisualToFront(state.Visual);
            await Task.Delay((i % 2 == 0) ? 120 : 120);
        }

        // The final selected material is set only if this request is still current and the rehab
        // is still selected.
        if (flashRequest == _draftRehabFlashRequest && m_pSelectedDraftRehab == draftRehab)
        {
            SetModelVisualMaterial(state.Visual, state.SelectedMaterial);
            BringVisualToFront(state.Visual);
        }
    }

    /// <summary>
    /// Maps the defect's distance along the survey to the timeline slider in proportion. Example:
    /// distance 30 of a survey length of 120 with a slider maximum of 600000 gives 150000, clamped
    /// to the slider range.
    /// </summary>
    private void SyncDistanceToDefect(CondtionDescription defect)
    {
        if (defect is null)
        {
            return;
        }

        double surveyLength = GetDefectSurveyLength(defect);
        // A zero survey length or slider maximum would make the ratio meaningless, so nothing
        // moves.
        if (surveyLength <= 0 || timelineSlider.Maximum <= 0)
        {
            return;
        }

        double proportionalTime = defect.Distance * timelineSlider.Maximum / surveyLength;
        if (proportionalTime < 0)
        {
            proportionalTime = 0;
        }

        if (proportionalTime > timelineSlider.Maximum)
        {
            proportionalTime = timelineSlider.Maximum;
        }

        // The suppression flag is raised only around this assignment, which keeps the slider
        // change from issuing its own seek while this method queues one.
        _suppressTimelineSeek = true;
        timelineSlider.Value = proportionalTime;
        _suppressTimelineSeek = false;

        if (_mediaPlayer is not null && _mediaPlayer.Media is not null && _mediaPlayer.IsSeekable)
        {
            // The slider value is truncated and used directly as milliseconds for the seek, which
            // happens only when the loaded media allows seeking.
            long milliseconds = (long)proportionalTime;
            QueueMediaSeek(milliseconds);
        }

        // Defects outside the pipe tolerance get no distance label; only the pipe distance scale
        // position is refreshed.
        if (IsDefectInsidePipeTolerance(defect))
        {
            ShowDistanceLabel(proportionalTime);
        }
        else
        {
            SchedulePipeDistanceScalePositionUpdate();
        }
    }

    /// <summary>
    /// Shows the defect's picture. The no-image message appears when the defect has no image name
    /// or when the built path yields no image source.
    /// </summary>
    private void UpdateDefectImage(CondtionDescription defect)
    {
        if (defect is null || string.IsNullOrEmpty(defect.Image))
        {
            ddmImage.Source = null;
            NoImageMessage.Visibility = Visibility.Visible;
            return;
        }

        Uri imagePath = GetUri(defect.Image_Loc, defect.Image, false);
        ImageSource imageSource = GetImageSource(imagePath);

        if (imageSource is not null)
        {
            ddmImage.Source = imageSource;
            NoImageMessage.Visibility = Visibility.Collapsed;
        }
        else
        {
            ddmImage.Source = null;
            NoImageMessage.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Passing the current selection makes HighlightDefect take its early path, so this refreshes
    /// the inspection overlay without resetting any visual state.
    /// </summary>
    private void RefreshSelectedDefectLabel()
    {
        if (m_pSelectedDefect is not null)
        {
            HighlightDefect(m_pSelectedDefect);
        }
    }

    /// <summary>
    /// Returns the rendered defect nearest the mouse in screen pixels, or null when none is within
    /// its tolerance.
    /// </summary>
    private CondtionDescription FindClosestRenderedDefect(Point mousePoint, double pixelTolerance = 28)
    {
        CondtionDescription closestDescription = null;
        double closestDistance = double.MaxValue;
        foreach (KeyValuePair<CondtionDescription, DefectVisualState> pair in m_pDefectVisualStates)
        {
            Matrix3D transform = Visual3DHelper.GetViewportTransform(pair.Value.Visual);
            double candidateDistance = GetPathHitDistance(pair.Value, transform, mousePoint);
            double projectedRadius = GetProjectedDiameter(transform, pair.Value.SelectionPoint, pair.Value.Diameter);
            // The tolerance grows with the projected size. With the default 28 px, a projected
            // size of 60 gives max(28, max(18, 39)) = 39, while a size of 20 stays at 28.
            double candidateTolerance = Math.Max(pixelTolerance, Math.Max(18, projectedRadius * 0.65));
            if (pair.Value.LabelVisual is not null)
            {
                // Keep the visible defect label slightly easier to click than the small geometry marker.
                Point3D labelScreenPoint = transform.Transform(pair.Value.LabelPosition);
                double labelDistance = GetDistance(mousePoint, new Point(labelScreenPoint.X, labelScreenPoint.Y));
                candidateDistance = Math.Min(candidateDistance, labelDistance);
            }

            // A strict less-than keeps the earlier candidate on equal distances.
            if (candidateDistance <= candidateTolerance && candidateDistance < closestDistance)
            {
                closestDistance = candidateDistance;
                closestDescription = pair.Key;
            }
        }

        return closestDescription;
    }

    /// <summary>
    /// Returns the draft rehab nearest the mouse, measured against its projected mesh, its
    /// selection path and its label. It returns null when nothing lies within tolerance.
    /// </summary>
    private DraftRehabResult FindClosestRenderedDraftRehab(Point mousePoint, double pixelTolerance = 30)
    {
        // Crossing highlighted bays can stack multiple rehab visuals at the same
        // screen location.  Choose the nearest candidate instead of the first
        // dictionary hit so a click toggles/selects the geometry under the cursor.
        DraftRehabResult closestDraftRehab = null;
        double closestDistance = double.MaxValue;
        foreach (KeyValuePair<DraftRehabResult, DraftRehabVisualState> pair in m_pDraftRehabVisualStates)
        {
            DraftRehabVisualState state = pair.Value;
            // Entries without a visual cannot be projected, so they are skipped.
            if (state?.Visual is null)
            {
                continue;
            }

            Matrix3D transform = Visual3DHelper.GetViewportTransform(state.Visual);
            double meshDistance = GetProjectedMeshHitDistance(state.Visual, transform, mousePoint);
            double pathDistance = GetProjectedPathHitDistance(state.SelectionPath, transform, mousePoint);
            double candidateDistance = Math.Min(meshDistance, pathDistance);
            double candidateTolerance = pixelTolerance;

            if (state.LabelVisual is not null)
            {
                Point3D labelScreenPoint = transform.Transform(state.LabelPosition);
                double labelDistance = GetDistance(mousePoint, new Point(labelScreenPoint.X, labelScreenPoint.Y));
                candidateDistance = Math.Min(candidateDistance, labelDistance);
                // A visible label widens the tolerance to at least 34 px; otherwise the default is
                // 30 px.
                candidateTolerance = Math.Max(candidateTolerance, 34);
            }

            if (candidateDistance <= candidateTolerance && candidateDistance < closestDistance)
            {
                closestDistance = candidateDistance;
                closestDraftRehab = pair.Key;
            }
        }

        return closestDraftRehab;
    }
}
