// Stands in for DevExpress.XtraEditors.Filtering and FilterControl (DevExpress WinForms, not served): a filter
// editor that shows its criteria as text; the user's text is parsed into FilterCriteria and FilterChanged is raised.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Filtering
{
    /// <summary>A node of the filter tree: a group of nodes or one clause on a property.</summary>
    public class Node
    {
        public GroupNode ParentNode { get; internal set; }
        public Node Parent => ParentNode;
        public virtual IList<OperandProperty> Elements => new List<OperandProperty>();
        public OperandProperty GetFocusedFilterProperty(int elementIndex) => elementIndex >= 0 && elementIndex < Elements.Count ? Elements[elementIndex] : null;
        /// <summary>
        /// Only GroupNode overrides ToCriteria in this stub, so a ClauseNode always gives null and
        /// never turns back into criteria. In DevExpress each node gives the criteria it stands
        /// for.
        /// </summary>
        public virtual CriteriaOperator ToCriteria() => null;
    }

    public class GroupNode : Node
    {
        public GroupOperatorType NodeType { get; set; }
        public List<Node> SubNodes { get; } = new List<Node>();
        public IList<Node> Nodes => SubNodes;
        public override CriteriaOperator ToCriteria() => GroupOperator.Combine(NodeType, SubNodes.Select(n => n.ToCriteria()).ToArray());
    }

    public class ClauseNode : Node
    {
        public ClauseType Operation { get; set; }
        public OperandProperty FirstOperand { get; set; }
        public string PropertyName => FirstOperand?.PropertyName;
        public OperandProperty Property => FirstOperand;
        public override IList<OperandProperty> Elements => FirstOperand == null ? new List<OperandProperty>() : new List<OperandProperty> { FirstOperand };
        public List<CriteriaOperator> AdditionalOperands { get; } = new List<CriteriaOperator>();
    }

    /// <summary>Turns criteria into the node tree that the filter's events report.</summary>
    internal static class NodeBuilder
    {
        internal static Node Build(CriteriaOperator criteria, GroupNode parent)
        {
            switch (criteria)
            {
                case GroupOperator group:
                    var node = new GroupNode { NodeType = group.OperatorType, ParentNode = parent };
                    foreach (var operand in group.Operands) node.SubNodes.Add(Build(operand, node));
                    return node;
                case BinaryOperator binary:
                    var clause = new ClauseNode { ParentNode = parent, FirstOperand = binary.LeftOperand as OperandProperty, Operation = ToClause(binary.OperatorType) };
                    clause.AdditionalOperands.Add(binary.RightOperand);
                    return clause;
                case FunctionOperator function:
                    var fn = new ClauseNode { ParentNode = parent, FirstOperand = function.Operands.OfType<OperandProperty>().FirstOrDefault() };
                    // Any function other than Contains, StartsWith or EndsWith becomes
                    // IsNullOrEmpty here, whatever its real operator is.
                    fn.Operation = function.OperatorType == FunctionOperatorType.Contains ? ClauseType.Contains : function.OperatorType == FunctionOperatorType.StartsWith ? ClauseType.BeginsWith
                        : function.OperatorType == FunctionOperatorType.EndsWith ? ClauseType.EndsWith : ClauseType.IsNullOrEmpty;
                    fn.AdditionalOperands.AddRange(function.Operands.Skip(1));
                    return fn;
                case InOperator inOperator:
                    var any = new ClauseNode { ParentNode = parent, FirstOperand = inOperator.LeftOperand as OperandProperty, Operation = ClauseType.AnyOf };
                    any.AdditionalOperands.AddRange(inOperator.Operands);
                    return any;
                case BetweenOperator between:
                    var range = new ClauseNode { ParentNode = parent, FirstOperand = between.TestExpression as OperandProperty, Operation = ClauseType.Between };
                    range.AdditionalOperands.Add(between.BeginExpression);
                    range.AdditionalOperands.Add(between.EndExpression);
                    return range;
                case UnaryOperator unary when unary.OperatorType == UnaryOperatorType.IsNull:
                    return new ClauseNode { ParentNode = parent, FirstOperand = unary.Operand as OperandProperty, Operation = ClauseType.IsNull };
                // A NOT turns only Contains into DoesNotContain and IsNull into IsNotNull. Any
                // other negated clause keeps its plain operation here, although DevExpress
                // ClauseType also has negated forms such as NotBetween, NoneOf and NotLike.
                case UnaryOperator not when not.Operand != null:
                    var inner = Build(not.Operand, parent);
                    if (inner is ClauseNode c && c.Operation == ClauseType.Contains) c.Operation = ClauseType.DoesNotContain;
                    else if (inner is ClauseNode n && n.Operation == ClauseType.IsNull) n.Operation = ClauseType.IsNotNull;
                    return inner;
                // Criteria of any other kind become an empty group, so they show no clause in the
                // tree.
                default:
                    return new GroupNode { ParentNode = parent };
            }
        }

        private static ClauseType ToClause(BinaryOperatorType type)
        {
            switch (type)
            {
                case BinaryOperatorType.NotEqual: return ClauseType.DoesNotEqual;
                case BinaryOperatorType.Greater: return ClauseType.Greater;
                case BinaryOperatorType.GreaterOrEqual: return ClauseType.GreaterOrEqual;
                case BinaryOperatorType.Less: return ClauseType.Less;
                case BinaryOperatorType.LessOrEqual: return ClauseType.LessOrEqual;
                case BinaryOperatorType.Like: return ClauseType.Like;
                default: return ClauseType.Equals;
            }
        }
    }

    public enum FilterControlMenuType { Clause, Group, Column, Value, NodeAction, AdditionalOperandParameter }

    public enum ElementType { None, Operation, Property, Value, AdditionalOperandParameter, Group, NodeAction, NodeAdd, NodeRemove, FieldAction, ItemCollection }

    public class FilterColumn
    {
        public string FieldName { get; protected set; }
        public string ColumnCaption { get; protected set; }
        public Type ColumnType { get; protected set; }
        public RepositoryItem ColumnEditor { get; protected set; }
    }

    public class UnboundFilterColumn : FilterColumn
    {
        public UnboundFilterColumn(string caption, string fieldName, Type columnType, RepositoryItem columnEditor, FilterColumnClauseClass clauseClass)
        { ColumnCaption = caption; FieldName = fieldName; ColumnType = columnType; ColumnEditor = columnEditor; ClauseClass = clauseClass; }
        public FilterColumnClauseClass ClauseClass { get; }
    }

    public enum FilterColumnClauseClass { Generic, String, DateTime, Lookup, Blob }

    public class FilterColumnCollection : List<FilterColumn>
    {
        public FilterColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }

    public delegate void InitNodeEventHandler(object sender, InitNodeEventArgs e);

    public class InitNodeEventArgs : EventArgs
    {
        public InitNodeEventArgs(ClauseNode node, bool isNewNode) { Node = node; IsNewNode = isNewNode; }
        public ClauseNode Node { get; }
        public bool IsNewNode { get; }
        public string PropertyName => Node?.PropertyName;
        public void SetOperation(ClauseType operation) { if (Node != null) Node.Operation = operation; }
    }

    /// <summary>A menu of the filter editor; operation items carry their clause type in Tag.</summary>
    public class FilterControlMenu : DXPopupMenu
    {
        public void Remove(ClauseType operation)
        {
            foreach (var item in Items.Where(i => Equals(i.Tag, operation)).ToList()) Items.Remove(item);
        }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class PopupMenuShowingEventArgs : CancelEventArgs
    {
        public PopupMenuShowingEventArgs(FilterControlMenu menu, Node currentNode, FilterControlMenuType menuType, ElementType focusedElementType) { Menu = menu; CurrentNode = currentNode; MenuType = menuType; FocusedElementType = focusedElementType; }
        public FilterControlMenu Menu { get; }
        public Node CurrentNode { get; }
        public FilterControlMenuType MenuType { get; }
        public ElementType FocusedElementType { get; }
        public Point Point { get; set; }
    }

    public delegate void ShowFilterControlMenuEventHandler(object sender, ShowFilterControlMenuEventArgs e);

    public class ShowFilterControlMenuEventArgs : PopupMenuShowingEventArgs
    {
        public ShowFilterControlMenuEventArgs(FilterControlMenu menu, Node currentNode, FilterControlMenuType menuType, ElementType focusedElementType) : base(menu, currentNode, menuType, focusedElementType) { }
    }

    public delegate void CreateValueEditorEventHandler(object sender, CreateValueEditorEventArgs e);

    public class CreateValueEditorEventArgs : EventArgs
    {
        public CreateValueEditorEventArgs(ClauseNode node, RepositoryItem item) { CurrentNode = node; RepositoryItem = item; }
        public ClauseNode CurrentNode { get; }
        public RepositoryItem RepositoryItem { get; set; }
        public int FocusedElementIndex { get; set; }
        public BaseEdit Editor { get; set; }
    }

    public delegate void ShowValueEditorEventHandler(object sender, ShowValueEditorEventArgs e);

    public class ShowValueEditorEventArgs : CancelEventArgs
    {
        public ShowValueEditorEventArgs(BaseEdit editor, ClauseNode node, int operandIndex) { Editor = editor; CurrentNode = node; OperandIndex = operandIndex; }
        public BaseEdit Editor { get; set; }
        public ClauseNode CurrentNode { get; }
        public int OperandIndex { get; }
    }

    public delegate void ValueEditorEventHandler(object sender, ValueEditorEventArgs e);

    public class ValueEditorEventArgs : EventArgs
    {
        public ValueEditorEventArgs(BaseEdit editor) { Editor = editor; }
        public BaseEdit Editor { get; }
    }

    public delegate void CustomValueEditorHandler(object sender, CustomValueEditorArgs e);

    public class CustomValueEditorArgs : EventArgs
    {
        public CustomValueEditorArgs(RepositoryItem item, ClauseNode node, int operandIndex) { RepositoryItem = item; Node = node; OperandIndex = operandIndex; }
        public RepositoryItem RepositoryItem { get; set; }
        public ClauseNode Node { get; }
        public int OperandIndex { get; }
        public string PropertyName => Node?.PropertyName;
        public ClauseType Operation => Node?.Operation ?? ClauseType.Equals;
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.XtraEditors.Filtering;

    public class FilterChangedEventArgs : EventArgs
    {
        public FilterChangedEventArgs(FilterChangedAction action, Node currentNode) { Action = action; CurrentNode = currentNode; }
        public FilterChangedAction Action { get; }
        public Node CurrentNode { get; }
    }

    public enum FilterChangedAction { RebuildWholeTree, AddNode, RemoveNode, FieldNameChange, OperationChange, ValueChanged, GroupTypeChanged, ClearAll }

    public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs e);

    /// <summary>A filter editor: the criteria are shown as text, and the user's text is read back as criteria.</summary>
    /// <summary>Layout figures of a FilterControl: the height of one condition row.</summary>
    public class FilterControlViewInfo
    {
        public int NodeHeight { get; set; }
    }

    public class FilterControl : UserControl
    {
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private readonly Label _error = new Label { Dock = DockStyle.Bottom, ForeColor = Color.DarkRed, Height = 18 };
        private CriteriaOperator _criteria;
        private bool _syncing;

        public FilterControl()
        {
            Controls.Add(_text);
            Controls.Add(_error);
            _text.Leave += (s, e) => ApplyText();
            _text.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter && e.Control) { ApplyText(); e.Handled = true; } };
        }

        public FilterColumnCollection FilterColumns { get; } = new FilterColumnCollection();
        public int NodeSeparatorHeight { get; set; }
        public bool UseMenuForOperandsAndOperators { get; set; }
        public bool ShowOperandTypeIcon { get; set; }
        public bool ShowGroupCommandsIcon { get; set; }
        /// <summary>
        /// ActiveEditor is always null in this stub. DevExpress gives the open value editor while a
        /// value is being edited.
        /// </summary>
        public BaseEdit ActiveEditor => null;
        public FilterControlViewInfo FilterViewInfo => new FilterControlViewInfo { NodeHeight = _text.Font.Height + 8 };
        /// <summary>
        /// RootNode builds a new tree from the criteria on every read, so changes to the returned
        /// nodes leave the filter as it was. In DevExpress RootNode is the live tree that the
        /// editor shows and edits.
        /// </summary>
        public Node RootNode => NodeBuilder.Build(_criteria, null);

        /// <summary>
        /// Only InitNode and FilterChanged are ever raised in this stub, because the filter is
        /// edited as text. DevExpress raises the menu and value-editor events from its tree UI.
        /// </summary>
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event ShowFilterControlMenuEventHandler ShowFilterControlMenu;
        public event CreateValueEditorEventHandler BeforeCreateValueEditor;
        public event ShowValueEditorEventHandler BeforeShowValueEditor;
        public event CustomValueEditorHandler CustomValueEditorForEditing;
        public event ValueEditorEventHandler ValueEditorShown;
        public event InitNodeEventHandler InitNode;
        public event FilterChangedEventHandler FilterChanged;

        public CriteriaOperator FilterCriteria
        {
            get => _criteria;
            set
            {
                _criteria = value;
                _syncing = true;
                _text.Text = CriteriaOperator.ToString(value);
                _syncing = false;
                _error.Text = "";
                FilterChanged?.Invoke(this, new FilterChangedEventArgs(FilterChangedAction.RebuildWholeTree, RootNode));
            }
        }

        public string FilterString { get => CriteriaOperator.ToString(_criteria); set => FilterCriteria = CriteriaOperator.Parse(value); }

        /// <summary>Reads the typed text; text that does not parse is reported and leaves the criteria unchanged.</summary>
        public void ApplyText()
        {
            if (_syncing || _text.Text == CriteriaOperator.ToString(_criteria)) return;
            try
            {
                var criteria = CriteriaOperator.Parse(_text.Text);
                if (criteria != null)
                    foreach (var clause in Leaves(NodeBuilder.Build(criteria, null)).OfType<ClauseNode>())
                        InitNode?.Invoke(this, new InitNodeEventArgs(clause, true));
                FilterCriteria = criteria;
            }
            catch (FormatException ex) { _error.Text = ex.Message; }
        }

        private static IEnumerable<Node> Leaves(Node node) => node is GroupNode group ? group.SubNodes.SelectMany(Leaves) : new[] { node };

        public void SetFilterColumnsCollection(FilterColumnCollection columns) { FilterColumns.Clear(); FilterColumns.AddRange(columns); }
        /// <summary>
        /// ApplyFilter only reads the typed text here, as ApplyText does. DevExpress applies the
        /// criteria to the control being filtered.
        /// </summary>
        public void ApplyFilter() => ApplyText();
    }
}
