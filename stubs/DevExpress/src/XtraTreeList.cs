// Stands in for DevExpress.XtraTreeList (DevExpress WinForms, not served): a tree of nodes with column values,
// shown in a TreeView; nodes come from AppendNode or from a data source with key and parent fields.
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn
    {
        public string FieldName { get; set; } = "";
        public string Caption { get; set; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public int Width { get; set; } = 100;
        public int AbsoluteIndex { get; internal set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
    }

    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool AllowSort { get; set; } = true;
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
        public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
        public TreeListColumn ColumnByFieldName(string fieldName) => this[fieldName];
        public TreeListColumn AddVisible(string fieldName) => AddVisible(fieldName, fieldName);
        public TreeListColumn AddVisible(string fieldName, string caption)
        {
            var column = new TreeListColumn { FieldName = fieldName, Caption = caption, VisibleIndex = Count, AbsoluteIndex = Count };
            Add(column);
            return column;
        }
        public TreeListColumn AddField(string fieldName) { var c = AddVisible(fieldName); c.Visible = false; return c; }
        public void AddRange(TreeListColumn[] columns) { foreach (var c in columns) { c.AbsoluteIndex = Count; Add(c); } }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A node: its values by column, its children and the TreeNode that shows it.</summary>
    public class TreeListNode
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal TreeListNode(TreeList owner, TreeListNode parent)
        {
            TreeList = owner;
            ParentNode = parent;
            Nodes = new TreeListNodes(owner, this);
            View = new TreeNode { Tag = this };
        }

        internal TreeNode View { get; }
        public TreeList TreeList { get; }
        public TreeListNode ParentNode { get; internal set; }
        public TreeListNodes Nodes { get; }
        public object Tag { get; set; }
        public int Id { get; internal set; }
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        public bool HasChildren => Nodes.Count > 0;
        public TreeListNode FirstNode => Nodes.Count > 0 ? Nodes[0] : null;
        public TreeListNode RootNode => ParentNode == null ? this : ParentNode.RootNode;
        public int ImageIndex { get => View.ImageIndex; set => View.ImageIndex = value; }
        public int SelectImageIndex { get => View.SelectedImageIndex; set => View.SelectedImageIndex = value; }
        public int StateImageIndex { get; set; }
        public bool Visible { get; set; } = true;
        public object DataRow { get; internal set; }

        public bool Expanded
        {
            get => View.IsExpanded;
            set { if (value) View.Expand(); else View.Collapse(); }
        }

        public bool Checked { get => View.Checked; set => View.Checked = value; }
        /// <summary>
        /// CheckState maps Indeterminate to unchecked, both when read and when set, because the
        /// TreeView check box has only two states. DevExpress keeps a separate indeterminate state.
        /// </summary>
        public CheckState CheckState { get => View.Checked ? CheckState.Checked : CheckState.Unchecked; set => View.Checked = value == CheckState.Checked; }
        public bool Selected { get => TreeList.FocusedNode == this; set { if (value) TreeList.FocusedNode = this; } }

        public object GetValue(object column)
        {
            var key = Key(column);
            return key != null && _values.TryGetValue(key, out var value) ? value : null;
        }

        public string GetDisplayText(object column) => Convert.ToString(GetValue(column));

        public void SetValue(object column, object value)
        {
            var key = Key(column);
            if (key == null) return;
            _values[key] = value;
            if (TreeList.IsFirstColumn(key)) View.Text = Convert.ToString(value);
        }

        public object this[object column] { get => GetValue(column); set => SetValue(column, value); }

        private string Key(object column)
        {
            switch (column)
            {
                case TreeListColumn c: return c.FieldName;
                case int index: return index >= 0 && index < TreeList.Columns.Count ? TreeList.Columns[index].FieldName : index.ToString();
                case string s: return s;
                default: return null;
            }
        }

        public void ExpandAll() => View.ExpandAll();
        public void Collapse() => View.Collapse();
        public void Expand() => View.Expand();
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly TreeList _owner;
        private readonly TreeListNode _parent;
        private readonly List<TreeListNode> _nodes = new List<TreeListNode>();

        internal TreeListNodes(TreeList owner, TreeListNode parent) { _owner = owner; _parent = parent; }

        public int Count => _nodes.Count;
        public TreeListNode this[int index] => _nodes[index];
        public TreeListNode FirstNode => _nodes.FirstOrDefault();
        public TreeListNode LastNode => _nodes.LastOrDefault();
        public TreeListNode ParentNode => _parent;

        private TreeNodeCollection ViewNodes => _parent == null ? _owner.View.Nodes : _parent.View.Nodes;

        public TreeListNode Add(object[] values)
        {
            var node = new TreeListNode(_owner, _parent);
            Add(node);
            if (values != null) for (int i = 0; i < values.Length; i++) node.SetValue(i, values[i]);
            return node;
        }

        internal void Add(TreeListNode node)
        {
            node.ParentNode = _parent;
            node.Id = _owner.NextId();
            _nodes.Add(node);
            ViewNodes.Add(node.View);
        }

        public void Remove(TreeListNode node) { if (_nodes.Remove(node)) node.View.Remove(); }
        public void Clear() { _nodes.Clear(); ViewNodes.Clear(); }
        public int IndexOf(TreeListNode node) => _nodes.IndexOf(node);

        public IEnumerator<TreeListNode> GetEnumerator() => _nodes.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
}

namespace DevExpress.XtraTreeList
{
    public enum HitInfoType { None, Cell, Button, Row, Column, Empty, StateImage, SelectImage, CheckBox, RowIndicator }

    public class TreeListHitInfo
    {
        public TreeListNode Node { get; internal set; }
        public TreeListColumn Column { get; internal set; }
        public HitInfoType HitInfoType { get; internal set; }
        public bool InRow => Node != null;
        /// <summary>
        /// InRowCell is the same as InRow here: it is true whenever a node was hit. In DevExpress
        /// it is true only when the point is over a cell.
        /// </summary>
        public bool InRowCell => Node != null;
        public Point MousePoint { get; internal set; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) { OldNode = oldNode; Node = node; }
        public TreeListNode OldNode { get; }
        public TreeListNode Node { get; }
    }

    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);

    public class BeforeExpandEventArgs : EventArgs
    {
        public BeforeExpandEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
        public bool CanExpand { get; set; } = true;
    }

    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node) { Node = node; }
        public TreeListNode Node { get; }
    }

    /// <summary>
    /// Of all the option flags in these classes, only ShowCheckBoxes reaches the TreeView. The rest
    /// are stored and never read, so setting them changes nothing, unlike in DevExpress.
    /// </summary>
    public class TreeListOptionsView
    {
        internal TreeList Owner { get; set; }
        private bool _showCheckBoxes;
        public bool ShowColumns { get; set; } = true;
        public bool ShowHorzLines { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowButtons { get; set; } = true;
        public bool ShowRoot { get; set; } = true;
        public bool ShowCheckBoxes { get => _showCheckBoxes; set { _showCheckBoxes = value; if (Owner != null) Owner.View.CheckBoxes = value; } }
        public bool ShowTreeLines { get; set; } = true;
    }

    public class TreeListOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool DragNodes { get; set; }
        public bool EnableFiltering { get; set; }
        public bool AllowRecursiveNodeChecking { get; set; }
        public bool ReadOnly { get; set; }
        public bool PopulateServiceColumns { get; set; }
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
    }

    public class TreeListOptionsCustomization
    {
        public bool AllowSort { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowBandMoving { get; set; } = true;
    }

    public class TreeListOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool EnableNodeMenu { get; set; } = true;
    }

    public class TreeListOptionsFind
    {
        public bool AllowFindPanel { get; set; }
        public bool AlwaysVisible { get; set; }
    }

    /// <summary>A tree of nodes shown in a TreeView; the first visible column gives the node text.</summary>
    public class TreeList : UserControl, ISupportInitialize
    {
        private object _dataSource;
        private int _nextId;
        private TreeListNode _focused;

        public TreeList()
        {
            View = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            Controls.Add(View);
            Nodes = new TreeListNodes(this, null);
            OptionsView = new TreeListOptionsView { Owner = this };
            View.AfterSelect += (s, e) => SetFocused(e.Node?.Tag as TreeListNode);
            View.BeforeExpand += (s, e) =>
            {
                var args = new BeforeExpandEventArgs(e.Node.Tag as TreeListNode);
                BeforeExpand?.Invoke(this, args);
                if (!args.CanExpand) e.Cancel = true;
            };
            View.AfterCheck += (s, e) => AfterCheckNode?.Invoke(this, new NodeEventArgs(e.Node.Tag as TreeListNode));
            View.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) View.SelectedNode = e.Node; };
            View.MouseDown += (s, e) => OnMouseDown(e);
            View.MouseUp += (s, e) => OnMouseUp(e);
            View.MouseClick += (s, e) => OnMouseClick(e);
            View.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            View.DoubleClick += (s, e) => OnDoubleClick(e);
            View.Click += (s, e) => OnClick(e);
            View.KeyDown += (s, e) => OnKeyDown(e);
        }

        internal TreeView View { get; }
        public TreeListNodes Nodes { get; }
        public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();
        public TreeListOptionsView OptionsView { get; }
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListOptionsCustomization OptionsCustomization { get; } = new TreeListOptionsCustomization();
        public TreeListOptionsMenu OptionsMenu { get; } = new TreeListOptionsMenu();
        public TreeListOptionsFind OptionsFind { get; } = new TreeListOptionsFind();
        public string KeyFieldName { get; set; } = "ID";
        public string ParentFieldName { get; set; } = "ParentID";
        public object RootValue { get; set; } = 0;
        public TreeListColumn TreeViewColumn { get; set; }
        public ImageList ImageList { get => View.ImageList; set => View.ImageList = value; }
        /// <summary>
        /// SelectImageList and ImageList share the TreeView's one ImageList, so setting either one
        /// replaces the other. A value that is not an ImageList sets it to null. DevExpress keeps
        /// the two lists separate.
        /// </summary>
        public object SelectImageList { get => View.ImageList; set => View.ImageList = value as ImageList; }
        public object StateImageList { get; set; }
        public int AllNodesCount => AllNodes().Count();

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event BeforeExpandEventHandler BeforeExpand;
        public event NodeEventHandler AfterCheckNode;

        internal int NextId() => _nextId++;

        internal bool IsFirstColumn(string fieldName)
        {
            var first = TreeViewColumn ?? Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault();
            return first == null || first.FieldName == fieldName;
        }

        public TreeListNode FocusedNode
        {
            get => _focused;
            set { View.SelectedNode = value?.View; SetFocused(value); }
        }

        public TreeListNode SelectedNode => _focused;
        /// <summary>
        /// Selection holds at most the focused node, and OptionsSelection.MultiSelect has no
        /// effect. In DevExpress with multi-select on, it holds every selected node.
        /// </summary>
        public IEnumerable<TreeListNode> Selection => _focused == null ? Enumerable.Empty<TreeListNode>() : new[] { _focused };

        private void SetFocused(TreeListNode node)
        {
            if (_focused == node) return;
            var old = _focused;
            _focused = node;
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }

        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode) => AppendNode(nodeData, parentNode, null);

        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag)
        {
            var nodes = parentNode?.Nodes ?? Nodes;
            var node = nodes.Add(nodeData as object[] ?? (nodeData == null ? null : new[] { nodeData }));
            node.Tag = tag;
            return node;
        }

        public TreeListNode AppendNode(object nodeData, int parentNodeId) => AppendNode(nodeData, FindNodeByID(parentNodeId));

        public void DeleteNode(TreeListNode node)
        {
            if (node == null) return;
            (node.ParentNode?.Nodes ?? Nodes).Remove(node);
            if (_focused == node) SetFocused(null);
        }

        public void ClearNodes() { Nodes.Clear(); SetFocused(null); }
        public void ExpandAll() => View.ExpandAll();
        public void CollapseAll() => View.CollapseAll();
        public void BeginUpdate() => View.BeginUpdate();
        public void EndUpdate() => View.EndUpdate();
        public void BeginUnboundLoad() => BeginUpdate();
        public void EndUnboundLoad() => EndUpdate();
        /// <summary>
        /// PopulateColumns does nothing in this stub. DevExpress creates columns from the data
        /// source fields. Here, columns are made only by LoadFromDataSource, and only when Columns
        /// is empty.
        /// </summary>
        public void PopulateColumns() { }
        public void ForceInitialize() { }
        public void RefreshDataSource() => LoadFromDataSource();

        public TreeListNode FindNodeByID(int id) => AllNodes().FirstOrDefault(n => n.Id == id);
        public TreeListNode FindNodeByKeyID(object key) => AllNodes().FirstOrDefault(n => Equals(Convert.ToString(n.GetValue(KeyFieldName)), Convert.ToString(key)));
        public TreeListNode FindNodeByFieldValue(string fieldName, object value) => AllNodes().FirstOrDefault(n => Equals(Convert.ToString(n.GetValue(fieldName)), Convert.ToString(value)));

        public IEnumerable<TreeListNode> GetNodeList() => AllNodes().ToList();

        private IEnumerable<TreeListNode> AllNodes()
        {
            var stack = new Stack<TreeListNode>(Nodes.Reverse());
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                yield return node;
                foreach (var child in node.Nodes.Reverse()) stack.Push(child);
            }
        }

        public List<TreeListNode> GetAllCheckedNodes() => AllNodes().Where(n => n.Checked).ToList();
        public void CheckAll() { foreach (var n in AllNodes()) n.Checked = true; }
        public void UncheckAll() { foreach (var n in AllNodes()) n.Checked = false; }

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var hit = View.HitTest(point);
            var info = new TreeListHitInfo { MousePoint = point, Node = hit.Node?.Tag as TreeListNode };
            info.HitInfoType = hit.Location == TreeViewHitTestLocations.PlusMinus ? HitInfoType.Button
                : hit.Location == TreeViewHitTestLocations.StateImage ? HitInfoType.CheckBox
                : hit.Node != null ? HitInfoType.Cell : HitInfoType.Empty;
            // The column is always the first in Columns, or null when there are none, not the
            // column under the point as in DevExpress. Only the Button, CheckBox, Cell and Empty
            // hit types ever come back.
            info.Column = Columns.FirstOrDefault();
            return info;
        }

        /// <summary>Rows of a table or list become nodes; a row's parent is the row whose key is its parent field.</summary>
        public object DataSource
        {
            get => _dataSource;
            set { _dataSource = value; LoadFromDataSource(); }
        }

        private void LoadFromDataSource()
        {
            if (_dataSource == null) return;
            var rows = _dataSource is DataTable table ? table.DefaultView.Cast<object>().ToList()
                : _dataSource is System.Collections.IEnumerable list ? list.Cast<object>().ToList() : new List<object>();
            var properties = ListBindingHelper.GetListItemProperties(_dataSource);
            if (Columns.Count == 0) foreach (PropertyDescriptor p in properties) if (p.Name != KeyFieldName && p.Name != ParentFieldName) Columns.AddVisible(p.Name);
            object Get(object row, string field) => properties.Find(field, true)?.GetValue(row);
            BeginUpdate();
            ClearNodes();
            var byKey = new Dictionary<string, TreeListNode>();
            var pending = new List<(object row, TreeListNode node)>();
            foreach (var row in rows)
            {
                var node = new TreeListNode(this, null) { DataRow = row };
                foreach (PropertyDescriptor p in properties) node.SetValue(p.Name, p.GetValue(row));
                byKey[Convert.ToString(Get(row, KeyFieldName))] = node;
                pending.Add((row, node));
            }
            foreach (var (row, node) in pending)
            {
                var parentKey = Convert.ToString(Get(row, ParentFieldName));
                if (parentKey != Convert.ToString(RootValue) && byKey.TryGetValue(parentKey, out var parent) && parent != node) parent.Nodes.Add(node);
                else Nodes.Add(node);
            }
            EndUpdate();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
