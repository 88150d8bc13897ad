/*
 * Saves a Run Options set and a Demand set to their alternative files, signs in a user holding a
 * Water licence, then clicks the Twin Sets ribbon button and reads the tree in the dialog it
 * opens. The click callback runs for each form that opens, fills listed from the Run and Demand
 * nodes and closes the dialog. The finally block clears the user so later tests in the collection
 * start signed out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Info;
using Xunit;

namespace CyneTra.ArcGISProUI.Tests;

/// <summary>
/// Twin Sets on the ribbon, with a user signed in with a Water licence, lists the sets saved
/// before it opened: the Run Options set RO1 and the Demand set D1.
/// </summary>
[Collection("AddIn")]
public class TwinSetsTests
{
    [Fact]
    public void TwinSetsListTheRunOptionsAndDemandSetsSavedBefore()
    {
        AddInStart.OpenProject();
        var service = AssetService.GetInstance();
        Assert.True(AlternativeInfo.SaveAlternative(WaterAlternativeType.Run, new CyneTra.Core.Water.RunOptions(new(), new(), new(), new(), new()), service.GetAlternativeFile((int)WaterAlternativeType.Run, "RO1")));
        Assert.True(AlternativeInfo.SaveAlternative(WaterAlternativeType.Demand, new List<CyneTra.Core.Water.Demand>(), service.GetAlternativeFile((int)WaterAlternativeType.Demand, "D1")));
        var app = AppService.GetInstance().AppInfo;
        // The licence expires a day from now, so it is current while the test runs.
        app.LoginUser = new CyneTra.Core.License.User { LicenseCheckOutDetails = { new() { ProductId = CyneTra.Core.License.ProductType.Water, ExpirationDateTime = DateTime.Now.AddDays(1) } } };
        try
        {
            AddInStart.Click("ButtonsAssetAbout");
            string listed = null;
            Assert.Contains(AddInStart.Click("ButtonsModelTwinSets", form =>
            {
                if (form.Name != "frmAlternativeSet") return false;
                var tree = (TreeView)form.Controls.Find("tree", true).Single();
                // Run's children are read before Demand's, so the two saved sets join as RO1,D1.
                listed = string.Join(",", new[] { WaterAlternativeType.Run, WaterAlternativeType.Demand }.SelectMany(type => tree.Nodes[type.ToString()].Nodes.Cast<TreeNode>().Select(node => node.Text)));
                form.Close();
                return true;
            }), opened => opened.StartsWith("frmAlternativeSet"));
            Assert.Equal("RO1,D1", listed);
        }
        finally
        {
            app.LoginUser = null;
            AddInStart.Click("ButtonsAssetAbout");
        }
    }
}
