using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
        AddInStart.Load();

        string setup = Environment.GetEnvironmentVariable("AQUATWIN_NOTEBOOK_SETUP_V1");
        Assert.True(File.Exists(setup), setup);
        string descriptor = Environment.GetEnvironmentVariable("AQUATWIN_NOTEBOOK_DIRECT_V1");
        Assert.Contains("\"pid\":" + System.Diagnostics.Process.GetCurrentProcess().Id + ",", descriptor);
        string bridge = Path.Combine(Path.GetDirectoryName(setup), "aquatwin", "_direct.py");
        Assert.Contains(Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(bridge))), descriptor);
    }

    [Fact]
    public void NewNotebookInTheDataExplorerWritesTheNotebookAndHandsItToTheHost()
    {
        AddInStart.OpenProject();
        AddInStart.Click("DockPaneData_ShowButton");
        var tree = (TreeView)CyneTra.AssetModule.DocWinData.Instance.Controls.Find("treeViewTool", true).Single();
        TreeNode root = tree.Nodes["NotebookRoot"];
        tree.SelectedNode = root;
        var opening = new System.ComponentModel.CancelEventArgs();
        typeof(ToolStripDropDown).GetMethod("OnOpening", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(root.ContextMenuStrip, new object[] { opening });
        var shown = AddInStart.Listen();
        var library = new NotebookLibrary();

        var windows = AddInStart.Closing(() => root.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "New Notebook…").PerformClick(), form =>
        {
            if (form.Text != "New Notebook") return false;
            form.Controls.OfType<TextBox>().Single().Text = "Pump study";
            form.AcceptButton.PerformClick();
            return true;
        });

        Assert.Contains("Form: New Notebook", windows);
        var notebook = Assert.Single(library.List(library.CaptureContext()).Value, n => n.Name == "Pump study");
        Assert.True(File.Exists(library.GetMainPath(library.CaptureContext(), notebook.NotebookId).Value));
        Assert.True(AddInStart.Until(() => { lock (shown) return shown.Count > 0; }));
        // The notebook window is the host's: its Catalog pane is not in the stand-in, so opening stops there.
        lock (shown) Assert.Contains(shown, text => text.EndsWith("The Pro Catalog pane is unavailable."));
    }
}
