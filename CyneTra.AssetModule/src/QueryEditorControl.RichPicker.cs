/*
 * Builds the value picker popup of an advanced query cell: a Values/Fields mode switch above a
 * list that offers either the field's candidate values or other fields as operands. Several
 * lambdas share local state: the cached result, the current mode and guard flags. Picking an item
 * writes it into the grid's active popup editor and closes the popup. Values that load later are
 * stored in m_pValueTypes and m_pAdvancedValueCandidates under the field's column key, so the next
 * popup starts from them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
namespace CyneTra.AssetModule;
public partial class QueryEditorControl : UserControl, IMessageFilter
{
    private void ConfigureRichPickerPopup(PickEdit pickEdit)
    {
        try
        {
            PopupContainerEdit pPopupEdit = pickEdit.m_pPopupEdit;
            // Each side gets a default only when it is 0; a nonzero minimum is kept. For example,
            // a minimum of 0×300 becomes 480×300.
            pPopupEdit.MinimumSize = new Size(
                Math.Max(pPopupEdit.MinimumSize.Width, pPopupEdit.MinimumSize.Width == 0 ? 480 : pPopupEdit.MinimumSize.Width),
                Math.Max(pPopupEdit.MinimumSize.Height, pPopupEdit.MinimumSize.Height == 0 ? 256 : pPopupEdit.MinimumSize.Height));

            PopupContainerControl pPopup = (PopupContainerControl)pPopupEdit.Properties.PopupControl;
            PrepareAdvancedValuePopupDefaults(pickEdit);

            ListBoxControl pList = new ListBoxControl
            {
                Dock = DockStyle.Fill
            };
            // The popup size follows the same rule: a zero side becomes 520 or 320, and any other
            // side stays as it is.
            pPopup.Size = new Size(
                Math.Max(pPopup.Size.Width, pPopup.Size.Width == 0 ? 520 : pPopup.Size.Width),
                Math.Max(pPopup.Size.Height, pPopup.Size.Height == 0 ? 320 : pPopup.Size.Height));
            pPopup.Controls.Add(pList);

            string sField = Convert.ToString(pickEdit.m_pFieldEdit.EditValue) ?? "";
            // There are value operands when the field's normalized name is in the value cache, or
            // when a candidate result is already cached with at least one value.
            bool bHasValueOperands = advancedValuePickerValueCache.ContainsKey(NormalizeFieldName(sField))
                || (m_pAdvancedValueCandidates.TryGetValue(GetAdvancedColumnKey(sField, GetAdvancedColumnDataSource(sField)), out QueryValueCandidateResult pPreloadCandidate)
                    && pPreloadCandidate.Values.Count > 0);
            bool bHasFieldOperands = GetAvailableAdvancedFieldOperands(sField).Any();
            string sMode = GetAdvancedValuePopupMode(sField, bHasValueOperands, bHasFieldOperands);
            // A cached result is shown at once; otherwise pResult stays null until Values mode
            // loads it.
            QueryValueCandidateResult? pResult = m_pAdvancedValueCandidates.TryGetValue(GetAdvancedColumnKey(sField, GetAdvancedColumnDataSource(sField)), out QueryValueCandidateResult pCachedResult) ? pCachedResult : null;
            bool bLoadingValues = false;
            bool bCommittingSelection = false;
            // This counts the nesting of code-driven list changes. While it is above zero, the
            // commit ignores the SelectedIndexChanged events that those changes raise.
            int nSelectionUpdateDepth = 0;

            void UpdateProgrammaticSelection(Action pAction)
            {
                nSelectionUpdateDepth++;
                try
                {
                    pAction();
                }
                finally
                {
                    nSelectionUpdateDepth--;
                }
            }

            Action pPopulate = () =>
            {
                pList.Items.Clear();

                // Field items store FieldOperandPrefix plus the name as their raw value and show
                // the bare name.
                if (string.Equals(sMode, "Fields", StringComparison.OrdinalIgnoreCase))
                {
                    foreach (string sFieldName in GetAvailableAdvancedFieldOperands(sField))
                    {
                        pList.Items.Add(new QueryValueDisplayItem
                        {
                            RawValue = FieldOperandPrefix + sFieldName,
                            DisplayText = sFieldName,
                            IsFieldItem = true
                        });
                    }
                }
                else
                {
                    // With no result yet, the Values list stays empty.
                    if (pResult == null) return;

                    // A result holding only sample values gets a load-all item first, ahead of the
                    // values.
                    if (pResult.IsSampleValues) pList.Items.Add(CreateLoadAllValuesItem());
                    AddAdvancedValueItems(pList.Items, pResult);
                }
            };

            Func<Task> pEnsureValuesAsync = async () =>
            {
                // bLoadingValues stops a second mode change from starting another load while the
                // first is still awaiting.
                if (pResult == null && !bLoadingValues)
                {
                    bLoadingValues = true;
                    try
                    {
                        QueryValueCandidateResult? pLoaded = await GetFieldValueListAsync(sField, false);
                        if (pLoaded != null)
                        {
                            pResult = pLoaded;
                            // The operand flag is recomputed from the loaded result, so the
                            // Fields-mode fallback below sees the new state.
                            bHasValueOperands = pResult.DisplayItems?.Count > 0 || (pResult.Values != null && pResult.Values.Count > 0);
                            TrackCategoricalValueField(sField, pResult);
                            m_pValueTypes[sField] = pResult.ValueType;
                            m_pAdvancedValueCandidates[GetAdvancedColumnKey(sField, GetAdvancedColumnDataSource(sField))] = pResult;
                        }
                    }
                    finally
                    {
                        bLoadingValues = false;
                    }
                }
            };

            Action pRefreshList = () =>
            {
                // The selection is set from the active editor's current value inside the guard, so
                // refreshing the list never commits a value.
                UpdateProgrammaticSelection(() =>
                {
                    pPopulate();
                    pList.SelectedIndex = FindAdvancedValuePopupSelectedIndex(pList, filterAdvancedQuery?.ActiveEditor);
                });
            };

            Func<QueryValueDisplayItem, Task> pCommitSelectionAsync = async pItem =>
            {
                // This skips commits caused by code and commits that arrive while another is still
                // awaiting.
                if (nSelectionUpdateDepth > 0 || bCommittingSelection || pItem == null) return;

                bCommittingSelection = true;
                try
                {
                    if (pItem.IsLoadAllValues)
                    {
                        // The load-all item asks for the list again with true. A result that comes
                        // back is marked complete, cached under the same keys as the first load
                        // and shown. The popup stays open.
                        pResult = await GetFieldValueListAsync(sField, true);
                        if (pResult != null)
                        {
                            pResult.IsSampleValues = false;
                            TrackCategoricalValueField(sField, pResult);
                            m_pValueTypes[sField] = pResult.ValueType;
                            m_pAdvancedValueCandidates[GetAdvancedColumnKey(sField, GetAdvancedColumnDataSource(sField))] = pResult;
                            pRefreshList();
                        }
                        return;
                    }

                    // A sample notice item is information only and commits nothing.
                    if (pItem.IsSampleNotice) return;

                    BaseEdit? pEditor = filterAdvancedQuery?.ActiveEditor;
                    // The value is written only when the grid's active editor is a popup editor.
                    // The field operand selection is marked or cleared first, which records
                    // whether the cell now refers to a field or to a value.
                    if (pEditor is PopupContainerEdit pAdvancedPopupEdit)
                    {
                        if (pItem.IsFieldItem)
                        {
                            MarkAdvancedFieldOperandSelection(sField, pItem.DisplayText);
                        }
                        else
                        {
                            ClearAdvancedFieldOperandSelection(sField, pItem.RawValue);
                        }
                        pAdvancedPopupEdit.EditValue = pItem.RawValue;
                        // A field item shows its name while EditValue keeps the prefixed raw
                        // value.
                        pAdvancedPopupEdit.Text = pItem.IsFieldItem ? pItem.DisplayText : pItem.RawValue;
                        pAdvancedPopupEdit.ClosePopup();
                    }
                }
                finally
                {
                    bCommittingSelection = false;
                }
            };

            // The list is filled before any handler is attached, so this first fill cannot commit
            // a value.
            pRefreshList();

            RadioGroup pModeGroup = new RadioGroup
            {
                Dock = DockStyle.Top,
                Height = 24
            };
            pModeGroup.Properties.Columns = 2;
            // The item values "Values" and "Fields" are the mode strings compared throughout this
            // method.
            pModeGroup.Properties.Items.AddRange(new[]
            {
                new RadioGroupItem("Values", "值"),
                new RadioGroupItem("Fields", "欄位")
            });
            pModeGroup.EditValue = sMode;
            pModeGroup.EditValueChanged += async delegate
            {
                sMode = Convert.ToString(pModeGroup.EditValue) ?? "Values";
                if (string.Equals(sMode, "Values", StringComparison.OrdinalIgnoreCase))
                {
                    await pEnsureValuesAsync();
                    pRefreshList();
                }
                else if (string.Equals(sMode, "Fields", StringComparison.OrdinalIgnoreCase) &&
                         !bHasFieldOperands && bHasValueOperands)
                {
                    sMode = "Values";
                    pModeGroup.SelectedIndex = 0;
                }
                else
                {
                    pRefreshList();
                }
            };

            pList.SelectedIndexChanged += async delegate
            {
                object? pSelected = pList.SelectedItem;
                if (pSelected is not QueryValueDisplayItem pItem) return;
                await pCommitSelectionAsync(pItem);
            };

            // A click also commits, so clicking the item that is already selected still writes it,
            // although the index does not change.
            pList.MouseClick += async delegate (object? pListSender, MouseEventArgs pListMouseEventArgs)
            {
                object? pSelected = pList.SelectedItem;
                if (pSelected is not QueryValueDisplayItem pItem) return;
                await pCommitSelectionAsync(pItem);
            };

            pPopup.Controls.Add(pModeGroup);

            // When the popup closes, the mode, the radio selection and the list are brought back
            // in line with the editor's current value, all inside the guard.
            pPopupEdit.QueryCloseUp += delegate
            {
                UpdateProgrammaticSelection(() =>
                {
                    sMode = GetAdvancedValuePopupMode(sField, bHasValueOperands, bHasFieldOperands, filterAdvancedQuery?.ActiveEditor);
                    pModeGroup.SelectedIndex = string.Equals(sMode, "Fields", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                    pPopulate();
                    pList.SelectedIndex = FindAdvancedValuePopupSelectedIndex(pList, filterAdvancedQuery?.ActiveEditor);
                });
            };
        }
        catch (Exception ex)
        {
            // A failure is logged to both logs and is not rethrown, so the popup keeps whatever
            // parts were set up before the failure.
            PluginServices.WriteLog($"{className}.ConfigureRichPickerPopup failed: site=configure, exception={ex}", LogLevel.Error);
            AdvancedUiLogError($"{className}.ConfigureRichPickerPopup", "configure", ex);
        }
    }
}
