/*
 * Builds a side-by-side comparison of two scenarios' water models in the report grid, for one
 * chosen category of asset or setting. For each category the compare model's items are paired with
 * the current model's items by a shared key. Each compare item is copied through a JSON round trip
 * into a Compare* row object, and the matching current item is attached as its CurrentScenario
 * child list. Asset categories also get a nested grid level named CurrentScenario so those child
 * rows can be expanded under each compare row. After the data source is set, the main view's
 * columns are regenerated, trimmed and styled, and the view is made read-only.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.AssetModule
{
    public partial class frmScenarioComparison : System.Windows.Forms.Form
    {
        /// <summary>
        /// Sets the grid control's datasource, depending on the WaterAlternativeInformation type passed in.
        /// </summary>
        /// <param name="nType">The WaterAlternativeInformation.WaterAlternativeType to set the datasource for.</param>
        /// <param name="sCompareType">Optional. If looking at matched options, can be used to determine specific comparison.</param>
        private void SetMatchedDatasource(CyneTra.Core.Info.WaterAlternativeType nType, string sCompareType = "")
        {
            // Clears levels left by an earlier call, so switching from an asset category to a
            // settings category does not keep a stale nested view.
            gridReport.LevelTree.Nodes.Clear();
            // A fresh detail view is made on every call and is bound to gridReport. It only shows
            // rows if it is added to the level tree below.
            DevExpress.XtraGrid.Views.Grid.GridView pCurrentGridView = new DevExpress.XtraGrid.Views.Grid.GridView(gridReport);

            // This check relies on the enum order: every asset type up to and including Pipe gets
            // a nested "CurrentScenario" level, and settings types after Pipe do not. Reordering
            // the enum values changes which categories get the nested view.
            if (nType <= CyneTra.Core.Info.WaterAlternativeType.Pipe)
            {
                // The level name must match the CurrentScenario list property on the Compare* row
                // types, because the grid finds detail rows by matching the level name to the
                // relation name.
                gridReport.LevelTree.Nodes.Add("CurrentScenario", pCurrentGridView);
                pCurrentGridView.ViewCaption = "Current Scenario (" + m_pCurrentScenarioInfo.Name + ")";
            }

            // Each asset branch below follows the same steps: join on a key, copy each compare
            // item into a row object, attach the current item, and bind the rows.
            if (nType == CyneTra.Core.Info.WaterAlternativeType.Junction)
            {
                var lstCurrent = m_pCurrentModelInfo.Junctions;
                var lstCompare = m_pCompareModelInfo.Junctions;
                // An inner join on AssetId, so only junctions present in both scenarios become
                // rows, and a junction in only one scenario is left out. Duplicate keys multiply
                // rows: two current junctions with AssetId 5 and one compare junction with AssetId
                // 5 give two pairs.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,
                                            (i, j) => new { Current = i, Compare = j });

                List<CompareJunction> listJunctions = new List<CompareJunction>();

                foreach (var junction in joinedLists)
                {
                    // Serializing the compare junction and deserializing it as CompareJunction
                    // creates a new row object. Its properties are filled from the JSON properties
                    // with matching names, and setting CurrentScenario on it leaves the model's
                    // junction unchanged.
                    CompareJunction comJunction = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareJunction>(Newtonsoft.Json.JsonConvert.SerializeObject(junction.Compare));
                    // A null result means nothing was deserialized, so that pair produces no row.
                    if (comJunction == null) continue;
                    // A one-element list lets the current junction appear as a single expandable
                    // child row under its compare row.
                    comJunction.CurrentScenario = new List<CyneTra.Core.Water.Junction>() { junction.Current };

                    listJunctions.Add(comJunction);
                }

                gridReport.DataSource = listJunctions;
                // An empty typed list is enough to generate the nested view's columns from
                // Junction's properties, so they exist before the column-hiding loop further down,
                // even when there is no data.
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Junction>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Demand)
            {
                // Demands come from a GetDemandList call rather than a property, but are then
                // joined on AssetId like the other assets.
                List<CyneTra.Core.Water.Demand> lstCurrent = m_pCurrentModelInfo.GetDemandList();
                List<CyneTra.Core.Water.Demand> lstCompare = m_pCompareModelInfo.GetDemandList();

                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,

                                            (i, j) => new { Current = i, Compare = j });

                // One CompareDemand row is created per joined pair, holding the compare demand's
                // values.
                List<CompareDemand> listDemands = new List<CompareDemand>();

                foreach (var demand in joinedLists)
                {
                    CompareDemand comDemand = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareDemand>(Newtonsoft.Json.JsonConvert.SerializeObject(demand.Compare));
                    if (comDemand == null) continue;
                    comDemand.CurrentScenario = new List<CyneTra.Core.Water.Demand>() { demand.Current };

                    listDemands.Add(comDemand);
                }

                gridReport.DataSource = listDemands;
                // Builds the nested view's columns from the Demand type so the later read-only
                // hiding pass has columns to work on.
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Demand>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Tank)
            {
                List<CyneTra.Core.Water.Tank> lstCurrent = m_pCurrentModelInfo.Tanks;
                List<CyneTra.Core.Water.Tank> lstCompare = m_pCompareModelInfo.Tanks;

                // Tanks match only when the AssetId is equal in both scenarios.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,

                                            (i, j) => new { Current = i, Compare = j });

                List<CompareTank> listTanks = new List<CompareTank>();

                foreach (var tank in joinedLists)
                {
                    // The JSON round trip copies the compare tank into a separate CompareTank
                    // object.
                    CompareTank comTank = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareTank>(Newtonsoft.Json.JsonConvert.SerializeObject(tank.Compare));
                    if (comTank == null) continue;
                    comTank.CurrentScenario = new List<CyneTra.Core.Water.Tank>() { tank.Current };

                    listTanks.Add(comTank);
                }

                gridReport.DataSource = listTanks;
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Tank>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Reservoir)
            {
                List<CyneTra.Core.Water.Reservoir> lstCurrent = m_pCurrentModelInfo.Reservoirs;
                List<CyneTra.Core.Water.Reservoir> lstCompare = m_pCompareModelInfo.Reservoirs;

                // Reservoirs are paired by AssetId, and only reservoirs present in both models
                // appear.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,

                                            (i, j) => new { Current = i, Compare = j });

                List<CompareReservoir> listReservoirs = new List<CompareReservoir>();

                foreach (var reservoir in joinedLists)
                {
                    CompareReservoir comReservoir = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareReservoir>(Newtonsoft.Json.JsonConvert.SerializeObject(reservoir.Compare));
                    if (comReservoir == null) continue;
                    comReservoir.CurrentScenario = new List<CyneTra.Core.Water.Reservoir>() { reservoir.Current };

                    listReservoirs.Add(comReservoir);
                }

                gridReport.DataSource = listReservoirs;
                // Builds the nested view's columns from Reservoir's properties.
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Reservoir>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Pump)
            {
                List<CyneTra.Core.Water.Pump> lstCurrent = m_pCurrentModelInfo.Pumps;
                List<CyneTra.Core.Water.Pump> lstCompare = m_pCompareModelInfo.Pumps;

                // Pumps use the same inner join on AssetId.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,

                                            (i, j) => new { Current = i, Compare = j });

                List<ComparePump> listPumps = new List<ComparePump>();

                foreach (var pump in joinedLists)
                {
                    // The same copy-then-attach pattern, producing one ComparePump per matched
                    // pair.
                    ComparePump comPump = Newtonsoft.Json.JsonConvert.DeserializeObject<ComparePump>(Newtonsoft.Json.JsonConvert.SerializeObject(pump.Compare));
                    if (comPump == null) continue;
                    comPump.CurrentScenario = new List<CyneTra.Core.Water.Pump>() { pump.Current };

                    listPumps.Add(comPump);
                }

                gridReport.DataSource = listPumps;
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Pump>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Valve)
            {
                List<CyneTra.Core.Water.Valve> lstCurrent = m_pCurrentModelInfo.Valves;
                List<CyneTra.Core.Water.Valve> lstCompare = m_pCompareModelInfo.Valves;

                // Valves are paired by AssetId.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,

                                            (i, j) => new { Current = i, Compare = j });

                List<CompareValve> listValves = new List<CompareValve>();

                foreach (var valve in joinedLists)
                {
                    // Each compare valve is copied into its own CompareValve row.
                    CompareValve comValve = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareValve>(Newtonsoft.Json.JsonConvert.SerializeObject(valve.Compare));
                    if (comValve == null) continue;
                    comValve.CurrentScenario = new List<CyneTra.Core.Water.Valve>() { valve.Current };

                    listValves.Add(comValve);
                }

                gridReport.DataSource = listValves;
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Valve>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Pipe)
            {
                List<CyneTra.Core.Water.Pipe> lstCurrent = m_pCurrentModelInfo.Pipes;
                List<CyneTra.Core.Water.Pipe> lstCompare = m_pCompareModelInfo.Pipes;

                // Pipes are joined by AssetId.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.AssetId,
                                            j => j.AssetId,

                                            (i, j) => new { Current = i, Compare = j });

                List<ComparePipe> listPipes = new List<ComparePipe>();

                foreach (var pipe in joinedLists)
                {
                    ComparePipe comPipe = Newtonsoft.Json.JsonConvert.DeserializeObject<ComparePipe>(Newtonsoft.Json.JsonConvert.SerializeObject(pipe.Compare));
                    if (comPipe == null) continue;
                    comPipe.CurrentScenario = new List<CyneTra.Core.Water.Pipe>() { pipe.Current };

                    listPipes.Add(comPipe);
                }

                gridReport.DataSource = listPipes;
                // Generates the nested view's columns from the Pipe type.
                pCurrentGridView.PopulateColumns(new List<CyneTra.Core.Water.Pipe>());
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Pattern)
            {
                List<CyneTra.Core.Water.Pattern> lstCurrent = m_pCurrentModelInfo.Patterns;
                List<CyneTra.Core.Water.Pattern> lstCompare = m_pCompareModelInfo.Patterns;

                // Patterns are keyed by ID rather than AssetId, so a pattern's ID must be the same
                // in both scenarios for it to appear.
                var joinedLists = lstCurrent.Join(lstCompare,
                                            i => i.ID,
                                            j => j.ID,

                                            (i, j) => new { Current = i, Compare = j });

                List<ComparePattern> listPatterns = new List<ComparePattern>();

                foreach (var pattern in joinedLists)
                {
                    ComparePattern comPattern = Newtonsoft.Json.JsonConvert.DeserializeObject<ComparePattern>(Newtonsoft.Json.JsonConvert.SerializeObject(pattern.Compare));
                    if (comPattern == null) continue;
                    // Builds the one-element CurrentScenario list with an explicit Add. The result
                    // is the same as the collection initializer used in the other branches.
                    comPattern.CurrentScenario = new List<CyneTra.Core.Water.Pattern>();
                    comPattern.CurrentScenario.Add(pattern.Current);

                    listPatterns.Add(comPattern);
                }

                // No PopulateColumns call is made for the nested view here, so that view has no
                // columns of its own from this branch.
                gridReport.DataSource = listPatterns;
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Curve)
            {
                List<CyneTra.Core.Water.Curve> lstCurrent = m_pCurrentModelInfo.Curves;
                List<CyneTra.Core.Water.Curve> lstCompare = m_pCompareModelInfo.Curves;

                // Curves are also matched by ID.
                var joinedLists = lstCurrent.Join(lstCompare,
                                    i => i.ID,
                                    j => j.ID,

                                    (i, j) => new { Current = i, Compare = j });

                List<CompareCurve> listCurves = new List<CompareCurve>();

                foreach (var curve in joinedLists)
                {
                    CompareCurve comCurve = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareCurve>(Newtonsoft.Json.JsonConvert.SerializeObject(curve.Compare));
                    if (comCurve == null) continue;
                    comCurve.CurrentScenario = new List<CyneTra.Core.Water.Curve>() { curve.Current };

                    listCurves.Add(comCurve);
                }

                // The Multipliers and CurveData columns are made visible again after the
                // column-hiding pass further down.
                gridReport.DataSource = listCurves;
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Control)
            {
                // Defaults to an empty list when the model has no Controls, so the join yields
                // nothing and the grid gets an empty source instead of failing on null.
                List<ControlData> lstCurrent = new List<ControlData>();
                if (m_pCurrentModelInfo.Controls != null)
                {
                    // Grouping by AssetId turns many controls into one ControlData per asset, so
                    // the join pairs assets rather than individual controls. For example, 3
                    // current controls and 2 compare controls on asset A give one row: its compare
                    // data holds the 2 controls and its CurrentScenario holds a ControlData with
                    // the 3 controls.
                    lstCurrent = m_pCurrentModelInfo.Controls.GroupBy(p => p.AssetId).Select(r => new ControlData { AssetId = r.Key, Controls = r.ToList() }).ToList();
                }

                List<ControlData> lstCompare = new List<ControlData>();
                if (m_pCompareModelInfo.Controls != null)
                {
                    lstCompare = m_pCompareModelInfo.Controls.GroupBy(p => p.AssetId).Select(r => new ControlData { AssetId = r.Key, Controls = r.ToList() }).ToList();
                }

                // Only assets that have controls in both scenarios produce a row.
                var joinedLists = lstCurrent.Join(lstCompare,
                                    i => i.AssetId,
                                    j => j.AssetId,

                                    (i, j) => new { Current = i, Compare = j });

                List<CompareControl> listControls = new List<CompareControl>();

                foreach (var joinedList in joinedLists)
                {
                    // The whole compare ControlData, including its grouped Controls list, is
                    // copied into a CompareControl through JSON.
                    CompareControl comControl = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareControl>(Newtonsoft.Json.JsonConvert.SerializeObject(joinedList.Compare));
                    if (comControl == null) continue;
                    comControl.CurrentScenario = new List<ControlData>() { joinedList.Current };

                    listControls.Add(comControl);
                }

                gridReport.DataSource = listControls;
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Rule)
            {
                // Rules are not paired item by item. The grid gets exactly one row that holds each
                // scenario's whole RuleBasedControls value.
                List<CompareRule> listRuleBasedControls = new List<CompareRule>();

                // These values are displayed in the CompareScenario and CurrentScenario columns,
                // which get memo editors below.
                listRuleBasedControls.Add(new CompareRule() { CurrentScenario = m_pCurrentModelInfo.RuleBasedControls, CompareScenario = m_pCompareModelInfo.RuleBasedControls });

                gridReport.DataSource = listRuleBasedControls;
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Run)
            {
                // sCompareType must match one of these exact strings. With any other value,
                // including the default empty string, the Run branch leaves gridReport.DataSource
                // as the previous call set it.
                if (sCompareType == "Matched - Hydraulic")
                {
                    List<CompareOptionHydraulic> listCompareHydraulics = new List<CompareOptionHydraulic>();
                    // If the compare model has no hydraulic options, the bound list stays empty
                    // and no row is shown.
                    if (m_pCompareModelInfo.OptionHydraulic != null)
                    {
                        CompareOptionHydraulic comHydraulic = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareOptionHydraulic>(Newtonsoft.Json.JsonConvert.SerializeObject(m_pCompareModelInfo.OptionHydraulic));
                        if (comHydraulic != null)
                        {
                            // A missing current OptionHydraulic still produces a row, but without
                            // the CurrentScenario child list.
                            if (m_pCurrentModelInfo.OptionHydraulic != null) comHydraulic.CurrentScenario = new List<CyneTra.Core.Water.OptionHydraulic>() { m_pCurrentModelInfo.OptionHydraulic };

                            listCompareHydraulics.Add(comHydraulic);
                        }
                    }

                    gridReport.DataSource = listCompareHydraulics;
                }
                else if (sCompareType == "Matched - Quality")
                {
                    // Quality options follow the same rules: there is no row when the compare
                    // options are null, and no child when the current options are null.
                    List<CompareOptionQuality> listCompareQuality = new List<CompareOptionQuality>();
                    if (m_pCompareModelInfo.OptionQuality != null)
                    {
                        // The compare OptionQuality is copied into a CompareOptionQuality through
                        // a JSON round trip.
                        CompareOptionQuality comQuality = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareOptionQuality>(Newtonsoft.Json.JsonConvert.SerializeObject(m_pCompareModelInfo.OptionQuality));
                        if (comQuality != null)
                        {
                            if (m_pCurrentModelInfo.OptionQuality != null) comQuality.CurrentScenario = new List<CyneTra.Core.Water.OptionQuality>() { m_pCurrentModelInfo.OptionQuality };

                            listCompareQuality.Add(comQuality);
                        }
                    }

                    gridReport.DataSource = listCompareQuality;
                }
                else if (sCompareType == "Matched - Reaction")
                {
                    // Reaction options use the same single-row pattern.
                    List<CompareOptionReaction> listCompareReaction = new List<CompareOptionReaction>();
                    if (m_pCompareModelInfo.OptionReaction != null)
                    {
                        CompareOptionReaction comReaction = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareOptionReaction>(Newtonsoft.Json.JsonConvert.SerializeObject(m_pCompareModelInfo.OptionReaction));
                        if (comReaction != null)
                        {
                            // The current reaction options are attached only when they exist.
                            if (m_pCurrentModelInfo.OptionReaction != null) comReaction.CurrentScenario = new List<CyneTra.Core.Water.OptionReaction>() { m_pCurrentModelInfo.OptionReaction };

                            listCompareReaction.Add(comReaction);
                        }
                    }

                    gridReport.DataSource = listCompareReaction;
                }
                else if (sCompareType == "Matched - Time")
                {
                    // Time options use the same single-row pattern.
                    List<CompareOptionTime> listCompareTime = new List<CompareOptionTime>();
                    if (m_pCompareModelInfo.OptionTime != null)
                    {
                        CompareOptionTime comTime = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareOptionTime>(Newtonsoft.Json.JsonConvert.SerializeObject(m_pCompareModelInfo.OptionTime));
                        if (comTime != null)
                        {
                            // The current time options are attached only when they exist.
                            if (m_pCurrentModelInfo.OptionTime != null) comTime.CurrentScenario = new List<CyneTra.Core.Water.OptionTime>() { m_pCurrentModelInfo.OptionTime };

                            listCompareTime.Add(comTime);
                        }
                    }

                    gridReport.DataSource = listCompareTime;
                }
                else if (sCompareType == "Matched - Energy")
                {
                    // Energy options use the same single-row pattern.
                    List<CompareOptionEnergy> listCompareEnergy = new List<CompareOptionEnergy>();
                    if (m_pCompareModelInfo.OptionEnergy != null)
                    {
                        CompareOptionEnergy comEnergy = Newtonsoft.Json.JsonConvert.DeserializeObject<CompareOptionEnergy>(Newtonsoft.Json.JsonConvert.SerializeObject(m_pCompareModelInfo.OptionEnergy));
                        if (comEnergy != null)
                        {
                            // The current energy options are attached only when they exist.
                            if (m_pCurrentModelInfo.OptionEnergy != null) comEnergy.CurrentScenario = new List<CyneTra.Core.Water.OptionEnergy>() { m_pCurrentModelInfo.OptionEnergy };

                            listCompareEnergy.Add(comEnergy);
                        }
                    }

                    gridReport.DataSource = listCompareEnergy;
                }
            }

            // Refreshes, then rebuilds the main view's columns from the new data source's row
            // type, replacing the previous category's columns.
            gridViewReport.RefreshData();
            gridViewReport.PopulateColumns();

            // With no columns, the method returns here and skips the column hiding, the caption
            // setup, the read-only setting and the RowCellStyle subscription.
            if (gridViewReport.Columns == null || gridViewReport.Columns.Count < 1) return;

            // Starting at index 3 keeps the first three columns visible even when they are
            // read-only. Any later column the grid reports as read-only is hidden.
            for (int nCol = 3; nCol < gridViewReport.Columns.Count; nCol++)
            {
                if (gridViewReport.Columns[nCol].ReadOnly)
                {
                    gridViewReport.Columns[nCol].Visible = false;
                }
            }

            // The nested view is trimmed only for categories that have the CurrentScenario level.
            if (nType <= CyneTra.Core.Info.WaterAlternativeType.Pipe)
            {
                // Uses the same index-3 rule as the main view. For a nested view with no columns,
                // this loop does nothing.
                for (int nCol = 3; nCol < pCurrentGridView.Columns.Count; nCol++)
                {
                    if (pCurrentGridView.Columns[nCol].ReadOnly)
                    {
                        pCurrentGridView.Columns[nCol].Visible = false;
                    }
                }
            }

            if (nType == CyneTra.Core.Info.WaterAlternativeType.Pattern)
            {
                // Re-shows Multipliers, which the read-only pass above may have hidden.
                gridViewReport.Columns["Multipliers"].Visible = true;
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Curve)
            {
                // Re-shows CurveData for the same reason.
                gridViewReport.Columns["CurveData"].Visible = true;
            }
            else if (nType == CyneTra.Core.Info.WaterAlternativeType.Rule)
            {
                // A read-only, auto-height memo editor lets the rule text wrap over several lines
                // instead of being cut off in a single-line cell.
                DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
                repositoryItemMemoEdit.ReadOnly = true;
                repositoryItemMemoEdit.AutoHeight = true;

                // The editor is registered with the grid control so the column can use it.
                gridViewReport.GridControl.RepositoryItems.Add(repositoryItemMemoEdit);

                // A second, separate editor instance is made for the other scenario column.
                DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit repositoryItemMemoEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();
                repositoryItemMemoEdit1.ReadOnly = true;
                repositoryItemMemoEdit1.AutoHeight = true;

                gridViewReport.GridControl.RepositoryItems.Add(repositoryItemMemoEdit1);

                // Each scenario column gets its own memo editor.
                gridViewReport.Columns["CompareScenario"].ColumnEdit = repositoryItemMemoEdit;
                gridViewReport.Columns["CurrentScenario"].ColumnEdit = repositoryItemMemoEdit1;

                // RowAutoHeight lets each row grow to fit the tallest memo cell.
                gridViewReport.OptionsView.RowAutoHeight = true;

                // Renames the two rule columns so they show the scenario names instead of the
                // property names.
                gridViewReport.Columns["CompareScenario"].Caption = "Scenario " + m_pCompareScenarioInfo.Name;
                gridViewReport.Columns["CurrentScenario"].Caption = "Current Scenario (" + m_pCurrentScenarioInfo.Name + ")";
            }

            //
            //Hide " Order" columns
            //
            if (gridViewReport.Columns.ColumnByFieldName(m_sOrderField) != null)
            {
                // Hides the order column only when the grid generated one. ColumnByFieldName
                // returns null when the field is absent, so the check prevents a lookup of a
                // missing column.
                gridViewReport.Columns[m_sOrderField].Visible = false;
            }

            // Makes the whole comparison view read-only, regardless of per-column settings.
            gridViewReport.OptionsBehavior.ReadOnly = true;
            // Subscribes the cell-style handler, which runs when the grid draws each cell of this
            // view.
            gridViewReport.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(gridViewReport_RowCellStyle);
        }
    }
}
