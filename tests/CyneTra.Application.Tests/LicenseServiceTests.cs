/*
 * Stores a floating-licence token that points at a loopback port with no server, then checks that
 * it authorizes nothing and signs in no user. The saved licence file is deleted afterwards so that
 * a later read again gets the defaults.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using Xunit;

namespace CyneTra.Application.Tests;

public class LicenseServiceTests
{
    [Fact]
    public void AStoredTokenTheServerRefusesSignsNoOneIn()
    {
        // A port on this machine where no licence server listens.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Port 0 lets the OS pick a free port; stopping the listener leaves that port with nothing
        // listening on it.
        listener.Stop();

        string file = FloatingLicenseInfo.GetFilePath();
        try
        {
            Assert.StartsWith("http://127.0.0.1:", FloatingLicenseInfo.ReadData().ServerUrl);
            Assert.True(new FloatingLicenseInfo { ServerUrl = $"http://127.0.0.1:{port}/", Token = "stored-token" }.SaveData());

            var service = LicenseService.GetInstance();
            service.LicenseInfo = FloatingLicenseInfo.ReadData();
            Assert.Equal("stored-token", service.LicenseInfo.Token);
            // Nothing answers on the port, so authorization fails.
            Assert.False(service.AuthorizeEndPoints());

            var appInfo = new AppInfo { LoginUser = service.ValidateToken(service.LicenseInfo.Token) };
            Assert.Null(appInfo.LoginUser);
            Assert.False(appInfo.ProductValid(ProductType.Water));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
