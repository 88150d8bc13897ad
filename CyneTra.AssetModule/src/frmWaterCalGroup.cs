/*
 * Edits the pipe, pump and valve group lists of an AssetGroupInfo through three DevExpress grids,
 * each bound straight to one of those lists. InitAsync has to run first: it stores the object,
 * fills the group-field combo from the pipe layer, creates any missing lists and binds the grids,
 * and every handler after that dereferences m_pDataInfo. Pipe records come from the pipe layer's
 * rows, read on the ArcGIS Pro worker thread, or from saved selections. Each new pipe group also
 * gets a roughness group, seeded from the model pipe's roughness. Pump and valve records come from
 * the water model, filtered by the map selection. File > Save As writes the object as JSON, and
 * File > Open reads it back through InitAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using DevExpress.Utils;
using CyneTra.Core.Calibration;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;
using CyneTra.Application;
using DevExpress.XtraBars;
using CyneTra.AssetModule.Utl;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Dialog that edits an AssetGroupInfo in place. The grids bind straight to its lists, so every
    /// load, delete and cell edit changes m_pDataInfo at once and there is no cancel step.
    /// </summary>
    internal class frmWaterCalGroup : Form
    {
        /// <summary>
        /// The only data store the handlers use. It is null until InitAsync runs, and File &gt;
        /// Open replaces it with a newly deserialized object.
        /// </summary>
        public AssetGroupInfo m_pDataInfo;
        /// <summary>
        /// Set from InitAsync's argument. It hides the pump and valve tabs, and its negation is
        /// passed to the roughness form.
        /// </summary>
        private bool m_bPipeGroupOnly = false;
        /// <summary>
        /// Cleared to false at every InitAsync, including the reload that File &gt; Open triggers.
        /// </summary>
        public bool m_bImport = false;

        public frmWaterCalGroup()
        {
          // Builds and wires the controls. The grids have no data source until InitAsync binds
          // them.
          InitializeComponent();
        }
        /// <summary>
        /// Returns false when pDataInfo is null or no asset registry info exists. Otherwise every
        /// group list is non-null afterwards. Also called again by File &gt; Open with the loaded
        /// object, which then replaces m_pDataInfo.
        /// </summary>
        public async Task<bool> InitAsync(AssetGroupInfo pDataInfo, bool bPipeGroupOnly = false)
        {

          // Resets the import flag before the null check, so it is false even when the call fails.
          m_bImport = false;
          m_pDataInfo = pDataInfo;
          m_bPipeGroupOnly = bPipeGroupOnly;
          // Must come before ReadDataAsync, which dereferences m_pDataInfo without checking.
          if (m_pDataInfo == null) return false;
          // Stops when no asset registry info is loaded. The grids then stay bound to whatever
          // they showed before.
          if (!InitControl()) return false;

          // The pump and valve pages are only hidden. Their lists are still created, bound and
          // written by Save As.
          tabPagePump.PageVisible = !m_bPipeGroupOnly;
          tabPageValve.PageVisible = !m_bPipeGroupOnly;
          
          // The result comes from ReadDataAsync, which on the current path always returns true
          // once reached.
          return await ReadDataAsync();
        }

        /// <summary>
        /// Sets up no controls. It returns true only when the AssetService singleton has registry
        /// info.
        /// </summary>
        private bool InitControl()
        {
          AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
          if (pRegInfo == null) return false;
          
          return true;
        }

        /// <summary>
        /// Fills the combo, selects the stored field, ensures the three lists exist and binds each
        /// grid to its list. InitAsync needs this order, so a reload from a file rebinds to the new
        /// object's lists.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
          // The combo must be refilled before the stored field is selected, or the item to select
          // would not be in it.
          await ResetFieldsCombo();
          
          // An empty stored field leaves the combo without a selection, and the user must pick one
          // before a layer load.
          if (!string.IsNullOrEmpty(m_pDataInfo.PipeGroupField))
            WinControl.SelectComboItem(cmbPipeGroupField, m_pDataInfo.PipeGroupField);

          // Null lists are replaced before binding so that the Load handlers add to the same list
          // object the grid shows, and RefreshData then picks up the additions.
          if (m_pDataInfo.PumpGroups == null) m_pDataInfo.PumpGroups = new List<PumpGroup>();
          // Binding the list object itself means that later Add, Remove and Clear calls on it show
          // up after RefreshData, with no rebinding needed.
          gridPump.DataSource = m_pDataInfo.PumpGroups;
          gridViewPump.OptionsSelection.MultiSelect = true;

          if (m_pDataInfo.ValveGroups == null) m_pDataInfo.ValveGroups = new List<ValveGroup>();
          gridValve.DataSource = m_pDataInfo.ValveGroups;
          gridViewValve.OptionsSelection.MultiSelect = true;

          if (m_pDataInfo.PipeGroups == null) m_pDataInfo.PipeGroups = new List<PipeGroup>();
          gridPipe.DataSource = m_pDataInfo.PipeGroups;
          gridViewPipe.OptionsSelection.MultiSelect = true;
          // The pipe grid selects single cells. The pump and valve grids keep row selection.
          gridViewPipe.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
          
          // Forces each view to re-read its list, which matters on a reload where the list
          // contents changed under an existing binding.
          gridViewPipe.RefreshData();
          gridViewValve.RefreshData();
          gridViewPump.RefreshData();
          return true;
        }

        /// <summary>
        /// Copies the combo text into PipeGroupField. Only the two pipe loading handlers call this,
        /// so the field that gets saved is whatever was chosen at the last load.
        /// </summary>
        private bool SaveData()
        {
          // Text is used rather than the selected item, so a field name typed into the box is
          // stored as well.
          m_pDataInfo.PipeGroupField = cmbPipeGroupField.Text;
          return true;
        }

        /// <summary>
        /// Rebuilds the combo items from the pipe layer's field names. It is awaited so the caller
        /// can select from the new list.
        /// </summary>
        private async Task ResetFieldsCombo()
        {
          string[] sFields = null;

          // Without a pipe layer, sFields stays null and the combo ends up empty.
          FeatureLayer layer = AssetModule.GetPipeLayer();
          if (layer != null)
            sFields = await LayerWrapper.GetGISFieldArray(layer, "", -1);

          // The clear runs before the null check, so a missing layer also removes old entries.
          cmbPipeGroupField.Items.Clear();
          // With no pipe layer or no field list the combo is left empty, not left with stale
          // fields.
          if (sFields == null)    return;

          foreach (var sName in sFields)
          {
            cmbPipeGroupField.Items.Add(sName);
          }
          
        }
        
        /// <summary>
        /// Appends pipe group records and keeps the ones already there. Only the selected features
        /// are read when the layer has a selection, otherwise the whole layer. Rows are skipped
        /// when the asset ID is empty, already grouped, missing from the model or inactive.
        /// </summary>
        private async void btnPipeLoad_Click(object sender, EventArgs e)
        {
          // Registry info is read again here, because the asset ID field name comes from it.
          AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
          if (pRegInfo == null) return;
          
          // The field is the combo text at click time, not the stored PipeGroupField.
          string sField = cmbPipeGroupField.Text;
          if (string.IsNullOrWhiteSpace(sField))
          {
            ServiceModule.ShowMsg("Please select a pipe group field.", MessageCategory.Error);
            return;
          }

          // Stored before the lookups so the chosen field is kept even when a later check stops
          // the load.
          SaveData();
          
          FeatureLayer layer = AssetModule.GetPipeLayer();
          if (layer == null) return;
          
          // A field index, later used to read each row. A negative value means the layer has no
          // field with that name.
          int nGroupFld = await LayerWrapper.FindFieldAsync(layer, sField);
          if (nGroupFld < 0)
          {
            ServiceModule.ShowMsg("Could not find pipe group field.", MessageCategory.Error);
            return;
          }
          // The same code 5 is passed to GetAssetIDs in the saved-selection path.
          string sAssetIDFld = pRegInfo.GetAssetIDField(5);
          if (string.IsNullOrEmpty(sAssetIDFld))
          {
            ServiceModule.ShowMsg("Pipe Asset ID field is empty.", MessageCategory.Error);
            return;
          }
          
          // A second index lookup, this time for the asset ID column, which keys both the
          // grouped-ID set and the model dictionary.
          int nAssetIDFld = await LayerWrapper.FindFieldAsync(layer, sAssetIDFld);
          if (nAssetIDFld < 0)
          {
            ServiceModule.ShowMsg("Could not find pipe asset ID field.", MessageCategory.Error);
            return;
          }

          // The model is checked before any row is read, so a missing model adds nothing and shows
          // an error.
          WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
          if (pModelInfo == null || pModelInfo.Pipes == null)
          {
            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
            return;
          }
          // Keyed by asset ID. It serves both the active check and the roughness lookup, so the
          // key check below must come before the roughness read.
          Dictionary< string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();

          // Holds the IDs grouped before this load. Records added below are not put into it.
          HashSet<string> pPipeIDSet = m_pDataInfo.GetPipeIDSet();
          // These null checks keep the Add calls inside the worker lambda from failing.
          if (m_pDataInfo.PipeGroups == null) m_pDataInfo.PipeGroups = new List<PipeGroup>();
          
          if (m_pDataInfo.RoughnessGroups == null) m_pDataInfo.RoughnessGroups = new List<RoughnessGroup>();
          
          // Declared outside the lambda so that both search attempts inside QueuedTask.Run can
          // assign it.
          RowCursor pAssetCursor = null;
          
          // ArcGIS Pro needs selection and cursor access on its main CIM thread. The lists are
          // filled there, and the grid is refreshed only after the await, back on the UI thread.
          await QueuedTask.Run(async () =>
              {
                // When the layer has a non-empty selection, only those rows are read. For example,
                // 3 selected of 500 features gives 3 candidate rows.
                var pSelection = layer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                  pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }

                // Also covers a selected-feature search that returned no cursor: it falls back to
                // searching the whole layer.
                if (pAssetCursor == null)
                {
                  pAssetCursor = await LayerWrapper.Search(layer);
                }

                // Nothing is added without a cursor, but the grid is still refreshed after the
                // await.
                if (pAssetCursor == null) return;

                // Each row goes through four filters in turn: an empty asset ID, an asset already
                // grouped, an asset absent from the model, and an inactive asset. Only a row that
                // passes all four becomes a record.
                while (pAssetCursor.MoveNext())
                {
                  Row pRow = pAssetCursor.Current;

                  // The asset ID is read by the column index found before the thread switch.
                  string sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                  if (string.IsNullOrEmpty(sAssetID)) continue;

                  // Check if the pipe is already grouped
                  if (pPipeIDSet.Contains(sAssetID)) continue;

                  //Check if active
                  if (!pPipeDict.ContainsKey(sAssetID) || !pPipeDict[sAssetID].Active) continue;

                  // The group name is the raw value of the chosen field in that row, converted to
                  // a string.
                  string sGroup = StringHandling.DBObj2Str(pRow[nGroupFld]);
                  // Pipes with an empty group value all go into the catch-all group "*".
                  if (string.IsNullOrEmpty(sGroup)) sGroup = "*";
                  
                  // One record per pipe: its asset ID and its group name.
                  PipeGroup pPipeRec = new PipeGroup();
                  pPipeRec.AssetId = sAssetID;
                  pPipeRec.Group = sGroup;
                  m_pDataInfo.PipeGroups.Add(pPipeRec);

                  // A roughness group takes the roughness of the first pipe read into it. For
                  // example, if pipe A (130) and then pipe B (110) are both in "CI", the "CI"
                  // group gets 130.
                  if (!m_pDataInfo.RoughnessGroups.Any(p=>p.Group == sGroup))
                  {
                    // Not rounded here, unlike the saved-selection path.
                    double rRoughness = pPipeDict[sAssetID].Roughness;
                    // A group name that already exists from an earlier load or file keeps its old
                    // roughness. For example, after a file sets "CI" to 120, a new CI pipe at 130
                    // does not change it.
                    m_pDataInfo.RoughnessGroups.Add(
                        new RoughnessGroup() { Group = sGroup, Roughness = rRoughness } );
                  }
                }
              }
          );
          
          // Runs after the worker has finished, so every record added there is shown.
          gridViewPipe.RefreshData();
        }
        
        /// <summary>
        /// Makes one pipe group per chosen saved selection, named after the selection, holding its
        /// active model pipes that were not grouped before this run.
        /// </summary>
        private void mnuGroupBySelection_Click(object sender, EventArgs e)
        {
          // A missing registry stops this path too, even though only the model is read below.
          AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
          if (pRegInfo == null) return;

          // Stores the current combo text, though this path groups by selection name and not by
          // field.
          SaveData();
          
          WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
          if (pModelInfo == null || pModelInfo.Pipes == null)
          {
            ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
            return;
          }

          // When the picker's Init returns false, no dialog opens and nothing changes.
          frmSelectSavedSelection pForm = new frmSelectSavedSelection();
          if (!pForm.Init()) return;
          
          pForm.ShowDialog(this);

          // The picker reports acceptance through m_bOK, which is read only after the modal dialog
          // closes.
          if (!pForm.m_bOK) return;

          // The names of the chosen saved selections. An empty list ends the run with no grid
          // refresh.
          List<string> pIDs = pForm.m_sIDs;
          if (pIDs == null || pIDs.Count < 1) return;
          Dictionary< string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();

          // Like the layer load, this holds the IDs grouped before this run and is not updated
          // below.
          HashSet<string> pPipeIDSet = m_pDataInfo.GetPipeIDSet();
          if (m_pDataInfo.PipeGroups == null) m_pDataInfo.PipeGroups = new List<PipeGroup>();
          
          if (m_pDataInfo.RoughnessGroups == null) m_pDataInfo.RoughnessGroups = new List<RoughnessGroup>();

          foreach (string sName in pIDs)
          {
            if (string.IsNullOrEmpty(sName)) continue;
            // A name with no stored selection info is skipped without a message.
            SelectionInfo pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(sName);
            if (pSelectionInfo == null)
            {
              continue;
            }

            // The pipe asset IDs in that saved selection. An empty or null set skips the whole
            // selection.
            HashSet< string > sAssetIDSet = pSelectionInfo.GetAssetIDs(5);

            if (sAssetIDSet == null || sAssetIDSet.Count < 1)
            {
              continue;
            }

            // The group name is the selection name, so choosing "Zone A" and "Zone B" makes two
            // groups named after them.
            string sGroup = sName;
            if (string.IsNullOrEmpty(sGroup)) sGroup = "*";
            
            // The inner loop uses the same skip rules as the layer load, applied to IDs from the
            // selection rather than from layer rows.
            foreach (string sAssetID in sAssetIDSet)
            {
              if (string.IsNullOrEmpty(sAssetID)) continue;

              // Check if the pipe is already grouped
              if (pPipeIDSet.Contains(sAssetID)) continue;

              //Check if active
              if (!pPipeDict.ContainsKey(sAssetID)) continue;
              // Checked after the key test, so the indexer never sees an asset ID that is not in
              // the model.
              if (!pPipeDict[sAssetID].Active) continue;
                
              // Built the same way as in the layer load.
              PipeGroup pPipeRec = new PipeGroup();
              pPipeRec.AssetId = sAssetID;
              pPipeRec.Group = sGroup;
              m_pDataInfo.PipeGroups.Add(pPipeRec);

              // Only the first qualifying pipe of a new group sets its roughness, which is rounded
              // below.
              if (!m_pDataInfo.RoughnessGroups.Any(p => p.Group == sGroup))
              {
                double rRoughness = pPipeDict[sAssetID].Roughness;
                // Math.Round with no mode rounds halves to even: 120.5 becomes 120, 121.5 becomes
                // 122 and 130.4 becomes 130.
                rRoughness = Math.Round(rRoughness, 0);
                  m_pDataInfo.RoughnessGroups.Add(
                    new RoughnessGroup() { Group = sGroup, Roughness = rRoughness });
              }
            }
          }
          
          // Refreshed once after every selection has been handled.
          gridViewPipe.RefreshData();
        }

        private void btnPipeClear_Click(object sender, EventArgs e)
        {
          // With a null or empty list no prompt appears, and roughness groups are left as they
          // are.
          if (m_pDataInfo.PipeGroups != null && m_pDataInfo.PipeGroups.Count > 0)
          {
            DialogResult dlgResult = MessageBox.Show("Do you want to clear all pipe group data?", "Calibration",
                MessageBoxButtons.YesNoCancel);
            // Only Yes goes on. No and Cancel both leave the data unchanged.
            if (dlgResult != DialogResult.Yes) return;

            // Clears the bound list itself, so the grid empties on refresh without any rebinding.
            m_pDataInfo.PipeGroups.Clear();
            gridViewPipe.RefreshData();

            // Roughness groups are built from pipe groups, so they are cleared together. No grid
            // on this form shows them.
            if (m_pDataInfo.RoughnessGroups != null) m_pDataInfo.RoughnessGroups.Clear();
          }
        }
        
          /// <summary>
          /// Removes only the focused row, even when several cells are selected. Roughness groups
          /// are left as they are.
          /// </summary>
          private void btnDelete_Click(object sender, EventArgs e)
          {
            // Null when the grid has no focused row, for example when it is empty.
            if (gridViewPipe.GetFocusedRow() == null)
              return;

            // A focused row that is not a PipeGroup makes the cast give null, and nothing is
            // deleted.
            PipeGroup pRecord = gridViewPipe.GetFocusedRow() as PipeGroup;
            if (pRecord == null) return;

            DialogResult dlgResult = MessageBox.Show("Do you want to delete the active pipe group record?", "Calibration",
                MessageBoxButtons.YesNoCancel);
            if (dlgResult != DialogResult.Yes) return;

            if (m_pDataInfo.PipeGroups != null)
            {
              // List.Remove drops the first item equal to the focused record. Other rows with the
              // same asset ID stay.
              m_pDataInfo.PipeGroups.Remove(pRecord);
              gridViewPipe.RefreshData();
            }
          }


        /// <summary>
        /// Adds active PRV valves that have an asset ID. When valve assets are selected on the map
        /// only those are taken, otherwise all of them.
        /// </summary>
        private async void btnValveLoad_Click(object sender, EventArgs e)
        {
          // Valves are taken only from the model, not from a layer cursor, so no QueuedTask is
          // needed here.
          WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
          if (pModelInfo == null || pModelInfo.Valves == null || pModelInfo.Valves.Count < 1)
          {
            ServiceModule.ShowMsg("Valve data is empty.", MessageCategory.Error);
            return;
          }
          
          bool bAssetSelected = false;
          // Asks for the map's selected asset IDs with code 4. The pump load uses 3.
          var pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(4);
          // A null or empty set means that no valve is selected, and every valve is then a
          // candidate.
          if (pSelectedIDSet != null && pSelectedIDSet.Count > 0)
            bAssetSelected = true;

          if (m_pDataInfo.ValveGroups == null) m_pDataInfo.ValveGroups = new List<ValveGroup>();
          
          foreach (var item in pModelInfo.Valves)
          {
            if (!item.Active) continue;
            if (string.IsNullOrEmpty(item.AssetId)) continue;
            // Checked before the selection test, so a selected valve of another type is still
            // skipped.
            if (item.ValveType != ValveType.PRV) continue;
            if (bAssetSelected)
            {
              if (!pSelectedIDSet.Contains(item.AssetId))
              {
                continue;
              }
            }

            // The check runs against the list being filled, so a valve listed twice in the model
            // is still added once.
            if (m_pDataInfo.ValveGroups.Any(p => p.AssetId == item.AssetId))
            {
              continue;
            }

            // A new valve record carries only the asset ID. Its other values are whatever
            // ValveGroup's constructor sets.
            m_pDataInfo.ValveGroups.Add(new ValveGroup(item.AssetId));
          }
          
          // Refreshed even when nothing was added.
          gridViewValve.RefreshData();
        }

        private void btnValveClear_Click(object sender, EventArgs e)
        {
          // With no valve records, the button does nothing and shows no prompt.
          if (m_pDataInfo.ValveGroups != null && m_pDataInfo.ValveGroups.Count > 0)
          {
            DialogResult dlgResult = MessageBox.Show("Do you want to clear all valve group data?", "Calibration",
                MessageBoxButtons.YesNoCancel);
            if (dlgResult != DialogResult.Yes) return;

            // Clears only the valve list. Pipe, pump and roughness groups stay.
            m_pDataInfo.ValveGroups.Clear();
            gridViewValve.RefreshData();
          }
        }

        private void btnValveDelete_Click(object sender, EventArgs e)
        {
          // Same focused-row pattern as the pipe delete, applied to the valve grid.
          if (gridViewValve.GetFocusedRow() == null)
            return;

          ValveGroup pRecord = gridViewValve.GetFocusedRow() as ValveGroup;
          if (pRecord == null) return;

          DialogResult dlgResult = MessageBox.Show("Do you want to delete the active valve group record?", "Calibration",
              MessageBoxButtons.YesNoCancel);
          if (dlgResult != DialogResult.Yes) return;

          if (m_pDataInfo.ValveGroups != null)
          {
            // Removes the first record equal to the focused one, then refreshes the view.
            m_pDataInfo.ValveGroups.Remove(pRecord);
            gridViewValve.RefreshData();
          }
        }

        /// <summary>
        /// Opens the roughness editor on the current object. Its second argument is true unless the
        /// form is in pipe-only mode.
        /// </summary>
        private void btnRoughness_Click(object sender, EventArgs e)
        {
          if (m_pDataInfo == null) return;

          frmWaterCalRoughness pForm = new frmWaterCalRoughness();
          // If Init returns false, the editor is not shown.
          if (!pForm.Init(m_pDataInfo, !m_bPipeGroupOnly)) return;

          pForm.ShowDialog(this);
        }
        /// <summary>
        /// Same rules as the valve load but with every pump type. A pump is matched against the
        /// current list by AssetId.
        /// </summary>
        private async void btnPumpLoad_Click(object sender, EventArgs e)
        {
          // Pumps come from the model's pump list. An empty list shows an error and adds nothing.
          WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
          if (pModelInfo == null || pModelInfo.Pumps == null || pModelInfo.Pumps.Count < 1)
          {
            ServiceModule.ShowMsg("Pump data is empty.", MessageCategory.Error);
            return;
          }
          
          bool bAssetSelected = false;
          // Code 3 selects pump assets, and the same empty-means-all rule applies.
          var pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(3);
          if (pSelectedIDSet != null && pSelectedIDSet.Count > 0)
            bAssetSelected = true;

          if (m_pDataInfo.PumpGroups == null) m_pDataInfo.PumpGroups = new List<PumpGroup>();
          
          foreach (var item in pModelInfo.Pumps)
          {
            if (!item.Active) continue;
            if (string.IsNullOrEmpty(item.AssetId)) continue;

            if (bAssetSelected)
            {
              if (!pSelectedIDSet.Contains(item.AssetId))
              {
                continue;
              }
            }

            // Any over the list gives one record per asset ID. For example, with P1 already
            // listed, loading P1 and P2 adds only P2.
            if (m_pDataInfo.PumpGroups.Any(p => p.AssetId == item.AssetId))
            {
              continue;
            }

            // A new pump record holds only the asset ID, as the constructor sets it.
            m_pDataInfo.PumpGroups.Add(new PumpGroup(item.AssetId));
          }
          
          gridViewPump.RefreshData();
        }
        
        private void btnPumpDelete_Click(object sender, EventArgs e)
        {
          // Same focused-row pattern as the other delete handlers, applied to the pump grid.
          if (gridViewPump.GetFocusedRow() == null)
            return;

          PumpGroup pRecord = gridViewPump.GetFocusedRow() as PumpGroup;
          if (pRecord == null) return;

          DialogResult dlgResult = MessageBox.Show("Do you want to delete the active pump group record?", "Calibration",
              MessageBoxButtons.YesNoCancel);
          if (dlgResult != DialogResult.Yes) return;

          if (m_pDataInfo.PumpGroups != null)
          {
            // Removes the first record equal to the focused one.
            m_pDataInfo.PumpGroups.Remove(pRecord);
            gridViewPump.RefreshData();
          }
        }

        private void btnPumpClear_Click(object sender, EventArgs e)
        {
          // With no pump records, nothing is asked and nothing changes.
          if (m_pDataInfo.PumpGroups != null && m_pDataInfo.PumpGroups.Count > 0)
          {
            DialogResult dlgResult = MessageBox.Show("Do you want to clear all pump group data?", "Calibration",
                MessageBoxButtons.YesNoCancel);
            if (dlgResult != DialogResult.Yes) return;

            // Clears only the pump list bound to gridPump.
            m_pDataInfo.PumpGroups.Clear();
            gridViewPump.RefreshData();
          }
        }

        private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
        {
          // The bulk editor is given the pipe grid view rather than the list, so it works on
          // whatever that view exposes.
          frmBulkEditing pForm = new frmBulkEditing();
          // If Init returns false, the editor is not shown.
          if (!pForm.Init(gridViewPipe)) return;

          pForm.ShowDialog(this);
        }

        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
          // The field calculator also receives the pipe view. It does not get the pump or valve
          // grids.
          frmFieldCalculator pForm = new frmFieldCalculator();
          if (!pForm.Init(gridViewPipe)) return;

          pForm.ShowDialog(this);
        }

        /// <summary>
        /// Only the pipe tab's tool strip is wired here. Tool strip items take no focus, so
        /// Validate() makes the focused control run its validation, which lets a pending grid edit
        /// be committed.
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
          Validate();
        }

        /// <summary>
        /// Writes the whole AssetGroupInfo as JSON, pump and valve lists included even when their
        /// pages are hidden. An existing file is overwritten.
        /// </summary>
        private void mnuSave_Click(object sender, EventArgs e)
        {
          SaveFileDialog saveFileDialog1 = new SaveFileDialog();
          // The first filter entry offers *.group files, and FilterIndex 1 selects it.
          saveFileDialog1.Filter = "Grouping Data (*.group)|*.group;|All files (*.*)|*.*";
          saveFileDialog1.FilterIndex = 1;
          saveFileDialog1.RestoreDirectory = true;
          if (saveFileDialog1.ShowDialog() == DialogResult.OK)
          {
            // Formatting.None writes the JSON on a single line.
            string sJson = JsonConvert.SerializeObject(m_pDataInfo, Formatting.None);
            // The path is the one the dialog returned, used as given.
            string sFilePath = saveFileDialog1.FileName;
              
            if (string.IsNullOrEmpty(sJson)) return;

            // WriteAllText creates the file, or replaces its whole content.
            System.IO.File.WriteAllText(sFilePath, sJson);
          }
        }

        /// <summary>
        /// Replaces the current grouping data with the file's content after a Yes. The current
        /// pipe-only mode is kept.
        /// </summary>
        private void mnuOpen_Click(object sender, EventArgs e)
        {
          OpenFileDialog fileDialog = new OpenFileDialog();
          fileDialog.Filter = "Grouping Data (*.group)|*.group;|All files (*.*)|*.*";
          fileDialog.FilterIndex = 1;
          fileDialog.RestoreDirectory = true;
          // A cancelled file dialog leaves everything unchanged.
          if (fileDialog.ShowDialog() != DialogResult.OK) return;

          string sMsg = "Do you want to overwrite your grouping data with this file?";
          // Only Yes continues. No and Cancel keep the current data.
          DialogResult result = MessageBox.Show(sMsg, "Calibration", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
          if (result != DialogResult.Yes) return;

          // The wait cursor is reset in the finally block, on every exit path of the try.
          Cursor.Current = Cursors.WaitCursor;
          try
          {
            string sFilePath = fileDialog.FileName;
            // The using block closes the reader when the read ends.
            using (StreamReader file = new StreamReader(sFilePath))
            {
              string sJson = file.ReadToEnd();
              
              // Lists that are missing in the JSON come back null, and InitAsync then creates them
              // empty.
              var pInfo = JsonConvert.DeserializeObject<AssetGroupInfo>(sJson);
              // A file that deserializes to null leaves the current data and grids unchanged.
              if (pInfo != null)
              {
                // InitAsync takes the loaded object, refills the field combo and rebinds all three
                // grids to the object's lists.
                InitAsync(pInfo, m_bPipeGroupOnly);
              }
            }
            
          }
          catch (Exception exc)
          {
            // A read or parse error is shown and the current data is kept.
            ServiceModule.ShowMsg("Errors during reading Grouping Data file. " + exc.Message, MessageCategory.Error);
            return;
          }
          finally
          {
            Cursor.Current = Cursors.Default;
          }

        }

        /// <summary>
        /// Holds designer components so that Dispose can release them with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Standard form disposal: the components container is disposed first, then the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
          if (disposing && (components != null))
          {
            components.Dispose();
          }
          base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. It wires the split buttons through ButtonClick, so clicking the main
        /// part of Load reads the layer while the drop-down item runs group-by-selection.
        /// </summary>
        private void InitializeComponent()
        {
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWaterCalGroup));
          this.gridPipe = new DevExpress.XtraGrid.GridControl();
          this.gridViewPipe = new DevExpress.XtraGrid.Views.Grid.GridView();
          this.toolStrip1 = new System.Windows.Forms.ToolStrip();
          this.lblGroupField = new System.Windows.Forms.ToolStripLabel();
          this.cmbPipeGroupField = new System.Windows.Forms.ToolStripComboBox();
          this.btnPipeLoad = new System.Windows.Forms.ToolStripSplitButton();
          this.mnuGroupBySelection = new System.Windows.Forms.ToolStripMenuItem();
          this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
          this.btnClear = new System.Windows.Forms.ToolStripButton();
          this.btnAdd = new System.Windows.Forms.ToolStripButton();
          this.btnDelete = new System.Windows.Forms.ToolStripButton();
          this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
          this.btnBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
          this.mnuFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
          this.btnRoughness = new System.Windows.Forms.ToolStripButton();
          this.gridPump = new DevExpress.XtraGrid.GridControl();
          this.gridViewPump = new DevExpress.XtraGrid.Views.Grid.GridView();
          this.toolStrip3 = new System.Windows.Forms.ToolStrip();
          this.btnPumpLoad = new System.Windows.Forms.ToolStripButton();
          this.btnPumpDelete = new System.Windows.Forms.ToolStripButton();
          this.btnPumpClear = new System.Windows.Forms.ToolStripButton();
          this.gridValve = new DevExpress.XtraGrid.GridControl();
          this.gridViewValve = new DevExpress.XtraGrid.Views.Grid.GridView();
          this.toolStrip2 = new System.Windows.Forms.ToolStrip();
          this.btnVavleLoad = new System.Windows.Forms.ToolStripButton();
          this.btnValveDelete = new System.Windows.Forms.ToolStripButton();
          this.btnValveClear = new System.Windows.Forms.ToolStripButton();
          this.menuStrip1 = new System.Windows.Forms.MenuStrip();
          this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
          this.mnuSave = new System.Windows.Forms.ToolStripMenuItem();
          this.tab = new DevExpress.XtraTab.XtraTabControl();
          this.tabPagePipe = new DevExpress.XtraTab.XtraTabPage();
          this.tabPagePump = new DevExpress.XtraTab.XtraTabPage();
          this.tabPageValve = new DevExpress.XtraTab.XtraTabPage();
          ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).BeginInit();
          this.toolStrip1.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.gridPump)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.gridViewPump)).BeginInit();
          this.toolStrip3.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.gridValve)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).BeginInit();
          this.toolStrip2.SuspendLayout();
          this.menuStrip1.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
          this.tab.SuspendLayout();
          this.tabPagePipe.SuspendLayout();
          this.tabPagePump.SuspendLayout();
          this.tabPageValve.SuspendLayout();
          this.SuspendLayout();
          // 
          // gridPipe
          // 
          this.gridPipe.Dock = System.Windows.Forms.DockStyle.Fill;
          this.gridPipe.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
          this.gridPipe.Location = new System.Drawing.Point(0, 38);
          this.gridPipe.MainView = this.gridViewPipe;
          this.gridPipe.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
          this.gridPipe.Name = "gridPipe";
          this.gridPipe.Size = new System.Drawing.Size(862, 378);
          this.gridPipe.TabIndex = 24;
          this.gridPipe.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPipe});
          // 
          // gridViewPipe
          // 
          this.gridViewPipe.DetailHeight = 437;
          this.gridViewPipe.GridControl = this.gridPipe;
          this.gridViewPipe.Name = "gridViewPipe";
          // 
          // toolStrip1
          // 
          this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
          this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblGroupField,
            this.cmbPipeGroupField,
            this.btnPipeLoad,
            this.toolStripSeparator2,
            this.btnClear,
            this.btnAdd,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnBulkEditing,
            this.btnRoughness});
          this.toolStrip1.Location = new System.Drawing.Point(0, 0);
          this.toolStrip1.Name = "toolStrip1";
          this.toolStrip1.Padding = new System.Windows.Forms.Padding(5);
          this.toolStrip1.Size = new System.Drawing.Size(862, 38);
          this.toolStrip1.TabIndex = 23;
          this.toolStrip1.Text = "toolStrip1";
          this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
          // 
          // lblGroupField
          // 
          this.lblGroupField.Name = "lblGroupField";
          this.lblGroupField.Size = new System.Drawing.Size(122, 25);
          this.lblGroupField.Text = "Pipe Group Field:";
          // 
          // cmbPipeGroupField
          // 
          this.cmbPipeGroupField.DropDownWidth = 200;
          this.cmbPipeGroupField.Name = "cmbPipeGroupField";
          this.cmbPipeGroupField.Size = new System.Drawing.Size(140, 28);
          // 
          // btnPipeLoad
          // 
          this.btnPipeLoad.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuGroupBySelection});
          this.btnPipeLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeLoad.Image")));
          this.btnPipeLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnPipeLoad.Name = "btnPipeLoad";
          this.btnPipeLoad.Size = new System.Drawing.Size(81, 25);
          this.btnPipeLoad.Text = "Load";
          this.btnPipeLoad.ButtonClick += new System.EventHandler(this.btnPipeLoad_Click);
          // 
          // mnuGroupBySelection
          // 
          this.mnuGroupBySelection.Name = "mnuGroupBySelection";
          this.mnuGroupBySelection.Size = new System.Drawing.Size(268, 26);
          this.mnuGroupBySelection.Text = "Group by Saved Selections";
          this.mnuGroupBySelection.Click += new System.EventHandler(this.mnuGroupBySelection_Click);
          // 
          // toolStripSeparator2
          // 
          this.toolStripSeparator2.Name = "toolStripSeparator2";
          this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
          this.toolStripSeparator2.Visible = false;
          // 
          // btnClear
          // 
          this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
          this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnClear.Name = "btnClear";
          this.btnClear.Size = new System.Drawing.Size(67, 25);
          this.btnClear.Text = "Clear";
          this.btnClear.Click += new System.EventHandler(this.btnPipeClear_Click);
          // 
          // btnAdd
          // 
          this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
          this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnAdd.Name = "btnAdd";
          this.btnAdd.Size = new System.Drawing.Size(61, 24);
          this.btnAdd.Text = "Add";
          this.btnAdd.Visible = false;
          // 
          // btnDelete
          // 
          this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
          this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnDelete.Name = "btnDelete";
          this.btnDelete.Size = new System.Drawing.Size(77, 25);
          this.btnDelete.Text = "Delete";
          this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
          // 
          // toolStripSeparator1
          // 
          this.toolStripSeparator1.Name = "toolStripSeparator1";
          this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
          // 
          // btnBulkEditing
          // 
          this.btnBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFieldCalculator});
          this.btnBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBulkEditing.Image")));
          this.btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnBulkEditing.Name = "btnBulkEditing";
          this.btnBulkEditing.Size = new System.Drawing.Size(127, 25);
          this.btnBulkEditing.Text = "Bulk Editing";
          this.btnBulkEditing.ButtonClick += new System.EventHandler(this.btnBulkEditing_ButtonClick);
          // 
          // mnuFieldCalculator
          // 
          this.mnuFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuFieldCalculator.Image")));
          this.mnuFieldCalculator.Name = "mnuFieldCalculator";
          this.mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
          this.mnuFieldCalculator.Text = "Field Calculator";
          this.mnuFieldCalculator.Click += new System.EventHandler(this.mnuFieldCalculator_Click);
          // 
          // btnRoughness
          // 
          this.btnRoughness.Image = ((System.Drawing.Image)(resources.GetObject("btnRoughness.Image")));
          this.btnRoughness.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnRoughness.Name = "btnRoughness";
          this.btnRoughness.Size = new System.Drawing.Size(104, 25);
          this.btnRoughness.Text = "Roughness";
          this.btnRoughness.Click += new System.EventHandler(this.btnRoughness_Click);
          // 
          // gridPump
          // 
          this.gridPump.Dock = System.Windows.Forms.DockStyle.Fill;
          this.gridPump.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
          this.gridPump.Location = new System.Drawing.Point(0, 37);
          this.gridPump.MainView = this.gridViewPump;
          this.gridPump.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
          this.gridPump.Name = "gridPump";
          this.gridPump.Padding = new System.Windows.Forms.Padding(5);
          this.gridPump.Size = new System.Drawing.Size(1406, 554);
          this.gridPump.TabIndex = 28;
          this.gridPump.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPump});
          // 
          // gridViewPump
          // 
          this.gridViewPump.DetailHeight = 437;
          this.gridViewPump.GridControl = this.gridPump;
          this.gridViewPump.Name = "gridViewPump";
          // 
          // toolStrip3
          // 
          this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
          this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPumpLoad,
            this.btnPumpDelete,
            this.btnPumpClear});
          this.toolStrip3.Location = new System.Drawing.Point(0, 0);
          this.toolStrip3.Name = "toolStrip3";
          this.toolStrip3.Padding = new System.Windows.Forms.Padding(5);
          this.toolStrip3.Size = new System.Drawing.Size(1406, 37);
          this.toolStrip3.TabIndex = 27;
          this.toolStrip3.Text = "toolStrip3";
          // 
          // btnPumpLoad
          // 
          this.btnPumpLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnPumpLoad.Image")));
          this.btnPumpLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnPumpLoad.Name = "btnPumpLoad";
          this.btnPumpLoad.Size = new System.Drawing.Size(66, 24);
          this.btnPumpLoad.Text = "Load";
          this.btnPumpLoad.Click += new System.EventHandler(this.btnPumpLoad_Click);
          // 
          // btnPumpDelete
          // 
          this.btnPumpDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnPumpDelete.Image")));
          this.btnPumpDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnPumpDelete.Name = "btnPumpDelete";
          this.btnPumpDelete.Size = new System.Drawing.Size(77, 24);
          this.btnPumpDelete.Text = "Delete";
          this.btnPumpDelete.Click += new System.EventHandler(this.btnPumpDelete_Click);
          // 
          // btnPumpClear
          // 
          this.btnPumpClear.Image = ((System.Drawing.Image)(resources.GetObject("btnPumpClear.Image")));
          this.btnPumpClear.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnPumpClear.Name = "btnPumpClear";
          this.btnPumpClear.Size = new System.Drawing.Size(67, 24);
          this.btnPumpClear.Text = "Clear";
          this.btnPumpClear.Click += new System.EventHandler(this.btnPumpClear_Click);
          // 
          // gridValve
          // 
          this.gridValve.Dock = System.Windows.Forms.DockStyle.Fill;
          this.gridValve.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
          this.gridValve.Location = new System.Drawing.Point(0, 0);
          this.gridValve.MainView = this.gridViewValve;
          this.gridValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
          this.gridValve.Name = "gridValve";
          this.gridValve.Padding = new System.Windows.Forms.Padding(5);
          this.gridValve.Size = new System.Drawing.Size(862, 416);
          this.gridValve.TabIndex = 26;
          this.gridValve.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewValve});
          // 
          // gridViewValve
          // 
          this.gridViewValve.DetailHeight = 437;
          this.gridViewValve.GridControl = this.gridValve;
          this.gridViewValve.Name = "gridViewValve";
          // 
          // toolStrip2
          // 
          this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
          this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnVavleLoad,
            this.btnValveDelete,
            this.btnValveClear});
          this.toolStrip2.Location = new System.Drawing.Point(0, 0);
          this.toolStrip2.Name = "toolStrip2";
          this.toolStrip2.Padding = new System.Windows.Forms.Padding(5);
          this.toolStrip2.Size = new System.Drawing.Size(862, 37);
          this.toolStrip2.TabIndex = 25;
          this.toolStrip2.Text = "toolStrip2";
          // 
          // btnVavleLoad
          // 
          this.btnVavleLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnVavleLoad.Image")));
          this.btnVavleLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnVavleLoad.Name = "btnVavleLoad";
          this.btnVavleLoad.Size = new System.Drawing.Size(66, 24);
          this.btnVavleLoad.Text = "Load";
          this.btnVavleLoad.Click += new System.EventHandler(this.btnValveLoad_Click);
          // 
          // btnValveDelete
          // 
          this.btnValveDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnValveDelete.Image")));
          this.btnValveDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnValveDelete.Name = "btnValveDelete";
          this.btnValveDelete.Size = new System.Drawing.Size(77, 24);
          this.btnValveDelete.Text = "Delete";
          this.btnValveDelete.Click += new System.EventHandler(this.btnValveDelete_Click);
          // 
          // btnValveClear
          // 
          this.btnValveClear.Image = ((System.Drawing.Image)(resources.GetObject("btnValveClear.Image")));
          this.btnValveClear.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.btnValveClear.Name = "btnValveClear";
          this.btnValveClear.Size = new System.Drawing.Size(67, 24);
          this.btnValveClear.Text = "Clear";
          this.btnValveClear.Click += new System.EventHandler(this.btnValveClear_Click);
          // 
          // menuStrip1
          // 
          this.menuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
          this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
          this.menuStrip1.Location = new System.Drawing.Point(20, 5);
          this.menuStrip1.Name = "menuStrip1";
          this.menuStrip1.Size = new System.Drawing.Size(864, 28);
          this.menuStrip1.TabIndex = 27;
          this.menuStrip1.Text = "menuStrip1";
          // 
          // fileToolStripMenuItem
          // 
          this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuOpen,
            this.mnuSave});
          this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
          this.fileToolStripMenuItem.Size = new System.Drawing.Size(46, 24);
          this.fileToolStripMenuItem.Text = "File";
          // 
          // mnuOpen
          // 
          this.mnuOpen.Name = "mnuOpen";
          this.mnuOpen.Size = new System.Drawing.Size(156, 26);
          this.mnuOpen.Text = "Open ...";
          this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
          // 
          // mnuSave
          // 
          this.mnuSave.Name = "mnuSave";
          this.mnuSave.Size = new System.Drawing.Size(156, 26);
          this.mnuSave.Text = "Save As ...";
          this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
          // 
          // tab
          // 
          this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
          this.tab.Location = new System.Drawing.Point(20, 33);
          this.tab.Name = "tab";
          this.tab.SelectedTabPage = this.tabPagePipe;
          this.tab.Size = new System.Drawing.Size(864, 446);
          this.tab.TabIndex = 28;
          this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPagePipe,
            this.tabPagePump,
            this.tabPageValve});
          // 
          // tabPagePipe
          // 
          this.tabPagePipe.Controls.Add(this.gridPipe);
          this.tabPagePipe.Controls.Add(this.toolStrip1);
          this.tabPagePipe.Name = "tabPagePipe";
          this.tabPagePipe.Size = new System.Drawing.Size(862, 416);
          this.tabPagePipe.Text = "Pipe Groups";
          // 
          // tabPagePump
          // 
          this.tabPagePump.Controls.Add(this.gridPump);
          this.tabPagePump.Controls.Add(this.toolStrip3);
          this.tabPagePump.Name = "tabPagePump";
          this.tabPagePump.Size = new System.Drawing.Size(1406, 591);
          this.tabPagePump.Text = "Pump Group";
          // 
          // tabPageValve
          // 
          this.tabPageValve.Controls.Add(this.toolStrip2);
          this.tabPageValve.Controls.Add(this.gridValve);
          this.tabPageValve.Name = "tabPageValve";
          this.tabPageValve.Size = new System.Drawing.Size(862, 416);
          this.tabPageValve.Text = "Valve Group";
          // 
          // frmWaterCalGroup
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(904, 499);
          this.Controls.Add(this.tab);
          this.Controls.Add(this.menuStrip1);
          this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
          this.MainMenuStrip = this.menuStrip1;
          this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
          this.MinimizeBox = false;
          this.Name = "frmWaterCalGroup";
          this.Padding = new System.Windows.Forms.Padding(20, 5, 20, 20);
          this.ShowIcon = false;
          this.ShowInTaskbar = false;
          this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
          this.Text = "Asset Groups";
          ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).EndInit();
          this.toolStrip1.ResumeLayout(false);
          this.toolStrip1.PerformLayout();
          ((System.ComponentModel.ISupportInitialize)(this.gridPump)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.gridViewPump)).EndInit();
          this.toolStrip3.ResumeLayout(false);
          this.toolStrip3.PerformLayout();
          ((System.ComponentModel.ISupportInitialize)(this.gridValve)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).EndInit();
          this.toolStrip2.ResumeLayout(false);
          this.toolStrip2.PerformLayout();
          this.menuStrip1.ResumeLayout(false);
          this.menuStrip1.PerformLayout();
          ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
          this.tab.ResumeLayout(false);
          this.tabPagePipe.ResumeLayout(false);
          this.tabPagePipe.PerformLayout();
          this.tabPagePump.ResumeLayout(false);
          this.tabPagePump.PerformLayout();
          this.tabPageValve.ResumeLayout(false);
          this.tabPageValve.PerformLayout();
          this.ResumeLayout(false);
          this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraGrid.GridControl gridPipe;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPipe;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripLabel lblGroupField;
        /// <summary>
        /// The combo's text is the field name that the layer load reads and that SaveData stores.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox cmbPipeGroupField;
        private DevExpress.XtraGrid.GridControl gridValve;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewValve;
        private System.Windows.Forms.ToolStrip toolStrip2;
        /// <summary>
        /// Spelled as it stands here, and wired to btnValveLoad_Click.
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnVavleLoad;
        private System.Windows.Forms.ToolStripButton btnValveClear;
        private System.Windows.Forms.ToolStripButton btnValveDelete;
        private DevExpress.XtraGrid.GridControl gridPump;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPump;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnPumpLoad;
        private System.Windows.Forms.ToolStripButton btnPumpDelete;
        private System.Windows.Forms.ToolStripButton btnPumpClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnRoughness;
        private System.Windows.Forms.ToolStripSplitButton btnBulkEditing;
        private System.Windows.Forms.ToolStripMenuItem mnuFieldCalculator;
        /// <summary>
        /// A split button: its ButtonClick handler does the layer load, and its one drop-down item
        /// does the saved-selection grouping.
        /// </summary>
        private System.Windows.Forms.ToolStripSplitButton btnPipeLoad;
        private System.Windows.Forms.ToolStripMenuItem mnuGroupBySelection;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuSave;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage tabPagePipe;
        private DevExpress.XtraTab.XtraTabPage tabPagePump;
        private DevExpress.XtraTab.XtraTabPage tabPageValve;
    }
  }
