/*
 * Restricts a DevExpress FilterControl to a fixed set of advanced-query operators and supplies its
 * value editors. When the popup menu opens, it removes unsupported clause types and trims
 * string-only, multi-value and date/time operators by field type. It hides fields whose caption
 * carries a different DataSourceType prefix and strips the current one. Nodes judged protected by
 * IsProtectedAdvancedNode are locked in two ways: their menus and value editors are cancelled, and
 * an application-wide message filter swallows mouse clicks on them. That filter is added when the
 * handle is created and removed when it is destroyed. Other nodes get editors built from per-field
 * candidate values, with single-select or checked multi-select lists.
 */
using DevExpress.XtraEditors;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Repository;
using DevExpress.Data.Filtering;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClauseType = DevExpress.Data.Filtering.Helpers.ClauseType;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// 查詢條件編輯控制項，負責進階查詢的欄位與運算選項配置。
    /// </summary>
    public partial class QueryEditorControl : UserControl, IMessageFilter
    {
        private const int FieldLeft = 0;
        private const int OperationLeft = 127;
        private const int ValueLeft = 193;
        private const int RightPadding = 10;
        private const int ControlGap = 6;
        private const int ConnectionWidth = 58;
        private const int ValidateWidth = 58;
        private const int SampleValueLimit = 100;
        private const int SampleRowLimit = 2000;
        private const string FloatingPointSampleNotice = "-- Sample values --";
        private const string LoadAllValuesText = "-- Load all values --";
        private const string FieldOperandPrefix = "__AQUATWIN_FIELD_OPERAND__:";
        private const string SelectAllText = "(Select All)";
        private const string AdvancedEmptyFieldName = "__AQUATWIN_EMPTY_FIELD__";
        private const int AdvancedFieldCaptionWidth = 32;
        private const int AdvancedValueCaptionWidth = 22;
        private const int AdvancedValueLeftPadding = 4;
        /// <summary>
        /// Win32 mouse messages checked by IsProtectedAdvancedMouseMessage: left press, left
        /// double-click and right press. Releases, moves and wheel messages always pass through the
        /// filter untouched.
        /// </summary>
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_LBUTTONDBLCLK = 0x0203;
        private const int WM_RBUTTONDOWN = 0x0204;

        private SimpleButton btnValidate;
        private System.Windows.Forms.Panel pnlAdvancedQuery;
        private DevExpress.XtraEditors.FilterControl filterAdvancedQuery;
        /// <summary>
        /// Its DataSourceType decides which caption prefixes count as foreign, and are removed, and
        /// which one is current, and is stripped, in the column menu.
        /// </summary>
        private QueryEditorContext m_pContext = new QueryEditorContext();
        private bool m_bLoading = false;
        private bool m_bClearingSampleNotice = false;
        private bool m_bAdvancedColumnsLoaded = false;
        private bool m_bAdvancedModeActive = false;
        private bool m_bRestoringAdvancedCriteria = false;
        private bool m_bCommittingAdvancedValueEditor = false;
        private QueryExpressionInfo m_pAdvancedExpression = null;
        /// <summary>
        /// All field-keyed collections compare names case-insensitively, so names that differ only
        /// in letter case share one entry.
        /// </summary>
        private readonly HashSet<string> m_pAdvancedFieldOperandSelections = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, DataSourceType> m_pAdvancedColumnDataSources = new Dictionary<string, DataSourceType>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, QueryValueCandidateResult> m_pAdvancedValueCandidates = new Dictionary<string, QueryValueCandidateResult>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// A field listed here counts as categorical. IsStringAdvancedField then returns false for
        /// it, and the non-string menu branch keeps its multi-value operators.
        /// </summary>
        private readonly HashSet<string> m_pCategoricalValueFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, QueryValueType> m_pValueTypes = new Dictionary<string, QueryValueType>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Guards the process-wide Application filter list against a double add, which would run
        /// PreFilterMessage twice per message, and against removing a filter that was never added.
        /// </summary>
        private bool m_bAdvancedMessageFilterInstalled = false;
        private bool m_bPendingAdvancedScrollAdjustment = false;
        private List<SqlToken> m_pSqlTokens = new List<SqlToken>();
        private int m_nSqlTokenIndex = 0;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 初始化查詢條件編輯控制項。
        /// </summary>
        public QueryEditorControl()
        {
            // ConfigureControls dereferences pnlAdvancedQuery and filterAdvancedQuery, so the
            // designer-created controls must exist before it runs.
            InitializeComponent();
            ConfigureControls();
        }

        /// <summary>設定控制項的初始狀態，包含模式控制項與驗證按鈕。</summary>
        private void ConfigureControls()
        {
            ConfigureModeControls();
            SetupValidateButton();
            // Re-runs layout on every resize. The direct call below handles the initial size,
            // because no Resize event fires for it.
            Resize += (s, e) => LayoutControls();
            LayoutControls();
            UpdateVisibility();
        }

        /// <summary>設定查詢編輯控制項固定使用進階查詢。</summary>
        private void ConfigureModeControls()
        {
            // Only the outer control scrolls, and the inner panel does not, so at most one
            // scrollbar pair appears.
            AutoScroll = true;
            pnlAdvancedQuery.Visible = true;
            pnlAdvancedQuery.AutoScroll = false;
            // Every editing hook of the filter control is wired here once. Each handler first
            // checks whether the node is protected before doing its normal work.
            filterAdvancedQuery.ShowOperandTypeIcon = false;
            filterAdvancedQuery.PopupMenuShowing += FilterAdvancedQuery_PopupMenuShowing;
            filterAdvancedQuery.ShowFilterControlMenu += FilterAdvancedQuery_ShowFilterControlMenu;
            filterAdvancedQuery.BeforeCreateValueEditor += FilterAdvancedQuery_BeforeCreateValueEditor;
            filterAdvancedQuery.BeforeShowValueEditor += FilterAdvancedQuery_BeforeShowValueEditor;
            filterAdvancedQuery.CustomValueEditorForEditing += FilterAdvancedQuery_CustomValueEditorForEditing;
            filterAdvancedQuery.ValueEditorShown += FilterAdvancedQuery_ValueEditorShown;
            filterAdvancedQuery.InitNode += FilterAdvancedQuery_InitNode;
            filterAdvancedQuery.FilterChanged += (s, e) => HandleAdvancedFilterChanged();
            // The height is raised to at least 96 while the current width is kept. For example, a
            // 300x50 control becomes 425x96 once the minimum size applies.
            MinimumSize = new Size(425, 96);
            Size = new Size(Size.Width, Math.Max(Size.Height, 96));
            m_bAdvancedModeActive = true;
        }

        /// <summary>控制項句柄建立後，安裝進階查詢模式滾輪修復機制。</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            // Base runs first so the handle is valid before the filter starts seeing messages for
            // it.
            base.OnHandleCreated(e);
            // Handle recreation calls this again; the installed flag keeps the filter from being
            // added twice.
            InstallAdvancedMessageFilter();
            ScheduleAdvancedFilterScrollAdjustment();
        }

        /// <summary>控制項句柄釋放時，移除進階查詢模式滾輪修復機制。</summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // The filter is removed before the base tears the handle down, so no message is
            // filtered against a destroyed window.
            UninstallAdvancedMessageFilter();
            base.OnHandleDestroyed(e);
        }

        /// <summary>控制項顯示時，排入一次性的進階捲軸版面調整。</summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only a change to visible schedules the adjustment; hiding the control does nothing.
            if (Visible)
                ScheduleAdvancedFilterScrollAdjustment();
        }

        /// <summary>安裝進階查詢模式使用的 WinForms Message Filter。</summary>
        private void InstallAdvancedMessageFilter()
        {
            // Skipped in design mode so the designer process never gets a global message filter.
            if (DesignMode || m_bAdvancedMessageFilterInstalled)
                return;

            System.Windows.Forms.Application.AddMessageFilter(this);
            m_bAdvancedMessageFilterInstalled = true;
        }

        /// <summary>移除進階查詢模式 Message Filter。</summary>
        private void UninstallAdvancedMessageFilter()
        {
            if (!m_bAdvancedMessageFilterInstalled)
                return;

            System.Windows.Forms.Application.RemoveMessageFilter(this);
            m_bAdvancedMessageFilterInstalled = false;
        }

        /// <summary>
        /// 在訊息送達 DevExpress 進階查詢控制項前，攔截欄位與運算唯讀規則區域的滑鼠互動。
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // Returning false lets the message continue normally. The cheap message-type and
            // visibility checks run before any handle lookup.
            if (!IsProtectedAdvancedMouseMessage(m.Msg) || filterAdvancedQuery == null || filterAdvancedQuery.IsDisposed || !filterAdvancedQuery.Visible)
                return false;

            // Control.FromHandle returns null for windows that have no WinForms control, and such
            // messages are ignored.
            Control pTarget = Control.FromHandle(m.HWnd);
            if (pTarget == null || !IsControlOrChild(filterAdvancedQuery, pTarget))
                return false;

            // Clicks are only intercepted while the node currently being edited is protected;
            // otherwise every click proceeds.
            Node pEditorNode = GetAdvancedEditorNode();
            if (!IsProtectedAdvancedNode(pEditorNode))
                return false;

            // LParam coordinates are relative to the target window, so they go to screen space and
            // then to filter-control client space. A click at (5,5) in a child at (200,40) within
            // the filter becomes roughly (205,45).
            Point pClientPoint = filterAdvancedQuery.PointToClient(pTarget.PointToScreen(GetMessagePoint(m)));
            Node pHitNode = GetAdvancedFilterNodeAt(pClientPoint);
            // A click on a different node proceeds normally unless it landed inside the active
            // editor itself.
            if (!ReferenceEquals(pHitNode, pEditorNode) && !IsActiveAdvancedEditorTarget(pTarget))
                return false;

            // Returning true swallows the message. The editor is closed first and focus moves to
            // the parent, so the protected node is left without an open editor.
            CloseProtectedAdvancedValueEditor();
            Parent?.Focus();
            return true;
        }

        /// <summary>判斷是否為會啟動進階查詢編輯器的滑鼠訊息。</summary>
        private bool IsProtectedAdvancedMouseMessage(int nMessage)
        {
            return nMessage == WM_LBUTTONDOWN ||
                nMessage == WM_LBUTTONDBLCLK ||
                nMessage == WM_RBUTTONDOWN;
        }

        /// <summary>判斷指定控制項是否為父控制項本體或其子控制項。</summary>
        private bool IsControlOrChild(Control pParent, Control pControl)
        {
            // Walks up the Parent chain from pControl. A text box inside an editor inside the
            // filter control yields true for the filter control, and a null pControl yields false.
            Control pCurrent = pControl;
            while (pCurrent != null)
            {
                if (ReferenceEquals(pCurrent, pParent))
                    return true;

                pCurrent = pCurrent.Parent;
            }

            return false;
        }

        /// <summary>判斷訊息是否已經在作用中的進階查詢編輯器內。</summary>
        private bool IsActiveAdvancedEditorTarget(Control pControl)
        {
            BaseEdit pEditor = filterAdvancedQuery?.ActiveEditor;
            // False when no editor is open, so only hit-testing by node can trigger interception.
            return pEditor != null && pControl != null && IsControlOrChild(pEditor, pControl);
        }

        /// <summary>取得 Win32 滑鼠訊息 LParam 內的客戶端座標。</summary>
        private Point GetMessagePoint(Message pMessage)
        {
            // LParam packs x in the low 16 bits and y in the next 16. Casting to short keeps
            // negative coordinates: 0x0032000A gives (10, 50), and a low word of 0xFFFF gives x =
            // -1.
            long nValue = pMessage.LParam.ToInt64();
            int nX = unchecked((short)(nValue & 0xFFFF));
            int nY = unchecked((short)((nValue >> 16) & 0xFFFF));
            return new Point(nX, nY);
        }

        /// <summary>新進階條件節點初始化為等於運算。</summary>
        private void FilterAdvancedQuery_InitNode(object sender, DevExpress.XtraEditors.Filtering.InitNodeEventArgs e)
        {
            // Only brand-new nodes are set to Equals; nodes loaded from existing criteria keep
            // their operation.
            if (e != null && e.IsNewNode)
                e.SetOperation(ClauseType.Equals);
        }

        /// <summary>進階查詢正式開啟右鍵選單前，依目前欄位限制可用運算項目。</summary>
        private void FilterAdvancedQuery_PopupMenuShowing(object sender, DevExpress.XtraEditors.Filtering.PopupMenuShowingEventArgs e)
        {
            if (e?.Menu == null)
                return;

            // A protected node gets no menu of any kind.
            if (IsProtectedAdvancedNode(e.CurrentNode))
            {
                e.Cancel = true;
                return;
            }

            // Menu and element types are compared by their enum names as text, ignoring case.
            string sMenuType = e.MenuType.ToString();
            string sFocusedElementType = e.FocusedElementType.ToString();
            bool bIsColumnMenu = string.Equals(sMenuType, "Column", StringComparison.OrdinalIgnoreCase);
            bool bIsGroupMenu = string.Equals(sMenuType, "Group", StringComparison.OrdinalIgnoreCase);
            // Operand menus are cancelled entirely, so the user cannot switch the operand kind of
            // a clause.
            bool bIsOperandMenu = sFocusedElementType.IndexOf("Operand", StringComparison.OrdinalIgnoreCase) >= 0 ||
                string.Equals(sMenuType, "AdditionalOperandParameter", StringComparison.OrdinalIgnoreCase);
            bool bIsOperationMenu = string.Equals(sMenuType, "Clause", StringComparison.OrdinalIgnoreCase) ||
                sFocusedElementType.IndexOf("Operation", StringComparison.OrdinalIgnoreCase) >= 0;
            if (bIsOperandMenu)
            {
                e.Cancel = true;
                return;
            }

            if (bIsOperationMenu)
            {
                // These clause types are removed for every field, whatever its type.
                ClauseType[] aUnsupported = new ClauseType[]
                {
                    ClauseType.Between,
                    ClauseType.NotBetween,
                    ClauseType.Contains,
                    ClauseType.DoesNotContain,
                    ClauseType.IsNullOrEmpty,
                    ClauseType.IsNotNullOrEmpty,
                    ClauseType.IsLaterThisMonth,
                    ClauseType.IsNextWeek,
                    ClauseType.IsLaterThisWeek,
                    ClauseType.IsTomorrow,
                    ClauseType.IsToday,
                    ClauseType.IsYesterday,
                    ClauseType.IsEarlierThisWeek,
                    ClauseType.IsLastWeek,
                    ClauseType.IsEarlierThisMonth,
                    ClauseType.IsEarlierThisYear,
                    ClauseType.IsPriorThisYear,
                    ClauseType.IsYearToDate,
                    ClauseType.IsThisWeek,
                    ClauseType.IsThisMonth,
                    ClauseType.IsThisYear,
                    ClauseType.IsLastMonth
                };
                foreach (ClauseType pType in aUnsupported)
                {
                    e.Menu.Remove(pType);
                }

                // If no field can be resolved, sField is null. The field then counts as neither
                // string nor categorical, so the non-string branch also removes multi-value
                // operators.
                string sField = GetNodeField(e.CurrentNode);
                bool bIsStringField = IsStringAdvancedField(sField);
                if (bIsStringField)
                {
                    // For string fields the plain Contains items are already gone, while Like and
                    // Not Like are relabelled as the text-containment choices. Null checks read as
                    // blank checks.
                    RenameStringOperationMenuItems(e.Menu.Items);
                    RenameNullOperationMenuItems(e.Menu.Items);
                }
                else
                {
                    // Non-string fields lose the Like and begins/ends-with items. Categorical
                    // fields keep Is any of and Is none of, and all other fields lose them.
                    RemoveStringOnlyOperators(e.Menu.Items);
                    if (!IsCategoricalValueField(sField))
                        RemoveMultiValueOperators(e.Menu.Items);

                    RemoveDateTimeOperatorGroups(e.Menu.Items);
                }
            }

            if (bIsColumnMenu)
            {
                // Applies to the column menu only.
                RemoveForeignDatasourceFields(e.Menu.Items);
                StripCurrentDatasourcePrefixFromFields(e.Menu.Items);
            }

            // Group menus keep only And and Or.
            if (bIsGroupMenu)
                KeepOnlyAndOrGroupOperators(e.Menu.Items);
        }

        /// <summary>右鍵選單即將顯示時，阻止對反射區域運算欄位的選單開啟。</summary>
        private void FilterAdvancedQuery_ShowFilterControlMenu(object sender, DevExpress.XtraEditors.Filtering.ShowFilterControlMenuEventArgs e)
        {
            // Cancelling the menu event alone could leave an editor already open, so it is closed
            // as well.
            if (!IsProtectedAdvancedNode(GetEventNode(e)))
                return;

            SetEventCancel(e);
            CloseProtectedAdvancedValueEditor();
        }

        /// <summary>進階值編輯器建立前，阻止反射區域運算欄位開啟值編輯器。</summary>
        private void FilterAdvancedQuery_BeforeCreateValueEditor(object sender, DevExpress.XtraEditors.Filtering.CreateValueEditorEventArgs e)
        {
            if (!IsProtectedAdvancedNode(GetEventNode(e)))
                return;

            SetEventCancel(e);
            CloseProtectedAdvancedValueEditor();
        }

        /// <summary>進階值編輯器顯示前，阻止反射區域運算欄位開啟值編輯器。</summary>
        private void FilterAdvancedQuery_BeforeShowValueEditor(object sender, DevExpress.XtraEditors.Filtering.ShowValueEditorEventArgs e)
        {
            if (!IsProtectedAdvancedNode(GetEventNode(e)))
                return;

            SetEventCancel(e);
            CloseProtectedAdvancedValueEditor();
        }

        /// <summary>進階查詢的作用中編輯節點若為反射區域運算欄位，鎖定並關閉當下編輯器；其他欄位附加載入全部值的處理。</summary>
        private void FilterAdvancedQuery_ValueEditorShown(object sender, DevExpress.XtraEditors.Filtering.ValueEditorEventArgs e)
        {
            // Both the node carried by the event and the node currently in the editor are checked.
            // The editor is made read-only before closing so that no input slips in between.
            if (IsProtectedAdvancedNode(GetEventNode(e)) || IsProtectedAdvancedNode(GetAdvancedEditorNode()))
            {
                SetActiveAdvancedEditorReadOnly();
                CloseProtectedAdvancedValueEditor();
                return;
            }

            // Non-protected nodes get the load-all handler on the active editor, which may be
            // null.
            AttachLoadAllValuesHandler(filterAdvancedQuery?.ActiveEditor);
        }

        /// <summary>自訂值編輯器決策：反射運算欄位使用暫時唯讀編輯器；其他條件欄位依資料來源查詢真實值。</summary>
        private void FilterAdvancedQuery_CustomValueEditorForEditing(object sender, DevExpress.XtraEditors.Filtering.CustomValueEditorArgs e)
        {
            // A protected node still receives a read-only text editor; the other handlers then
            // close it.
            if (IsProtectedAdvancedNode(e?.Node))
            {
                e.RepositoryItem = CreateReadOnlyRepositoryItem();
                return;
            }

            string sField = GetAdvancedEditorField(e);
            // BeginsWith and EndsWith get a checked multi-select list. Every other operation gets
            // the single-value popup.
            bool bMultiSelect = e?.Operation == ClauseType.BeginsWith ||
                e?.Operation == ClauseType.EndsWith;
            RepositoryItem pRepositoryItem = CreateAdvancedValueRepositoryItem(sField, bMultiSelect);
            // A null result leaves DevExpress's default editor in place.
            if (pRepositoryItem != null)
                e.RepositoryItem = pRepositoryItem;
        }

        /// <summary>從條件欄位清單移除非目前圖層 datasource 的欄位。</summary>
        private void RemoveForeignDatasourceFields(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            // Iterates backwards so RemoveAt does not shift items not yet visited. A submenu is
            // cleaned first and may then be removed itself.
            for (int nIndex = pItems.Count - 1; nIndex >= 0; nIndex--)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    RemoveForeignDatasourceFields(pSubMenu.Items);

                if (IsForeignDatasourceCaption(pItem.Caption))
                    pItems.RemoveAt(nIndex);
            }
        }

        /// <summary>判斷欄位顯示文字是否帶有其他 datasource 的前綴。</summary>
        private bool IsForeignDatasourceCaption(string sCaption)
        {
            // Null or blank captions are never foreign.
            if (string.IsNullOrWhiteSpace(sCaption))
                return false;

            // '&' is the menu mnemonic marker, so it is dropped before prefix matching. A caption
            // "&Other:Name", where Other is a different DataSourceType name, matches and is
            // removed.
            string sDisplaySource = sCaption.Replace("&", "").Trim();
            // Every enum value other than the current one is tried, so any other source's prefix
            // causes removal.
            foreach (DataSourceType eDataSource in Enum.GetValues(typeof(DataSourceType)))
            {
                if (eDataSource == m_pContext.DataSourceType)
                    continue;

                if (sDisplaySource.StartsWith(eDataSource.ToString() + ":", StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>去除條件欄位選單中目前 datasource 的顯示前綴。</summary>
        private void StripCurrentDatasourcePrefixFromFields(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            // The prefix is the current DataSourceType name plus a colon. "Current:Name" becomes
            // "Name", matched case-insensitively.
            string sPrefix = m_pContext.DataSourceType.ToString() + ":";
            // Iterates forwards because nothing is removed here.
            for (int nIndex = 0; nIndex < pItems.Count; nIndex++)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    StripCurrentDatasourcePrefixFromFields(pSubMenu.Items);

                string sCaption = pItem.Caption;
                if (string.IsNullOrWhiteSpace(sCaption))
                    continue;

                string sDisplaySource = sCaption.Replace("&", "").Trim();
                if (sDisplaySource.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
                    pItem.Caption = sDisplaySource.Substring(sPrefix.Length).Trim();
            }
        }

        /// <summary>進階查詢群組運算只保留 And / Or。</summary>
        private void KeepOnlyAndOrGroupOperators(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            for (int nIndex = pItems.Count - 1; nIndex >= 0; nIndex--)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    KeepOnlyAndOrGroupOperators(pSubMenu.Items);

                // Null captions become null and fail both comparisons, so such items are removed.
                // A submenu whose own caption is neither And nor Or is removed with all its
                // children.
                string sCaption = pItem.Caption?.Replace("&", "").Trim();
                bool bKeep = string.Equals(sCaption, "And", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Or", StringComparison.OrdinalIgnoreCase);
                if (!bKeep)
                    pItems.RemoveAt(nIndex);
            }
        }

        /// <summary>取得 DevExpress 條件節點對應的欄位名稱。</summary>
        private string GetNodeField(Node pNode)
        {
            // Resolution order is the first operand's property name, then the clause's bound
            // property, then each element's focused filter property, then reflection. The first
            // non-blank name wins.
            if (pNode == null)
                return null;

            if (pNode is ClauseNode pClauseNode)
            {
                string sOperandField = pClauseNode.FirstOperand?.PropertyName;
                if (!string.IsNullOrWhiteSpace(sOperandField))
                    return sOperandField;

                string sBoundField = GetBoundPropertyName(pClauseNode.Property);
                if (!string.IsNullOrWhiteSpace(sBoundField))
                    return sBoundField;
            }

            // The reflection fallback reads FirstOperand, Operand and Property, including
            // non-public ones, and any exception there yields null.
            try
            {
                string sField;
                int nElementCount = pNode.Elements?.Count ?? 0;
                for (int nIndex = 0; nIndex < nElementCount; nIndex++)
                {
                    sField = GetBoundPropertyName(pNode.GetFocusedFilterProperty(nIndex));
                    if (!string.IsNullOrWhiteSpace(sField))
                        return sField;
                }

                foreach (string sPropertyName in new string[] { "FirstOperand", "Operand", "Property" })
                {
                    PropertyInfo pInfo = pNode.GetType().GetProperty(sPropertyName,
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    object pValue = pInfo?.GetValue(pNode);
                    sField = GetOperandOrPropertyName(pValue);
                    if (!string.IsNullOrWhiteSpace(sField))
                        return sField;
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>從 OperandProperty、文字或暴露 PropertyName 的物件取出欄位名稱。</summary>
        private string GetOperandOrPropertyName(object pValue)
        {
            // Accepts three shapes: an OperandProperty, a plain string, or an object with a
            // PropertyName, Name, FieldName or ColumnName string property, tried in that order.
            if (pValue == null)
                return null;

            // An OperandProperty name is returned as is, while every other path goes through
            // NormalizeAdvancedFieldName.
            if (pValue is OperandProperty pOperandProperty)
                return pOperandProperty.PropertyName;

            if (pValue is string sFieldName)
                return NormalizeAdvancedFieldName(sFieldName);

            foreach (string sPropertyName in new string[] { "PropertyName", "Name", "FieldName", "ColumnName" })
            {
                PropertyInfo pInfo = pValue.GetType().GetProperty(sPropertyName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (pInfo?.GetValue(pValue) is string sText && !string.IsNullOrWhiteSpace(sText))
                    return NormalizeAdvancedFieldName(sText);
            }

            return null;
        }

        /// <summary>讀取繫結屬性物件對應的欄位名稱。</summary>
        private string GetBoundPropertyName(object pBoundProperty)
        {
            return GetOperandOrPropertyName(pBoundProperty);
        }

        /// <summary>判斷指定欄位是否為可搜尋的字串欄位。</summary>
        private bool IsStringAdvancedField(string sField)
        {
            // Categorical fields are excluded first. Fields whose type is String or Unknown then
            // count as searchable strings, so an untyped field gets the string operators.
            if (string.IsNullOrWhiteSpace(sField))
                return false;

            if (IsCategoricalValueField(sField))
                return false;

            QueryValueType eValueType = GetValueType(NormalizeAdvancedFieldName(sField));
            return eValueType == QueryValueType.String || eValueType == QueryValueType.Unknown;
        }

        /// <summary>判斷指定欄位是否配置為單/多選類型值清單，而不是樣本比對模糊搜尋。</summary>
        private bool IsCategoricalValueField(string sField)
        {
            return !string.IsNullOrWhiteSpace(sField) && m_pCategoricalValueFields.Contains(NormalizeAdvancedFieldName(sField));
        }

        /// <summary>非字串欄位移除字串專用的比對運算子。</summary>
        private void RemoveStringOnlyOperators(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            // Removes a set of captions that are matched exactly, not as substrings. "Contains the
            // text" goes, but "Contains" does not.
            for (int nIndex = pItems.Count - 1; nIndex >= 0; nIndex--)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    RemoveStringOnlyOperators(pSubMenu.Items);

                string sCaption = pItem.Caption?.Replace("&", "").Trim();
                bool bRemove = string.Equals(sCaption, "Begins with", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Starts with", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Ends with", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Is like", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Is not like", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Like", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Not Like", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Contains the text", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Does not contain the text", StringComparison.OrdinalIgnoreCase);
                if (bRemove)
                    pItems.RemoveAt(nIndex);
            }
        }

        /// <summary>非字串欄位不支援字串集合運算。</summary>
        private void RemoveMultiValueOperators(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            // Same backward-removal pattern. Is any of and Is none of are handled here, not by
            // RemoveStringOnlyOperators.
            for (int nIndex = pItems.Count - 1; nIndex >= 0; nIndex--)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    RemoveMultiValueOperators(pSubMenu.Items);

                string sCaption = pItem.Caption?.Replace("&", "").Trim();
                bool bRemove = string.Equals(sCaption, "Contains", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Does not contain", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Is any of", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Is none of", StringComparison.OrdinalIgnoreCase);
                if (bRemove)
                    pItems.RemoveAt(nIndex);
            }
        }

        /// <summary>非字串欄位隱藏日期與時間運算項目；群組標題本身也一併隱藏。</summary>
        private void RemoveDateTimeOperatorGroups(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            // Removing a group heading also removes every operator beneath it.
            for (int nIndex = pItems.Count - 1; nIndex >= 0; nIndex--)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    RemoveDateTimeOperatorGroups(pSubMenu.Items);

                string sCaption = pItem.Caption?.Replace("&", "").Trim();
                bool bRemove = string.Equals(sCaption, "Date and time operators", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Advanced date and time operators", StringComparison.OrdinalIgnoreCase);
                if (bRemove)
                    pItems.RemoveAt(nIndex);
            }
        }

        /// <summary>字串模糊比對運算項目以清楚的條件文字呈現。</summary>
        private void RenameStringOperationMenuItems(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            // Renames in place without removing anything, so forward iteration is enough.
            for (int nIndex = 0; nIndex < pItems.Count; nIndex++)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    RenameStringOperationMenuItems(pSubMenu.Items);

                string sCaption = pItem.Caption?.Replace("&", "").Trim();
                // Both caption forms the menu may show, "Is like" and "Like", map to one label.
                if (string.Equals(sCaption, "Is like", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Like", StringComparison.OrdinalIgnoreCase))
                    pItem.Caption = "Contains the text";
                else if (string.Equals(sCaption, "Is not like", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Not Like", StringComparison.OrdinalIgnoreCase))
                    pItem.Caption = "Does not contain the text";
            }
        }

        /// <summary>字串欄位的空值運算項目同時涵蓋 NULL 與空字串。</summary>
        private void RenameNullOperationMenuItems(DXMenuItemCollection pItems)
        {
            if (pItems == null)
                return;

            for (int nIndex = 0; nIndex < pItems.Count; nIndex++)
            {
                DXMenuItem pItem = pItems[nIndex];
                if (pItem is DXSubMenuItem pSubMenu)
                    RenameNullOperationMenuItems(pSubMenu.Items);

                string sCaption = pItem.Caption?.Replace("&", "").Trim();
                // Both the null and the null-or-empty captions are folded into one "blank"
                // wording.
                if (string.Equals(sCaption, "Is null or empty", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Is null", StringComparison.OrdinalIgnoreCase))
                    pItem.Caption = "Is blank";
                else if (string.Equals(sCaption, "Is not null or empty", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sCaption, "Is not null", StringComparison.OrdinalIgnoreCase))
                    pItem.Caption = "Is not blank";
            }
        }

        /// <summary>建立唯讀的文字值編輯器。</summary>
        private RepositoryItem CreateReadOnlyRepositoryItem()
        {
            // A text editor with ReadOnly set, returned fresh on each call.
            RepositoryItemTextEdit pItem = new RepositoryItemTextEdit();
            pItem.ReadOnly = true;
            return pItem;
        }

        /// <summary>依欄位的候選值與可用欄位運算元建立進階查詢值編輯器；多選時使用勾選下拉清單。</summary>
        private RepositoryItem CreateAdvancedValueRepositoryItem(string sField, bool bMultiSelect)
        {
            // The name is normalised before lookup, so a blank result means no custom editor.
            sField = NormalizeAdvancedFieldName(sField);
            if (string.IsNullOrWhiteSpace(sField))
                return null;

            DataSourceType eDataSource = GetAdvancedColumnDataSource(sField);
            QueryValueCandidateResult pCandidates = GetAdvancedValueCandidates(sField, eDataSource);
            // Field operands are only offered in single-select mode; multi-select always reports
            // none.
            bool bHasFieldOperands = !bMultiSelect && GetAvailableAdvancedFieldOperands(sField).Count > 0;
            // With neither candidates nor field operands, null is returned and the default editor
            // stays.
            if (pCandidates == null && !bHasFieldOperands)
                return null;

            bool bHasDisplayItems = pCandidates?.DisplayItems != null && pCandidates.DisplayItems.Count > 0;
            bool bHasValues = pCandidates?.Values != null && pCandidates.Values.Count > 0;
            // Empty candidate lists with no field operands also fall back to the default editor.
            if (!bHasDisplayItems && !bHasValues && !bHasFieldOperands)
                return null;

            if (bMultiSelect)
            {
                // A multi-select editor needs candidates. A field with only field operands gets no
                // custom editor in this mode.
                if (pCandidates == null)
                    return null;

                RepositoryItemCheckedComboBoxEdit pCheckedItem = new RepositoryItemCheckedComboBoxEdit();
                pCheckedItem.TextEditStyle = TextEditStyles.Standard;
                // Sampled candidates gain a load-all button so the full value list can be
                // requested.
                if (pCandidates.IsSampleValues)
                    AddLoadAllValuesButton(pCheckedItem, sField);

                AddAdvancedCheckedValueItems(pCheckedItem.Items, pCandidates);
                return pCheckedItem;
            }

            // Single-select editors always go through the popup builder. For example, a field with
            // no candidate values but with field operands is called with hasValues false and
            // hasFieldOperands true.
            return CreateAdvancedValuePopupRepositoryItem(sField, pCandidates, bHasValues || bHasDisplayItems, bHasFieldOperands);
        }
    }
}
