/*
 * Exercises two flushing zone workflows through their dialogs: importing zones, their sequences
 * and their valve states from three dBase tables written by the test, and printing a zone's flush
 * book for a range of its sequences. WriteDbf builds each table, and On turns an action on the
 * newest open form of a type into a dialog step that waits until that form is on top. Dispose
 * closes any module form a test leaves open, so later tests in the shared collection start without
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.UDF;
using CyneTra.Core.UDF;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Flushing (UDF) zones imported from dBase tables, and a zone's flush book printed for a range of its sequences.</summary>
[Collection("AssetModule")]
public sealed class UdfFormTests : IDisposable
{
    public UdfFormTests()
    {
        // A service is only made when GetInstance returns null, so one made by an earlier test is
        // reused.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
    }

    public void Dispose()
    {
        // Disposes every open form from the module's assembly, so a failed assert does not leave a
        // dialog open for the next test; ToArray copies the list first because disposing changes
        // OpenForms.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>
    /// The step returns false, and waits, until the last open form is a T; only then does it run
    /// the action and report done.
    /// </summary>
    private static Func<Form[], bool> On<T>(Action<T> act) where T : Form => forms =>
    {
        if (!(forms.LastOrDefault() is T form)) return false;
        act(form);
        return true;
    };

    /// <summary>Writes a dBase table (named in capitals, as the import looks for it), its fields typed by the first row's values.</summary>
    private static void WriteDbf(string folder, string table, string[] names, params object[][] rows)
    {
        // Field types come from the first row's runtime types, so a string gives a character field
        // and a double a numeric one; later rows must hold values of the same types.
        var fields = names.Select((n, i) => DbfField.Create(n, rows[0][i].GetType())).ToList();
        using (var writer = new DbfWriter(Path.Combine(folder, table + ".dbf"), fields, System.Text.Encoding.ASCII))
            foreach (object[] row in rows) writer.Write(names.Select((n, i) => (n, row[i])).ToDictionary(p => p.n, p => p.Item2));
        // The move only changes the extension's case, giving the capitalised file name the import
        // looks for.
        File.Move(Path.Combine(folder, table + ".dbf"), Path.Combine(folder, table + ".DBF"));
    }

    [Fact]
    public void FlushingZonesAreImportedFromTheDbfTablesWithTheirSequencesAndValves()
    {
        using var project = new RiskProject();
        string folder = Directory.CreateDirectory(Path.Combine(project.Folder, "dbf")).FullName;
        WriteDbf(folder, "UDFRUN", new[] { "ID", "DESCRIPT", "MIN_VELOC", "MAX_VOLUME", "MIN_PRESS", "CHK_PRESS", "STRESS", "MAX_VEL" },
            new object[] { "Z1", "North", 2.5, 0.0, 20.0, 30.0, 0.0, 0.0 });
        string[] seq = { "ID", "RUN", "DESCRIPT", "SEQ", "DATE", "START_TIME", "LENGTH", "DURATION", "HYDRANT1", "HYDRANT2", "PIPES" };
        // S2 is written before S1, so the S1, S2 order checked below comes from the import and not
        // from the row order.
        WriteDbf(folder, "UDFSEQ", seq, new object[] { "S2", "Z1", "", 2, "", "", 3, 15.0, "H2", "", "P3" },
            new object[] { "S1", "Z1", "", 1, "", "", 3, 10.0, "H1", "", "P1,P2" });
        // S1 gets one valve with status 1, which the import is expected to read as Closed.
        WriteDbf(folder, "SEQVALVE", new[] { "ID", "VALVE_ID", "STATUS" }, new object[] { "S1", "V1", 1 });

        AssetFormTests.Drive(UDFUtl.ImportDBFZones, On<frmUDFImportDBF>(form =>
        {
            Find<TextBox>(form, "txtFolder").Text = folder;
            Find<Button>(form, "btnImport").PerformClick();
        }), forms => forms.OfType<frmUDFImportDBF>().Single().Controls.Find("lblOK", true).Single().Visible,
            On<frmCreateProgressStatus>(form => form.Close()), On<frmUDFImportDBF>(form =>
            {
                // Two sequences in one zone: both UDFSEQ rows name the run Z1.
                Assert.Equal("2 sequence(s) in 1 zone(s) imported.", Find<Label>(form, "lblOK").Text);
                form.Close();
            }));

        UDFZoneInfo zone = project.Service.GetUDFZoneInfo("Z1");
        Assert.Equal(2.5, zone.MinVel);
        // The PIPES text "P1,P2" is split into two flush pipes, which the join puts back as
        // "P1,P2".
        Assert.Equal(new[] { "S1 H1 P1,P2", "S2 H2 P3" }, zone.Sequences.Select(s => s.Name + " " + s.PrimaryHydrant + " " + string.Join(",", s.FlushPipes)));
        UDFValveStatus valve = Assert.Single(zone.Sequences[0].Valves);
        Assert.Equal(("V1", SEQVavleStatus.Closed), (valve.AssetId, valve.Status));
    }

    [Fact]
    public void TheFlushBookOfARangeOfSequencesIsSavedWithAMapOfEach()
    {
        using var project = new RiskProject();
        var zone = new UDFZoneInfo { Name = "North" };
        // Three sequences, so a range starting at 2 leaves out only S1.
        foreach (string name in new[] { "S1", "S2", "S3" }) zone.AddSequence(new UDFSequenceInfo { Name = name });
        Assert.True(project.Service.SaveUDFZoneInfoToDB(zone));
        string book = Path.Combine(project.Folder, "book.pdf");

        AssetFormTests.Drive(() => UDFUtl.FlushBook("North"), On<frmUDFPrintRange>(form =>
        {
            Find<RadioButton>(form, "rdoRange").Checked = true;
            Find<NumericUpDown>(form, "numStart").Value = 2;
            // The OK click is posted so this step returns before the save dialog opens.
            form.BeginInvoke(new Action(Find<Button>(form, "okButton").PerformClick));
        }), forms =>
        {
            // The save dialog is found by its type name; its file name box is the plain ComboBox
            // in DropDown style, and the Save button is matched with its '&' removed.
            Form dialog = forms.LastOrDefault(f => f.GetType().Name == "DialogForm");
            if (dialog == null) return false;
            dialog.Controls.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = book;
            dialog.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "Save").PerformClick();
            return true;
        }, forms => !forms.OfType<frmUDFPrintRange>().Any());

        Assert.True(new FileInfo(book).Length > 0);
        string images = project.Service.GetUDFImagePath(false);
        // Only S2 and S3 get images, each named zone name, underscore, sequence name, so the range
        // set the start and S1 was skipped.
        Assert.Equal(new[] { "North_S2.png", "North_S3.png" }, Directory.GetFiles(images, "*.png").Select(Path.GetFileName).OrderBy(f => f));
    }
}
