/*
 * Copies model data from the active scenario into other scenarios the user checks in a tree,
 * either by merging chosen categories (Push) or by replacing whole element lists and settings
 * (Clone). InitAsync loads the stored ScenarioPushInfo into m_pDataInfo, builds the scenario tree
 * under Base, fills one field combo per element type and restores the saved choices. Each toolbar
 * button runs SaveData, which validates and then persists the dialog state, asks for confirmation
 * and calls UpdateScenarios. UpdateScenarios reads its options only from m_pDataInfo, opens each
 * checked target's water or sewer model, applies the changes type by type and saves the target
 * when a step applied. A grey node ForeColor is the shared marker of the active scenario for tree
 * building, checking, selecting, restoring and saving.
 */
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Utl;
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using ServiceModule = CyneTra.Application.ServiceModule;
using CyneTra.Application;
using CyneTra.Editor.SWMM;
using Junction = CyneTra.Core.Water.Junction;
using Pump = CyneTra.Core.Water.Pump;
using Pattern = CyneTra.Core.Water.Pattern;
using Curve = CyneTra.Core.Water.Curve;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Dialog that copies data from the active scenario into the scenarios checked in the tree. It
    /// works for either a water or a sewer model, depending on AssetRegInfo.IsWater().
    /// </summary>
    internal class frmPushChangeToScenarios : Form
    {
        /// <summary>
        /// Push settings loaded in InitAsync and written back in SaveData. The field is null until
        /// InitAsync succeeds, and the methods after it assume it is set.
        /// </summary>
        private ScenarioPushInfo m_pDataInfo = null;

        /// <summary>
        /// Only builds the controls. The tree, the field combos and the checkboxes keep their
        /// designer defaults until a caller awaits InitAsync and gets true.
        /// </summary>
        public frmPushChangeToScenarios()
        {
            // Creates the controls and wires BeforeCheck, BeforeSelect, the four toolbar clicks,
            // FormClosing and chkUpdateFields.CheckedChanged to the handlers in this class.
            InitializeComponent();
        }

        /// <summary>
        /// Checks each combo item whose name appears in the stored text and unchecks every other
        /// item. Null or empty text unchecks them all, and an empty combo is left alone.
        /// </summary>
        private void SetSelectedFields(DevExpress.XtraEditors.CheckedComboBoxEdit pCombo, string sFields)
        {
            // An empty combo is one that PopulateFields left without items, for example because
            // GetPropertyInfo returned nothing for that type. The stored text for that slot then
            // has nothing to check.
            if (pCombo.Properties.Items == null || pCombo.Properties.Items.Count < 1) return;

            // Every item gets an explicit state, so a check left by an earlier call or by the user
            // is cleared unless the stored text names that item.
            for (int i = 0; i < pCombo.Properties.Items.Count; i++)
            {
                // Items were added as plain property-name strings, so ToString gives back exactly
                // the name that GetFieldSet produces from stored text.
                string sItem = pCombo.Properties.Items[i].ToString();

                // The set is rebuilt from the text for each item. Matching uses the default
                // HashSet comparer, so it is exact and case-sensitive after trimming. Example:
                // stored "Elevation, Demand" checks the items Elevation and Demand and unchecks
                // all others, while a stored "elevation" would check nothing.
                if (!string.IsNullOrEmpty(sFields) && GetFieldSet(sFields).Contains(sItem))
                    pCombo.Properties.Items[i].CheckState = CheckState.Checked;
                else
                    pCombo.Properties.Items[i].CheckState = CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Fills one combo with the property names a user may copy for an element type. The combo
        /// is cleared first, so a second call never duplicates items, and a null or empty array
        /// leaves it empty.
        /// </summary>
        private void PopulateFields(DevExpress.XtraEditors.CheckedComboBoxEdit cmbField, PropertyInfo[] pPropInfos)
        {
            cmbField.Properties.Items.Clear();

            if (pPropInfos == null || pPropInfos.Length < 1) return;

            // Items keep the order of the supplied PropertyInfo array, minus the properties
            // filtered out below.
            foreach (PropertyInfo pPropInfo in pPropInfos)
            {
                // Properties hidden from the property grid are never offered.
                if (pPropInfo.IsFieldBrowsable() == false)
                {
                    continue;
                }

                // ignore readonly fields for now
                if (pPropInfo.IsFieldReadonly() == true)
                {
                    continue;
                }

                // UID and AssetID are the keys records are matched on. X, Y, FromNodeId, ToNodeId
                // and Points are carried by "Update geometry" instead. The remaining names in this
                // list are never offered for copying.
                if (pPropInfo.Name == "UID" || pPropInfo.Name == "AssetID" || pPropInfo.Name == "FromNodeId" || pPropInfo.Name == "ToNodeId"
                    || pPropInfo.Name == "X" || pPropInfo.Name == "Y" || pPropInfo.Name == "Idle" || pPropInfo.Name == "NetworkIndex" || pPropInfo.Name == "Output"
                    || pPropInfo.Name == "Summary" || pPropInfo.Name == "Points" || pPropInfo.Name == "TimeStep" || pPropInfo.Name == "FlowUnit"
                    || pPropInfo.Name == "MsxOutput")
                {
                    continue;
                }

                // Only the bare property name becomes an item. That is the form SetSelectedFields
                // compares against, and the form that reaches ExtensionMethod.UpdateFields inside
                // the field set during a push.
                cmbField.Properties.Items.Add(pPropInfo.Name);
            }
        }

        /// <summary>
        /// Loads settings and fills the dialog. It returns false when the registration info or the
        /// stored push settings are missing. The order matters: the tree and the field combos must
        /// exist before ReadDataAsync can check items in them.
        /// </summary>
        public async Task<bool> InitAsync()
        {
            // The registration info decides water versus sewer for every later step. Without it
            // nothing is loaded or filled, and the caller gets false.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // Loaded before the tree and combos are filled. A null result returns false with every
            // control still in its designer state.
            m_pDataInfo = AssetService.GetInstance().GetScenarioPushInfo();
            if (m_pDataInfo == null) return false;

            // PopulateTree does not use m_pDataInfo. It reads only the scenario list and the
            // active scenario name, so an empty tree still lets InitAsync go on and return true.
            PopulateTree();

            // Water uses alternative types Junction to Pipe and sewer uses Junction to
            // Subcatchment. The same range is rebuilt in ReadDataAsync and SaveData, and all three
            // must agree.
            int nFromType = (int)WaterAlternativeType.Junction;
            int nToType = (int)WaterAlternativeType.Pipe;

            // IsWater is asked again in this loop, in ReadDataAsync, in SaveData and in
            // UpdateScenarios. The slot mapping stays consistent only while it gives the same
            // answer each time.
            if (pRegInfo.IsWater() == false)
            {
                // With the sewer range the loop below covers ten types, so all ten label and combo
                // pairs end up visible.
                nFromType = (int)SewerAlternativeType.Junction;
                nToType = (int)SewerAlternativeType.Subcatchment;

                // The designer labels carry the water names, and only a sewer model relabels them.
                lblField0.Text = "Junction:";
                lblField1.Text = "Outfall:";
                lblField2.Text = "Divider:";
                lblField3.Text = "Storage:";
                lblField4.Text = "Pump:";
                lblField5.Text = "Orifice:";
                lblField6.Text = "Weir:";
                lblField7.Text = "Outlet:";
                lblField8.Text = "Conduit:";
                // After relabelling, label N names the type whose properties fill cmbFieldN and
                // whose checked names are stored in SelectedFields slot N.
                lblField9.Text = "Subcatchment:";
            }

            // The switch assumes the type values in this range are 0 to 9 in the same order as
            // cmbField0 to cmbField9. Combos outside the range keep their designer visibility, so
            // for water 6 to 9 stay hidden.
            for (int i = nFromType; i <= nToType; i++)
            {
                // The same number means different types in the two models. For example, i = 3 asks
                // for Pump properties in a water model and for Storage properties in a sewer
                // model, and in both cases they go to cmbField3.
                PropertyInfo[] pProInfos = ModelWrapper.GetPropertyInfo(pRegInfo.IsWater(), i);

                // A type value outside 0 to 9 matches no case and is passed over, so its
                // properties are never offered.
                switch (i)
                {
                    case 0:
                        lblField0.Visible = true;
                        cmbField0.Visible = true;
                        PopulateFields(cmbField0, pProInfos);
                        break;
                    case 1:
                        lblField1.Visible = true;
                        cmbField1.Visible = true;
                        PopulateFields(cmbField1, pProInfos);
                        break;
                    case 2:
                        lblField2.Visible = true;
                        cmbField2.Visible = true;
                        PopulateFields(cmbField2, pProInfos);
                        break;
                    case 3:
                        lblField3.Visible = true;
                        cmbField3.Visible = true;
                        PopulateFields(cmbField3, pProInfos);
                        break;
                    case 4:
                        lblField4.Visible = true;
                        cmbField4.Visible = true;
                        PopulateFields(cmbField4, pProInfos);
                        break;
                    case 5:
                        lblField5.Visible = true;
                        cmbField5.Visible = true;
                        PopulateFields(cmbField5, pProInfos);
                        break;
                    // Cases 6 to 9 are reached only for a sewer model, whose range runs on to
                    // Subcatchment.
                    case 6:
                        lblField6.Visible = true;
                        cmbField6.Visible = true;
                        PopulateFields(cmbField6, pProInfos);
                        break;
                    case 7:
                        lblField7.Visible = true;
                        cmbField7.Visible = true;
                        PopulateFields(cmbField7, pProInfos);
                        break;
                    case 8:
                        lblField8.Visible = true;
                        cmbField8.Visible = true;
                        PopulateFields(cmbField8, pProInfos);
                        break;
                    case 9:
                        lblField9.Visible = true;
                        cmbField9.Visible = true;
                        PopulateFields(cmbField9, pProInfos);
                        break;
                }
            }

            // InitAsync's result is that of ReadDataAsync. It is false only if the registration
            // info has become null since the first check, and otherwise true after the selection
            // count has been awaited.
            return await ReadDataAsync();
        }

        /// <summary>
        /// Builds the target tree under a fixed Base root. When no scenarios come back, it returns
        /// before adding Base, leaving the tree empty, and ValidateInput then returns false without
        /// any message.
        /// </summary>
        private void PopulateTree()
        {
            // The flat list is fetched once and handed to every level of AddBranchNodes, which
            // searches it for each node's children.
            List<ScenarioInfo> pList = AssetService.GetInstance().GetScenarioInfos();
            // With no scenarios the method returns before Clear, so the tree keeps whatever nodes
            // it had. On a new dialog that is none.
            if (pList == null || pList.Count < 1) return;

            // Read once and passed down the recursion, so every level compares against the same
            // name.
            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            // Clearing makes a repeated call rebuild the tree instead of adding a second Base
            // root.
            treeScenario.Nodes.Clear();
            // A node's Checked state is the only record of the targets the user chose. SaveData
            // and UpdateScenarios both read the check boxes directly.
            treeScenario.CheckBoxes = true;

            // Base is created here by name and is not taken from the fetched list. Its children
            // are found by their parent name instead.
            TreeNode baseNode = new TreeNode() { Name = "Base", Text = "Base" };

            // Base counts as current when there is no active scenario name or the name is "BASE"
            // in any case.
            if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
            {
                baseNode.ForeColor = System.Drawing.SystemColors.GrayText;
                baseNode.Checked = false;
                // Only the Text changes. The Name stays "Base", so stored scenario names still
                // match.
                baseNode.Text = "Base (Current)";
            }

            // Base is the single root whenever the tree is not empty, which is why every walk in
            // this class starts at Nodes[0].
            treeScenario.Nodes.Add(baseNode);

            // Scenarios whose parent is BASE, compared case-insensitively, form the top level. A
            // scenario whose parent chain never reaches BASE is never shown and can never be a
            // target.
            List<ScenarioInfo> pTopList = pList.Where(p => p.Parenent.ToUpper() == "BASE").ToList();
            // If no scenario hangs off Base, the tree shows Base alone and ExpandAll is not
            // needed.
            if (pTopList.Count < 1) return;

            // Example: scenarios A with parent BASE, A1 with parent a and B with parent Base give
            // the tree Base → A → A1 and Base → B, because parent names are compared in upper
            // case.
            AddBranchNodes(pList, pTopList, baseNode, sActiveScenario);

            // Runs once after the whole tree is built, so every level starts expanded.
            treeScenario.ExpandAll();
        }

        /// <summary>
        /// Adds the scenarios in pList under pParentNode and recurses into each one's children.
        /// Names are compared case-insensitively. A scenario with an empty name is skipped together
        /// with everything below it.
        /// </summary>
        private void AddBranchNodes(List<ScenarioInfo> pAllScenarios, List<ScenarioInfo> pList, TreeNode pParentNode, string sActiveScenario)
        {
            // Siblings appear in the order the service returned them, since the list is filtered
            // and not sorted.
            foreach (ScenarioInfo pScenario in pList)
            {
                string sName = pScenario.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                // Name and Text start equal. Only the current scenario's Text changes later, so
                // Name is the key the rest of the dialog relies on.
                TreeNode newNode = new TreeNode() { Name = sName, Text = sName };

                // The grey ForeColor is the only marker of the current scenario. BeforeCheck,
                // BeforeSelect, ReadDataAsync and SaveData all test for it.
                if (!string.IsNullOrEmpty(sActiveScenario) && sName.ToUpper() == sActiveScenario.ToUpper())
                {
                    // This node is not unchecked explicitly as Base is. It starts unchecked, and
                    // treeScenario_BeforeCheck keeps it unchecked because of this colour.
                    newNode.ForeColor = System.Drawing.SystemColors.GrayText;
                    newNode.Text = sName + " (Current)";
                }

                // The node joins the tree before its children are searched, so the recursion
                // attaches them to a node that is already in place.
                pParentNode.Nodes.Add(newNode);

                // The whole list is scanned for each node added. With 50 scenarios that is 2,500
                // parent comparisons. Both sides are upper-cased, so a parent written "alt" finds
                // the scenario "Alt".
                List<ScenarioInfo> pList2 = pAllScenarios.Where(p => p.Parenent.ToUpper() == sName.ToUpper()).ToList();
                if (pList2 == null || pList2.Count < 1) continue;

                // Recurses with the children as the new list and the node just added as their
                // parent.
                AddBranchNodes(pAllScenarios, pList2, newNode, sActiveScenario);
            }
        }

        /// <summary>
        /// Returns the root and all its descendants in pre-order, root first.
        /// </summary>
        private List<TreeNode> GetAllNodes(TreeNode root)
        {
            // A fresh list per call. The recursive results are appended to it, so the caller
            // receives one flat list.
            List<TreeNode> nodes = new List<TreeNode>();
            nodes.Add(root);
            foreach (TreeNode item in root.Nodes)
            {
                // Each child's whole subtree is appended before the next sibling. For Base → A →
                // A1 and Base → B the list is Base, A, A1, B.
                nodes.AddRange(GetAllNodes(item));
            }
            return nodes;
        }

        /// <summary>
        /// Restores the last stored settings into the controls. It needs the tree and the field
        /// combos filled first, which InitAsync ensures by calling this last.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            // Read again here because this method needs IsWater to choose the slot range.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // A null or empty stored list leaves every node unchecked, which is how first use of
            // the dialog starts.
            if (m_pDataInfo.Scenarios != null && m_pDataInfo.Scenarios.Count > 0)
            {
                if (treeScenario.Nodes.Count >0)
                {
                    // The local pre-order walk covers Base and every scenario below it.
                    List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                    foreach (TreeNode item in pNodeList)
                    {
                        // Nodes that are already checked and grey nodes are both skipped. The
                        // active scenario is therefore never pre-checked, even when the stored
                        // list names it.
                        if (item.Checked) continue;
                        if (item.ForeColor == System.Drawing.SystemColors.GrayText) continue;

                        string sItem = item.Name;
                        if (string.IsNullOrEmpty(sItem)) continue;

                        // Stored names are matched against node Name, the plain scenario name, not
                        // against the displayed Text.
                        if (m_pDataInfo.Scenarios.Contains(sItem))
                            item.Checked = true;
                    }
                }
            }

            // The four category flags are restored as stored, with no check that any is set.
            // ValidateInput enforces that rule only when Push is pressed.
            chkAppendNew.Checked = m_pDataInfo.AppendNew;
            chkUpdateGeometry.Checked = m_pDataInfo.UpdateGeometry;
            chkUpdateNonAsset.Checked = m_pDataInfo.UpdateNonAsset;
            chkUpdateFields.Checked = m_pDataInfo.UpdateFields;
            // This is called directly because CheckedChanged fires only when the value actually
            // changes. A stored false on an unchecked box would otherwise leave groupFields in its
            // designer state.
            chkUpdateFields_CheckedChanged(null, null);

            // The same water and sewer ranges as in InitAsync, so exactly the combos that were
            // filled are restored.
            int nFromType = (int)WaterAlternativeType.Junction;
            int nToType = (int)WaterAlternativeType.Pipe;

            if (pRegInfo.IsWater() == false)
            {
                nFromType = (int)SewerAlternativeType.Junction;
                nToType = (int)SewerAlternativeType.Subcatchment;
            }

            // Slots are read with the same fixed index-to-combo mapping that SaveData writes.
            for (int i = nFromType; i <= nToType; i++)
            {
                // Slot i is read from SelectedFields[i]. The stored array therefore needs at least
                // nToType + 1 entries, which is ten for a sewer model.
                switch (i)
                {
                    case 0:
                        // For water, slots 6 to 9 are never read, so the hidden combos stay empty
                        // whatever those slots hold.
                        SetSelectedFields(cmbField0, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 1:
                        SetSelectedFields(cmbField1, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 2:
                        SetSelectedFields(cmbField2, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 3:
                        SetSelectedFields(cmbField3, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 4:
                        SetSelectedFields(cmbField4, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 5:
                        SetSelectedFields(cmbField5, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 6:
                        SetSelectedFields(cmbField6, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 7:
                        SetSelectedFields(cmbField7, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 8:
                        SetSelectedFields(cmbField8, m_pDataInfo.SelectedFields[i]);
                        break;
                    case 9:
                        SetSelectedFields(cmbField9, m_pDataInfo.SelectedFields[i]);
                        break;
                }
            }

            // The stored flag is restored before the selection is counted, so a saved true can
            // show checked while the box is disabled. SaveData ignores it in that case.
            chkSelection.Checked = m_pDataInfo.ApplySelection;

            // AssetIDType.ALL counts selected features of every asset type together. This is the
            // only awaited call in the method, so ReadDataAsync completes only once the map
            // answers.
            long nSelCount = await AssetModule.GetSelectionCount(AssetIDType.ALL);
            // With nothing selected on the map, "apply to selection only" cannot be turned on.
            chkSelection.Enabled = nSelCount > 0;

            return true;
        }

        /// <summary>
        /// Validates the input, then copies the dialog state into m_pDataInfo and persists it. Both
        /// buttons call this before asking for confirmation, so the choices are stored even when
        /// the user then answers No.
        /// </summary>
        private bool SaveData(bool bClone)
        {
            // Validation runs before anything is written. A rejected click leaves m_pDataInfo and
            // the stored settings as they were.
            if (ValidateInput(bClone) == false) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // A new list replaces the stored one. Targets unchecked since the last save are
            // dropped rather than kept.
            m_pDataInfo.Scenarios = new List<string>();
            if (treeScenario.Nodes.Count > 0)
            {
                List<TreeNode> pNodeList = GetAllNodes(treeScenario.Nodes[0]);
                foreach (TreeNode item in pNodeList)
                {
                    // Grey nodes mark the active scenario, so the current scenario is never stored
                    // as a target.
                    if (item.ForeColor == System.Drawing.SystemColors.GrayText) continue;

                    if (!item.Checked) continue;

                    // The node Name is stored rather than its Text. The Text of the current node
                    // carries a " (Current)" suffix, while the Name holds the plain scenario name
                    // that UpdateScenarios passes to GetScenarioInfo.
                    string sItem = item.Name;
                    if (string.IsNullOrEmpty(sItem)) continue;

                    // Example: with Base current and A and A1 checked, Scenarios becomes [A, A1]
                    // in tree order, and on the next open ReadDataAsync checks those two nodes
                    // again.
                    m_pDataInfo.Scenarios.Add(sItem);
                }
            }

            // The flags are stored even for Clone, whose run never reads them, so the next dialog
            // restores the last choices made on screen.
            m_pDataInfo.AppendNew = chkAppendNew.Checked;
            m_pDataInfo.UpdateGeometry = chkUpdateGeometry.Checked;
            m_pDataInfo.UpdateNonAsset = chkUpdateNonAsset.Checked;
            m_pDataInfo.UpdateFields = chkUpdateFields.Checked;

            int nFromType = (int)WaterAlternativeType.Junction;
            int nToType = (int)WaterAlternativeType.Pipe;

            if (pRegInfo.IsWater() == false)
            {
                nFromType = (int)SewerAlternativeType.Junction;
                nToType = (int)SewerAlternativeType.Subcatchment;
            }

            // Only the slots inside the model's type range are written. A water model leaves slots
            // 6 to 9 holding whatever they held before.
            for (int i = nFromType; i <= nToType; i++)
            {
                switch (i)
                {
                    case 0:
                        // The combo text lists the checked item names separated by commas.
                        // GetFieldSet splits this text back into names.
                        m_pDataInfo.SelectedFields[i] = cmbField0.Text;
                        break;
                    case 1:
                        // Slot 1 takes cmbField1, which is the Tank combo for water and the
                        // Outfall combo for sewer. The other cases follow the same index rule.
                        m_pDataInfo.SelectedFields[i] = cmbField1.Text;
                        break;
                    case 2:
                        m_pDataInfo.SelectedFields[i] = cmbField2.Text;
                        break;
                    case 3:
                        m_pDataInfo.SelectedFields[i] = cmbField3.Text;
                        break;
                    case 4:
                        m_pDataInfo.SelectedFields[i] = cmbField4.Text;
                        break;
                    case 5:
                        m_pDataInfo.SelectedFields[i] = cmbField5.Text;
                        break;
                    case 6:
                        m_pDataInfo.SelectedFields[i] = cmbField6.Text;
                        break;
                    case 7:
                        m_pDataInfo.SelectedFields[i] = cmbField7.Text;
                        break;
                    case 8:
                        m_pDataInfo.SelectedFields[i] = cmbField8.Text;
                        break;
                    case 9:
                        m_pDataInfo.SelectedFields[i] = cmbField9.Text;
                        break;
                }
            }

            // Stored as true only when the checkbox was enabled. ReadDataAsync disables it when
            // the map selection is empty, so a stale true flag can't restrict a run to nothing.
            m_pDataInfo.ApplySelection = chkSelection.Checked && chkSelection.Enabled;

            // Settings are written before UpdateScenarios reads them from m_pDataInfo.
            AssetService.GetInstance().SaveScenarioPushInfoToDB(m_pDataInfo);

            // The stored settings are already persisted when true comes back. The caller only asks
            // for confirmation and runs the update.
            return true;
        }

        /// <summary>
        /// Attached to FormClosing in InitializeComponent and has an empty body. Closing the window
        /// therefore neither saves nor clears anything, and the settings last persisted by SaveData
        /// stay in place.
        /// </summary>
        private void frmRuleControl_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// True when any node is checked. Grey nodes count here, but treeScenario_BeforeCheck keeps
        /// them from ever being checked.
        /// </summary>
        private bool HasScenarioSelected()
        {
            // An empty tree can't have a checked node. The test also keeps Nodes[0] from being
            // read on an empty collection.
            if (treeScenario.Nodes.Count < 1) return false;

            // Starts from Base, the single root, so the walk covers every scenario node.
            List<TreeNode> nodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);

            foreach (TreeNode item in nodeList)
            {
                // Returns at the first checked node found, so the rest of the list is not
                // examined.
                if (item.Checked) return true;
            }

            return false;
        }

        /// <summary>
        /// An empty tree fails without a message. Clone copies every type, so it needs no data
        /// category, while Push needs at least one.
        /// </summary>
        private bool ValidateInput(bool bClone)
        {
            if (treeScenario.Nodes.Count < 1) return false;

            // A tree whose only node is a grey Base always ends here, since that node can never be
            // checked.
            if (!HasScenarioSelected())
            {
                ServiceModule.ShowMsg("No scenarios have been selected.", MessageCategory.Warning);
                return false;
            }

            if (!bClone)
            {
                // Push needs at least one of the four flags. For example, "Update fields" alone
                // with no field names checked passes this test, but UpdateScenarios then finds no
                // step to apply and reports that nothing needs updating.
                if (chkAppendNew.Checked == false && chkUpdateGeometry.Checked == false && chkUpdateFields.Checked == false && chkUpdateNonAsset.Checked == false)
                {
                    ServiceModule.ShowMsg("Please select a data category to update.", MessageCategory.Warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The settings are saved and validated before the confirmation, and the update starts only
        /// on Yes.
        /// </summary>
        private async void btnPush_Click(object sender, EventArgs e)
        {
            // SaveData(false) applies the Push rule that at least one data category must be
            // chosen.
            if (!SaveData(false)) return;

            // Push and Clone use the same wording. Only the mode passed to UpdateScenarios
            // differs.
            DialogResult pResult = MessageBox.Show("This action will update all selected scenarios. Do you want to continue?", "Scenario", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes) return;

            // UpdateScenarios returns void, so it can't be awaited. The handler ends at the first
            // await that does not complete at once, and the rest of the run continues on the UI
            // thread.
            UpdateScenarios(false);
        }

        /// <summary>
        /// Turns stored combo text into a set of field names. For example, "Elevation, Demand"
        /// gives {"Elevation", "Demand"}. Null or empty text gives an empty set, and a repeated
        /// name collapses into one entry.
        /// </summary>
        private HashSet<string> GetFieldSet(string sFields)
        {
            // A new set on every call, so callers can hold it without it changing under them.
            HashSet<string> pSet = new HashSet<string>();
            if (string.IsNullOrEmpty(sFields)) return pSet;

            // The string-separator overload is used. Example: "A,,B" splits into "A", "" and "B",
            // and the loop drops the empty middle piece.
            string[] strFields = sFields.Split(",");

            foreach (string item in strFields)
            {
                if (string.IsNullOrEmpty(item)) continue;

                // Trim removes the space after each comma. In "Elevation, Demand" the second piece
                // " Demand" becomes "Demand" and matches the property name.
                pSet.Add(item.Trim());
            }

            return pSet;
        }

        /// <summary>
        /// Runs the push or clone for every checked node in the scenario tree, in tree order with
        /// the root first. Options come from m_pDataInfo, not from the checkboxes, so SaveData must
        /// run before this. Each target model is opened, changed in memory and saved only when
        /// bHasPush was set. A return part-way stops the remaining targets, while targets earlier
        /// in the tree are already saved.
        /// </summary>
        public async void UpdateScenarios(bool bClone)
        {
            // The model kind is read once and decides the branch for every target in this run.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The active scenario's record is the source side of every IdenticalTwinSet comparison
            // below. Without it no target can be compared, so the run stops before any target is
            // opened.
            ScenarioInfo pCurScenario = AssetService.GetInstance().GetActiveScenarioInfo();
            if (pCurScenario == null)
            {
                ServiceModule.ShowMsg("Could not get current scenario information.", MessageCategory.Warning);
                return;
            }

            // Only the variable that matches IsWater gets a model. The other stays null and is
            // never touched in that branch.
            WaterModelInfo pCurWaterInfo = null;
            SWMMModelInfo pCurSewerInfo = null;

            if (pRegInfo.IsWater())
            {
                // The source model comes from ModelService, while each target is opened through
                // AssetService further down.
                pCurWaterInfo = ModelService.GetInstance().ModelInfo;
                if (pCurWaterInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data of the current scenario is empty.", MessageCategory.Warning);
                    return;
                }
            }
            else
            {
                pCurSewerInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pCurSewerInfo == null)
                {
                    ServiceModule.ShowMsg("Digital twin data of the current scenario is empty.", MessageCategory.Warning);
                    return;
                }
            }

            // The tree has at least one node here because both buttons call SaveData first, and
            // ValidateInput rejects an empty tree. Grey "current" nodes are not filtered out here.
            // They can never be checked, because treeScenario_BeforeCheck cancels the check.
            List<TreeNode> pNodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);
            foreach (TreeNode item in pNodeList)
            {
                // Targets come from the tree's current check states, not from
                // m_pDataInfo.Scenarios, although SaveData has just filled that list from the same
                // nodes.
                if (!item.Checked) continue;

                string sName = item.Name;
                if (string.IsNullOrEmpty(sName)) continue;

                // The scenario record supplies the target's twin sets for the IdenticalTwinSet
                // tests and is passed to SaveScenarioData at the end.
                ScenarioInfo pScenario = AssetService.GetInstance().GetScenarioInfo(sName);
                if (pScenario == null)
                {
                    ServiceModule.ShowMsg("Could not get scenario information of " + sName + ".", MessageCategory.Warning);
                    return;
                }

                // bHasPush is reset for each target, so a change made to one target never causes
                // the next one to be saved.
                bool bHasPush = false;
                // Declared once per target and cleared at the start of each element type inside
                // the loops.
                HashSet<string> assetIdSet = null;
                if (pRegInfo.IsWater())
                {
                    // Each target is opened as its own model object. The changes below are made to
                    // it in memory and reach storage only through SaveScenarioData.
                    WaterModelInfo pWaterInfo = AssetService.GetInstance().OpenModelInfo(sName);
                    if (pWaterInfo == null)
                    {
                        ServiceModule.ShowMsg("Could not open scenario " + sName + ".", MessageCategory.Warning);
                        return;
                    }

                    // The loop steps through each enum value from Junction to Pipe. A value with
                    // no case in the switch is passed over without effect.
                    for (WaterAlternativeType enumType = WaterAlternativeType.Junction; enumType <= WaterAlternativeType.Pipe; enumType++)
                    {
                        // Reset for each element type, so one type's selection set never filters
                        // the records of the next type.
                        assetIdSet = null;

                        switch (enumType)
                        {
                            case WaterAlternativeType.Junction:
                                // Junctions are skipped only when both the element twin set and
                                // the demand twin set match. Every other type checks only
                                // IdenticalTwinSet.
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario) && ScenarioUtl.IdenticalDemandTwinSet(pCurScenario, pScenario))
                                    break;

                                // Clone replaces the whole list with the active model's list
                                // object. Afterwards both models refer to the same List instance
                                // in memory, not to a copy.
                                if (bClone)
                                {
                                    pWaterInfo.Junctions = pCurWaterInfo.Junctions;
                                    bHasPush = true;
                                }
                                else if (pCurWaterInfo.Junctions != null)
                                {
                                    // The selection set is fetched again for each type. If the
                                    // call returns null, the filter further down is not applied,
                                    // and every record of this type is processed.
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    // The changes below are made to the objects this lookup
                                    // returns, and only pWaterInfo is saved, so the lookup must
                                    // hand back the target's own records keyed by AssetId.
                                    Dictionary<string, Junction> changedFieldDict = pWaterInfo.GetJunctionDictionary();
                                    // SelectedFields uses fixed slots. For water, 0 is Junction, 1
                                    // Tank, 2 Reservoir, 3 Pump, 4 Valve and 5 Pipe. SaveData
                                    // stores cmbFieldN text in slot N, so these indexes and the
                                    // combos must stay in step.
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[0]);

                                    // Source records are walked in list order, and each is matched
                                    // to a target record by AssetId.
                                    foreach (Junction pRecord in pCurWaterInfo.Junctions)
                                    {
                                        // A record without an AssetId can't be matched to a target
                                        // record, so it is neither appended nor updated.
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        // Example: with the map selection {J1, J2}, the source
                                        // junctions J1 and J3 leave only J1 to be appended or
                                        // updated. J3 is skipped even when it is missing from the
                                        // target.
                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        // A record missing from the target is appended only when
                                        // AppendNew is set. Either way it goes no further, so
                                        // geometry and field updates reach only records the target
                                        // already had. The appended object is the same instance
                                        // that sits in the active model.
                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pWaterInfo.Junctions == null)
                                                    pWaterInfo.Junctions = new List<Junction>();

                                                pWaterInfo.Junctions.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        // For nodes, geometry means X and Y only.
                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            // Only X and Y of the matching target junction change.
                                            // Its other properties keep their values unless they
                                            // are among the field names copied in the next step.
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        // Update fields needs at least one checked field name.
                                        // With an empty set this step does nothing and does not
                                        // set bHasPush.
                                        if (m_pDataInfo.UpdateFields && changedFieldSet!= null && changedFieldSet.Count > 0)
                                        {
                                            // The active scenario's record is passed first and the
                                            // matching target record second, together with the
                                            // checked field names.
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                // Moves on to Tank. bHasPush is not reset between types, so a
                                // change to any one type marks the whole target for saving.
                                break;
                            // Tanks use slot 1 and node geometry. Unlike junctions, they are
                            // skipped on the element twin set alone.
                            case WaterAlternativeType.Tank:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pWaterInfo.Tanks = pCurWaterInfo.Tanks;
                                    bHasPush = true;
                                }
                                else if (pCurWaterInfo.Tanks != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    // The same lookup rule as for junctions applies. The Tank
                                    // objects it returns are changed in place.
                                    Dictionary<string, Tank> changedFieldDict = pWaterInfo.GetTankDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[1]);

                                    foreach (Tank pRecord in pCurWaterInfo.Tanks)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        // Example: the source has tanks T1 and T2 and the target
                                        // only T1. With AppendNew, T2 is added. Without it, only
                                        // T1 takes part in the geometry and field steps.
                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pWaterInfo.Tanks == null)
                                                    pWaterInfo.Tanks = new List<Tank>();

                                                pWaterInfo.Tanks.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Reservoirs follow the node pattern: the names come from slot 2
                            // (cmbField2, labelled Reservoir:), and geometry is X and Y.
                            case WaterAlternativeType.Reservoir:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pWaterInfo.Reservoirs = pCurWaterInfo.Reservoirs;
                                    bHasPush = true;
                                }
                                else if (pCurWaterInfo.Reservoirs != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    // Changes through this lookup land on the target's reservoirs
                                    // in place, as for the other types.
                                    Dictionary<string, Reservoir> changedFieldDict = pWaterInfo.GetReservoirDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[2]);

                                    foreach (Reservoir pRecord in pCurWaterInfo.Reservoirs)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pWaterInfo.Reservoirs == null)
                                                    pWaterInfo.Reservoirs = new List<Reservoir>();

                                                pWaterInfo.Reservoirs.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Pumps are the first link type in this loop. Geometry copies end node
                            // IDs and the vertex list instead of coordinates, and the field names
                            // come from slot 3.
                            case WaterAlternativeType.Pump:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pWaterInfo.Pumps = pCurWaterInfo.Pumps;
                                    bHasPush = true;
                                }
                                else if (pCurWaterInfo.Pumps != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, Pump> changedFieldDict = pWaterInfo.GetPumpDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[3]);

                                    foreach (Pump pRecord in pCurWaterInfo.Pumps)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pWaterInfo.Pumps == null)
                                                    pWaterInfo.Pumps = new List<Pump>();

                                                pWaterInfo.Pumps.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        // For links, geometry also carries FromNodeId and
                                        // ToNodeId, so updating geometry can reconnect the link to
                                        // different nodes in the target. Points is assigned as the
                                        // same object, not copied.
                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Valves are links as well. Their field names come from slot 4, the
                            // combo labelled Valve:.
                            case WaterAlternativeType.Valve:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pWaterInfo.Valves = pCurWaterInfo.Valves;
                                    bHasPush = true;
                                }
                                else if (pCurWaterInfo.Valves != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, Valve> changedFieldDict = pWaterInfo.GetValveDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[4]);

                                    foreach (Valve pRecord in pCurWaterInfo.Valves)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pWaterInfo.Valves == null)
                                                    pWaterInfo.Valves = new List<Valve>();

                                                pWaterInfo.Valves.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Pipe is the last network type for water and uses slot 5. After it
                            // the loop ends and the non-network types are handled.
                            case WaterAlternativeType.Pipe:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pWaterInfo.Pipes = pCurWaterInfo.Pipes;
                                    bHasPush = true;
                                }
                                else if (pCurWaterInfo.Pipes != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, Pipe> changedFieldDict = pWaterInfo.GetPipeDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[5]);

                                    foreach (Pipe pRecord in pCurWaterInfo.Pipes)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pWaterInfo.Pipes == null)
                                                    pWaterInfo.Pipes = new List<Pipe>();

                                                pWaterInfo.Pipes.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        // Pipes take the same three link geometry members as pumps
                                        // and valves.
                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // The clone path walks the non-network types from Pattern to Demand, which
                    // relies on those enum values being contiguous. Every type whose twin sets
                    // differ is replaced wholesale by the active model's objects.
                    if (bClone)
                    {
                        for (WaterAlternativeType enumType = WaterAlternativeType.Pattern; enumType <= WaterAlternativeType.Demand; enumType++)
                        {
                            // Each type is compared on its own. A target that matches the active
                            // scenario in curves but not in patterns receives only the patterns.
                            if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                continue;

                            switch (enumType)
                            {
                                case WaterAlternativeType.Pattern:
                                    // Unlike the push path further down, the clone path clones no
                                    // values here. The whole list object is assigned.
                                    pWaterInfo.Patterns = pCurWaterInfo.Patterns;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Curve:
                                    pWaterInfo.Curves = pCurWaterInfo.Curves;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Control:
                                    pWaterInfo.Controls = pCurWaterInfo.Controls;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Rule:
                                    pWaterInfo.RuleBasedControls = pCurWaterInfo.RuleBasedControls;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Run:
                                    // Run covers all four option blocks at once: hydraulic,
                                    // quality, time and energy.
                                    pWaterInfo.OptionHydraulic = pCurWaterInfo.OptionHydraulic;
                                    pWaterInfo.OptionQuality = pCurWaterInfo.OptionQuality;
                                    pWaterInfo.OptionTime = pCurWaterInfo.OptionTime;
                                    pWaterInfo.OptionEnergy = pCurWaterInfo.OptionEnergy;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Demand:
                                    // In this code demand data is carried by the junction list, so
                                    // the Demand type is cloned by assigning Junctions again. When
                                    // the Junction case has already assigned it, the list is the
                                    // same object and nothing further changes.
                                    pWaterInfo.Junctions = pCurWaterInfo.Junctions;
                                    bHasPush = true;
                                    break;
                            }
                        }
                    }
                    else if (m_pDataInfo.UpdateNonAsset)
                    {
                        // The push path visits the same range but merges patterns and curves by ID
                        // and leaves demands alone.
                        for (WaterAlternativeType enumType = WaterAlternativeType.Pattern; enumType <= WaterAlternativeType.Demand; enumType++)
                        {
                            if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                continue;

                            switch (enumType)
                            {
                                case WaterAlternativeType.Pattern:
                                    // A missing or empty source list leaves the target's patterns
                                    // untouched and does not set bHasPush.
                                    if (pCurWaterInfo.Patterns != null && pCurWaterInfo.Patterns.Count > 0)
                                    {
                                        if (pWaterInfo.Patterns == null)
                                            pWaterInfo.Patterns = new List<Pattern>();

                                        // Target patterns are matched by ID and updated in place.
                                        // Patterns that exist only in the target are left as they
                                        // are, and nothing is ever removed.
                                        Dictionary<string, object> pPatterns = pWaterInfo.GetPatternDictionary();

                                        foreach (Pattern pRecord in pCurWaterInfo.Patterns)
                                        {
                                            // Patterns are keyed by ID here, not by AssetId as the
                                            // network records above are.
                                            if (string.IsNullOrEmpty(pRecord.ID)) continue;

                                            Pattern pNew = null;
                                            if (pPatterns.ContainsKey(pRecord.ID))
                                            {
                                                // The lookup holds values typed as object, so a
                                                // matched entry is cast to Pattern before its
                                                // members are overwritten.
                                                pNew = (Pattern)pPatterns[pRecord.ID];
                                            }

                                            if (pNew == null)
                                            {
                                                pNew = new Pattern() { ID = pRecord.ID };
                                                pWaterInfo.Patterns.Add(pNew);
                                            }

                                            // Description, Tag, Type and Values are the only
                                            // pattern members copied. Any other member of an
                                            // existing target pattern keeps its value.
                                            pNew.Description = pRecord.Description;
                                            pNew.Tag = pRecord.Tag;
                                            pNew.Type = pRecord.Type;
                                            // The values array is cloned so the target pattern
                                            // doesn't share an array with the active model.
                                            pNew.Values = pRecord.Values == null ? null : (float[])pRecord.Values.Clone();
                                            bHasPush = true;
                                        }
                                    }
                                    break;
                                case WaterAlternativeType.Curve:
                                    if (pCurWaterInfo.Curves != null && pCurWaterInfo.Curves.Count > 0)
                                    {
                                        if (pWaterInfo.Curves == null)
                                            pWaterInfo.Curves = new List<Curve>();

                                        // Curves use the model's lookup keyed by ID, with the same
                                        // update-or-append rule as patterns.
                                        Dictionary<string, object> pCurves = pWaterInfo.GetCurveDictionary();

                                        foreach (Curve pRecord in pCurWaterInfo.Curves)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.ID)) continue;

                                            Curve pNew = null;
                                            if (pCurves.ContainsKey(pRecord.ID))
                                            {
                                                pNew = (Curve)pCurves[pRecord.ID];
                                            }

                                            if (pNew == null)
                                            {
                                                pNew = new Curve() { ID = pRecord.ID };
                                                pWaterInfo.Curves.Add(pNew);
                                            }

                                            // As with patterns, only these four members are copied
                                            // into a matched or new curve.
                                            pNew.Description = pRecord.Description;
                                            pNew.Tag = pRecord.Tag;
                                            pNew.Type = pRecord.Type;
                                            // Curve values are an array of arrays, and each row is
                                            // cloned on its own. For example, [[0,10],[5,8]]
                                            // yields two new row arrays, so editing a point in one
                                            // scenario leaves the other unchanged.
                                            pNew.Values = pRecord.Values == null ? null : pRecord.Values.Select(p => p == null ? null : (float[])p.Clone()).ToArray();
                                            bHasPush = true;
                                        }
                                    }
                                    break;
                                case WaterAlternativeType.Control:
                                    // Simple controls, rule-based controls and options are not
                                    // merged. The target takes the active model's objects as they
                                    // are.
                                    pWaterInfo.Controls = pCurWaterInfo.Controls;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Rule:
                                    // The rule-based control list is taken over as one object,
                                    // like the simple controls above.
                                    pWaterInfo.RuleBasedControls = pCurWaterInfo.RuleBasedControls;
                                    bHasPush = true;
                                    break;
                                case WaterAlternativeType.Run:
                                    // The same four option blocks as in the clone path are
                                    // assigned, so a push with UpdateNonAsset aligns all run
                                    // options with the active scenario.
                                    pWaterInfo.OptionHydraulic = pCurWaterInfo.OptionHydraulic;
                                    pWaterInfo.OptionQuality = pCurWaterInfo.OptionQuality;
                                    pWaterInfo.OptionTime = pCurWaterInfo.OptionTime;
                                    pWaterInfo.OptionEnergy = pCurWaterInfo.OptionEnergy;
                                    bHasPush = true;
                                    break;
                                // Demands are left untouched by a push. Only the clone path
                                // handles this type.
                                case WaterAlternativeType.Demand:
                                    break;
                            }
                        }
                    }

                    // bHasPush is set as soon as any step runs for a type, even if the values were
                    // already equal. A target is therefore saved whenever at least one step
                    // applied.
                    if (bHasPush)
                    {
                        // Called once per target after every type is done. The target's scenario
                        // record tells the service where to write the modified model.
                        AssetService.GetInstance().SaveScenarioData(pScenario, pWaterInfo);
                        // One message per target, so a run over three scenarios shows three
                        // notices in turn.
                        ServiceModule.ShowMsg("Scenario " + sName + " has been updated.", MessageCategory.Warning);
                    }
                    else
                    {
                        // Shown when every type was skipped as identical or no step applied. The
                        // opened model is then left without saving.
                        ServiceModule.ShowMsg("No data needs to be updated in Scenario " + sName + ".", MessageCategory.Warning);
                    }
                }
                else
                {
                    // Sewer targets are opened with OpenSWMMModelInfo. A failure stops the whole
                    // run, as on the water side.
                    SWMMModelInfo pSewerInfo = AssetService.GetInstance().OpenSWMMModelInfo(sName);
                    if (pSewerInfo == null)
                    {
                        ServiceModule.ShowMsg("Could not open scenario " + sName + ".", MessageCategory.Warning);
                        return;
                    }

                    // The sewer loop mirrors the water loop over all ten element types. Slots 0 to
                    // 9 of SelectedFields follow the order Junction, Outfall, Divider, Storage,
                    // Pump, Orifice, Weir, Outlet, Conduit, Subcatchment.
                    for (SewerAlternativeType enumType = SewerAlternativeType.Junction; enumType <= SewerAlternativeType.Subcatchment; enumType++)
                    {
                        assetIdSet = null;

                        switch (enumType)
                        {
                            // Sewer junctions are skipped on the element twin set alone. This
                            // branch has no separate demand check.
                            case SewerAlternativeType.Junction:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Junctions = pCurSewerInfo.Junctions;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Junctions != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    // SWMM types are written in full because the water aliases for
                                    // Junction, Pump and Curve at the top of the file would
                                    // otherwise apply.
                                    Dictionary<string, CyneTra.Core.SWMM.Junction> changedFieldDict = pSewerInfo.GetJunctionDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[0]);

                                    foreach (CyneTra.Core.SWMM.Junction pRecord in pCurSewerInfo.Junctions)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Junctions == null)
                                                    pSewerInfo.Junctions = new List<CyneTra.Core.SWMM.Junction>();

                                                pSewerInfo.Junctions.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        // Sewer nodes also take only X and Y as geometry.
                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Outfalls use slot 1 (cmbField1, relabelled Outfall:) and node
                            // geometry.
                            case SewerAlternativeType.Outfall:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Outfalls = pCurSewerInfo.Outfalls;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Outfalls != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Outfall> changedFieldDict = pSewerInfo.GetOutfallDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[1]);

                                    foreach (CyneTra.Core.SWMM.Outfall pRecord in pCurSewerInfo.Outfalls)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Outfalls == null)
                                                    pSewerInfo.Outfalls = new List<CyneTra.Core.SWMM.Outfall>();

                                                pSewerInfo.Outfalls.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Dividers use slot 2 and node geometry, matching the Divider: label
                            // on cmbField2.
                            case SewerAlternativeType.Divider:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Dividers = pCurSewerInfo.Dividers;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Dividers != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Divider> changedFieldDict = pSewerInfo.GetDividerDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[2]);

                                    foreach (CyneTra.Core.SWMM.Divider pRecord in pCurSewerInfo.Dividers)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Dividers == null)
                                                    pSewerInfo.Dividers = new List<CyneTra.Core.SWMM.Divider>();

                                                pSewerInfo.Dividers.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Storage units use slot 3 and node geometry. This is the last sewer
                            // node type before the links.
                            case SewerAlternativeType.Storage:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Storages = pCurSewerInfo.Storages;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Storages != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Storage> changedFieldDict = pSewerInfo.GetStorageDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[3]);

                                    foreach (CyneTra.Core.SWMM.Storage pRecord in pCurSewerInfo.Storages)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Storages == null)
                                                    pSewerInfo.Storages = new List<CyneTra.Core.SWMM.Storage>();

                                                pSewerInfo.Storages.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].X = pRecord.X;
                                            changedFieldDict[pRecord.AssetId].Y = pRecord.Y;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // The first sewer link type. The field names come from slot 4, and
                            // geometry is end node IDs plus vertices.
                            case SewerAlternativeType.Pump:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Pumps = pCurSewerInfo.Pumps;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Pumps != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Pump> changedFieldDict = pSewerInfo.GetPumpDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[4]);

                                    foreach (CyneTra.Core.SWMM.Pump pRecord in pCurSewerInfo.Pumps)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Pumps == null)
                                                    pSewerInfo.Pumps = new List<CyneTra.Core.SWMM.Pump>();

                                                pSewerInfo.Pumps.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            // Sewer pumps take the same three link geometry
                                            // members as the water links.
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Orifices use slot 5 (cmbField5, relabelled Orifice:) and link
                            // geometry.
                            case SewerAlternativeType.Orifice:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Orifices = pCurSewerInfo.Orifices;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Orifices != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Orifice> changedFieldDict = pSewerInfo.GetOrificeDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[5]);

                                    foreach (CyneTra.Core.SWMM.Orifice pRecord in pCurSewerInfo.Orifices)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Orifices == null)
                                                    pSewerInfo.Orifices = new List<CyneTra.Core.SWMM.Orifice>();

                                                pSewerInfo.Orifices.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Weirs use slot 6. cmbField6 is shown only for sewer models.
                            case SewerAlternativeType.Weir:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Weirs = pCurSewerInfo.Weirs;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Weirs != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Weir> changedFieldDict = pSewerInfo.GetWeirDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[6]);

                                    foreach (CyneTra.Core.SWMM.Weir pRecord in pCurSewerInfo.Weirs)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Weirs == null)
                                                    pSewerInfo.Weirs = new List<CyneTra.Core.SWMM.Weir>();

                                                pSewerInfo.Weirs.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Outlets use slot 7 and link geometry.
                            case SewerAlternativeType.Outlet:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Outlets = pCurSewerInfo.Outlets;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Outlets != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Outlet> changedFieldDict = pSewerInfo.GetOutletDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[7]);

                                    foreach (CyneTra.Core.SWMM.Outlet pRecord in pCurSewerInfo.Outlets)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Outlets == null)
                                                    pSewerInfo.Outlets = new List<CyneTra.Core.SWMM.Outlet>();

                                                pSewerInfo.Outlets.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Conduits use slot 8, the combo labelled Conduit: in a sewer model.
                            case SewerAlternativeType.Conduit:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Conduits = pCurSewerInfo.Conduits;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Conduits != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    // The conduit lookup comes from GetPipeDictionary on the sewer
                                    // model. Its Conduit values are the records changed in place
                                    // below.
                                    Dictionary<string, CyneTra.Core.SWMM.Conduit> changedFieldDict = pSewerInfo.GetPipeDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[8]);

                                    foreach (CyneTra.Core.SWMM.Conduit pRecord in pCurSewerInfo.Conduits)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Conduits == null)
                                                    pSewerInfo.Conduits = new List<CyneTra.Core.SWMM.Conduit>();

                                                pSewerInfo.Conduits.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].FromNodeId = pRecord.FromNodeId;
                                            changedFieldDict[pRecord.AssetId].ToNodeId = pRecord.ToNodeId;
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                            // Subcatchments use the last slot, 9, and are the final type in the
                            // sewer network loop.
                            case SewerAlternativeType.Subcatchment:
                                if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                    break;

                                if (bClone)
                                {
                                    pSewerInfo.Subcatchments = pCurSewerInfo.Subcatchments;
                                    bHasPush = true;
                                }
                                else if (pCurSewerInfo.Subcatchments != null)
                                {
                                    if (m_pDataInfo.ApplySelection)
                                        assetIdSet = await GISTools.GetSelectedAssetIDSet((int)enumType);

                                    Dictionary<string, CyneTra.Core.SWMM.Subcatchment> changedFieldDict = pSewerInfo.GetSubcatchmentDictionary();
                                    HashSet<string> changedFieldSet = GetFieldSet(m_pDataInfo.SelectedFields[9]);

                                    foreach (CyneTra.Core.SWMM.Subcatchment pRecord in pCurSewerInfo.Subcatchments)
                                    {
                                        if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                        if (m_pDataInfo.ApplySelection && assetIdSet != null)
                                        {
                                            if (!assetIdSet.Contains(pRecord.AssetId)) continue;
                                        }

                                        if (!changedFieldDict.ContainsKey(pRecord.AssetId))
                                        {
                                            if (m_pDataInfo.AppendNew)
                                            {
                                                if (pSewerInfo.Subcatchments == null)
                                                    pSewerInfo.Subcatchments = new List<CyneTra.Core.SWMM.Subcatchment>();

                                                pSewerInfo.Subcatchments.Add(pRecord);
                                                bHasPush = true;
                                            }

                                            continue;
                                        }

                                        // For subcatchments, geometry is the Points outline alone.
                                        // There are no node coordinates or end nodes to copy.
                                        if (m_pDataInfo.UpdateGeometry)
                                        {
                                            changedFieldDict[pRecord.AssetId].Points = pRecord.Points;
                                            bHasPush = true;
                                        }

                                        if (m_pDataInfo.UpdateFields && changedFieldSet != null && changedFieldSet.Count > 0)
                                        {
                                            ExtensionMethod.UpdateFields(pRecord, changedFieldDict[pRecord.AssetId], changedFieldSet);
                                            bHasPush = true;
                                        }
                                    }
                                }

                                break;
                        }
                    }


                    if (bClone)
                    {
                        // The sewer clone path walks from Raingage to Inflow, which again relies on
                        // contiguous enum values. Each type whose twin sets differ is replaced by
                        // the active model's object or list.
                        for (SewerAlternativeType enumType = SewerAlternativeType.Raingage; enumType <= SewerAlternativeType.Inflow; enumType++)
                        {
                            // As on the water side, each non-network type is compared on its own,
                            // so only differing types are replaced.
                            if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                continue;

                            switch (enumType)
                            {
                                case SewerAlternativeType.Raingage:
                                    pSewerInfo.Raingages = pCurSewerInfo.Raingages;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.LID:
                                    pSewerInfo.LIDControls = pCurSewerInfo.LIDControls;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Aquifer:
                                    pSewerInfo.Aquifers = pCurSewerInfo.Aquifers;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.SnowPack:
                                    pSewerInfo.SnowPacks = pCurSewerInfo.SnowPacks;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.UH:
                                    pSewerInfo.UHGroups = pCurSewerInfo.UHGroups;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Street:
                                    pSewerInfo.Streets = pCurSewerInfo.Streets;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Inlet:
                                    pSewerInfo.Inlets = pCurSewerInfo.Inlets;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Pollutant:
                                    pSewerInfo.Pollutants = pCurSewerInfo.Pollutants;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Landuse:
                                    pSewerInfo.Landuses = pCurSewerInfo.Landuses;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Timeseries:
                                    pSewerInfo.TimeSeries = pCurSewerInfo.TimeSeries;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Curve:
                                    pSewerInfo.Curves = pCurSewerInfo.Curves;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Pattern:
                                    pSewerInfo.Patterns = pCurSewerInfo.Patterns;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Climate:
                                    pSewerInfo.Climatology = pCurSewerInfo.Climatology;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Rule:
                                    pSewerInfo.RuleBasedControls = pCurSewerInfo.RuleBasedControls;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Run:
                                    // For Run on the sewer side, only the simulation options
                                    // object is replaced.
                                    pSewerInfo.OptionSimulation = pCurSewerInfo.OptionSimulation;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Inflow:
                                    // Inflows sit on the nodes: each node of the target takes the
                                    // inflows of the active model's node with its ID, or none.
                                    Dictionary<string, CyneTra.Editor.SWMM.Inflow> pInflowDict = new Dictionary<string, CyneTra.Editor.SWMM.Inflow>();
                                    // Sources are read in the order junctions, outfalls, dividers,
                                    // storages, and later assignments overwrite earlier ones. If a
                                    // junction and an outfall share an AssetId, the outfall's
                                    // inflows win.
                                    pCurSewerInfo.Junctions?.ForEach(p => pInflowDict[p.AssetId ?? ""] = p.Inflows);
                                    pCurSewerInfo.Outfalls?.ForEach(p => pInflowDict[p.AssetId ?? ""] = p.Inflows);
                                    pCurSewerInfo.Dividers?.ForEach(p => pInflowDict[p.AssetId ?? ""] = p.Inflows);
                                    pCurSewerInfo.Storages?.ForEach(p => pInflowDict[p.AssetId ?? ""] = p.Inflows);
                                    // One dictionary serves all four target node lists, so inflows
                                    // follow the AssetId even if the node is a different kind of
                                    // node in the target.
                                    pSewerInfo.Junctions?.ForEach(p => p.Inflows = pInflowDict.TryGetValue(p.AssetId ?? "", out CyneTra.Editor.SWMM.Inflow f) ? f : null);
                                    pSewerInfo.Outfalls?.ForEach(p => p.Inflows = pInflowDict.TryGetValue(p.AssetId ?? "", out CyneTra.Editor.SWMM.Inflow f) ? f : null);
                                    pSewerInfo.Dividers?.ForEach(p => p.Inflows = pInflowDict.TryGetValue(p.AssetId ?? "", out CyneTra.Editor.SWMM.Inflow f) ? f : null);
                                    pSewerInfo.Storages?.ForEach(p => p.Inflows = pInflowDict.TryGetValue(p.AssetId ?? "", out CyneTra.Editor.SWMM.Inflow f) ? f : null);
                                    // Set even when neither model has any nodes, so a differing
                                    // Inflow twin set alone causes a save.
                                    bHasPush = true;
                                    break;
                            }
                        }
                    }
                    else if (m_pDataInfo.UpdateNonAsset)
                    {
                        // The sewer merge path matches items by AssetId and updates them in place.
                        // Items missing from the target are appended, and target-only items are
                        // kept.
                        for (SewerAlternativeType enumType = SewerAlternativeType.Raingage; enumType <= SewerAlternativeType.Inflow; enumType++)
                        {
                            if (ScenarioUtl.IdenticalTwinSet((int)enumType, pCurScenario, pScenario))
                                continue;

                            switch (enumType)
                            {
                                case SewerAlternativeType.Raingage:
                                    if (pCurSewerInfo.Raingages != null && pCurSewerInfo.Raingages.Count > 0)
                                    {
                                        if (pSewerInfo.Raingages == null)
                                            pSewerInfo.Raingages = new List<CyneTra.Core.SWMM.Raingage>();

                                        // Raingages use the model's own lookup. LID controls and
                                        // the later types build a local lookup from the target
                                        // list instead.
                                        Dictionary<string, CyneTra.Core.SWMM.Raingage> raingages = pSewerInfo.GetRaingageDictionary();

                                        foreach (CyneTra.Core.SWMM.Raingage pRecord in pCurSewerInfo.Raingages)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            CyneTra.Core.SWMM.Raingage raingage;
                                            if (!raingages.TryGetValue(pRecord.AssetId, out raingage))
                                            {
                                                raingage = new CyneTra.Core.SWMM.Raingage
                                                {
                                                    AssetId = pRecord.AssetId
                                                };
                                                pSewerInfo.Raingages.Add(raingage);
                                                // The new raingage is also added to the lookup. A
                                                // later source item with the same AssetId then
                                                // updates this one instead of appending a second
                                                // copy.
                                                raingages[pRecord.AssetId] = raingage;
                                            }

                                            // Every listed member is overwritten, including the
                                            // time series and file references, so the target takes
                                            // the source's data source settings as they are.
                                            raingage.Description = pRecord.Description;
                                            raingage.Tag = pRecord.Tag;
                                            // A raingage is non-network data, yet its X and Y are
                                            // copied here together with its other properties.
                                            raingage.X = pRecord.X;
                                            raingage.Y = pRecord.Y;

                                            raingage.Form = pRecord.Form;
                                            raingage.Interval = pRecord.Interval;
                                            raingage.SnowCatchFactor = pRecord.SnowCatchFactor;
                                            raingage.Datasource = pRecord.Datasource;
                                            raingage.TimeSeries = pRecord.TimeSeries;
                                            raingage.FileName = pRecord.FileName;
                                            raingage.Station = pRecord.Station;
                                            raingage.Units = pRecord.Units;
                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.LID:
                                    // A missing or empty source list leaves the target's LID
                                    // controls as they are.
                                    if (pCurSewerInfo.LIDControls != null && pCurSewerInfo.LIDControls.Count > 0)
                                    {
                                        if (pSewerInfo.LIDControls == null)
                                            pSewerInfo.LIDControls = new List<LIDControl>();

                                        // The lookup is built from the target list. Items with an
                                        // empty AssetId are left out of it. If the target holds
                                        // duplicate AssetIds, the last one wins.
                                        var lidControls = new Dictionary<string, LIDControl>();
                                        foreach (var lid in pSewerInfo.LIDControls)
                                            if (!string.IsNullOrEmpty(lid.AssetId))
                                                lidControls[lid.AssetId] = lid;

                                        foreach (LIDControl pRecord in pCurSewerInfo.LIDControls)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!lidControls.TryGetValue(pRecord.AssetId, out var control))
                                            {
                                                control = new LIDControl { AssetId = pRecord.AssetId };
                                                pSewerInfo.LIDControls.Add(control);
                                                lidControls[pRecord.AssetId] = control;
                                            }

                                            // Each sub-block below is rebuilt as a new instance,
                                            // so the target never shares it with the active model.
                                            // A null block in the source clears the matching block
                                            // in the target.
                                            control.Type = pRecord.Type;

                                            // Example: a source surface with StorHt 6 gives the
                                            // target a new LIDSurface with StorHt 6. A later edit
                                            // to either object then leaves the other unchanged.
                                            control.Surface = pRecord.Surface == null ? null : new LIDSurface()
                                            {
                                                StorHt = pRecord.Surface.StorHt,
                                                VegFrac = pRecord.Surface.VegFrac,
                                                Rough = pRecord.Surface.Rough,
                                                Slope = pRecord.Surface.Slope,
                                                Xslope = pRecord.Surface.Xslope,
                                            };

                                            control.Soil = pRecord.Soil == null ? null : new LIDSoil()
                                            {
                                                Thick = pRecord.Soil.Thick,
                                                Por = pRecord.Soil.Por,
                                                FC = pRecord.Soil.FC,
                                                WP = pRecord.Soil.WP,
                                                Ksat = pRecord.Soil.Ksat,
                                                Kcoeff = pRecord.Soil.Kcoeff,
                                                Suct = pRecord.Soil.Suct
                                            };

                                            control.Storage = pRecord.Storage == null ? null : new LIDStorage()
                                            {
                                                Height = pRecord.Storage.Height,
                                                Vratio = pRecord.Storage.Vratio,
                                                Seepage = pRecord.Storage.Seepage,
                                                Vclog = pRecord.Storage.Vclog,
                                                Covrd = pRecord.Storage.Covrd
                                            };

                                            control.Drain = pRecord.Drain == null ? null : new LIDDrain()
                                            {
                                                Coeff = pRecord.Drain.Coeff,
                                                Expon = pRecord.Drain.Expon,
                                                Offset = pRecord.Drain.Offset,
                                                Delay = pRecord.Drain.Delay,
                                                Hopen = pRecord.Drain.Hopen,
                                                Hclose = pRecord.Drain.Hclose,
                                                Qcurve = pRecord.Drain.Qcurve
                                            };

                                            control.DrainMat = pRecord.DrainMat == null ? null : new LIDDrainMat()
                                            {
                                                Thick = pRecord.DrainMat.Thick,
                                                Vratio = pRecord.DrainMat.Vratio,
                                                Rough = pRecord.DrainMat.Rough
                                            };

                                            control.Pavement = pRecord.Pavement == null ? null : new LIDPavement()
                                            {
                                                Thick = pRecord.Pavement.Thick,
                                                Vratio = pRecord.Pavement.Vratio,
                                                FracImp = pRecord.Pavement.FracImp,
                                                Perm = pRecord.Pavement.Perm,
                                                Vclog = pRecord.Pavement.Vclog,
                                                Treg = pRecord.Pavement.Treg,
                                                Freg = pRecord.Pavement.Freg
                                            };

                                            // The removal list is rebuilt entry by entry, and null
                                            // entries stay null in the same positions.
                                            control.PollutRmvs = pRecord.PollutRmvs == null ? null : pRecord.PollutRmvs.Select(p => p == null ? null : new CyneTra.Editor.SWMM.LIDRemoval()
                                            {
                                                Pollut = p.Pollut,
                                                Rmv = p.Rmv
                                            }).ToList();

                                            // Set once per source control, after all of its blocks
                                            // have been rebuilt.
                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Aquifer:
                                    // No nested blocks are rebuilt for aquifers. Each listed
                                    // member is assigned directly.
                                    if (pCurSewerInfo.Aquifers != null && pCurSewerInfo.Aquifers.Count > 0)
                                    {
                                        if (pSewerInfo.Aquifers == null)
                                            pSewerInfo.Aquifers = new List<Editor.SWMM.Aquifer>();

                                        // Target aquifers without an AssetId are left out of the
                                        // lookup, so they are never updated, though they stay in
                                        // the list.
                                        var aquifers = new Dictionary<string, Editor.SWMM.Aquifer>();
                                        foreach (var aquifer in pSewerInfo.Aquifers)
                                            if (!string.IsNullOrEmpty(aquifer.AssetId))
                                                aquifers[aquifer.AssetId] = aquifer;

                                        foreach (Editor.SWMM.Aquifer pRecord in pCurSewerInfo.Aquifers)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!aquifers.TryGetValue(pRecord.AssetId, out var aquifer))
                                            {
                                                aquifer = new Editor.SWMM.Aquifer { AssetId = pRecord.AssetId };
                                                pSewerInfo.Aquifers.Add(aquifer);
                                                aquifers[pRecord.AssetId] = aquifer;
                                            }

                                            aquifer.Por = pRecord.Por;
                                            aquifer.WP = pRecord.WP;
                                            aquifer.FC = pRecord.FC;
                                            aquifer.Ks = pRecord.Ks;
                                            aquifer.Kslp = pRecord.Kslp;
                                            aquifer.Tslp = pRecord.Tslp;
                                            aquifer.ETu = pRecord.ETu;
                                            aquifer.ETs = pRecord.ETs;
                                            aquifer.Seep = pRecord.Seep;
                                            aquifer.Ebot = pRecord.Ebot;
                                            aquifer.Egw = pRecord.Egw;
                                            aquifer.Umc = pRecord.Umc;
                                            aquifer.Epat = pRecord.Epat;
                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.SnowPack:
                                    if (pCurSewerInfo.SnowPacks != null && pCurSewerInfo.SnowPacks.Count > 0)
                                    {
                                        if (pSewerInfo.SnowPacks == null)
                                            pSewerInfo.SnowPacks = new List<SnowPack>();

                                        // Built the same way as the aquifer lookup, from the
                                        // target's snow packs with a non-empty AssetId.
                                        var snowPacks = new Dictionary<string, SnowPack>();
                                        foreach (var snowPack in pSewerInfo.SnowPacks)
                                            if (!string.IsNullOrEmpty(snowPack.AssetId))
                                                snowPacks[snowPack.AssetId] = snowPack;

                                        foreach (var pRecord in pCurSewerInfo.SnowPacks)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!snowPacks.TryGetValue(pRecord.AssetId, out var snowPack))
                                            {
                                                snowPack = new SnowPack { AssetId = pRecord.AssetId };
                                                pSewerInfo.SnowPacks.Add(snowPack);
                                                snowPacks[pRecord.AssetId] = snowPack;
                                            }

                                            // The snow pack's plowable, impervious, pervious and
                                            // removal blocks are each rebuilt as new objects. A
                                            // null block in the source becomes null in the target.
                                            snowPack.Plowable = pRecord.Plowable == null ? null : new SPPlowable()
                                            {
                                                Cmin = pRecord.Plowable.Cmin,
                                                Cmax = pRecord.Plowable.Cmax,
                                                Tbase = pRecord.Plowable.Tbase,
                                                FWF = pRecord.Plowable.FWF,
                                                SD0 = pRecord.Plowable.SD0,
                                                FW0 = pRecord.Plowable.FW0,
                                                SNN0 = pRecord.Plowable.SNN0
                                            };

                                            // Impervious and Pervious share the SPParameter type
                                            // and are rebuilt separately, so they never end up as
                                            // the same object.
                                            snowPack.Impervious = pRecord.Impervious == null ? null : new SPParameter()
                                            {
                                                Cmin = pRecord.Impervious.Cmin,
                                                Cmax = pRecord.Impervious.Cmax,
                                                Tbase = pRecord.Impervious.Tbase,
                                                FWF = pRecord.Impervious.FWF,
                                                SD0 = pRecord.Impervious.SD0,
                                                FW0 = pRecord.Impervious.FW0,
                                                SD100 = pRecord.Impervious.SD100
                                            };

                                            snowPack.Pervious = pRecord.Pervious == null ? null : new SPParameter()
                                            {
                                                Cmin = pRecord.Pervious.Cmin,
                                                Cmax = pRecord.Pervious.Cmax,
                                                Tbase = pRecord.Pervious.Tbase,
                                                FWF = pRecord.Pervious.FWF,
                                                SD0 = pRecord.Pervious.SD0,
                                                FW0 = pRecord.Pervious.FW0,
                                                SD100 = pRecord.Pervious.SD100
                                            };

                                            snowPack.Removal = pRecord.Removal == null ? null : new SPRemoval()
                                            {
                                                Dplow = pRecord.Removal.Dplow,
                                                Fout = pRecord.Removal.Fout,
                                                Fimp = pRecord.Removal.Fimp,
                                                Fperv = pRecord.Removal.Fperv,
                                                Fimelt = pRecord.Removal.Fimelt,
                                                Fsub = pRecord.Removal.Fsub,
                                                Scatch = pRecord.Removal.Scatch
                                            };

                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.UH:
                                    if (pCurSewerInfo.UHGroups != null && pCurSewerInfo.UHGroups.Count > 0)
                                    {
                                        if (pSewerInfo.UHGroups == null)
                                            pSewerInfo.UHGroups = new List<UHGroup>();

                                        // Groups are matched by AssetId. Target groups absent from
                                        // the source are kept.
                                        var uhGroups = new Dictionary<string, UHGroup>();
                                        foreach (var group in pSewerInfo.UHGroups)
                                            if (!string.IsNullOrEmpty(group.AssetId))
                                                uhGroups[group.AssetId] = group;

                                        foreach (var pRecord in pCurSewerInfo.UHGroups)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!uhGroups.TryGetValue(pRecord.AssetId, out var group))
                                            {
                                                group = new UHGroup { AssetId = pRecord.AssetId };
                                                pSewerInfo.UHGroups.Add(group);
                                                uhGroups[pRecord.AssetId] = group;
                                            }

                                            // The group's raingage value is copied as it is.
                                            // Nothing here checks it against the target's
                                            // raingages.
                                            group.Raingage = pRecord.Raingage;
                                            // The unit hydrograph list is rebuilt with new
                                            // entries, so monthly terms edited later in one
                                            // scenario don't show up in the other.
                                            group.UHs = pRecord.UHs == null ? null : pRecord.UHs.Select(p => p == null ? null : new UnitHydrograph()
                                            {
                                                Month = p.Month,
                                                Term = p.Term,
                                                R = p.R,
                                                T = p.T,
                                                K = p.K,
                                                Dmax = p.Dmax,
                                                Drec = p.Drec,
                                                D0 = p.D0,
                                            }).ToList();

                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Street:
                                    if (pCurSewerInfo.Streets != null && pCurSewerInfo.Streets.Count > 0)
                                    {
                                        if (pSewerInfo.Streets == null)
                                            pSewerInfo.Streets = new List<Street>();

                                        // Street lookups follow the same rule, and every listed
                                        // street member is then assigned directly.
                                        var streets = new Dictionary<string, Street>();
                                        foreach (var street in pSewerInfo.Streets)
                                            if (!string.IsNullOrEmpty(street.AssetId))
                                                streets[street.AssetId] = street;

                                        foreach (var pRecord in pCurSewerInfo.Streets)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!streets.TryGetValue(pRecord.AssetId, out var street))
                                            {
                                                street = new Street { AssetId = pRecord.AssetId };
                                                pSewerInfo.Streets.Add(street);
                                                streets[pRecord.AssetId] = street;
                                            }

                                            street.Tcrown = pRecord.Tcrown;
                                            street.Hcurb = pRecord.Hcurb;
                                            street.Sx = pRecord.Sx;
                                            street.nRoad = pRecord.nRoad;
                                            street.Sides = pRecord.Sides;
                                            street.a = pRecord.a;
                                            street.W = pRecord.W;
                                            street.Tback = pRecord.Tback;
                                            street.Sback = pRecord.Sback;
                                            street.nBack = pRecord.nBack;

                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Inlet:
                                    if (pCurSewerInfo.Inlets != null && pCurSewerInfo.Inlets.Count > 0)
                                    {
                                        if (pSewerInfo.Inlets == null)
                                            pSewerInfo.Inlets = new List<Editor.SWMM.Inlet>();

                                        // Inlets are matched and appended by AssetId in the same
                                        // way, and their members are copied one by one.
                                        var inlets = new Dictionary<string, Editor.SWMM.Inlet>();
                                        foreach (var inlet in pSewerInfo.Inlets)
                                            if (!string.IsNullOrEmpty(inlet.AssetId))
                                                inlets[inlet.AssetId] = inlet;
                                        foreach (Editor.SWMM.Inlet pRecord in pCurSewerInfo.Inlets)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!inlets.TryGetValue(pRecord.AssetId, out var inlet))
                                            {
                                                inlet = new Editor.SWMM.Inlet { AssetId = pRecord.AssetId };
                                                pSewerInfo.Inlets.Add(inlet);
                                                inlets[pRecord.AssetId] = inlet;
                                            }

                                            inlet.Type = pRecord.Type;
                                            inlet.Length = pRecord.Length;
                                            inlet.CurbLength = pRecord.CurbLength;
                                            inlet.Width = pRecord.Width;
                                            inlet.Height = pRecord.Height;
                                            inlet.GrateType = pRecord.GrateType;
                                            inlet.Aopen = pRecord.Aopen;
                                            inlet.Vsplash = pRecord.Vsplash;
                                            inlet.Throat = pRecord.Throat;
                                            inlet.Curve = pRecord.Curve;
                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Pollutant:
                                    if (pCurSewerInfo.Pollutants != null && pCurSewerInfo.Pollutants.Count > 0)
                                    {
                                        if (pSewerInfo.Pollutants == null)
                                            pSewerInfo.Pollutants = new List<Pollutant>();

                                        // Pollutants use the same local lookup. Their twelve
                                        // listed members are assigned directly, with no nested
                                        // objects.
                                        var pollutants = new Dictionary<string, Pollutant>();
                                        foreach (var pollutant in pSewerInfo.Pollutants)
                                            if (!string.IsNullOrEmpty(pollutant.AssetId))
                                                pollutants[pollutant.AssetId] = pollutant;

                                        foreach (var pRecord in pCurSewerInfo.Pollutants)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!pollutants.TryGetValue(pRecord.AssetId, out var pollutant))
                                            {
                                                pollutant = new Pollutant { AssetId = pRecord.AssetId };
                                                pSewerInfo.Pollutants.Add(pollutant);
                                                pollutants[pRecord.AssetId] = pollutant;
                                            }

                                            pollutant.Units = pRecord.Units;
                                            pollutant.Crain = pRecord.Crain;
                                            pollutant.Cgw = pRecord.Cgw;
                                            pollutant.Cii = pRecord.Cii;
                                            pollutant.Kdecay = pRecord.Kdecay;
                                            pollutant.Sflag = pRecord.Sflag;
                                            pollutant.CoPoll = pRecord.CoPoll;
                                            pollutant.CoFract = pRecord.CoFract;
                                            pollutant.Cdwf = pRecord.Cdwf;
                                            pollutant.Cinit = pRecord.Cinit;
                                            pollutant.Settling = pRecord.Settling;
                                            pollutant.Terminal = pRecord.Terminal;

                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Landuse:
                                    if (pCurSewerInfo.Landuses != null && pCurSewerInfo.Landuses.Count > 0)
                                    {
                                        if (pSewerInfo.Landuses == null)
                                            pSewerInfo.Landuses = new List<Editor.SWMM.Landuse>();

                                        // Land uses are matched by AssetId. Their buildup and
                                        // washoff lists are rebuilt below.
                                        var landuses = new Dictionary<string, Editor.SWMM.Landuse>();
                                        foreach (var landuse in pSewerInfo.Landuses)
                                            if (!string.IsNullOrEmpty(landuse.AssetId))
                                                landuses[landuse.AssetId] = landuse;

                                        foreach (var pRecord in pCurSewerInfo.Landuses)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!landuses.TryGetValue(pRecord.AssetId, out var landuse))
                                            {
                                                landuse = new Editor.SWMM.Landuse { AssetId = pRecord.AssetId };
                                                pSewerInfo.Landuses.Add(landuse);
                                                landuses[pRecord.AssetId] = landuse;
                                            }

                                            landuse.SweepInterval = pRecord.SweepInterval;
                                            landuse.Availability = pRecord.Availability;
                                            landuse.LastSweep = pRecord.LastSweep;
                                            // Buildup and washoff lists are rebuilt with new
                                            // entries. A null list in the source clears the
                                            // target's list.
                                            landuse.Buildups = pRecord.Buildups == null ? null : pRecord.Buildups.Select(p => p == null ? null : new Buildup()
                                            {
                                                Pollutant = p.Pollutant,
                                                FuncType = p.FuncType,
                                                C1 = p.C1,
                                                C2 = p.C2,
                                                C3 = p.C3,
                                                PerUnit = p.PerUnit,
                                            }).ToList();
                                            landuse.Washoffs = pRecord.Washoffs == null ? null : pRecord.Washoffs.Select(p => p == null ? null : new Washoff()
                                            {
                                                Pollutant = p.Pollutant,
                                                FuncType = p.FuncType,
                                                C1 = p.C1,
                                                C2 = p.C2,
                                                SweepRmvl = p.SweepRmvl,
                                                BmpRmvl = p.BmpRmvl,
                                            }).ToList();

                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Timeseries:
                                    if (pCurSewerInfo.TimeSeries != null && pCurSewerInfo.TimeSeries.Count > 0)
                                    {
                                        if (pSewerInfo.TimeSeries == null)
                                            pSewerInfo.TimeSeries = new List<Editor.SWMM.TimeSeries>();

                                        // Time series are matched by AssetId, and a new entry is
                                        // added to both the list and the lookup.
                                        var timeSeries = new Dictionary<string, Editor.SWMM.TimeSeries>();
                                        foreach (var ts in pSewerInfo.TimeSeries)
                                            if (!string.IsNullOrEmpty(ts.AssetId))
                                                timeSeries[ts.AssetId] = ts;

                                        foreach (var pRecord in pCurSewerInfo.TimeSeries)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            if (!timeSeries.TryGetValue(pRecord.AssetId, out var ts))
                                            {
                                                ts = new Editor.SWMM.TimeSeries { AssetId = pRecord.AssetId };
                                                pSewerInfo.TimeSeries.Add(ts);
                                                timeSeries[pRecord.AssetId] = ts;
                                            }

                                            ts.File = pRecord.File;
                                            ts.UseFile = pRecord.UseFile;
                                            ts.Tag = pRecord.Tag;
                                            // Each row of string values is cloned, so the target's
                                            // time series rows are separate arrays.
                                            ts.Values = pRecord.Values == null ? null : pRecord.Values.Select(p => p == null ? null : (string[])p.Clone()).ToList();
                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Curve:
                                    if (pCurSewerInfo.Curves != null && pCurSewerInfo.Curves.Count > 0)
                                    {
                                        if (pSewerInfo.Curves == null)
                                            pSewerInfo.Curves = new List<Editor.SWMM.Curve>();

                                        // Curves are matched by AssetId through the model's
                                        // lookup. A newly created curve is added to that lookup at
                                        // once, so a repeated AssetId in the source updates it
                                        // instead of appending another.
                                        Dictionary<string, object> pCurves = pSewerInfo.GetCurveDictionary();

                                        foreach (var pRecord in pCurSewerInfo.Curves)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId)) continue;

                                            Editor.SWMM.Curve pNew = null;
                                            // The model lookup holds values typed as object, so a
                                            // matched entry is cast to the SWMM curve type.
                                            if (pCurves.ContainsKey(pRecord.AssetId))
                                            {
                                                pNew = (Editor.SWMM.Curve)pCurves[pRecord.AssetId];
                                            }

                                            if (pNew == null)
                                            {
                                                pNew = new Editor.SWMM.Curve() { AssetId = pRecord.AssetId };
                                                pSewerInfo.Curves.Add(pNew);
                                                pCurves[pRecord.AssetId] = pNew;
                                            }

                                            // Only these four members are copied into a matched or
                                            // new sewer curve.
                                            pNew.Description = pRecord.Description;
                                            pNew.Tag = pRecord.Tag;
                                            pNew.Type = pRecord.Type;
                                            // Each curve row is cloned, as in the water path.
                                            pNew.Values = pRecord.Values == null ? null : pRecord.Values.Select(p => p == null ? null : (float[])p.Clone()).ToArray();
                                            bHasPush = true;
                                        }
                                    }
                                    break;
                                case SewerAlternativeType.Pattern:
                                    if (pCurSewerInfo.Patterns != null && pCurSewerInfo.Patterns.Count > 0)
                                    {
                                        if (pSewerInfo.Patterns == null)
                                            pSewerInfo.Patterns = new List<Editor.SWMM.Pattern>();

                                        // Sewer patterns follow the same match, update or append
                                        // rule. New entries are added to the lookup as they are
                                        // created.
                                        Dictionary<string, object> pPatterns = pSewerInfo.GetPatternDictionary();

                                        foreach (Editor.SWMM.Pattern pRecord in pCurSewerInfo.Patterns)
                                        {
                                            if (string.IsNullOrEmpty(pRecord.AssetId))
                                                continue;

                                            Editor.SWMM.Pattern pNew = null;
                                            // As with curves, a matched entry is cast from object
                                            // to the SWMM pattern type.
                                            if (pPatterns.ContainsKey(pRecord.AssetId))
                                            {
                                                pNew = (Editor.SWMM.Pattern)pPatterns[pRecord.AssetId];
                                            }

                                            if (pNew == null)
                                            {
                                                pNew = new Editor.SWMM.Pattern() { AssetId = pRecord.AssetId };
                                                pSewerInfo.Patterns.Add(pNew);
                                                pPatterns[pRecord.AssetId] = pNew;
                                            }

                                            // Description, Tag, Type and Values are the only
                                            // pattern members copied.
                                            pNew.Description = pRecord.Description;
                                            pNew.Tag = pRecord.Tag;
                                            pNew.Type = pRecord.Type;
                                            // The values array is cloned so the two scenarios
                                            // don't share it.
                                            pNew.Values = pRecord.Values == null ? null : (float[])pRecord.Values.Clone();
                                            bHasPush = true;
                                        }
                                    }

                                    break;
                                case SewerAlternativeType.Climate:
                                    // Climatology, rule-based controls and simulation options are
                                    // replaced wholesale by the active model's objects.
                                    pSewerInfo.Climatology = pCurSewerInfo.Climatology;
                                    // Set whenever the Climate twin sets differ, even if the two
                                    // climatology objects hold equal values.
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Rule:
                                    pSewerInfo.RuleBasedControls = pCurSewerInfo.RuleBasedControls;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Run:
                                    // Replaces the whole options object, as in the clone path.
                                    pSewerInfo.OptionSimulation = pCurSewerInfo.OptionSimulation;
                                    bHasPush = true;
                                    break;
                                case SewerAlternativeType.Inflow:
                                    // Inflows are left untouched by a push, as demands in the water path.
                                    break;
                            }
                        }
                    }

                    // The sewer target is saved only when at least one step set bHasPush.
                    if (bHasPush)
                    {
                        // Saved with the same service call as water targets, this time with the
                        // SWMM model.
                        AssetService.GetInstance().SaveScenarioData(pScenario, pSewerInfo);
                        ServiceModule.ShowMsg("Scenario " + sName + " has been updated.", MessageCategory.Warning);
                    }
                    else
                    {
                        // Reports the no-change case for this target and leaves it unsaved, then
                        // the loop moves on to the next checked node.
                        ServiceModule.ShowMsg("No data needs to be updated in Scenario " + sName + ".", MessageCategory.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Checks every node. Grey nodes refuse the check through treeScenario_BeforeCheck.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            // Without a root there is nothing to check.
            if (treeScenario.Nodes.Count < 1) return;

            List<TreeNode> nodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);

            foreach (TreeNode item in nodeList)
            {
                // Each assignment raises BeforeCheck. Example: with five nodes of which one is
                // current, four end up checked.
                item.Checked = true;
            }
        }

        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            // An empty tree has nothing to uncheck, and Nodes[0] must not be read on it.
            if (treeScenario.Nodes.Count < 1) return;

            List<TreeNode> nodeList = WinControl.GetAllNodes(treeScenario.Nodes[0]);

            foreach (TreeNode item in nodeList)
            {
                // Unchecking is never blocked. Grey nodes are already unchecked, so they are not
                // affected.
                item.Checked = false;
            }
        }

        /// <summary>
        /// Setting TreeNode.Checked from code also raises BeforeCheck. Select All therefore cannot
        /// check the current scenario either.
        /// </summary>
        private void treeScenario_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
            // The test is equality with SystemColors.GrayText, so any node with another colour can
            // be checked.
            if (System.Drawing.SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        /// <summary>
        /// Grey nodes can't be selected either.
        /// </summary>
        private void treeScenario_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // The same colour test stops a click from highlighting the current scenario.
            if (System.Drawing.SystemColors.GrayText == e.Node.ForeColor)
                e.Cancel = true;
        }

        //data of active scenario. Updated goes to selected scenarios
        private void btnClone_Click(object sender, EventArgs e)
        {
            // Same order as Push: save and validate, confirm, then run in clone mode.
            if (!SaveData(true)) return;

            DialogResult pResult = MessageBox.Show("This action will update all selected scenarios. Do you want to continue?", "Scenario", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes) return;

            // Clone mode replaces each differing type in the targets with the active model's
            // objects, whatever the category flags say. As with Push, the call is not awaited.
            UpdateScenarios(true);
        }

        /// <summary>
        /// Field combos are usable only while "Update fields" is checked.
        /// </summary>
        private void chkUpdateFields_CheckedChanged(object sender, EventArgs e)
        {
            // Disabling the group disables every combo inside it. The combos keep their checks,
            // and SaveData still writes their text.
            groupFields.Enabled = chkUpdateFields.Checked;
        }

        /// <summary>
        /// Designer container. It stays null unless components are added to it, which is why
        /// Dispose tests it first.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the designer container before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The labels default to water element names, and combos 6 to 9 with their labels start
        /// hidden until InitAsync shows them for a sewer model.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPushChangeToScenarios));
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnSelectAll = new System.Windows.Forms.ToolStripButton();
            this.btnDeselectAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPush = new System.Windows.Forms.ToolStripButton();
            this.btnClone = new System.Windows.Forms.ToolStripButton();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkAppendNew = new System.Windows.Forms.CheckBox();
            this.chkUpdateGeometry = new System.Windows.Forms.CheckBox();
            this.groupFields = new System.Windows.Forms.GroupBox();
            this.cmbField9 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.cmbField8 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField9 = new System.Windows.Forms.Label();
            this.cmbField7 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField8 = new System.Windows.Forms.Label();
            this.cmbField6 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField7 = new System.Windows.Forms.Label();
            this.cmbField5 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField6 = new System.Windows.Forms.Label();
            this.cmbField4 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField5 = new System.Windows.Forms.Label();
            this.cmbField3 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField4 = new System.Windows.Forms.Label();
            this.cmbField2 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField3 = new System.Windows.Forms.Label();
            this.cmbField1 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField2 = new System.Windows.Forms.Label();
            this.cmbField0 = new DevExpress.XtraEditors.CheckedComboBoxEdit();
            this.lblField1 = new System.Windows.Forms.Label();
            this.lblField0 = new System.Windows.Forms.Label();
            this.chkUpdateFields = new System.Windows.Forms.CheckBox();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.chkUpdateNonAsset = new System.Windows.Forms.CheckBox();
            this.toolStrip2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupFields.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField9.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField8.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField7.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField6.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField5.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField4.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField0.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelectAll,
            this.btnDeselectAll,
            this.toolStripSeparator1,
            this.btnPush,
            this.btnClone});
            this.toolStrip2.Location = new System.Drawing.Point(10, 23);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(445, 27);
            this.toolStrip2.TabIndex = 22;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectAll.Image")));
            this.btnSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(95, 24);
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnDeselectAll.Image")));
            this.btnDeselectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new System.Drawing.Size(112, 24);
            this.btnDeselectAll.Text = "Deselect All";
            this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPush
            // 
            this.btnPush.Image = ((System.Drawing.Image)(resources.GetObject("btnPush.Image")));
            this.btnPush.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPush.Name = "btnPush";
            this.btnPush.Size = new System.Drawing.Size(123, 24);
            this.btnPush.Text = "Push Changes";
            this.btnPush.ToolTipText = "Push the data from current scenario to selected scenarios";
            this.btnPush.Click += new System.EventHandler(this.btnPush_Click);
            // 
            // btnClone
            // 
            this.btnClone.Image = ((System.Drawing.Image)(resources.GetObject("btnClone.Image")));
            this.btnClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClone.Name = "btnClone";
            this.btnClone.Size = new System.Drawing.Size(71, 24);
            this.btnClone.Text = "Clone";
            this.btnClone.ToolTipText = "Clone current scenario data to select scenarios";
            this.btnClone.Click += new System.EventHandler(this.btnClone_Click);
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.Location = new System.Drawing.Point(10, 50);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(445, 360);
            this.treeScenario.TabIndex = 23;
            this.treeScenario.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeCheck);
            this.treeScenario.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeScenario_BeforeSelect);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.treeScenario);
            this.groupBox1.Controls.Add(this.toolStrip2);
            this.groupBox1.Location = new System.Drawing.Point(13, 15);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(10, 3, 10, 10);
            this.groupBox1.Size = new System.Drawing.Size(465, 420);
            this.groupBox1.TabIndex = 24;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Target scenarios";
            // 
            // chkAppendNew
            // 
            this.chkAppendNew.AutoSize = true;
            this.chkAppendNew.Location = new System.Drawing.Point(492, 15);
            this.chkAppendNew.Name = "chkAppendNew";
            this.chkAppendNew.Size = new System.Drawing.Size(168, 24);
            this.chkAppendNew.TabIndex = 25;
            this.chkAppendNew.Text = "Append new records";
            this.chkAppendNew.UseVisualStyleBackColor = true;
            // 
            // chkUpdateGeometry
            // 
            this.chkUpdateGeometry.AutoSize = true;
            this.chkUpdateGeometry.Location = new System.Drawing.Point(492, 45);
            this.chkUpdateGeometry.Name = "chkUpdateGeometry";
            this.chkUpdateGeometry.Size = new System.Drawing.Size(148, 24);
            this.chkUpdateGeometry.TabIndex = 26;
            this.chkUpdateGeometry.Text = "Update geometry";
            this.chkUpdateGeometry.UseVisualStyleBackColor = true;
            // 
            // groupFields
            // 
            this.groupFields.Controls.Add(this.cmbField9);
            this.groupFields.Controls.Add(this.cmbField8);
            this.groupFields.Controls.Add(this.lblField9);
            this.groupFields.Controls.Add(this.cmbField7);
            this.groupFields.Controls.Add(this.lblField8);
            this.groupFields.Controls.Add(this.cmbField6);
            this.groupFields.Controls.Add(this.lblField7);
            this.groupFields.Controls.Add(this.cmbField5);
            this.groupFields.Controls.Add(this.lblField6);
            this.groupFields.Controls.Add(this.cmbField4);
            this.groupFields.Controls.Add(this.lblField5);
            this.groupFields.Controls.Add(this.cmbField3);
            this.groupFields.Controls.Add(this.lblField4);
            this.groupFields.Controls.Add(this.cmbField2);
            this.groupFields.Controls.Add(this.lblField3);
            this.groupFields.Controls.Add(this.cmbField1);
            this.groupFields.Controls.Add(this.lblField2);
            this.groupFields.Controls.Add(this.cmbField0);
            this.groupFields.Controls.Add(this.lblField1);
            this.groupFields.Controls.Add(this.lblField0);
            this.groupFields.Location = new System.Drawing.Point(492, 125);
            this.groupFields.Name = "groupFields";
            this.groupFields.Size = new System.Drawing.Size(346, 310);
            this.groupFields.TabIndex = 27;
            this.groupFields.TabStop = false;
            // 
            // cmbField9
            // 
            this.cmbField9.Location = new System.Drawing.Point(129, 277);
            this.cmbField9.Name = "cmbField9";
            this.cmbField9.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField9.Size = new System.Drawing.Size(197, 22);
            this.cmbField9.TabIndex = 30;
            this.cmbField9.Visible = false;
            // 
            // cmbField8
            // 
            this.cmbField8.Location = new System.Drawing.Point(98, 251);
            this.cmbField8.Name = "cmbField8";
            this.cmbField8.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField8.Size = new System.Drawing.Size(228, 22);
            this.cmbField8.TabIndex = 30;
            this.cmbField8.Visible = false;
            // 
            // lblField9
            // 
            this.lblField9.AutoSize = true;
            this.lblField9.Location = new System.Drawing.Point(17, 277);
            this.lblField9.Name = "lblField9";
            this.lblField9.Size = new System.Drawing.Size(106, 20);
            this.lblField9.TabIndex = 29;
            this.lblField9.Text = "Subcatchment:";
            this.lblField9.Visible = false;
            // 
            // cmbField7
            // 
            this.cmbField7.Location = new System.Drawing.Point(98, 223);
            this.cmbField7.Name = "cmbField7";
            this.cmbField7.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField7.Size = new System.Drawing.Size(228, 22);
            this.cmbField7.TabIndex = 30;
            this.cmbField7.Visible = false;
            // 
            // lblField8
            // 
            this.lblField8.AutoSize = true;
            this.lblField8.Location = new System.Drawing.Point(17, 251);
            this.lblField8.Name = "lblField8";
            this.lblField8.Size = new System.Drawing.Size(41, 20);
            this.lblField8.TabIndex = 29;
            this.lblField8.Text = "Pipe:";
            this.lblField8.Visible = false;
            // 
            // cmbField6
            // 
            this.cmbField6.Location = new System.Drawing.Point(98, 195);
            this.cmbField6.Name = "cmbField6";
            this.cmbField6.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField6.Size = new System.Drawing.Size(228, 22);
            this.cmbField6.TabIndex = 30;
            this.cmbField6.Visible = false;
            // 
            // lblField7
            // 
            this.lblField7.AutoSize = true;
            this.lblField7.Location = new System.Drawing.Point(17, 223);
            this.lblField7.Name = "lblField7";
            this.lblField7.Size = new System.Drawing.Size(41, 20);
            this.lblField7.TabIndex = 29;
            this.lblField7.Text = "Pipe:";
            this.lblField7.Visible = false;
            // 
            // cmbField5
            // 
            this.cmbField5.Location = new System.Drawing.Point(98, 167);
            this.cmbField5.Name = "cmbField5";
            this.cmbField5.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField5.Size = new System.Drawing.Size(228, 22);
            this.cmbField5.TabIndex = 30;
            // 
            // lblField6
            // 
            this.lblField6.AutoSize = true;
            this.lblField6.Location = new System.Drawing.Point(17, 195);
            this.lblField6.Name = "lblField6";
            this.lblField6.Size = new System.Drawing.Size(41, 20);
            this.lblField6.TabIndex = 29;
            this.lblField6.Text = "Pipe:";
            this.lblField6.Visible = false;
            // 
            // cmbField4
            // 
            this.cmbField4.Location = new System.Drawing.Point(98, 139);
            this.cmbField4.Name = "cmbField4";
            this.cmbField4.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField4.Size = new System.Drawing.Size(228, 22);
            this.cmbField4.TabIndex = 30;
            // 
            // lblField5
            // 
            this.lblField5.AutoSize = true;
            this.lblField5.Location = new System.Drawing.Point(17, 167);
            this.lblField5.Name = "lblField5";
            this.lblField5.Size = new System.Drawing.Size(41, 20);
            this.lblField5.TabIndex = 29;
            this.lblField5.Text = "Pipe:";
            // 
            // cmbField3
            // 
            this.cmbField3.Location = new System.Drawing.Point(98, 111);
            this.cmbField3.Name = "cmbField3";
            this.cmbField3.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField3.Size = new System.Drawing.Size(228, 22);
            this.cmbField3.TabIndex = 30;
            // 
            // lblField4
            // 
            this.lblField4.AutoSize = true;
            this.lblField4.Location = new System.Drawing.Point(17, 139);
            this.lblField4.Name = "lblField4";
            this.lblField4.Size = new System.Drawing.Size(47, 20);
            this.lblField4.TabIndex = 29;
            this.lblField4.Text = "Valve:";
            // 
            // cmbField2
            // 
            this.cmbField2.Location = new System.Drawing.Point(98, 83);
            this.cmbField2.Name = "cmbField2";
            this.cmbField2.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField2.Size = new System.Drawing.Size(228, 22);
            this.cmbField2.TabIndex = 30;
            // 
            // lblField3
            // 
            this.lblField3.AutoSize = true;
            this.lblField3.Location = new System.Drawing.Point(17, 111);
            this.lblField3.Name = "lblField3";
            this.lblField3.Size = new System.Drawing.Size(50, 20);
            this.lblField3.TabIndex = 29;
            this.lblField3.Text = "Pump:";
            // 
            // cmbField1
            // 
            this.cmbField1.Location = new System.Drawing.Point(98, 55);
            this.cmbField1.Name = "cmbField1";
            this.cmbField1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField1.Size = new System.Drawing.Size(228, 22);
            this.cmbField1.TabIndex = 30;
            // 
            // lblField2
            // 
            this.lblField2.AutoSize = true;
            this.lblField2.Location = new System.Drawing.Point(17, 83);
            this.lblField2.Name = "lblField2";
            this.lblField2.Size = new System.Drawing.Size(73, 20);
            this.lblField2.TabIndex = 29;
            this.lblField2.Text = "Reservoir:";
            // 
            // cmbField0
            // 
            this.cmbField0.Location = new System.Drawing.Point(98, 27);
            this.cmbField0.Name = "cmbField0";
            this.cmbField0.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbField0.Size = new System.Drawing.Size(228, 22);
            this.cmbField0.TabIndex = 30;
            // 
            // lblField1
            // 
            this.lblField1.AutoSize = true;
            this.lblField1.Location = new System.Drawing.Point(17, 55);
            this.lblField1.Name = "lblField1";
            this.lblField1.Size = new System.Drawing.Size(41, 20);
            this.lblField1.TabIndex = 29;
            this.lblField1.Text = "Tank:";
            // 
            // lblField0
            // 
            this.lblField0.AutoSize = true;
            this.lblField0.Location = new System.Drawing.Point(17, 27);
            this.lblField0.Name = "lblField0";
            this.lblField0.Size = new System.Drawing.Size(66, 20);
            this.lblField0.TabIndex = 27;
            this.lblField0.Text = "Junction:";
            // 
            // chkUpdateFields
            // 
            this.chkUpdateFields.AutoSize = true;
            this.chkUpdateFields.Location = new System.Drawing.Point(492, 105);
            this.chkUpdateFields.Name = "chkUpdateFields";
            this.chkUpdateFields.Size = new System.Drawing.Size(120, 24);
            this.chkUpdateFields.TabIndex = 26;
            this.chkUpdateFields.Text = "Update fields";
            this.chkUpdateFields.UseVisualStyleBackColor = true;
            this.chkUpdateFields.CheckedChanged += new System.EventHandler(this.chkUpdateFields_CheckedChanged);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(13, 441);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(186, 24);
            this.chkSelection.TabIndex = 39;
            this.chkSelection.Text = "Apply to selection only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // chkUpdateNonAsset
            // 
            this.chkUpdateNonAsset.AutoSize = true;
            this.chkUpdateNonAsset.Location = new System.Drawing.Point(492, 75);
            this.chkUpdateNonAsset.Name = "chkUpdateNonAsset";
            this.chkUpdateNonAsset.Size = new System.Drawing.Size(345, 24);
            this.chkUpdateNonAsset.TabIndex = 40;
            this.chkUpdateNonAsset.Text = "Update non-network data (patterns, curves, etc)";
            this.chkUpdateNonAsset.UseVisualStyleBackColor = true;
            // 
            // frmPushChangeToScenarios
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(851, 480);
            this.Controls.Add(this.chkUpdateNonAsset);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.groupFields);
            this.Controls.Add(this.chkUpdateGeometry);
            this.Controls.Add(this.chkAppendNew);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.chkUpdateFields);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPushChangeToScenarios";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 12);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Push Changes to Selected Scenarios";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRuleControl_FormClosing);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupFields.ResumeLayout(false);
            this.groupFields.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField9.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField8.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField7.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField6.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField5.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField4.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbField0.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Holds the Select All, Deselect All, Push Changes and Clone buttons.
        /// </summary>
        private System.Windows.Forms.ToolStrip toolStrip2;
        /// <summary>
        /// Checks every node from the root. Grey nodes refuse the check.
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnSelectAll;
        /// <summary>
        /// Unchecks every node from the root.
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnDeselectAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Runs SaveData(false), asks for confirmation and then calls UpdateScenarios(false).
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnPush;
        /// <summary>
        /// Node Name holds the plain scenario name used for storage and lookup. Text may add "
        /// (Current)", and a grey ForeColor marks the active scenario.
        /// </summary>
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.GroupBox groupBox1;
        /// <summary>
        /// Maps to m_pDataInfo.AppendNew. When set, source records missing from a target are added
        /// to it.
        /// </summary>
        private System.Windows.Forms.CheckBox chkAppendNew;
        /// <summary>
        /// Maps to UpdateGeometry: X and Y for nodes, end nodes and vertices for links, and
        /// vertices alone for subcatchments.
        /// </summary>
        private System.Windows.Forms.CheckBox chkUpdateGeometry;
        /// <summary>
        /// Its Enabled state follows chkUpdateFields through chkUpdateFields_CheckedChanged.
        /// </summary>
        private System.Windows.Forms.GroupBox groupFields;
        /// <summary>
        /// Its text is replaced for sewer models in InitAsync. Water models keep the designer text.
        /// </summary>
        private System.Windows.Forms.Label lblField0;
        /// <summary>
        /// Maps to UpdateFields. The names to copy come from the checked items of the field combos.
        /// </summary>
        private System.Windows.Forms.CheckBox chkUpdateFields;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField5;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField4;
        private System.Windows.Forms.Label lblField5;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField3;
        private System.Windows.Forms.Label lblField4;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField2;
        private System.Windows.Forms.Label lblField3;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField1;
        private System.Windows.Forms.Label lblField2;
        /// <summary>
        /// cmbField0 to cmbField9 line up with SelectedFields slots 0 to 9 and with alternative
        /// type values 0 to 9.
        /// </summary>
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField0;
        private System.Windows.Forms.Label lblField1;
        /// <summary>
        /// Runs SaveData(true), asks for confirmation and then calls UpdateScenarios(true).
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnClone;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField9;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField8;
        private System.Windows.Forms.Label lblField9;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField7;
        private System.Windows.Forms.Label lblField8;
        private DevExpress.XtraEditors.CheckedComboBoxEdit cmbField6;
        private System.Windows.Forms.Label lblField7;
        private System.Windows.Forms.Label lblField6;
        /// <summary>
        /// Enabled only while the map selection is not empty. Its checked state is stored only
        /// while it is enabled.
        /// </summary>
        private System.Windows.Forms.CheckBox chkSelection;
        /// <summary>
        /// Maps to UpdateNonAsset, which turns on the merge of patterns, curves, controls, options
        /// and the sewer non-network types during a push.
        /// </summary>
        private System.Windows.Forms.CheckBox chkUpdateNonAsset;
    }
}
