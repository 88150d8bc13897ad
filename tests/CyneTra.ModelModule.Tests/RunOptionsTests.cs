/*
 * Checks that frmRunOptions shows the loaded water model's options and that OK writes an edited
 * value back. The form's grid, value column and m_pRows list are reached through reflection on
 * private fields. The tuples in m_pRows line up index for index with the grid rows. btnOK_Click is
 * invoked directly, the way a click would call it.
 */
using System.Reflection;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// Run options: the form lists the loaded water model's options, and OK writes a changed value
/// into the model and marks the twin changed.
/// </summary>
public class RunOptionsTests
{
    /// <summary>
    /// Reads a private instance field by name. A missing field ends in a NullReferenceException.
    /// </summary>
    static object Member(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(target)!;

    [Fact]
    public async Task OkWritesTheEditedOptionIntoTheModel()
    {
        new AssetService();
        new ModelService();
        var model = new WaterModelInfo();
        ModelService.GetInstance().ModelInfo = model;

        using var form = new frmRunOptions();
        // Init must succeed before the grid and m_pRows are filled.
        Assert.True(await form.Init(AssetService.GetInstance().AssetRegInfo));
        var grid = (DataGridView)Member(form, "gridOptions");
        var column = (DataGridViewColumn)Member(form, "colValue");
        var rows = ((System.Collections.IEnumerable)Member(form, "m_pRows")).Cast<(string Section, RunOptionField Field, string Text)>().ToList();
        // Finds the MaxTrials row in the hydraulics section. The same index addresses the grid
        // row.
        int row = rows.FindIndex(r => r.Section == "hydraulics" && r.Field.Name == nameof(OptionHydraulic.MaxTrials));
        // 40 is the value a fresh WaterModelInfo gives MaxTrials.
        Assert.Equal("40", grid.Rows[row].Cells[column.Index].Value);

        grid.Rows[row].Cells[column.Index].Value = "77";
        // The handler is called with a null sender and empty event arguments.
        form.GetType().GetMethod("btnOK_Click", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object?[] { null, EventArgs.Empty });

        Assert.True(form.m_bOK);
        Assert.Equal(77, model.OptionHydraulic.MaxTrials);
        // A changed option also marks the digital twin as changed.
        Assert.True(AssetService.GetInstance().IsDigitalTwinDirty);
    }
}
