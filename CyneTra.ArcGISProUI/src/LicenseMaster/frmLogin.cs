/*
 * A sign-in dialog. Init takes the shared floating-licence info, reading it from storage when the
 * service has none yet, fills the server box from it and lays out the controls. Clicking Login, or
 * pressing Enter, stores the trimmed URL and asks the service to validate the trimmed token. Only
 * on acceptance does it save the token, set m_bOK and close.
 */
using System.Windows.Forms;
using CyneTra.Core.License;

namespace LicenseMaster;

/// <summary>
/// Sign-in to the floating-licence server: takes the token the server issued, keeps it in the
/// licence settings when the server accepts it, and sets m_bOK.
/// </summary>
public class frmLogin : Form
{
    public bool m_bOK;
    private readonly TextBox m_txtServer = new() { Dock = DockStyle.Top };
    private readonly TextBox m_txtToken = new() { Dock = DockStyle.Top, UseSystemPasswordChar = true };

    public bool Init()
    {
        // The ??= assignment stores freshly read info on the service, so Login later works on this
        // same object.
        FloatingLicenseInfo info = LicenseService.GetInstance().LicenseInfo ??= FloatingLicenseInfo.ReadData();
        Text = "License Login";
        m_txtServer.Text = info.ServerUrl;
        var btnOK = new Button { Text = "Login", Dock = DockStyle.Bottom };
        btnOK.Click += (_, _) => Login();
        AcceptButton = btnOK;
        // WinForms docks the last-added control first, so adding in reverse order puts each label
        // above its box, with the server pair at the top.
        Controls.Add(m_txtToken);
        Controls.Add(new Label { Text = "Token", Dock = DockStyle.Top });
        Controls.Add(m_txtServer);
        Controls.Add(new Label { Text = "License server", Dock = DockStyle.Top });
        Controls.Add(btnOK);
        return true;
    }

    private void Login()
    {
        LicenseService service = LicenseService.GetInstance();
        // The URL is written to the shared info before the check and stays there if the check
        // fails. Only the token and the save wait for acceptance.
        service.LicenseInfo.ServerUrl = m_txtServer.Text.Trim();
        if (service.ValidateToken(m_txtToken.Text.Trim()) == null)
        {
            MessageBox.Show(this, "The license server did not accept the login.", Text);
            return;
        }
        service.LicenseInfo.Token = m_txtToken.Text.Trim();
        service.LicenseInfo.SaveData();
        m_bOK = true;
        Close();
    }
}
