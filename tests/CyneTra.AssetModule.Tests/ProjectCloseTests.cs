/*
 * Checks that closing the project closes the asset module's own forms and leaves other forms open,
 * and that a module form which cancels its closing keeps the project open.
 */
using System.Windows.Forms;
using Xunit;

namespace CyneTra.AssetModule.Tests;

[Collection("AssetModule")]
public class ProjectCloseTests
{
    [Fact]
    public void ClosingTheProjectClosesTheModulesOpenForms()
    {
        var form = new frmSymbologyLibrary();
        form.Show();
        var other = new Form();
        other.Show();

        // Only forms from the asset module are closed. The plain Form is a control case and must
        // still be open afterwards.
        Assert.True(AssetModule.CloseProjectBoundForms());

        Assert.True(form.IsDisposed);
        Assert.False(other.IsDisposed);
        other.Close();
    }

    [Fact]
    public void AFormThatRefusesToCloseKeepsTheProjectOpen()
    {
        var form = new frmAssetGraphFrequency();
        // Cancelling FormClosing makes CloseProjectBoundForms report false and leaves the form
        // open.
        form.FormClosing += (s, e) => e.Cancel = true;
        form.Show();

        Assert.False(AssetModule.CloseProjectBoundForms());

        Assert.False(form.IsDisposed);
        form.Dispose();
    }
}
