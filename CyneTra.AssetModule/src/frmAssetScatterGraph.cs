/*
 * Draws a scatter chart for one water network asset. Each report step of the asset's simulated
 * output becomes one point, with the X-axis parameter against the Y-axis parameter. Init reads the
 * asset and its active-scenario output into m_pOutput, fills the parameter combos and the scenario
 * tree, and calls RefreshChart. RefreshChart plots m_pOutput and adds overlay series for each
 * other checked scenario, read from that scenario's own results. Combo and tree handlers redraw
 * and then raise WorkspacePresentationChanged so a hosting workspace can update its tab. The
 * workspace members let a host embed the form, refresh it against the current model, capture its
 * settings as a GraphInfo and close it.
 */
using DevExpress.Utils;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;

namespace CyneTra.AssetModule;

/// <summary>
/// A form that is also a workspace document: the host uses the interface members for its tab
/// caption, layout, refresh and closing, and persists the graph through CaptureWorkspaceGraphInfo.
/// </summary>
public class frmAssetScatterGraph : Form, IGraphWorkspaceDocument, IGraphWorkspacePersistable
{
  /// <summary>
  /// The model element passed to Init; the switch in Init reads it by concrete type, and
  /// AfterAssetSelected treats null as "no asset yet".
  /// </summary>
  private object m_pAsset = null;
  private FlowUnit m_nFlowUnit = FlowUnit.CFS;
  private PressureUnit m_nPressureUnit = PressureUnit.PSI;
  /// <summary>
  /// Report start time and step in seconds, taken from the model's time options in Init and passed
  /// to the point builder.
  /// </summary>
  private int m_nStartTime = 0;
  private int m_nTimeStep = 3600;
  private string m_sID;
  private string m_sDescription;
  private WaterAssetType m_nAssetType;
  /// <summary>
  /// One dictionary per report step, mapping parameter name to value; the keys of element 0 fill
  /// both parameter combos and the all-parameter report, and a "Status" key is always skipped.
  /// </summary>
  private List<Dictionary<string, float>> m_pOutput;
  /// <summary>
  /// Restored from saved options or user registry settings in Init and replaced when the options
  /// dialog is confirmed; its AbsoluteValues seeds m_bAbsoluteValue.
  /// </summary>
  private GraphOptionInfo m_pGraphOptions;
  /// <summary>
  /// When set, both coordinates of every point are made non-negative before plotting.
  /// </summary>
  private bool m_bAbsoluteValue = false;
  private bool m_bInit = false;
  /// <summary>
  /// Makes ApplyCloseState run only once, whether the workspace or the FormClosing event triggers
  /// it first.
  /// </summary>
  private bool m_bCloseStateApplied = false;
  private IContainer components = null;

  private ToolStrip toolStrip1;
  private ToolStripButton btnZoom;
  private Panel panel1;
  private ChartControl chart;
  private ToolStripSeparator toolStripSeparator2;
  private ToolStripButton btnOptions;
  private ToolStripButton btnMap;
  private Panel panel2;
  private TreeView treeScenario;
  private Panel panel3;
  private ComboBox cmbParameter;
  private Label label1;
  private CheckBox chkShowZero;
  private ComboBox cmbCompareParameter;
  private Label label3;
  private ToolStrip toolStrip2;
  private ToolStripButton btnGraphOptions;
  private ToolStripSplitButton btnReport;
  private ToolStripMenuItem mnuAllParameterReport;
  private ToolStripButton btnSelect;
  private ToolStripButton btnSave;
  private ToolStripButton btnGraphStyle;
  private Panel panel4;
  private ToolStripButton btnCopy;
  private ToolStripSeparator toolStripSeparator1;

  /// <summary>
  /// KeyPreview lets the form see F1 in frmAssetGraph_KeyDown even while a child control has focus.
  /// </summary>
  public frmAssetScatterGraph()
  {
    this.InitializeComponent();
    this.KeyPreview = true;
  }

  Form IGraphWorkspaceDocument.WorkspaceForm => this;

  string IGraphWorkspaceDocument.WorkspaceTabCaption
  {
    get
    {
      // A form with no asset ID shows just "Scatter"; otherwise the caption starts with the asset
      // type and ID, for example "Junction - J1".
      string assetCaption = string.IsNullOrWhiteSpace(this.m_sID) ? "Scatter" : $"{this.m_nAssetType.ToString()} - {this.m_sID}";
      string[] values = new string[2]
      {
        this.cmbParameter.Text,
        this.cmbCompareParameter.Text
      };
      // Blank combo texts are dropped, so "Pressure" and "Flow" give "Pressure vs Flow", while
      // "Pressure" and an empty Y combo give "Pressure" alone; with both blank only the asset part
      // is returned.
      string parameters = string.Join(" vs ", values.Where<string>(value => !string.IsNullOrWhiteSpace(value)));
      string parameterCaption = parameters;
      return string.IsNullOrWhiteSpace(parameterCaption) ? assetCaption : assetCaption + " — " + parameterCaption;
    }
  }

  string IGraphWorkspaceDocument.WorkspaceTabTooltip
  {
    get => "Scatter - " + ((IGraphWorkspaceDocument) this).WorkspaceTabCaption;
  }

  public event EventHandler WorkspacePresentationChanged;

  /// <summary>
  /// Hides the left parameter and scenario panel and the main toolbar so that only the chart
  /// remains, then relays out the form.
  /// </summary>
  void IGraphWorkspaceDocument.SetWorkspaceControlsVisible(bool visible)
  {
    this.panel1.Visible = visible;
    this.toolStrip2.Visible = visible;
    this.PerformLayout();
  }

  void IGraphWorkspaceDocument.OnWorkspaceActivated() => this.Focus();

  /// <summary>
  /// Rebuilds the graph from the current model while keeping the user's X and Y parameters and
  /// checked scenarios. It runs synchronously and returns an already completed task.
  /// </summary>
  Task IGraphWorkspaceDocument.RefreshWorkspaceDataAsync()
  {
    string parameter = this.cmbParameter.Text;
    string compareParameter = this.cmbCompareParameter.Text;
    // Snapshot taken before Init, because Init clears the combos and rebuilds the tree. The gray
    // current-scenario node is left out, since it is always checked and drawn from m_pOutput.
    HashSet<string> checkedScenarios = this.treeScenario.Nodes.Count < 1 ? new HashSet<string>(StringComparer.OrdinalIgnoreCase) : new HashSet<string>(this.GetAllNodes(this.treeScenario.Nodes[0]).Where<TreeNode>(node => node.Checked && node.ForeColor != SystemColors.GrayText).Select<TreeNode, string>(node => node.Name), StringComparer.OrdinalIgnoreCase);
    // The asset is looked up again by type and ID, so an asset missing from the current model
    // throws instead of drawing stale data.
    object assetElement = ModelService.GetInstance().ModelInfo?.GetModelElmInfo(this.m_nAssetType, this.m_sID);
    if (assetElement == null)
      throw new InvalidOperationException("Asset '" + this.m_sID + "' is unavailable in the current scenario.");
    // Init returns false on an inactive asset or missing output, and then the old selections are
    // not restored and no change is announced.
    if (this.Init(assetElement))
    {
      // Re-selecting the saved parameters fires the combo change handlers, which redraw the chart;
      // the explicit RefreshChart below covers the case where neither selection changed.
      WinControl.SelectComboItem(this.cmbParameter, parameter, "");
      WinControl.SelectComboItem(this.cmbCompareParameter, compareParameter, "");
      if (this.treeScenario.Nodes.Count > 0)
      {
        // Re-checks the remembered scenarios by name, case-insensitively; names that no longer
        // exist in the rebuilt tree are ignored.
        foreach (TreeNode allNode in this.GetAllNodes(this.treeScenario.Nodes[0]))
        {
          if (allNode.ForeColor != SystemColors.GrayText && checkedScenarios.Contains(allNode.Name))
            allNode.Checked = true;
        }
      }
      this.RefreshChart();
      this.NotifyWorkspacePresentationChanged();
    }
    return Task.CompletedTask;
  }

  void IGraphWorkspaceDocument.OnWorkspaceClosing() => this.ApplyCloseState();

  /// <summary>
  /// Builds the persisted form of the graph: asset, both parameters, current chart options and the
  /// checked overlay scenarios, excluding the gray current-scenario node.
  /// </summary>
  public GraphInfo CaptureWorkspaceGraphInfo()
  {
    return new GraphInfo()
    {
      GraphType = GraphType.Scatter,
      AssetType = (int) this.m_nAssetType,
      AssetId = this.m_sID,
      Parameter = this.cmbParameter.Text,
      CompareParameter = this.cmbCompareParameter.Text,
      Options = GraphOptionPersistence.Capture(this.chart, this.m_bAbsoluteValue, this.m_pGraphOptions, true),
      Scenarios = this.treeScenario.Nodes.Count < 1 ? new List<string>() : this.GetAllNodes(this.treeScenario.Nodes[0]).Where<TreeNode>(node => node.Checked && node.ForeColor != SystemColors.GrayText && !string.IsNullOrWhiteSpace(node.Name)).Select<TreeNode, string>(node => node.Name).ToList<string>()
    };
  }

