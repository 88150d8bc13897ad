/*
 * Supplies the value editors and helper logic behind the advanced filter control
 * filterAdvancedQuery. It offers a popup list that switches between candidate values and
 * comparable field operands, a load-all flow that swaps a partial value list for a full one, and
 * background preloading of candidates. Fetched candidate lists are shared through
 * m_pAdvancedValueCandidates, keyed by GetAdvancedColumnKey(field, data source), and value types
 * through m_pValueTypes, so later editors for the same column find them already loaded. Several
 * helpers reach into the filter control and its event arguments by reflection, swallowing failures
 * and falling back to null, false or empty text. HandleAdvancedFilterChanged turns the control's
 * criteria into a QueryExpressionInfo and can write criteria back under
 * m_bRestoringAdvancedCriteria so its own echo is ignored; it then stores the expression and
 * starts preloading.
 */
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Repository;
using CyneTra.ArcGISNative;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Builds a popup editor whose list shows either value candidates or field operands for
        /// sField, with a radio group to switch between them. All mutable state lives in local
        /// variables captured by the lambdas below, so each repository item this returns keeps its
        /// own mode, loaded result and guards. A null pInitialResult is allowed; values are then
        /// fetched lazily the first time the popup opens in Values mode.
        /// </summary>
        RepositoryItem CreateAdvancedValuePopupRepositoryItem(string sField, QueryValueCandidateResult pInitialResult, bool bHasValues, bool bHasFieldOperands)
        {
            var pPopup = new PopupContainerControl
            {
                Width = 220,
                Height = 260
            };
            var pList = new ListBoxControl
            {
                Dock = DockStyle.Fill,
                BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder
            };
            var pModeGroup = new RadioGroup
            {
                Dock = DockStyle.Top,
                Height = 48
            };
            pModeGroup.Properties.Items.Add(new RadioGroupItem("Values", "Values"));
            pModeGroup.Properties.Items.Add(new RadioGroupItem("Fields", "Fields"));
            pModeGroup.SelectedIndex = 0;
            // The Fill-docked list is added before the Top-docked radio group. WinForms lays out
            // docking from the last-added control backwards, so the group takes its 48-pixel strip
            // first and the list fills the rest.
            pPopup.Controls.Add(pList);
            pPopup.Controls.Add(pModeGroup);

            var pRepositoryItem = new RepositoryItemPopupContainerEdit
            {
                PopupControl = pPopup,
                TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard
            };

            // pResult stays null until a fetch succeeds, and null is what makes pEnsureValuesAsync
            // try again. bHasValueOperands is a copy of bHasValues that the QueryPopUp handler
            // reads later.
            QueryValueCandidateResult pResult = pInitialResult;
            string sMode = "Values";
            bool bHasValueOperands = bHasValues;
            // bLoadingValues stops a second fetch from starting while one is in flight.
            // nSelectionUpdateDepth is above zero while a commit writes the owner's EditValue, and
            // the list handler returns early during that time. bCommittingSelection stops the
            // SelectedIndexChanged path and the MouseUp path from committing at the same moment.
            bool bLoadingValues = false;
            int nSelectionUpdateDepth = 0;
            bool bCommittingSelection = false;

            // The delegates are declared as null first so that each lambda can call the others,
            // for example pEnsureValuesAsync calling pPopulate.
            Action pPopulate = null;
            Func<Task> pEnsureValuesAsync = null;
            Action pRefreshList = null;
            Func<QueryValueDisplayItem, Task> pCommitSelectionAsync = null;

            // Rebuilds the list from the current sMode and pResult. Fields mode lists the operands
            // from GetAvailableAdvancedFieldOperands, flagged IsFieldItem. Values mode lists the
            // visible value items. With no values, a single localized notice item is shown
            // instead, and the selection handlers ignore it.
            pPopulate = () =>
            {
                // BeginUpdate/EndUpdate batch the clear-and-refill into one repaint.
                pList.BeginUpdate();
                pList.Items.Clear();
                if (sMode == "Fields")
                {
                    foreach (string sFieldItem in GetAvailableAdvancedFieldOperands(sField))
                    {
                        pList.Items.Add(new QueryValueDisplayItem { RawValue = sFieldItem, DisplayText = sFieldItem, IsFieldItem = true });
                    }
                }
                else if (pResult != null && pResult.HasValues)
                {
                    foreach (QueryValueDisplayItem pValueItem in GetVisibleAdvancedValueItems(pResult))
                    {
                        pList.Items.Add(pValueItem);
                    }
                }
                else
                {
                    pList.Items.Add(new QueryValueDisplayItem
                    {
                        DisplayText = LocalizationManager.GetString("l_AssetModuleQueryUI_ValueList_Empty"),
                        IsSampleNotice = true
                    });
                }
                pList.EndUpdate();
            };

            // Fetches the full value list at most once per popup editor. The guard flag is set
            // before the first await, so a second call made while the fetch is pending returns
            // immediately. For example, QueryPopUp and the radio group's SelectedIndexChanged both
            // firing on one open start only one fetch.
            pEnsureValuesAsync = async () =>
            {
                if (pResult != null || bLoadingValues)
                {
                    return;
                }
                bLoadingValues = true;
                try
                {
                    // The prefix is stripped so that the fetch, the m_pValueTypes entry and the
                    // cache key all use the bare field name.
                    string sFieldName = NormalizeAdvancedFieldName(sField);
                    pResult = await GetFieldValueListAsync(sFieldName);
                    if (pResult != null)
                    {
                        // The result is cached under the same key that GetAdvancedValueCandidates
                        // reads, so other editors for this column reuse it. It is marked as not
                        // being a sample, so AddAdvancedValueItems adds no load-all entry for it.
                        pResult.IsSampleValues = false;
                        TrackCategoricalValueField(sFieldName, pResult);
                        m_pValueTypes[sFieldName] = pResult.ValueType;
                        m_pAdvancedValueCandidates[GetAdvancedColumnKey(sFieldName, GetAdvancedColumnDataSource(sFieldName))] = pResult;
                    }
                    // The list is repopulated after the await because the caller's own pPopulate
                    // call has already shown the earlier state, often the empty notice.
                    pPopulate();
                }
                finally
                {
                    // The guard is reset in finally so that a failed fetch does not block later
                    // attempts. A null result also leaves pResult null, so the next open retries.
                    bLoadingValues = false;
                }
            };

            // Used when the mode is switched by hand. The fetch is fire-and-forget, the list is
            // redrawn at once with what is known now, and pEnsureValuesAsync redraws it again when
            // data arrives.
            pRefreshList = () =>
            {
                if (sMode == "Values")
                {
                    _ = pEnsureValuesAsync();
                }
                pPopulate();
            };

            // Writes the chosen item's RawValue into the editor that owns the popup, then closes
            // the popup. Null items, notice items and load-all items are ignored. The whole body
            // runs synchronously; the await is on an already completed task.
            pCommitSelectionAsync = async pSelectedItem =>
            {
                if (bCommittingSelection)
                {
                    return;
                }
                bCommittingSelection = true;
                try
                {
                    if (pSelectedItem == null || pSelectedItem.IsSampleNotice || pSelectedItem.IsLoadAllValues)
                    {
                        return;
                    }
                    // Raising the depth counter around the EditValue write makes any
                    // SelectedIndexChanged it triggers on the list return early. This prevents a
                    // nested commit. The finally block restores the counter even if the write
                    // throws.
                    nSelectionUpdateDepth++;
                    try
                    {
                        if (pPopup.OwnerEdit != null)
                        {
                            pPopup.OwnerEdit.EditValue = pSelectedItem.RawValue;
                        }
                    }
                    finally
                    {
                        nSelectionUpdateDepth--;
                    }
                    pPopup.OwnerEdit?.ClosePopup();
                    await Task.CompletedTask;
                }
                finally
                {
                    bCommittingSelection = false;
                }
            };

            // The radio items' values are the strings "Values" and "Fields", so EditValue maps
            // straight to sMode; a null value falls back to Values.
            pModeGroup.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                sMode = pModeGroup.EditValue?.ToString() ?? "Values";
                pRefreshList();
            };

            // The mode is recomputed on every open from what the active filter editor holds. An
            // editor that currently holds a field operand opens on the Fields page, and any other
            // editor opens on Values.
            pRepositoryItem.QueryPopUp += (object sender, CancelEventArgs e) =>
            {
                sMode = GetAdvancedValuePopupMode(sField, bHasValueOperands, bHasFieldOperands, filterAdvancedQuery.ActiveEditor);
                // Setting SelectedIndex can raise the group's SelectedIndexChanged, which
                // refreshes the list as well; the loading guard keeps this to a single fetch.
                pModeGroup.SelectedIndex = sMode == "Fields" ? 1 : 0;
                if (sMode == "Values")
                {
                    _ = pEnsureValuesAsync();
                }
                pPopulate();
            };

            // A plain selection change commits immediately. The handler returns without committing
            // while a commit is writing the value, when the notice or load-all entry is selected,
            // or while Ctrl or Shift is held.
            pList.SelectedIndexChanged += async (object sender, EventArgs e) =>
            {
                if (nSelectionUpdateDepth > 0)
                {
                    return;
                }
                if (pList.SelectedItem is QueryValueDisplayItem pSelected &&
                    (pSelected.IsSampleNotice || pSelected.IsLoadAllValues))
                {
                    return;
                }
                if (ModifierKeys.HasFlag(Keys.Control) || ModifierKeys.HasFlag(Keys.Shift))
                {
                    return;
                }
                await pCommitSelectionAsync(pList.SelectedItem as QueryValueDisplayItem);
            };

            // Clicking the item that is already selected raises no SelectedIndexChanged, so
            // mouse-up commits as well. The wait is just over one double-click interval, for
            // example 505 ms for a 500 ms setting, and the current selection is read only after
            // it.
            pList.MouseUp += async (object sender, MouseEventArgs e) =>
            {
                await Task.Delay(Convert.ToInt32(SystemInformation.DoubleClickTime * 1.01));
                if (pList.SelectedItem is QueryValueDisplayItem pSelected &&
                    !pSelected.IsSampleNotice)
                {
                    await pCommitSelectionAsync(pSelected);
                }
            };

            return pRepositoryItem;
        }

        /// <summary>
        /// Returns "Fields" only when field operands are allowed for this field and the editor
        /// already holds one of them; every other case yields "Values".
        /// </summary>
        string GetAdvancedValuePopupMode(string sField, bool bHasValues, bool bHasFieldOperands, BaseEdit pEditor)
        {
            if (bHasFieldOperands && IsCurrentAdvancedFieldOperandSelection(sField, pEditor))
            {
                return "Fields";
            }
            return bHasValues ? "Values" : "Values";
        }

        /// <summary>
        /// Checks three things in order. First, whether an operand parsed from the raw EditValue is
        /// an available operand for sField. Next, whether the raw value is marked as a
        /// field-operand selection. Last, whether the display text is marked as one. A null editor
        /// is never treated as a field operand.
        /// </summary>
        bool IsCurrentAdvancedFieldOperandSelection(string sField, BaseEdit pEditor)
        {
            if (pEditor == null)
            {
                return false;
            }
            string sRawValue = Convert.ToString(pEditor.EditValue);
            string sOperandValue = GetFieldOperandValue(sRawValue);
            if (!string.IsNullOrWhiteSpace(sOperandValue) && IsAvailableAdvancedFieldOperand(sField, sOperandValue))
            {
                return true;
            }
            if (!string.IsNullOrWhiteSpace(sRawValue) && IsMarkedAdvancedFieldOperandSelection(sField, sRawValue))
            {
                return true;
            }
            string sDisplayText = pEditor.Text;
            return !string.IsNullOrWhiteSpace(sDisplayText) && IsMarkedAdvancedFieldOperandSelection(sField, sDisplayText);
        }

        /// <summary>
        /// Returns the index of the first list item that matches the editor's value, or -1. The
        /// normalized raw value and display text are each compared, ignoring case, against every
        /// item's normalized RawValue and DisplayText. For example, editor text "abc" matches an
        /// item whose DisplayText is "ABC". Notice and load-all entries are skipped, and -1 is
        /// returned when both editor strings are blank.
        /// </summary>
        int FindAdvancedValuePopupSelectedIndex(ListBoxControl pList, BaseEdit pEditor)
        {
            if (pList == null || pEditor == null)
            {
                return -1;
            }
            string sRawValue = Convert.ToString(pEditor.EditValue);
            string sDisplayText = pEditor.Text;
            if (string.IsNullOrWhiteSpace(sRawValue) && string.IsNullOrWhiteSpace(sDisplayText))
            {
                return -1;
            }
            string sNormalizedRawValue = NormalizeValue(sRawValue);
            string sNormalizedDisplayText = NormalizeValue(sDisplayText);
            for (int i = 0; i < pList.Items.Count; i++)
            {
                if (pList.Items[i] is not QueryValueDisplayItem pItem ||
                    pItem.IsLoadAllValues ||
                    pItem.IsSampleNotice)
                {
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(sNormalizedRawValue) &&
                    (string.Equals(NormalizeValue(pItem.RawValue), sNormalizedRawValue, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(NormalizeValue(pItem.DisplayText), sNormalizedRawValue, StringComparison.OrdinalIgnoreCase)))
                {
                    return i;
                }
                if (!string.IsNullOrWhiteSpace(sNormalizedDisplayText) &&
                    (string.Equals(NormalizeValue(pItem.RawValue), sNormalizedDisplayText, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(NormalizeValue(pItem.DisplayText), sNormalizedDisplayText, StringComparison.OrdinalIgnoreCase)))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// When the result is only a sample, the load-all entry is added first so it sits at the
        /// top of the dropdown. Prepared DisplayItems are used when there are any; otherwise each
        /// plain value becomes an item whose raw and display text are the same.
        /// </summary>
        void AddAdvancedValueItems(ComboBoxItemCollection pItems, QueryValueCandidateResult pResult)
        {
            if (pItems == null || pResult == null)
            {
                return;
            }
            if (pResult.IsSampleValues)
            {
                pItems.Add(CreateLoadAllValuesItem());
            }
            bool bHasDisplayItems = pResult.DisplayItems != null && pResult.DisplayItems.Count > 0;
            if (bHasDisplayItems)
            {
                foreach (QueryValueDisplayItem pItem in pResult.DisplayItems)
                {
                    pItems.Add(pItem);
                }
            }
            else
            {
                foreach (string sValue in pResult.Values)
                {
                    pItems.Add(new QueryValueDisplayItem { RawValue = sValue, DisplayText = sValue });
                }
            }
        }

        /// <summary>
        /// The checked-list version fills items the same way, all unchecked, but never adds a
        /// load-all entry. The checked editor gets that action from a button instead, added by
        /// AddLoadAllValuesButton.
        /// </summary>
        void AddAdvancedCheckedValueItems(CheckedListBoxItemCollection pItems, QueryValueCandidateResult pResult)
        {
            if (pItems == null || pResult == null)
            {
                return;
            }
            bool bHasDisplayItems = pResult.DisplayItems != null && pResult.DisplayItems.Count > 0;
            if (bHasDisplayItems)
            {
                foreach (QueryValueDisplayItem pItem in pResult.DisplayItems)
                {
                    pItems.Add(pItem, false);
                }
            }
            else
            {
                foreach (string sValue in pResult.Values)
                {
                    pItems.Add(new QueryValueDisplayItem { RawValue = sValue, DisplayText = sValue }, false);
                }
            }
        }

        /// <summary>
        /// A button of the Close predefined kind acts as the load-all trigger. The click handler
        /// ignores buttons of any other kind and fetches the full list into the filter control's
        /// active editor.
        /// </summary>
        void AddLoadAllValuesButton(RepositoryItemButtonEdit pRepositoryItem, string sField)
        {
            if (pRepositoryItem == null)
            {
                return;
            }
            var pButton = new EditorButton(ButtonPredefines.Close)
            {
                ToolTip = "Load all values"
            };
            pRepositoryItem.Buttons.Add(pButton);
            pRepositoryItem.ButtonClick += async (object sender, ButtonPressedEventArgs e) =>
            {
                if (e?.Button == null || e.Button.Kind != ButtonPredefines.Close)
                {
                    return;
                }
                await LoadAllAdvancedValuesAsync(sField, filterAdvancedQuery?.ActiveEditor);
            };
        }

        void RemoveLoadAllValuesButton(RepositoryItemButtonEdit pRepositoryItem)
        {
            if (pRepositoryItem == null)
            {
                return;
            }
            // Walks the buttons from the end so that RemoveAt does not shift indexes still to be
            // visited. Every Close-kind button is removed.
            for (int i = pRepositoryItem.Buttons.Count - 1; i >= 0; i--)
            {
                if (pRepositoryItem.Buttons[i].Kind == ButtonPredefines.Close)
                {
                    pRepositoryItem.Buttons.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Hooks load-all handling onto a value editor for the field of the filter control's
        /// current editor node, with any data-source prefix removed. Nothing is attached for a
        /// blank or empty-marker field, or for editors that are neither a ComboBoxEdit nor a
        /// CheckedComboBoxEdit.
        /// </summary>
        void AttachLoadAllValuesHandler(BaseEdit pEditor)
        {
            if (pEditor == null)
            {
                return;
            }
            string sField = NormalizeAdvancedFieldName(GetNodeField(GetAdvancedEditorNode()));
            if (string.IsNullOrWhiteSpace(sField) || IsAdvancedEmptyField(sField))
            {
                return;
            }
            if (pEditor is ComboBoxEdit pCombo)
            {
                pCombo.SelectedIndexChanged += async (object sender, EventArgs e) =>
                {
                    await HandleSingleLoadAllValuesSelectionAsync(sField, pCombo);
                };
                return;
            }
            if (pEditor is CheckedComboBoxEdit pCheckedCombo)
            {
                pCheckedCombo.EditValueChanged += async (object sender, EventArgs e) =>
                {
                    await HandleCheckedLoadAllValuesSelectionAsync(sField, pCheckedCombo);
                };
            }
        }

        /// <summary>
        /// Acts on the kind of item the user picked. A notice item clears the editor. A field item
        /// writes its raw value and display text. An ordinary value is left as the combo set it. A
        /// load-all entry clears the editor and then replaces the list with the full value set.
        /// </summary>
        async Task HandleSingleLoadAllValuesSelectionAsync(string sField, ComboBoxEdit pCombo)
        {
            object pSelectedObject = pCombo?.SelectedItem;
            if (pSelectedObject is not QueryValueDisplayItem pItem)
            {
                return;
            }
            if (pItem.IsSampleNotice)
            {
                pCombo.SelectedIndex = -1;
                pCombo.EditValue = null;
                pCombo.Text = "";
                return;
            }
            if (pItem.IsFieldItem)
            {
                pCombo.EditValue = pItem.RawValue;
                pCombo.Text = pItem.DisplayText;
                return;
            }
            if (!pItem.IsLoadAllValues)
            {
                return;
            }
            pCombo.SelectedIndex = -1;
            pCombo.EditValue = null;
            pCombo.Text = "";
            await LoadAllAdvancedValuesAsync(sField, pCombo);
        }

        /// <summary>
        /// Continues only when a checked load-all entry was found and unchecked; any other check
        /// change is left alone.
        /// </summary>
        async Task HandleCheckedLoadAllValuesSelectionAsync(string sField, CheckedComboBoxEdit pCombo)
        {
            if (pCombo == null || !ClearCheckedLoadAllValuesSelection(pCombo))
            {
                return;
            }
            pCombo.EditValue = null;
            pCombo.Text = "";
            await LoadAllAdvancedValuesAsync(sField, pCombo);
        }

        bool ClearCheckedLoadAllValuesSelection(CheckedComboBoxEdit pCombo)
        {
            bool bFoundLoadAllSelection = false;
            for (int i = 0; i < pCombo.Properties.Items.Count; i++)
            {
                // The item's Value is used when it is set, otherwise the list item itself. Either
                // way the load-all entry is found as a QueryValueDisplayItem. Every checked
                // load-all entry is unchecked, not just the first.
                object pItemObject = pCombo.Properties.Items[i].Value ?? pCombo.Properties.Items[i];
                if (pItemObject is not QueryValueDisplayItem pItem || !pItem.IsLoadAllValues)
                {
                    continue;
                }
                if (pCombo.Properties.Items[i].CheckState == CheckState.Checked)
                {
                    bFoundLoadAllSelection = true;
                    pCombo.Properties.Items[i].CheckState = CheckState.Unchecked;
                }
            }
            return bFoundLoadAllSelection;
        }

        /// <summary>
        /// Fetches the complete value list, passing true, for sField. A null result leaves the
        /// editor as it was. Otherwise the result is marked as not a sample and replaces the cached
        /// entry under the column key, with the data source from GetAdvancedColumnDataSource. The
        /// editor is then rebuilt from it.
        /// </summary>
        async Task LoadAllAdvancedValuesAsync(string sField, BaseEdit pEditor)
        {
            QueryValueCandidateResult pResult = await GetFieldValueListAsync(sField, true);
            if (pResult == null)
            {
                return;
            }
            pResult.IsSampleValues = false;
            TrackCategoricalValueField(sField, pResult);
            m_pValueTypes[sField] = pResult.ValueType;
            m_pAdvancedValueCandidates[GetAdvancedColumnKey(sField, GetAdvancedColumnDataSource(sField))] = pResult;
            RefreshAdvancedEditorItems(pEditor, pResult);
        }

        /// <summary>
        /// Closes the popup before rebuilding the items, clears the current selection and text, and
        /// then reopens the popup so the new list shows. The result is no longer a sample, so a
        /// combo gets no load-all entry. A checked combo also loses its load-all button. Editors of
        /// other types are left as they are.
        /// </summary>
        void RefreshAdvancedEditorItems(BaseEdit pEditor, QueryValueCandidateResult pResult)
        {
            if (pEditor is ComboBoxEdit pCombo)
            {
                pCombo.ClosePopup();
                pCombo.Properties.BeginUpdate();
                try
                {
                    pCombo.Properties.Items.Clear();
                    AddAdvancedValueItems(pCombo.Properties.Items, pResult);
                }
                finally
                {
                    pCombo.Properties.EndUpdate();
                }
                pCombo.SelectedIndex = -1;
                pCombo.EditValue = null;
                pCombo.Text = "";
                ReopenAdvancedValuePopup(pCombo);
                return;
            }
            if (pEditor is CheckedComboBoxEdit pCheckedCombo)
            {
                pCheckedCombo.ClosePopup();
                pCheckedCombo.Properties.BeginUpdate();
                RemoveLoadAllValuesButton(pCheckedCombo.Properties);
                try
                {
                    pCheckedCombo.Properties.Items.Clear();
                    AddAdvancedCheckedValueItems(pCheckedCombo.Properties.Items, pResult);
                }
                finally
                {
                    pCheckedCombo.Properties.EndUpdate();
                }
                pCheckedCombo.EditValue = null;
                pCheckedCombo.Text = "";
                ReopenAdvancedValuePopup(pCheckedCombo);
            }
        }

        /// <summary>
        /// BeginInvoke queues the reopen to run after the current event handler has finished. The
        /// editor is checked again inside the callback, because it can be disposed, hidden or
        /// disabled before the queued call runs.
        /// </summary>
        void ReopenAdvancedValuePopup(PopupBaseEdit pEditor)
        {
            if (pEditor == null || pEditor.IsDisposed)
            {
                return;
            }
            pEditor.BeginInvoke(new Action(() =>
            {
                if (!pEditor.IsDisposed && pEditor.Visible && pEditor.Enabled)
                {
                    pEditor.Focus();
                    pEditor.ShowPopup();
                }
            }));
        }

        /// <summary>
        /// Prefers the argument's PropertyName and falls back to the node's first operand; returns
        /// null when neither is available.
        /// </summary>
        string GetAdvancedEditorField(CustomValueEditorArgs e)
        {
            if (!string.IsNullOrWhiteSpace(e?.PropertyName))
            {
                return e.PropertyName;
            }
            return e?.Node?.FirstOperand?.PropertyName;
        }

        string NormalizeAdvancedFieldName(string sField)
        {
            if (string.IsNullOrWhiteSpace(sField))
            {
                return sField;
            }
            if (IsAdvancedEmptyField(sField))
            {
                return sField;
            }
            string sNormalizedField = sField.Trim();
            // Strips a leading "<DataSourceType>:" prefix, ignoring case, plus surrounding
            // whitespace. For example, "Risk: Depth" becomes "Depth". Empty and
            // empty-field markers are returned unchanged.
            foreach (DataSourceType nDataSourceType in Enum.GetValues(typeof(DataSourceType)))
            {
                string sPrefix = nDataSourceType + ":";
                if (sNormalizedField.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    return sNormalizedField.Substring(sPrefix.Length).Trim();
                }
            }
            return sNormalizedField;
        }

        /// <summary>
        /// Looks up candidates in three steps: the cache, then fixed known lists, which are cached
        /// once found. If neither has them, a background preload starts, but only for the context's
        /// own data source. Null here means "not available yet"; the preload fills the cache for
        /// later calls.
        /// </summary>
        QueryValueCandidateResult GetAdvancedValueCandidates(string sField, DataSourceType nDataSourceType)
        {
            string sKey = GetAdvancedColumnKey(sField, nDataSourceType);
            if (m_pAdvancedValueCandidates.TryGetValue(sKey, out var pCachedResult))
            {
                return pCachedResult;
            }
            var pKnownResult = GetKnownAdvancedValueCandidates(sField, nDataSourceType);
            if (pKnownResult != null)
            {
                m_pAdvancedValueCandidates[sKey] = pKnownResult;
                return pKnownResult;
            }
            if (nDataSourceType == m_pContext.DataSourceType)
            {
                _ = PreloadAdvancedValueCandidateAsync(sField, nDataSourceType);
            }
            return null;
        }

        /// <summary>
        /// Wraps the expression in a QueryInfo for the current asset type and data source so its
        /// condition expressions can be listed. Each field condition on the current data source is
        /// then preloaded, one after another. Conditions without a data source count as the current
        /// one.
        /// </summary>
        async Task PreloadAdvancedValueCandidatesAsync(QueryExpressionInfo pExpression)
        {
            if (pExpression == null)
            {
                return;
            }
            var pQueryInfo = new QueryInfo(m_pContext.AssetType)
            {
                DataSourceType = m_pContext.DataSourceType,
                QueryExpression = pExpression
            };
            foreach (QueryExpressionInfo pCondition in pQueryInfo.GetConditionExpressions())
            {
                if (string.IsNullOrWhiteSpace(pCondition.Field))
                {
                    continue;
                }
                DataSourceType nDataSourceType = pCondition.DataSourceType ?? m_pContext.DataSourceType;
                if (nDataSourceType != m_pContext.DataSourceType)
                {
                    continue;
                }
                await PreloadAdvancedValueCandidateAsync(pCondition.Field, nDataSourceType);
            }
        }

        /// <summary>
        /// Skips fields that are blank, on another data source, or already cached. It uses a known
        /// fixed list when there is one, and otherwise fetches with false. Unlike
        /// LoadAllAdvancedValuesAsync, it keeps the result's IsSampleValues as returned and does
        /// not update m_pValueTypes.
        /// </summary>
        async Task PreloadAdvancedValueCandidateAsync(string sField, DataSourceType nDataSourceType)
        {
            if (string.IsNullOrWhiteSpace(sField) || nDataSourceType != m_pContext.DataSourceType)
            {
                return;
            }
            string sKey = GetAdvancedColumnKey(sField, nDataSourceType);
            if (m_pAdvancedValueCandidates.ContainsKey(sKey))
            {
                return;
            }
            var pResult = GetKnownAdvancedValueCandidates(sField, nDataSourceType)
                          ?? await GetFieldValueListAsync(sField, false);
            if (pResult != null)
            {
                TrackCategoricalValueField(sField, pResult);
                m_pAdvancedValueCandidates[sKey] = pResult;
            }
        }

        /// <summary>
        /// Uses the context's data source when the field has a filter column there. Otherwise it
        /// searches m_pAdvancedColumnDataSources for a key ending in "|" plus the field name,
        /// ignoring case. For example, "…|Depth" matches field "Depth", and the first such entry
        /// found in enumeration order wins. With no match it falls back to the context's data
        /// source.
        /// </summary>
        DataSourceType GetAdvancedColumnDataSource(string sField)
        {
            if (HasAdvancedFilterColumn(sField, m_pContext.DataSourceType))
            {
                return m_pContext.DataSourceType;
            }
            string sFieldSuffix = "|" + sField;
            foreach (var pItem in m_pAdvancedColumnDataSources)
            {
                if (pItem.Key.EndsWith(sFieldSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    return pItem.Value;
                }
            }
            return m_pContext.DataSourceType;
        }

        /// <summary>
        /// Returns fixed value lists that need no query. A risk-assessment field yields its
        /// categorical risk levels, or null, and the boolean check is never reached for it. An
        /// inspection field with categorical values yields those; if it has none, it falls through
        /// to the boolean check. Any boolean field gets the fixed boolean values, not flagged as
        /// categorical.
        /// </summary>
        QueryValueCandidateResult GetKnownAdvancedValueCandidates(string sField, DataSourceType nDataSourceType)
        {
            if (IsAdvancedEmptyField(sField))
            {
                return null;
            }
            if (nDataSourceType == DataSourceType.RiskAssessment)
            {
                var pRiskLevelValues = GetRiskLevelValues(sField);
                return pRiskLevelValues == null ? null : new QueryValueCandidateResult
                {
                    ValueType = QueryValueType.StringType,
                    Values = pRiskLevelValues,
                    IsCategoricalValues = true
                };
            }
            if (nDataSourceType == DataSourceType.FindingInspection)
            {
                var pInspectionValues = GetInspectionCategoricalValues(sField);
                if (pInspectionValues != null)
                {
                    return new QueryValueCandidateResult
                    {
                        ValueType = QueryValueType.StringType,
                        Values = pInspectionValues,
                        IsCategoricalValues = true
                    };
                }
            }
            var pValueType = GetValueType(sField);
            if (pValueType == QueryValueType.BooleanType)
            {
                return new QueryValueCandidateResult
                {
                    ValueType = QueryValueType.BooleanType,
                    Values = GetBooleanValues()
                };
            }
            return null;
        }

        /// <summary>
        /// Event argument types differ in which property holds the filter node, so candidate
        /// property names are tried in order, public or not. The first value that is a Node is
        /// returned. A getter that throws is skipped and the next name is tried.
        /// </summary>
        DevExpress.XtraEditors.Filtering.Node GetEventNode(object pEventArgs)
        {
            if (pEventArgs == null)
            {
                return null;
            }
            foreach (string sPropertyName in new[] { "Node", "CurrentNode", "ClauseNode", "EditorNode" })
            {
                PropertyInfo? pProperty = pEventArgs.GetType().GetProperty(
                    sPropertyName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (pProperty == null)
                {
                    continue;
                }
                try
                {
                    if (pProperty.GetValue(pEventArgs) is DevExpress.XtraEditors.Filtering.Node pNode)
                    {
                        return pNode;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Sets Cancel to true only when the argument type has a writable bool property of that
        /// name; otherwise, or if setting it throws, the event goes ahead.
        /// </summary>
        void SetEventCancel(object pEventArgs)
        {
            if (pEventArgs == null)
            {
                return;
            }
            PropertyInfo? pProperty = pEventArgs.GetType().GetProperty(
                "Cancel",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pProperty == null || !pProperty.CanWrite || pProperty.PropertyType != typeof(bool))
            {
                return;
            }
            try
            {
                pProperty.SetValue(pEventArgs, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the filter control's EditorNode property by reflection, public or not, and returns
        /// null when it is missing, throws or is not a Node.
        /// </summary>
        DevExpress.XtraEditors.Filtering.Node GetAdvancedEditorNode()
        {
            PropertyInfo? pProperty = filterAdvancedQuery?.GetType().GetProperty(
                "EditorNode",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pProperty == null)
            {
                return null;
            }
            try
            {
                return pProperty.GetValue(filterAdvancedQuery) as DevExpress.XtraEditors.Filtering.Node;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makes the active editor both read-only and disabled; an exception from either setter is
        /// ignored.
        /// </summary>
        void SetActiveAdvancedEditorReadOnly()
        {
            BaseEdit pEditor = filterAdvancedQuery?.ActiveEditor;
            if (pEditor == null)
            {
                return;
            }
            try
            {
                pEditor.Properties.ReadOnly = true;
                pEditor.Enabled = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// For a protected editor node, calls the filter control's parameterless
        /// DisposeActiveEditor by reflection, then moves focus back to the control. Reflection
        /// failures are ignored, so focus still moves.
        /// </summary>
        void CloseProtectedAdvancedValueEditor()
        {
            if (!IsProtectedAdvancedNode(GetAdvancedEditorNode()))
            {
                return;
            }
            try
            {
                MethodInfo? pMethod = filterAdvancedQuery?.GetType().GetMethod(
                    "DisposeActiveEditor",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    Type.EmptyTypes,
                    null);
                pMethod?.Invoke(filterAdvancedQuery, null);
            }
            catch
            {
            }
            filterAdvancedQuery.Focus();
        }

        /// <summary>
        /// Hit-tests by calling, on the filter view info, instance methods that take a single Point
        /// and whose names contain Hit, Element or Info. Each result is searched for a Node, and
        /// the first one found is returned. The order in which GetMethods returns the methods is
        /// not defined, and methods that throw are skipped.
        /// </summary>
        DevExpress.XtraEditors.Filtering.Node GetAdvancedFilterNodeAt(Point pPoint)
        {
            object pViewInfo = filterAdvancedQuery?.FilterViewInfo;
            if (pViewInfo == null)
            {
                return null;
            }
            foreach (MethodInfo pMethod in pViewInfo.GetType().GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                ParameterInfo[] pParameters = pMethod.GetParameters();
                if (pParameters.Length != 1 || pParameters[0].ParameterType != typeof(Point))
                {
                    continue;
                }
                if (!pMethod.Name.Contains("Hit", StringComparison.OrdinalIgnoreCase) &&
                    !pMethod.Name.Contains("Element", StringComparison.OrdinalIgnoreCase) &&
                    !pMethod.Name.Contains("Info", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    DevExpress.XtraEditors.Filtering.Node pNode = ExtractAdvancedFilterNode(pMethod.Invoke(pViewInfo, new object[] { pPoint }));
                    if (pNode != null)
                    {
                        return pNode;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Reports a hit on a delete element when the text found for the hit object contains
        /// "Delete" or "Remove", ignoring case. An empty string from a miss yields false.
        /// </summary>
        bool IsAdvancedFilterDeleteElementAt(Point pPoint)
        {
            object pHitObject = GetAdvancedFilterHitObjectAt(pPoint);
            string sHitElementText = GetAdvancedFilterHitElementText(pHitObject);
            return sHitElementText.IndexOf("Delete", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   sHitElementText.IndexOf("Remove", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Runs the same method scan as GetAdvancedFilterNodeAt but returns the first non-null raw
        /// result instead of a Node.
        /// </summary>
        object GetAdvancedFilterHitObjectAt(Point pPoint)
        {
            object pViewInfo = filterAdvancedQuery?.FilterViewInfo;
            if (pViewInfo == null)
            {
                return null;
            }
            foreach (MethodInfo pMethod in pViewInfo.GetType().GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                ParameterInfo[] pParameters = pMethod.GetParameters();
                if (pParameters.Length != 1 || pParameters[0].ParameterType != typeof(Point))
                {
                    continue;
                }
                if (!pMethod.Name.Contains("Hit", StringComparison.OrdinalIgnoreCase) &&
                    !pMethod.Name.Contains("Element", StringComparison.OrdinalIgnoreCase) &&
                    !pMethod.Name.Contains("Info", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                try
                {
                    object pHitObject = pMethod.Invoke(pViewInfo, new object[] { pPoint });
                    if (pHitObject != null)
                    {
                        return pHitObject;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the hit object breadth-first for text naming a delete element. An enum value
        /// counts only when it contains "Delete". The listed properties count when their text
        /// contains "Delete" or "Remove". Property values that are neither primitive nor string are
        /// queued for a deeper look. The visited set stops cycles. An empty string means nothing
        /// was found.
        /// </summary>
        string GetAdvancedFilterHitElementText(object pHitObject)
        {
            if (pHitObject == null)
            {
                return "";
            }
            HashSet<object> pVisited = new HashSet<object>();
            Queue<object> pQueue = new Queue<object>();
            pQueue.Enqueue(pHitObject);
            while (pQueue.Count > 0)
            {
                object pCurrent = pQueue.Dequeue();
                if (pCurrent == null || !pVisited.Add(pCurrent))
                {
                    continue;
                }
                Type pTypeInfo = pCurrent.GetType();
                if (pTypeInfo.IsEnum)
                {
                    string sCurrentText = pCurrent.ToString();
                    if (sCurrentText.IndexOf("Delete", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return sCurrentText;
                    }
                }
                foreach (string sPropertyName in new[] { "ElementType", "NodeElementType", "Type", "HitTest", "InfoType" })
                {
                    PropertyInfo? pPropertyInfo = pTypeInfo.GetProperty(
                        sPropertyName,
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    if (pPropertyInfo == null)
                    {
                        continue;
                    }
                    try
                    {
                        object pValue = pPropertyInfo.GetValue(pCurrent);
                        if (pValue == null)
                        {
                            continue;
                        }
                        string sValueText = pValue.ToString();
                        if (sValueText.IndexOf("Delete", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            sValueText.IndexOf("Remove", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return sValueText;
                        }
                        if (!pValue.GetType().IsPrimitive && !(pValue is string))
                        {
                            pQueue.Enqueue(pValue);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return "";
        }

        DevExpress.XtraEditors.Filtering.Node ExtractAdvancedFilterNode(object pHitObject)
        {
            return ExtractAdvancedFilterNode(pHitObject, new HashSet<object>());
        }

        /// <summary>
        /// Searches depth-first through the listed properties until a Node turns up. A Node is
        /// returned even if it was seen before. The visited set is checked only for other objects
        /// and prevents endless recursion on cyclic graphs. Getter exceptions skip to the next
        /// property.
        /// </summary>
        DevExpress.XtraEditors.Filtering.Node ExtractAdvancedFilterNode(object pHitObject, HashSet<object> pVisited)
        {
            if (pHitObject == null)
            {
                return null;
            }
            if (pHitObject is DevExpress.XtraEditors.Filtering.Node pDirectNode)
            {
                return pDirectNode;
            }
            if (!pVisited.Add(pHitObject))
            {
                return null;
            }
            foreach (string sPropertyName in new[] { "Node", "CurrentNode", "Element", "Info", "HitObject" })
            {
                PropertyInfo? pProperty = pHitObject.GetType().GetProperty(
                    sPropertyName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (pProperty == null)
                {
                    continue;
                }
                try
                {
                    DevExpress.XtraEditors.Filtering.Node pNode = ExtractAdvancedFilterNode(pProperty.GetValue(pHitObject), pVisited);
                    if (pNode != null)
                    {
                        return pNode;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        bool IsProtectedAdvancedNode(DevExpress.XtraEditors.Filtering.Node pNode)
        {
            return false;
        }

        /// <summary>
        /// Reacts to a criteria change in the filter control. While m_bRestoringAdvancedCriteria is
        /// set, the change is one this method wrote itself, so it only adjusts scrolling.
        /// </summary>
        void HandleAdvancedFilterChanged()
        {
            if (m_bRestoringAdvancedCriteria)
            {
                ScheduleAdvancedFilterScrollAdjustment();
                return;
            }

            // The previous expression is captured before anything changes so that it can be
            // compared with the new one and, if needed, restored.
            QueryExpressionInfo pPreviousExpression = m_pAdvancedExpression;
            QueryExpressionInfo pNewExpression = BuildExpressionFromCriteria(filterAdvancedQuery.FilterCriteria);
            RestoreKnownFieldOperands(pNewExpression, pPreviousExpression);
            // A change that is not allowed is undone by writing the previous criteria back. The
            // flag is set around the write so any change it causes returns early above, and
            // finally clears the flag even if the write throws.
            if (!CanApplyAdvancedExpressionChange(pPreviousExpression, pNewExpression))
            {
                try
                {
                    m_bRestoringAdvancedCriteria = true;
                    filterAdvancedQuery.FilterCriteria = BuildCriteriaFromExpression(pPreviousExpression);
                }
                finally
                {
                    m_bRestoringAdvancedCriteria = false;
                }
                ScheduleAdvancedFilterScrollAdjustment();
                return;
            }
            // When field changes cleared values, the adjusted expression is written back so the
            // control shows it, again under the restoring flag.
            if (ClearAdvancedValuesForChangedFields(pPreviousExpression, pNewExpression))
            {
                try
                {
                    m_bRestoringAdvancedCriteria = true;
                    filterAdvancedQuery.FilterCriteria = BuildCriteriaFromExpression(pNewExpression);
                }
                finally
                {
                    m_bRestoringAdvancedCriteria = false;
                }
            }
            // The new expression is stored first. Its candidates are then preloaded without
            // waiting, and scrolling is adjusted.
            UpdateAdvancedExpressionFromCriteria(pNewExpression);
            _ = PreloadAdvancedValueCandidatesAsync(pNewExpression);
            ScheduleAdvancedFilterScrollAdjustment();
        }
    }
}
