/*
 * Shows a user's checked-out licences as a list of product IDs. Check In asks the service to
 * return the selected product and drops it from the list on success. Logout clears and saves the
 * stored token only after the server logout succeeds, then closes.
 */
using System.Windows.Forms;
using CyneTra.Core.License;

namespace LicenseMaster;

/// <summary>
/// The signed-in user's checked-out licences, with check-in per product and logout through the
/// floating-licence server.
/// </summary>
public class frmMain : Form
{
    private User m_pUser;
    private readonly ListBox m_lstLicenses = new() { Dock = DockStyle.Fill };

    public bool Init(User user)
    {
        // A null user leaves the form without controls and returns false.
        if (user == null) return false;
        m_pUser = user;
        Text = $"License Manager - {user.Id}";
        foreach (LicenseCheckOutDetails detail in user.LicenseCheckOutDetails) m_lstLicenses.Items.Add(detail.ProductId);
        var btnCheckIn = new Button { Text = "Check In", Dock = DockStyle.Bottom };
        btnCheckIn.Click += (_, _) =>
        {
            // Nothing happens unless the selection is a ProductType, and the list keeps the item
            // when the server call returns false.
            if (m_lstLicenses.SelectedItem is ProductType product && LicenseService.GetInstance().CheckInLincese(m_pUser.Id, product))
                m_lstLicenses.Items.Remove(product);
        };
        var btnLogout = new Button { Text = "Logout", Dock = DockStyle.Bottom };
        btnLogout.Click += (_, _) =>
        {
            // A failed logout keeps the form open and the token stored.
            if (!LicenseService.GetInstance().Logout()) return;
            LicenseService.GetInstance().LicenseInfo.Token = "";
            LicenseService.GetInstance().LicenseInfo.SaveData();
            Close();
        };
        Controls.Add(m_lstLicenses);
        Controls.Add(btnCheckIn);
        Controls.Add(btnLogout);
        return true;
    }
}