  private void NotifyWorkspacePresentationChanged()
  {
    this.WorkspacePresentationChanged?.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// Joins the names of checked scenario nodes with commas, listing each name once regardless of
  /// case; unlike the other queries this one also includes the gray current node.
  /// </summary>
  private string GetWorkspaceScenarioCaption()
  {
    return this.treeScenario.Nodes.Count < 1 ? string.Empty : string.Join(", ", this.GetAllNodes(this.treeScenario.Nodes[0]).Where<TreeNode>(node => node.Checked && !string.IsNullOrWhiteSpace(node.Name)).Select<TreeNode, string>(node => node.Name).Distinct<string>(StringComparer.OrdinalIgnoreCase));
  }

  /// <summary>
  /// Restores a saved graph. It resolves the saved asset type and ID in the current model and
  /// returns false if there is no model or no such element; otherwise it delegates to the full Init
  /// with tree population on.
  /// </summary>
  public bool Init(GraphInfo pGraphInfo)
  {
    this.m_bInit = true;
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    if (modelInfo == null)
      return false;
    object assetElement = modelInfo.GetModelElmInfo((WaterAssetType) pGraphInfo.AssetType, pGraphInfo.AssetId);
    if (assetElement == null)
      return false;
    return this.Init(assetElement, true, pGraphInfo);
  }

  /// <summary>
  /// Loads an asset into the form and draws it. It returns false, after a warning where one is
  /// shown, for a null asset, an unsupported element type, an inactive asset, missing registry
  /// settings, or missing output when no saved graph is given. pGraphInfo supplies restored
  /// options, parameters and scenarios, and bPopulateTree controls whether the scenario tree is
  /// rebuilt.
  /// </summary>
  public bool Init(object pAsset, bool bPopulateTree = true, GraphInfo pGraphInfo = null)
  {
    this.m_bInit = true;
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    // Options are restored when the form has none yet or when the saved graph carries its own.
    // Otherwise the current options are kept across asset changes.
    if (this.m_pGraphOptions == null || pGraphInfo?.Options != null)
      this.m_pGraphOptions = GraphOptionPersistence.Restore(pGraphInfo, assetRegInfo);
    this.m_bAbsoluteValue = this.m_pGraphOptions.AbsoluteValues.Value;
    this.m_pAsset = pAsset;
    if (this.m_pAsset == null)
      return false;
    int iIndex = 0;
    float fLength = 0.0f;
    float nElevation = 0.0f;
    bool bActive = true;
    // Each supported element type supplies ID, description, type, network index and active flag.
    // Only nodes with an elevation supply one, and only pipes supply a length, both later passed
    // to the output reader.
    switch (this.m_pAsset)
    {
      case Junction _:
        Junction junction = (Junction) this.m_pAsset;
        this.m_sID = junction.AssetId;
        this.m_sDescription = junction.Description;
        this.m_nAssetType = WaterAssetType.Junction;
        iIndex = junction.NetworkIndex;
        bActive = junction.Active;
        nElevation = junction.Elevation;
        break;
      case Tank _:
        Tank tank = (Tank) this.m_pAsset;
        this.m_sID = tank.AssetId;
        this.m_sDescription = tank.Description;
        this.m_nAssetType = WaterAssetType.Tank;
        iIndex = tank.NetworkIndex;
        bActive = tank.Active;
        nElevation = tank.Elevation;
        break;
      case Reservoir _:
        Reservoir reservoir = (Reservoir) this.m_pAsset;
        this.m_sID = reservoir.AssetId;
        this.m_sDescription = reservoir.Description;
        this.m_nAssetType = WaterAssetType.Reservoir;
        iIndex = reservoir.NetworkIndex;
        bActive = reservoir.Active;
        nElevation = reservoir.Elevation;
        break;
      case Pump _:
        Pump pump = (Pump) this.m_pAsset;
        this.m_sID = pump.AssetId;
        this.m_sDescription = pump.Description;
        this.m_nAssetType = WaterAssetType.Pump;
        iIndex = pump.NetworkIndex;
        bActive = pump.Active;
        break;
      case Valve _:
        Valve valve = (Valve) this.m_pAsset;
        this.m_sID = valve.AssetId;
        this.m_sDescription = valve.Description;
        this.m_nAssetType = WaterAssetType.Valve;
        iIndex = valve.NetworkIndex;
        bActive = valve.Active;
        break;
      case Pipe _:
        Pipe pipe = (Pipe) this.m_pAsset;
        this.m_sID = pipe.AssetId;
        this.m_sDescription = pipe.Description;
        this.m_nAssetType = WaterAssetType.Pipe;
        iIndex = pipe.NetworkIndex;
        fLength = (float) pipe.Length;
        bActive = pipe.Active;
        break;
      // Anything that is not one of these six element types cannot be graphed, so the user is told
      // to pick a node or link.
      default:
        ServiceModule.ShowMsg("Please select a node or link to view graph.", MessageCategory.Warning);
        return false;
    }
    if (this.m_sDescription != null)
      this.m_sDescription = this.m_sDescription.Trim();
    if (!bActive)
    {
      ServiceModule.ShowMsg("Please select an active asset to view graph.", MessageCategory.Warning);
      return false;
    }
    if (assetRegInfo == null)
      return false;
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    if (modelInfo != null)
    {
      this.m_nStartTime = modelInfo.OptionTime.GetReportStartTime();
      this.m_nTimeStep = modelInfo.OptionTime.GetReportTimeStep();
    }
    string scenario = assetRegInfo.ActiveScenario;
    // Reads the active scenario's time series by network index. The final argument is true only
    // when no saved graph is being restored.
    this.m_pOutput = AssetModule.ReadOutputTSData(scenario, (int) this.m_nAssetType, iIndex, fLength, nElevation, true, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.MSXPrecision, pGraphInfo == null);
    bool bHasOutput = this.m_pOutput != null && this.m_pOutput.Count > 0;
    // A saved graph may be reopened even without output so its settings survive; a fresh selection
    // with no output is rejected.
    if (!bHasOutput && pGraphInfo == null)
      return false;
    // Without output, the saved X parameter is added by itself so the combo can still show it.
    this.cmbParameter.Items.Clear();
    if (bHasOutput)
    {
      foreach (KeyValuePair<string, float> keyValuePair in this.m_pOutput[0])
      {
        if (!(keyValuePair.Key == "Status"))
          this.cmbParameter.Items.Add(keyValuePair.Key);
      }
    }
    else
      EnsureComboItem(this.cmbParameter, pGraphInfo.Parameter);
    // The parameter last used for this asset type, stored by ApplyCloseState, is preferred;
    // otherwise the first parameter is chosen. A change of selection fires
    // cmbParameter_SelectedIndexChanged, which rebuilds the Y combo and redraws.
    if (this.cmbParameter.Items.Count > 0)
    {
      string activeGraphParameter = assetRegInfo.GetActiveGraphParameter((int) this.m_nAssetType);
      if (!string.IsNullOrEmpty(activeGraphParameter))
        WinControl.SelectComboItem(this.cmbParameter, activeGraphParameter, "");
      if (this.cmbParameter.SelectedIndex < 0)
        this.cmbParameter.SelectedIndex = 0;
    }
    // Units must be read before RefreshChart below, because the axis titles include unit labels
    // derived from them.
    this.m_nFlowUnit = ModelService.GetInstance().GetFlowUnit();
    this.m_nPressureUnit = ModelService.GetInstance().GetPressureUnit();
    if (bPopulateTree)
      this.PopulateTree();
    this.RefreshChart();
    // For example "Graph - Scatter - Pipe - P12, Main street" when a description exists, or "Graph
    // - Scatter - Pipe - P12" when it does not.
    this.Text = $"Graph - Scatter - {this.m_nAssetType.ToString()} - {this.m_sID}{(string.IsNullOrEmpty(this.m_sDescription) ? "" : ", " + this.m_sDescription)}";
    if (pGraphInfo != null)
    {
      // Saved parameters are added to the combos first in case the current output lacks them, so
      // the selection can still be shown.
      EnsureComboItem(this.cmbParameter, pGraphInfo.Parameter);
      EnsureComboItem(this.cmbCompareParameter, pGraphInfo.CompareParameter);
      WinControl.SelectComboItem(this.cmbParameter, pGraphInfo.Parameter, "");
      WinControl.SelectComboItem(this.cmbCompareParameter, pGraphInfo.CompareParameter, "");
      // Checking each saved scenario fires treeScenario_AfterCheck, which redraws the chart once
      // per node checked. Nodes that are already checked or gray are skipped.
      if (pGraphInfo.Scenarios != null && pGraphInfo.Scenarios.Count > 0 && this.treeScenario.Nodes.Count > 0)
      {
        List<TreeNode> allNodes = this.GetAllNodes(this.treeScenario.Nodes[0]);
        foreach (TreeNode treeNode in allNodes)
        {
          if (!treeNode.Checked && treeNode.ForeColor != SystemColors.GrayText)
          {
            string name = treeNode.Name;
            if (!string.IsNullOrEmpty(name) && pGraphInfo.Scenarios.Contains(name))
              treeNode.Checked = true;
          }
        }
      }
    }
    this.m_bInit = false;
    return true;
  }

  /// <summary>
  /// Adds the value only if no existing item matches it case-insensitively; null combos and blank
  /// values are ignored.
  /// </summary>
  private static void EnsureComboItem(ComboBox comboBox, string value)
  {
    if (comboBox == null || string.IsNullOrWhiteSpace(value))
      return;
    if (!comboBox.Items.Cast<object>().Any<object>(item => string.Equals(Convert.ToString(item), value, StringComparison.OrdinalIgnoreCase)))
      comboBox.Items.Add(value);
  }

  /// <summary>
  /// Rebuilds the scenario tree under a fixed "Base" root. The active scenario is shown in gray
  /// with "(Current)" and checked, and it cannot be changed. If the service returns no scenarios,
  /// the existing tree is left untouched.
  /// </summary>
  private void PopulateTree()
  {
    List<ScenarioInfo> scenarioInfos = AssetService.GetInstance().GetScenarioInfos();
    if (scenarioInfos == null || scenarioInfos.Count < 1)
      return;
    string activeScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
    this.treeScenario.Nodes.Clear();
    this.treeScenario.CheckBoxes = true;
    TreeNode treeNode1 = new TreeNode()
    {
      Name = "Base",
      Text = "Base"
    };
    // An empty active scenario name is treated the same as "Base", compared without case.
    if (string.IsNullOrEmpty(activeScenario) || activeScenario.ToUpper() == "BASE")
    {
      treeNode1.ForeColor = SystemColors.GrayText;
      treeNode1.Checked = true;
      treeNode1.Text = "Base (Current)";
    }
    this.treeScenario.Nodes.Add(treeNode1);
    // Only scenarios whose parent is Base hang directly under the root; deeper levels are added
    // recursively by AddBranchNodes.
    List<ScenarioInfo> pList = scenarioInfos.Where<ScenarioInfo>(p => p.Parenent.ToUpper() == "BASE").ToList<ScenarioInfo>();
    if (pList.Count < 1)
      return;
    this.AddBranchNodes(scenarioInfos, pList, treeNode1, activeScenario);
    this.treeScenario.ExpandAll();
  }

  /// <summary>
  /// Adds each scenario as a child of pParentNode, then recurses into scenarios whose parent
  /// matches its name, ignoring case. For example, A with parent Base and B with parent A give Base
  /// &gt; A &gt; B. Scenarios with empty names are skipped along with their descendants.
  /// </summary>
  private void AddBranchNodes(
    List<ScenarioInfo> pAllScenarios,
    List<ScenarioInfo> pList,
    TreeNode pParentNode,
    string sActiveScenario)
  {
    foreach (ScenarioInfo pScenarioInfo in pList)
    {
      string name = pScenarioInfo.Name;
      if (!string.IsNullOrEmpty(name))
      {
        TreeNode treeNode = new TreeNode() { Name = name, Text = name };
        if (!string.IsNullOrEmpty(sActiveScenario) && name.ToUpper() == sActiveScenario.ToUpper())
        {
          treeNode.ForeColor = SystemColors.GrayText;
          treeNode.Checked = true;
          treeNode.Text = name + " (Current)";
        }
        pParentNode.Nodes.Add(treeNode);
        List<ScenarioInfo> list = pAllScenarios.Where<ScenarioInfo>(p => p.Parenent.ToUpper() == name.ToUpper()).ToList<ScenarioInfo>();
        if (list != null && list.Count >= 1)
          this.AddBranchNodes(pAllScenarios, list, treeNode, sActiveScenario);
      }
    }
  }

  /// <summary>
  /// Turns one output series into points pairing the X parameter with the Y parameter at the same
  /// step; a missing or empty Y parameter gives Y = 0. Returns null for an empty X parameter or on
  /// an exception, which is shown as a warning.
  /// </summary>
  private List<TSPoint> GetDatapoints(
    List<Dictionary<string, float>> m_pOutput,
    string sParameter,
    string sParameter2,
    int nStartTime = 0,
    int nTimeStep = 3600)
  {
    if (string.IsNullOrEmpty(sParameter))
      return null;
    try
    {
      List<TSPoint> datapoints = new List<TSPoint>();
      double rStartHour = nStartTime / 3600;
      double rStepHours = nTimeStep / 3600.0;
      // The first step decides whether the X parameter exists at all; if it does not, an empty
      // list is returned. Later steps lacking it are skipped individually.
      if (m_pOutput != null && m_pOutput.Count > 0 && m_pOutput[0].ContainsKey(sParameter))
      {
        for (int index = 0; index < m_pOutput.Count; ++index)
        {
          if (m_pOutput[index].ContainsKey(sParameter))
          {
            float fX = m_pOutput[index][sParameter];
            if (this.m_bAbsoluteValue)
              fX = Math.Abs(fX);
            float fY = 0.0f;
            if (!string.IsNullOrEmpty(sParameter2) && m_pOutput[index].ContainsKey(sParameter2))
            {
              fY = m_pOutput[index][sParameter2];
              if (this.m_bAbsoluteValue)
                fY = Math.Abs(fY);
            }
            datapoints.Add(new TSPoint()
            {
              X = (double) fX,
              Y = (double) fY
            });
          }
        }
      }
      return datapoints;
    }
    catch (Exception ex)
    {
      ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
      return null;
    }
  }

  /// <summary>
  /// Reads another scenario's results for this asset by ID, with tank elevation looked up from the
  /// model. Returns null when the scenario has no output or its time information cannot be read.
  /// </summary>
  private List<TSPoint> GetDatapoints(
    string sScenario,
    WaterAssetType nAssetType,
    string sID,
    string sParameter,
    string sParameter2)
  {
    float nQuality = 0.0f;
    float nElevation = 0.0f;
    if (nAssetType == WaterAssetType.Tank)
    {
      WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
      if (modelInfo?.Tanks != null)
      {
        Tank tank = modelInfo.Tanks.FirstOrDefault<Tank>(p => p.AssetId == sID);
        if (tank != null)
          nElevation = tank.Elevation;
      }
    }
    List<Dictionary<string, float>> dictionaryList = AssetModule.ReadOutputTSData(sScenario, (int) nAssetType, sID, nQuality, nElevation, true, 0.0, 2, 2);
    if (dictionaryList == null || dictionaryList.Count < 1)
      return null;
    int nStartTime = 0;
    int nTimeStep = 3600;
    int nDuration = 0;
    return !AssetModule.ReadOutputTimeInfo(sScenario, ref nStartTime, ref nTimeStep, ref nDuration) ? null : this.GetDatapoints(dictionaryList, sParameter, sParameter2, nStartTime, nTimeStep);
  }

  /// <summary>
  /// Returns the root followed by all descendants in depth-first pre-order; callers use it to scan
  /// every scenario node.
  /// </summary>
  private List<TreeNode> GetAllNodes(TreeNode root)
  {
    List<TreeNode> allNodes = new List<TreeNode>();
    allNodes.Add(root);
    foreach (TreeNode childNode in root.Nodes)
      allNodes.AddRange(this.GetAllNodes(childNode));
    return allNodes;
  }

  /// <summary>
  /// Picks a colour from the KnownColor values at a random index from 28 up to, but not including,
  /// the last entry.
  /// </summary>
  private Color GetRandomColor()
  {
    System.Random random = new System.Random();
    KnownColor[] values = (KnownColor[]) Enum.GetValues(typeof (KnownColor));
    KnownColor knownColor = values[random.Next(28, values.Length - 1)];
    return Color.FromKnownColor(knownColor);
  }

  /// <summary>
  /// Clears and redraws the chart. It returns with an empty chart when registry settings are
  /// missing or no Y parameter is chosen. With bSetRange the Y axis is fixed to rMin..rMax;
  /// otherwise it scales automatically.
  /// </summary>
  private void RefreshChart(bool bSetRange = false, double rMax = 0.0, double rMin = 0.0)
  {
    this.chart.Series.Clear();
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return;
    string compareParameter = this.cmbCompareParameter.Text;
    if (string.IsNullOrEmpty(compareParameter))
      return;
    // The active scenario is drawn from m_pOutput, which is already in memory; the checked tree
    // nodes below add the other scenarios.
    List<TSPoint> datapoints = this.GetDatapoints(this.m_pOutput, this.cmbParameter.Text, compareParameter, this.m_nStartTime, this.m_nTimeStep);
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    OptionQuality optionQuality = null;
    if (modelInfo != null)
      optionQuality = modelInfo.OptionQuality;
    // Both axis titles use the parameter title plus its unit label in brackets, for example "Flow
    // (CFS)", and the brackets are omitted when no unit label exists.
    string xUnitLabel = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, this.cmbParameter.Text, optionQuality, assetRegInfo.WaterUnitInfos, (int) this.m_nAssetType);
    string yUnitLabel = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, compareParameter, optionQuality, assetRegInfo.WaterUnitInfos, (int) this.m_nAssetType);
    bool bCompare = !string.IsNullOrWhiteSpace(compareParameter);
    string scenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
    if (string.IsNullOrEmpty(scenario))
      scenario = "Base";
    // Series are named by asset and scenario, so the legend reads, for example, "J1 (Base)" when
    // no active scenario is set.
    string sSeriesName = $"{this.m_sID} ({scenario})";
    DevExpress.XtraCharts.Series series1 = new DevExpress.XtraCharts.Series(sSeriesName, ViewType.Point);
    series1.DataSource = datapoints;
    this.chart.Series.Add(series1);
    series1.ArgumentScaleType = ScaleType.Numerical;
    series1.ArgumentDataMember = "X";
    series1.ValueScaleType = ScaleType.Numerical;
    series1.ValueDataMembers.AddRange(new string[1]{ "Y" });
    XYDiagram diagram = (XYDiagram) this.chart.Diagram;
    diagram.AxisX.Title.Visibility = DefaultBoolean.True;
    diagram.AxisX.Title.Alignment = StringAlignment.Center;
    diagram.AxisX.Title.Text = $"{WaterModelInfo.GetParameterTitle(this.cmbParameter.Text, optionQuality)}{(string.IsNullOrEmpty(xUnitLabel) ? "" : " (" + xUnitLabel + ")")}";
    diagram.AxisY.Title.Visibility = DefaultBoolean.True;
    diagram.AxisY.Title.Alignment = StringAlignment.Center;
    diagram.AxisY.Title.Text = $"{WaterModelInfo.GetParameterTitle(compareParameter, optionQuality)}{(string.IsNullOrEmpty(yUnitLabel) ? "" : " (" + yUnitLabel + ")")}";
    diagram.AxisY.WholeRange.AlwaysShowZeroLevel = this.chkShowZero.Checked;
    if (this.treeScenario.Nodes.Count > 0)
    {
      List<TreeNode> allNodes = this.GetAllNodes(this.treeScenario.Nodes[0]);
      foreach (TreeNode treeNode in allNodes)
      {
        // Gray nodes are skipped because the current scenario is already plotted as the first
        // series.
        if (treeNode.Checked && !(treeNode.ForeColor == SystemColors.GrayText))
        {
          string name = treeNode.Name;
          // A scenario is drawn only if its model run file exists, which avoids reading results
          // for scenarios that have not been run.
          if (!string.IsNullOrEmpty(name) && File.Exists(AssetService.GetInstance().GetModelRunPath(name, true)))
          {
            List<TSPoint> scenarioPoints = this.GetDatapoints(name, this.m_nAssetType, this.m_sID, this.cmbParameter.Text, compareParameter);
            if (scenarioPoints != null && scenarioPoints.Count >= 1)
            {
              DevExpress.XtraCharts.Series series2 = new DevExpress.XtraCharts.Series($"{this.m_sID} ({name})", ViewType.Point);
              series2.DataSource = scenarioPoints;
              this.chart.Series.Add(series2);
              series2.ArgumentScaleType = ScaleType.Numerical;
              series2.ArgumentDataMember = "X";
              series2.ValueScaleType = ScaleType.Numerical;
              series2.ValueDataMembers.AddRange(new string[1]
              {
                "Y"
              });
              // Each overlay scenario gets a point series in a random colour plus a dotted scatter
              // line in the same colour over the same points, which tells the scenarios apart.
              if (bCompare)
                series2.View.Color = this.GetRandomColor();
              if (bCompare)
              {
                DevExpress.XtraCharts.Series series3 = new DevExpress.XtraCharts.Series($"{compareParameter} ({name})", ViewType.ScatterLine);
                series3.DataSource = scenarioPoints;
                this.chart.Series.Add(series3);
                series3.ArgumentScaleType = ScaleType.Numerical;
                series3.ArgumentDataMember = "X";
                series3.ValueScaleType = ScaleType.Numerical;
                series3.ValueDataMembers.AddRange(new string[1]
                {
                  "Y"
                });
                series3.View.Color = series2.View.Color;
                ((LineSeriesView) series3.View).LineStyle.DashStyle = DashStyle.Dot;
              }
            }
          }
        }
      }
    }
    // X zooming is enabled on every redraw.
    diagram.EnableAxisXZooming = true;
    if (bSetRange)
    {
      diagram.AxisY.WholeRange.MaxValue = rMax;
      diagram.AxisY.WholeRange.MinValue = rMin;
    }
    else
      diagram.AxisY.WholeRange.Auto = true;
  }

  private void chartResults_CustomDrawSeriesPoint(
    object sender,
    CustomDrawSeriesPointEventArgs e)
  {
  }

  private void btnOptions_Click(object sender, EventArgs e)
  {
  }

  private async void btnMap_Click(object sender, EventArgs e)
  {
  }

  private async void btnZoom_Click(object sender, EventArgs e)
  {
  }

  /// <summary>
  /// Changing X rebuilds the Y list so the X parameter cannot also be chosen as Y, then redraws and
  /// announces the new caption.
  /// </summary>
  private void cmbParameter_SelectedIndexChanged(object sender, EventArgs e)
  {
    this.ResetCompareCombo();
    this.RefreshChart();
    this.NotifyWorkspacePresentationChanged();
  }

  /// <summary>
  /// Fills the Y combo with a leading blank item and every output parameter except "Status" and the
  /// current X parameter, then re-selects the previous Y text if it is still listed. Nothing
  /// changes when there is no output.
  /// </summary>
  private void ResetCompareCombo()
  {
    if (this.m_pOutput == null || this.m_pOutput.Count < 1)
      return;
    string compareParameter = this.cmbCompareParameter.Text;
    this.cmbCompareParameter.Items.Clear();
    this.cmbCompareParameter.Items.Add("");
    foreach (KeyValuePair<string, float> keyValuePair in this.m_pOutput[0])
    {
      if (!(keyValuePair.Key == "Status") && !(keyValuePair.Key == this.cmbParameter.Text))
        this.cmbCompareParameter.Items.Add(keyValuePair.Key);
    }
    WinControl.SelectComboItem(this.cmbCompareParameter, compareParameter, "");
  }

  /// <summary>
  /// The gray current-scenario node cannot be selected.
  /// </summary>
  private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
  {
    if (SystemColors.GrayText != e.Node.ForeColor)
      return;
    e.Cancel = true;
  }

  /// <summary>
  /// Cancelling the check keeps the current scenario always checked, so it is never toggled off.
  /// </summary>
  private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
  {
    if (SystemColors.GrayText != e.Node.ForeColor)
      return;
    e.Cancel = true;
  }

  /// <summary>
  /// Only changes to ordinary scenario nodes redraw; the gray node's programmatic check while the
  /// tree is built does not.
  /// </summary>
  private void treeScenario_AfterCheck(object sender, TreeViewEventArgs e)
  {
    if (!(e.Node.ForeColor != SystemColors.GrayText))
      return;
    this.RefreshChart();
    this.NotifyWorkspacePresentationChanged();
  }

  private void chkAbsoluteValue_CheckedChanged(object sender, EventArgs e) => this.RefreshChart();

  private void chkShowZero_CheckedChanged(object sender, EventArgs e) => this.RefreshChart();

  /// <summary>
  /// Opens the options dialog on a snapshot of the chart's current settings. On OK, the snapshot
  /// the dialog was given is kept as the new options, and its ranges are applied to the axes.
  /// </summary>
  private void GraphOptions()
  {
    XYDiagram diagram = (XYDiagram) this.chart.Diagram;
    if (diagram == null)
      return;
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return;
    GraphLegendLabelField? oldLegendLabelField = this.m_pGraphOptions.LegendLabelField;
    GraphOptionInfo pGraphOptionInfo = GraphOptionPersistence.Capture(this.chart, this.m_bAbsoluteValue, this.m_pGraphOptions, true);
    frmAssetGraphOptions assetGraphOptions = new frmAssetGraphOptions();
    if (!assetGraphOptions.Init(pGraphOptionInfo, this.m_bAbsoluteValue, false))
      return;
    assetGraphOptions.ShowDialog(this);
    if (!assetGraphOptions.m_bOK)
      return;
    this.m_pGraphOptions = pGraphOptionInfo.Copy();
    bool bRefresh;
    // A full redraw is needed only if absolute values or the legend label field changed; otherwise
    // just the Y range is updated on the existing series.
    if (this.m_bAbsoluteValue == assetGraphOptions.m_bAbsoluteValue)
      bRefresh = oldLegendLabelField != this.m_pGraphOptions.LegendLabelField;
    else
      bRefresh = true;
    if (bRefresh)
    {
      this.m_bAbsoluteValue = assetGraphOptions.m_bAbsoluteValue;
      this.RefreshChart(true, pGraphOptionInfo.Max, pGraphOptionInfo.Min);
    }
    else
    {
      diagram.AxisY.WholeRange.MaxValue = pGraphOptionInfo.Max;
      diagram.AxisY.WholeRange.MinValue = pGraphOptionInfo.Min;
    }
    // The X range is applied only when its maximum exceeds its minimum, so a zero or inverted X
    // range leaves the axis as it was.
    if (pGraphOptionInfo.MaxX <= pGraphOptionInfo.MinX)
      return;
    diagram.AxisX.WholeRange.MaxValue = pGraphOptionInfo.MaxX;
    diagram.AxisX.WholeRange.MinValue = pGraphOptionInfo.MinX;
  }

  /// <summary>
  /// A right-click on the chart opens the options dialog.
  /// </summary>
  private void chart_MouseUp(object sender, MouseEventArgs e)
  {
    if (e.Button != MouseButtons.Right)
      return;
    this.GraphOptions();
  }

  /// <summary>
  /// Fixes the Y axis to rMin..rMax and removes side margins so the range is shown exactly.
  /// </summary>
  private void SetMaxMinRange(double rMax, double rMin)
  {
    XYDiagram diagram = (XYDiagram) this.chart.Diagram;
    if (diagram == null)
      return;
    diagram.AxisY.WholeRange.MaxValue = rMax;
    diagram.AxisY.WholeRange.MinValue = rMin;
    diagram.AxisY.WholeRange.SideMarginsValue = 0.0;
  }

  private void cmbCompareParameter_SelectedIndexChanged(object sender, EventArgs e)
  {
    this.RefreshChart();
    this.NotifyWorkspacePresentationChanged();
  }

  /// <summary>
  /// Opens a two-column time-series report (the X parameter and, if chosen, the Y parameter) for
  /// the active scenario. Unit labels here are derived without the model's quality options.
  /// </summary>
  private void btnReport_Click(object sender, EventArgs e)
  {
    if (this.m_pOutput == null || this.m_pOutput.Count < 1)
      return;
    string sParameter = this.cmbParameter.Text;
    if (string.IsNullOrEmpty(sParameter))
      return;
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return;
    string xUnitLabel = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, this.cmbParameter.Text, null, assetRegInfo.WaterUnitInfos, (int) this.m_nAssetType);
    string yUnitLabel = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, this.cmbCompareParameter.Text, null, assetRegInfo.WaterUnitInfos, (int) this.m_nAssetType);
    bool bCompare = !string.IsNullOrWhiteSpace(this.cmbCompareParameter.Text);
    string scenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
    if (string.IsNullOrEmpty(scenario))
      scenario = "Base";
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    if (modelInfo == null)
      return;
    try
    {
      List<TSDataInfo> tsDataInfoList = new List<TSDataInfo>();
      int reportTimeStep = modelInfo.OptionTime.GetReportTimeStep();
      int totalDuration = modelInfo.OptionTime.GetTotalDuration();
      int reportStartTime = modelInfo.OptionTime.GetReportStartTime();
      int nStep = 0;
      // One row per output step, each labelled with a clock time from the report start plus one
      // step per row. The loop stops at the first step lacking the X parameter or after the row
      // whose time reaches the total duration. Example: start 0, step 3600, duration 7200 gives
      // rows at 0, 3600 and 7200.
      while (nStep < this.m_pOutput.Count && this.m_pOutput[nStep].ContainsKey(sParameter))
      {
        TSDataInfo tsDataInfo = new TSDataInfo()
        {
          ID = ModelUtl.GetTime(reportStartTime, true)
        };
        tsDataInfo.Field1 = this.m_pOutput[nStep][sParameter];
        if (bCompare && this.m_pOutput[nStep].ContainsKey(this.cmbCompareParameter.Text))
          tsDataInfo.Field2 = this.m_pOutput[nStep][this.cmbCompareParameter.Text];
        ++nStep;
        reportStartTime += reportTimeStep;
        tsDataInfoList.Add(tsDataInfo);
        if (totalDuration < reportStartTime)
          break;
      }
      // The report form takes 21 column slots: slot 0 is the time and slots 1 to 20 map to Field1
      // to Field20; unused slots stay hidden.
      FieldDisplayInfo[] dataItems = new FieldDisplayInfo[21];
      for (int nField = 0; nField < 21; ++nField)
      {
        dataItems[nField] = new FieldDisplayInfo();
        dataItems[nField].Visible = false;
      }
      dataItems[0].Visible = true;
      dataItems[0].Caption = "Time";
      dataItems[1].Visible = true;
      dataItems[1].Caption = $"{this.cmbParameter.Text} - {scenario}{(string.IsNullOrEmpty(xUnitLabel) ? "" : " (" + xUnitLabel + ")")}";

      if (bCompare)
      {
        dataItems[2].Visible = true;
        dataItems[2].Caption = $"{this.cmbCompareParameter.Text} - {scenario}{(string.IsNullOrEmpty(yUnitLabel) ? "" : " (" + yUnitLabel + ")")}";
      }
      frmGraphDataReport frmGraphDataReport = new frmGraphDataReport();
      if (!frmGraphDataReport.Init($"Report - Time Series - {this.m_nAssetType.ToString()} - {this.m_sID}", tsDataInfoList, dataItems))
        return;
      frmGraphDataReport.ShowDialog();
    }
    catch (Exception ex)
    {
      ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
    }
  }

  private void btnGraphOptions_Click(object sender, EventArgs e) => this.GraphOptions();

  private void chkTelemetryData_CheckedChanged(object sender, EventArgs e) => this.RefreshChart();

  /// <summary>
  /// Opens a report with one column per output parameter except "Status", for every step, each
  /// column labelled with its unit and shown with two decimals.
  /// </summary>
  private void mnuAllParameterReport_Click(object sender, EventArgs e)
  {
    if (this.m_pOutput == null || this.m_pOutput.Count < 1)
      return;
    string sParameter = this.cmbParameter.Text;
    if (string.IsNullOrEmpty(sParameter))
      return;
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return;
    string activeScenario = assetRegInfo.ActiveScenario;
    if (string.IsNullOrEmpty(activeScenario))
      activeScenario = "Base";
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    if (modelInfo == null)
      return;
    // Column count equals the parameter count minus one when "Status" is present; with no other
    // parameters, no report is shown.
    int count = this.m_pOutput[0].Count;
    if (this.m_pOutput[0].ContainsKey("Status"))
      --count;
    if (count < 1)
      return;
    string[] parameters = new string[count];
    int nParameter = 0;
    foreach (KeyValuePair<string, float> keyValuePair in this.m_pOutput[0])
    {
      if (!(keyValuePair.Key == "Status"))
      {
        parameters[nParameter] = keyValuePair.Key;
        ++nParameter;
      }
    }
    FieldDisplayInfo[] dataItems = new FieldDisplayInfo[21];
    for (int nField = 0; nField < 21; ++nField)
    {
      dataItems[nField] = new FieldDisplayInfo();
      dataItems[nField].Visible = false;
    }
    dataItems[0].Visible = true;
    dataItems[0].Caption = "Time";
    // Columns are capped at 20 so they fit slots 1 to 20; further parameters get no caption.
    for (int nColumn = 1; nColumn <= count && nColumn < 21; ++nColumn)
    {
      string unitLabel = WaterModelInfo.GetUnitLabel(this.m_nFlowUnit, this.m_nPressureUnit, parameters[nColumn - 1], modelInfo.OptionQuality, assetRegInfo.WaterUnitInfos, (int) this.m_nAssetType);
      dataItems[nColumn].Visible = true;
      dataItems[nColumn].Caption = parameters[nColumn - 1] + (string.IsNullOrEmpty(unitLabel) ? "" : " (" + unitLabel + ")");

      dataItems[nColumn].DecimalPlaces = 2;
    }
    try
    {
      List<TSDataInfo> tsDataInfoList = new List<TSDataInfo>();
      int reportTimeStep = modelInfo.OptionTime.GetReportTimeStep();
      int totalDuration = modelInfo.OptionTime.GetTotalDuration();
      int reportStartTime = modelInfo.OptionTime.GetReportStartTime();
      int nStep = 0;
      while (nStep < this.m_pOutput.Count)
      {
        TSDataInfo tsDataInfo = new TSDataInfo()
        {
          ID = ModelUtl.GetTime(reportStartTime, true)
        };
        // The switch stores column n in Field n; columns beyond 20 fall into the default branch
        // and are dropped. Each continue moves on to the next column.
        for (int nColumn = 1; nColumn <= count; ++nColumn)
        {
          string parameter = parameters[nColumn - 1];
          if (!string.IsNullOrEmpty(parameter) && this.m_pOutput[nStep].ContainsKey(parameter))
          {
            switch (nColumn)
            {
              case 1:
                tsDataInfo.Field1 = this.m_pOutput[nStep][parameter];
                continue;
              case 2:
                tsDataInfo.Field2 = this.m_pOutput[nStep][parameter];
                continue;
              case 3:
                tsDataInfo.Field3 = this.m_pOutput[nStep][parameter];
                continue;
              case 4:
                tsDataInfo.Field4 = this.m_pOutput[nStep][parameter];
                continue;
              case 5:
                tsDataInfo.Field5 = this.m_pOutput[nStep][parameter];
                continue;
              case 6:
                tsDataInfo.Field6 = this.m_pOutput[nStep][parameter];
                continue;
              case 7:
                tsDataInfo.Field7 = this.m_pOutput[nStep][parameter];
                continue;
              case 8:
                tsDataInfo.Field8 = this.m_pOutput[nStep][parameter];
                continue;
              case 9:
                tsDataInfo.Field9 = this.m_pOutput[nStep][parameter];
                continue;
              case 10:
                tsDataInfo.Field10 = this.m_pOutput[nStep][parameter];
                continue;
              case 11:
                tsDataInfo.Field11 = this.m_pOutput[nStep][parameter];
                continue;
              case 12:
                tsDataInfo.Field12 = this.m_pOutput[nStep][parameter];
                continue;
              case 13:
                tsDataInfo.Field13 = this.m_pOutput[nStep][parameter];
                continue;
              case 14:
                tsDataInfo.Field14 = this.m_pOutput[nStep][parameter];
                continue;
              case 15:
                tsDataInfo.Field15 = this.m_pOutput[nStep][parameter];
                continue;
              case 16:
                tsDataInfo.Field16 = this.m_pOutput[nStep][parameter];
                continue;
              case 17:
                tsDataInfo.Field17 = this.m_pOutput[nStep][parameter];
                continue;
              case 18:
                tsDataInfo.Field18 = this.m_pOutput[nStep][parameter];
                continue;
              case 19:
                tsDataInfo.Field19 = this.m_pOutput[nStep][parameter];
                continue;
              case 20:
                tsDataInfo.Field20 = this.m_pOutput[nStep][parameter];
                continue;
              default:
                continue;
            }
          }
        }
        ++nStep;
        reportStartTime += reportTimeStep;
        tsDataInfoList.Add(tsDataInfo);
        // Stops after the row whose time first reaches the total duration, as in the
        // single-parameter report.
        if (totalDuration < reportStartTime)
          break;
      }
      frmGraphDataReport frmGraphDataReport = new frmGraphDataReport();
      if (!frmGraphDataReport.Init($"Report - Time Series - {this.m_nAssetType.ToString()} - {this.m_sID}", tsDataInfoList, dataItems))
        return;
      frmGraphDataReport.ShowDialog();
    }
    catch (Exception ex)
    {
      ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
    }
  }

  /// <summary>
  /// Callback for a map selection. It ignores an empty ID or the asset already shown. Another asset
  /// of the same type swaps in place and keeps the combos and tree. A different type, or a form
  /// with no asset yet, goes through the full Init.
  /// </summary>
  private void AfterAssetSelected(int nAssetType, string sAssetID)
  {
    string sID = sAssetID;
    if (string.IsNullOrEmpty(sID))
      return;
    bool bNoAsset = this.m_pAsset == null || string.IsNullOrWhiteSpace(this.m_sID);
    if (sID == this.m_sID && nAssetType == (int) this.m_nAssetType)
      return;
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    if (modelInfo == null)
      return;
    if (!bNoAsset && nAssetType == (int) this.m_nAssetType)
    {
      // A network index of zero or less means the ID is not in the model, so nothing changes.
      int networkIndex = modelInfo.GetNetworkIndex(sID, nAssetType);
      if (networkIndex <= 0)
        return;
      this.m_sID = sID;
      this.m_sDescription = modelInfo.GetAssetDescription((WaterAssetType) nAssetType, sID);
      this.RefreshOutput(nAssetType, networkIndex);
      this.Text = $"Graph - Scatter - {this.m_nAssetType.ToString()} - {this.m_sID}{(string.IsNullOrEmpty(this.m_sDescription) ? "" : ", " + this.m_sDescription)}";
    }
    else
    {
      object assetElement = modelInfo.GetModelElmInfo((WaterAssetType) nAssetType, sID);
      // When the form had no asset, a bare GraphInfo is passed so Init accepts the asset even
      // without output, and the scenario tree is built. A different type on a populated form keeps
      // its existing tree.
      GraphInfo guiInfo = bNoAsset ? new GraphInfo() { GraphType = GraphType.Scatter, AssetType = nAssetType, AssetId = sID } : (GraphInfo) null;
      // For a first asset with no Y parameter chosen, index 1 (the first real parameter after the
      // blank item) is selected so a chart appears right away.
      if (!this.Init(assetElement, bNoAsset, guiInfo) || !bNoAsset || !string.IsNullOrWhiteSpace(this.cmbCompareParameter.Text) || this.cmbCompareParameter.Items.Count <= 1)
        return;
      this.cmbCompareParameter.SelectedIndex = 1;
    }
  }

  /// <summary>
  /// Re-reads the active scenario's output for the asset now in m_sID, taking elevation from nodes
  /// and length from pipes as Init does. The combos and tree are left as they are.
  /// </summary>
  private void RefreshOutput(int nAssetType, int nNetworkIndex)
  {
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return;
    string activeScenario = assetRegInfo.ActiveScenario;
    float fLength = 0.0f;
    float nElevation = 0.0f;
    switch (ModelService.GetInstance().ModelInfo?.GetModelElmInfo((WaterAssetType) nAssetType, this.m_sID))
    {
      case Junction junction:
        nElevation = junction.Elevation;
        break;
      case Tank tank:
        nElevation = tank.Elevation;
        break;
      case Reservoir reservoir:
        nElevation = reservoir.Elevation;
        break;
      case Pipe pipe:
        fLength = (float) pipe.Length;
        break;
    }
    // Reads the active scenario with the asset's own length and elevation. The chart is redrawn
    // only when output exists.
    this.m_pOutput = AssetModule.ReadOutputTSData(activeScenario, nAssetType, nNetworkIndex, fLength, nElevation, true, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.MSXPrecision, true);
    if (this.m_pOutput == null || this.m_pOutput.Count < 1)
      return;
    this.RefreshChart();
  }

  /// <summary>
  /// Only one graph may pick assets on the map at a time. If another holds the selection, that
  /// graph is activated and the user is warned instead.
  /// </summary>
  private async void btnSelect_Click(object sender, EventArgs e)
  {
    GraphSelectionCoordinator coordinator = GraphWorkspaceService.SelectionCoordinator;
    if (!coordinator.TryAcquire(this))
    {
      IGraphWorkspaceDocument owner = coordinator.Owner;
      if (owner != null) GraphWorkspaceService.ActivateGraph(owner);
      ServiceModule.ShowMsg("Another graph is currently selecting assets. Finish or cancel that selection first.", MessageCategory.Warning);
      return;
    }

    ServiceModule.ShowMsg("Please select an asset on the map. Press Esc to cancel.", MessageCategory.Warning);
    try
    {
      // The workspace is hidden while the user picks one asset; AfterAssetSelected receives the
      // result.
      await GraphWorkspaceService.SelectOneAssetWithWorkspaceHiddenAsync(
        this,
        AssetIDType.Mix, new AssetModule.AfterAssetSelected(this.AfterAssetSelected));
    }
    finally
    {
      // Releasing in finally frees the selection for other graphs even if the selection ends with
      // an error.
      coordinator.Release(this);
    }
  }

  private void frmAssetGraph_FormClosing(object sender, FormClosingEventArgs e)
  {
    this.ApplyCloseState();
  }

  /// <summary>
  /// Cancels any map selection this form owns and stores the X parameter as the remembered one for
  /// this asset type, which Init prefers next time. An empty parameter is not stored.
  /// </summary>
  private void ApplyCloseState()
  {
    if (this.m_bCloseStateApplied)
      return;
    this.m_bCloseStateApplied = true;
    GraphWorkspaceService.SelectionCoordinator.CancelIfOwner(this);
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return;
    string parameter = this.cmbParameter.Text;
    if (string.IsNullOrEmpty(parameter))
      return;
    assetRegInfo.SetActiveGraphParameter((int) this.m_nAssetType, parameter);
  }

  /// <summary>
  /// Resolves the asset's network index and returns false if it is not found or registry settings
  /// are missing; otherwise returns true after looking up a tank's elevation.
  /// </summary>
  private bool SetOtherAsset(int nAssetType, string sID)
  {
    WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
    int networkIndex = modelInfo.GetNetworkIndex(sID, nAssetType);
    if (networkIndex <= 0)
      return false;
    AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
    if (assetRegInfo == null)
      return false;
    string activeScenario = assetRegInfo.ActiveScenario;
    float nQuality = 0.0f;
    if (nAssetType == (int) WaterAssetType.Tank && modelInfo != null && modelInfo.Tanks != null)
    {
      Tank tank = modelInfo.Tanks.FirstOrDefault<Tank>(p => p.AssetId == sID);
      if (tank != null)
        nQuality = tank.Elevation;
    }
    return true;
  }

  /// <summary>
  /// Saves the graph under a name the user enters. A name that matches an existing saved graph,
  /// ignoring case, replaces it; otherwise the graph is appended. The chart designer layout is
  /// stored along with the options.
  /// </summary>
  private void btnSave_Click(object sender, EventArgs e)
  {
    GraphInfo pGraphInfo = new GraphInfo();
    pGraphInfo.GraphType = GraphType.Scatter;
    pGraphInfo.AssetType = (int) this.m_nAssetType;
    pGraphInfo.AssetId = this.m_sID;
    pGraphInfo.Parameter = this.cmbParameter.Text;
    pGraphInfo.CompareParameter = this.cmbCompareParameter.Text;

    pGraphInfo.Options = GraphOptionPersistence.Capture(this.chart, this.m_bAbsoluteValue, this.m_pGraphOptions, true);
    pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(this.chart);
    frmCreateSavedGraph frmCreateSavedGraph = new frmCreateSavedGraph();
    if (!frmCreateSavedGraph.Init(pGraphInfo))
      return;
    frmCreateSavedGraph.ShowDialog();
    // Cancelling the dialog or leaving the name empty saves nothing.
    if (!frmCreateSavedGraph.m_bOK || string.IsNullOrEmpty(pGraphInfo.Name))
      return;
    List<GraphInfo> graphInfos = AssetService.GetInstance().GetGraphInfos();
    if (graphInfos == null)
      graphInfos = new List<GraphInfo>();
    int index = graphInfos.FindIndex(item => item.Name.ToUpper() == pGraphInfo.Name.ToUpper());
    bool bAdd = true;
    if (index >= 0)
    {
      graphInfos[index] = pGraphInfo;
      bAdd = false;
    }
    else
      graphInfos.Add(pGraphInfo);
    // Scenarios are added after the object is placed in the list, and it is the same object, so
    // the saved entry includes them. The gray current scenario is excluded.
    pGraphInfo.Scenarios = new List<string>();
    if (this.treeScenario.Nodes.Count > 0)
    {
      List<TreeNode> allNodes = this.GetAllNodes(this.treeScenario.Nodes[0]);
      foreach (TreeNode treeNode in allNodes)
      {
        if (!(treeNode.ForeColor == SystemColors.GrayText))
        {
          if (!treeNode.Checked)
            continue;
          string name = treeNode.Name;
          if (string.IsNullOrEmpty(name))
            continue;
          pGraphInfo.Scenarios.Add(name);
        }
      }
    }
    // The document window is told only after a successful database save: a new entry is added, or
    // the existing items are refreshed for a replacement.
    if (!AssetService.GetInstance().SaveGraphInfoToDB(graphInfos) || DocWinData.Instance == null)
      return;
    if (bAdd)
      DocWinData.Instance.AddGraphItem(pGraphInfo);
    else
      DocWinData.Instance.UpdateGraphItems();
  }

  /// <summary>
  /// F1 opens the help topic for this graph.
  /// </summary>
  private void frmAssetGraph_KeyDown(object sender, KeyEventArgs e)
  {
    if (e.KeyCode != Keys.F1)
      return;
    AssetModule.ShowHelp(this, 78);
  }

  /// <summary>
  /// Clicking a series entry in the legend opens the chart designer; 3D diagrams are ignored.
  /// </summary>
  private void chart_MouseClick(object sender, MouseEventArgs e)
  {
    if (this.chart.Diagram == null || this.chart.Diagram.GetType() == typeof (XYDiagram3D))
      return;
    ChartHitInfo chartHitInfo = this.chart.CalcHitInfo(e.X, e.Y);
    if (chartHitInfo == null || !chartHitInfo.InLegend || chartHitInfo.Series == null)
      return;
    ChartDesignerLayoutManager.ShowDesigner(this.chart);
  }

  private void btnGraphStyle_Click(object sender, EventArgs e)
  {
    ChartDesignerLayoutManager.ShowDesigner(this.chart);
  }

  /// <summary>
  /// Renders the chart at its current on-screen size into a bitmap and copies it to the clipboard;
  /// the bitmap is disposed once copied.
  /// </summary>
  private void btnCopy_Click(object sender, EventArgs e)
  {
    using (Bitmap image = new Bitmap(this.chart.Width, this.chart.Height))
    {
      this.chart.DrawToBitmap(image, new Rectangle(0, 0, this.chart.Width, this.chart.Height));
      Clipboard.SetImage(image);
    }
  }

  /// <summary>
  /// Disposes the designer-created components, then the form.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }

  /// <summary>
  /// Builds the layout. The first toolbar and the "show zero" check box start hidden. Controls are
  /// added with the fill-docked chart first, so the toolbars and the left panel take their edges
  /// before the chart fills the remaining space.
  /// </summary>
  private void InitializeComponent()
  {
    ComponentResourceManager resources = new ComponentResourceManager(typeof (frmAssetScatterGraph));
    this.toolStrip1 = new ClickThroughToolStrip();
    this.btnZoom = new ToolStripButton();
    this.btnMap = new ToolStripButton();
    this.toolStripSeparator2 = new ToolStripSeparator();
    this.btnOptions = new ToolStripButton();
    this.panel1 = new Panel();
    this.panel2 = new Panel();
    this.panel4 = new Panel();
    this.treeScenario = new TreeView();
    this.panel3 = new Panel();
    this.cmbCompareParameter = new ComboBox();
    this.label3 = new Label();
    this.cmbParameter = new ComboBox();
    this.label1 = new Label();
    this.chkShowZero = new CheckBox();
    this.toolStrip2 = new ClickThroughToolStrip();
    this.btnSelect = new ToolStripButton();
    this.btnReport = new ToolStripSplitButton();
    this.mnuAllParameterReport = new ToolStripMenuItem();
    this.btnSave = new ToolStripButton();
    this.btnCopy = new ToolStripButton();
    this.toolStripSeparator1 = new ToolStripSeparator();
    this.btnGraphOptions = new ToolStripButton();
    this.btnGraphStyle = new ToolStripButton();
    this.chart = new ChartControl();
    this.toolStrip1.SuspendLayout();
    this.panel1.SuspendLayout();
    this.panel2.SuspendLayout();
    this.panel4.SuspendLayout();
    this.panel3.SuspendLayout();
    this.toolStrip2.SuspendLayout();
    ((ISupportInitialize) this.chart).BeginInit();
    this.SuspendLayout();
    // toolStrip1
    this.toolStrip1.ImageScalingSize = new Size(20, 20);
    this.toolStrip1.Items.AddRange(new ToolStripItem[4]
    {
      this.btnZoom,
      this.btnMap,
      this.toolStripSeparator2,
      this.btnOptions
    });
    this.toolStrip1.Location = new Point(10, 0);
    this.toolStrip1.Name = "toolStrip1";
    this.toolStrip1.Size = new Size(852, 27);
    this.toolStrip1.TabIndex = 20;
    this.toolStrip1.Text = "toolStrip1";
    this.toolStrip1.Visible = false;
    // btnZoom
    this.btnZoom.Image = (Image) resources.GetObject("btnZoom.Image");
    this.btnZoom.ImageTransparentColor = Color.Magenta;
    this.btnZoom.Name = "btnZoom";
    this.btnZoom.Size = new Size(73, 24);
    this.btnZoom.Text = "Zoom";
    this.btnZoom.Click += new EventHandler(this.btnZoom_Click);
    // btnMap
    this.btnMap.Image = (Image) resources.GetObject("btnMap.Image");
    this.btnMap.ImageTransparentColor = Color.Magenta;
    this.btnMap.Name = "btnMap";
    this.btnMap.Size = new Size(108, 24);
    this.btnMap.Text = "Color Code";
    this.btnMap.Click += new EventHandler(this.btnMap_Click);
    // toolStripSeparator2
    this.toolStripSeparator2.Name = "toolStripSeparator2";
    this.toolStripSeparator2.Size = new Size(6, 27);
    // btnOptions
    this.btnOptions.Image = (Image) resources.GetObject("btnOptions.Image");
    this.btnOptions.ImageTransparentColor = Color.Magenta;
    this.btnOptions.Name = "btnOptions";
    this.btnOptions.Size = new Size(85, 24);
    this.btnOptions.Text = "Options";
    this.btnOptions.Click += new EventHandler(this.btnOptions_Click);
    // panel1
    this.panel1.Controls.Add(this.panel2);
    this.panel1.Controls.Add(this.panel3);
    this.panel1.Dock = DockStyle.Left;
    this.panel1.Location = new Point(10, 27);
    this.panel1.Margin = new Padding(3, 4, 3, 4);
    this.panel1.Name = "panel1";
    this.panel1.Size = new Size(240, 523);
    this.panel1.TabIndex = 21;
    // panel2
    this.panel2.Controls.Add(this.panel4);
    this.panel2.Dock = DockStyle.Fill;
    this.panel2.Location = new Point(0, 95);
    this.panel2.Margin = new Padding(3, 4, 3, 4);
    this.panel2.Name = "panel2";
    this.panel2.Padding = new Padding(10, 0, 10, 0);
    this.panel2.Size = new Size(240, 428);
    this.panel2.TabIndex = 5;
    // panel4
    this.panel4.Controls.Add(this.treeScenario);
    this.panel4.Dock = DockStyle.Fill;
    this.panel4.Location = new Point(10, 0);
    this.panel4.Name = "panel4";
    this.panel4.Size = new Size(220, 428);
    this.panel4.TabIndex = 11;
    // treeScenario
    this.treeScenario.Dock = DockStyle.Fill;
    this.treeScenario.Location = new Point(0, 0);
    this.treeScenario.Margin = new Padding(3, 4, 3, 4);
    this.treeScenario.Name = "treeScenario";
    this.treeScenario.Size = new Size(220, 428);
    this.treeScenario.TabIndex = 0;
    this.treeScenario.BeforeCheck += new TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
    this.treeScenario.AfterCheck += new TreeViewEventHandler(this.treeScenario_AfterCheck);
    this.treeScenario.BeforeSelect += new TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
    // panel3
    this.panel3.Controls.Add(this.cmbCompareParameter);
    this.panel3.Controls.Add(this.label3);
    this.panel3.Controls.Add(this.cmbParameter);
    this.panel3.Controls.Add(this.label1);
    this.panel3.Controls.Add(this.chkShowZero);
    this.panel3.Dock = DockStyle.Top;
    this.panel3.Location = new Point(0, 0);
    this.panel3.Margin = new Padding(3, 4, 3, 4);
    this.panel3.Name = "panel3";
    this.panel3.Size = new Size(240, 95);
    this.panel3.TabIndex = 4;
    // cmbCompareParameter
    this.cmbCompareParameter.DropDownStyle = ComboBoxStyle.DropDownList;
    this.cmbCompareParameter.FormattingEnabled = true;
    this.cmbCompareParameter.Location = new Point(107, 47);
    this.cmbCompareParameter.Margin = new Padding(3, 4, 3, 4);
    this.cmbCompareParameter.Name = "cmbCompareParameter";
    this.cmbCompareParameter.Size = new Size(119, 28);
    this.cmbCompareParameter.TabIndex = 9;
    this.cmbCompareParameter.SelectedIndexChanged += new EventHandler(this.cmbCompareParameter_SelectedIndexChanged);
    // label3
    this.label3.AutoSize = true;
    this.label3.Location = new Point(6, 47);
    this.label3.Name = "label3";
    this.label3.Size = new Size(51, 20);
    this.label3.TabIndex = 8;
    this.label3.Text = "Y-axis:";
    // cmbParameter
    this.cmbParameter.DropDownStyle = ComboBoxStyle.DropDownList;
    this.cmbParameter.FormattingEnabled = true;
    this.cmbParameter.Location = new Point(107, 8);
    this.cmbParameter.Margin = new Padding(3, 4, 3, 4);
    this.cmbParameter.Name = "cmbParameter";
    this.cmbParameter.Size = new Size(119, 28);
    this.cmbParameter.TabIndex = 4;
    this.cmbParameter.SelectedIndexChanged += new EventHandler(this.cmbParameter_SelectedIndexChanged);
    // label1
    this.label1.AutoSize = true;
    this.label1.Location = new Point(7, 11);
    this.label1.Name = "label1";
    this.label1.Size = new Size(52, 20);
    this.label1.TabIndex = 3;
    this.label1.Text = "X-axis:";
    // chkShowZero
    this.chkShowZero.AutoSize = true;
    this.chkShowZero.Location = new Point(10, 82);
    this.chkShowZero.Name = "chkShowZero";
    this.chkShowZero.Size = new Size(197, 24);
    this.chkShowZero.TabIndex = 7;
    this.chkShowZero.Text = "Show zero level on Y axis";
    this.chkShowZero.UseVisualStyleBackColor = true;
    this.chkShowZero.Visible = false;
    this.chkShowZero.CheckedChanged += new EventHandler(this.chkShowZero_CheckedChanged);
    // toolStrip2
    this.toolStrip2.ImageScalingSize = new Size(20, 20);
    this.toolStrip2.Items.AddRange(new ToolStripItem[7]
    {
      this.btnSelect,
      this.btnReport,
      this.btnSave,
      this.btnCopy,
      this.toolStripSeparator1,
      this.btnGraphOptions,
      this.btnGraphStyle
    });
    this.toolStrip2.Location = new Point(10, 0);
    this.toolStrip2.Name = "toolStrip2";
    this.toolStrip2.Size = new Size(937, 27);
    this.toolStrip2.TabIndex = 21;
    this.toolStrip2.Text = "toolStrip2";
    // btnSelect
    this.btnSelect.DisplayStyle = ToolStripItemDisplayStyle.Image;
    this.btnSelect.Image = (Image) resources.GetObject("btnSelect.Image");
    this.btnSelect.ImageTransparentColor = Color.Magenta;
    this.btnSelect.Name = "btnSelect";
    this.btnSelect.Size = new Size(29, 24);
    this.btnSelect.Text = "Select";
    this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
    // btnReport
    this.btnReport.DropDownItems.AddRange(new ToolStripItem[1]
    {
      this.mnuAllParameterReport
    });
    this.btnReport.Image = (Image) resources.GetObject("btnReport.Image");
    this.btnReport.ImageTransparentColor = Color.Magenta;
    this.btnReport.Name = "btnReport";
    this.btnReport.Size = new Size(93, 24);
    this.btnReport.Text = "Report";
    this.btnReport.ButtonClick += new EventHandler(this.btnReport_Click);
    // mnuAllParameterReport
    this.mnuAllParameterReport.Name = "mnuAllParameterReport";
    this.mnuAllParameterReport.Size = new Size(246, 26);
    this.mnuAllParameterReport.Text = "Report (All Parameters)";
    this.mnuAllParameterReport.Click += new EventHandler(this.mnuAllParameterReport_Click);
    // btnSave
    this.btnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
    this.btnSave.Image = (Image) resources.GetObject("btnSave.Image");
    this.btnSave.ImageTransparentColor = Color.Magenta;
    this.btnSave.Name = "btnSave";
    this.btnSave.Size = new Size(29, 24);
    this.btnSave.Text = "Save";
    this.btnSave.Click += new EventHandler(this.btnSave_Click);
    // btnCopy
    this.btnCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
    this.btnCopy.Image = (Image) resources.GetObject("btnCopy.Image");
    this.btnCopy.ImageTransparentColor = Color.Magenta;
    this.btnCopy.Name = "btnCopy";
    this.btnCopy.Size = new Size(29, 24);
    this.btnCopy.Text = "Copy";
    this.btnCopy.ToolTipText = "Copy graph image to clipboard";
    this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
    // toolStripSeparator1
    this.toolStripSeparator1.Name = "toolStripSeparator1";
    this.toolStripSeparator1.Size = new Size(6, 27);
    // btnGraphOptions
    this.btnGraphOptions.Image = (Image) resources.GetObject("btnGraphOptions.Image");
    this.btnGraphOptions.ImageTransparentColor = Color.Magenta;
    this.btnGraphOptions.Name = "btnGraphOptions";
    this.btnGraphOptions.Size = new Size(85, 24);
    this.btnGraphOptions.Text = "Options";
    this.btnGraphOptions.Click += new EventHandler(this.btnGraphOptions_Click);
    // btnGraphStyle
    this.btnGraphStyle.Image = (Image) resources.GetObject("btnGraphStyle.Image");
    this.btnGraphStyle.ImageTransparentColor = Color.Magenta;
    this.btnGraphStyle.Name = "btnGraphStyle";
    this.btnGraphStyle.Size = new Size(92, 24);
    this.btnGraphStyle.Text = "Designer";
    this.btnGraphStyle.ToolTipText = "Change graph style";
    this.btnGraphStyle.Click += new EventHandler(this.btnGraphStyle_Click);
    // chart
    this.chart.Dock = DockStyle.Fill;
    this.chart.Legend.Name = "Default Legend";
    this.chart.Location = new Point(250, 27);
    this.chart.Margin = new Padding(4, 5, 4, 5);
    this.chart.Name = "chart";
    this.chart.RuntimeHitTesting = true;
    this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
    this.chart.Size = new Size(697, 523);
    this.chart.TabIndex = 29;
    this.chart.CustomDrawSeriesPoint += new CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
    this.chart.MouseClick += new MouseEventHandler(this.chart_MouseClick);
    this.chart.MouseUp += new MouseEventHandler(this.chart_MouseUp);
    // frmAssetScatterGraph
    this.AutoScaleDimensions = new SizeF(8f, 20f);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.ClientSize = new Size(957, 562);
    this.Controls.Add((Control) this.chart);
    this.Controls.Add(this.panel1);
    this.Controls.Add(this.toolStrip1);
    this.Controls.Add(this.toolStrip2);
    this.Icon = (Icon) resources.GetObject("$this.Icon");
    this.Margin = new Padding(3, 4, 3, 4);
    this.Name = "frmAssetScatterGraph";
    this.Padding = new Padding(10, 0, 10, 12);
    this.StartPosition = FormStartPosition.CenterScreen;
    this.Text = "Graph";
    this.FormClosing += new FormClosingEventHandler(this.frmAssetGraph_FormClosing);
    this.KeyDown += new KeyEventHandler(this.frmAssetGraph_KeyDown);
    this.toolStrip1.ResumeLayout(false);
    this.toolStrip1.PerformLayout();
    this.panel1.ResumeLayout(false);
    this.panel2.ResumeLayout(false);
    this.panel4.ResumeLayout(false);
    this.panel3.ResumeLayout(false);
    this.panel3.PerformLayout();
    this.toolStrip2.ResumeLayout(false);
    this.toolStrip2.PerformLayout();
    ((ISupportInitialize) this.chart).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }
}
