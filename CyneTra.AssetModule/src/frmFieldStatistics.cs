/*
 * Computes the minimum, maximum, sum, average and population standard deviation for one numeric
 * column of another grid view, and shows them as five read-only rows in this form's own grid. Init
 * stores that view. InitControls then uses the model kind from AssetRegInfo and the runtime
 * element type of the bound List<T> to pick a sample row, and PopulateFieldCombo uses that row to
 * fill cmbParameter with field items. Choosing an item raises cmbParameter_SelectedIndexChanged,
 * which calls GetStatstics. GetStatstics parses the item text back into a field name or a demand
 * pattern, pulls the values through GetValueList or GetPatternDemandList, and builds the rows. The
 * methods share the view in m_pGridView and the combo text, and the type branches in InitControls
 * and GetStatstics must name the same element types.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Water;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using CyneTra.Core.Info;
using SWMM = CyneTra.Core.SWMM;
using CyneTra.Application;
namespace CyneTra.AssetModule
{
    public partial class frmFieldStatistics : Form
    {
        /// <summary>
        /// The source grid whose bound list and columns supply both the field list and the values.
        /// This form only reads it.
        /// </summary>
        private GridView m_pGridView;
        /// <summary>
        /// Construction leaves m_pGridView null and the combo unfilled, so Init has to follow
        /// before the form shows any statistics.
        /// </summary>
        public frmFieldStatistics()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false when there is nothing to compute statistics for. m_pGridView must be set
        /// before InitControls, because selecting a combo item there already reads it.
        /// </summary>
        public bool Init(GridView gridView)
        {
            // The field is assigned before the null test, so a failed Init with a null view also
            // drops any view kept from an earlier call.
            m_pGridView = gridView;
            // Null input returns false without touching the combo or the result grid.
            if (m_pGridView == null)
                return false;            
            // A false result from InitControls ends Init at once, so ReadData runs only after the
            // combo has been filled, or left as it was for an unmatched list type.
            if(!InitControls()) return false;
            // ReadData always returns true, so Init's result is decided by the checks before it.
            return ReadData();
        }
        /// <summary>
        /// Collects the distinct, non-empty names in Pattern1 to Pattern10 across all junctions.
        /// Null input gives null. A list with no patterns gives an empty set, which adds no pattern
        /// items.
        /// </summary>
        HashSet<string> GetPatternList(List<Junction> pJunctions)
        {
            // Only null input yields null. Every non-null list, even an empty one, yields a set.
            if (pJunctions == null)
                return null;
            // HashSet<string> uses the default ordinal, case-sensitive comparer, so "P1" and "p1"
            // stay separate items. This matches the exact == tests in GetPatternDemandList.
            HashSet<string> pPatternList = new HashSet<string>();
            foreach(Junction junction in pJunctions)
            {
                // The ten slots are checked one by one in the same way. A null or empty name in
                // any slot adds nothing, so a junction with no patterns contributes no items.
                if (!string.IsNullOrEmpty(junction.Pattern1))
                {  
                    // HashSet.Add leaves the set unchanged for a name already present, so a name
                    // shared by many junctions or slots appears once.
                    if (!pPatternList.Contains(junction.Pattern1)) 
                        pPatternList.Add(junction.Pattern1);
                }
                if (!string.IsNullOrEmpty(junction.Pattern2))
                {
                    if (!pPatternList.Contains(junction.Pattern2))
                        pPatternList.Add(junction.Pattern2);
                }
                if (!string.IsNullOrEmpty(junction.Pattern3))
                {
                    if (!pPatternList.Contains(junction.Pattern3))
                        pPatternList.Add(junction.Pattern3);
                }
                if (!string.IsNullOrEmpty(junction.Pattern4))
                {
                    if (!pPatternList.Contains(junction.Pattern4))
                        pPatternList.Add(junction.Pattern4);
                }
                if (!string.IsNullOrEmpty(junction.Pattern5))
                {
                    if (!pPatternList.Contains(junction.Pattern5))
                        pPatternList.Add(junction.Pattern5);
                }
                if (!string.IsNullOrEmpty(junction.Pattern6))
                {
                    if (!pPatternList.Contains(junction.Pattern6))
                        pPatternList.Add(junction.Pattern6);
                }
                if (!string.IsNullOrEmpty(junction.Pattern7))
                {
                    if (!pPatternList.Contains(junction.Pattern7))
                        pPatternList.Add(junction.Pattern7);
                }
                if (!string.IsNullOrEmpty(junction.Pattern8))
                {
                    if (!pPatternList.Contains(junction.Pattern8))
                        pPatternList.Add(junction.Pattern8);
                }
                if (!string.IsNullOrEmpty(junction.Pattern9))
                {
                    if (!pPatternList.Contains(junction.Pattern9))
                        pPatternList.Add(junction.Pattern9);
                }
                if (!string.IsNullOrEmpty(junction.Pattern10))
                {
                    if (!pPatternList.Contains(junction.Pattern10))
                        pPatternList.Add(junction.Pattern10);
                }
            }
            // HashSet does not promise an enumeration order, so the order of the "Demand (...)"
            // items in the combo is not tied to junction order or slot order.
            return pPatternList;
        }
        /// <summary>
        /// Fills cmbParameter using the first row of the bound list as a sample. Returns false when
        /// the view, its data or the registry info is missing, when there are fewer than two
        /// columns, or when the matching list is empty. A list type named in no branch still
        /// returns true, with an empty combo. The types here must match those in GetStatstics, or a
        /// listed field yields no statistics.
        /// </summary>
        bool InitControls()
        {
            // These four guards match the first checks of GetStatstics. If any of them fails here,
            // Init returns false before the combo is touched.
            if (m_pGridView == null)
                return false;
            if (m_pGridView.DataSource == null)
                return false;
            int nColumns = m_pGridView.Columns.Count;
            if (nColumns < 2)
                return false;
            // The registry info is read at this call, and its IsWater answer decides which family
            // of list types is tried below.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            // IsWater selects the water model types. Every other model falls to the SWMM and
            // shared record types in the else branch.
            if (pRegInfo.IsWater())
            {                
                // Only a List<T> of these element types matches. Any other collection in
                // DataSource falls through every branch.
                if (m_pGridView.DataSource is List<Junction>)
                {
                    // The is test above makes this cast succeed, and DataSource is known to be
                    // non-null at this point.
                    List<Junction> pJunctions = (List<Junction>)m_pGridView.DataSource;
                    if (pJunctions.Count < 1)
                        return false;       
                    // The first row serves only as a sample for the field type checks, hence the
                    // empty-list guard above.
                    PopulateFieldCombo(pJunctions[0]);
                    // "AllDemand" and the pattern items are added only when at least one junction
                    // field was listed.
                    if (cmbParameter.Items.Count > 0)
                    {
                        // "AllDemand" is not "Demand" before a '(', so GetStatstics reads it on
                        // the plain field path through GetValueList rather than totalling by
                        // pattern.
                        cmbParameter.Items.Add("AllDemand");
                        // Patterns are gathered from the whole list, not only from the sample row,
                        // so a pattern used by any junction gets an item.
                        HashSet<string> pPatternList = GetPatternList(pJunctions);
                        // A set with no names adds no "Demand (...)" items. "AllDemand" has
                        // already been added either way.
                        if (pPatternList != null && pPatternList.Count > 0)
                        {
                            // These items are appended after PopulateFieldCombo has set the
                            // selection, so the statistics shown first are for a plain field,
                            // never for a pattern.
                            foreach (String item in pPatternList)
                            {
                                // GetPatternList already drops null and empty names, so this test
                                // never skips an item that came from it.
                                if (string.IsNullOrEmpty(item))
                                    continue;
                                // The "Demand (name)" format is parsed back in GetStatstics.
                                // Changing it here means changing it there.
                                cmbParameter.Items.Add("Demand (" + item + ")");
                            }
                        }
                    }
                }
                else if (m_pGridView.DataSource is List<Tank>)
                {
                    // The remaining branches in both model families follow one shape: cast the
                    // list, return false when it is empty, then fill the combo from its first
                    // element. Only the junction branch above adds extra items.
                    List<Tank> pTanks = (List<Tank>)m_pGridView.DataSource;
                    if (pTanks.Count < 1)
                        return false;
                    PopulateFieldCombo(pTanks[0]);
                }
                else if (m_pGridView.DataSource is List<Reservoir>)
                {
                    List<Reservoir> pReservoirs = (List<Reservoir>)m_pGridView.DataSource;
                    if (pReservoirs.Count < 1)
                        return false;
                    PopulateFieldCombo(pReservoirs[0]);
                }
                else if (m_pGridView.DataSource is List<Pump>)
                {
                    List<Pump> pPumps = (List<Pump>)m_pGridView.DataSource;
                    if (pPumps.Count < 1)
                        return false;
                    PopulateFieldCombo(pPumps[0]);
                }
                else if (m_pGridView.DataSource is List<Valve>)
                {
                    List<Valve> pValves = (List<Valve>)m_pGridView.DataSource;
                    if (pValves.Count < 1)
                        return false;
                    PopulateFieldCombo(pValves[0]);
                }
                else if (m_pGridView.DataSource is List<Pipe>)
                {
                    List<Pipe> pPipes = (List<Pipe>)m_pGridView.DataSource;
                    if (pPipes.Count < 1)
                        return false;
                    PopulateFieldCombo(pPipes[0]);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Water.Control>)
                {
                    List<CyneTra.Core.Water.Control> pControls = (List<CyneTra.Core.Water.Control>)m_pGridView.DataSource;
                    if (pControls.Count < 1)
                        return false;
                    PopulateFieldCombo(pControls[0]);
                }
                else if (m_pGridView.DataSource is List<PatternDataRec>)
                {
                    List<PatternDataRec> pRecords = (List<PatternDataRec>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<TSDataInfo>)
                {
                    List<TSDataInfo> pRecords = (List<TSDataInfo>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Calibration.TMDataPoint>)
                {
                    List<CyneTra.Core.Calibration.TMDataPoint> pRecords = (List<CyneTra.Core.Calibration.TMDataPoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<CurvePoint>)
                {
                    List<CurvePoint> pRecords = (List<CurvePoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<FireflowRecord>)
                {
                    List<FireflowRecord> pRecords = (List<FireflowRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }            
            }
            else
            {                
                // Types named in both families, such as TSDataInfo, TMDataPoint and CurvePoint,
                // are handled the same way whichever answer IsWater gives.
                if (m_pGridView.DataSource is List<Core.SWMM.Junction>)
                {
                    List<Core.SWMM.Junction> pJunctions = (List<Core.SWMM.Junction>)m_pGridView.DataSource;
                    if (pJunctions.Count < 1)
                        return false;
                    PopulateFieldCombo(pJunctions[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Outfall>)
                {
                    List<Core.SWMM.Outfall> pOutfalls = (List<Core.SWMM.Outfall>)m_pGridView.DataSource;
                    if (pOutfalls.Count < 1)
                        return false;
                    PopulateFieldCombo(pOutfalls[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Divider>)
                {
                    List<Core.SWMM.Divider> pDividers = (List<Core.SWMM.Divider>)m_pGridView.DataSource;
                    if (pDividers.Count < 1)
                        return false;
                    PopulateFieldCombo(pDividers[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Storage>)
                {
                    List<Core.SWMM.Storage> pStorages = (List<Core.SWMM.Storage>)m_pGridView.DataSource;
                    if (pStorages.Count < 1)
                        return false;
                    PopulateFieldCombo(pStorages[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Conduit>)
                {
                    List<Core.SWMM.Conduit> pConduits = (List<Core.SWMM.Conduit>)m_pGridView.DataSource;
                    if (pConduits.Count < 1)
                        return false;
                    PopulateFieldCombo(pConduits[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Pump>)
                {
                    List<Core.SWMM.Pump> pPumps = (List<Core.SWMM.Pump>)m_pGridView.DataSource;
                    if (pPumps.Count < 1)
                        return false;
                    PopulateFieldCombo(pPumps[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Orifice>)
                {
                    List<Core.SWMM.Orifice> pOrifices = (List<Core.SWMM.Orifice>)m_pGridView.DataSource;
                    if (pOrifices.Count < 1)
                        return false;
                    PopulateFieldCombo(pOrifices[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Weir>)
                {
                    List<Core.SWMM.Weir> pWiers = (List<Core.SWMM.Weir>)m_pGridView.DataSource;
                    if (pWiers.Count < 1)
                        return false;
                    PopulateFieldCombo(pWiers[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Outlet>)
                {
                    List<Core.SWMM.Outlet> pOutlets = (List<Core.SWMM.Outlet>)m_pGridView.DataSource;
                    if (pOutlets.Count < 1)
                        return false;
                    PopulateFieldCombo(pOutlets[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Subcatchment>)
                {
                    List<Core.SWMM.Subcatchment> pSubcatchments = (List<Core.SWMM.Subcatchment>)m_pGridView.DataSource;
                    if (pSubcatchments.Count < 1)
                        return false;
                    PopulateFieldCombo(pSubcatchments[0]);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Raingage>)
                {
                    List<Core.SWMM.Raingage> pRaingages = (List<Core.SWMM.Raingage>)m_pGridView.DataSource;
                    if (pRaingages.Count < 1)
                        return false;
                    PopulateFieldCombo(pRaingages[0]);
                }
                else if (m_pGridView.DataSource is List<InflowDirectRecord>)
                {
                    List<InflowDirectRecord> pRecords = (List<InflowDirectRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<InflowDWFRecord>)
                {
                    List<InflowDWFRecord> pRecords = (List<InflowDWFRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<InflowRDIIRecord>)
                {
                    List<InflowRDIIRecord> pRecords = (List<InflowRDIIRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<InfiltrationRecord>)
                {
                    List<InfiltrationRecord> pRecords = (List<InfiltrationRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<GroundwaterRecord>)
                {
                    List<GroundwaterRecord> pRecords = (List<GroundwaterRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<SoilStorageRecord>)
                {
                    List<SoilStorageRecord> pRecords = (List<SoilStorageRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<TSDataInfo>)
                {
                    List<TSDataInfo> pRecords = (List<TSDataInfo>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Calibration.TMDataPoint>)
                {
                    List<CyneTra.Core.Calibration.TMDataPoint> pRecords = (List<CyneTra.Core.Calibration.TMDataPoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<CurvePoint>)
                {
                    List<CurvePoint> pRecords = (List<CurvePoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Calibration.RDIIEvent>)
                {
                    List<CyneTra.Core.Calibration.RDIIEvent> pRecords = (List<CyneTra.Core.Calibration.RDIIEvent>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<TSPoint>)
                {
                    List<TSPoint> pRecords = (List<TSPoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
                else if (m_pGridView.DataSource is List<MeshAttributeRow>)
                {
                    List<MeshAttributeRow> pRecords = (List<MeshAttributeRow>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return false;
                    PopulateFieldCombo(pRecords[0]);
                }
            }
            // This line is also reached when DataSource matches no branch. PopulateFieldCombo is
            // then never called, so the combo is not cleared and keeps any items it already held.
            return true;
        }
        /// <summary>
        /// Fills cmbParameter from the visible columns after column 0. A field is offered when its
        /// value on sample row p is numeric or its category is one of four kinds, and it is shown
        /// as "field" or "field (caption)". The method then selects an item, which starts the first
        /// statistics run.
        /// </summary>
        void PopulateFieldCombo(object p)
        {
            // Clears the combo, so InitControls must call this before appending "AllDemand" and
            // the pattern items, or they would be removed.
            cmbParameter.Items.Clear();
            // The column count is checked again because this method reads the columns itself.
            // InitControls has already rejected fewer than two columns, so this return is not
            // reached from there.
            int nColumns = m_pGridView.Columns.Count;
            if (nColumns < 2)
                return ;

            // Column 0 is never offered, which is why fewer than two columns leaves nothing to
            // list.
            for (int i = 1; i < nColumns; i++)
            {
                // Hidden columns are not offered.
                if (!m_pGridView.Columns[i].Visible)
                    continue;
                // FieldName is the text that GetValueList later reads by name, so it is always
                // placed before any '(' in the item.
                string fldName = m_pGridView.Columns[i].FieldName;
                // These fields are left out by exact FieldName, even when they are numeric.
                if (fldName == "CJnt" || fldName == "CPipe" || fldName == "ServiceDisrupted" || fldName == "MaxDepthTime" || fldName == "MaxInfolowTime")
                    continue;
                // The caption is cut at its first '(' so that the only '(' in a combo item is the
                // one added below. GetStatstics splits the item text at that '('.
                string fieldCaption = m_pGridView.Columns[i].GetTextCaption();
                if (!string.IsNullOrEmpty(fieldCaption))
                    fieldCaption = StringHandling.GetFirstToken(fieldCaption, "(");
                // IsFieldNumarical inspects the sample row p, so that one row decides what the
                // whole list offers.
                if (ExtensionMethod.IsFieldNumarical(p, fldName))
                {
                    // A caption that adds nothing is dropped. Field "Diameter" with caption
                    // "Diameter" gives the item "Diameter", while caption "Pipe Size" gives
                    // "Diameter (Pipe Size)".
                    if (!string.IsNullOrEmpty(fieldCaption) && fieldCaption != fldName)
                    {
                        cmbParameter.Items.Add(fldName + " (" + fieldCaption + ")");
                    }
                    else
                        cmbParameter.Items.Add(fldName );
                }
                else
                {
                    // The category also comes from the sample row p, and a field with no category
                    // is not offered.
                    string fieldCategory = ExtensionMethod.GetFieldCategory(p, fldName);
                    if (string.IsNullOrEmpty(fieldCategory))
                        continue;
                    // Any category containing "Summary:" becomes "Summary". Other categories with
                    // a ':' are compared by what TrimFirstToken leaves of them.
                    if (fieldCategory.IndexOf("Summary:") >= 0)
                        fieldCategory = "Summary";
                    else if (fieldCategory.IndexOf(":") >= 0)
                        fieldCategory = StringHandling.TrimFirstToken(fieldCategory, ":");

                    // A field not reported as numeric is still offered when its category is one of
                    // these four.
                    if(fieldCategory == "System Safety" || fieldCategory== "Resilience Metrics" || fieldCategory == "Output" || fieldCategory == "Summary")
                    {
                        // This uses the same item format as the numeric case above, so
                        // GetStatstics parses both kinds alike.
                        if (!string.IsNullOrEmpty(fieldCaption) && fieldCaption != fldName)
                        {
                            cmbParameter.Items.Add(fldName + " (" + fieldCaption + ")");
                        }
                        else
                            cmbParameter.Items.Add(fldName);
                    }
                }
            }
            // Setting the selection below raises SelectedIndexChanged, which computes statistics
            // at once. This is why Init assigns m_pGridView before InitControls runs.
            if(cmbParameter.Items.Count > 0)
            {
                // Preselects the item for the grid's focused column when one matches. Otherwise
                // the first item is used.
                GridColumn gridFocusedColumn = m_pGridView.FocusedColumn;
                // FocusedColumn is null when the source grid has no focused column. The fallback
                // below then picks the first item.
                if(gridFocusedColumn != null)
                    WinControl.SelectComboItem(cmbParameter, gridFocusedColumn.FieldName, "(");
                // When no item matched, the index is still -1, and choosing 0 here makes the first
                // item's statistics the ones shown.
                if (cmbParameter.SelectedIndex < 0)
                    cmbParameter.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Loads nothing. The statistics come from m_pGridView through the combo selection alone.
        /// </summary>
        bool ReadData()
        {
            return true;
        }
        bool SaveData()
        {
            return true;
        }
        private void frmTelemetryManager_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void gridViewEdit_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {

        }
        /// <summary>
        /// Recomputes on every selection change. A null result sets the grid's DataSource to null,
        /// which empties it. That happens with an empty selection, an empty list or an unrecognised
        /// list type.
        /// </summary>
        private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
        {           
            // A new list is built on each call, so the result grid never shares rows with an
            // earlier selection.
            List<FieldStatsticInfo> pStatistics = GetStatstics();
            grid.DataSource = pStatistics;
            // The statistics are shown read-only.
            gridViewEdit.OptionsBehavior.Editable = false;
            // These view options are set again after every selection, so the result grid stays
            // read-only and without a group panel whatever list was bound.
            gridViewEdit.OptionsView.ShowGroupPanel = false;
            // RefreshData makes the view reread the newly bound list.
            gridViewEdit.RefreshData();
        }
        /// <summary>
        /// Yields one value per junction: the sum of every DemandN whose PatternN equals sPattern
        /// by exact, case-sensitive comparison. A junction with Pattern1 "P1", Demand1 2, Pattern3
        /// "P1" and Demand3 1.5 gives 3.5. A junction that uses the pattern nowhere gives 0 and
        /// still counts toward the minimum, average and deviation. Null input gives an empty list.
        /// </summary>
        List<double> GetPatternDemandList(List<Junction> pJunctions, string sPattern)
        {
            // The list holds one entry per junction, in list order, so the count used for Average
            // and the deviation equals the junction count. For example, three junctions of which
            // only one uses the pattern give three values, two of them 0.
            List<double> pDemands = new List<double>();
            if(pJunctions != null)
            {
                foreach (Junction junction in pJunctions)
                {
                    double rDemand = 0;
                    // String == compares by value, so a null PatternN never equals the non-empty
                    // sPattern the caller passes.
                    if (junction.Pattern1 == sPattern)
                        rDemand += junction.Demand1;
                    if (junction.Pattern2 == sPattern)
                        rDemand += junction.Demand2;
                    if (junction.Pattern3 == sPattern)
                        rDemand += junction.Demand3;
                    if (junction.Pattern4 == sPattern)
                        rDemand += junction.Demand4;
                    if (junction.Pattern5 == sPattern)
                        rDemand += junction.Demand5;
                    if (junction.Pattern6 == sPattern)
                        rDemand += junction.Demand6;
                    if (junction.Pattern7 == sPattern)
                        rDemand += junction.Demand7;
                    if (junction.Pattern8 == sPattern)
                        rDemand += junction.Demand8;
                    if (junction.Pattern9 == sPattern)
                        rDemand += junction.Demand9;
                    if (junction.Pattern10 == sPattern)
                        rDemand += junction.Demand10;
                    // The total is added even when no slot matched, which keeps one value per
                    // junction.
                    pDemands.Add(rDemand);
                }
            }
            return pDemands;
        }
        /// <summary>
        /// Reads the selected field's values from the bound list. Returns rows for Minimum,
        /// Maximum, Sum, Average and Standard Deviation in that order, or null when nothing can be
        /// computed. The type branches mirror InitControls.
        /// </summary>
        List<FieldStatsticInfo> GetStatstics()
        {
            // The combo's Text is read, not SelectedItem, so the statistics follow whatever text
            // the combo shows.
            string sSelectedItem = cmbParameter.Text;
            // An empty combo, as after an unmatched list type, has empty Text and returns null
            // here.
            if (string.IsNullOrEmpty(sSelectedItem))
                return null;            
            // Combo items read "field" or "field (caption)", so the text before the first '(' is
            // the field name passed to GetValueList.
            string sFieldName = StringHandling.GetFirstToken(sSelectedItem, "(");
            // An empty pattern means the plain field path. It stays empty for every item whose
            // field part is not exactly "Demand".
            string sPattern = "";
            // Only items whose text before '(' is "Demand" take the pattern path. For "Demand
            // (P1)" the pattern is the text between '(' and the following ')', here "P1". The item
            // format built in InitControls and this parsing must stay in step.
            if(sFieldName == "Demand")
            {
                sPattern = StringHandling.GetFirstToken(StringHandling.TrimFirstToken(sSelectedItem, "("),")");
            }
            // These guards repeat the checks in InitControls because this method runs on every
            // selection, not once after Init. Any failure returns null, which clears the result
            // grid.
            if (m_pGridView == null)
                return null;
            if (m_pGridView.DataSource == null)
                return null;
            int nColumns = m_pGridView.Columns.Count;
            if (nColumns < 2)
                return null;
            // Fetched again at each selection, so FlowPrecision and the water check come from the
            // registry info current at that moment.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;
            // Stays null when DataSource matches no branch, and the check after the branches turns
            // that into a null result.
            List<double> pDataList = null;
            List<FieldStatsticInfo> pFieldStatitics;
            double rAvg, rStdev;
            if (pRegInfo.IsWater())
            {
                if (m_pGridView.DataSource is List<Junction>)
                {
                    // Only this branch reads sPattern, so pattern items work only for water
                    // junction lists.
                    List<Junction> joins = (List<Junction>)m_pGridView.DataSource;
                    // An empty junction list returns null before either path runs, so
                    // GetPatternDemandList never receives one from here.
                    if (joins.Count < 1)
                        return null;
                    // A pattern name selects per-junction totals for that pattern. Otherwise the
                    // field is read by name, as for every other type.
                    if (!string.IsNullOrEmpty(sPattern))
                        pDataList = GetPatternDemandList(joins, sPattern);
                    else
                        pDataList = ExtensionMethod.GetValueList<Junction>(joins, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Tank>)
                {
                    // GetValueList reads sFieldName from each element of the list. Every other
                    // branch differs from this one only in its element type.
                    List<Tank> tanks = (List<Tank>)m_pGridView.DataSource;
                    if (tanks.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Tank>(tanks, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Reservoir>)
                {
                    List<Reservoir> pReservoirs = (List<Reservoir>)m_pGridView.DataSource;
                    if (pReservoirs.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Reservoir>(pReservoirs, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Pump>)
                {
                    List<Pump> pumps = (List<Pump>)m_pGridView.DataSource;
                    if (pumps.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Pump>(pumps, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Valve>)
                {
                    List<Valve> pValves = (List<Valve>)m_pGridView.DataSource;
                    if (pValves.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Valve>(pValves, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Pipe>)
                {
                    List<Pipe> pipes = (List<Pipe>)m_pGridView.DataSource;
                    if (pipes.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Pipe>(pipes, sFieldName);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Water.Control>)
                {
                    List<CyneTra.Core.Water.Control> pControls = (List<CyneTra.Core.Water.Control>)m_pGridView.DataSource;
                    if (pControls.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<CyneTra.Core.Water.Control>(pControls, sFieldName);
                }
                else if (m_pGridView.DataSource is List<PatternDataRec>)
                {
                    List<PatternDataRec> pRecords = (List<PatternDataRec>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<PatternDataRec>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<TSDataInfo>)
                {
                    List<TSDataInfo> pRecords = (List<TSDataInfo>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<TSDataInfo>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Calibration.TMDataPoint>)
                {
                    List<CyneTra.Core.Calibration.TMDataPoint> pRecords = (List<CyneTra.Core.Calibration.TMDataPoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<CyneTra.Core.Calibration.TMDataPoint>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<CurvePoint>)
                {
                    List<CurvePoint> pRecords = (List<CurvePoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<CurvePoint>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<FireflowRecord>)
                {
                    List<FireflowRecord> pRecords = (List<FireflowRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<FireflowRecord>(pRecords, sFieldName);
                }          
            }
            else
            {
                // No SWMM branch reads sPattern, so a parsed pattern has no effect here and every
                // item takes the field path.
                if (m_pGridView.DataSource is List<Core.SWMM.Junction>)
                {
                    List<Core.SWMM.Junction> pJunctions = (List<Core.SWMM.Junction>)m_pGridView.DataSource;
                    if (pJunctions.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Junction>(pJunctions, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Outfall>)
                {
                    List<Core.SWMM.Outfall> pOutfalls = (List<Core.SWMM.Outfall>)m_pGridView.DataSource;
                    if (pOutfalls.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Outfall>(pOutfalls, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Divider>)
                {
                    List<Core.SWMM.Divider> pDividers = (List<Core.SWMM.Divider>)m_pGridView.DataSource;
                    if (pDividers.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Divider>(pDividers, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Storage>)
                {
                    List<Core.SWMM.Storage> pStroages = (List<Core.SWMM.Storage>)m_pGridView.DataSource;
                    if (pStroages.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Storage>(pStroages, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Conduit>)
                {
                    List<Core.SWMM.Conduit> pConduits = (List<Core.SWMM.Conduit>)m_pGridView.DataSource;
                    if (pConduits.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Conduit>(pConduits, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Pump>)
                {
                    List<Core.SWMM.Pump> pPumps = (List<Core.SWMM.Pump>)m_pGridView.DataSource;
                    if (pPumps.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Pump>(pPumps, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Orifice>)
                {
                    List<Core.SWMM.Orifice> pOrifices = (List<Core.SWMM.Orifice>)m_pGridView.DataSource;
                    if (pOrifices.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<Core.SWMM.Orifice>(pOrifices, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Weir>)
                {
                    List<Core.SWMM.Weir> pWeirs = (List<Core.SWMM.Weir>)m_pGridView.DataSource;
                    if (pWeirs.Count < 1)
                        return null;
                    // The type argument is inferred from pWeirs, so this call is the same as the
                    // explicit GetValueList<T> form used elsewhere.
                    pDataList = ExtensionMethod.GetValueList(pWeirs, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Outlet>)
                {
                    List<Core.SWMM.Outlet> pOutlets = (List<Core.SWMM.Outlet>)m_pGridView.DataSource;
                    if (pOutlets.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList(pOutlets, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Subcatchment>)
                {
                    List<Core.SWMM.Subcatchment> pSubcatchments = (List<Core.SWMM.Subcatchment>)m_pGridView.DataSource;
                    if (pSubcatchments.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList(pSubcatchments, sFieldName);
                }
                else if (m_pGridView.DataSource is List<Core.SWMM.Raingage>)
                {
                    List<Core.SWMM.Raingage> pRaingages = (List<Core.SWMM.Raingage>)m_pGridView.DataSource;
                    if (pRaingages.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList(pRaingages, sFieldName);
                }
                else if (m_pGridView.DataSource is List<InflowDirectRecord>)
                {
                    List<InflowDirectRecord> pRecords = (List<InflowDirectRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<InflowDirectRecord>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<InflowDWFRecord>)
                {
                    List<InflowDWFRecord> pRecords = (List<InflowDWFRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<InflowDWFRecord>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<InflowRDIIRecord>)
                {
                    List<InflowRDIIRecord> pRecords = (List<InflowRDIIRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<InflowRDIIRecord>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<InfiltrationRecord>)
                {
                    List<InfiltrationRecord> pRecords = (List<InfiltrationRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<InfiltrationRecord>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<GroundwaterRecord>)
                {
                    List<GroundwaterRecord> pRecords = (List<GroundwaterRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<GroundwaterRecord>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<SoilStorageRecord>)
                {
                    List<SoilStorageRecord> pRecords = (List<SoilStorageRecord>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<SoilStorageRecord>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<TSDataInfo>)
                {
                    List<TSDataInfo> pRecords = (List<TSDataInfo>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<TSDataInfo>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Calibration.TMDataPoint>)
                {
                    List<CyneTra.Core.Calibration.TMDataPoint> pRecords = (List<CyneTra.Core.Calibration.TMDataPoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<CyneTra.Core.Calibration.TMDataPoint>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<CurvePoint>)
                {
                    List<CurvePoint> pRecords = (List<CurvePoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<CurvePoint>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<CyneTra.Core.Calibration.RDIIEvent>)
                {
                    List<CyneTra.Core.Calibration.RDIIEvent> pRecords = (List<CyneTra.Core.Calibration.RDIIEvent>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<CyneTra.Core.Calibration.RDIIEvent>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<TSPoint>)
                {
                    List<TSPoint> pRecords = (List<TSPoint>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<TSPoint>(pRecords, sFieldName);
                }
                else if (m_pGridView.DataSource is List<MeshAttributeRow>)
                {
                    List<MeshAttributeRow> pRecords = (List<MeshAttributeRow>)m_pGridView.DataSource;
                    if (pRecords.Count < 1)
                        return null;
                    pDataList = ExtensionMethod.GetValueList<MeshAttributeRow>(pRecords, sFieldName);
                }
            }
            // Min, Max and Average throw on an empty sequence, so an empty or missing value list
            // ends here with null. That null clears the result grid.
            if (pDataList == null || pDataList.Count < 1)
                return null;
            // The order of the Add calls below is the row order shown in the result grid.
            pFieldStatitics = new List<FieldStatsticInfo>();               
            // Every statistic is rounded to FlowPrecision decimal places, whatever field is
            // chosen. For example, 12.3456 with a precision of 2 shows as 12.35. Math.Round throws
            // if the precision is below 0 or above 15.
            pFieldStatitics.Add(new FieldStatsticInfo() { Parameter = "Minimum", Value = Math.Round(pDataList.Min(), pRegInfo.FlowPrecision) });
            // Math.Round on a double rounds a midpoint to the even digit by default. For example,
            // 0.125 with a precision of 2 gives 0.12, not 0.13.
            pFieldStatitics.Add(new FieldStatsticInfo() { Parameter = "Maximum", Value = Math.Round(pDataList.Max(), pRegInfo.FlowPrecision) });
            // The sum is not checked for overflow. Doubles large enough give Infinity, which
            // Math.Round returns unchanged.
            pFieldStatitics.Add(new FieldStatsticInfo() { Parameter = "Sum", Value = Math.Round(pDataList.Sum(), pRegInfo.FlowPrecision) });
            // The mean is kept unrounded so the deviation below is measured from the exact
            // average. Only the displayed value is rounded.
            rAvg = pDataList.Average();
            // For example, values 1, 2 and 4 give rAvg 7 / 3 = 2.3333..., shown as 2.33 at a
            // precision of 2, while the deviation below still uses the full value.
            pFieldStatitics.Add(new FieldStatsticInfo() { Parameter = "Average", Value = Math.Round(rAvg, pRegInfo.FlowPrecision) });
            // Population standard deviation: the mean squared distance is divided by the count,
            // not by count minus one. For 2, 4, 4, 4, 5, 5, 7, 9 the mean is 5, the squared
            // distances sum to 32, 32 / 8 = 4, and the result is 2. A single value gives 0.
            rStdev = Math.Sqrt(pDataList.Average(v => Math.Pow(v - rAvg, 2)));
            // Rounding comes after the square root. Values 1 and 2 have a mean of 1.5 and squared
            // distances of 0.25 each, so the deviation is sqrt(0.25) = 0.5, shown as 0.5 at any
            // precision of 1 or more.
            rStdev = Math.Round(rStdev, pRegInfo.FlowPrecision);
            // Value takes rStdev as it is, because it was rounded on the line above.
            pFieldStatitics.Add(new FieldStatsticInfo() { Parameter = "Standard Deviation", Value = rStdev});
            // A non-null result always holds exactly five rows, in the order they were added.
            return pFieldStatitics;
        }
    }
}
