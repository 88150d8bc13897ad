/*
 * Tests the option and field-option dialogs by opening them the way the module's forms do, filling
 * in their controls and clicking OK or Save. Each test then reads back what was saved, either from
 * the project's settings file or from the asset registration info, and checks how the form that
 * opened the dialog updated its grid or property window. The dialogs are run through
 * AssetFormTests.Drive. Each step returns false while its form is not yet open, and returns true
 * once it has acted. A click that opens a modal box from inside a step is posted with BeginInvoke,
 * so that the step can return. Dispose closes any module forms that are still open and clears the
 * shared info tables, so that one test's state does not reach the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.Utl;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The option and picker dialogs as the jobs that reach them use them: inspection and fault view options, inspection and asset field options, a new information field.</summary>
[Collection("AssetModule")]
public sealed class OptionDialogTests : IDisposable
{
    public void Dispose()
    {
        // ToArray copies the list first, because disposing a form removes it from OpenForms while
        // the loop would still be reading it. Only forms from the asset module's assembly are
        // disposed.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        if (ModelService.GetInstance() != null) ModelService.GetInstance().InfoTables = null;
    }

    /// <summary>
    /// Reads a private field of a form or control by name, using the helper shared with
    /// ImportEditFormTests.
    /// </summary>
    private static T Field<T>(object owner, string name) => ImportEditFormTests.Field<T>(owner, name);

    /// <summary>
    /// Searches child controls recursively. Single fails the test if the name is missing or appears
    /// more than once.
    /// </summary>
    private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

    /// <summary>The project's settings file, where option dialogs save on OK.</summary>
    private static string SettingsKey(string folder)
    {
        // Setting the project key to a file in the temp folder makes the option dialogs save
        // beside it. The settings file is the key plus ".ATD", which ReadData then reads.
        string key = Path.Combine(folder, "Options.aprx");
        ProjectService.GetInstance().SetProjectKey(key);
        return key + ".ATD";
    }

    [Fact]
    public void ThePipeInspectionsOptionsAreSavedAndItsFieldOptionsHideAndRenameItsColumns()
    {
        using var project = new SurveyProject();
        string settings = SettingsKey(project.Folder);
        using var form = new frmPipeInspection();
        // Init must succeed on a single inspection before the form's buttons and grid can be used.
        Assert.True(form.Init(new PipeInspectionInfo { Name = "Survey", Inspections = new List<Inspection> { new Inspection { InspectionID = 1, PipeID = "S-1" } } }));

        AssetFormTests.Drive(Field<ToolStripSplitButton>(form, "btnOptions").PerformButtonClick, forms =>
        {
            var dialog = forms.OfType<frmInspectionOptions>().SingleOrDefault();
            if (dialog == null) return false;
            Find<TextBox>(dialog, "txtDefectBuffer").Text = "2.5";
            Find<CheckBox>(dialog, "chkDeactiveOldRec").Checked = true;
            Find<TextBox>(dialog, "txtDeactivateBuffer").Text = "30";
            Find<Button>(dialog, "okButton").PerformClick();
            return true;
        });
        var saved = AssetRegInfo.ReadData(settings);
        // The text boxes "2.5" and "30" come back as the numbers 2.5 and 30, and the checkbox
        // comes back as true.
        Assert.Equal((2.5, true, 30d), (saved.DefectBufferDistance, saved.DeactivateOldInspRec, saved.DeactivateBuffer));

        AssetFormTests.Drive(Field<ToolStripItem>(form, "mnuFieldOptions").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmAssetFieldOptions>().SingleOrDefault();
            if (dialog == null) return false;
            var fields = (BindingList<FieldDisplayInfo>)Find<DevExpress.XtraGrid.GridControl>(dialog, "gridControl1").DataSource;
            fields.Single(f => f.Name == "Direction").Visible = false;
            fields.Single(f => f.Name == "PipeID").Caption = "Pipe";
            Find<ComboBox>(dialog, "cmbFormat").SelectedItem = InspectionFormat.EU;
            Find<DevExpress.XtraEditors.SimpleButton>(dialog, "btnSave").PerformClick();
            return true;
        });
        var regInfo = project.Service.AssetRegInfo;
        Assert.Equal(InspectionFormat.EU, regInfo.InspectionFormat);
        // A hidden field is left out of the saved pipe inspection field list. It is not stored
        // with Visible set to false.
        Assert.DoesNotContain(regInfo.PipeInspFldInfos, f => f.Name == "Direction");
        var grid = Field<GridView>(form, "gridMaster");
        // The inspection form applies the saved options to its own grid at once, hiding Direction
        // and retitling PipeID.
        Assert.False(grid.Columns["Direction"].Visible);
        Assert.Equal("Pipe", grid.Columns["PipeID"].Caption);
    }

    [Fact]
    public void TheFaultViewsOptionsAreSavedWithTheProjectSettings()
    {
        using var project = new SurveyProject();
        // The fault view is a sewer feature, so the category is set before the view is launched.
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        string settings = SettingsKey(project.Folder);

        AssetFormTests.Drive(AssetModule.LuanchFaultView, forms =>
        {
            var form = forms.OfType<frmFaultView>().SingleOrDefault();
            if (form == null) return false;
            // The options dialog is modal, so the click is posted. A direct click would block this
            // step until the dialog closed.
            form.BeginInvoke(new Action(Field<ToolStripItem>(form, "btnOptions").PerformClick));
            return true;
        }, forms =>
        {
            var dialog = forms.OfType<frmFaultViewOptions>().SingleOrDefault();
            if (dialog == null) return false;
            object view = Find<PropertyGrid>(dialog, "propertyGrid1").SelectedObject;
            // The property grid's selected object is changed through TypeDescriptor by property
            // name, the same way the grid itself sets values.
            TypeDescriptor.GetProperties(view)["FaultViewMinDefect"].SetValue(view, 45.0);
            TypeDescriptor.GetProperties(view)["FaultViewShowBackground"].SetValue(view, false);
            Find<Button>(dialog, "okButton").PerformClick();
            return true;
        }, forms =>
        {
            // Wait until the options dialog has closed and saved before closing the fault view, so
            // that the Drive call can finish.
            if (forms.OfType<frmFaultViewOptions>().Any()) return false;
            forms.OfType<frmFaultView>().Single().Close();
            return true;
        });

        var saved = AssetRegInfo.ReadData(settings);
        // FaultViewStep was never edited and reads back as 20, which shows that saving kept the
        // values that were not changed.
        Assert.Equal((45d, 20, false), (saved.FaultViewMinDefect, saved.FaultViewStep, saved.FaultViewShowBackground));
    }

    /// <summary>A name the checks refuse keeps the dialog open with a warning; a good one adds the field.</summary>
    [Fact]
    public void ANewInformationFieldIsAddedToTheAssetTypesTableUnderAValidName()
    {
        using var project = new RiskProject();
        // Outside the add-in no module creates the model service, so the test creates it here if
        // no earlier test has.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        var tables = new InfoTables();
        ModelService.GetInstance().InfoTables = tables;
        project.Service.AssetRegInfo.AssetCategory = AssetCategory.Sewer;
        using var options = new DocWinPropertySWMMOptions();
        // InitAsync is pumped to completion on a thread the test owns as the UI thread, and it
        // must report success before the Add button is used.
        using (UiThread.Own()) Assert.True(NetworkToolsProject.Pump(options.InitAsync(0, project.Service.AssetRegInfo, new DemandManagementInfo())));
        options.Show();

        string warning = null;
        AssetFormTests.Drive(Field<ToolStripItem>(options, "btnAdd").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmCreateNewField>().SingleOrDefault();
            if (dialog == null) return false;
            // This name starts with a digit, so the dialog's checks must refuse it. The OK click
            // is posted so that the warning box can open after this step returns.
            Find<TextBox>(dialog, "txtName").Text = "2ndOwner";
            dialog.BeginInvoke(new Action(Find<Button>(dialog, "okButton").PerformClick));
            return true;
        }, forms =>
        {
            var box = forms.SingleOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box == null) return false;
            // The warning text is read from the message box's private field by reflection, because
            // the box exposes no public property for it.
            warning = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
            box.Close();
            return true;
        }, forms =>
        {
            // Only after the warning box has gone is the same dialog, still open, given a valid
            // name and type.
            if (forms.Any(f => f.GetType().Name == "MessageBoxForm")) return false;
            var dialog = forms.OfType<frmCreateNewField>().Single();
            Find<TextBox>(dialog, "txtName").Text = "Owner";
            Find<TextBox>(dialog, "txtAlias").Text = "Owner name";
            Find<ComboBox>(dialog, "cmbDataType").SelectedItem = nameof(FieldDataType.Integer);
            Find<Button>(dialog, "okButton").PerformClick();
            return true;
        });

        Assert.Equal("Field name cannot begin with a number.", warning);
        // The new field is added at the end of the first info table's fields, with the name, alias
        // and data type entered in the dialog.
        var field = tables.InfoTable(0).TableInfo.Fields.Last();
        Assert.Equal(("Owner", "Owner name", FieldDataType.Integer), (field.Name, field.Alias, field.DataType));
    }

    /// <summary>The property window shows P2; its field options rename one attribute and hide another for every pipe.</summary>
    [Fact]
    public void TheAssetFieldOptionsOfTheShownAssetAreKeptForItsAssetType()
    {
        using var project = new RiskProject();
        // Clears the shared property window before it is read, so that this test reads the asset
        // into a pane of its own.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        using var host = new Form();
        host.Controls.Add(pane);
        // Removing the pane before the host closes keeps it from being disposed with the host
        // form, because disposing a form disposes its child controls.
        host.FormClosing += (s, e) => host.Controls.Remove(pane);
        host.Show();
        // The model module creates the model service in the add-in.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // Loads pipe P2 into the pane, and the load must report success before the field options
        // button is used.
        using (UiThread.Own()) Assert.True(NetworkToolsProject.Pump(pane.ReadAssetData(RiskProject.PipeType, "P2")));

        AssetFormTests.Drive(Field<ToolStripItem>(pane, "btnAssetFieldOptions").PerformClick, forms =>
        {
            var dialog = forms.OfType<frmAssetGISFieldOptions>().SingleOrDefault();
            if (dialog == null) return false;
            var fields = (BindingList<FieldDisplayInfo>)Find<DevExpress.XtraGrid.GridControl>(dialog, "gridControl1").DataSource;
            fields.Single(f => f.Name == "Material").Caption = "Pipe material";
            fields.Single(f => f.Name == "Diameter").Visible = false;
            Find<DevExpress.XtraEditors.SimpleButton>(dialog, "btnSave").PerformClick();
            return true;
        });
        // The window reads the asset again under the new options (not awaited): wait for it.
        var options = Field<ToolStripItem>(pane, "btnAssetFieldOptions");
        // Polls for up to 1000 rounds of 10 ms, about ten seconds, and processes window messages
        // until the button is enabled again, which shows the reload has finished.
        using (UiThread.Own()) for (int i = 0; i < 1000 && !options.Enabled; i++) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(10); }
        var shown = ((Core.Utl.CustomClass)Field<PropertyGrid>(pane, "propertyGridGeneral").SelectedObject).Cast<Core.Utl.CustomProperty>().ToList();
        host.Close();
        Assert.Equal(("Pipe material", false), (shown.Single(p => p.Name == "Material").DisplayName, shown.Single(p => p.Name == "Diameter").Visible));

        // The options are stored by asset type, so they apply to every pipe and not only to P2.
        var saved = project.Service.AssetRegInfo.GetFieldDisplayInfo(RiskProject.PipeType);
        Assert.Equal("Pipe material", saved.Single(f => f.Name == "Material").Caption);
        Assert.False(saved.Single(f => f.Name == "Diameter").Visible);
    }
}
