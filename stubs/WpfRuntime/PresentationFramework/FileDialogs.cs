// Plain stand-in for the host's WPF runtime under Mono: the open and save file dialogs, handed on to the
// WinForms ones (they show under Xvfb); ShowDialog answers true when a file was chosen, as WPF's does.
using Forms = System.Windows.Forms;

namespace Microsoft.Win32;

public abstract class CommonDialog
{
    private protected CommonDialog(Forms.CommonDialog dialog) => Dialog = dialog;

    private protected Forms.CommonDialog Dialog { get; }

    public bool? ShowDialog() => Dialog.ShowDialog() == Forms.DialogResult.OK;
}

public abstract class FileDialog : CommonDialog
{
    private protected FileDialog(Forms.FileDialog dialog) : base(dialog) { }

    private Forms.FileDialog Files => (Forms.FileDialog)Dialog;

    public bool CheckFileExists { set => Files.CheckFileExists = value; }

    public string FileName => Files.FileName;

    public string Filter { set => Files.Filter = value; }

    public int FilterIndex { set => Files.FilterIndex = value; }

    public string InitialDirectory { set => Files.InitialDirectory = value; }

    public bool RestoreDirectory { set => Files.RestoreDirectory = value; }

    public string Title { set => Files.Title = value; }
}

public sealed class OpenFileDialog : FileDialog
{
    public OpenFileDialog() : base(new Forms.OpenFileDialog()) { }

    public bool Multiselect { set => ((Forms.OpenFileDialog)Dialog).Multiselect = value; }
}

public sealed class SaveFileDialog : FileDialog
{
    public SaveFileDialog() : base(new Forms.SaveFileDialog()) { }
}
