/*
 * Checks two things about notebooks. When the add-in loads it publishes two environment variables:
 * the path to a setup file, and a descriptor naming the current process and the SHA-256 of the
 * bridge script beside that file. In the Data Explorer, a notebook is created and then renamed
 * through the tree's context menu, with each dialog answered by the Name helper. A NotebookLibrary
 * then confirms the result on disk and the test checks the host handoff. Notebook panes are closed
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Desktop.Framework;
using CyneTra.Application.Notebooks;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>Notebooks in the add-in's Data Explorer and its direct notebook host.</summary>
[Collection("AddIn")]
public class PythonNotebookTests
{
    [Fact]
    public void TheAddInsStartPublishesTheNotebookDirectHostAndItsSetup()
    {
        // Load starts the add-in without opening a project.
        AddInStart.Load();

        string setup = Environment.GetEnvironmentVariable("AQUATWIN_NOTEBOOK_SETUP_V1");
        Assert.True(File.Exists(setup), setup);
        string descriptor = Environment.GetEnvironmentVariable("AQUATWIN_NOTEBOOK_DIRECT_V1");
        Assert.Contains("\"pid\":" + System.Diagnostics.Process.GetCurrentProcess().Id + ",", descriptor);
        string bridge = Path.Combine(Path.GetDirectoryName(setup), "aquatwin", "_direct.py");
        // The descriptor holds the script's SHA-256 as Convert.ToHexString renders it: upper-case
        // hex with no separators.
        Assert.Contains(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(bridge))), descriptor);
    }

    [Fact]
    public void NewNotebookInTheDataExplorerWritesTheNotebookAndHandsItToTheHost()
    {
        AddInStart.OpenProject();
        AddInStart.Click("DockPaneData_ShowButton");
        var tree = (TreeView)CyneTra.AssetModule.DocWinData.Instance.Controls.Find("treeViewTool", true).Single();
        TreeNode root = tree.Nodes["NotebookRoot"];
        // Menu selects the node, raises the menu's Opening through reflection so its items are
        // built as on a right-click, then clicks the named item inside Closing. It returns the
        // windows that opened.
        List<string> Menu(TreeNode node, string command, Func<Form, bool> answer)
        {
            tree.SelectedNode = node;
            typeof(ToolStripDropDown).GetMethod("OnOpening", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(node.ContextMenuStrip, new object[] { new System.ComponentModel.CancelEventArgs() });
            return AddInStart.Closing(() => node.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == command).PerformClick(), answer);
        }
        // Name handles only the form with the given title. It types the name into that form's
        // single TextBox and presses its accept button.
        Func<Form, bool> Name(string title, string name) => form =>
        {
            if (form.Text != title) return false;
            form.Controls.OfType<TextBox>().Single().Text = name;
            form.AcceptButton.PerformClick();
            return true;
        };
        var shown = AddInStart.Listen();
        var library = new NotebookLibrary();
        try
        {
            Assert.Contains("Form: New Notebook", Menu(root, "New Notebook…", Name("New Notebook", "Pump study")));
            // A separate NotebookLibrary reads the same storage, so exactly one notebook is named
            // "Pump study".
            var notebook = Assert.Single(library.List(library.CaptureContext()).Value, n => n.Name == "Pump study");
            string path = library.GetMainPath(library.CaptureContext(), notebook.NotebookId).Value;
            Assert.True(File.Exists(path));
            // The handoff to the host is asynchronous. The node, keyed by notebook id, reports the
            // request in its tooltip, and one notebook pane opens.
            Assert.True(AddInStart.Until(() => root.Nodes[notebook.NotebookId]?.ToolTipText == "Open requested: " + path));
            Assert.Single(FrameworkApplication.Panes.Find("esri_geoprocessing_proNotebookPane"));

            // The notebook is still open in a pane, so the rename is refused with a message and
            // the stored name stays "Pump study".
            Assert.Contains("Form: Rename Notebook", Menu(root.Nodes[notebook.NotebookId], "Rename", Name("Rename Notebook", "Valve study")));
            Assert.True(AddInStart.Until(() => { lock (shown) return shown.Any(text => text.StartsWith("Close all native notebook views first.")); }));
            Assert.Single(library.List(library.CaptureContext()).Value, n => n.Name == "Pump study");
        }
        finally
        {
            // Closes every notebook pane so later tests start without one.
            foreach (var pane in FrameworkApplication.Panes.Find("esri_geoprocessing_proNotebookPane")) pane.Close();
        }
    }
}
