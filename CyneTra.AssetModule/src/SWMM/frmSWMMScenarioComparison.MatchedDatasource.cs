/*
 * Builds the matched comparison grid for one SWMM element type by pairing items from the compare
 * model with items from the current model that share an AssetId. Each pair becomes one grid row:
 * the compare item is copied through a JSON round trip into its Compare* row type, and the current
 * item is stored in that row's CurrentScenario list. For element types at or below Subcatchment in
 * the enum, that list is shown as a detail level under each row. Run options and climate sections
 * are picked by the sCompareType string and give at most one row, while rules give exactly one row
 * holding both full rule lists. After binding, the method rebuilds the columns, hides read-only
 * columns past the leading ones, applies per-type column settings, makes the view read-only and
 * attaches the cell-style handler.
 */
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;
using Newtonsoft.Json;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmSWMMScenarioComparison : Form
    {
        /// <summary>
        /// nType picks the branch and sCompareType is read only by the Run and Climate branches.
        /// With the default empty string, neither of those branches matches any sub-section, so
        /// gridReport.DataSource keeps whatever an earlier call assigned. The same happens for an
        /// nType that no branch handles, and the column steps at the end then run against that
        /// older data.
        /// </summary>
        private void SetMatchedDatasource(SewerAlternativeType nType, string sCompareType = "")
        {
            // The level tree is cleared first so that a detail view from an earlier call is not
            // left attached when the newly chosen type has no detail level or has a differently
            // shaped one.
            gridReport.LevelTree.Nodes.Clear();

            // A new detail view is created on every call, but it is only registered as a level in
            // the next block. The branches still populate its columns whether or not it was
            // registered.
            GridView gridViewCurrent = new GridView(gridReport);
            // This relies on the enum's ordinal order: every type whose value is at or below
            // Subcatchment gets a detail level, and every type above it gets none.
            if (nType <= SewerAlternativeType.Subcatchment)
            {
                // The node is named CurrentScenario so that it matches the list property of the
                // same name on each Compare* row. DevExpress binds a level to the child collection
                // whose name matches the node, so each row's one-item list becomes its detail
                // rows.
                gridReport.LevelTree.Nodes.Add("CurrentScenario", gridViewCurrent);
                // The caption puts the current scenario's name on the detail view, so the detail
                // rows can be told apart from the main rows, which carry the compare scenario's
                // values.
                gridViewCurrent.ViewCaption = "Current Scenario (" + m_pCurrentScenarioInfo.Name + ")";
            }

            if (nType == SewerAlternativeType.Junction)
            {
                // Junctions are the only element type converted before the join, through
                // JunctionData.GetJunctionDatas, so both the join and the detail columns work on
                // JunctionData rather than on the model's own junction objects.
                List<JunctionData> lstCurrentJunctions = JunctionData.GetJunctionDatas(m_pCurrentModelInfo.Junctions);
                List<JunctionData> lstCompareJunctions = JunctionData.GetJunctionDatas(m_pCompareModelInfo.Junctions);

                // Join is an inner join on AssetId, so an asset present in only one scenario
                // yields no row. A key repeated on either side yields one row per combination: one
                // current junction and two compare junctions with AssetId 7 give two rows. Rows
                // follow the order of the current list.
                var resultData = lstCurrentJunctions.Join(lstCompareJunctions, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareJunction> lstCompareJuncDatas = new List<CompareJunction>();
                foreach (var opair in resultData)
                {
                    // Serializing the compare item and deserializing the text as CompareJunction
                    // copies members with matching JSON names onto a new object, so the grid row
                    // does not share an instance with the compare model. A null compare item
                    // serializes to null, comes back null and is skipped.
                    CompareJunction aCompJuncData = JsonConvert.DeserializeObject<CompareJunction>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompJuncData == null)
                        continue;
                    // The single current item is wrapped in a list so that it appears as exactly
                    // one child row under this row in the CurrentScenario level.
                    aCompJuncData.CurrentScenario = new List<JunctionData> { opair.Current };
                    lstCompareJuncDatas.Add(aCompJuncData);                    
                }
         
                // Only the joined rows are bound, so with no shared AssetIds the grid shows an
                // empty list rather than keeping older data.
                gridReport.DataSource = lstCompareJuncDatas;
                // An empty list typed to the element type lets the detail view build its columns
                // from the type alone. Its columns therefore exist even when the join produced no
                // rows.
                gridViewCurrent.PopulateColumns(new List<JunctionData>());
            }
            else if (nType == SewerAlternativeType.Outfall)
            {
                // From this branch on, the model lists are joined directly. Each branch repeats
                // the junction steps: inner join on AssetId, JSON copy into the Compare* type,
                // current item in a one-item list, then columns for the detail view.
                List<Outfall> lstCurrentOutfalls = m_pCurrentModelInfo.Outfalls;
                List<Outfall> lstCompareOutfalls = m_pCompareModelInfo.Outfalls;

                var resultData = lstCurrentOutfalls.Join(lstCompareOutfalls, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareOutfall> lstCompareOutData = new List<CompareOutfall>();
                foreach (var opair in resultData)
                {
                    // A null outfall on the compare side deserializes to null and is skipped, so
                    // no row appears for it.
                    CompareOutfall aCompOutfallData = JsonConvert.DeserializeObject<CompareOutfall>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompOutfallData == null)
                        continue;
                    aCompOutfallData.CurrentScenario = new List<Outfall> { opair.Current };
                    lstCompareOutData.Add(aCompOutfallData);
                }

                gridReport.DataSource = lstCompareOutData;
                gridViewCurrent.PopulateColumns(new List<Outfall>());
            }
            else if (nType == SewerAlternativeType.Divider)
            {
                List<Divider> lstCurrentDividers = m_pCurrentModelInfo.Dividers;
                List<Divider> lstCompareDividers = m_pCompareModelInfo.Dividers;

                // Dividers with the same AssetId on both sides form one row; a divider found only
                // in the current scenario does not appear at all.
                var resultData = lstCurrentDividers.Join(lstCompareDividers, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                
                List<CompareDivider> lstCompareDividerData = new List<CompareDivider>();
                foreach (var opair in resultData)
                {
                    CompareDivider aCompDividerData = JsonConvert.DeserializeObject<CompareDivider>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompDividerData == null)
                        continue;
                    aCompDividerData.CurrentScenario = new List<Divider> { opair.Current };
                    lstCompareDividerData.Add(aCompDividerData);
                }

                gridReport.DataSource = lstCompareDividerData;
                gridViewCurrent.PopulateColumns(new List<Divider>());
            }
            else if (nType == SewerAlternativeType.Storage)
            {
                List<Storage> lstCurrentStorages = m_pCurrentModelInfo.Storages;
                List<Storage> lstCompareStorages = m_pCompareModelInfo.Storages;

                // As in the other branches, duplicate AssetIds would multiply rows: two current
                // storages and two compare storages under one key give four rows.
                var resultData = lstCurrentStorages.Join(lstCompareStorages, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareStorage> lstCompareStorageData = new List<CompareStorage>();
                foreach (var opair in resultData)
                {
                    CompareStorage aCompStorageData = JsonConvert.DeserializeObject<CompareStorage>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompStorageData == null)
                        continue;
                    aCompStorageData.CurrentScenario = new List<Storage> { opair.Current };
                    lstCompareStorageData.Add(aCompStorageData);
                }

                gridReport.DataSource = lstCompareStorageData;
                gridViewCurrent.PopulateColumns(new List<Storage>());
            }
            else if (nType == SewerAlternativeType.Conduit)
            {
                List<Conduit> lstCurrentConduits = m_pCurrentModelInfo.Conduits;
                List<Conduit> lstCompareConduits = m_pCompareModelInfo.Conduits;

                // Conduits are matched only by AssetId, so a conduit whose other fields differ
                // between the scenarios still pairs up here.
                var resultData = lstCurrentConduits.Join(lstCompareConduits, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });

                List<CompareConduit> lstCompareConduitData = new List<CompareConduit>();
                foreach (var opair in resultData)
                {
                    // The copied CompareConduit is built from the compare side, so the row's own
                    // columns show compare values and the current values sit in the detail row.
                    CompareConduit aCompConduitData = JsonConvert.DeserializeObject<CompareConduit>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompConduitData == null)
                        continue;
                    aCompConduitData.CurrentScenario = new List<Conduit> { opair.Current };
                    lstCompareConduitData.Add(aCompConduitData);
                }

                gridReport.DataSource = lstCompareConduitData;
                gridViewCurrent.PopulateColumns(new List<Conduit>());
            }
            else if (nType == SewerAlternativeType.Pump)
            {
                List<Pump> lstCurrentPumps = m_pCurrentModelInfo.Pumps;
                List<Pump> lstComparePumps = m_pCompareModelInfo.Pumps;

                // Pumps follow the same join; an empty pump list on either side gives an empty
                // data source.
                var resultData = lstCurrentPumps.Join(lstComparePumps, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });

                List<ComparePump> lstComparePumpData = new List<ComparePump>();
                foreach (var opair in resultData)
                {
                    ComparePump aCompPumpData = JsonConvert.DeserializeObject<ComparePump>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompPumpData == null)
                        continue;
                    aCompPumpData.CurrentScenario = new List<Pump> { opair.Current };
                    lstComparePumpData.Add(aCompPumpData);
                }

                gridReport.DataSource = lstComparePumpData;
                gridViewCurrent.PopulateColumns(new List<Pump>());
            }
            else if (nType == SewerAlternativeType.Orifice)
            {
                List<Orifice> lstCurrentOrifices = m_pCurrentModelInfo.Orifices;
                List<Orifice> lstCompareOrifices = m_pCompareModelInfo.Orifices;

                // Orifices are paired by AssetId exactly as above, with the current orifice kept
                // as the row's only child.
                var resultData = lstCurrentOrifices.Join(lstCompareOrifices, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });

                List<CompareOrifice> lstCompareOrificeData = new List<CompareOrifice>();
                foreach (var opair in resultData)
                {
                    CompareOrifice aCompOrificeData = JsonConvert.DeserializeObject<CompareOrifice>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompOrificeData == null)
                        continue;
                    aCompOrificeData.CurrentScenario = new List<Orifice> { opair.Current };
                    lstCompareOrificeData.Add(aCompOrificeData);
                }

                gridReport.DataSource = lstCompareOrificeData;
                gridViewCurrent.PopulateColumns(new List<Orifice>());
            }
            else if (nType == SewerAlternativeType.Weir)
            {
                List<Weir> lstCurrentWeirs = m_pCurrentModelInfo.Weirs;
                List<Weir> lstCompareWeirs = m_pCompareModelInfo.Weirs;

                // Weirs are paired the same way, and the detail columns come from Weir below.
                var resultData = lstCurrentWeirs.Join(lstCompareWeirs, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });

                List<CompareWeir> lstCompareWeirData = new List<CompareWeir>();
                foreach (var opair in resultData)
                {
                    CompareWeir aCompWeirData = JsonConvert.DeserializeObject<CompareWeir>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompWeirData == null)
                        continue;
                    aCompWeirData.CurrentScenario = new List<Weir> { opair.Current };
                    lstCompareWeirData.Add(aCompWeirData);
                }

                gridReport.DataSource = lstCompareWeirData;
                gridViewCurrent.PopulateColumns(new List<Weir>());
            }
            else if (nType == SewerAlternativeType.Outlet)
            {
                List<Outlet> lstCurrentOutlets = m_pCurrentModelInfo.Outlets;
                List<Outlet> lstCompareOutlets = m_pCompareModelInfo.Outlets;

                // Outlets are paired the same way, and the detail columns come from Outlet below.
                var resultData = lstCurrentOutlets.Join(lstCompareOutlets, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });

                List<CompareOutlet> lstCompareOutletData = new List<CompareOutlet>();
                foreach (var opair in resultData)
                {
                    CompareOutlet aCompOutletData = JsonConvert.DeserializeObject<CompareOutlet>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompOutletData == null)
                        continue;
                    aCompOutletData.CurrentScenario = new List<Outlet> { opair.Current };
                    lstCompareOutletData.Add(aCompOutletData);
                }

                gridReport.DataSource = lstCompareOutletData;
                gridViewCurrent.PopulateColumns(new List<Outlet>());
            }
            else if (nType == SewerAlternativeType.Subcatchment)
            {
                // Subcatchment is the boundary value of the enum check at the top, so it is the
                // last type shown here that gets a CurrentScenario detail level.
                List<Subcatchment> lstCurrentSubcatchments = m_pCurrentModelInfo.Subcatchments;
                List<Subcatchment> lstCompareSubcatchments = m_pCompareModelInfo.Subcatchments;

                var resultData = lstCurrentSubcatchments.Join(lstCompareSubcatchments, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareSubcatchment> lstCompareSubcatchData = new List<CompareSubcatchment>();
                foreach (var opair in resultData)
                {
                    CompareSubcatchment aCompSubcatchData = JsonConvert.DeserializeObject<CompareSubcatchment>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompSubcatchData == null)
                        continue;
                    aCompSubcatchData.CurrentScenario = new List<Subcatchment> { opair.Current };
                    lstCompareSubcatchData.Add(aCompSubcatchData);
                }

                gridReport.DataSource = lstCompareSubcatchData;
                gridViewCurrent.PopulateColumns(new List<Subcatchment>());
            }
            else if (nType == SewerAlternativeType.Raingage)
            {
                List<Raingage> lstCurrentRaingages = m_pCurrentModelInfo.Raingages;
                List<Raingage> lstCompareRaingages = m_pCompareModelInfo.Raingages;

                // For raingages and every branch after this one, a detail level exists only if the
                // enum places the type at or below Subcatchment. Otherwise the CurrentScenario
                // lists are filled but are not shown as a detail level.
                var resultData = lstCurrentRaingages.Join(lstCompareRaingages, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareRaingage> lstCompareRaingageData = new List<CompareRaingage>();
                foreach (var opair in resultData)
                {
                    CompareRaingage aCompRaingageData = JsonConvert.DeserializeObject<CompareRaingage>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompRaingageData == null)
                        continue;
                    aCompRaingageData.CurrentScenario = new List<Raingage> { opair.Current };
                    lstCompareRaingageData.Add(aCompRaingageData);
                }

                gridReport.DataSource = lstCompareRaingageData;
                gridViewCurrent.PopulateColumns(new List<Raingage>());
            }
            else if (nType == SewerAlternativeType.LID)
            {
                List<LIDControl> lstCurrentLIDs = m_pCurrentModelInfo.LIDControls;
                List<LIDControl> lstCompareLIDs = m_pCompareModelInfo.LIDControls;

                // LID controls are paired by AssetId and copied into CompareLIDControl, with the
                // current control kept as the row's only child.
                var resultData = lstCurrentLIDs.Join(lstCompareLIDs, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareLIDControl> lstCompareLIDData = new List<CompareLIDControl>();
                foreach (var opair in resultData)
                {
                    CompareLIDControl aCompLIDData = JsonConvert.DeserializeObject<CompareLIDControl>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompLIDData == null)
                        continue;
                    aCompLIDData.CurrentScenario = new List<LIDControl> { opair.Current };
                    lstCompareLIDData.Add(aCompLIDData);
                }

                gridReport.DataSource = lstCompareLIDData;
                gridViewCurrent.PopulateColumns(new List<LIDControl>());
            }
            else if (nType == SewerAlternativeType.Aquifer)
            {
                List<Aquifer> lstCurrentAquifers = m_pCurrentModelInfo.Aquifers;
                List<Aquifer> lstCompareAquifers = m_pCompareModelInfo.Aquifers;

                // Aquifers are paired by AssetId and copied into CompareAquifer, with the current
                // aquifer kept as the row's only child.
                var resultData = lstCurrentAquifers.Join(lstCompareAquifers, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareAquifer> lstCompareAquiferData = new List<CompareAquifer>();
                foreach (var opair in resultData)
                {
                    CompareAquifer aCompAquiferData = JsonConvert.DeserializeObject<CompareAquifer>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompAquiferData == null)
                        continue;
                    aCompAquiferData.CurrentScenario = new List<Aquifer> { opair.Current };
                    lstCompareAquiferData.Add(aCompAquiferData);
                }

                gridReport.DataSource = lstCompareAquiferData;
                gridViewCurrent.PopulateColumns(new List<Aquifer>());
            }
            else if (nType == SewerAlternativeType.SnowPack)
            {
                List<SnowPack> lstCurrentSnowPacks = m_pCurrentModelInfo.SnowPacks;
                List<SnowPack> lstCompareSnowPacks = m_pCompareModelInfo.SnowPacks;

                // Snow packs are paired by AssetId and copied into CompareSnowPack, with the
                // current snow pack kept as the row's only child.
                var resultData = lstCurrentSnowPacks.Join(lstCompareSnowPacks, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareSnowPack> lstCompareSnowPackData = new List<CompareSnowPack>();
                foreach (var opair in resultData)
                {
                    CompareSnowPack aCompSnowPackData = JsonConvert.DeserializeObject<CompareSnowPack>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompSnowPackData == null)
                        continue;
                    aCompSnowPackData.CurrentScenario = new List<SnowPack> { opair.Current };
                    lstCompareSnowPackData.Add(aCompSnowPackData);
                }

                gridReport.DataSource = lstCompareSnowPackData;
                gridViewCurrent.PopulateColumns(new List<SnowPack>());
            }
            else if (nType == SewerAlternativeType.UH)
            {
                List<UHGroup> lstCurrentUHGroups = m_pCurrentModelInfo.UHGroups;
                List<UHGroup> lstCompareUHGroups = m_pCompareModelInfo.UHGroups;

                // Unit hydrograph groups are paired by AssetId and copied into CompareUHGroup,
                // with the current group kept as the row's only child.
                var resultData = lstCurrentUHGroups.Join(lstCompareUHGroups, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareUHGroup> lstCompareUHGroupData = new List<CompareUHGroup>();
                foreach (var opair in resultData)
                {
                    CompareUHGroup aCompUHGroupData = JsonConvert.DeserializeObject<CompareUHGroup>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompUHGroupData == null)
                        continue;
                    aCompUHGroupData.CurrentScenario = new List<UHGroup> { opair.Current };
                    lstCompareUHGroupData.Add(aCompUHGroupData);
                }

                gridReport.DataSource = lstCompareUHGroupData;
                gridViewCurrent.PopulateColumns(new List<UHGroup>());
            }
            else if (nType == SewerAlternativeType.Street)
            {
                List<Street> lstCurrentStreets = m_pCurrentModelInfo.Streets;
                List<Street> lstCompareStreets = m_pCompareModelInfo.Streets;

                // Streets are paired by AssetId and copied into CompareStreet, with the current
                // street kept as the row's only child.
                var resultData = lstCurrentStreets.Join(lstCompareStreets, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareStreet> lstCompareStreetData = new List<CompareStreet>();
                foreach (var opair in resultData)
                {
                    CompareStreet aCompStreetData = JsonConvert.DeserializeObject<CompareStreet>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompStreetData == null)
                        continue;
                    aCompStreetData.CurrentScenario = new List<Street> { opair.Current };
                    lstCompareStreetData.Add(aCompStreetData);
                }

                gridReport.DataSource = lstCompareStreetData;
                gridViewCurrent.PopulateColumns(new List<Street>());
            }
            else if (nType == SewerAlternativeType.Inlet)
            {
                List<Inlet> lstCurrentInlets = m_pCurrentModelInfo.Inlets;
                List<Inlet> lstCompareInlets = m_pCompareModelInfo.Inlets;

                // Inlets are paired by AssetId and copied into CompareInlet, with the current
                // inlet kept as the row's only child.
                var resultData = lstCurrentInlets.Join(lstCompareInlets, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareInlet> lstCompareInletData = new List<CompareInlet>();
                foreach (var opair in resultData)
                {
                    CompareInlet aCompInletData = JsonConvert.DeserializeObject<CompareInlet>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompInletData == null)
                        continue;
                    aCompInletData.CurrentScenario = new List<Inlet> { opair.Current };
                    lstCompareInletData.Add(aCompInletData);
                }

                gridReport.DataSource = lstCompareInletData;
                gridViewCurrent.PopulateColumns(new List<Inlet>());
            }
            else if (nType == SewerAlternativeType.Pollutant)
            {
                List<Pollutant> lstCurrentPollutants = m_pCurrentModelInfo.Pollutants;
                List<Pollutant> lstComparePollutants = m_pCompareModelInfo.Pollutants;

                // Pollutants are paired by AssetId and copied into ComparePollutant, with the
                // current pollutant kept as the row's only child.
                var resultData = lstCurrentPollutants.Join(lstComparePollutants, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<ComparePollutant> lstComparePollutantData = new List<ComparePollutant>();
                foreach (var opair in resultData)
                {
                    ComparePollutant aCompPollutantData = JsonConvert.DeserializeObject<ComparePollutant>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompPollutantData == null)
                        continue;
                    aCompPollutantData.CurrentScenario = new List<Pollutant> { opair.Current };
                    lstComparePollutantData.Add(aCompPollutantData);
                }

                gridReport.DataSource = lstComparePollutantData;
                gridViewCurrent.PopulateColumns(new List<Pollutant>());
            }
            else if (nType == SewerAlternativeType.Landuse)
            {
                List<Landuse> lstCurrentLanduses = m_pCurrentModelInfo.Landuses;
                List<Landuse> lstCompareLanduses = m_pCompareModelInfo.Landuses;

                // Land uses are paired by AssetId and copied into CompareLanduse, with the current
                // land use kept as the row's only child.
                var resultData = lstCurrentLanduses.Join(lstCompareLanduses, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareLanduse> lstCompareLanduseData = new List<CompareLanduse>();
                foreach (var opair in resultData)
                {
                    CompareLanduse aCompLanduseData = JsonConvert.DeserializeObject<CompareLanduse>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompLanduseData == null)
                        continue;
                    aCompLanduseData.CurrentScenario = new List<Landuse> { opair.Current };
                    lstCompareLanduseData.Add(aCompLanduseData);
                }

                gridReport.DataSource = lstCompareLanduseData;
                gridViewCurrent.PopulateColumns(new List<Landuse>());
            }
            else if (nType == SewerAlternativeType.TimeSeries)
            {
                List<TimeSeries> lstCurrentTSs = m_pCurrentModelInfo.TimeSeries;
                List<TimeSeries> lstCompareTSs = m_pCompareModelInfo.TimeSeries;

                // Time series are paired by AssetId and copied into CompareTimeSeries, with the
                // current series kept as the row's only child.
                var resultData = lstCurrentTSs.Join(lstCompareTSs, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareTimeSeries> lstCompareTSData = new List<CompareTimeSeries>();
                foreach (var opair in resultData)
                {
                    CompareTimeSeries aCompTSData = JsonConvert.DeserializeObject<CompareTimeSeries>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompTSData == null)
                        continue;
                    aCompTSData.CurrentScenario = new List<TimeSeries> { opair.Current };
                    lstCompareTSData.Add(aCompTSData);
                }

                gridReport.DataSource = lstCompareTSData;
                gridViewCurrent.PopulateColumns(new List<TimeSeries>());
            }
            else if (nType == SewerAlternativeType.Pattern)
            {
                List<Pattern> lstCurrentPatterns = m_pCurrentModelInfo.Patterns;
                List<Pattern> lstComparePatterns = m_pCompareModelInfo.Patterns;

                var resultData = lstCurrentPatterns.Join(lstComparePatterns, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<ComparePattern> lstComparePatternData = new List<ComparePattern>();
                foreach (var opair in resultData)
                {
                    ComparePattern aCompPatternData = JsonConvert.DeserializeObject<ComparePattern>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompPatternData == null)
                        continue;
                    // The list is built in two steps here, but the result matches the other
                    // branches: one current pattern per row.
                    aCompPatternData.CurrentScenario = new List<Pattern>();
                    aCompPatternData.CurrentScenario.Add(opair.Current);

                    lstComparePatternData.Add(aCompPatternData); 
                }

                // Unlike the branches above, this branch and the Curve branch never populate the
                // detail view's columns. The Multipliers column is switched back to visible near
                // the end of the method.
                gridReport.DataSource = lstComparePatternData;
            }
            else if (nType == SewerAlternativeType.Curve)
            {
                List<Curve> lstCurrentCurves = m_pCurrentModelInfo.Curves;
                List<Curve> lstCompareCurves = m_pCompareModelInfo.Curves;

                var resultData = lstCurrentCurves.Join(lstCompareCurves, i => i.AssetId, j => j.AssetId, (k, l) => new { Current = k, Compare = l });
                List<CompareCurve> lstCompareCurveData = new List<CompareCurve>();
                foreach (var opair in resultData)
                {
                    CompareCurve aCompCurveData = JsonConvert.DeserializeObject<CompareCurve>(JsonConvert.SerializeObject(opair.Compare));
                    if (aCompCurveData == null)
                        continue;
                    aCompCurveData.CurrentScenario = new List<Curve> { opair.Current };
                    lstCompareCurveData.Add(aCompCurveData);
                }

                // The CurveData column of this data is switched back to visible near the end of
                // the method, after read-only columns have been hidden.
                gridReport.DataSource = lstCompareCurveData;
            }
            else if (nType == SewerAlternativeType.Rule)
            {
                // Rules are not paired by AssetId. One row carries the complete current and
                // compare rule lists side by side, and memo editors set up near the end of the
                // method display both lists.
                List<CompareRule> lstCompCurveData = new List<CompareRule>();
                lstCompCurveData.Add(new CompareRule() { CurrentScenario = m_pCurrentModelInfo.RuleBasedControls, CompareScenario = m_pCompareModelInfo.RuleBasedControls  });
                gridReport.DataSource = lstCompCurveData;
            }
            else if(nType == SewerAlternativeType.Run)
            {
                // The sub-section is chosen by exact, case-sensitive string equality, so any other
                // text leaves the data source as it was.
                if (sCompareType == "Matched - General")
                {
                    List<CompareOptionGeneral> lstCompOptions = new List<CompareOptionGeneral>();

                    // If the compare side has no general options, an empty list is bound and the
                    // grid shows no rows, even when the current side has options.
                    if (m_pCompareModelInfo.OptionSimulation.OptionGeneral != null)
                    {
                        // The compare options are copied into the row type through the same JSON
                        // round trip used for the model elements.
                        CompareOptionGeneral aGeneralOption = JsonConvert.DeserializeObject<CompareOptionGeneral>(JsonConvert.SerializeObject(m_pCompareModelInfo.OptionSimulation.OptionGeneral));
                        if (aGeneralOption != null)
                        {
                            // When the current side is null, CurrentScenario keeps whatever the
                            // deserializer left in it, and the row is still added.
                            if (m_pCurrentModelInfo.OptionSimulation.OptionGeneral != null)
                                aGeneralOption.CurrentScenario = new List<OptionGeneral> { m_pCurrentModelInfo.OptionSimulation.OptionGeneral };

                            lstCompOptions.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompOptions;
                }
                else if (sCompareType == "Matched - Dates")
                {
                    List<CompareOptionDates> lstCompOptions = new List<CompareOptionDates>();

                    if (m_pCompareModelInfo.OptionSimulation.OptionDates != null)
                    {
                        // The dates section follows the general-options pattern: at most one row,
                        // taken from the compare model's dates.
                        CompareOptionDates aGeneralOption = JsonConvert.DeserializeObject<CompareOptionDates>(JsonConvert.SerializeObject(m_pCompareModelInfo.OptionSimulation.OptionDates));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.OptionSimulation.OptionDates != null)
                                aGeneralOption.CurrentScenario = new List<OptionDates> { m_pCurrentModelInfo.OptionSimulation.OptionDates };

                            lstCompOptions.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompOptions;
                }
                else if (sCompareType == "Matched - Time Steps")
                {
                    List<CompareOptionTimeSteps> lstCompOptions = new List<CompareOptionTimeSteps>();

                    if (m_pCompareModelInfo.OptionSimulation.OptionTimeSteps != null)
                    {
                        // The time-step section gives at most one row, built from the compare
                        // model's time steps, with the current time steps attached when they
                        // exist.
                        CompareOptionTimeSteps aGeneralOption = JsonConvert.DeserializeObject<CompareOptionTimeSteps>(JsonConvert.SerializeObject(m_pCompareModelInfo.OptionSimulation.OptionTimeSteps));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.OptionSimulation.OptionTimeSteps != null)
                                aGeneralOption.CurrentScenario = new List<OptionTimeSteps> { m_pCurrentModelInfo.OptionSimulation.OptionTimeSteps };

                            lstCompOptions.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompOptions;
                }
                else if (sCompareType == "Matched - Dynamic Wave")
                {
                    List<CompareOptionDynamicWave> lstCompOptions = new List<CompareOptionDynamicWave>();

                    if (m_pCompareModelInfo.OptionSimulation.OptionDynamicWave != null)
                    {
                        // The dynamic-wave section gives at most one row, built from the compare
                        // model's settings, with the current settings attached when they exist.
                        CompareOptionDynamicWave aGeneralOption = JsonConvert.DeserializeObject<CompareOptionDynamicWave>(JsonConvert.SerializeObject(m_pCompareModelInfo.OptionSimulation.OptionDynamicWave));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.OptionSimulation.OptionDynamicWave != null)
                                aGeneralOption.CurrentScenario = new List<OptionDynamicWave> { m_pCurrentModelInfo.OptionSimulation.OptionDynamicWave };

                            lstCompOptions.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompOptions;
                }
                else if (sCompareType == "Matched - Implicit")
                {
                    List<CompareOptionImplicit> lstCompOptions = new List<CompareOptionImplicit>();

                    if (m_pCompareModelInfo.OptionSimulation.OptionImplicit != null)
                    {
                        // The implicit section gives at most one row, built from the compare
                        // model's settings, with the current settings attached when they exist.
                        CompareOptionImplicit aGeneralOption = JsonConvert.DeserializeObject<CompareOptionImplicit>(JsonConvert.SerializeObject(m_pCompareModelInfo.OptionSimulation.OptionImplicit));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.OptionSimulation.OptionImplicit != null)
                                aGeneralOption.CurrentScenario = new List<OptionImplicit> { m_pCurrentModelInfo.OptionSimulation.OptionImplicit };

                            lstCompOptions.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompOptions;
                }
            }    
            else if (nType == SewerAlternativeType.Climate)
            {
                // Climate sections work like the run options: the string picks one section, and
                // the compare model's section becomes the single row.
                if (sCompareType == "Matched - Evaporation")
                {
                    List<CompareEvaporation> lstCompClimEvaporation = new List<CompareEvaporation>();

                    // A missing compare evaporation section leaves the bound list empty, whatever
                    // the current scenario holds.
                    if (m_pCompareModelInfo.Climatology.Evaporation != null)
                    {
                        CompareEvaporation aGeneralOption = JsonConvert.DeserializeObject<CompareEvaporation>(JsonConvert.SerializeObject(m_pCompareModelInfo.Climatology.Evaporation));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.Climatology.Evaporation != null)
                                aGeneralOption.CurrentScenario = new List<Evaporation> { m_pCurrentModelInfo.Climatology.Evaporation };

                            lstCompClimEvaporation.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompClimEvaporation;
                }
                else if (sCompareType == "Matched - Temperature")
                {
                    List<CompareTemperature> lstCompClimTemperature = new List<CompareTemperature>();

                    if (m_pCompareModelInfo.Climatology.Temperature != null)
                    {
                        // The temperature section gives at most one row, copied from the compare
                        // model, with the current temperature attached only when it is present.
                        CompareTemperature aGeneralOption = JsonConvert.DeserializeObject<CompareTemperature>(JsonConvert.SerializeObject(m_pCompareModelInfo.Climatology.Temperature));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.Climatology.Temperature != null)
                                aGeneralOption.CurrentScenario = new List<Temperature> { m_pCurrentModelInfo.Climatology.Temperature };

                            lstCompClimTemperature.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompClimTemperature;
                }
                else if (sCompareType == "Matched - Adjustment")
                {
                    List<CompareAdjustment> lstCompAdjTemperature = new List<CompareAdjustment>();

                    if (m_pCompareModelInfo.Climatology.Adjustment != null)
                    {
                        // The adjustment section gives at most one row, built the same way from
                        // the compare and current adjustments.
                        CompareAdjustment aGeneralOption = JsonConvert.DeserializeObject<CompareAdjustment>(JsonConvert.SerializeObject(m_pCompareModelInfo.Climatology.Adjustment));
                        if (aGeneralOption != null)
                        {
                            if (m_pCurrentModelInfo.Climatology.Adjustment != null)
                                aGeneralOption.CurrentScenario = new List<Adjustment> { m_pCurrentModelInfo.Climatology.Adjustment };

                            lstCompAdjTemperature.Add(aGeneralOption);
                        }
                    }

                    gridReport.DataSource = lstCompAdjTemperature;
                }

            }

            // Refreshing and then repopulating rebuilds the main view's columns from the newly
            // bound row type and drops the previous type's columns. The hiding and the lookups by
            // field name below depend on these fresh columns.
            gridViewReport.RefreshData();
            gridViewReport.PopulateColumns();

            // With no columns, the method returns before hiding columns, applying the type
            // settings, making the view read-only and attaching the style handler.
            if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1)
                return;

           
            //Hide ReadOnly Columns
            for (int i = 4; i < gridViewReport.Columns.Count; ++i)
            {
                // The loop starts at index 4, so the first four columns stay visible even if they
                // are read-only. With 9 columns, only indices 4 through 8 are checked.
                if (gridViewReport.Columns[i].ReadOnly)
                {
                    gridViewReport.Columns[i].Visible = false;
                }
            }

            if (nType <= SewerAlternativeType.Subcatchment)
            {
                // The detail view is checked from index 3, so its first three columns always stay
                // visible. The check runs under the same enum condition that registered the view
                // as a level.
                for (int i = 3; i < gridViewCurrent.Columns.Count; ++i)
                {
                    if (gridViewCurrent.Columns[i].ReadOnly)
                    {
                        gridViewCurrent.Columns[i].Visible = false;
                    }
                }
            }    
            

            if (nType == SewerAlternativeType.Pattern)
            {
                // This is set after the hiding loop, so the Multipliers column shows even if the
                // loop hid it as read-only.
                gridViewReport.Columns["Multipliers"].Visible = true;
            }
            else if (nType == SewerAlternativeType.Curve)
            {
                // Likewise, CurveData is made visible after the read-only pass so that curve rows
                // still show their data.
                gridViewReport.Columns["CurveData"].Visible = true;
            }
            else if (nType == SewerAlternativeType.Rule)
            {
                // Each rule column gets its own read-only memo editor with AutoHeight on, so long
                // multi-line rule text can be shown. The editors are added to the grid control's
                // repository before being assigned to columns.
                RepositoryItemMemoEdit riMemoEdit = new RepositoryItemMemoEdit();
                riMemoEdit.ReadOnly = true;
                riMemoEdit.AutoHeight = true;
                gridViewReport.GridControl.RepositoryItems.Add(riMemoEdit);

                RepositoryItemMemoEdit riMemoEdit2 = new RepositoryItemMemoEdit();
                riMemoEdit2.ReadOnly = true;
                riMemoEdit2.AutoHeight = true;
                gridViewReport.GridControl.RepositoryItems.Add(riMemoEdit2);

                gridViewReport.Columns["CompareScenario"].ColumnEdit = riMemoEdit;
                gridViewReport.Columns["CurrentScenario"].ColumnEdit = riMemoEdit2;

                // Row auto-height lets each row grow to fit the memo editors' content, which here
                // is the single row holding every rule.
                gridViewReport.OptionsView.RowAutoHeight = true;

                // The captions name both scenarios, because the single rule row has no detail
                // level to tell them apart.
                gridViewReport.Columns["CompareScenario"].Caption = "Scenario " + m_pCompareScenarioInfo.Name;
                gridViewReport.Columns["CurrentScenario"].Caption = "Current Scenario (" + m_pCurrentScenarioInfo.Name + ")";

            }

            // ColumnByFieldName returns null when no column has that field name, so the ordering
            // field is hidden only when the bound type actually has it.
            if (gridViewReport.Columns.ColumnByFieldName(m_sOrderField) != null)
            {
                gridViewReport.Columns[m_sOrderField].Visible = false;
            }

            // The whole view is made read-only after the per-column settings, so no comparison
            // value can be edited in this grid.
            gridViewReport.OptionsBehavior.ReadOnly = true;
            // The cell-style handler is attached only when columns exist, because an empty grid
            // returns earlier in the method.
            gridViewReport.RowCellStyle += gridViewReport_RowCellStyle;
        }
    }
}
