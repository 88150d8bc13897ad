/*
 * Lets the user assign an EPANET or EPA SWMM INP file to each scenario in a tree and then import
 * all assigned files in the background. Init must run first: it stores the shared scenario list
 * and the WKID value, then builds the tree. Selecting a node data-binds the INP text box to that
 * scenario's INPFile, so typed or browsed paths land on the ScenarioInfo objects themselves.
 * Import hands DoWorkImport to a progress form's BackgroundWorker, which parses each file, writes
 * it to the scenario's run path and database, and may replace the in-memory model of the active
 * scenario.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.ModelModule;

public partial class frmImportScenarios : Form
{
    /// <summary>
    /// Shared list passed in by the caller; the DBF menu appends to it, and the text-box binding
    /// writes INPFile values into it.
    /// </summary>
    private List<CyneTra.Core.Info.ScenarioInfo> m_pScenarios;
    /// <summary>
    /// Stamped onto the WKid of every imported model before it is saved.
    /// </summary>
    int m_nWkid = 0;
    /// <summary>
    /// Set from the worker thread when the active scenario's model was replaced, so the caller can
    /// tell that its loaded model changed.
    /// </summary>
    public bool m_bActiveScenarioUpdated = false;

    public frmImportScenarios()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Returns false only when the list is null; a failure inside InitControls still leaves the
    /// result true.
    /// </summary>
    public bool Init(List<CyneTra.Core.Info.ScenarioInfo> pScenarios, int nWkid)
    {
        m_pScenarios = pScenarios;
        m_nWkid = nWkid;
        if (m_pScenarios == null) return false;

        InitControls();
        PopulateTree();
        return true;
    }

    private bool InitControls()
    {
        var pInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
        if (pInfo == null) return false;

        txtDescription.Text = "Please select an " + (pInfo.IsWater() ? "EPANET" : "EPA SWMM") + " INP file for each scenario, then press Import to load all scenarios with their assigned INP files.";

        return true;
    }

    /// <summary>
    /// Rebuilds the whole tree: a fixed Base root, then the scenarios whose parent is "BASE" in any
    /// case, each with its descendants added recursively.
    /// </summary>
    private void PopulateTree()
    {
        var pScenarios = m_pScenarios;
        if (pScenarios == null || pScenarios.Count < 1) return;

        string sActiveScenario = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;

        treeScenario.Nodes.Clear();

        //Add Base scenario
        TreeNode pNodeBase = new TreeNode { Name = "Base", Text = "Base" };
        // An empty active scenario counts as Base, matching the default that DoWorkImport uses.
        if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
        {
            pNodeBase.Text = "Base (Current)";
            treeScenario.SelectedNode = pNodeBase;
        }
        treeScenario.Nodes.Add(pNodeBase);

        // Add first level scenario
        var pLevelList = pScenarios.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
        // With no first-level scenarios the method returns early, so only the Base node is shown
        // and ExpandAll is skipped.
        if (pLevelList.Count < 1) return;
        AddBranchNodes(pLevelList, pNodeBase, sActiveScenario);

        treeScenario.ExpandAll();
    }

    /// <summary>
    /// Depth-first: each child's own children are looked up across the full scenario list, so the
    /// order of nesting in the list does not matter.
    /// </summary>
    private void AddBranchNodes(List<CyneTra.Core.Info.ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
    {
        foreach (var pScenario in pList)
        {
            string sName = pScenario.Name;
            // Unnamed scenarios are dropped along with their whole subtree.
            if (string.IsNullOrEmpty(sName)) continue;

            // The node Name holds the bare scenario name, which later lookups match against; Text
            // adds the comment, e.g. "S1" with comment "Peak" shows as "S1, Peak".
            TreeNode pNode = new TreeNode
            {
                Name = sName,
                Text = sName + (string.IsNullOrWhiteSpace(pScenario.Comment) ? "" : ", " + pScenario.Comment),
            };
            // Case-insensitive, so active "s1" marks node "S1" as "S1, Peak (Current)" and selects
            // it.
            if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
            {
                pNode.Text = sName + (string.IsNullOrWhiteSpace(pScenario.Comment) ? "" : ", " + pScenario.Comment) + " (Current)";
                treeScenario.SelectedNode = pNode;
            }

            pParentNode.Nodes.Add(pNode);

            var pLevelList = m_pScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
            if (pLevelList == null || pLevelList.Count < 1) continue;
            AddBranchNodes(pLevelList, pNode, sActiveScenario);
        }
    }

    /// <summary>
    /// Pre-order flattening: the root comes first, then each child followed by its descendants.
    /// </summary>
    private List<TreeNode> GetAllNodes(TreeNode root)
    {
        var nodes = new List<TreeNode>();
        nodes.Add(root);
        foreach (TreeNode child in root.Nodes)
        {
            nodes.AddRange(GetAllNodes(child));
        }
        return nodes;
    }

    /// <summary>
    /// This lookup is case-sensitive, unlike the tree building; when no scenario matches, the text
    /// box keeps its previous binding.
    /// </summary>
    private void ReadScenarioInfo()
    {
        if (treeScenario.SelectedNode == null) return;
        string sScenario = treeScenario.SelectedNode.Name;
        if (string.IsNullOrEmpty(sScenario)) return;

        var pScenInfo = m_pScenarios.FirstOrDefault(p => p.Name == sScenario);
        if (pScenInfo == null) return;

        // Clearing first is required because adding a second Text binding to the same control
        // throws.
        txtInpFile.DataBindings.Clear();
        txtInpFile.DataBindings.Add("Text", pScenInfo, "INPFile");
    }

    private void treeScenario_AfterSelect(object sender, TreeViewEventArgs e)
    {
        ReadScenarioInfo();
    }

    private void treeScenario_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {

    }

    /// <summary>
    /// Validate pushes any pending text-box value through the binding into INPFile before the form
    /// closes.
    /// </summary>
    private void frmScenarioDesigner_FormClosing(object sender, FormClosingEventArgs e)
    {
        //Clean up the last cell being edited.
        this.Validate();
    }

    /// <summary>
    /// Writes the INP file to the scenario's run path, then stores the model in the database; an
    /// empty path returns false before anything is saved.
    /// </summary>
    private bool SaveScenario(CyneTra.Core.Info.ScenarioInfo pScenInfo, CyneTra.Core.Water.WaterModelInfo pModelInfo)
    {
        // Save inp file as well
        var sFile = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
        if (string.IsNullOrEmpty(sFile)) return false;
        pModelInfo.SaveData(sFile);

        // Save to the database
        return CyneTra.Application.AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
    }
    /// <summary>
    /// Same sequence as the EPANET overload, for a SWMM model.
    /// </summary>
    private bool SaveScenario(CyneTra.Core.Info.ScenarioInfo pScenInfo, CyneTra.Core.SWMM.SWMMModelInfo pModelInfo)
    {
        // Save inp file as well
        var sFile = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(pScenInfo.Name, true);
        if (string.IsNullOrEmpty(sFile)) return false;
        pModelInfo.SaveData(sFile);

        // Save to the database
        return CyneTra.Application.AssetService.GetInstance().SaveAlternativeModelData(pScenInfo, pModelInfo);
    }

    private void btnImport_Click(object sender, EventArgs e)
    {
        // Validate must run before counting, so a path typed but not yet committed reaches the
        // bound INPFile.
        this.Validate();

        lblError.Visible = false;
        lblOK.Visible = false;

        if (m_pScenarios == null || m_pScenarios.Count < 1) return;

        int nValidCount = m_pScenarios.Count(p => !string.IsNullOrEmpty(p.INPFile));
        if (nValidCount < 1)
        {
            lblError.Text = "No scenarios were imported.";
            lblError.Visible = true;
            MessageBox.Show(this, "No INP files have been selected.", "Scenario");
            return;
        }

        var pProgInfo = new CyneTra.Core.Info.ProgressStatusInfo("Import Multiple Scenarios");
        pProgInfo.Cancelable = true;

        // The progress form runs DoWorkImport on its worker; Show does not block, so results
        // appear later in the labels.
        var pfrmProgStatus = new CyneTra.AssetModule.frmCreateProgressStatus();
        pfrmProgStatus.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkImport);

        if (!pfrmProgStatus.Init(pProgInfo, true)) return;

        pfrmProgStatus.Show();
    }

    /// <summary>
    /// Runs on the worker thread. Scenarios with no INP file are skipped but still count toward
    /// progress; missing files are reported and skipped.
    /// </summary>
    private void DoWorkImport(object sender, DoWorkEventArgs e)
    {
        var pInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
        if (pInfo == null) return;

        int nCount = m_pScenarios.Count();
        if (nCount < 1) return;

        int nProgCount = 0;
        // An empty active scenario is treated as "Base", so a scenario named "Base" in any case
        // becomes the active one.
        string sActiveScenario = string.IsNullOrEmpty(pInfo.ActiveScenario) ? "Base" : pInfo.ActiveScenario;

        BackgroundWorker pWorker = sender as BackgroundWorker;
        // Status is read from the progress form's shared instance, so it must be the same form
        // that btnImport_Click opened.
        var pStatusInfo = CyneTra.AssetModule.frmCreateProgressStatus.GetInstance().StatusInfo;
        pStatusInfo.Worker = pWorker;
        pStatusInfo.WorkEventArgs = e;
        int nImported = 0;

        foreach (CyneTra.Core.Info.ScenarioInfo pInfo1 in m_pScenarios)
        {
            pStatusInfo.Message = "Importing scenario " + pInfo1.Name + "...";

            // Cancellation is checked before each scenario, so the one in progress always
            // finishes; a cancel still reaches the summary below.
            if (pStatusInfo.Worker.CancellationPending)
            {
                pStatusInfo.WorkEventArgs.Cancel = true;
                break;
            }

            if (!string.IsNullOrEmpty(pInfo1.INPFile))
            {
                if (!System.IO.File.Exists(pInfo1.INPFile))
                {
                    CyneTra.Application.ServiceModule.ShowMsg(pInfo1.INPFile + " doesn't exist.", CyneTra.Core.Common.MessageCategory.Error, null);
                }
                else
                { 
                    if (pInfo.IsWater())
                    {
                        var pModelInfo = CyneTra.Application.ModelService.GetInstance().GetEPANETModelInfo(pInfo1.INPFile, "", false, true, true);
                        if (pModelInfo != null)
                        {
                            // Vertices are read from the same INP file and attached to the model
                            // before it is saved.
                            ModelModule.ReadVertixSection(pInfo1.INPFile, pModelInfo, null);
                            pModelInfo.WKid = m_nWkid;
                            if (SaveScenario(pInfo1, pModelInfo))
                            {
                                // This comparison ignores case. When it matches, the imported
                                // model replaces the in-memory model and the flag is raised for the
                                // caller.
                                if (string.Equals(pInfo1.Name, sActiveScenario, StringComparison.OrdinalIgnoreCase))
                                {
                                    CyneTra.Application.ModelService.GetInstance().ModelInfo = pModelInfo;
                                    m_bActiveScenarioUpdated = true;
                                }

                                nImported++;
                            }
                        }
                    }
                    else
                    {
                        string sError = "";
                        var pModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(pInfo1.INPFile, ref sError);
                        if (pModelInfo != null)
                        {
                            pModelInfo.WKid = m_nWkid;
                            if (SaveScenario(pInfo1, pModelInfo))
                            {
                                if (string.Equals(pInfo1.Name, sActiveScenario, StringComparison.OrdinalIgnoreCase))
                                {
                                    CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = pModelInfo;
                                    m_bActiveScenarioUpdated = true;
                                }

                                nImported++;
                            }
                        }
                    }
                }
            }

            // The count is read before it is incremented, so with 4 scenarios the values are 0,
            // 25, 50 and 75; this loop never reports 100.
            int nProgResult = 100 * nProgCount++ / nCount;
            // Only values above the highest percentage so far are reported, so repeats are not
            // sent.
            if (nProgResult > pStatusInfo.HighestPercentageReached)
            {
                pStatusInfo.HighestPercentageReached = nProgResult;
                pStatusInfo.Worker.ReportProgress(nProgResult);
            }
        }

        // The labels belong to the UI thread, so they are set through the WPF application's
        // dispatcher; Invoke waits until they are updated.
        var dispatcher = System.Windows.Application.Current.Dispatcher;
        dispatcher.Invoke(() =>
        {
            if (nImported > 0)
            {
                lblOK.Text = $"{nImported} scenario(s) imported.";
                lblOK.Visible = true;
            }
            else
            {
                lblError.Text = "0 scenarios imported.";
                lblError.Visible = true;
            }
        });
    }

    /// <summary>
    /// The chosen path goes both into the bound text box and directly onto the selected scenario,
    /// found by exact name.
    /// </summary>
    private void btnBrowse_Click(object sender, EventArgs e)
    {
        var pInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
        if (pInfo == null) return;

        var pDlg = new OpenFileDialog();
        pDlg.DefaultExt = ".inp";
        if (pInfo.IsWater()) pDlg.Filter = "EPANET Input Files (*.inp)|*.inp";
        else pDlg.Filter = "EPA SWMM Input Files (*.inp)|*.inp";
        if (pDlg.ShowDialog() != DialogResult.OK) return;

        txtInpFile.Text = pDlg.FileName;

        if (treeScenario.SelectedNode != null)
        {
            string sScenario = treeScenario.SelectedNode.Name;
            var pScenInfo = m_pScenarios.FirstOrDefault(p => p.Name == sScenario);
            if (pScenInfo != null)
            {
                pScenInfo.INPFile = pDlg.FileName;
            }
        }
    }

    /// <summary>
    /// Loads scenario IDs, parents and descriptions from a DBF table into the shared list, then
    /// rebuilds the tree.
    /// </summary>
    private void mnuImportScenInfo_Click(object sender, EventArgs e)
    {
        var pDlg = new OpenFileDialog();
        pDlg.DefaultExt = ".dbf";
        pDlg.Title = "Please select a scenario DBF file.";
        pDlg.Filter = "Scenario Information (SCENARIO.dbf)|SCENARIO.dbf|All DBF Files (*.dbf)|*.dbf|All files (*.*)|*.*";
        if (pDlg.ShowDialog() != DialogResult.OK) return;

        string sFile = pDlg.FileName;

        string sError = "";
        var pTable = CyneTra.Core.Utl.DBFUtl.ReadDbf(sFile, ref sError);
        if (pTable == null)
        {
            CyneTra.Application.ServiceModule.ShowMsg(sError, CyneTra.Core.Common.MessageCategory.Error, null);
            return;
        }

        // All three columns are required; any one missing rejects the whole table.
        if (pTable.Columns == null || !pTable.Columns.Contains("ID") || !pTable.Columns.Contains("PARENT") || !pTable.Columns.Contains("DESCRIPT"))
        {
            CyneTra.Application.ServiceModule.ShowMsg("Invalid scenario information table.", CyneTra.Core.Common.MessageCategory.Error, null);
            return;
        }

        if (pTable.Rows == null || pTable.Rows.Count < 1)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Scenario information table is empty.", CyneTra.Core.Common.MessageCategory.Error, null);
            return;
        }

        int nRowCount = pTable.Rows.Count;
        for (int nRow = 0; nRow < nRowCount; nRow++)
        {
            DataRow pRow = pTable.Rows[nRow];

            string sID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow["ID"]);
            if (string.IsNullOrEmpty(sID)) continue;

            string sParent = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow["PARENT"]);
            // A non-base row with no parent could not be placed in the tree, so it is skipped.
            if ((sID.ToUpper() != "BASE") && string.IsNullOrEmpty(sParent)) continue;

            string sDescription = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow["DESCRIPT"]);

            // Base in any case is normalised to "Base" with no description; e.g. ID "base", PARENT
            // "" keeps the row as "Base".
            if (sID.ToUpper() == "BASE")
            {
                sID = "Base";
                sDescription = "";
            }
            // Normalised so that PopulateTree, which compares parents in upper case, attaches
            // these rows under the Base node.
            if (sParent.ToUpper() == "BASE") sParent = "Base";

            // Upsert by case-insensitive name: an existing scenario is overwritten in place,
            // otherwise a new one is appended to the shared list.
            var pScenInfo = m_pScenarios.FirstOrDefault(p => p.Name.ToUpper() == sID.ToUpper());
            if (pScenInfo == null)
            {
                pScenInfo = new CyneTra.Core.Info.ScenarioInfo();
                m_pScenarios.Add(pScenInfo);
            }

            pScenInfo.Name = sID;
            pScenInfo.Parenent = sParent;
            pScenInfo.Comment = sDescription;
        }

        PopulateTree();
    }
}
